/*
 * Mirrors the model's drop inbox on screen and feeds pickups back into it. Each reward in
 * DropInbox.Rewards becomes a drop on the gold, diamond or egg view, and the disposable returned
 * for that reward discards the drop again. Collect signals from the DropCollector go to the
 * matching view's Collect. Drops that a view reports as received are handed back to the inbox,
 * with gold batched per second. All subscriptions share one composite.
 */
using UnityEngine;
using UniRx;
using UnityEngine.Assertions;
using System.Collections.Generic;
using System.Linq;

public class DropViewPresenter : GameModelPresenterBase {

	public GoldDropView goldView;
	public DiamondDropView diamondView;
	public EggDropView eggView;

	protected override System.IDisposable OnLoaded (GameModel model)
	{
		var disposable = new CompositeDisposable ();

		// collect.
		model.DropCollector.DontReceiveOnCollect = true;

		// view.
		model.DropInbox.Rewards.ForEachReactive (reward =>{
			if (reward is Rewards.Gold) {
				var goldReward = (Rewards.Gold)reward;
				var goldDrop = new GoldDropView.Drop { 
					key = goldReward,
					amount = NumberFormatter.ToString(goldReward.Amount.Value),
				};

				// FAIRY and FAIRY_VIDEO both take the fairy-box path and differ only in the flag.
				// Any other From value uses plain Add.
				if (goldReward.From == "FAIRY") {
					goldView.AddFromFairyBox (goldDrop, false);
				} else if (goldReward.From == "FAIRY_VIDEO") {
					goldView.AddFromFairyBox (goldDrop, true);
				} else {
					goldView.Add (goldDrop);
				}
				return Disposable.Create (() => goldView.Discard (goldReward));
			} else if (reward is Rewards.Diamonds) {
				var diamondReward = (Rewards.Diamonds)reward;
				var diamondDrop = new DiamondDropView.Drop { 
					key = diamondReward,
					amount = diamondReward.Amount.Value.ToString(),
				};

				if (diamondReward.From == "FAIRY") {
					diamondView.AddFromFairyBox (diamondDrop);
				} else {
					diamondView.Add (diamondDrop);
				}
				return Disposable.Create (() => diamondView.Discard (diamondReward));

			} else if (reward is Rewards.Egg) {

				// The egg view is optional. Unity's bool test is false for a missing or destroyed
				// component, so egg rewards are then not drawn.
				if (eggView) {
					var eggReward = (Rewards.Egg)reward;

					eggView.Add (new EggDropView.Drop {
						key = eggReward,
						spriteName = (string)eggReward.EggType.UserInfo.GetValueOrDefault ("thumbnail", string.Empty),
					});

					return Disposable.Create (() => eggView.Discard (eggReward));
				}

				return Disposable.Empty;

			}

			return Disposable.Empty;
		}).AddTo (disposable);

		model.DropCollector.ObserveCollect ()
			.Subscribe (reward => {
				if( reward is Rewards.Gold ){
					goldView.Collect ((Rewards.Gold)reward);
				} else if( reward is Rewards.Diamonds ){
					diamondView.Collect ((Rewards.Diamonds)reward);
				} else if( reward is Rewards.Egg && eggView ){
					eggView.Collect ((Rewards.Egg)reward);
				}
			}).AddTo (disposable);

		// receive.
		goldView.ObserveReceived ()
			.Where(drop => drop.key is Rewards.Gold)
			.Buffer(System.TimeSpan.FromSeconds(1), model.TickerScheduler)
			.Subscribe(drops => {
				// Gold receipts are buffered in one-second windows on the model's ticker
				// scheduler. For example, five coins picked up within a second reach
				// ReceiveRewards as one batch of five keys.
				model.DropInbox.ReceiveRewards(drops.Select(x => (IReward)x.key));
			}).AddTo(disposable);
		
		diamondView.ObserveReceived ()
			.Subscribe (drop => {
				if (drop.key is Rewards.Diamonds) {
					model.DropInbox.Receive ((Rewards.Diamonds)drop.key);
				}
			}).AddTo (disposable);

		if (eggView) {
			eggView.ObserveReceived ()
				.Subscribe (drop => {
					if (drop.key is Rewards.Egg) {
						model.DropInbox.Receive ((Rewards.Egg)drop.key);
					}
				}).AddTo (disposable);
		}

		return StableCompositeDisposableReverse.Create (disposable);
	}

}
