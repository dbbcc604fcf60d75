// The host's stand-in for the scene files, which are not in the repository: it creates a scene's root objects with the
// components and serialized field values that the code names, as Unity would load them, then wakes them.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Scenes
{
    public static bool Load(string name)
    {
        switch (name)
        {
            case "DebugMenu": DebugMenuScene(); return true;
            default: return false;
        }
    }

    static readonly List<GameObject> loading = new List<GameObject>();

    /// <summary>A root object of the scene being loaded: inactive until the whole scene is set up, as Unity wakes a loaded scene.</summary>
    static GameObject Root(string name, string tag = null)
    {
        var go = new GameObject(name);
        if (tag != null) go.tag = tag;
        go.SetActive(false);
        loading.Add(go);
        return go;
    }

    static void Wake()
    {
        foreach (var go in loading) go.SetActive(true);
        loading.Clear();
    }

    static TextAsset Data(string file)
    {
        return new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", file)));
    }

    static GameModelContainer Container(ClockType clockType)
    {
        var container = Root("GameModelContainer", "GameModelContainer").AddComponent<GameModelContainer>();
        container.clockInfo = new ClockInfo { ClockType = clockType };
        container.heroTypesJson = Data("hero_types.json");
        container.monsterTypesJson = Data("monster_types.json");
        container.weaponTypesJson = Data("weapon_types.json");
        container.eggTypesJson = Data("egg_types.json");
        container.achievementTypesJson = Data("achievement_types.json");
        container.perkTypesJson = Data("perk_types.json");
        container.tutorialTypesJson = Data("tutorial_types.json");
        container.enemyTypesJson = Data("enemy_types.json");
        container.defaultHeroesJson = Data("default_heroes.json");
        return container;
    }

    static void DebugMenuScene()
    {
        var container = Container(ClockType.Local);

        var views = Root("DebugMenu");
        var menu = views.AddComponent<DebugMenu>();
        menu.gameModelContainer = container;
        menu.partyGui = views.AddComponent<PartyGui>();
        menu.monsterGui = views.AddComponent<MonsterGui>();
        menu.monsterGui.partyGui = menu.partyGui;
        menu.weaponListGui = views.AddComponent<WeaponListGui>();
        menu.achievementGui = views.AddComponent<AchievementGui>();
        menu.perkGui = views.AddComponent<PerkGui>();
        menu.prestigeGui = views.AddComponent<PrestigeGui>();

        var presenters = Root("DebugMenuPresenter");
        var root = presenters.AddComponent<DebugMenuPresenter>();
        root.debugMenu = menu;
        root.gameModelContainer = container;
        root.logInOutPresenter = presenters.AddComponent<LogInOutPresenter>();
        root.gameCenterPresenter = presenters.AddComponent<GameCenterPresenter>();
        root.partyViewPresenter = presenters.AddComponent<PartyViewPresenter>();
        root.partyViewPresenter.view = menu.partyGui;
        root.monsterViewPresenter = presenters.AddComponent<MonsterViewPresenter>();
        root.monsterViewPresenter.view = menu.monsterGui;
        root.weaponListViewPresenter = presenters.AddComponent<WeaponListViewPresenter>();
        root.weaponListViewPresenter.view = menu.weaponListGui;
        root.achievementViewPresenter = presenters.AddComponent<AchievementViewPresenter>();
        root.achievementViewPresenter.view = menu.achievementGui;
        root.shopViewPresenter = presenters.AddComponent<ShopViewPresenter>();
        root.shopViewPresenter.view = menu.perkGui;
        root.prestigeViewPresenter = presenters.AddComponent<PrestigeViewPresenter>();
        root.prestigeViewPresenter.view = menu.prestigeGui;

        var store = Root("MyStore");
        store.AddComponent<MyStore>().simulator = store.AddComponent<StoreSimulator>();

        Wake();
    }
}
