/*
 * A formula yields a live double built from the given services.
 */
using UniRx;

public interface IFormula
{
    IReadOnlyReactiveProperty<double> CreateInstance(IServiceProvider services);
}
