/*
 * Shows the weapon gacha dialog by loading the WeaponGachaUIInstance prefab from Resources and
 * parenting it under this view, then passes every setter and click stream on to that instance.
 * Visibility is simply whether the instance exists: SetVisible(true) creates it and
 * SetVisible(false) destroys it, so values set before showing are not kept. Each forwarding call
 * checks for the instance first and, when it is absent, logs a warning and does nothing. Click
 * streams come from the current instance, so callers subscribe after SetVisible(true).
 */
using UniRx;
using UniRx.Diagnostics;
using UnityEngine;

public class WeaponGachaUI : WeaponGachaView
{
    static readonly UniRx.Diagnostics.Logger logger = new UniRx.Diagnostics.Logger("WeaponGachaUI");

    WeaponGachaUIInstance instance;

    public override bool GetVisible()
    {
        // Unity's Object-to-bool conversion is false both for null and for an instance that has
        // already been destroyed.
        return instance;
    }

    public override void SetVisible(bool value)
    {
        if (value)
        {
            var prefab = (WeaponGachaUIInstance)Resources.Load("Dialogs/WeaponGachaUIInstance", typeof(WeaponGachaUIInstance));
            instance = (WeaponGachaUIInstance)UIHelper.InstantiatePrefab(prefab);
            // Passing false keeps the prefab's local position, rotation and scale relative to this
            // view instead of its world placement.
            instance.transform.SetParent(transform, false);
        }
        else if (instance)
        {
            // Destruction happens only when an instance exists, so hiding an already hidden dialog
            // does nothing.
            UIHelper.Destroy(instance.gameObject);
            instance = null;
        }
    }

    public override void SetTreasureBoxType(TreasureBoxType value)
    {
        if (!instance)
        {
            logger.Warning("instance is null");
            return;
        }

        instance.SetTreasureBoxType(value);
    }

    public override void SetResultType(ResultType value)
    {
        if (!instance)
        {
            logger.Warning("instance is null");
            return;
        }

        instance.SetResultType(value);
    }

    public override void SetCost(string text)
    {
        if (!instance)
        {
            logger.Warning("instance is null");
            return;
        }

        instance.SetCost(text);
    }

    public override void SetWeaponName(string text)
    {
        if (!instance)
        {
            logger.Warning("instance is null");
            return;
        }

        instance.SetWeaponName(text);
    }

    public override void SetWeaponSpriteName(string value)
    {
        if (!instance)
        {
            logger.Warning("instance is null");
            return;
        }

        instance.SetWeaponSpriteName(value);
    }

    public override void SetWeaponRarity(WeaponRarity rarity)
    {
        if (!instance)
        {
            logger.Warning("instance is null");
            return;
        }

        instance.SetWeaponRarity(rarity);
    }

    public override void SetRunes(string text)
    {
        if (!instance)
        {
            logger.Warning("instance is null");
            return;
        }

        instance.SetRunes(text);
    }

    public override void SetDiamonds(string text)
    {
        if (!instance)
        {
            logger.Warning("instance is null");
            return;
        }

        instance.SetDiamonds(text);
    }

    public override void SetGachaButtonEnabled(bool value)
    {
        if (!instance)
        {
            logger.Warning("instance is null");
            return;
        }

        instance.SetGachaButtonEnabled(value);
    }

    public override IObservable<Unit> ObserveOkClick()
    {
        if (!instance)
        {
            logger.Warning("instance is null");
            // Empty completes at once without emitting, so a subscription made while hidden never
            // gets a click and is not rebound when the dialog later appears.
            return Observable.Empty<Unit>();
        }

        return instance.ObserveOkClick();
    }

    public override IObservable<Unit> ObserveGachaClick()
    {
        if (!instance)
        {
            logger.Warning("instance is null");
            return Observable.Empty<Unit>();
        }

        return instance.ObserveGachaClick();
    }
}
