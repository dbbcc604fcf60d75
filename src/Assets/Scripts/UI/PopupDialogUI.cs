/*
 * Popup with a message label whose close click goes out through a subject created on first
 * request. The click is silent and does nothing when no one is observing.
 */
using UnityEngine;

using UniRx;
using UniRx.Triggers;


public class PopupDialogUI : PopupDialogView
{
	public UILabel message;

	public override void Show()
	{
	}

	public override void Hide()
	{
	}

	public override void SetMessage(string message)
	{
		this.message.text = message;
	}

	Subject<Unit> closeClick;

	public override IObservable<Unit> ObserveCloseClick()
	{
		return closeClick ?? (closeClick = new Subject<Unit>().AddTo(gameObject));
	}

	public void OnCloseClick()
	{
		if (closeClick != null)
		{
			closeClick.OnNext(Unit.Default);

			SE.Play("se_button");
		}
	}
}
