/*
 * The NGUI side of the weapon screen: setters write straight into labels, the gacha sprite and the
 * download button. Each Observe method hands out a subject that the matching public On...Click
 * method feeds. A downloaded value of true hides the download button.
 */
using System;
using UnityEngine;
using UniRx;

public class WeaponUI : WeaponView
{
    public UILabel title;
    public UILabel diamonds;
    public UILabel gachaCost;
    public UISprite gachaButton;
    public GameObject downloadButton;

    bool gachaButtonEnabled;
    Subject<Unit> closeClick;
    Subject<Unit> downloadClick;
    Subject<Unit> gachaClick;
    Subject<Unit> editClick;

    public override bool GetVisible()
    {
        // activeSelf ignores parents, so this is true even while a hidden parent keeps the view
        // off screen.
        return gameObject.activeSelf;
    }

    public override void SetVisible(bool value)
    {
        gameObject.SetActive(value);
    }

    public override void SetDownloaded(bool value)
    {
        downloadButton.SetActive(!value);
    }

    public override void SetTitle(string value)
    {
        title.text = value;
    }

    public override void SetDiamonds(string value)
    {
        diamonds.text = value;
    }

    public override void SetGachaCost(string value)
    {
        gachaCost.text = value;
    }

    public override void SetGachaButtonEnabled(bool value)
    {
        // The tint alone doesn't block clicks, so the flag is kept for OnGachaClick to check.
        gachaButtonEnabled = value;
        gachaButton.color = value ? Color.white : Color.grey;
    }

    public override IObservable<Unit> ObserveCloseClick()
    {
        // Subjects are made on first request and disposed with the GameObject through AddTo.
        // Clicks before the first request are dropped.
        return closeClick ?? (closeClick = new Subject<Unit>().AddTo(gameObject));
    }

    public override IObservable<Unit> ObserveDownloadClick()
    {
        return downloadClick ?? (downloadClick = new Subject<Unit>().AddTo(gameObject));
    }

    public override IObservable<Unit> ObserveGachaClick()
    {
        return gachaClick ?? (gachaClick = new Subject<Unit>().AddTo(gameObject));
    }

    public override IObservable<Unit> ObserveEditClick()
    {
        return editClick ?? (editClick = new Subject<Unit>().AddTo(gameObject));
    }

    public void OnCloseClick()
    {
        if (closeClick != null) closeClick.OnNext(Unit.Default);
    }

    public void OnDownloadClick()
    {
        if (downloadClick != null) downloadClick.OnNext(Unit.Default);
    }

    public void OnGachaClick()
    {
        // A click while the button is greyed out is dropped.
        if (gachaClick != null && gachaButtonEnabled) gachaClick.OnNext(Unit.Default);
    }

    public void OnEditClick()
    {
        if (editClick != null) editClick.OnNext(Unit.Default);
    }
}
