/*
 * Holds the talent owner's summed IncreaseAllHeroAttackSpeed talent values as a reactive property,
 * which is disposed together with this object.
 */
using UniRx;
using UnityEngine;

public class HeroTalentServices : DisposableBase
{
    private ReadOnlyReactiveProperty<double> attackSpeedIncrease;

    public HeroTalentServices(ITalentOwner talentOwner)
    {
        this.attackSpeedIncrease = ScalarTalent.SumTalentsOfDoubleAsReactiveProperty<Talents.IncreaseAllHeroAttackSpeed>(talentOwner)
            .AddTo(Disposables);
    }

    public IReadOnlyReactiveProperty<double> AttackSpeedIncrease
    {
        get
        {
            return attackSpeedIncrease;
        }
    }
}
