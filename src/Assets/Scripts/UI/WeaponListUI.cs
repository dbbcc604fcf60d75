/*
 * Shows the weapon list dialog by loading WeaponListUIInstance from Resources under this view,
 * then passes hero, tab, item and rune updates and all click and item streams on to it. Each call
 * checks for a live instance first; without one it logs a warning and does nothing, and the stream
 * getters return an empty sequence. SetVisible destroys any current instance before it optionally
 * creates a new one. Showing the dialog again therefore rebuilds it from the prefab, and the
 * caller must re-send items and re-subscribe to the streams.
 */
using System;
using UniRx;
using UnityEngine;
using UniRx.Diagnostics;

public class WeaponListUI : WeaponListView
{
    static readonly UniRx.Diagnostics.Logger logger = new UniRx.Diagnostics.Logger("WeaponListUI");

    WeaponListUIInstance instance;

    public override bool GetVisible()
    {
        // Unity's bool conversion is false for a destroyed instance too, so this reports whether a
        // live dialog exists.
        return instance;
    }

    public override void SetVisible(bool value)
    {
        // Because teardown runs first, SetVisible(true) on a visible dialog replaces it with a
        // fresh one and drops its cells and stream subscriptions.
        if (instance)
        {
            UIHelper.Destroy(instance.gameObject);
            instance = null;
        }

        if (value)
        {
            var prefab = (WeaponListUIInstance)Resources.Load("Dialogs/WeaponListUIInstance", typeof(WeaponListUIInstance));
            instance = (WeaponListUIInstance)UIHelper.InstantiatePrefab(prefab);
            // Passing false keeps the prefab's local transform under this view.
            instance.transform.SetParent(transform, false);
        }
    }

    public override void SetItemCapacity(ViewHeroId heroId, int capacity)
    {
        if (!instance)
        {
            logger.Warning("instance is null");
            return;
        }

        // Capacity must be set for a hero before SetItem can fill that hero's slots, since the
        // instance ignores indexes outside the current list.
        instance.SetItemCapacity(heroId, capacity);
    }

    public override void SetItem(ViewHeroId heroId, int index, Item item)
    {
        if (!instance)
        {
            logger.Warning("instance is null");
            return;
        }

        instance.SetItem(heroId, index, item);
    }

    public override void SetRune(string value)
    {
        if (!instance)
        {
            logger.Warning("instance is null");
            return;
        }

        instance.SetRune(value);
    }

    public override void SetSelectedHero(ViewHeroId heroId)
    {
        if (!instance)
        {
            logger.Warning("instance is null");
            return;
        }

        instance.SetSelectedHero(heroId);
    }

    public override void SetHeroEnabled(ViewHeroId heroId, bool value)
    {
        if (!instance)
        {
            logger.Warning("instance is null");
            return;
        }

        instance.SetHeroEnabled(heroId, value);
    }

    public override void SetAttachTabSelected(bool value)
    {
        if (!instance)
        {
            logger.Warning("instance is null");
            return;
        }

        instance.SetAttachTabSelected(value);
    }

    public override void SetLevelUpTabSelected(bool value)
    {
        if (!instance)
        {
            logger.Warning("instance is null");
            return;
        }

        instance.SetLevelUpTabSelected(value);
    }

    public override IObservable<Unit> ObserveCloseClick()
    {
        if (!instance)
        {
            logger.Warning("instance is null");
            // Empty completes at once without values, so a subscription made while hidden receives
            // no clicks even after the dialog is shown.
            return Observable.Empty<Unit>();
        }

        return instance.ObserveCloseClick();
    }

    public override IObservable<ViewHeroId> ObserveHeroClick()
    {
        if (!instance)
        {
            logger.Warning("instance is null");
            return Observable.Empty<ViewHeroId>();
        }

        return instance.ObserveHeroClick();
    }

    public override IObservable<Unit> ObserveAttachTabClick()
    {
        if (!instance)
        {
            logger.Warning("instance is null");
            return Observable.Empty<Unit>();
        }

        return instance.ObserveAttachTabClick();
    }

    public override IObservable<Unit> ObserveLevelUpClick()
    {
        if (!instance)
        {
            logger.Warning("instance is null");
            return Observable.Empty<Unit>();
        }

        return instance.ObserveLevelUpClick();
    }

    public override IObservable<Item> ObserveItemLevelUp()
    {
        if (!instance)
        {
            logger.Warning("instance is null");
            return Observable.Empty<Item>();
        }

        // The item streams merge the cells of all seven heroes, so subscribers receive items
        // whichever hero is selected.
        return instance.ObserveItemLevelUp();
    }

    public override IObservable<Item> ObserveItemAttach()
    {
        if (!instance)
        {
            logger.Warning("instance is null");
            return Observable.Empty<Item>();
        }

        return instance.ObserveItemAttach();
    }
}
