/*
 * Owns the lifecycle of one GameModel for the scene. CreateModel picks a clock from clockInfo,
 * loads each type catalog from its JSON text asset, builds the model from the save file and
 * publishes it through Model. Along the way it applies a pending ex file, recovers from a failed
 * load by restoring the backup, starts a 10-second autosave and refreshes the backup copy.
 * DestroyModel and OnDestroy release the model, and OnDestroy also saves it first. Awake must run
 * before CreateModel, because it creates the reactive property and the serial disposable that
 * CreateModel uses.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using MiniJSON;
using UniRx;
using UniRx.Diagnostics;
using UnityEngine;
using UnityEngine.SceneManagement;
using Logger = UniRx.Diagnostics.Logger;

/// <summary>
/// <see cref="GameModel"/>のインスタンスを格納し、生成と解放を手動で行うコンポーネント
/// </summary>
public class GameModelContainer : MonoBehaviour
{
    private static Logger logger = new Logger("GameModelContainer");

    /// <summary>
    /// シーンに単一のインスタンスが存在するようにタグ付けされたオブジェクトからコンポーネントを検索して返します
    /// </summary>
    public static GameModelContainer FindWithTag()
    {
        // Returns null when no object carries the tag. It also returns null if the tagged object
        // has no GameModelContainer component.
        var model = GameObject.FindWithTag("GameModelContainer");
        if (model)
            return model.GetComponent<GameModelContainer>();
        return null;
    }

    /// <summary>
    /// 時計の種類とパラメータ
    /// </summary>
    public ClockInfo clockInfo;

    /// <summary>
    /// 全ての<see cref="HeroType"/>が格納されたJSONファイルを指定します
    /// </summary>
    public TextAsset heroTypesJson;

    /// <summary>
    /// 全ての<see cref="MonsterType"/>が格納されたJSONファイルを指定します
    /// </summary>
    public TextAsset monsterTypesJson;

    /// <summary>
    /// 全ての<see cref="TapMonster.WeaponType"/>が格納されたJSONファイルを指定します
    /// </summary>
    public TextAsset weaponTypesJson;

    /// <summary>
    /// 全ての<see cref="EggType"/>が格納されたJSONファイルを指定します
    /// </summary>
    public TextAsset eggTypesJson;

    /// <summary>
    /// 全ての<see cref="AchievementType"/>が格納されたJSONファイルを指定します
    /// </summary>
    public TextAsset achievementTypesJson;

    /// <summary>
    /// 全ての<see cref="PerkType"/>が格納されたJSONファイルを指定します
    /// </summary>
    public TextAsset perkTypesJson;

    /// <summary>
    /// 全ての<see cref="TutorialType"/>が格納されたJSONファイルを指定します
    /// </summary>
    public TextAsset tutorialTypesJson;

    /// <summary>
    /// 全ての<see cref="EnemyType"/>が格納されたJSONファイルを指定します
    /// </summary>
    public TextAsset enemyTypesJson;

    /// <summary>
    /// Read by DefaultHeroes, which expects a JSON object with a "heroes" array rather than a bare
    /// array.
    /// </summary>
    public TextAsset defaultHeroesJson;

    /// <summary>
    /// Created in Awake and tied to the GameObject. A null Value means no model exists, and both
    /// DestroyModel and OnDestroy use that as their guard.
    /// </summary>
    private ReactiveProperty<GameModel> model;

    /// <summary>
    /// CreateModelで生成したインスタンスを購読します
    /// </summary>
    public IReadOnlyReactiveProperty<GameModel> Model
    {
        get { return model; }
    }

    /// <summary>
    /// Holds the clocks and autosave subscription of the current model. Assigning a new Disposable
    /// disposes the previous one, and assigning null disposes it and leaves nothing.
    /// </summary>
    private SerialDisposable modelDisposable;

    /// <summary>
    /// Set to true only when CreateModel has copied an ex file over the current save. Nothing in
    /// this class sets it back to false.
    /// </summary>
    private bool shouldResetExId;
    public bool ShouldResetExId
    {
        get { return shouldResetExId; }
    }

    /// <summary>
    /// All four files sit under persistentDataPath. "game_model" is the live save, "game_model_ex"
    /// is a replacement applied at the next CreateModel, "game_model_bak" is the last save that
    /// loaded successfully, and "game_model_crashed" keeps a save that failed to load.
    /// </summary>
    public static string CurrentDataPath
    {
        get { return Path.Combine(Application.persistentDataPath, "game_model"); }
    }
    public static string ExDataPath
    {
        get { return Path.Combine(Application.persistentDataPath, "game_model_ex"); }
    }
    public static string BackupDataPath
    {
        get { return Path.Combine(Application.persistentDataPath, "game_model_bak"); }
    }
    public static string CrashedDataPath
    {
        get { return Path.Combine(Application.persistentDataPath, "game_model_crashed"); }
    }

    /// <summary>
    /// GameModelを生成します
    /// すでに生成されたインスタンスがある場合は例外を投げます
    /// </summary>
    public void CreateModel()
    {
        // If Awake has not run yet, model is still null, and this line throws
        // NullReferenceException instead.
        if (model.Value != null)
            throw new InvalidOperationException("CreateModel is called multiple times.");

        logger.Log("create model");

        // The ex file replaces the live save and is then deleted, so it is applied only once.
        if (File.Exists(ExDataPath))
        {
            File.Copy(ExDataPath, CurrentDataPath, true);
            File.Delete(ExDataPath);
            shouldResetExId = true;
        }

        var services = new ServiceContainer();
        var disposable = new CompositeDisposable();

        IClock clock = null;
        // Server and Local clocks are added to the disposable so they are released along with the
        // model, while the Offline clock is not registered. Local values are in hours and seconds:
        // an offset of 1.5 gives 90 minutes, and a delay of 0.5 gives 500 ms. An unknown type
        // throws before any catalog is loaded.
        if (clockInfo.ClockType == ClockType.Server)
        {
            clock = new ServerClock().AddTo(disposable);
        }
        else if (clockInfo.ClockType == ClockType.Local)
        {
            var c = new LocalClock().AddTo(disposable);
            c.CurrentTimeOffset = TimeSpan.FromHours(clockInfo.LocalCurrentTimeOffset);
            c.FetchDelay = TimeSpan.FromSeconds(clockInfo.LocalFetchDelay);
            clock = c;
        }
        else if (clockInfo.ClockType == ClockType.Offline)
        {
            clock = new OfflineClock();
        }
        else
        {
            throw new InvalidOperationException();
        }

        var heroTypeContainer = LoadItemTypes(heroTypesJson.text, new HeroType.Converter());
        var monsterTypeContainer = LoadItemTypes(monsterTypesJson.text, new MonsterType.Converter());
        // Monster, weapon and egg catalogs are registered before the achievement catalog is
        // loaded, so the container already holds them when it is handed to the achievement
        // converter.
        services.AddService(typeof(IdedObjectContainer<MonsterType>), monsterTypeContainer);
        var weaponTypeContainer = LoadItemTypes(weaponTypesJson.text, new TapMonster.WeaponType.Converter());
        services.AddService(typeof(IdedObjectContainer<TapMonster.WeaponType>), weaponTypeContainer);
        var eggTypeContainer = LoadItemTypes(eggTypesJson.text, new EggType.Converter());
        services.AddService(typeof(IdedObjectContainer<EggType>), eggTypeContainer);
        var achievementTypeContainer = LoadItemTypes(achievementTypesJson.text,
            new AchievementType.Converter(services));
        var perkTypeContainer = LoadItemTypes(perkTypesJson.text, new PerkType.Converter());
        var tutorialTypeContainer = LoadItemTypes(tutorialTypesJson.text, new TutorialType.Converter());

        var eventApi = new EventApi();

        // DefaultHeroes is passed as a method group, so its JSON is parsed only when the model
        // invokes it, once per call.
        var creationContext = new GameModelCreationContext
        {
            GameServices = services,
            Clock = clock,
            HeroTypeProvider = heroTypeContainer,
            MonsterTypeProvider = monsterTypeContainer,
            WeaponTypeProvider = weaponTypeContainer,
            EggTypeProvider = eggTypeContainer,
            AchievementTypeProvider = achievementTypeContainer,
            PerkTypeProvider = perkTypeContainer,
            TutorialTypeProvider = tutorialTypeContainer,
            EventTypeProvider = new TapMonster.EventTypeGenerator(),
            EnemyTypeContainer = LoadEnemyTypes(enemyTypesJson.text, new EnemyType.Converter()),
            DefaultHeroes = DefaultHeroes,

            UserApi = new UserApi(),
            DiamondPurchaseApiIOS = new DiamondPurchaseApiIOS(),
            DiamondPurchaseApiAndroid = new DiamondPurchaseApiAndroid(),
            DiamondConsumeApi = new DiamondConsumeApi(),
            EventApi = eventApi
        };

        try
        {
            // On failure, the broken save is first copied aside to the crashed path. If a backup
            // exists, it overwrites the live save, the clocks are disposed and the active scene
            // reloads, returning with Model still null. If there is no backup, the exception is
            // rethrown.
            model.Value = new GameModel(CurrentDataPath, creationContext);
        }
        catch (Exception e)
        {
            Debug.LogError(string.Format("GAME MODEL CRASH, exception={0}", e));
            File.Copy(CurrentDataPath, CrashedDataPath, true);

            if (File.Exists(BackupDataPath))
            {
                logger.Warning("load backup");

                File.Copy(BackupDataPath, CurrentDataPath, true);
                disposable.Dispose();
                SceneManager.LoadScene(SceneManager.GetActiveScene().name);

                return;
            }
            throw;
        }

        // Saves every 10 seconds on the thread pool. The subscription belongs to this model's
        // disposable, so clearing modelDisposable stops it.
        Observable.Interval(TimeSpan.FromSeconds(10))
            .Subscribe(_ =>
            {
                logger.Log("autosave");
                model.Value.Save(Scheduler.ThreadPool);
            })
            .AddTo(disposable);

        // A fresh game has no save file yet. Writing one here lets the backup copy below succeed.
        if (!File.Exists(CurrentDataPath))
        {
            model.Value.SaveImmediate();
        }

        // The backup is refreshed only after a successful load, so it always holds a save that has
        // loaded at least once.
        File.Copy(CurrentDataPath, BackupDataPath, true);

        modelDisposable.Disposable = disposable;
    }

    /// <summary>
    /// 生成したGameModelを解放します
    /// 生成を行っていない、もしくはすでに解放されている場合は何もせずにreturnします
    /// </summary>
    public void DestroyModel()
    {
        if (model.Value == null)
            return;

        logger.Log("destroy model");

        // Autosave and clocks are torn down before the model is disposed, so no autosave tick can
        // reach a disposed model.
        modelDisposable.Disposable = null;
        model.Value.Dispose();
        model.Value = null;
    }

    private void Awake()
    {
        model = new ReactiveProperty<GameModel>().AddTo(gameObject);
        modelDisposable = new SerialDisposable().AddTo(gameObject);
    }

    // Backは呼ばれないのでここでセーブ
    private void OnDestroy()
    {
        // Saves synchronously before disposing. modelDisposable is not cleared here; it is
        // released with the GameObject through AddTo.
        if (model.Value == null)
        {
            return;
        }

        logger.Log("save on destroy");
        
        model.Value.SaveImmediate();
        model.Value.Dispose();
        model.Value = null;
    }

    /// <summary>
    /// The JSON must be a top-level array, otherwise the cast throws InvalidCastException. Each
    /// element goes through the converter in order, and an empty array gives an empty container.
    /// </summary>
    private IdedObjectContainer<T> LoadItemTypes<T>(string json, IValueConverter<object, T> converter)
        where T : IIdedObject
    {
        return new IdedObjectContainer<T>(
            ((List<object>)Json.Deserialize(json))
            .Select(x => converter.Convert(x))
            .ToArray());
    }

    /// <summary>
    /// Parses the same way as LoadItemTypes, but builds the dedicated EnemyTypeContainer.
    /// </summary>
    private EnemyTypeContainer LoadEnemyTypes(string json, IValueConverter<object, EnemyType> converter)
    {
        return new EnemyTypeContainer(
            ((List<object>)Json.Deserialize(json))
            .Select(x => converter.Convert(x))
            .ToArray());
    }

    private List<object> DefaultHeroes()
    {
        var obj = (Dictionary<string, object>)Json.Deserialize(defaultHeroesJson.text);
        // Throws KeyNotFoundException if the object has no "heroes" key.
        return (List<object>)obj["heroes"];
    }
}
