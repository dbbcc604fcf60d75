/*
 * Abstract contract for a weapon list screen that an implementation fills in. Callers push
 * per-hero item slots, rune text, the selected hero, enabled heroes and tab selection through
 * setters. They read user actions back as observables; the item events emit the affected Item.
 * Item holds preformatted display strings, a few flags and a rarity. Its untyped State field is
 * never read in this file.
 */
using System;
using UnityEngine;
using UniRx;

public abstract class WeaponListView : MonoBehaviour
{
    public abstract bool GetVisible();
    public abstract void SetVisible(bool value);
    public abstract void SetItemCapacity(ViewHeroId heroId, int capacity);
    public abstract void SetItem(ViewHeroId heroId, int index, Item item);
    public abstract void SetRune(string value);
    public abstract void SetSelectedHero(ViewHeroId heroId);
    public abstract void SetHeroEnabled(ViewHeroId heroId, bool value);
    public abstract void SetAttachTabSelected(bool value);
    public abstract void SetLevelUpTabSelected(bool value);
    public abstract IObservable<Unit> ObserveCloseClick();
    public abstract IObservable<ViewHeroId> ObserveHeroClick();
    public abstract IObservable<Unit> ObserveAttachTabClick();
    public abstract IObservable<Unit> ObserveLevelUpClick();
    public abstract IObservable<Item> ObserveItemLevelUp();
    public abstract IObservable<Item> ObserveItemAttach();

    public enum WeaponRarity
    {
        None,
        One,
        Two,
        Three,
        Four
    }

    /// <summary>
    /// Only 1 through 4 map to a rarity; 0, negatives and values above 4 fall to None, so 3 gives
    /// Three and 7 gives None.
    /// </summary>
    public static WeaponRarity RarityFromValue(int rarity)
    {
        switch (rarity)
        {
            case 1: return WeaponRarity.One;
            case 2: return WeaponRarity.Two;
            case 3: return WeaponRarity.Three;
            case 4: return WeaponRarity.Four;
            default: return WeaponRarity.None;
        }
    }

    public class Item
    {
        public string Name;
        public string IconSpriteName;
        /// <summary>
        /// Level and LevelUpCost are display text; IsLevelMax and CanLevelUp are set separately,
        /// not derived from them.
        /// </summary>
        public string Level;
        public bool IsLevelMax;
        public string PartySkill;
        public string WeaponSkill;
        public string LevelUpCost;
        public bool CanLevelUp;
        public bool IsAttached;
        public WeaponRarity Rarity;
        public object State;
    }
}
