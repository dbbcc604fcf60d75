/*
 * Drives the weapon list panel: a WeaponListViewRequest message shows it, and each time it becomes
 * visible every binding between the game model and the view is rebuilt. On each show, the
 * inventory weapons are grouped by hero id into seven lists and pushed to the view through
 * SetWeapons. Subscriptions for the rune balance, hero availability, tabs and the level-up and
 * attach buttons are gathered in one CompositeDisposable. That composite sits in a
 * SerialDisposable, so hiding the panel or showing it again disposes the old set before anything
 * new is bound. Item rows refresh through GetChanges, which emits only while the panel is visible.
 */
using UnityEngine;
using UniRx;
using UniRx.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using System;
using TapMonster;

public class WeaponListViewPresenter : GameModelPresenterBase {
    static readonly Logger logger = new Logger("WeaponViewPresenter");

    public WeaponListView view;

    /// <summary>
    /// Shared visibility flag. Initialize drives view.SetVisible from it, OnLoaded builds or tears
    /// down the bindings from it, and GetChanges gates row refreshes on it.
    /// </summary>
    ReactiveProperty<bool> visibleProperty;

    protected override void Initialize(IReadOnlyReactiveProperty<GameModel> gameModel)
    {
        // Without a view the method returns before visibleProperty is created and before
        // base.Initialize runs.
        if (!view) {
            logger.Warning("view is null", this);
            return;
        }

        visibleProperty = new ReactiveProperty<bool>(false).AddTo(gameObject);
        visibleProperty
            .Subscribe(x => {
                view.SetVisible(x);
            })
            .AddTo(gameObject);
        MessageBroker.Default
            .Receive<WeaponListViewRequest>()
            .Subscribe(_ => {
                // SetValueAndForceNotify re-emits true even when the panel is already visible. A
                // repeated request therefore rebuilds all bindings and resets the selection to the
                // main hero and the attach tab.
                visibleProperty.SetValueAndForceNotify(true);
            })
            .AddTo(gameObject);
        
        // Called only after visibleProperty exists, because OnLoaded and GetChanges both read it.
        base.Initialize(gameModel);
    }

