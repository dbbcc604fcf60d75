// The contract of Formulas.*: a value computed from the services (e.g. the level of the ILevelOwner).
using UniRx;

public interface IFormula
{
    IReadOnlyReactiveProperty<double> CreateInstance(IServiceProvider services);
}
