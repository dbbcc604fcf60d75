/*
 * Create merges a service provider and a Unit observer into one ISkillSlotActivateContext object.
 * Each IServiceProvider and IObserver call is forwarded unchanged to the wrapped instance. There
 * are no null checks, so a null argument fails only when the matching member is used.
 */
using System;
using UniRx;

public static class SkillSlotActivateContext
{
    public static ISkillSlotActivateContext Create(
        IServiceProvider services,
        IObserver<Unit> observer)
    {
        return new CreateImpl(services, observer);
    }

    private class CreateImpl : IServiceProvider, IObserver<Unit>, ISkillSlotActivateContext
    {
        public CreateImpl(
            IServiceProvider services,
            IObserver<Unit> observer)
        {
            this.services = services;
            this.observer = observer;
        }

        public object GetService(Type type)
        {
            return services.GetService(type);
        }

        public void OnNext(Unit value)
        {
            observer.OnNext(value);
        }

        public void OnError(Exception error)
        {
            observer.OnError(error);
        }

        public void OnCompleted()
        {
            observer.OnCompleted();
        }


        private IServiceProvider services;
        private IObserver<Unit> observer;
    }
}
