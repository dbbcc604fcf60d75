// The sources that Conditions.* read through the game's services.
using UniRx;
using ScottGarland;

public static partial class Conditions
{
	public static class Sources
	{
		public interface ISource<TKey, TValue>
		{
			TValue GetValue(TKey key);
		}

		public interface IOwnHero : ISource<string, IObservable<HeroModel>> { }
		public interface IHeroLevel : ISource<string, IReadOnlyReactiveProperty<int>> { }
		public interface IUnlockAchievement : ISource<string, IObservable<AchievementModel>> { }
		public interface IEnemyKillCount : ISource<Unit, IReadOnlyReactiveProperty<int>> { }
		public interface IBossKillCount : ISource<Unit, IReadOnlyReactiveProperty<int>> { }
		public interface ITotalGold : ISource<Unit, IReadOnlyReactiveProperty<BigInteger>> { }
		public interface IRound : ISource<Unit, IReadOnlyReactiveProperty<int>> { }
		public interface ITapCount : ISource<Unit, IReadOnlyReactiveProperty<int>> { }
		public interface IMaxMonsterCount : ISource<Unit, IReadOnlyReactiveProperty<int>> { }
		public interface IMaxDps : ISource<Unit, IReadOnlyReactiveProperty<BigInteger>> { }
		public interface IPrestigeCount : ISource<Unit, IReadOnlyReactiveProperty<int>> { }
		public interface IFairyGiftCount : ISource<Unit, IReadOnlyReactiveProperty<int>> { }
		public interface ITotalHeroLevelUp : ISource<Unit, IReadOnlyReactiveProperty<int>> { }
		public interface ITotalMonsterLevelUp : ISource<Unit, IReadOnlyReactiveProperty<int>> { }
		public interface IFirstEgg : ISource<Unit, IObservable<bool>> { }
	}
}
