using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Inbox whose rewards are applied when claimed.
/// </summary>
public class DropInbox : RewardInbox
{
	private static readonly UniRx.Diagnostics.Logger logger = new UniRx.Diagnostics.Logger("DropInbox");

	public DropInbox(Dictionary<string, object> source, IValueConverter<object, IReward> converter) : base(source, converter)
	{

	}

	/// <summary>
	/// Only rewards actually in the inbox are removed and applied; others are skipped. Gold rewards
	/// are applied as one merged reward when there are two or more. If Merge returns null, none of
	/// those gold rewards is applied. The return value counts every removed reward, gold included.
	/// Example: inbox {A, G1, G2}, request [A, G1, G2, X] returns 3.
	/// </summary>
	public int ReceiveRewards(IEnumerable<IReward> rewards)
	{
		var mutableRewards = this.MutableRewards;
		var receivedRewards = new List<IReward>();

		foreach (var reward in rewards) {
			if (mutableRewards.Remove(reward)) {
				receivedRewards.Add(reward);
			}
		}

		var receivedCount = receivedRewards.Count;

		var goldList = new List<global::Rewards.Gold>();
		receivedRewards.RemoveAll(x => {
			var gold = x as Rewards.Gold;
			if (gold != null) {
				goldList.Add(gold);
				return true;
			}
			return false;
		});

		if (goldList.Count >= 2) {
			var goldSum = global::Rewards.Gold.Merge(goldList);
			if (goldSum != null) {
				logger.LogFormatLazy("apply merged gold rewards, count={0}", goldList.Count);
				goldSum.Apply();
			}
		} else if (goldList.Count >= 1) {
			logger.Log("apply one gold reward");
			goldList[0].Apply();
		}

		foreach (var reward in receivedRewards) {
			reward.Apply();
		}

		return receivedCount;
	}
}
