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
        Engine.BlankClass = (go, type) => ViewClass(type, type.Name, go);
        Engine.FillBlank = c => Fill(c, 0, new HashSet<Type>());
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

    /// <summary>The main scene, a blank scene: MockPresenter and every child presenter, each serialized field filled with a blank (Fill).</summary>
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
        foreach (var go in loading) go.isBlank = true;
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
    /// <summary>The hero each hero view of the scene shows (MockPresenter's slots), and the attack effect the scene holds for each job.</summary>
    static readonly Dictionary<string, HeroJobType> Jobs = new Dictionary<string, HeroJobType>
    {
        ["mainHero"] = HeroJobType.Main, ["hero1"] = HeroJobType.Mage, ["hero2"] = HeroJobType.Axeman, ["hero3"] = HeroJobType.Archer,
        ["hero4"] = HeroJobType.Healer, ["hero5"] = HeroJobType.Monk, ["hero6"] = HeroJobType.Thief,
    };
    static readonly Dictionary<HeroJobType, Type> Effects = new Dictionary<HeroJobType, Type>
    {
        [HeroJobType.Main] = typeof(MainAttackEffect), [HeroJobType.Mage] = typeof(MageAttackEffect), [HeroJobType.Healer] = typeof(MageAttackEffect),
        [HeroJobType.Archer] = typeof(MageAttackEffect), [HeroJobType.Axeman] = typeof(MonkAttackEffect), [HeroJobType.Monk] = typeof(MonkAttackEffect),
        [HeroJobType.Thief] = typeof(ThiefAttackEffect),
    };
    /// <summary>Fields whose object sits in a panel of its own, which the code shows and hides (transform.parent).</summary>
    static readonly HashSet<string> Panels = new HashSet<string> { "PartyCell.resurrection_time", "CommonHeroUI.pearMonster" };
    /// <summary>Fields whose object sits under another field's object of the same component (a label on its button).</summary>
    static readonly Dictionary<string, string> Under = new Dictionary<string, string> { ["PartyCell.cost_resurrection"] = "resurrection_btn" };
    /// <summary>The component a prefab field's prefab holds (the damage label removes itself).</summary>
    static readonly Dictionary<string, Type> Holds = new Dictionary<string, Type> { ["TapAttackerPresenter.damagePrefab"] = typeof(DamageTextUI) };
    /// <summary>Names of the field objects that code finds by name (GameObject.Find).</summary>
    static readonly Dictionary<string, string> Names = new Dictionary<string, string> { ["FairyController.box"] = "Box" };
    /// <summary>Fields whose object the scene holds hidden until the code shows it.</summary>
    static readonly HashSet<string> Hidden = new HashSet<string> { "TutorialUI.nameDialog", "MonsterScrollUI.pairBg", "SplashManager.codeView" };
    /// <summary>Tags of the scene objects that code finds by tag (by component, by "Component.field", or by "object/field").</summary>
    static readonly Dictionary<string, string> Tags = new Dictionary<string, string>
    {
        ["HeaderUI"] = "header", ["HeaderUI.coinIcon"] = "header_coin", ["SplashManager"] = "splash", ["mainHero/view"] = "main_hero",
        ["ability1/view"] = "main_hero_skill_btn", ["OfflineGoldUI"] = "offline_gold_btn",
    };

    static readonly Type[] GameTypes = typeof(MockPresenter).Assembly.GetTypes();
    /// <summary>The class the scene holds for a field of this type on this object: from the tables, else the type's only subclass, else the type.</summary>
    static Type ViewClass(Type type, string field, GameObject on)
    {
        for (var p = on.transform; type == typeof(AttackEffectView) && p != null; p = p.parent)
            if (p.GetComponent(typeof(CommonHeroUI)) is CommonHeroUI hero) return Effects[hero.jobType];
        var all = GameTypes.Where(t => t != type && !t.IsAbstract && type.IsAssignableFrom(t)).ToList();
        return all.FirstOrDefault(t => Views.TryGetValue(type == typeof(FooterView) ? field : type.Name, out var n) && t.Name == n)
            ?? (all.Count == 1 ? all[0] : type.IsAbstract ? null : type);
    }

    /// <summary>
    /// As the scene file would hold them: each null serialized field of c a blank of its declared type (Blank), an array one
    /// blank element; then the same for each component made, never a type twice in a line. What c's code takes from its own
    /// object the blank object gives when asked (GameObject.isBlank).
    /// </summary>
    static readonly HashSet<FieldInfo> reported = new HashSet<FieldInfo>();
    static void Fill(Component c, int depth, HashSet<Type> line)
    {
        if (depth > 6 || !line.Add(c.GetType())) return;
        var prefabs = Prefabs(c.GetType());
        for (var t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component) && t != null; t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsInitOnly || f.IsNotSerialized || f.GetValue(c) != null) continue;
                var type = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
                var blank = Blank(c, t, f, type, prefabs.Contains(f), depth, line);
                if (!f.FieldType.IsArray) { if (blank != null) f.SetValue(c, blank); continue; }
                var array = Array.CreateInstance(type, blank != null ? 1 : 0);
                if (blank != null) array.SetValue(blank, 0);
                f.SetValue(c, array);
            }
        line.Remove(c.GetType());
    }

    /// <summary>
    /// A blank of a field's type: a component (the concrete view of an abstract one), a GameObject or a Transform on a blank
    /// child object named after the field, a blank prefab out of the scene for a field the code instantiates, a blank asset, "".
    /// </summary>
    static object Blank(Component c, Type t, FieldInfo f, Type type, bool prefab, int depth, HashSet<Type> line)
    {
        if (type == typeof(string)) return "";
        if (type == typeof(GameObject) || type == typeof(Transform) || typeof(Component).IsAssignableFrom(type))
        {
            var view = ViewClass(type, f.Name, c.gameObject);
            var field = t.Name + "." + f.Name; // the tables' key
            if (view == null) { if (reported.Add(f)) Console.Error.WriteLine("[scene] " + field + ": the tree has no " + type.Name + ", left null"); return null; }
            if (prefab || f.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                var loaded = Resources.Load(t.Name + "/" + f.Name, view);
                if (Holds.TryGetValue(field, out var held)) (loaded as GameObject)?.AddComponent(held);
                return loaded;
            }
            var go = new GameObject(Names.TryGetValue(field, out var name) ? name : f.Name) { isBlank = true };
            var parent = c.transform;
            if (Panels.Contains(field)) { parent = new GameObject(f.Name + "_panel") { isBlank = true }.transform; parent.SetParent(c.transform, false); }
            if (Under.TryGetValue(field, out var holder)) parent = ((Component)t.GetField(holder).GetValue(c)).transform;
            go.transform.SetParent(parent, false);
            if (Hidden.Contains(field)) go.SetActive(false);
            if (Tags.TryGetValue(field, out var fieldTag) || Tags.TryGetValue(c.name + "/" + f.Name, out fieldTag) || Tags.TryGetValue(view.Name, out fieldTag)) go.tag = fieldTag;
            if (view == typeof(GameObject)) return go;
            if (view == typeof(Transform)) return go.transform;
            var made = go.AddComponent(view);
            if (made is CommonHeroUI hero && Jobs.TryGetValue(c.name, out var job)) hero.jobType = job;
            Fill(made, depth + 1, line);
            return made;
        }
        return typeof(UnityEngine.Object).IsAssignableFrom(type) && !type.IsAbstract ? Activator.CreateInstance(type, true) : null;
    }

    /// <summary>The fields a class instantiates (ldarg.0; ldfld F; call Instantiate), read from its IL: the scene holds prefabs there.</summary>
    static readonly Dictionary<Type, List<FieldInfo>> scanned = new Dictionary<Type, List<FieldInfo>>();
    static List<FieldInfo> Prefabs(Type type)
    {
        if (scanned.TryGetValue(type, out var known)) return known;
        var prefabs = new List<FieldInfo>();
        for (var t = type; t.Assembly == typeof(MockPresenter).Assembly; t = t.BaseType)
            foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                var il = m.GetMethodBody()?.GetILAsByteArray() ?? new byte[0];
                for (int i = 1; i + 9 < il.Length; i++)
                    if (il[i - 1] == 0x02 && il[i] == 0x7B && il[i + 5] == 0x28 && Resolve(t, il, i + 6) is MethodInfo n && n.Name == "Instantiate") // ldarg.0; ldfld F; call Instantiate
                        try { prefabs.Add(t.Module.ResolveField(BitConverter.ToInt32(il, i + 1))); } catch (Exception) { }
            }
        return scanned[type] = prefabs;
    }

    static MethodBase Resolve(Type t, byte[] il, int at)
    {
        try { return t.Module.ResolveMethod(BitConverter.ToInt32(il, at)); } catch (Exception) { return null; }
    }
}
