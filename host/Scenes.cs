// The host's stand-in for the scene files, which are not in the repository: it creates a scene's root objects with the
// components and serialized field values that the code names, as Unity would load them, then wakes them.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Scenes
{
    public static bool Load(string name)
    {
        switch (name)
        {
            case "DebugMenu": DebugMenuScene(); return true;
            case "TapMon": TapMonScene(); return true;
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
        store.AddComponent<MyStore>().simulator = Unpaid(store.AddComponent<StoreSimulator>());
        Ads();

        Wake();
    }

    /// <summary>Billing answers unpaid: the game's own simulator declines every purchase (a test's own call may set it to pay).</summary>
    static StoreSimulator Unpaid(StoreSimulator simulator)
    {
        simulator.simulateFailure = true;
        simulator.failureReason = UnityEngine.Purchasing.PurchaseFailureReason.PaymentDeclined;
        return simulator;
    }

    /// <summary>The ad objects that code finds by name and tag (the debug menu's ad buttons, VideoAdHelper, InterstitialAdPresenter).</summary>
    static void Ads()
    {
        var applovin = Root("Applovin", "Applovin");
        foreach (var type in new[] { typeof(ApplovinInterstitial), typeof(ApplovinVideo) })
        {
            var child = new GameObject(type.Name);
            child.transform.SetParent(applovin.transform, false);
            Fill(child.AddComponent(type), 0, new HashSet<Type>());
        }
        var interstitial = Root("AdfurikunUtility", "AdfurikunUtility");
        interstitial.AddComponent<AdfurikunUtility>();
        interstitial.AddComponent<AdfurikunUtilityUser>();
        Fill(Root("AdfurikunMovieRewardUtilityUser", "AdfurikunMovieRewardUtility").AddComponent<AdfurikunMovieRewardUtilityUser>(), 0, new HashSet<Type>());
    }

    /// <summary>The main scene: MockPresenter and every child presenter, each serialized field filled with a blank (Fill).</summary>
    static void TapMonScene()
    {
        Resources.UnloadUnusedAssets(); // fresh blank prefabs for this load
        var container = Container(ClockType.Server); // the shipped game's clock: GET /app/time
        var root = Root("MockPresenter").AddComponent<MockPresenter>();
        root.gameModelContainer = container;
        Fill(root, 0, new HashSet<Type>());
        Root("Main Camera", "MainCamera").AddComponent<Camera>();
        var store = Root("MyStore");
        store.AddComponent<MyStore>().simulator = Unpaid(store.AddComponent<StoreSimulator>());
        Ads();
        Wake();
    }

    /// <summary>The view class the scene holds for a view, where the tree has more than one.</summary>
    static readonly Dictionary<string, string> Views = new Dictionary<string, string>
    {
        ["PartyView"] = "PartyScrollUI", ["MonsterView"] = "MonsterScrollUI", ["WeaponListView"] = "WeaponListUI",
        ["ShopView"] = "ShopScrollUI", ["AchievementView"] = "AchievementScrollUI", ["EnemyView"] = "MonsterLoader",
        ["PrestigeView"] = "PrestigeUILoader", ["PrestigeResultView"] = "PrestigeResultUILoader", ["ConfirmDialogView"] = "ConfirmDialogUILoader",
        ["PartyDialogView"] = "CharacterDialogUILoader", ["EggView"] = "EggUILoader", ["ContinueDialogView"] = "ContinueDialogUILoader",
        ["TutorialDialog"] = "TutorialUILoader", ["SettingDialogView"] = "SettingDialogUILoader", ["EventRankingDialogView"] = "EventRankingDialogLoader",
        ["EventRankingRemunerationDialogView"] = "EventRankingRemunerationDialogLoader", ["EventResultDialogView"] = "EventResultDialogLoader", ["UIBasicSprite"] = "UISprite",
        ["heroes"] = "PartyButton", ["monsters"] = "MonsterButton", ["weapons"] = "WeaponButton", ["perks"] = "ShopButton",
        ["achievements"] = "AchievButton", ["events"] = "EventButton",
    };
    /// <summary>Tags of the scene objects that code finds by tag (by component, or by "Component.field").</summary>
    static readonly Dictionary<string, string> Tags = new Dictionary<string, string>
    {
        ["HeaderUI"] = "header", ["HeaderUI.coinIcon"] = "header_coin", ["SplashManager"] = "splash",
    };

    static readonly Type[] GameTypes = typeof(MockPresenter).Assembly.GetTypes();
    /// <summary>The class the scene holds for a field of this type: from the table, else the type's only subclass, else the type.</summary>
    static Type ViewClass(Type type, string field)
    {
        var all = GameTypes.Where(t => t != type && !t.IsAbstract && type.IsAssignableFrom(t)).ToList();
        return all.FirstOrDefault(t => Views.TryGetValue(type == typeof(FooterView) ? field : type.Name, out var n) && t.Name == n)
            ?? (all.Count == 1 ? all[0] : type.IsAbstract ? null : type);
    }

    /// <summary>
    /// As the scene file would hold them: c's object gets the components c's code takes from it (Scan), and each null
    /// serialized field of c a blank of its declared type: a component (the concrete view of an abstract one), a GameObject
    /// or a Transform on a child object named after the field, a blank prefab out of the scene for a field the code
    /// instantiates, a blank asset, an array of one blank asset (else empty); then the same for each component made, never
    /// a type twice in a line.
    /// </summary>
    static readonly HashSet<FieldInfo> reported = new HashSet<FieldInfo>();
    static void Fill(Component c, int depth, HashSet<Type> line)
    {
        if (depth > 6 || !line.Add(c.GetType())) return;
        var (own, prefabs) = Scan(c.GetType());
        foreach (var type in own) if (!c.GetComponent(type)) c.gameObject.AddComponent(type);
        for (var t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component) && t != null; t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsInitOnly || f.IsNotSerialized || f.GetValue(c) != null) continue;
                var type = f.FieldType;
                if (type.IsArray)
                {
                    var art = typeof(UnityEngine.Object).IsAssignableFrom(type.GetElementType()) && !typeof(Component).IsAssignableFrom(type.GetElementType());
                    var array = Array.CreateInstance(type.GetElementType(), art ? 1 : 0);
                    if (art) array.SetValue(Activator.CreateInstance(type.GetElementType(), true), 0);
                    f.SetValue(c, array);
                    continue;
                }
                if (type == typeof(GameObject) || type == typeof(Transform) || typeof(Component).IsAssignableFrom(type))
                {
                    var view = ViewClass(type, f.Name);
                    if (view == null) { if (reported.Add(f)) Console.Error.WriteLine("[scene] " + t.Name + "." + f.Name + ": the tree has no " + type.Name + ", left null"); continue; }
                    if (prefabs.Contains(f) || f.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        var prefab = Resources.Load(t.Name + "/" + f.Name, view);
                        f.SetValue(c, prefab);
                        if (prefab is Component p) Fill(p, depth + 1, line);
                        continue;
                    }
                    var go = new GameObject(f.Name);
                    go.transform.SetParent(c.transform, false);
                    if (Tags.TryGetValue(t.Name + "." + f.Name, out var fieldTag) || Tags.TryGetValue(view.Name, out fieldTag)) go.tag = fieldTag;
                    if (view == typeof(GameObject)) f.SetValue(c, go);
                    else if (view == typeof(Transform)) f.SetValue(c, go.transform);
                    else { var made = go.AddComponent(view); f.SetValue(c, made); Fill(made, depth + 1, line); }
                }
                else if (typeof(UnityEngine.Object).IsAssignableFrom(type) && !type.IsAbstract)
                    f.SetValue(c, Activator.CreateInstance(type, true));
            }
        line.Remove(c.GetType());
    }

    /// <summary>
    /// Reads a class's IL for what the scene must hold for it: the components its code takes from its own object
    /// (ldarg.0; call GetComponent&lt;T&gt;) and the fields it instantiates (ldarg.0; ldfld F; call Instantiate), which are prefabs.
    /// </summary>
    static readonly Dictionary<Type, (List<Type>, List<FieldInfo>)> scanned = new Dictionary<Type, (List<Type>, List<FieldInfo>)>();
    static (List<Type>, List<FieldInfo>) Scan(Type type)
    {
        if (scanned.TryGetValue(type, out var known)) return known;
        var own = new List<Type>();
        var prefabs = new List<FieldInfo>();
        for (var t = type; t.Assembly == typeof(MockPresenter).Assembly; t = t.BaseType)
            foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                var il = m.GetMethodBody()?.GetILAsByteArray() ?? new byte[0];
                for (int i = 1; i + 4 < il.Length; i++)
                {
                    if (il[i - 1] != 0x02) continue; // ldarg.0
                    if ((il[i] == 0x28 || il[i] == 0x6F) && Resolve(t, il, i + 1) is MethodInfo g && g.Name == "GetComponent" && g.IsGenericMethod
                        && g.DeclaringType == typeof(Component) && !g.GetGenericArguments()[0].IsAbstract && typeof(Component).IsAssignableFrom(g.GetGenericArguments()[0]))
                        own.Add(g.GetGenericArguments()[0]);
                    if (il[i] == 0x7B && i + 9 < il.Length && il[i + 5] == 0x28 && Resolve(t, il, i + 6) is MethodInfo n && n.Name == "Instantiate")
                        try { prefabs.Add(t.Module.ResolveField(BitConverter.ToInt32(il, i + 1))); } catch (Exception) { }
                }
            }
        return scanned[type] = (own, prefabs);
    }

    static MethodBase Resolve(Type t, byte[] il, int at)
    {
        try { return t.Module.ResolveMethod(BitConverter.ToInt32(il, at)); } catch (Exception) { return null; }
    }
}
