/*
 * Removes each reward added to the inbox once the given delay has passed.
 */
using System;
using UniRx;

public class RewardCleaner : DisposableBase{
	public RewardCleaner(RewardInbox inbox, TimeSpan interval, IScheduler scheduler) {
		inbox.ObserveAdd().Delay(interval, scheduler).Subscribe (x => {
			inbox.Remove(x);
		}).AddTo (Disposables);
	}
}
