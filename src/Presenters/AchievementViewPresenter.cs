/*
 * Drives the mission panel: shows or hides it from footer-button messages and its close button,
 * keeps the header showing the diamond balance, and builds one list row per non-hidden achievement
 * type. Initialize sets the header title before handing over to the base class, and OnLoaded wires
 * every subscription into one disposable. The shared `visible` property is created in OnLoaded and
 * read by GetChanges, so it must exist before InitializeList runs. After the list is first filled,
 * each row is rebuilt only from merged model changes while the panel is visible. Any structural
 * change to the achievement item collection throws NotSupportedException.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

public class AchievementViewPresenter : GameModelPresenterBase
{
	const string HEADER_TITLE = "ミッション";

	public AchievementView view;
	/// <summary>
	/// Recreated on each load and disposed with that load's subscriptions; starts false so the
	/// panel is hidden until the footer button is pressed.
	/// </summary>
	ReactiveProperty<bool> visible;

	static readonly UniRx.Diagnostics.Logger logger = new UniRx.Diagnostics.Logger ("AchievementViewPresenter");

	protected override void Initialize (IReadOnlyReactiveProperty<GameModel> gameModel)
	{
		// Returning before base.Initialize skips the base setup, so nothing is loaded for a
		// missing view.
		if (!view) {
			logger.Warning ("view is null", this);
			return;
		}
		// The amount stays empty until the diamond wallet subscription below supplies it.
		view.SetHeader (string.Empty, HEADER_TITLE);
		base.Initialize (gameModel);
	}

	protected override IDisposable OnLoaded (GameModel model)
	{
		var disposable = new CompositeDisposable ();
		visible = new ReactiveProperty<bool> (false).AddTo (disposable);
		visible
			.TakeWhileObjectExists (view)
			.Subscribe (x => {
				if (x) {
					view.Show ();
				} else {
					view.Hide ();
				}
			})
			.AddTo (disposable);
		model.MoneyInventory.DiamondWallet
			.TakeWhileObjectExists (view)
			.Subscribe (amount => view.SetHeader (NumberFormatter.ToString (amount.Value), HEADER_TITLE))
			.AddTo (disposable);
		// The Achievements button toggles the panel, and any other footer button closes it.
		MessageBroker.Default.Receive<FooterButtonClickMessage>().Subscribe (msg => {
			if (msg.ButtonType == FooterButtonType.Achievements) {
				visible.Value = !visible.Value;
			} else {
				visible.Value = false;
			}
		}).AddTo (disposable);
		view.ObserveCloseClick().Subscribe (_ => visible.Value = false).AddTo (disposable);
		// A click on a row completes the matching achievement; ids not found in the inventory are
		// ignored.
		view.ObserveClick ().Subscribe (item => {
			AchievementModel achievement;
			if (model.AchievementInventory.ItemsForIds.TryGetValue(item.id, out achievement)) {
				achievement.CompleteCommand.Execute();
			}
		}).AddTo(disposable);
		// Must come after `visible` is assigned, because GetChanges reads it when the row
		// subscriptions start.
		InitializeList (model).AddTo (disposable);
		// Rows are built once from the inventory; an add, replace, remove or reset of its items
		// throws NotSupportedException.
		model.AchievementInventory.Items
			.ObserveAdd ()
			.Subscribe (_ => {
				throw new NotSupportedException ();
			})
			.AddTo (disposable);
		model.AchievementInventory.Items
			.ObserveReplace ()
			.Subscribe (_ => {
				throw new NotSupportedException ();
			})
			.AddTo (disposable);
		model.AchievementInventory.Items
			.ObserveRemove ()
			.Subscribe (_ => {
				throw new NotSupportedException ();
			})
			.AddTo (disposable);
		model.AchievementInventory.Items
			.ObserveReset ()
			.Subscribe (_ => {
				throw new NotSupportedException ();
			})
			.AddTo (disposable);
		return StableCompositeDisposableReverse.Create (disposable);
	}

	IDisposable InitializeList (GameModel model)
	{
		var group = new CompositeDisposable ();
		var list = new List<AchievementListModel> ();
		// Row change subscriptions are chained behind this subject, so they start only after
		// SetList has given the view its rows.
		using (var listReady = new Subject<Unit> ()) {
			// Keyed by achievement type id; each entry holds the change subscription for one row
			// and is also owned by `group`.
			var dict = new Dictionary<string, SerialDisposable> ();
			model.AchievementTypeProvider.AllObjects ()
				.Where(x => !x.Hidden)
				.ForEachWithIndex ((achievementType, index) => {
					dict [achievementType.Id] = new SerialDisposable ().AddTo (group);
					AchievementModel achievement;
					if (model.AchievementInventory.ItemsForIds.TryGetValue(achievementType.Id, out achievement)) {
						list.Add (ViewItem (achievement, model.BadgeModel, model.GameServices));
						// Whenever GetChanges emits, the row at this index is replaced with a
						// freshly built view model.
						dict [achievementType.Id].Disposable = listReady
							.ContinueWith (_ => GetChanges (achievement, model.BadgeModel, model.GameServices))
							.TakeWhileObjectExists (view)
							.Subscribe (_ => view.ChangeModel (index, ViewItem (achievement, model.BadgeModel, model.GameServices)));
					} else {
						logger.ErrorFormatLazy ("achievement `{0}' not found", achievementType.Id);
					}
				});
			view.SetList (list.ToArray ());
			listReady.OnNext (Unit.Default);
			listReady.OnCompleted ();
		}
		return group;
	}

	AchievementListModel ViewItem (AchievementModel achievement, BadgeModel badgeModel, IServiceProvider gameServices)
	{
		string remunerationText;
		// The reward is read as a diamond amount; a reward of another type makes this cast throw.
		int amount = ((Rewards.Diamonds)achievement.ItemType.Reward).Amount.Value;
		remunerationText = amount.ToString ();
		string rateText;
		if (achievement.ItemType.UnlockCondition is IIncrementalCondition<int>) {
			var condition = (IIncrementalCondition<int>)achievement.ItemType.UnlockCondition;
			var goal = condition.Goal;
			// Progress is capped at the goal, so progress 150 with goal 100 shows "100/100"; N0
			// adds group separators, as in "1,234/5,000".
			var progress = Math.Min (condition.GetProgress (gameServices).Value, goal);
			rateText = string.Format ("{0:N0}/{1:N0}", progress, goal);
		} else if (achievement.ItemType.UnlockCondition is IIncrementalCondition<ScottGarland.BigInteger>) {
			var condition = (IIncrementalCondition<ScottGarland.BigInteger>)achievement.ItemType.UnlockCondition;
			var goal = condition.Goal;
			var progress = condition.GetProgress (gameServices).Value;
			// Same cap for large-number goals, with both sides formatted by NumberFormatter.
			if (progress > goal) {
				progress = goal;
			}
			rateText = string.Format ("{0}/{1}", NumberFormatter.ToString (progress), NumberFormatter.ToString (goal));
		} else {
			// Conditions without incremental progress show no rate.
			rateText = string.Empty;
		}
		return new AchievementListModel {
			id = achievement.ItemType.Id,
			visible = achievement.IsDisplayableAndIncomplete.Value,
			spriteName = (string)achievement.ItemType.UserInfo.GetValueOrDefault("thumbnail", string.Empty),
			name = achievement.ItemType.Name,
			info = "info", 
			rate = rateText,
			remuneration = remunerationText,
			isAchieved = achievement.CompleteState.Value == AchievementCompleteState.Available, 
			isDone = achievement.CompleteState.Value == AchievementCompleteState.Completed, 
			isNew = badgeModel.IsAchievementNew (achievement.ItemType).Value, 
		};
	}

	/// <summary>
	/// Merges every source that can change a row and keeps only changes made while the panel is
	/// visible; BatchFrame collapses changes from one frame into a single refresh. visibleChanged
	/// fires only on opening, so rows catch up on whatever changed while the panel was hidden.
	/// </summary>
	IObservable<Unit> GetChanges (AchievementModel achievement, BadgeModel badgeModel, IServiceProvider gameServices)
	{
		var visibleChanged = visible.Where(x => x).AsUnitObservable();
		var visibleAndIncompleteChanged = achievement.IsDisplayableAndIncomplete.AsUnitObservable();
		var completeStateChanged = achievement.CompleteState.AsUnitObservable();
		IObservable<Unit> progressChanged;
		if (achievement.ItemType.UnlockCondition is IIncrementalCondition<int>) {
			var condition = (IIncrementalCondition<int>)achievement.ItemType.UnlockCondition;
			progressChanged = condition.GetProgress (gameServices).AsUnitObservable ();
		} else if (achievement.ItemType.UnlockCondition is IIncrementalCondition<ScottGarland.BigInteger>) {
			var condition = (IIncrementalCondition<ScottGarland.BigInteger>)achievement.ItemType.UnlockCondition;
			progressChanged = condition.GetProgress (gameServices).AsUnitObservable ();
		} else {
			// Conditions without progress contribute no change events.
			progressChanged = Observable.Never<Unit>();
		}
		var isNewChanged = badgeModel.IsAchievementNew (achievement.ItemType).AsUnitObservable ();
		return Observable.Merge (visibleChanged, visibleAndIncompleteChanged, completeStateChanged, progressChanged, isNewChanged)
			.Where(_ => visible.Value)
			.BatchFrame ();
	}
}
