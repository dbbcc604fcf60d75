/*
 * Puts the character dialog prefab under this object on Show, removes it on Hide, and forwards
 * model data and event streams to it. Show must run before the other calls, because obj is only
 * set there. Hide leaves obj as it is; Unity's null check treats the destroyed object as null,
 * which lets a later Show load a fresh copy.
 */
using UnityEngine;
using UniRx;
using UniRx.Triggers;

public class CharacterDialogUILoader : PartyDialogView
{
	private CharacterDialogUI obj;

	public override void Show()
	{
		if (obj == null)
		{
			var o = (GameObject) Instantiate(Resources.Load("Dialogs/Dialog_character"));
			obj = o.GetComponent<CharacterDialogUI>();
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

	public override void SetValue(PartyDialogModel model)
	{
		obj.SetValue(model);
	}

	public override IObservable<string> ObserveChangeName()
	{
		return obj.ObserveChangeName();
	}

	public override IObservable<Unit> ObserveCloseClick()
	{
		return obj.ObserveCloseClick();
	}
}
