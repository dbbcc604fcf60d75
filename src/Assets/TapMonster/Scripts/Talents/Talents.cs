/*
 * Defines talent kinds as small classes around a reactive value, so a talent owner can collect
 * them by type and callers such as TapAttacker can sum them. ScalarTalentBase holds the value,
 * returns its current Value on each read and reports changes through ObserveChanges as Unit
 * signals. Talents tied to one hero also keep a reactive hero id and override ObserveChanges to
 * merge its changes with the value's, so a consumer recomputes when either moves. Empty stands for
 * a talent with no value and never signals. Most kinds carry a double; TapDamage and
 * IncreaseMainHeroDamageAdd use BigInteger, and DecreaseWavesPerRound uses int.
 */
using ScottGarland;
using UniRx;

public static class Talents
{
	// タップで敵に与えるダメージ
	public class TapDamage : ScalarTalentBase<BigInteger>
	{
		/// <summary>
		/// Value is a BigInteger, so base tap damage is not capped by double range; TapAttacker
		/// sums all of these before applying percentage increases.
		/// </summary>
		public TapDamage(IReadOnlyReactiveProperty<BigInteger> value) : base(value) { }
	}

	// タップでの会心（強力な一撃）が出る確率
	public class CriticalChance : ScalarTalentBase<double>
	{
		/// <summary>
		/// TapAttacker adds IncreaseCriticalChance to the sum of these and divides by 100 when
		/// rolling, so 25 means a one-in-four chance.
		/// </summary>
		public CriticalChance(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// タップでの会心（強力な一撃）の倍率
	public class CriticalMultiplier : ScalarTalentBase<double>
	{
		/// <summary>
		/// Summed in TapAttacker and raised by IncreaseCriticalMultiplier as a percentage; on a
		/// critical hit it is further scaled by a random factor from 0.5 to 1.5.
		/// </summary>
		public CriticalMultiplier(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// 全パーティメンバーで敵に与えるダメージ増加
	public class IncreaseAllDamageParty : ScalarTalentBase<double>
	{
		/// <summary>
		/// No hero id: a single scalar for the party as a whole, unlike IncreaseHeroDamage further
		/// down.
		/// </summary>
		public IncreaseAllDamageParty(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// おともたちが敵に与えるダメージ増加
	public class IncreaseAllDamageOtomo : ScalarTalentBase<double>
	{
		public IncreaseAllDamageOtomo(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// タップで敵に与えるダメージ増加
	public class IncreaseTapDamage : ScalarTalentBase<double>
	{
		/// <summary>
		/// TapAttacker passes this type and IncreaseTapDamageBySkill to AddTalentsAsPercent on the
		/// summed TapDamage, so the value is read as a percentage.
		/// </summary>
		public IncreaseTapDamage(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// タップで敵に与えるダメージがタップ系スキルでも増加
	public class IncreaseTapDamageBySkill : ScalarTalentBase<double>
	{
		/// <summary>
		/// Combined with IncreaseTapDamage in the same AddTalentsAsPercent call in TapAttacker.
		/// </summary>
		public IncreaseTapDamageBySkill(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// タップでの会心（強力な一撃）が出る確率増加
	public class IncreaseCriticalChance : ScalarTalentBase<double>
	{
		/// <summary>
		/// Added by AddTalents, not as a percentage, so its value is in the same percentage points
		/// as CriticalChance: 20 plus 5 gives 25.
		/// </summary>
		public IncreaseCriticalChance(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// タップでの会心（強力な一撃）が与えるダメージを増加
	public class IncreaseCriticalMultiplier : ScalarTalentBase<double>
	{
		/// <summary>
		/// Applied by AddTalentsAsPercent to the summed CriticalMultiplier in TapAttacker.
		/// </summary>
		public IncreaseCriticalMultiplier(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// ボス敵に与えるダメージ増加
	public class IncreaseDamageVsBoss : ScalarTalentBase<double>
	{
		public IncreaseDamageVsBoss(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// 特定の英雄が特定の属性のエネミーに与えるダメージ増加
	public class IncreaseHeroDamageVsAttribute : ScalarTalentBase<double>
	{
		/// <summary>
		/// Read through HeroId at call time, so a change to the bound hero is seen on the next
		/// read.
		/// </summary>
		IReadOnlyReactiveProperty<string> heroId;
		/// <summary>
		/// Fixed at construction and not observed, since it cannot change afterwards.
		/// </summary>
		EnemyAttribute attribute;

		public IncreaseHeroDamageVsAttribute(
			IReadOnlyReactiveProperty<string> heroId,
			EnemyAttribute attribute,
			IReadOnlyReactiveProperty<double> value
			)
			: base(value)
		{
			this.heroId = heroId;
			this.attribute = attribute;
		}

		public string HeroId { get { return heroId.Value; } }
		public EnemyAttribute Attribute { get { return attribute; } }

		/// <summary>
		/// Merges value and hero id changes, so consumers are told to recompute when the talent is
		/// rebound to another hero, not only when its amount changes.
		/// </summary>
		public override IObservable<Unit> ObserveChanges()
		{
			return Observable.Merge(
				base.ObserveChanges(),
				heroId.AsUnitObservable()
				);
		}
	}

	// 味方パーティの攻撃速度増加
	public class IncreaseAllHeroAttackSpeed : ScalarTalentBase<double>
	{
		/// <summary>
		/// Party-wide; the per-hero counterpart is IncreaseHeroAttackSpeed, which also carries a
		/// hero id.
		/// </summary>
		public IncreaseAllHeroAttackSpeed(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// 味方パーティ全員に鼓舞
	public class IncreaseAllHeroRegeneration : ScalarTalentBase<double>
	{
		public IncreaseAllHeroRegeneration(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// 雑魚エネミーを倒したときゴールド増加
	public class IncreaseZakoGoldParty : ScalarTalentBase<double>
	{
		/// <summary>
		/// Zako, treasure and boss gold each have a Party and an Otomo type, so each figure is
		/// summed separately by type.
		/// </summary>
		public IncreaseZakoGoldParty(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// おともたちが雑魚エネミーを倒したときゴールド増加
	public class IncreaseZakoGoldOtomo : ScalarTalentBase<double>
	{
		public IncreaseZakoGoldOtomo(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// 宝箱から獲得するゴールドが増加
	public class IncreaseTreasureGoldParty : ScalarTalentBase<double>
	{
		public IncreaseTreasureGoldParty(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// おともたちが宝箱から獲得するゴールドが増加
	public class IncreaseTreasureGoldOtomo : ScalarTalentBase<double>
	{
		public IncreaseTreasureGoldOtomo(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// ボス討伐時に獲得するゴールドが増加
	public class IncreaseBossGoldParty : ScalarTalentBase<double>
	{
		public IncreaseBossGoldParty(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// おともたちのボス討伐時に獲得するゴールドが増加
	public class IncreaseBossGoldOtomo : ScalarTalentBase<double>
	{
		public IncreaseBossGoldOtomo(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// 妖精が落とすゴールド増加
	public class IncreaseFairyGold : ScalarTalentBase<double>
	{
		/// <summary>
		/// Unlike the other gold talents, fairy gold has a single type with no Party or Otomo
		/// split.
		/// </summary>
		public IncreaseFairyGold(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// エネミー撃破時の卵ドロップ率アップ
	public class IncreaseEggDropChance : ScalarTalentBase<double>
	{
		public IncreaseEggDropChance(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// 転生獲得マナ増加
	public class IncreaseManaFromPrestige : ScalarTalentBase<double>
	{
		public IncreaseManaFromPrestige(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// 特定英雄のスキル持続時間増加
	public class IncreaseHeroPowerDuration : ScalarTalentBase<double>
	{
		/// <summary>
		/// Shared pattern for the hero-bound talents below: a reactive hero id stored beside the
		/// value.
		/// </summary>
		IReadOnlyReactiveProperty<string> heroId;

		public IncreaseHeroPowerDuration(IReadOnlyReactiveProperty<string> heroId, IReadOnlyReactiveProperty<double> value) : base(value)
		{
			this.heroId = heroId;
		}

		/// <summary>
		/// Returns the hero id current at the moment of the call; a cached copy can go stale.
		/// </summary>
		public string HeroId { get { return heroId.Value; } }

		/// <summary>
		/// Without this override only amount changes would be reported, and rebinding the duration
		/// to another hero would go unnoticed.
		/// </summary>
		public override IObservable<Unit> ObserveChanges()
		{
			return Observable.Merge(
				base.ObserveChanges(),
				heroId.AsUnitObservable()
				);
		}
	}

	// 特定英雄のスキル再使用可能時間減少
	public class DecreaseHeroPowerCooldown : ScalarTalentBase<double>
	{
		IReadOnlyReactiveProperty<string> heroId;

		public DecreaseHeroPowerCooldown(IReadOnlyReactiveProperty<string> heroId, IReadOnlyReactiveProperty<double> value) : base(value)
		{
			this.heroId = heroId;
		}

		public string HeroId { get { return heroId.Value; } }

		/// <summary>
		/// Same merge as the other hero-bound talents: a change in either the cooldown amount or
		/// the hero id fires a Unit.
		/// </summary>
		public override IObservable<Unit> ObserveChanges()
		{
			return Observable.Merge(
				base.ObserveChanges(),
				heroId.AsUnitObservable()
				);
		}
	}

	// 特定英雄がボス敵から受けるダメージ減少
	public class DecreaseBossDamageOnHero : ScalarTalentBase<double>
	{
		IReadOnlyReactiveProperty<string> heroId;

		public DecreaseBossDamageOnHero(IReadOnlyReactiveProperty<string> heroId, IReadOnlyReactiveProperty<double> value) : base(value)
		{
			this.heroId = heroId;
		}

		public string HeroId { get { return heroId.Value; } }

		public override IObservable<Unit> ObserveChanges()
		{
			return Observable.Merge(
				base.ObserveChanges(),
				heroId.AsUnitObservable()
				);
		}
	}

	// 特定英雄に鼓舞
	public class IncreaseHeroRegeneration : ScalarTalentBase<double>
	{
		IReadOnlyReactiveProperty<string> heroId;

		public IncreaseHeroRegeneration(IReadOnlyReactiveProperty<string> heroId, IReadOnlyReactiveProperty<double> value) : base(value)
		{
			this.heroId = heroId;
		}

		public string HeroId { get { return heroId.Value; } }

		/// <summary>
		/// Merging here keeps subscribers in step when the regeneration is moved to a different
		/// hero.
		/// </summary>
		public override IObservable<Unit> ObserveChanges()
		{
			return Observable.Merge(
				base.ObserveChanges(),
				heroId.AsUnitObservable()
				);
		}
	}

	// 特定英雄のダメージに応じてタップがダメージを与えるようになる
	public class IncreaseTapDamageByHeroDamage : ScalarTalentBase<double>
	{
		IReadOnlyReactiveProperty<string> heroId;

		public IncreaseTapDamageByHeroDamage(IReadOnlyReactiveProperty<string> heroId, IReadOnlyReactiveProperty<double> value) : base(value)
		{
			this.heroId = heroId;
		}

		public string HeroId { get { return heroId.Value; } }

		/// <summary>
		/// Dependents hear of a change of source hero as well as of the amount.
		/// </summary>
		public override IObservable<Unit> ObserveChanges()
		{
			return Observable.Merge(
				base.ObserveChanges(),
				heroId.AsUnitObservable()
				);
		}
	}

	// 特定のヒーローのリスポーン時間減少
	public class DecreaseHeroRespawnTime : ScalarTalentBase<double>
	{
		IReadOnlyReactiveProperty<string> heroId;

		public DecreaseHeroRespawnTime(IReadOnlyReactiveProperty<string> heroId, IReadOnlyReactiveProperty<double> value) : base(value)
		{
			this.heroId = heroId;
		}

		public string HeroId { get { return heroId.Value; } }

		public override IObservable<Unit> ObserveChanges()
		{
			return Observable.Merge(
				base.ObserveChanges(),
				heroId.AsUnitObservable()
				);
		}
	}

	// 特定の英雄のダメージを増加
	public class IncreaseHeroDamage : ScalarTalentBase<double>
	{
		/// <summary>
		/// Value is a double, unlike IncreaseMainHeroDamageAdd below, which is a BigInteger with no
		/// hero id.
		/// </summary>
		IReadOnlyReactiveProperty<string> heroId;

		public IncreaseHeroDamage(IReadOnlyReactiveProperty<string> heroId, IReadOnlyReactiveProperty<double> value) : base(value)
		{
			this.heroId = heroId;
		}

		public string HeroId { get { return heroId.Value; } }

		public override IObservable<Unit> ObserveChanges()
		{
			return Observable.Merge(
				base.ObserveChanges(),
				heroId.AsUnitObservable()
				);
		}
	}

	// Takuto attack add
	public class IncreaseMainHeroDamageAdd : ScalarTalentBase<BigInteger>
	{
		/// <summary>
		/// Holds a BigInteger and no hero id, so it has no HeroId property and reports only its own
		/// value changes.
		/// </summary>
		public IncreaseMainHeroDamageAdd(IReadOnlyReactiveProperty<BigInteger> value) : base(value) { }
	}

	// 特定英雄の攻撃速度上昇
	public class IncreaseHeroAttackSpeed : ScalarTalentBase<double>
	{
		IReadOnlyReactiveProperty<string> heroId;

		public IncreaseHeroAttackSpeed(IReadOnlyReactiveProperty<string> heroId, IReadOnlyReactiveProperty<double> value) : base(value)
		{
			this.heroId = heroId;
		}

		public string HeroId { get { return heroId.Value; } }

		/// <summary>
		/// Merges hero id changes in, matching IncreaseHeroDamage and the other per-hero talents.
		/// </summary>
		public override IObservable<Unit> ObserveChanges()
		{
			return Observable.Merge(
				base.ObserveChanges(),
				heroId.AsUnitObservable()
				);
		}
	}

	// ボス敵の体力減少
	public class DecreaseBossHealth : ScalarTalentBase<double>
	{
		public DecreaseBossHealth(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// 1ラウンドの出現数減少
	public class DecreaseWavesPerRound : ScalarTalentBase<int>
	{
		/// <summary>
		/// The only int-valued talent here, so it sums as whole numbers of waves rather than
		/// fractions.
		/// </summary>
		public DecreaseWavesPerRound(IReadOnlyReactiveProperty<int> value) : base(value) { }
	}

	// 全英雄のリクルート費用減少
	public class DecreaseAllHeroCost : ScalarTalentBase<double>
	{
		public DecreaseAllHeroCost(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// 全英雄のリスポーン時間減少
	public class DecreaseAllHeroRespawnTime : ScalarTalentBase<double>
	{
		/// <summary>
		/// Party-wide counterpart of DecreaseHeroRespawnTime, with no hero id to follow.
		/// </summary>
		public DecreaseAllHeroRespawnTime(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// えんりゅーざんのクールダウン時間減少
	public class DecreaseEnryuzanCooldown : ScalarTalentBase<double>
	{
		/// <summary>
		/// Skill-specific talents from here on name their skill in the type itself, so none of them
		/// needs a hero id.
		/// </summary>
		public DecreaseEnryuzanCooldown(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// えんりゅーざんのダメージ増加
	public class IncreaseEnryuzanDamage : ScalarTalentBase<double>
	{
		public IncreaseEnryuzanDamage(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// グレアブルームのクールダウン時間減少
	public class DecreaseGlareBloomCooldown : ScalarTalentBase<double>
	{
		/// <summary>
		/// Cooldown, duration and damage for this skill are three distinct types, so each is summed
		/// on its own.
		/// </summary>
		public DecreaseGlareBloomCooldown(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// グレアブルームの持続時間増加
	public class IncreaseGlareBloomDuration : ScalarTalentBase<double>
	{
		public IncreaseGlareBloomDuration(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// グレアブルームのダメージ増加
	public class IncreaseGlareBloomDamage : ScalarTalentBase<double>
	{
		public IncreaseGlareBloomDamage(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// デッドリーチョップのクールダウン時間減少
	public class DecreaseDeadlyChopCooldown : ScalarTalentBase<double>
	{
		public DecreaseDeadlyChopCooldown(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// デッドリーチョップの持続時間増加
	public class IncreaseDeadlyChopDuration : ScalarTalentBase<double>
	{
		public IncreaseDeadlyChopDuration(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// デッドリーチョップの成功率増加
	public class IncreaseDeadlyChopChance : ScalarTalentBase<double>
	{
		public IncreaseDeadlyChopChance(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// たえなるねむりクールダウン短縮
	public class DecreaseSongOfSpiritsCooldown : ScalarTalentBase<double>
	{
		public DecreaseSongOfSpiritsCooldown(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// たえなるねむり持続時間増加
	public class IncreaseSongOfSpiritsDuration : ScalarTalentBase<double>
	{
		public IncreaseSongOfSpiritsDuration(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// たえなるねむり増加
	public class IncreaseSongOfSpiritsIncrease : ScalarTalentBase<double>
	{
		public IncreaseSongOfSpiritsIncrease(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// キュアエトワールクールダウン短縮
	public class DecreaseCureEtoileCooldown : ScalarTalentBase<double>
	{
		public DecreaseCureEtoileCooldown(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// キュアエトワール威力増加
	public class IncreaseCureEtoileHeal : ScalarTalentBase<double>
	{
		public IncreaseCureEtoileHeal(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// ふんげきのスピリットクールダウン短縮
	public class DecreaseRagingPowerCooldown : ScalarTalentBase<double>
	{
		public DecreaseRagingPowerCooldown(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// ふんげきのスピリット持続時間増加
	public class IncreaseRagingPowerDuration : ScalarTalentBase<double>
	{
		public IncreaseRagingPowerDuration(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// ふんげきのスピリット威力増加
	public class IncreaseRagingPowerIncrease : ScalarTalentBase<double>
	{
		public IncreaseRagingPowerIncrease(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// 黄金のつむぎクールダウン短縮
	public class DecreaseGoldSteelCooldown : ScalarTalentBase<double>
	{
		public DecreaseGoldSteelCooldown(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// 黄金のつむぎ持続時間増加
	public class IncreaseGoldSteelDuration : ScalarTalentBase<double>
	{
		public IncreaseGoldSteelDuration(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	// 黄金のつむぎ獲得ゴールド増加
	public class IncreaseGoldSteelGold : ScalarTalentBase<double>
	{
		public IncreaseGoldSteelGold(IReadOnlyReactiveProperty<double> value) : base(value) { }
	}

	public class Empty : ITalent
	{
		/// <summary>
		/// One shared instance is enough because Empty holds no state.
		/// </summary>
		public static readonly Empty Default = new Empty();

		/// <summary>
		/// Never emits and never completes, so a subscriber is not notified and its subscription
		/// stays open until disposed.
		/// </summary>
		public IObservable<Unit> ObserveChanges()
		{
			return Observable.Never<Unit>();
		}
	}

	public abstract class ScalarTalentBase<T> : ITalent, IScalarTalent<T>
	{
		/// <summary>
		/// Kept by reference; Value and ObserveChanges both read this same property, so changes
		/// made by its owner show up at once.
		/// </summary>
		IReadOnlyReactiveProperty<T> value;

		public ScalarTalentBase(IReadOnlyReactiveProperty<T> value)
		{
			this.value = value;
		}

		public T Value
		{
			// Reads the property on each access rather than caching, so the result matches the
			// latest value.
			get { return value.Value; }
		}

		/// <summary>
		/// Virtual so the hero-bound subclasses can merge their hero id stream in; the base reports
		/// only value changes.
		/// </summary>
		public virtual IObservable<Unit> ObserveChanges()
		{
			return value.AsUnitObservable();
		}

		/// <summary>
		/// GetType returns the runtime subclass, so the text names the concrete talent rather than
		/// ScalarTalentBase.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0}, value={1}", GetType(), value);
		}
	}
}
