/*
 * Drives the monster panel. It shows or hides the view in response to footer-button messages and
 * the close button, and keeps the header's mana figure current. It also turns item clicks and pair
 * choices into monster commands or confirmation dialogs. Initialize sets up visibility and the
 * header, then hands the model to the base class. OnLoaded puts every subscription into one
 * CompositeDisposable and returns it. Rows are built by OwnedViewItem and rebuilt in place when
 * GetChanges signals, which happens only while the panel is visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;

public class MonsterViewPresenter : GameModelPresenterBase
{
    const string HEADER_TITLE = "モンスター";

    public MonsterView view;

    UniRx.ReactiveProperty<bool> visible;

	static readonly UniRx.Diagnostics.Logger logger = new UniRx.Diagnostics.Logger("MonsterViewPresenter");

    protected override void Initialize(IReadOnlyReactiveProperty<GameModel> gameModel)
    {
        // Without a view nothing is wired and base.Initialize is never called, so the base class
        // never receives the model from this presenter.
        if (!view)
        {
            logger.Warning("view is null", this);
            return;
        }

        // Starts hidden: a UniRx ReactiveProperty hands its current value to each new subscriber,
        // so the subscription below hides the view at once.
        visible = new ReactiveProperty<bool>(false).AddTo(gameObject);
        visible.Subscribe(x =>
        {
            if (x)
            {
                view.Show();
            }
            else
            {
                view.Hide();
            }
        }).AddTo(gameObject);

        // The amount part stays empty until the mana wallet emits in OnLoaded.
        view.SetHeader(string.Empty, HEADER_TITLE);

        base.Initialize(gameModel);
    }

    protected override IDisposable OnLoaded(GameModel model)
    {
        var group = new CompositeDisposable();

        model.MoneyInventory.ManaWallet
            .TakeWhileObjectExists(view)
            .Subscribe((amount) =>
            {
                view.SetHeader(NumberFormatter.ToString(amount.Value), HEADER_TITLE);
            })
            .AddTo(group);

        // The Monsters footer button toggles the panel, and any other footer button hides it. For
        // example, a hidden panel is shown by a Monsters click and hidden again by a second one.
        MessageBroker.Default
            .Receive<FooterButtonClickMessage>()
            .Subscribe(msg =>
            {
                if (msg.ButtonType == FooterButtonType.Monsters)
                {
                    visible.Value = !visible.Value;
                }
                else
                {
                    visible.Value = false;
                }
            })
            .AddTo(group);

        view.ObserveCloseClick()
            .Subscribe(_ =>
            {
                visible.Value = false;
            })
            .AddTo(group);

        // Clicks carry a row id. Ids not found in ItemsForIds are ignored; otherwise the monster's
        // level-up command runs.
        view.ObserveClick()
            .Subscribe(item => 
		    {
		    	MonsterModel monster;
                if(model.MonsterInventory.ItemsForIds.TryGetValue(item.id, out monster)) {
	                monster.LevelUpCommand.Execute();
	            }
		    })
		    .AddTo(group);

        view.ObservePair()
            .Subscribe(pair =>
            {
                // Unlike the click handler, this lookup expects the id to exist and throws
                // KeyNotFoundException if it does not.
                var monster = model.MonsterInventory.ItemsForIds[pair.monster.id];

                // HeroJobType.Remove asks to unpair this monster; any other job type maps to a
                // hero id through ToHeroId.
                if (pair.jobType != HeroJobType.Remove)
                {
                    var heroId = pair.jobType.ToHeroId();
                    var others = model.MonsterInventory.MonstersPairedWithHero(heroId).ToArray();
                    // If some monster is already paired with that hero, the swap waits for the
                    // user's answer in a ReplacePairRequest dialog. Otherwise the monster is
                    // paired straight away.
                    if (others.Length >= 1)
                    {
                        MessageBroker.Default.Publish<IConfirmDialogRequest>(new ReplacePairRequest(monster, others, heroId));
                    }
                    else
                    {
                        foreach (var m in others)
                        {
                            m.RemovePair();
                        }
                        monster.PairCommand.Execute(heroId);
                    }
                }
                else
                {
                    MessageBroker.Default.Publish<IConfirmDialogRequest>(new RemovePairRequest(monster));
                }
            })
            .AddTo(group);

        // Initial rows follow the order of Items, so the index captured for each monster is its
        // row in the array passed to SetList. Each monster id gets one SerialDisposable in dict,
        // shared with the add handler below, to hold that row's update subscription.
        var list = new List<MonsterListModel>();
        var listReady = new Subject<Unit>();
        var dict = new Dictionary<string, SerialDisposable>();
        model.MonsterInventory.Items.ForEachWithIndex((monster, index) =>
        {
            list.Add(OwnedViewItem(monster, model.BadgeModel));

		    var disposable = dict.SetDefault(monster.ItemType.Id, new SerialDisposable().AddTo(group));
            // ContinueWith defers subscribing to GetChanges until listReady fires, which happens
            // only after SetList; without it, a change could call ChangeModel for a row the view
            // does not have yet.
            disposable.Disposable = listReady.ContinueWith(_ => GetChanges(monster, model.BadgeModel))
				.TakeWhileObjectExists(view)
				.Subscribe(_ =>
				{
                    view.ChangeModel(index, OwnedViewItem(monster, model.BadgeModel));
				});
		});
        view.SetList(list.ToArray());
        listReady.OnNext(Unit.Default);
        listReady.OnCompleted();

        model.MonsterInventory.Items.ObserveAdd()
            .TakeWhileObjectExists(view)
            .Subscribe(e =>
            {
                var monster = e.Value;
                // AddModel returns the new row's index, which is captured for later ChangeModel
                // calls on that row.
                var capturedIndex = view.AddModel(OwnedViewItem(monster, model.BadgeModel));

                // Assigning to a SerialDisposable disposes the subscription it held, so if this id
                // already had one, only the newest subscription keeps updating.
                var disposable = dict.SetDefault(monster.ItemType.Id, new SerialDisposable().AddTo(group));
                disposable.Disposable = null;
	            disposable.Disposable = GetChanges(monster, model.BadgeModel)
		            .TakeWhileObjectExists(view)
		            .Subscribe(_ =>
		            {
                        view.ChangeModel(capturedIndex, OwnedViewItem(monster, model.BadgeModel));
		            });
            })
        .AddTo(group);

        // Only additions are handled: a replace, removal or reset of Items throws
        // NotSupportedException inside these subscriptions.
        model.MonsterInventory.Items.ObserveReplace()
            .Subscribe(_ =>
            {
                throw new NotSupportedException();
            })
            .AddTo(group);

        model.MonsterInventory.Items.ObserveRemove()
            .Subscribe(_ =>
            {
                throw new NotSupportedException();
            })
            .AddTo(group);

        model.MonsterInventory.Items.ObserveReset()
            .Subscribe(_ =>
            {
                throw new NotSupportedException();
            })
            .AddTo(group);

        return StableCompositeDisposableReverse.Create(group);
    }

    MonsterListModel OwnedViewItem(MonsterModel model, BadgeModel badgeModel)
    {
        // Takes a snapshot of current values, so a row changes only when GetChanges triggers a
        // rebuild. Whole minutes are shown without wrapping into hours: 125 s gives (int)2.08 = 2
        // minutes and Seconds 5, so "02:05", and 3725 s gives "62:05".
        var time = model.SleepCooldownRemaining.Value;
        // partner is null when no hero is paired; its name field holds the hero id unchanged.
        return new MonsterListModel
        {
            id = model.ItemType.Id,
            spriteName = (string)model.ItemType.UserInfo.GetValueOrDefault("thumbnail", string.Empty),
            time = string.Format("{0:00}:{1:00}", (int)time.TotalMinutes, time.Seconds),
            name = model.ItemType.Name,
            level = model.Level.Value.ToString(),
            partyInfo = GetPartyAbilityDescription(model),
            otomoInfo = GetOtomoAbilityDescription(model),
            cost_one = model.LevelUpCost.Value.Value.ToString(),
            isNew = badgeModel.IsMonsterNew(model.ItemType).Value,
            enable_one = model.LevelUpCommand.CanExecute.Value,
            sleep = model.SleepCooldownRemaining.Value > TimeSpan.Zero,
            can_pair = model.PairCommand.CanExecute.Value,
            partner = model.PartnerHeroId.Value == null ?  null : new MonsterListModel.PartnerInfo
            {
                id = model.PartnerHeroId.Value,
                name = model.PartnerHeroId.Value,
            },
            isMaxLevel = model.LevelUpState.Value == MonsterLevelUpState.MaxLevel,
        };
    }

    /// <summary>
    /// Merges every value that affects a row into one signal; visible.Where(x =&gt; x) refreshes
    /// rows when the panel opens. The cooldown is compared by whole seconds, so a ticking timer
    /// updates a row at most once a second; the second cooldown comparison fires when sleep starts
    /// or ends. Signals are dropped while hidden, and BatchFrame folds one frame's signals into a
    /// single emission.
    /// </summary>
    IObservable<Unit> GetChanges(MonsterModel monster, BadgeModel badgeModel)
    {
        return Observable.Merge(
            visible.Where(x => x).AsUnitObservable(),
            monster.Level.AsUnitObservable(),
            monster.LevelUpCost.AsUnitObservable(),
            badgeModel.IsMonsterNew(monster.ItemType).AsUnitObservable(),
            monster.LevelUpCommand.CanExecute.DistinctUntilChanged().AsUnitObservable(),
            monster.SleepCooldownRemaining.DistinctUntilChanged(x => (int)x.TotalSeconds).AsUnitObservable(),
            monster.SleepCooldownRemaining.DistinctUntilChanged(x => x > TimeSpan.Zero).AsUnitObservable(),
            monster.PartnerHeroId.AsUnitObservable(),
            monster.PairState.AsUnitObservable()
        )
        .Where(_ => visible.Value)
        .BatchFrame();
    }

    /// <summary>
    /// Places the number into the item's party_ability_description template, then wraps that in the
    /// localized party-skill format. Double values go through Math.Round, which rounds halves to
    /// even: 2.5 gives "2" and 3.6 gives "4". Other talent types leave the number empty.
    /// </summary>
    string GetPartyAbilityDescription(MonsterModel monster)
    {
        if (monster.PartyAbility is Talents.Empty)
        {
            return Localization.Get("monster_view_no_ability");
        }
        var format = (string)monster.ItemType.UserInfo.GetValueOrDefault("party_ability_description", string.Empty);

        string number;
        if (monster.PartyAbility is IScalarTalent<double>)
        {
            var value = (int)Math.Round(((IScalarTalent<double>)monster.PartyAbility).Value);
            number = value.ToString();
        }
        else if (monster.PartyAbility is IScalarTalent<int>)
        {
            number = ((IScalarTalent<int>)monster.PartyAbility).Value.ToString();
        }
        else
        {
            number = String.Empty;
        }
        var description = string.Format(format, number);
        description = string.Format(Localization.Get("monster_view_party_skill_format"), description);
        return description;
    }

    string GetOtomoAbilityDescription(MonsterModel monster)
    {
        if (monster.OtomoAbility is Talents.Empty)
        {
            return Localization.Get("monster_view_no_ability");
        }

        var format = (string)monster.ItemType.UserInfo.GetValueOrDefault("otomo_ability_description", string.Empty);
        string number;
        if (monster.OtomoAbility is IScalarTalent<double>)
        {
            // Unlike the party text, doubles keep one optional decimal: 1.5 gives "1.5" and 2.0
            // gives "2".
            number = ((IScalarTalent<double>)monster.OtomoAbility).Value.ToString("0.#");
        }
        else if (monster.OtomoAbility is IScalarTalent<int>)
        {
            number = ((IScalarTalent<int>)monster.OtomoAbility).Value.ToString();
        }
        else
        {
            number = String.Empty;
        }
        var description = string.Format(format, number);
        description = string.Format(Localization.Get("monster_view_otomo_skill_format"), description);
        return description;
    }

    /// <summary>
    /// Confirmation request for pairing a monster with a hero that already has a paired monster; it
    /// stores what a yes answer needs.
    /// </summary>
    class ReplacePairRequest : IConfirmDialogRequest
    {
        MonsterModel newMonster;

        MonsterModel[] oldMonsters;

        string heroId;

        public ReplacePairRequest(MonsterModel newMonster, MonsterModel[] oldMonsters, string heroId)
        {
            this.newMonster = newMonster;
            this.oldMonsters = oldMonsters;
            this.heroId = heroId;
        }

        public string Message { get { return Localization.Get("monster_view_replace_pair"); } }

        public ConfirmDialogView.DialogBtnType DialogButtonType { get { return ConfirmDialogView.DialogBtnType.Confirm; } }

        public string YesButtonName { get { return Localization.Get("monster_view_replace_ok"); } }

        public string NoButtonName { get { return Localization.Get("monster_view_replace_cancel"); } }

        /// <summary>
        /// Returns the subscription to the answer stream, which the caller owns. On yes, each
        /// previously paired monster is unpaired before the new monster's PairCommand runs with the
        /// hero id; on no, nothing changes.
        /// </summary>
        public IDisposable Response(IObservable<bool> result)
        {
            return result.Subscribe(success =>
            {
                if (success)
                {
                    foreach (var m in oldMonsters)
                    {
                        m.RemovePair();
                    }
                    newMonster.PairCommand.Execute(heroId);
                }
            });
        }
    }

    /// <summary>
    /// Confirmation request for unpairing one monster: yes calls RemovePair, and no leaves the pair
    /// in place.
    /// </summary>
    class RemovePairRequest : IConfirmDialogRequest
    {
        MonsterModel monster;

        public RemovePairRequest(MonsterModel monster)
        {
            this.monster = monster;
        }

        public string Message { get { return Localization.Get("monster_view_remove_pair"); } }

        public ConfirmDialogView.DialogBtnType DialogButtonType { get { return ConfirmDialogView.DialogBtnType.Confirm; } }

        public string YesButtonName { get { return Localization.Get("monster_view_remove_ok"); } }

        public string NoButtonName { get { return Localization.Get("monster_view_remove_cancel"); } }

        public IDisposable Response(IObservable<bool> result)
        {
            return result.Subscribe(success =>
                {
                    if (success)
                    {
                        monster.RemovePair();
                    }
                });
        }
    }
}
