/*
 * Loads the confirm dialog prefab as a child on Show and destroys it on Hide, passing every setter
 * and observer through to it. Any call other than Show or Hide needs Show to have run first, since
 * obj is null until then. Subscriptions made earlier end when Hide destroys the instance.
 */
using UnityEngine;

using UniRx;
using UniRx.Triggers;

public class ConfirmDialogUILoader : ConfirmDialogView
{
	private ConfirmDialogUI obj;

	public override void Show()
	{
		if (obj == null)
		{
			var o = (GameObject) Instantiate(Resources.Load("Dialogs/Dialog_confirm"));
			obj = o.GetComponent<ConfirmDialogUI>();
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

	public override void SetMessage(string message)
	{
		obj.SetMessage(message);
	}

	public override void SetType(DialogBtnType type)
	{
		obj.SetType(type);
	}

	public override void SetYesBtnName(string name)
	{
		obj.SetYesBtnName(name);
	}

	public override void SetNoBtnName(string name)
	{
		obj.SetNoBtnName(name);
	}

	public override IObservable<Unit> ObserveNoClick()
	{
		return obj.ObserveNoClick();
	}

	public override IObservable<Unit> ObserveYesClick()
	{
		return obj.ObserveYesClick();
	}
}
