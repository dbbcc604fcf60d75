/*
 * Applies every reward already in the inbox at construction. After that, each newly added reward
 * is applied after the delay unless DontReceiveOnCollect is set, and it is reported to
 * ObserveCollect subscribers either way.
 */
using System;
using UniRx;
using System.Linq;

public class RewardCollector : DisposableBase{
	bool dontReceiveOnCollect = false;
	public bool DontReceiveOnCollect{get{return this.dontReceiveOnCollect;}set{this.dontReceiveOnCollect = value;}}

	Subject<IReward> collect;
	public IObservable<IReward> ObserveCollect(){
		// The subject is created on first call, so rewards collected before anyone calls this are
		// not reported.
		return this.collect ?? (this.collect = new Subject<IReward> ().AddTo (Disposables));
	}

	public RewardCollector(RewardInbox inbox, TimeSpan interval, IScheduler scheduler) {
		// Iterates a copy because Receive removes entries from the live list.
		foreach (var reward in inbox.Rewards.ToArray()) {
			inbox.Receive (reward);
		}

		inbox.ObserveAdd().Delay(interval, scheduler).Subscribe (reward => {
			if(!this.dontReceiveOnCollect)
				inbox.Receive (reward);

			if (this.collect != null)
				this.collect.OnNext(reward);
		}).AddTo (Disposables);
	}
}
