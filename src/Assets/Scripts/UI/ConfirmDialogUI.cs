/*
 * A yes/no or single-button confirm dialog whose button clicks are exposed as UniRx subjects
 * created on first request and disposed with this GameObject. SetType arranges the buttons, and
 * the text setters fill the labels.
 */
using UnityEngine;

using UniRx;
using UniRx.Triggers;


public class ConfirmDialogUI : ConfirmDialogView
{
	public UILabel message;
	public UISprite yesBtn;
	public UISprite noBtn;
	public UILabel yesBtnName;
	public UILabel noBtnName;

	public override void Show()
	{
	}

	public override void Hide()
	{
	}

	public override void SetType(DialogBtnType type)
	{
		// YesNo shifts the yes button to x = 150 and shows no; any other type centres yes at x = 0
		// and hides no. Only x changes, so y and z keep their prefab values.
		if (type == DialogBtnType.YesNo)
		{
			var vec = yesBtn.transform.localPosition;
			vec.x = 150.0f;
			yesBtn.transform.localPosition = vec;

			noBtn.gameObject.SetActive(true);
		}
		else
		{
			var vec = yesBtn.transform.localPosition;
			vec.x = 0.0f;
			yesBtn.transform.localPosition = vec;

			noBtn.gameObject.SetActive(false);
		}
	}

	public override void SetYesBtnName(string name)
	{
		yesBtnName.text = name;
	}

	public override void SetNoBtnName(string name)
	{
		noBtnName.text = name;
	}

	public override void SetMessage(string message)
	{
		this.message.text = message;
	}

	Subject<Unit> noClick;
	Subject<Unit> yesClick;

	public override IObservable<Unit> ObserveNoClick()
	{
		return noClick ?? (noClick = new Subject<Unit>().AddTo(gameObject));
	}

	public override IObservable<Unit> ObserveYesClick()
	{
		return yesClick ?? (yesClick = new Subject<Unit>().AddTo(gameObject));
	}

	public void OnYesClick()
	{
		if (yesClick != null)
		{
			yesClick.OnNext(Unit.Default);
		}

		// The sound plays even when no one observes the click.
		SE.Play("se_positive");
	}

	public void OnNoClick()
	{
		if (noClick != null)
		{
			noClick.OnNext(Unit.Default);
		}

		SE.Play("se_negative");
	}
}
