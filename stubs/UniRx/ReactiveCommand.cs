// Stand-in for UniRx's ReactiveCommand and MessageBroker: a command that runs while it can execute, and a type-keyed message hub.
using System.Collections.Generic;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public interface IReactiveCommand<T> : IObservable<T>
    {
        IReadOnlyReactiveProperty<bool> CanExecute { get; }
        bool Execute(T parameter);
    }

    public class ReactiveCommand<T> : IReactiveCommand<T>, IDisposable
    {
        readonly Subject<T> trigger = new Subject<T>();
        readonly ReactiveProperty<bool> canExecute;
        readonly IDisposable canExecuteSubscription;
        bool isDisposed;

        public ReactiveCommand() { canExecute = new ReactiveProperty<bool>(true); canExecuteSubscription = Disposable.Empty; }
        public ReactiveCommand(IObservable<bool> canExecuteSource, bool initialValue = true)
        {
            canExecute = new ReactiveProperty<bool>(initialValue);
            canExecuteSubscription = canExecuteSource.Subscribe(x => canExecute.Value = x);
        }

        public IReadOnlyReactiveProperty<bool> CanExecute { get { return canExecute; } }
        /// <summary>Notifies the subscribers when the command can execute; returns whether it did.</summary>
        public bool Execute(T parameter)
        {
            if (isDisposed || !canExecute.Value) return false;
            trigger.OnNext(parameter);
            return true;
        }
        public IDisposable Subscribe(IObserver<T> observer) { return isDisposed ? Disposable.Empty : trigger.Subscribe(observer); }
        public void Dispose()
        {
            if (isDisposed) return;
            isDisposed = true;
            canExecuteSubscription.Dispose();
            canExecute.Dispose();
            trigger.OnCompleted();
            trigger.Dispose();
        }
    }

    public class ReactiveCommand : ReactiveCommand<Unit>
    {
        public ReactiveCommand() { }
        public ReactiveCommand(IObservable<bool> canExecuteSource, bool initialValue = true) : base(canExecuteSource, initialValue) { }
        public bool Execute() { return Execute(Unit.Default); }
    }

    public static class ReactiveCommandExtensions
    {
        public static ReactiveCommand ToReactiveCommand(this IObservable<bool> canExecuteSource, bool initialValue = true) { return new ReactiveCommand(canExecuteSource, initialValue); }
        public static ReactiveCommand<T> ToReactiveCommand<T>(this IObservable<bool> canExecuteSource, bool initialValue = true) { return new ReactiveCommand<T>(canExecuteSource, initialValue); }
        public static bool Execute(this IReactiveCommand<Unit> command) { return command.Execute(Unit.Default); }
    }

    public interface IMessagePublisher { void Publish<T>(T message); }
    public interface IMessageReceiver { IObservable<T> Receive<T>(); }
    public interface IMessageBroker : IMessagePublisher, IMessageReceiver { }

    /// <summary>Delivers each message, synchronously, to the receivers of its static type T.</summary>
    public class MessageBroker : IMessageBroker
    {
        public static readonly IMessageBroker Default = new MessageBroker();
        /// <summary>
        /// The subjects here live as long as the broker: unlike UniRx's MessageBroker, this one is
        /// not IDisposable, so the broker never completes its receivers.
        /// </summary>
        readonly Dictionary<Type, object> notifiers = new Dictionary<Type, object>();

        public void Publish<T>(T message)
        {
            object notifier;
            lock (notifiers) if (!notifiers.TryGetValue(typeof(T), out notifier)) return;
            ((Subject<T>)notifier).OnNext(message);
        }

        public IObservable<T> Receive<T>()
        {
            object notifier;
            lock (notifiers) if (!notifiers.TryGetValue(typeof(T), out notifier)) notifiers[typeof(T)] = notifier = new Subject<T>();
            return Rx.AsObservable((Subject<T>)notifier);
        }
    }
}
