using UnityEngine;

using UniRx;
using UniRx.Triggers;

/// <summary>
/// Creates the popup prefab under this object on Show and destroys it on Hide, forwarding the
/// message and close stream. Show must come first because obj is null until then.
/// </summary>
public class PopupDialogUILoader : PopupDialogView
{
	private PopupDialogUI obj;

	public override void Show()
	{
		if (obj == null)
		{
			var o = (GameObject) Instantiate(Resources.Load("Dialogs/Dialog_popup"));
			obj = o.GetComponent<PopupDialogUI>();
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

	public override IObservable<Unit> ObserveCloseClick()
	{
		return obj.ObserveCloseClick();
	}
}
