/*
 * Abstract contract for a weapon gacha screen. Setters take preformatted text for the title,
 * diamonds and cost, plus flags for download state and the gacha button. Four observables report
 * close, download, gacha and edit clicks.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public abstract class WeaponView : MonoBehaviour
{
    public abstract bool GetVisible();
    public abstract void SetVisible(bool value);
    public abstract void SetDownloaded(bool value);
    public abstract void SetTitle(string value);
    public abstract void SetDiamonds(string value);
    public abstract void SetGachaCost(string value);
    public abstract void SetGachaButtonEnabled(bool value);
    public abstract IObservable<Unit> ObserveCloseClick();
    public abstract IObservable<Unit> ObserveDownloadClick();
    public abstract IObservable<Unit> ObserveGachaClick();
    public abstract IObservable<Unit> ObserveEditClick();
}
