/*
 * Runs the weapon list dialog: seven per-hero lists of weapon cells share one grid, and only the
 * selected hero's cells stay active. Initialize, run from Awake, builds the lists and merges their
 * level-up and attach events into two subjects, so the item streams exist only after Awake. The
 * hero and tab setters update selectedHero or tabState, then call UpdateCurrentCellList. That
 * method shows the selected list, reapplies each of its cells in the current tab's mode, hides the
 * other lists and resets the scroll view. ListIndexForHero, HeroIconForId and ObserveHeroClick map
 * hero ids to slots and icons in the same order.
 */
using NguiTriggers;
using System;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

public class WeaponListUIInstance : MonoBehaviour
{
    public WeaponCell cellPrefab;
    public UILabel runes;
    public GameObject closeButton;
    public GameObject heroIcon1;
    public GameObject heroIcon2;
    public GameObject heroIcon3;
    public GameObject heroIcon4;
    public GameObject heroIcon5;
    public GameObject heroIcon6;
    public GameObject heroIcon7;
    public GameObject heroSelection;
    public UISprite attachTab;
    public UISprite levelUpTab;
    public GameObject scrollView;
    public UIGrid grid;

    bool isInitialized;
    ViewHeroId selectedHero = ViewHeroId.Main;

    IObservable<Unit> closeClick, attachTabClick, levelUpTabClick;
    IObservable<ViewHeroId> heroClick;

    Subject<WeaponListView.Item> itemLevelUp;
    Subject<WeaponListView.Item> itemAttach;

    public void SetItemCapacity(ViewHeroId heroId, int capacity)
    {
        var list = ListForHero(heroId);
        // A hero id with no list makes the call do nothing.
        if (list == null) return;

        list.Resize(capacity);
    }

    public void SetItem(ViewHeroId heroId, int index, WeaponListView.Item item)
    {
        var list = ListForHero(heroId);
        if (list == null) return;
        if (list.Items == null) return;
        // Out-of-range indexes are ignored; with capacity 5, for example, index 5 or -1 does
        // nothing.
        if (index < 0 || index >= list.Items.Length) return;

        var cell = list.Items[index];
        // Cells get level-up mode only while the level-up tab is selected; in None or Attach they
        // get attach mode.
        cell.Apply(item, tabState == TabState.LevelUp);
        // All lists share one grid, so a cell updated for another hero is hidden; with Main
        // selected, SetItem(Mage, 2, item) fills Mage slot 2 and deactivates it.
        if (heroId != selectedHero)
        {
            cell.gameObject.SetActive(false);
        }
    }

    public void SetRune(string value)
    {
        runes.text = value;
    }

    public void SetSelectedHero(ViewHeroId heroId)
    {
        selectedHero = heroId;
        // Passing false keeps the marker's local offset, so it sits at the same spot on each icon.
        heroSelection.transform.SetParent(HeroIconForId(heroId).transform, false);
        UpdateCurrentCellList();
    }

    public void SetHeroEnabled(ViewHeroId heroId, bool value)
    {
        var icon = HeroIconForId(heroId);
        var sprite = icon.GetComponent<UISprite>();
        // This only tints the icon; its clicks still reach ObserveHeroClick.
        sprite.color = value ? Color.white : Color.grey;
    }

    public void SetAttachTabSelected(bool value)
    {
        // Clearing a tab only swaps its sprite, because tabState changes only when a tab is
        // selected, so the caller selects one tab and clears the other.
        attachTab.spriteName = value ? "weapons_tab_btn_left_active" : "weapons_tab_btn_left";
        if (value)
        {
            tabState = TabState.Attach;
            UpdateCurrentCellList();
        }
    }

    public void SetLevelUpTabSelected(bool value)
    {
        levelUpTab.spriteName = value ? "weapons_tab_btn_right_active" : "weapons_tab_btn_right";
        if (value)
        {
            tabState = TabState.LevelUp;
            UpdateCurrentCellList();
        }
    }

    public IObservable<Unit> ObserveCloseClick()
    {
        return closeClick ?? (closeClick = closeButton.OnClickAsObservable().Share());
    }

    public IObservable<ViewHeroId> ObserveHeroClick()
    {
        // Each icon emits its own hero id, and the merged stream is cached and shared like the
        // other click streams.
        return heroClick ?? (heroClick = Observable.Merge(
            heroIcon1.OnClickAsObservable().Select(_ => ViewHeroId.Main),
            heroIcon2.OnClickAsObservable().Select(_ => ViewHeroId.Mage),
            heroIcon3.OnClickAsObservable().Select(_ => ViewHeroId.Axeman),
            heroIcon4.OnClickAsObservable().Select(_ => ViewHeroId.Archer),
            heroIcon5.OnClickAsObservable().Select(_ => ViewHeroId.Healer),
            heroIcon6.OnClickAsObservable().Select(_ => ViewHeroId.Monk),
            heroIcon7.OnClickAsObservable().Select(_ => ViewHeroId.Thief)
            ).Share());
    }

    public IObservable<Unit> ObserveAttachTabClick()
    {
        return attachTabClick ?? (attachTabClick = attachTab.gameObject.OnClickAsObservable().Share());
    }

