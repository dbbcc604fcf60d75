/*
 * Creates the continue dialog from its prefab under this object on Show and destroys it on Hide.
 * All setters and observers forward to that instance and need Show to have run first. Hide does
 * not clear obj; Unity's null check sees the destroyed object as null, so a later Show builds a
 * new one.
 */
using UnityEngine;

using UniRx;
using UniRx.Triggers;

public class ContinueDialogUILoader : ContinueDialogView
{
	private ContinueDialogUI obj;

	public override void Show()
	{
		if (obj == null)
		{
			var o = (GameObject) Instantiate(Resources.Load("Dialogs/Dialog_continue"));
			obj = o.GetComponent<ContinueDialogUI>();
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

	public override void SetText(string text)
	{
		obj.SetText(text);
	}

	public override void SetCost(string text)
	{
		obj.SetCost(text);
	}

	public override void SetDiamond(string text)
	{
		obj.SetDiamond(text);
	}

	public override void SetEnable(bool enable)
	{
		obj.SetEnable(enable);
	}

	public override IObservable<Unit> ObserveCancelClick()
	{
		return obj.ObserveCancelClick();
	}

	public override IObservable<Unit> ObserveContinueClick()
	{
		return obj.ObserveContinueClick();
	}
}
