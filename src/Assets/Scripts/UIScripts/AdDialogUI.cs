/*
 * Holds the ad dialog's widgets: it shows a reward icon and message, switches between watched and
 * unwatched button sets, and turns button callbacks into click streams. Each stream's subject is
 * created on first observation and disposed with the game object, while each click's sound plays
 * even when nobody is subscribed.
 */
using System;
using UnityEngine;

using UniRx;

public class AdDialogUI : MonoBehaviour
{
    public GameObject iconGold;

    public GameObject iconDiamonds;
    
    public GameObject iconMana;

    public GameObject iconRunes;

    public UILabel message;

    public GameObject watchedBtn;
 
    public GameObject watchBtns;

    private Subject<Unit> videoClick;

    private Subject<Unit> cancelClick;

	private Subject<Unit> presentClick;

	public void SetIconType(AdDialogView.IconType value)
    {
        // Only turns the matching icon on; icons turned on earlier stay active, and a value
        // outside these four cases changes nothing.
        switch (value)
        {
            case AdDialogView.IconType.Gold:
                iconGold.SetActive(true);
                break;
            case AdDialogView.IconType.Diamond:
                iconDiamonds.SetActive(true);
                break;
            case AdDialogView.IconType.Mana:
                iconMana.SetActive(true);
                break;
            case AdDialogView.IconType.Rune:
                iconRunes.SetActive(true);
                break;
        }
    }

    public void SetMessage(string text)
    {
        message.text = text;
    }

    public void SetWatched(bool value)
    {
        // The two button groups are always opposite: watched shows watchedBtn, unwatched shows
        // watchBtns.
        watchedBtn.SetActive(value);
        watchBtns.SetActive(!value);
    }

    public IObservable<Unit> ObserveVideoClick()
    {
        return this.videoClick ?? (this.videoClick = new Subject<Unit>().AddTo(this.gameObject));
    }

    public IObservable<Unit> ObserveCancelClick()
    {
        return this.cancelClick ?? (this.cancelClick = new Subject<Unit>().AddTo(this.gameObject));
    }

	public IObservable<Unit> ObservePresentClick()
	{
		return this.presentClick ?? (this.presentClick = new Subject<Unit>().AddTo(this.gameObject));
	}

	public void OnVideoClick()
    {
        // A click before anyone observed this stream is dropped, though the sound below still
        // plays.
        if (this.videoClick != null)
        {
            this.videoClick.OnNext(Unit.Default);
        }
		SE.Play("se_button");
	}

    public void OnCancelClick()
    {
        if (this.cancelClick != null)
        {
            this.cancelClick.OnNext(Unit.Default);
        }
		SE.Play("se_negative");
	}

	public void OnPresentClick()
	{
		if (this.presentClick != null)
			{
				this.presentClick.OnNext(Unit.Default);
			}
		SE.Play("se_fairy_tap");
	}
}
