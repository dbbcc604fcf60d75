/*
 * Supplies a shared default set of two talents with fixed values, critical chance 2.0 and critical
 * multiplier 6.5, held as constant properties.
 */
using UniRx;

public class DefaultTalentOwner : ITalentOwner
{
    public static readonly DefaultTalentOwner Default = new DefaultTalentOwner();

    ReactiveCollection<ITalent> talents;

    public DefaultTalentOwner()
    {
        this.talents = new ReactiveCollection<ITalent>()
        {
            new Talents.CriticalChance(2.0d.ToConstantProperty()),
            new Talents.CriticalMultiplier(6.5d.ToConstantProperty()),
        };
    }

    public IReadOnlyReactiveCollection<ITalent> Talents { get { return this.talents; } }
}