    /// <summary>
    /// Disposing the returned value removes the visibility subscription and any binding set still
    /// held in instanceDisposable.
    /// </summary>
    protected override IDisposable OnLoaded(GameModel model)
    {
        var instanceDisposable = new SerialDisposable();

        var visibilityDisposable = visibleProperty.Subscribe(x => {
            if (x) {
                // Clearing first disposes the previous binding set before new subscriptions are
                // made. Without this, a forced re-show would stack duplicate handlers on the
                // view's buttons.
                instanceDisposable.Disposable = null;
                var disposable = new CompositeDisposable();

                // Each show starts from the same state: main hero selected, attach tab active.
                view.SetSelectedHero(ViewHeroId.Main);
                view.SetAttachTabSelected(true);
                view.SetLevelUpTabSelected(false);

                // 武器アイテムをヒーローごとに分ける
                var mainHeroWeapons = new List<WeaponModel>();
                var mageHeroWeapons = new List<WeaponModel>();
                var axemanHeroWeapons = new List<WeaponModel>();
                var archerHeroWeapons = new List<WeaponModel>();
                var healerHeroWeapons = new List<WeaponModel>();
                var monkHeroWeapons = new List<WeaponModel>();
                var thiefHeroWeapons = new List<WeaponModel>();
                // A weapon whose HeroId matches none of the seven ids lands in no list and is not
                // shown.
                foreach (var weapon in model.WeaponInventory.Items) {
                    if (weapon.ItemType.HeroId == "hero_takuto") {
                        mainHeroWeapons.Add(weapon);
                    } else if (weapon.ItemType.HeroId == "hero_mary") {
                        mageHeroWeapons.Add(weapon);
                    } else if (weapon.ItemType.HeroId == "hero_josef") {
                        axemanHeroWeapons.Add(weapon);
                    } else if (weapon.ItemType.HeroId == "hero_phynn") {
                        archerHeroWeapons.Add(weapon);
                    } else if (weapon.ItemType.HeroId == "hero_sylvia") {
                        healerHeroWeapons.Add(weapon);
                    } else if (weapon.ItemType.HeroId == "hero_ken") {
                        monkHeroWeapons.Add(weapon);
                    } else if (weapon.ItemType.HeroId == "hero_yaito") {
                        thiefHeroWeapons.Add(weapon);
                    }
                }
                // Each call sizes that hero's list and binds one refresh subscription per weapon.
                // A hero with no weapons gets capacity 0 and no subscriptions.
                SetWeapons(ViewHeroId.Main, mainHeroWeapons).AddTo(disposable);
                SetWeapons(ViewHeroId.Mage, mageHeroWeapons).AddTo(disposable);
                SetWeapons(ViewHeroId.Axeman, axemanHeroWeapons).AddTo(disposable);
                SetWeapons(ViewHeroId.Archer, archerHeroWeapons).AddTo(disposable);
                SetWeapons(ViewHeroId.Healer, healerHeroWeapons).AddTo(disposable);
                SetWeapons(ViewHeroId.Monk, monkHeroWeapons).AddTo(disposable);
                SetWeapons(ViewHeroId.Thief, thiefHeroWeapons).AddTo(disposable);

                // 所持ルーン
                var lastSelectedHero = ViewHeroId.Main;
                model.MoneyInventory.RuneWallet
                    .Subscribe(rune => {
                        view.SetRune(rune.Value.ToString());
                    })
                   .AddTo(disposable);
                
                // 閉じるボタン
                view.ObserveCloseClick()
                    .Subscribe(_ => {
                        // Setting false runs the else branch of the outer subscription, which
                        // disposes this whole binding set, including this handler.
                        visibleProperty.Value = false;
                    })
                    .AddTo(disposable);

                // ヒーローの選択
                model.HeroInventory.ItemsForIds.ValueAsReadOnlyReactiveProperty("hero_takuto")
                    .Subscribe(hero => view.SetHeroEnabled(ViewHeroId.Main, hero != null))
                    .AddTo(disposable);
                // Same pattern for the remaining heroes: a hero button is enabled only while the
                // hero inventory holds a non-null entry for that id.
                model.HeroInventory.ItemsForIds.ValueAsReadOnlyReactiveProperty("hero_mary")
                    .Subscribe(hero => view.SetHeroEnabled(ViewHeroId.Mage, hero != null))
                    .AddTo(disposable);
                model.HeroInventory.ItemsForIds.ValueAsReadOnlyReactiveProperty("hero_josef")
                    .Subscribe(hero => view.SetHeroEnabled(ViewHeroId.Axeman, hero != null))
                    .AddTo(disposable);
                model.HeroInventory.ItemsForIds.ValueAsReadOnlyReactiveProperty("hero_phynn")
                    .Subscribe(hero => view.SetHeroEnabled(ViewHeroId.Archer, hero != null))
                    .AddTo(disposable);
                model.HeroInventory.ItemsForIds.ValueAsReadOnlyReactiveProperty("hero_sylvia")
                    .Subscribe(hero => view.SetHeroEnabled(ViewHeroId.Healer, hero != null))
                    .AddTo(disposable);
                model.HeroInventory.ItemsForIds.ValueAsReadOnlyReactiveProperty("hero_ken")
                    .Subscribe(hero => view.SetHeroEnabled(ViewHeroId.Monk, hero != null))
                    .AddTo(disposable);
                model.HeroInventory.ItemsForIds.ValueAsReadOnlyReactiveProperty("hero_yaito")
                    .Subscribe(hero => view.SetHeroEnabled(ViewHeroId.Thief, hero != null))
                    .AddTo(disposable);
                // lastSelectedHero is captured by this handler and by the attach handler below. It
                // restarts at Main on every show, matching the SetSelectedHero call above.
                view.ObserveHeroClick().Subscribe(heroId => {
                    view.SetSelectedHero(heroId);
                    lastSelectedHero = heroId;
                })
                .AddTo(disposable);

                // タブ切り替え
                view.ObserveAttachTabClick()
                    .Subscribe(_ => {
                        view.SetAttachTabSelected(true);
                        view.SetLevelUpTabSelected(false);
                    })
                    .AddTo(disposable);
                view.ObserveLevelUpClick()
                    .Subscribe(_ => {
                        view.SetAttachTabSelected(false);
                        view.SetLevelUpTabSelected(true);
                    })
                    .AddTo(disposable);

                // ボタン
                view.ObserveItemLevelUp()
                    .Subscribe(item => {
                        // Rows carry their WeaponModel in State, as set in ToViewItem, so the cast
                        // recovers the model the row was built from.
                        var weapon = (WeaponModel)item.State;
                        weapon.LevelUpCommand.Execute();
                    })
                    .AddTo(disposable);
		            view.ObserveItemAttach()
		                .Subscribe(item => {
		                    var weapon = (WeaponModel)item.State;
		                    // Attaching is exclusive per hero, so every weapon already attached to
		                    // the selected hero is detached first. ToArray snapshots that set, so
		                    // detaching cannot change the sequence while it is being walked.
		                    var heroId = lastSelectedHero.ToHeroId();
		                    var attachedWeapons = model.WeaponInventory.WeaponsAttachedWithHero(heroId).ToArray();
		                    foreach (var x in attachedWeapons) {
		                        x.Detach();
		                    }
		                    weapon.AttachCommand.Execute(heroId);
		                })
		                .AddTo(disposable);

                // Handing the set to the SerialDisposable lets the next show, a hide, or disposal
                // of OnLoaded's result release it.
                instanceDisposable.Disposable = disposable;
            } else {
                instanceDisposable.Disposable = null;
            }
        });

        return StableCompositeDisposableReverse.Create(instanceDisposable, visibilityDisposable);
    }