    public IObservable<Unit> ObserveLevelUpClick()
    {
        return levelUpTabClick ?? (levelUpTabClick = levelUpTab.gameObject.OnClickAsObservable().Share());
    }

    public IObservable<WeaponListView.Item> ObserveItemLevelUp()
    {
        // Assigned in Initialize, so this has a value only once Awake has run.
        return itemLevelUp;
    }

    public IObservable<WeaponListView.Item> ObserveItemAttach()
    {
        return itemAttach;
    }

    public static int ListIndexForHero(ViewHeroId heroId)
    {
        switch (heroId)
        {
            case ViewHeroId.Main: return 0;
            case ViewHeroId.Mage: return 1;
            case ViewHeroId.Axeman: return 2;
            case ViewHeroId.Archer: return 3;
            case ViewHeroId.Healer: return 4;
            case ViewHeroId.Monk: return 5;
            case ViewHeroId.Thief: return 6;
        }
        // Returning -1 for an unmapped id makes ListForHero return null, and UpdateCurrentCellList
        // then hides every list.
        return -1;
    }

    void Awake()
    {
        Initialize();
    }

    void Initialize()
    {
        // The guard builds the lists and subjects only once, however often Initialize is called.
        if (isInitialized) return;
        isInitialized = true;

        itemLevelUp = new Subject<WeaponListView.Item>().AddTo(gameObject);
        itemAttach = new Subject<WeaponListView.Item>().AddTo(gameObject);

        cellLists = new WeaponCellList[7];
        var itemLevelUpList = new System.Collections.Generic.List<IObservable<WeaponListView.Item>>(cellLists.Length);
        var itemAttachList = new System.Collections.Generic.List<IObservable<WeaponListView.Item>>(cellLists.Length);
        for (int i = 0; i < cellLists.Length; ++i)
        {
            cellLists[i] = new WeaponCellList(grid, cellPrefab);
            itemLevelUpList.Add(cellLists[i].ObserveLevelUp());
            itemAttachList.Add(cellLists[i].ObserveAttach());
        }

        // Multicast plus Connect subscribes once to all seven lists and pushes their events into
        // the subject even with no outside subscriber; AddTo disposes that connection along with
        // the GameObject.
        Observable.Merge(itemLevelUpList).Multicast(itemLevelUp).Connect().AddTo(gameObject);
        Observable.Merge(itemAttachList).Multicast(itemAttach).Connect().AddTo(gameObject);

        var heroSelectionSprite = heroSelection.GetComponent<UISprite>();
        // Pulses the hero marker with alpha = |sin(πt/2)|, which goes from 0 to 1 and back every
        // two seconds.
        this.UpdateAsObservable().Subscribe(_ => heroSelectionSprite.alpha = Mathf.Abs(Mathf.Sin(Mathf.PI / 2 * Time.time))).AddTo(gameObject);
    }

    void UpdateCurrentCellList()
    {
        var index = ListIndexForHero(selectedHero);
        for (int i = 0; i < cellLists.Length; ++i)
        {
            if (i == index)
            {
                if (cellLists[i].Items != null)
                {
                    foreach (var cell in cellLists[i].Items)
                    {
                        cell.gameObject.SetActive(true);
                        // Reapplying the cell's stored item is what switches the visible cells
                        // between attach and level-up mode after a tab change.
                        cell.Apply(cell.Item, tabState == TabState.LevelUp);
                    }
                }
            }
            else if (cellLists[i].Items != null)
            {
                foreach (var cell in cellLists[i].Items)
                {
                    cell.gameObject.SetActive(false);
                }
            }
        }

        // After the active cells change, the grid is repositioned and the scroll view loses its
        // momentum and returns to its start position.
        grid.Reposition();

        var sv = scrollView.GetComponent<UIScrollView>();
        sv.currentMomentum = Vector3.zero;
        sv.ResetPosition();
    }

    WeaponCellList ListForHero(ViewHeroId heroId)
    {
        var index = ListIndexForHero(heroId);
        // ElementAtOrDefault returns null for -1 or any index past the array instead of throwing.
        var list = cellLists.ElementAtOrDefault(index);
        if (list != null) return list;
        return null;
    }

    GameObject HeroIconForId(ViewHeroId id)
    {
        switch (id)
        {
            case ViewHeroId.Main: return heroIcon1;
            case ViewHeroId.Mage: return heroIcon2;
            case ViewHeroId.Axeman: return heroIcon3;
            case ViewHeroId.Archer: return heroIcon4;
            case ViewHeroId.Healer: return heroIcon5;
            case ViewHeroId.Monk: return heroIcon6;
            case ViewHeroId.Thief: return heroIcon7;
        }
        return null;
    }

    /// <summary>
    /// One list per hero, indexed by ListIndexForHero and created in Initialize.
    /// </summary>
    WeaponCellList[] cellLists;
    TabState tabState;

    enum TabState
    {
        /// <summary>
        /// Value until a tab is selected; cells are applied in attach mode while it holds.
        /// </summary>
        None,
        Attach,
        LevelUp,
    }
}
