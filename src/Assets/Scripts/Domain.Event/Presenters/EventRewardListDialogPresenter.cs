/*
 * Shows an event's reward table when an EventRewardListDialogRequest is published. The dialog
 * opens at once with an empty list. The per-rank rewards are then fetched, mapped to rewards and
 * summed into diamond, mana and egg columns. A failed fetch is logged and the list stays empty.
 * The fetch and the OK subscription share one composite in dialogDisposable, so a new request
 * cancels a fetch still in flight.
 */
using UnityEngine;
using UniRx;
using System;
using UniRx.Diagnostics;
using System.Collections.Generic;
using System.Linq;

public class EventRewardListDialogRequest {

	int eventId;

	public EventRewardListDialogRequest(int eventId){
		this.eventId = eventId;
	}

	public int EventId{
		get {
			return this.eventId;
		}
	}
}

public class EventRewardListDialogPresenter : GameModelPresenterBase {

	static readonly Logger logger = new Logger ("EventRewardListDialogPresenter");

	public EventRankingRemunerationDialogView dialog;

	ReactiveProperty<bool> visible;

	SerialDisposable dialogDisposable;


	protected override void Initialize (IReadOnlyReactiveProperty<GameModel> gameModel)
	{
		if (!dialog) {
			logger.Warning ("dialog is null");
			return;
		}

		visible = new ReactiveProperty<bool> (false)
			.AddTo (gameObject);
		visible.Subscribe (x => {
			if( x ) dialog.Show ();
			else dialog.Hide ();
		}).AddTo (gameObject);

		dialogDisposable = new SerialDisposable ().AddTo( gameObject);

		base.Initialize (gameModel);

	}

	protected override IDisposable OnLoaded (GameModel model)
	{
		return MessageBroker.Default.Receive<EventRewardListDialogRequest> ()
			.Subscribe (request => {
				dialogDisposable.Disposable = null;

				visible.Value = true;
				var disposable = new CompositeDisposable();
				// Clears rows left from an earlier request while the fetch runs.
				dialog.SetRemunerationList(new RankingRemunerationModel[]{});

				model.EventApi.GetRewardsAsyncParsed(request.EventId).CatchIgnore<List<ApiExtensions.EventRewardForRank>, Exception>(e => {
					logger.ErrorFormatLazy("get rewards failure, exception={0}", e);
				}).Subscribe (rewardsForRank => {
					var items = rewardsForRank.Select((r4r, i) => {

						// Items that ToReward cannot map come back null and are dropped.
						var rewardList = r4r.RewardItems.Select(x => EventHelper.ToReward(x, model.GameServices))
							.Where(x => x != null)
							.ToList();

						int diamonds, mana, eggAmount;
						string eggSpriteName;

						EventHelper.ParseRewards(rewardList, out diamonds, out mana, out eggSpriteName, out eggAmount);

						return new RankingRemunerationModel{
							range = string.Format("{0}上位{1:F0}%", i == 0 ? string.Empty : "〜", r4r.RankRate),

							diamondNum = "x" + diamonds,
							manaNum = "x" + mana,
							eggSpriteName = eggSpriteName,
							eggNum = "x" + eggAmount,
						};
					}).ToArray();

					dialog.SetRemunerationList(items);
				}).AddTo(disposable);

				dialog.ObserveRankingRemunerationOkClick()
					.Subscribe(__ => visible.Value = false)
					.AddTo(disposable);

				dialogDisposable.Disposable = disposable;
			});
	}
}
