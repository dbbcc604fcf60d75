using System.Linq;
using System.IO;
using UnityEngine;
using System;
using System.Collections.Generic;
using UniRx;

/// <summary>
/// Tracks which heroes, monsters and achievements have been seen. The read ids are kept in
/// badge.json under the read_* lists.
/// </summary>
public class BadgeModel : DisposableBase {
    private GameModel parent;
    private PersistentJson json;
    private IReactiveCollection<string> readHeroes;
    private IReactiveCollection<string> readMonsters;
    private IReactiveCollection<string> readAchievements;
    private Dictionary<string, ReadOnlyReactivePropertySafe<bool>> heroNewDict;
    private Dictionary<string, ReadOnlyReactivePropertySafe<bool>> monsterNewDict;
    private Dictionary<string, ReadOnlyReactivePropertySafe<bool>> achievementNewDict;
    private ReadOnlyReactiveProperty<bool> anyHeroNew;
    private ReadOnlyReactiveProperty<bool> anyMonsterNew;
    private ReadOnlyReactiveProperty<bool> anyAchievementNew;

    public BadgeModel(GameModel parent) {
        this.parent = parent;

        var jsonPath = Path.Combine(Application.persistentDataPath, "badge.json");
        json = new PersistentJson(jsonPath).AddTo(Disposables);
        // Loaded synchronously, because the read lists below are built from Root straight away.
        json.LoadImmediate();

        // A missing key gets an empty list, so a first run starts with nothing marked as read.
        readHeroes = ((List<object>)json.Root.SetDefaultLazy("read_heroes", () => new List<object>())).SelectReactiveCollection<object, string>(MyValueConverterProvider.Default);
        readMonsters = ((List<object>)json.Root.SetDefaultLazy("read_monsters", () => new List<object>())).SelectReactiveCollection<object, string>(MyValueConverterProvider.Default);

        readAchievements = ((List<object>)json.Root.SetDefaultLazy("read_achievements", () => new List<object>())).SelectReactiveCollection<object, string>(MyValueConverterProvider.Default);

        // One flag per id. A lookup with an id not present here throws KeyNotFoundException.
        heroNewDict = parent.HeroTypeProvider
            .AllObjects()
            .ToDictionary(heroType => heroType.Id, heroType => ObserveHeroNew(heroType).ToReadOnlyReactivePropertySafe().AddTo(Disposables));

        monsterNewDict = parent.MonsterTypeProvider
            .AllObjects()
            .ToDictionary(monsterType => monsterType.Id, monsterType => ObserveMonsterNew(monsterType).ToReadOnlyReactivePropertySafe().AddTo(Disposables));

        achievementNewDict = parent.AchievementInventory.Items
            .ToDictionary(achievement => achievement.ItemType.Id, achievement => ObserveAchievementNew(achievement).ToReadOnlyReactivePropertySafe().AddTo(Disposables));

        anyHeroNew = parent.HeroTypeProvider.AllObjects()
            .Select(heroType => heroNewDict[heroType.Id])
            .ObserveAnyTrue(false)
            .ToReadOnlyReactivePropertySafe().AddTo(Disposables);

        // This counts only monsters present in MonsterInventory. The per-type flags cover every
        // MonsterType.
        anyMonsterNew = parent.MonsterInventory.Items
            .Select(monster => monsterNewDict[monster.ItemType.Id])
            .ObserveAnyTrue(false)
            .ToReadOnlyReactivePropertySafe().AddTo(Disposables);

        anyAchievementNew = parent.AchievementInventory.Items
            .Select(achievement => achievementNewDict[achievement.ItemType.Id])
            .ObserveAnyTrue(false)
            .ToReadOnlyReactivePropertySafe().AddTo(Disposables);
    }

    public IReadOnlyReactiveProperty<bool> AnyHeroNew { get { return anyHeroNew; } }
    public IReadOnlyReactiveProperty<bool> AnyMonsterNew { get { return anyMonsterNew; } }
    public IReadOnlyReactiveProperty<bool> AnyAchievementNew { get { return anyAchievementNew; } }

    public IReadOnlyReactiveProperty<bool> IsHeroNew(HeroType heroType) {
        return heroNewDict[heroType.Id];
    }

    public IReadOnlyReactiveProperty<bool> IsMonsterNew(MonsterType monsterType) {
        return monsterNewDict[monsterType.Id];
    }

    public IReadOnlyReactiveProperty<bool> IsAchievementNew(AchievementType achievementType) {
        return achievementNewDict[achievementType.Id];
    }

    public void MarkHeroesAsRead(IEnumerable<HeroType> heroTypes) {
        foreach(var heroType in heroTypes) {
            // Only ids currently flagged new are added, and never twice, so the read lists stay
            // free of duplicates.
            if(heroNewDict[heroType.Id].Value && !readHeroes.Contains(heroType.Id)) {
                readHeroes.Add(heroType.Id);
            }
        }

        // Saves even when nothing was added.
        json.SaveImmediate();
    }

    public void MarkMonstersAsRead(IEnumerable<MonsterType> monsterTypes) {
        foreach(var monsterType in monsterTypes) {
            if(monsterNewDict[monsterType.Id].Value && !readMonsters.Contains(monsterType.Id)) {
                readMonsters.Add(monsterType.Id);
            }
        }

        json.SaveImmediate();
    }

    public void MarkAchivementsAsRead(IEnumerable<AchievementType> achievementTypes) {
        foreach(var achievementType in achievementTypes) {
            if(achievementNewDict[achievementType.Id].Value && !readAchievements.Contains(achievementType.Id)) {
                readAchievements.Add(achievementType.Id);
            }
        }

        json.SaveImmediate();
    }

    /// <summary>
    /// A hero shows as new only while its id is absent from the read list (count &lt;= 0) and its
    /// state is CanBuy. Both must hold.
    /// </summary>
    private IObservable<bool> ObserveHeroNew(HeroType heroType) {
        return new IObservable<bool>[] {
            readHeroes.CountAsObservable(heroId => heroId == heroType.Id).Select(count => count <= 0),
            parent.HeroInventory.HeroState(heroType).Select(x => (x == HeroState.CanBuy)).ToReadOnlyReactivePropertySafe(false)
        }.ObserveAllTrue();
    }

    private IObservable<bool> ObserveMonsterNew(MonsterType monsterType) {
        // Monsters have no state condition. A monster counts as new until its id is marked read.
        return readMonsters.CountAsObservable(monsterId => monsterId == monsterType.Id).Select(count => count <= 0);
    }

    /// <summary>
    /// Same rule as heroes: unread and Available.
    /// </summary>
    private IObservable<bool> ObserveAchievementNew(AchievementModel achievement) {
        return new IObservable<bool>[] {
            readAchievements.CountAsObservable(achievementId => achievementId == achievement.ItemType.Id).Select(count => count <= 0),
            achievement.CompleteState.Select(x => (x == AchievementCompleteState.Available)).ToReadOnlyReactivePropertySafe(false)
        }.ObserveAllTrue();
    }
}
