/*
 * Reactive property interfaces that are also IDisposable, so a holder can end them with Dispose.
 */
using UniRx;

public interface IValueAsReadOnlyReactiveProperty<T> : IReadOnlyReactiveProperty<T>, IDisposable
{
}

public interface IValueAsReactiveProperty<T> : IReactiveProperty<T>, IDisposable
{
}

public interface IContainsKeyAsReactiveProperty : IReadOnlyReactiveProperty<bool>, IDisposable
{
}
