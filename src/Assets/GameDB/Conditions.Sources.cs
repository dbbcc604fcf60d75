/*
 * Declares the data that conditions read, one interface per source: per-item sources take a string
 * id, and single-valued ones take a UniRx Unit key, which carries nothing.
 * GameModel.ConditionSources implements all fifteen, so conditions depend only on these
 * interfaces.
 */
using UniRx;
using ScottGarland;

public static partial class Conditions
{
	public static class Sources
	{
		/// <summary>
		/// IOwnHero and IUnlockAchievement return a plain observable of the model, while the
		/// counters return a reactive property that holds a current value.
		/// </summary>
		public interface IOwnHero { IObservable<HeroModel> GetValue(string id); }
		public interface IHeroLevel { IReadOnlyReactiveProperty<int> GetValue(string id); }
		public interface IUnlockAchievement { IObservable<AchievementModel> GetValue(string id); }
		public interface IEnemyKillCount { IReadOnlyReactiveProperty<int> GetValue(Unit key); }
		public interface IBossKillCount { IReadOnlyReactiveProperty<int> GetValue(Unit key); }
		/// <summary>
		/// Gold totals and DPS are ScottGarland BigInteger values; every other counter is an int.
		/// </summary>
		public interface ITotalGold { IReadOnlyReactiveProperty<BigInteger> GetValue(Unit key); }
		public interface IRound { IReadOnlyReactiveProperty<int> GetValue(Unit key); }
		public interface ITapCount { IReadOnlyReactiveProperty<int> GetValue(Unit key); }
		public interface IMaxMonsterCount { IReadOnlyReactiveProperty<int> GetValue(Unit key); }
		public interface IMaxDps { IReadOnlyReactiveProperty<BigInteger> GetValue(Unit key); }
		public interface IPrestigeCount { IReadOnlyReactiveProperty<int> GetValue(Unit key); }
		public interface IFairyGiftCount { IReadOnlyReactiveProperty<int> GetValue(Unit key); }
		public interface ITotalHeroLevelUp { IReadOnlyReactiveProperty<int> GetValue(Unit key); }
		public interface ITotalMonsterLevelUp { IReadOnlyReactiveProperty<int> GetValue(Unit key); }
		public interface IFirstEgg { IObservable<bool> GetValue(Unit key); }
	}
}
