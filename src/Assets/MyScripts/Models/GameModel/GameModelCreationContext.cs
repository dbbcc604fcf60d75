/*
 * Bundles the services, clock, type providers, enemy type container, default-hero factory and
 * server API clients that game model creation draws on. Every member is a settable auto-property
 * with no logic of its own, so a caller must fill in whatever the consumer reads before handing
 * the context over.
 */
using System;
using System.Collections.Generic;
using ScottGarland;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;

public class GameModelCreationContext
{
	public ServiceContainer GameServices { get; set; }
	public IClock Clock { get; set; }
	public IIdedObjectProvider<HeroType> HeroTypeProvider { get; set; }
	public IIdedObjectProvider<MonsterType> MonsterTypeProvider { get; set; }
	public IIdedObjectProvider<TapMonster.WeaponType> WeaponTypeProvider { get; set; }
	public IIdedObjectProvider<EggType> EggTypeProvider { get; set; }
	public IIdedObjectProvider<AchievementType> AchievementTypeProvider { get; set; }
	public IIdedObjectProvider<PerkType> PerkTypeProvider { get; set; }
	public IIdedObjectProvider<TutorialType> TutorialTypeProvider { get; set; }
	public IIdedObjectProvider<TapMonster.EventType> EventTypeProvider { get; set; }
	public EnemyTypeContainer EnemyTypeContainer { get; set; }
	/// <summary>
	/// A factory rather than a list, so the default hero entries are produced only when a consumer
	/// invokes it.
	/// </summary>
	public Func<List<object>> DefaultHeroes { get; set; }
	public IUserApi UserApi { get; set; }
	public IDiamondPurchaseApiIOS DiamondPurchaseApiIOS { get; set; }
	public IDiamondPurchaseApiAndroid DiamondPurchaseApiAndroid { get; set; }
	public IDiamondConsumeApi DiamondConsumeApi { get; set; }
	public IEventApi EventApi { get; set; }
}
