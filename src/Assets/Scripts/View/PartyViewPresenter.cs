/*
 * Presents the hero party panel: it shows or hides the view, puts the gold amount in the header,
 * and fills a list with one row per hero type, built as either an owned or an unowned row.
 * OnLoaded wires view clicks to hero commands, footer and close messages to the shared visible
 * flag, and prestige events to rebuilding the list. InitializeList builds all rows first, hands
 * them to the view, and only then starts per-row change streams that redraw a single row by its
 * index. Row refreshes are gated by visible, so a hidden panel does no row work and reopening it
 * redraws every row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ScottGarland;
using UniRx;
using UniRx.Diagnostics;
using UniRx.Operators;

public class PartyViewPresenter : GameModelPresenterBase
{
	private const string HEADER_TITLE = "パーティ";

	[EditorCopyComponent]
    public PartyView view;

	/// <summary>
	/// Shared on/off state of the panel; the footer handler, the close button and every row change
	/// stream read or write it.
	/// </summary>
	private ReactiveProperty<bool> visible;

	static readonly Logger logger = new Logger ("PartyViewPresenter");

	protected override void Initialize (IReadOnlyReactiveProperty<GameModel> gameModel)
	{
		// Without a view nothing is wired and base.Initialize is not called.
		if (!view) {
			logger.Warning ("view is null", this);
			return;
		}

		visible = new ReactiveProperty<bool> (false)
			.AddTo (gameObject);

		// Each change of visible is mirrored on the view, so the handlers below only set
		// visible.Value and never call Show or Hide themselves.
		visible
			.TakeWhileObjectExists (view)
			.Subscribe (x => {
				if (x) {
					view.Show ();
				} else {
					view.Hide ();
				}
			})
			.AddTo (gameObject);

		// The header starts with an empty amount until the gold wallet emits in OnLoaded.
		view.SetHeader (string.Empty, HEADER_TITLE);

		base.Initialize (gameModel);
	}

	protected override IDisposable OnLoaded (GameModel model)
	{
		// Collects the subscriptions of one load so they all end together when the returned
		// disposable is disposed.
		var disposable = new CompositeDisposable ();

		model.MoneyInventory.GoldWallet
			.TakeWhileObjectExists (view)
			.Subscribe (amount =>
			            view.SetHeader (
				NumberFormatter.ToString (amount.Value), HEADER_TITLE)
			)
			.AddTo (disposable);


		MessageBroker.Default
			.Receive<FooterButtonClickMessage>()
			.Subscribe (msg => {
				// The Heroes button toggles the panel; any other footer button closes it.
				if (msg.ButtonType == FooterButtonType.Heroes) {
					visible.Value = !visible.Value;
				} else {
					visible.Value = false;
				}
			})
			.AddTo (disposable);

		view.ObserveCloseClick ()
			.Subscribe (_ => visible.Value = false)
			.AddTo (disposable);

		view.ObserveClick ()
			.Subscribe (item => {
				HeroModel hero;

				// A click on an owned hero's row levels it up by one; on an unowned row it creates
				// the hero from its type, which the ObserveAdd handler in InitializeList then
				// turns into an owned row.
				if (model.HeroInventory.ItemsForIds.TryGetValue (item.id, out hero)) {
					hero.LevelUpCommand.Execute ();
				} else {
					var type = model.HeroTypeProvider.Get (item.id);
					model.HeroInventory.NewHero (type);
				}
			})
			.AddTo (disposable);

		view.ObserveTenClick ()
			.Subscribe (item => {
				HeroModel hero;

				// Ten, hundred and revive clicks act only on owned heroes; clicks on unowned rows
				// do nothing.
				if (model.HeroInventory.ItemsForIds.TryGetValue (item.id, out hero)) {
					hero.LevelUpByTenCommand.Execute ();
				} else {
					// do nothing
				}
			})
			.AddTo (disposable);

		view.ObserveHundredClick ()
			.Subscribe (item => {
				HeroModel hero;

				if (model.HeroInventory.ItemsForIds.TryGetValue (item.id, out hero)) {
					hero.LevelUpByHundredCommand.Execute ();
				} else {
					// do nothing
				}
			})
			.AddTo (disposable);

		view.ObserveReviveClick ()
			.Subscribe (item => {
				HeroModel hero;

				if (model.HeroInventory.ItemsForIds.TryGetValue (item.id, out hero)) {
					hero.FirstAidCommand.Execute ();
				} else {
					// do nothing
				}
			})
			.AddTo (disposable);

		view.ObservePrestigeClick ()
			.Subscribe (x => {
				MessageBroker.Default.Publish (PrestigeViewRequest.Default);
			})
			.AddTo (disposable);

		// Assigning a new list to this SerialDisposable disposes the previous list's subscriptions
		// first, so a rebuild never leaves two sets of row streams writing to the view.
		var initDisposable = new SerialDisposable ()
			.AddTo (disposable);

		initDisposable.Disposable = InitializeList (model);

		var prestigeBeginSubject = MessageBroker.Default.Receive<PrestigeBeginEvent> ();
		var prestigeSuccessSubject = MessageBroker.Default.Receive<PrestigeSuccessEvent> ();

		// True from a PrestigeBeginEvent until the next PrestigeSuccessEvent, then false.
		ReadOnlyReactivePropertySafe<bool> prestigeInProgress = prestigeBeginSubject
			.Select (_ => true)
			.Merge (
				prestigeSuccessSubject
				.Select (_ => false)
			)
			.ToReadOnlyReactivePropertySafe()
			.AddTo (disposable);

		prestigeSuccessSubject
			.Subscribe (x => {
				// After a successful prestige the whole list is rebuilt from the current
				// inventory.
				initDisposable.Disposable = InitializeList (model);
			})
			.AddTo(disposable);

		// Rows are tracked by fixed index and only additions are handled, so replace and reset
		// throw NotSupportedException, and removals throw only while no prestige is in progress.
		model.HeroInventory.Items.ObserveReplace ()
			.Subscribe (x => {
				throw new NotSupportedException ();
			})
			.AddTo (disposable);

		model.HeroInventory.Items.ObserveRemove ()
			.Where(_ => !prestigeInProgress.Value)
			.Subscribe (x => {
				throw new NotSupportedException ();
			})
			.AddTo (disposable);

		model.HeroInventory.Items.ObserveReset ()
			.Subscribe (x => {
				throw new NotSupportedException ();
			})
			.AddTo (disposable);

		// The prestige button's visibility follows whether the prestige command can execute.
		model.Prestige.ActivateCommand.CanExecute
			.TakeWhileObjectExists(view)
			.Subscribe (canPrestige => {
				if (canPrestige) {
					view.SetPrestigeVisible (true);
				} else {
				    view.SetPrestigeVisible (false);
				}
			})
			.AddTo (disposable);

        view.ObserveDetailClick()
            .Subscribe(listModel =>
            {
                // Looks up the owned hero by the row id and passes the whole model as the talent
                // owner, plus its user name property for the dialog.
                var request = new PartyDialogRequest(
                    model.HeroInventory.ItemsForIds[listModel.id],
                    model,
                    model.User.UserName);

                MessageBroker.Default.Publish<IPartyDialogRequest>(request);
            })
			.AddTo (disposable);



		return StableCompositeDisposableReverse.Create (disposable);
	}

    /// <summary>
    /// Snapshot of one hero for the detail dialog: every field is computed once in the constructor,
    /// so later hero changes do not show up in Model.
    /// </summary>
    class PartyDialogRequest : IPartyDialogRequest
    {
        HeroModel hero;
        IReactiveProperty<string> userName;

        public PartyDialogRequest(HeroModel hero, ITalentOwner talentOwner, IReactiveProperty<string> userName)
        {
            this.userName = userName;

            // DPS at the five grade threshold levels in the order D, C, B, A, S; levelList[0] to
            // levelList[4] feed the upAttack fields in that same order.
            var levelList = hero.ItemType.DpsListForLevelsWithTalents(new int[]{ HeroModel.LevelForGradeD, HeroModel.LevelForGradeC, HeroModel.LevelForGradeB, HeroModel.LevelForGradeA, HeroModel.LevelForGradeS }, talentOwner);
            var skillIcon = (string)hero.ItemType.UserInfo.GetValueOrDefault("skill_icon", string.Empty);

            // isMainHero compares the type id with one fixed id, and each grade section counts as
            // unlocked when the hero's current grade is at least that grade.
            model = new PartyDialogModel()
            {
                isMainHero = hero.ItemType.Id == "hero_takuto",

                iconSpriteName = (string)hero.ItemType.UserInfo.GetValueOrDefault("thumbnail", string.Empty),
                name = hero.Name.Value,
                level = hero.Level.Value.ToString(),
                grade = hero.GradeString.Value,
                attack = NumberFormatter.ToString(hero.Damage.Value),

                skillIcon = skillIcon,
                skillName = hero.HeroPower.Name,
                info = hero.HeroPower.Description.Value,

                discription = (string)hero.ItemType.UserInfo.GetValueOrDefault("bio", string.Empty),

                isUnlockedD = hero.Grade.Value >= HeroModel.GradeD,
                unlockLevelD = "Lv." + HeroModel.LevelForGradeD,
                upAttackD = NumberFormatter.ToString(levelList[0]),
                upSkillIconNameD = skillIcon,
                upSkillD = hero.HeroPower.DescriptionForGrade(HeroModel.GradeD),

                isUnlockedC = hero.Grade.Value >= HeroModel.GradeC,
                unlockLevelC = "Lv." + HeroModel.LevelForGradeC,
                upAttackC = NumberFormatter.ToString(levelList[1]),
                upSkillIconNameC = skillIcon,
                upSkillC = hero.HeroPower.DescriptionForGrade(HeroModel.GradeC),

                isUnlockedB = hero.Grade.Value >= HeroModel.GradeB,
                unlockLevelB = "Lv." + HeroModel.LevelForGradeB,
                upAttackB = NumberFormatter.ToString(levelList[2]),
                upSkillIconNameB = skillIcon,
                upSkillB = hero.HeroPower.DescriptionForGrade(HeroModel.GradeB),

                isUnlockedA = hero.Grade.Value >= HeroModel.GradeA,
                unlockLevelA = "Lv." + HeroModel.LevelForGradeA,
                upAttackA = NumberFormatter.ToString(levelList[3]),
                upSkillIconNameA = skillIcon,
                upSkillA = hero.HeroPower.DescriptionForGrade(HeroModel.GradeA),

                isUnlockedS = hero.Grade.Value >= HeroModel.GradeS,
                unlockLevelS = "Lv." + HeroModel.LevelForGradeS,
                upAttackS = NumberFormatter.ToString(levelList[4]),
                upSkillIconNameS = skillIcon,
                upSkillS = hero.HeroPower.DescriptionForGrade(HeroModel.GradeS),
            };
        }

        PartyDialogModel model;

        public PartyDialogModel Model { get { return model; }}

        /// <summary>
        /// Writes every name the dialog emits into the user name property; disposing the returned
        /// subscription ends that link.
        /// </summary>
        public IDisposable Response(IObservable<Unit> close, IObservable<string> name)
        {
            return name
                .SubscribeToProperty(userName);
        }
    }

	/// <summary>
	/// Placeholder row for a hero type not yet owned: only the buy-one button can be enabled,
	/// driven by canBuy, while attack_one and cost_one show the type's initial DPS and cost with
	/// talents applied.
	/// </summary>
	PartyListModel UnownedViewItem(HeroType heroType, bool canBuy, ITalentOwner talentOwner, BadgeModel badgeModel)
	{
		return new PartyListModel () {
			id = heroType.Id,
			isLocked = true,
			spriteName = (string)heroType.UserInfo.GetValueOrDefault("thumbnail", string.Empty),
			name = "???",
			level = "0",
			grade = "--",
			attack = "0",
			attack_one = "+" + NumberFormatter.ToString (heroType.GetInitialDpsWithTalents (talentOwner)),
			infoIconSpriteName = string.Empty,
			info = "???",
			cost_one = NumberFormatter.ToString (heroType.GetInitialCostWithTalents (talentOwner)),
			cost_ten = string.Empty,
			cost_hundred = string.Empty,
			enable_one = canBuy,
			enable_ten = false,
			enable_hundred = false,

			isDead = false,
			timeToRespawn = string.Empty,
			reviveCost = string.Empty,
			reviveEnabled = false,

			isNew = badgeModel.IsHeroNew(heroType).Value,
		};
	}

	PartyListModel OwnedViewItem(HeroModel hero, ITalentOwner talentOwner)
	{
		string timeToRespawn;
		BigInteger deltaDamage;

		// Dead heroes show the remaining cooldown as hours:minutes:seconds, with hours taken from
		// TotalHours so they can exceed 23; for example 1 day 2 h 3 min 4 s gives 26:03:04. Living
		// heroes get an empty string.
		if (!hero.IsAlive.Value) {
			if (hero.RespawnCooldownRemaining.Value > TimeSpan.Zero) {
				timeToRespawn = string.Format (
					"{0:00}:{1:00}:{2:00}",
					(int)hero.RespawnCooldownRemaining.Value.TotalHours,
					hero.RespawnCooldownRemaining.Value.Minutes,
					hero.RespawnCooldownRemaining.Value.Seconds);
			} else {
				timeToRespawn = "00:00:00";
			}
		} else {
			timeToRespawn = string.Empty;
		}

		// attack_one is the DPS gain of the next level, that is DPS at level+1 minus current DPS;
		// for example 130 at the next level against 100 now gives +30. A negative gain is clamped
		// to 0 with a warning, and at MAX_LEVEL the gain is 0.
		if (hero.Level.Value < HeroModel.MAX_LEVEL)
		{
			deltaDamage = hero.ItemType.DpsListForLevelsWithTalents (new int[] { hero.Level.Value + 1 }, talentOwner)[0] - hero.Dps.Value;

			if (deltaDamage < 0)
			{
				deltaDamage = 0;
				logger.Warning("delta damage is less than zero");
			}
		}
		else
		{
			deltaDamage = 0;
		}

		// isGradeUp is true when the next level changes the grade string, and nextGrade carries
		// the grade that level reaches.
		var nextGradeString = HeroModel.GradeStringForLevel (hero.Level.Value + 1);

		return new PartyListModel () {
			id = hero.ItemType.Id,
			isLocked = false,
			spriteName = (string)hero.ItemType.UserInfo["thumbnail"],

			name = hero.Name.Value,
			level = hero.Level.Value.ToString (),
			grade = hero.GradeString.Value,
			attack = NumberFormatter.ToString (hero.Dps.Value),

			attack_one = "+" + NumberFormatter.ToString (deltaDamage),
			infoIconSpriteName = (string)hero.ItemType.UserInfo.GetValueOrDefault("skill_icon", string.Empty),
			info = hero.HeroPower.DescriptionForGrade(hero.Grade.Value),

			cost_one = NumberFormatter.ToString (hero.LevelUpCost.Value.Value),
			cost_ten = NumberFormatter.ToString (hero.LevelUpCostByTen.Value.Value),
			cost_hundred = NumberFormatter.ToString (hero.LevelUpCostByHundred.Value.Value),

			enable_one = hero.LevelUpCommand.CanExecute.Value,
			enable_ten = hero.LevelUpByTenCommand.CanExecute.Value,
			enable_hundred = hero.LevelUpByHundredCommand.CanExecute.Value,

			isGradeUp = hero.GradeString.Value != nextGradeString,
			nextGrade = nextGradeString,

			isDead = !hero.IsAlive.Value,
			timeToRespawn = timeToRespawn,
			reviveCost = hero.FirstAidCost.Value.Value.ToString(),
			reviveEnabled = hero.FirstAidCommand.CanExecute.Value,

			isMaxLevel = (hero.Level.Value >= HeroModel.MAX_LEVEL),

			isNew = false,
		};
	}

	/// <summary>
	/// Emits a refresh signal for an unowned row when the panel opens, when the buyable state
	/// changes, or when the new badge changes; signals that arrive while the panel is hidden are
	/// dropped.
	/// </summary>
	IObservable<Unit> GetChangesUnowned(HeroType heroType, IReadOnlyReactiveProperty<HeroState> heroState, BadgeModel badgeModel)
	{
        return Observable.Merge(
			visible.Where(x => x).AsUnitObservable(),
			heroState.Select(state => state == HeroState.CanBuy).AsUnitObservable(),
			badgeModel.IsHeroNew(heroType).AsUnitObservable())
			.Where(_ => visible.Value);
	}

	/// <summary>
	/// Emits for an owned row when the panel opens or any shown hero value changes. Command
	/// availability is de-duplicated, cooldown changes count only when the whole-second value
	/// changes, and BatchFrame merges the signals of one frame into a single redraw.
	/// </summary>
	IObservable<Unit> GetChangesOwned(HeroModel hero)
	{    
		return visible
            .Where(x => x)
            .AsUnitObservable()
			.Merge (
				hero.Name.AsUnitObservable (),
				hero.Level.AsUnitObservable (),
				hero.LevelUpCost.AsUnitObservable (),
				hero.LevelUpCommand.CanExecute.DistinctUntilChanged().AsUnitObservable(),
				hero.LevelUpByTenCommand.CanExecute.DistinctUntilChanged().AsUnitObservable(),
				hero.LevelUpByHundredCommand.CanExecute.DistinctUntilChanged().AsUnitObservable(),
				hero.Damage.AsUnitObservable(),
				hero.IsAlive.AsUnitObservable(),
				hero.FirstAidCost.AsUnitObservable(),
				hero.FirstAidCommand.CanExecute.DistinctUntilChanged().AsUnitObservable(),
				hero.RespawnCooldownRemaining.DistinctUntilChanged(x => (int)x.TotalSeconds).AsUnitObservable())
				.Where (_ => visible.Value)
                .BatchFrame (); 
	}

	/// <summary>
	/// Builds one row per hero type in AllObjects order; each iteration adds exactly one item, so
	/// the captured index is also the row's position in list and in the view.
	/// </summary>
	IDisposable InitializeList(GameModel model)
	{
		var disposable = new CompositeDisposable ();
		var list = new List<PartyListModel> ();

		// Maps each hero id to the SerialDisposable holding that row's current change
		// subscription; setting its Disposable replaces the row's stream.
		var delegateList = new Dictionary<string, SerialDisposable> ();

		// Disposing this list disposes every row subscription, even though each SerialDisposable
		// is also tied to the game object.
		Disposable.Create (() => {
			foreach (var d in delegateList.Values) {
				d.Dispose ();
			}
		}).AddTo (disposable);

		using (var listReady = new Subject<Unit> ().AddTo (disposable)) {
			model.HeroTypeProvider.AllObjects ().ForEachWithIndex ((heroType, index) => {
				delegateList [heroType.Id] = new SerialDisposable ().AddTo (this.gameObject);

				HeroModel hero;
				if (model.HeroInventory.ItemsForIds.TryGetValue (heroType.Id, out hero)) {
					list.Add (OwnedViewItem (hero, model));

					delegateList [heroType.Id].Disposable = listReady.ContinueWith (_ => GetChangesOwned (hero))
						.TakeWhileObjectExists (view)
						.Subscribe (_ => view.ChangeModel (index, OwnedViewItem (hero, model)));
				} else {
					var heroState = model.HeroInventory.HeroState (heroType);
					list.Add (UnownedViewItem (heroType, heroState.Value == HeroState.CanBuy, model, model.BadgeModel));

					delegateList [heroType.Id].Disposable = listReady.ContinueWith (_ => GetChangesUnowned (heroType, heroState, model.BadgeModel))
						.TakeWhileObjectExists (view)
						.Subscribe (_ => view.ChangeModel (index, UnownedViewItem (heroType, heroState.Value == HeroState.CanBuy, model, model.BadgeModel)));
				}
			});

			// listをセットするとonAwakeが走るのでこれより前に購読してはいけない
			view.SetList (list.ToArray ());
			// Emitting and then completing listReady lets each row's ContinueWith start its change
			// stream, and this only happens after SetList has run.
			listReady.OnNext (Unit.Default);
			listReady.OnCompleted ();
		}

		// When a hero is added, its row switches from unowned to owned: it is redrawn at once and
		// its change stream is replaced; ids not found in the list are ignored.
		model.HeroInventory.Items.ObserveAdd ()
			.TakeWhileObjectExists (view)
			.Subscribe (e => {
				var hero = e.Value;
				var index = list.FindIndex (x => x.id == hero.ItemType.Id);
				if (index != -1) {
					view.ChangeModel (index, OwnedViewItem (hero, model));
					// Clearing first disposes the unowned stream before the owned one is
					// subscribed, and unlike the initial rows this stream starts immediately
					// without waiting on listReady.
					delegateList [hero.ItemType.Id].Disposable = null;
					delegateList [hero.ItemType.Id].Disposable = GetChangesOwned (hero)
						.TakeWhileObjectExists (view)
						.Subscribe (_ => view.ChangeModel (index, OwnedViewItem (hero, model)));
				}
			})
			.AddTo (disposable);

		return disposable;
	}
}
