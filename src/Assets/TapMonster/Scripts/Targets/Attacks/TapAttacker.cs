/*
 * Turns taps into hits on a BattleTarget. The constructor derives tap damage, critical chance and
 * critical multiplier from the owner's talents as reactive values, all disposed with the attacker.
 * OnTap schedules at most one pending hit. When the hit runs, it rolls for a critical, subtracts
 * the damage from target health and publishes a TapAttackEvent to ObserveAttack subscribers and
 * the global MessageBroker.
 */
using ScottGarland;
using UniRx;

public class TapAttacker : DisposableBase, ITapAttacker
{
	BattleTarget target;
	IReadOnlyReactiveProperty<BigInteger> damage;
	RangeProperty<double> criticalChance;
	IReadOnlyReactiveProperty<double> criticalMultiplier;
	IScheduler scheduler;

	SerialDisposable attackDisposable;
	Subject<TapAttackEvent> attack;

	public TapAttacker(BattleTarget target, ITalentOwner talentOwner, IScheduler scheduler)
	{
		this.target = target;

		var baseDamage = talentOwner.SumTalentsOfBigIntAsReactiveProperty<Talents.TapDamage>();
		var tapDamage = baseDamage.AddTalentsAsPercent<Talents.IncreaseTapDamage, Talents.IncreaseTapDamageBySkill>(talentOwner);
		// Damage is resolved against the current enemy using the hero_takuto id, after TapDamage
		// is raised by both tap percentage talents.
		damage = this.target.GetDamageToCurrentEnemy("hero_takuto", tapDamage, talentOwner);
		((System.IDisposable)damage).AddTo(Disposables);

		criticalChance = new RangeProperty<double>(0, 0, 100).AddTo(Disposables);
		var baseCriticalChance = talentOwner.SumTalentsOfDoubleAsReactiveProperty<Talents.CriticalChance>();
		var totalCriticalChance = baseCriticalChance.AddTalents<Talents.IncreaseCriticalChance>(talentOwner);
		totalCriticalChance.SubscribeToProperty(criticalChance).AddTo(Disposables);

		var baseCriticalMultiplier = talentOwner.SumTalentsOfDoubleAsReactiveProperty<Talents.CriticalMultiplier>();
		criticalMultiplier = baseCriticalMultiplier.AddTalentsAsPercent<Talents.IncreaseCriticalMultiplier>(talentOwner).AddTo(Disposables);

		this.scheduler = scheduler;
		attackDisposable = new SerialDisposable().AddTo(Disposables);
	}

	public IReadOnlyReactiveProperty<BigInteger> Damage { get { return damage; } }
	public IReadOnlyReactiveProperty<double> CriticalChance { get { return criticalChance; } }
	public IReadOnlyReactiveProperty<double> CriticalMultiplier { get { return criticalMultiplier; } }

	public IObservable<TapAttackEvent> ObserveAttack()
	{
		return attack ?? (attack = new Subject<TapAttackEvent>().AddTo(Disposables));
	}

	public void OnTap()
	{
		// 死んでるとダメージ通らない
		if (target.Health.Current.Value <= 0) return;

		// While a hit is pending, further taps are dropped; the action clears this slot at its end
		// so the next tap can schedule.
		if (attackDisposable.Disposable != null) return;
		attackDisposable.Disposable = scheduler.Schedule(() =>
		{
			var d = damage.Value;
			// Integer roll against chance/100 of int.MaxValue: at 25 the threshold is about 536.9
			// million, so roughly a quarter of rolls crit; at 0 none do.
			var isCritical = UnityEngine.Random.Range(0, int.MaxValue) < criticalChance.Value / 100d * int.MaxValue;
			if (isCritical == true)
			{
				var powet = criticalMultiplier.Value * UnityEngine.Random.Range(0.5f, 1.5f);
				d = d.Multiply(powet);
			}
			target.Health.AddToCurrent(-d);

			var attackEvent = new TapAttackEvent
			{
				IsCriticalHit = isCritical,
				Damage = d,
			};
			// The subject exists only once ObserveAttack has been called, so earlier hits reach
			// the MessageBroker only.
			if (attack != null)
			{
				attack.OnNext(attackEvent);
			}

			MessageBroker.Default.Publish(attackEvent);
			attackDisposable.Disposable = null;
		});
	}
}
