/*
 * Creates the prestige result dialog on the first Show by loading the
 * Dialogs/Dialog_prestige_result prefab from Resources and parenting it under this object. It then
 * passes every setter and Observe call unchanged to that dialog's PrestigeResultUI. Those calls
 * use the instance directly, so Show must run before any of them.
 */
using System;
using UnityEngine;
using UniRx;

public class PrestigeResultUILoader : PrestigeResultView
{
    PrestigeResultUI obj;
	
    public override void Show()
    {
        if (obj == null)
        {
            obj = ((GameObject)Instantiate(Resources.Load("Dialogs/Dialog_prestige_result"))).GetComponent<PrestigeResultUI>();
            obj.transform.SetParent(this.transform, false);
        }
    }

    public override void Hide()
    {
        if (obj != null)
        {
            // Unity's overloaded null comparison makes obj read as null once the object is
            // destroyed, so a later Show builds a fresh dialog.
            Destroy(obj.gameObject);
        }
    }

    public override void SetMonsters(bool[] isMana, string[] monsterSpriteNames, string[] eggSpriteNames)
    {
        obj.SetMonsters(isMana, monsterSpriteNames, eggSpriteNames);
    }

    public override void SetHatching(string text)
    {
        obj.SetHatching(text);
    }

    public override void SetAllBonus(string text)
    {
        obj.SetAllBonus(text);
    }

    public override void SetTotalBonus(string text)
    {
        obj.SetTotalBonus(text);
    }

    public override IObservable<Unit> ObserveClick()
    {
        return obj.ObserveClick();
    }

    public override IObservable<Unit> ObserveTwitter()
    {
        return obj.ObserveTwitter();
    }

    public override IObservable<Unit> ObserveFacebook()
    {
        return obj.ObserveFacebook();
    }

	public override IObservable<Unit> ObserveLine()
	{
		return obj.ObserveLine();
	}
}