    /// <summary>
    /// Sets the hero's list capacity to the weapon count, then subscribes each weapon's change
    /// stream so that it rewrites row i with a fresh Item. The index travels as subscription state.
    /// For example, three mage weapons give capacity 3 and rows 0, 1 and 2. The returned composite
    /// owns every row subscription.
    /// </summary>
    IDisposable SetWeapons(ViewHeroId heroId, List<WeaponModel> weapons)
    {
        var disposable = new CompositeDisposable();

        view.SetItemCapacity(heroId, weapons.Count);
        for (var i = 0; i < weapons.Count; i++) {
            var weapon = weapons[i];
            GetChanges(weapon)
                .SubscribeWithState(i, (_, j) => {
                    view.SetItem(heroId, j, ToViewItem(weapon));
                })
                .AddTo(disposable);
        }

        return disposable;
    }

    /// <summary>
    /// Builds a snapshot of the weapon's current values. The icon name is the "icon" user-info
    /// entry plus ".png", so a missing entry yields just ".png". IsAttached is the negation of
    /// AttachCommand.CanExecute. LevelUpCost is formatted with "N0": group separators, no decimals.
    /// </summary>
    WeaponListView.Item ToViewItem(WeaponModel weapon)
    {
        var partyAbilityDescription = string.Format(Localization.Get("weapon_list_view_party_skill_format"), GetPartyAbilityDescription(weapon));
        var weaponAbilityDescription = string.Format(Localization.Get("weapon_list_view_weapon_skill_format"), GetWeaponAbilityDescription(weapon));

        return new WeaponListView.Item {
            Name = weapon.ItemType.Name,
            IconSpriteName = (string)weapon.ItemType.UserInfo.GetValueOrDefault("icon", string.Empty) + ".png",
            Level = weapon.Level.Value.ToString(),
            IsLevelMax = weapon.LevelUpState.Value == WeaponLevelUpState.MaxLevel,
            PartySkill = partyAbilityDescription,
            WeaponSkill = weaponAbilityDescription,
            LevelUpCost = weapon.LevelUpCost.Value.Value.ToString("N0"),
            CanLevelUp = weapon.LevelUpCommand.CanExecute.Value,
            IsAttached = !weapon.AttachCommand.CanExecute.Value,
            Rarity = WeaponListView.RarityFromValue(weapon.ItemType.Rarity),
            State = weapon
        };
    }

    /// <summary>
    /// Emits once per frame in which something shown in the row changed: the panel turning visible,
    /// the level, the cost, or either command's CanExecute. visibleProperty replays its current
    /// true value on subscription, so each row is filled in the first batch. The second Where drops
    /// changes that occur while the panel is hidden, and BatchFrame merges several changes in one
    /// frame into one refresh.
    /// </summary>
    IObservable<Unit> GetChanges(WeaponModel weapon)
    {
        return visibleProperty
            .Where(x => x)
            .AsUnitObservable()
            .Merge(
                weapon.Level.AsUnitObservable(),
                weapon.LevelUpCost.AsUnitObservable(),
                weapon.LevelUpCommand.CanExecute.AsUnitObservable(),
                weapon.AttachCommand.CanExecute.AsUnitObservable())
            .Where(_ => visibleProperty.Value)
            .BatchFrame();
    }

    /// <summary>
    /// An empty talent gives the localized no-ability text. Otherwise the value fills {0} of the
    /// weapon's "party_ability_description" entry. Doubles keep at most one decimal, so 1.5 gives
    /// "1.5" and 2.0 gives "2". Talents that are neither double nor int scalars give an empty
    /// value.
    /// </summary>
    string GetPartyAbilityDescription(WeaponModel weapon)
    {
        if (weapon.PartyAbility is Talents.Empty) {
            return Localization.Get("weapon_list_view_no_ability");
        }

        var description = (string)weapon.ItemType.UserInfo.GetValueOrDefault("party_ability_description", string.Empty);

        string value;
        if (weapon.PartyAbility is IScalarTalent<double>) {
            value = ((IScalarTalent<double>)weapon.PartyAbility).Value.ToString("0.#");
        } else if (weapon.PartyAbility is IScalarTalent<int>) {
            value = ((IScalarTalent<int>)weapon.PartyAbility).Value.ToString();
        } else {
            value = string.Empty;
        }

        return string.Format(description, value);
    }

    /// <summary>
    /// Same shape as the party description, but double values are rounded to a whole number.
    /// Math.Round rounds halves to even, so 2.6 gives "3" and 2.5 gives "2".
    /// </summary>
    string GetWeaponAbilityDescription(WeaponModel weapon)
    {
        if (weapon.WeaponAbility is Talents.Empty) {
            return Localization.Get("weapon_list_view_no_ability");
        }

        var description = (string)weapon.ItemType.UserInfo.GetValueOrDefault("weapon_ability_description", string.Empty);

        string value;
        if (weapon.WeaponAbility is IScalarTalent<double>) {
            value = ((int)Math.Round(((IScalarTalent<double>)weapon.WeaponAbility).Value)).ToString();
        } else if (weapon.WeaponAbility is IScalarTalent<int>) {
            value = ((IScalarTalent<int>)weapon.WeaponAbility).Value.ToString();
        } else {
            value = string.Empty;
        }

        return string.Format(description, value);
    }
}
