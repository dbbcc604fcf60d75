/*
 * Creates the reward list prefab under this object on Show, destroys it on Hide and forwards the
 * list and the OK stream. The public obj can come in preset, and Show then loads nothing;
 * otherwise Show must come first.
 */
using UnityEngine;

using UniRx;
using UniRx.Triggers;

public class EventRankingRemunerationDialogLoader : EventRankingRemunerationDialogView
{
	public EventRankingRemunerationDialog obj;

	public override void Show()
	{
		if (obj == null)
		{
			var o = (GameObject) Instantiate(Resources.Load("Dialogs/Dialog_reword_event"));
			obj = o.GetComponent<EventRankingRemunerationDialog>();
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

	public override IObservable<Unit> ObserveRankingRemunerationOkClick()
	{
		return obj.ObserveRankingRemunerationOkClick();
	}

	public override void SetRemunerationList(RankingRemunerationModel[] list)
	{
		obj.SetRemunerationList(list);
	}
}
