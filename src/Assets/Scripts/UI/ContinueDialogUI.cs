/*
 * A continue dialog with text, cost and diamond labels and cancel and continue clicks exposed as
 * UniRx subjects. The continue action is gated by the enable flag that SetEnable sets.
 */
using UnityEngine;

using UniRx;
using UniRx.Triggers;


public class ContinueDialogUI : ContinueDialogView
{
	public UISprite cBtn;
	public UILabel message;
	public UILabel cost;
	public UILabel diaNum;
	/// <summary>
	/// Starts false, so continue clicks are ignored until SetEnable(true) is called.
	/// </summary>
	private bool enable = false;

	public override void Show()
	{
	}

	public override void Hide()
	{
	}

	public override void SetText(string text)
	{
		message.text = text;
	}

	public override void SetCost(string text)
	{
		cost.text = text;
	}

	public override void SetDiamond(string text)
	{
		diaNum.text = text;
	}

	public override void SetEnable(bool enable)
	{
		this.enable = enable;
		// The sprite swap is what shows the player whether continue is available.
		cBtn.spriteName = enable ? "comn_btn_generic_yes" : "comn_btn_generic_yes_inactive";
	}

	Subject<Unit> cancelClick;
	Subject<Unit> continueClick;

	public override IObservable<Unit> ObserveCancelClick()
	{
		return cancelClick ?? (cancelClick = new Subject<Unit>().AddTo(gameObject));
	}

	public override IObservable<Unit> ObserveContinueClick()
	{
		return continueClick ?? (continueClick = new Subject<Unit>().AddTo(gameObject));
	}

	public void OnCancelClick()
	{
		if (cancelClick != null)
		{
			cancelClick.OnNext(Unit.Default);

			SE.Play("se_negative");
		}
	}

	public void OnContinueClick()
	{
		// Needs both an observer and enable set; otherwise the click is silent.
		if (continueClick != null && enable)
		{
			continueClick.OnNext(Unit.Default);

			SE.Play("se_positive");
		}
	}
}
