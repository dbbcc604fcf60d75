/*
 * Loads one of two result prefabs on Show, chosen by isFirst, and forwards the tap count and click
 * streams to it. The prefab is picked only when obj is null, so a later Show with a different
 * isFirst keeps the existing dialog until Hide destroys it.
 */
using UnityEngine;

using UniRx;
using UniRx.Triggers;

public class EventResultDialogLoader : EventResultDialogView
{
	public EventResultDialog obj;

	public override void Show(bool isFirst)
	{
		if (obj == null)
		{
			var o = (GameObject) Instantiate(Resources.Load(isFirst ? "Dialogs/Dialog_first_result_event" : "Dialogs/Dialog_result_event"));
			obj = o.GetComponent<EventResultDialog>();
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

	public override IObservable<Unit> ObserveFirstResultOkClick()
	{
		return obj.ObserveFirstResultOkClick();
	}

	public override IObservable<Unit> ObserveFirstResultWatchClick()
	{
		return obj.ObserveFirstResultWatchClick();
	}

	public override IObservable<Unit> ObserveResultNextClick()
	{
		return obj.ObserveResultNextClick();
	}

	public override void SetTapCount(string num)
	{
		obj.SetTapCount(num);
	}
}
