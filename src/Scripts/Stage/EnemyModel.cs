/*
 * Wraps an enemy's stored key-value data as reactive state. The "spawn_info" entry becomes an
 * EnemySpawnInfo property, and the "health" entry becomes the current value of a health component
 * whose maximum follows that spawn info. Each spawn info assigned after construction refills
 * current health to its max, so a respawn starts at full HP. Subscriptions are added to
 * Disposables and end when the model is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ScottGarland;
using UniRx;

/// <summary>
/// EnemySpawnInfoから生成される敵モデルのラッパー
/// </summary>
public class EnemyModel : DisposableBase
{
	private ReactiveDictionary<string, object> source;
	private IReactiveProperty<EnemySpawnInfo> spawnInfo;
	private IHealth health;
	private ReadOnlyReactiveProperty<bool> isAlive;

	/// <summary>
	/// 敵情報元
	/// </summary>
	public IDictionary<string, object> Source
	{
		get { return source; }
	}

	/// <summary>
	/// 体力コンポーネント
	/// </summary>
	public IHealth Health
	{
		get { return health; }
	}

	/// <summary>
	/// 生成情報
	/// </summary>
	public IReactiveProperty<EnemySpawnInfo> SpawnInfo
	{
		get { return spawnInfo; }
	}

	/// <summary>
	/// 生存状態
	/// </summary>
	public IReadOnlyReactiveProperty<bool> IsAlive
	{
		get { return isAlive; }
	}

	public EnemyModel(Dictionary<string, object> source)
	{
		this.source = source.ToReactiveDictionary();

		this.spawnInfo = this.source.ValueAsReactiveProperty("spawn_info", null as object)
			.SelectReactiveProperty(EnemySpawnInfo.Converter.Default);

		IReactiveProperty<BigInteger> initialHealth = this.source.ValueAsReactiveProperty("health", "0")
			.SelectReactiveProperty<object, BigInteger>(MyValueConverterProvider.Default);
		// With no spawn info the maximum is zero, so a model built from empty data has max HP 0.
		ReadOnlyReactivePropertySafe<BigInteger> maxHealth = spawnInfo
			.Select(info => info == null ? BigIntegerConstants.Zero : info.MaxHealth)
			.ToReadOnlyReactivePropertySafe()
			.AddTo(Disposables);
		health = global::Health.Create(initialHealth, maxHealth);

		isAlive = global::Health.IsAlive(health)
			.AddTo(Disposables);

		// Skipping the value already present keeps the saved "health" at startup; only later
		// assignments, such as a respawn, reset current HP to the new maximum.
		spawnInfo.SkipLatestValueOnSubscribe()
			.Subscribe(info =>
			{
				if (info != null)
				{
					health.Current.Value = info.MaxHealth;
				}
			})
			.AddTo(Disposables);
	}

	/// <summary>
	/// 生存またはHPが0になったタイミングを検出します。
	/// </summary>
	public IObservable<Unit> ObserveDeath()
	{
		return isAlive.ObserveTrueToFalse();
	}
}
