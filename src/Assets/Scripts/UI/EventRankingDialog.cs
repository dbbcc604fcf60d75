/*
 * Ranking result dialog: setters fill the rank, diamond and mana labels and the optional egg
 * reward. The OK click is exposed as a UniRx subject created on first request and disposed with
 * this GameObject.
 */
using UnityEngine;

using UniRx;
using UniRx.Triggers;

public class EventRankingDialog : EventRankingDialogView
{
	public UILabel rankingLabel;
	public UILabel diamondLabel;
	public UILabel manaLabel;
	public UISprite egg;
	public UILabel eggLabel;

	public override void Show()
	{

	}

	public override void Hide()
	{

	}

	Subject<Unit> rankingOkClick;

	public override IObservable<Unit> ObserveRankingOkClick()
	{
		return rankingOkClick ?? (rankingOkClick = new Subject<Unit>().AddTo(gameObject));
	}

	public override void SetRanking(string rank)
	{
		rankingLabel.text = rank;
	}

	public override void SetDiamondNum(string num)
	{
		diamondLabel.text = num;
	}

	public override void SetManaNum(string num)
	{
		manaLabel.text = num;
	}

	public override void SetEggVisible(bool visible)
	{
		// The egg sprite and its count label are shown and hidden together.
		this.egg.gameObject.SetActive(visible);
		this.eggLabel.gameObject.SetActive(visible);
	}

	public override void SetEggSpriteName(string spriteName)
	{
		this.egg.spriteName = spriteName;
	}

	public override void SetEggNum(string num)
	{
		this.eggLabel.text = num;
	}

	public void OnRankOkClick()
	{
		// Without an observer the click is ignored, with no sound.
		if (rankingOkClick != null)
		{
			rankingOkClick.OnNext(Unit.Default);

			SE.Play("se_button");
		}
	}
}
