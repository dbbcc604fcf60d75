/*
 * Creates the prestige confirmation dialog from the Dialogs/Dialog_prestige prefab on the first
 * Show. It then passes label setters and Observe calls through to that dialog's PrestigeUI, so
 * Show must run before any of them. Hide destroys the instance, so the next Show after the
 * destruction creates a new one.
 */
using System;
using UnityEngine;
using UniRx;

public class PrestigeUILoader : PrestigeView
{
    PrestigeUI obj;

    public override void Show()
    {
        if (obj == null)
        {
            obj = ((GameObject)Instantiate(Resources.Load("Dialogs/Dialog_prestige"))).GetComponent<PrestigeUI>();
            obj.transform.SetParent(this.transform, false);
        }
    }

    public override void Hide()
    {
        if (obj != null)
        {
            Destroy(obj.gameObject);
        }
    }

    public override void SetStageBonus(string text)
    {
        obj.SetStageBonus(text);
    }

    public override void SetLevelBonus(string text)
    {
        obj.SetLevelBonus(text);
    }

    public override IObservable<bool> ObserveResult()
    {
        return obj.ObserveResult();
    }

    public override IObservable<Unit> ObserveEggClick()
    {
        return obj.ObserveEggClick();
    }
}
