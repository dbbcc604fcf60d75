/*
 * Shows or hides a coin-collect panel and turns OnClick calls into a click stream whose subject is
 * created on first observation and disposed with the game object.
 */
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CoinCollectUI : CoinCollectView
{
    private Subject<Unit> click;

    public CoinCollectUI()
    {
    }

    public override void Show()
    {
		this.gameObject.SetActive(true);
    }

    public override void Hide()
    {
		this.gameObject.SetActive(false);
    }

	public override IObservable<Unit> ObserveClick()
    {
        return this.click ?? (this.click = new Subject<Unit>().AddTo(this.gameObject));
    }

    public void OnClick()
    {
        // A click made before anyone has called ObserveClick is dropped.
        if (this.click != null)
        {
            this.click.OnNext(Unit.Default);
        }
    }
}
