/*
 * Loads the ranking dialog prefab as a child on Show, destroys it on Hide and forwards all setters
 * and the OK stream. Because obj is public it may already be set, and Show then loads nothing. If
 * obj is null, every forwarding call fails until Show has run.
 */
using UnityEngine;

using UniRx;
using UniRx.Triggers;

public class EventRankingDialogLoader : EventRankingDialogView
{
	public EventRankingDialog obj;

	public override void Show()
	{
		if (obj == null)
		{
			var o = (GameObject) Instantiate(Resources.Load("Dialogs/Dialog_ranking_event"));
			obj = o.GetComponent<EventRankingDialog>();
			obj.transform.SetParent(transform, false);
		}
	}

	public override void Hide()
	{
		if (obj != null)
		{
			Destroy(obj.gameObject);
		}
	}

	public override IObservable<Unit> ObserveRankingOkClick()
	{
		return obj.ObserveRankingOkClick();
	}

	public override void SetRanking(string rank)
	{
		obj.SetRanking(rank);
	}

	public override void SetDiamondNum(string num)
	{
		obj.SetDiamondNum(num);
	}

	public override void SetManaNum(string num)
	{
		obj.SetManaNum(num);
	}

	public override void SetEggSpriteName(string spriteName)
	{
		obj.SetEggSpriteName(spriteName);
	}

	public override void SetEggNum(string num)
	{
		obj.SetEggNum(num);
	}

	public override void SetEggVisible(bool visible)
	{
		obj.SetEggVisible(visible);
	}
}
