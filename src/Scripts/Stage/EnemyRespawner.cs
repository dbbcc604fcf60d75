/*
 * Decides when and what the single enemy slot respawns as. Enabling builds a merged set of
 * triggers: death, prestige, missing spawn info, wave change, boss cancel or rematch. Each trigger
 * carries a flag saying whether the next enemy is a boss. On a trigger it picks a weighted random
 * enemy from the current round's list in stage.json and writes a new EnemySpawnInfo into the
 * EnemyModel, which refills its HP. Boss picks use a seed that stays fixed until the round
 * changes; ordinary picks use a fresh clock-based seed. Disabling drops the triggers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;
using ScottGarland;
using UniRx;
using UniRx.Diagnostics;

/// <summary>
/// 敵のリスポーン処理
/// </summary>
public class EnemyRespawner : DisposableBase
{
	/// <summary>リスポーン遅延</summary>
	private const long RESPAWN_DELAY = 5000000L;

	/// <summary>有効状態</summary>
	private ReactiveProperty<bool> enabled;

	/// <summary>ボス編成用シード</summary>
	private IReactiveProperty<uint> bossSeed;

	/// <summary>現在選択されているラウンドに出現する敵リスト</summary>
	private ReadOnlyReactiveProperty<IEnumerable<Enemy>> enemiesForCurrentRound;

	/// <summary>現在選択されているラウンドに出現する敵リストのID</summary>
	private ReadOnlyReactiveProperty<IEnumerable<string>> enemyIdsForCurrentRound;

	/// <summary>Respawn SerialDisposable</summary>
	private SerialDisposable respawnDisposable;

	/// <summary>ステージ編成の情報リスト</summary>
	private List<object> stageInfo;

	/// <summary>有効状態</summary>
	public IReactiveProperty<bool> Enabled
	{
		get { return enabled; }
	}

	/// <summary>現在選択されているラウンドに出現する敵IDリスト</summary>
	public IReadOnlyReactiveProperty<IEnumerable<string>> EnemyIdsForCurrentRound
	{
		get { return enemyIdsForCurrentRound; }
	}
	
	private static readonly Logger logger = new Logger("EnemyRespawner");
	/// <summary>
	/// A single dictionary reused as the binary-search key, so each lookup only overwrites its
	/// "round" entry.
	/// </summary>
	private Dictionary<string, object> roundSearchKey = new Dictionary<string, object>();
	private RoundComparer roundComparer = new RoundComparer();

	public EnemyRespawner(Dictionary<string, object> source, EnemyModel enemy, EnemyTypeContainer enemyTypeContainer, StageProgress stageProgress, StageUpdater stageUpdater, ITalentOwner talentOwner)
	{
		var convertedSource = source.ToReactiveDictionary();

		this.bossSeed = convertedSource.ValueAsReactiveProperty("boss_seed", 0)
			.SelectReactiveProperty<object, uint>(MyValueConverterProvider.Default);
		this.enabled = new ReactiveProperty<bool>(false).AddTo(Disposables);
		this.respawnDisposable = new SerialDisposable().AddTo(Disposables);

		// The lines of stage.json are joined with no separator and parsed as a list of round
		// entries. The list must be sorted ascending by "round" for FindEnemiesForRound's binary
		// search.
		this.stageInfo = (List<object>) Json.Deserialize(String.Join(string.Empty, StreamingAssetsReader.ReadLines("stage.json").ToArray()));
		ResetBossSeed();

		// The current round is skipped, so the seed set just above is kept at startup and replaced
		// only when the round actually changes.
		stageProgress.Round.SkipLatestValueOnSubscribe()
			.Subscribe(round => 
			{
				ResetBossSeed();
				logger.LogFormatLazy("next boss seed={0}", bossSeed.Value);
			})
			.AddTo(Disposables);

		// The value is null when no stage entry covers the round; the respawn handler then does
		// nothing.
		this.enemiesForCurrentRound = stageProgress.Round.Select(round =>
			{
				return FindEnemiesForRound(round);
			})
			.ToReadOnlyReactivePropertySafe()
			.AddTo(Disposables);
		this.enemyIdsForCurrentRound = enemiesForCurrentRound.Select(enemies => enemies.Select(e => e.Id))
			.ToReadOnlyReactivePropertySafe()
			.AddTo(Disposables);

		// 復帰時に不正な状態が残っていたら修正する
		BigInteger expectedHP = stageProgress.GetCurrentZakoHP();
		// A saved enemy whose max HP exceeds the current regular HP is re-issued with the same id,
		// tag and user info but the expected HP. Through EnemyModel this also resets its current
		// HP to that value.
		if (enemy.Health.Max.Value > expectedHP)
		{
			logger.WarningFormatLazy("fix enemy hp, old={0}, new={1}", enemy.Health.Max.Value, expectedHP);
			// 配置中の敵がHPオーバーしているので、現在のHPに修正する
			var info = enemy.SpawnInfo.Value;
			enemy.SpawnInfo.Value = new EnemySpawnInfo(info.Id, info.Tag, expectedHP, info.UserInfo);
		}

		enabled.Subscribe(enabledValue =>
			{
				if (enabledValue)
				{
					// The previous trigger subscription is disposed before a new one is built, so
					// two trigger sets never run together.
					respawnDisposable.Disposable = null;

					// 復活の条件
					IObservable<bool> enemyDead = enemy.Health.Current.Value <= 0
						? Observable.Return(stageProgress.Boss.Value).Do (boss => logger.LogFormatLazy ("respawn trigger: enemy dead, boss={0}", boss))
						: Observable.Never<bool> ();
					IObservable<bool> prestigeSucceeded = MessageBroker.Default.Receive<PrestigeSuccessEvent>()
						.Select(_ => stageProgress.Boss.Value);
					// Consecutive nulls collapse into one trigger; a new null after a real spawn
					// info fires again.
					IObservable<bool> noSpawnInfo = enemy.SpawnInfo.Where(info => info == null)
						.DistinctUntilChanged()
						.Select(_ => stageProgress.Boss.Value)
						.Do (boss => logger.LogFormatLazy ("respawn trigger: no spawn info, boss={0}", boss));
					// The next enemy is a boss only if the wave change asks for one and boss
					// fights are not cancelled. The decision is taken at the change and delivered
					// 0.5 s later.
					IObservable<bool> waveChanged = stageUpdater.ObserveWaveChanged()
						.Select(e => e.BossNextRound && !stageProgress.BossCanceled.Value)
						.Delay(TimeSpan.FromTicks(RESPAWN_DELAY))
						.Do (boss => logger.LogFormatLazy ("respawn trigger: wave changed, boss={0}", boss));
					IObservable<bool> bossCanceled = stageProgress.BossCanceled.ObserveFalseToTrue()
						.Select(_ => false)
						.Do (boss => logger.LogFormatLazy ("respawn trigger: boss canceled, boss={0}", boss));
					IObservable<bool> bossRematch = stageProgress.BossCanceled.ObserveTrueToFalse()
						.Select(x => true)
						.Do (boss => logger.LogFormatLazy ("respawn trigger: boss rematch, boss={0}", boss));
					// Checked at enable time: if bosses are cancelled but the placed enemy is
					// tagged boss…, it is replaced at once by an ordinary enemy.
					IObservable<bool> forcedBossCancel = (stageProgress.BossCanceled.Value && enemy.SpawnInfo.Value != null && enemy.SpawnInfo.Value.Tag.StartsWith("boss"))
						? Observable.Return(false).Do (boss => logger.LogFormatLazy ("respawn trigger: force boss cancel, boss={0}", boss))
						: Observable.Never<bool> ();
					IObservable<bool> check = Observable.Merge(enemyDead, prestigeSucceeded, noSpawnInfo, waveChanged, bossCanceled, bossRematch, forcedBossCancel);
					// Triggers within the same frame are collapsed to one respawn, and the latest
					// boss flag is used.
					respawnDisposable.Disposable = check.ThrottleFrame(1).Subscribe(boss =>
						{
							var enemies = enemiesForCurrentRound.Value;
							if (enemies == null)
							{
								return;
							}

							uint seed;
							// A boss round reuses the stored seed, so repeated boss respawns in
							// one round pick the same enemy until the round changes and
							// ResetBossSeed runs.
							if (stageProgress.IsBoss.Value)
							{
								seed = bossSeed.Value;
							}
							else
							{
								seed = (uint)DateTimeOffset.Now.Ticks;
								for (var i = 0; i < 10; i++)
								{
									Xorshift32.Next(ref seed);
								}
							}

							// The boss flag comes from the trigger, while the seed choice above
							// depends on stageProgress.IsBoss.
							if (boss)
							{
								// ボスはトレジャー抜き
								enemies = enemies.Where(e => {
									var result = enemyTypeContainer.ItemsForIds.GetValueOrDefault(e.Id);
									// A type with no "treasure" entry counts as non-treasure; a
									// type missing from the container would fail here.
									return !(bool)result.UserInfo.GetValueOrDefault("treasure", (object)false);
								});
								var enemyType = enemyTypeContainer.ItemsForIds.GetValueOrDefault(GetRandomEnemy(enemies, seed).Id);
								if (enemyType != null)
								{
									// Boss HP is the current round's boss HP reduced by the
									// DecreaseBossHealth talent, with 50 passed as the talent
									// argument.
									var maxHealth = stageProgress.GetCurrentBossHP()
										.SubstractTalentsAsPercent<Talents.DecreaseBossHealth>(talentOwner, 50);
									enemy.SpawnInfo.Value = new EnemySpawnInfo(enemyType.Id, "boss", maxHealth, CreateUserInfo(stageProgress.Round.Value));
								}
							}
							else
							{
								var enemyType = enemyTypeContainer.ItemsForIds.GetValueOrDefault(GetRandomEnemy(enemies, seed).Id);
								if (enemyType != null)
								{
									// トレジャーが含まれる場合はtag=treasure
									var treasure = (bool)enemyType.UserInfo.GetValueOrDefault("treasure", (object)false);
									// Types flagged "treasure" get tag "treasure"; all other
									// regular enemies get "zako". Both use the current regular HP.
									enemy.SpawnInfo.Value = new EnemySpawnInfo(enemyType.Id, treasure ? "treasure" : "zako", stageProgress.GetCurrentZakoHP(), CreateUserInfo(stageProgress.Round.Value));
								}
							}
						});
				}
				else
				{
					respawnDisposable.Disposable = null;
				}
			})
			.AddTo(Disposables);
	}

	private static int? GetRound(EnemySpawnInfo spawnInfo)
	{
		object obj;
		if (spawnInfo.UserInfo.TryGetValue("round", out obj))
		{
			return MyValueConverterProvider.Default.GetConverter<object, int>().Convert(obj);
		}

		return null;
	}

	private static Dictionary<string, object> CreateUserInfo(int round)
	{
		var dict = new Dictionary<string, object>();
		dict.Add("round", round);
		return dict;
	}

	private class Enemy
	{
		public string Id;
		public int Weight;
	}

	/// <summary>
	/// Weighted pick: a value is drawn from the seed and the weight total, then each weight is
	/// subtracted in order until the value drops below zero. Example with weights 3 and 1 (sum 4):
	/// a draw of 2 gives -1 on the first enemy, so it is chosen; a draw of 3 gives 0, then -1 on
	/// the second. Null is returned only if the draw is not below the sum.
	/// </summary>
	private Enemy GetRandomEnemy(IEnumerable<Enemy> enemies, uint seed)
	{
		var sum = enemies.Select(x => x.Weight).Sum();
		var random = Xorshift32.Next(seed, sum);
		foreach (var e in enemies)
		{
			random -= e.Weight;
			if (random < 0)
			{
				return e;
			}
		}

		return null;
	}

	/// <summary>
	/// 指定したラウンドに配置される敵情報の一覧を取得します。
	/// </summary>
	private IEnumerable<Enemy> FindEnemiesForRound(int round)
	{
		roundSearchKey["round"] = round;
		var index = stageInfo.BinarySearch(roundSearchKey, roundComparer);
		if (index < 0)
		{
			index = ~index;
			--index;
		}

		if (0 <= index && index < stageInfo.Count)
		{
			var roundInfo = (Dictionary<string, object>)stageInfo[index];
			return ((List<object>)roundInfo["enemies"])
				.Cast<Dictionary<string, object>>()
				.Select(x => new Enemy { Id = (string)x["enemy_id"], Weight = Convert.ToInt32(x["weight"]) });
		}

		return null;
	}

	/// <summary>ボス編成シードをリセットします</summary>
	private void ResetBossSeed()
	{
		// Clock ticks are truncated to 32 bits and stepped ten times through Xorshift32 before
		// being stored.
		var seed = (uint)DateTimeOffset.Now.Ticks;
		for (var i = 0; i < 10; i++)
		{
			Xorshift32.Next(ref seed);
		}

		bossSeed.Value = seed;
	}

	/// <summary>
	/// Orders the stage entries and the search key by their "round" values, converted to int.
	/// </summary>
	private class RoundComparer : IComparer<object>
	{
		public int Compare(object x, object y)
		{
			var dictX = (Dictionary<string, object>)x;
			var dictY = (Dictionary<string, object>)y;
			return Convert.ToInt32(dictX["round"]).CompareTo(Convert.ToInt32(dictY["round"]));
		}
	}
}
