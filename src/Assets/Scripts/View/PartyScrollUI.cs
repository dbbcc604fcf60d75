/*
 * Party list view that shows a header with one currency icon and a grid of PartyCell rows ending
 * in one PrestigeCell, and relays cell and button callbacks as observables. Subjects are created
 * by the Observe methods and disposed with the game object. Each On handler forwards, and plays
 * its sound, only after the matching Observe method has run. The prestige cell is kept last:
 * AddModel removes it, appends the new party cell, then recreates it with the enabled state read
 * from the removed one.
 */
using UnityEngine;
using UniRx;

public class PartyScrollUI : PartyView
{
	public UISprite diamond;
	public UISprite coin;
	public UISprite feed;
	public UILabel count;
	public UILabel headerName;

	/// <summary>
	/// These stay null until their Observe method runs, which is how the click handlers tell
	/// whether anyone listens.
	/// </summary>
	Subject<Unit> closeClick;
	Subject<PartyListModel> click;
	Subject<PartyListModel> tenClick;
	Subject<PartyListModel> hundredClick;
	Subject<Unit> prestigeClick;
	Subject<PartyListModel> resurrectionClick;
	Subject<PartyListModel> detailClick;

	public UIGrid grid;
	public PartyCell partyCellPrefab;
	public PrestigeCell prestigeCellPrefab;

	public override void Show()
	{
		gameObject.SetActive(true);
	}

	public override void Hide()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// All three icons are hidden first, then at most one is shown; a header type other than these
	/// three leaves every icon hidden.
	/// </summary>
	public override void SetHeader(ScrollHeaderType headerType, string num, string name)
	{
		diamond.gameObject.SetActive(false);
		coin.gameObject.SetActive(false);
		feed.gameObject.SetActive(false);

		if (headerType == ScrollHeaderType.Diamond) {
			diamond.gameObject.SetActive(true);
		}
		if (headerType == ScrollHeaderType.Coin) {
			coin.gameObject.SetActive(true);
		}
		if (headerType == ScrollHeaderType.Feed) {
			feed.gameObject.SetActive(true);
		}

		count.text = num;
		headerName.text = name;
	}

	public override void SetList(PartyListModel[] models)
	{
		NGUITools.DestroyChildren(grid.transform);
		for (int i = 0; i < models.Length; i++) {
			PartyCell cell = Instantiate (partyCellPrefab);
			cell.SetModel (models[i]);
			cell.transform.SetParent (grid.transform, false);
            // Only the first and second rows get fixed button tags; with fewer models the missing
            // tags are simply not set.
            if (i == 0)
            {
                cell.SetButtonTag("main_hero_level_up_btn");
            }
            if (i == 1)
            {
                cell.SetButtonTag("hero_unlock_btn");
            }
		}
        // A full rebuild always ends with a disabled prestige cell; SetPrestigeVisible can enable
        // it later.
        AddPrestige(false);
		grid.Reposition();
    }

	public override void AddModel(PartyListModel model)
	{
        // Removing and re-adding the prestige cell keeps it after the new party cell and carries
        // over whether it was enabled.
        bool enable = DestroyPrestigeWithEnable();
        PartyCell cell = Instantiate(partyCellPrefab);
        cell.SetModel(model);
        cell.transform.SetParent(grid.transform, false);
        AddPrestige(enable);
		grid.Reposition();
    }

    void AddPrestige(bool enable)
    {
        PrestigeCell cell = Instantiate(prestigeCellPrefab);
        cell.transform.SetParent(grid.transform, false);
        cell.SetEnable(enable);
    }

    bool DestroyPrestigeWithEnable()
    {
        bool enable = false;
        PrestigeCell cell = grid.GetComponentInChildren<PrestigeCell>();
        if (cell)
        {
            enable = cell.Enable();
            // Destroy takes effect at the end of the frame, so the cell is detached first to keep
            // it out of this frame's Reposition and out of later GetComponentInChildren lookups.
            cell.transform.parent = null;
            Destroy(cell.gameObject);
        }
        return enable;
    }

	public override void ChangeModel(int index, PartyListModel model)
	{
		// index counts grid children, which are party cells in the order added followed by the
		// prestige cell; an index past the last child makes GetChild throw.
		Transform obj = grid.transform.GetChild (index);
		obj.GetComponent<PartyCell> ().SetModel (model);
	}

	public override void ClearList()
	{
		// This also removes the prestige cell, so a later AddModel finds no old one to read and
		// recreates it disabled.
		NGUITools.DestroyChildren(grid.transform);
	}

    public override void SetPrestigeVisible(bool visible)
    {
        // Does nothing when no prestige cell exists, for example after ClearList.
        PrestigeCell cell = grid.GetComponentInChildren<PrestigeCell>();
        if (cell)
        {
            cell.SetEnable(visible);
        }
    }

    public override IObservable<Unit> ObserveCloseClick()
	{
		// Created on the first call and disposed with the game object through AddTo; later calls
		// return the same subject.
		return closeClick ?? (closeClick = new Subject<Unit>().AddTo(gameObject));
	}

	public override IObservable<PartyListModel> ObserveClick()
	{
		return click ?? (click = new Subject<PartyListModel>().AddTo(gameObject));
	}

	public override IObservable<PartyListModel> ObserveTenClick()
	{
		return tenClick ?? (tenClick = new Subject<PartyListModel>().AddTo(gameObject));
	}

	public override IObservable<PartyListModel> ObserveHundredClick()
	{
		return hundredClick ?? (hundredClick = new Subject<PartyListModel>().AddTo(gameObject));
	}

	public override IObservable<Unit> ObservePrestigeClick()
	{
		return prestigeClick ?? (prestigeClick = new Subject<Unit>().AddTo(gameObject));
	}

	public override IObservable<PartyListModel> ObserveReviveClick()
	{
		return resurrectionClick ?? (resurrectionClick = new Subject<PartyListModel>().AddTo(gameObject));
	}

	public override IObservable<PartyListModel> ObserveDetailClick()
	{
		return detailClick ?? (detailClick = new Subject<PartyListModel>().AddTo(gameObject));
	}

	public void OnCloseClick()
	{
		if (closeClick != null) {
			closeClick.OnNext (Unit.Default);
			// The button sound plays only when a listener exists.
			SE.Play ("se_button");
		}
	}

	public void OnCellLevelUpClick(PartyListModel model)
	{
		if (click != null) {
			SE.Play ("se_levelup_button");
			click.OnNext (model);
		}
	}

	public void OnCellLevelUpTenClick(PartyListModel model)
	{
		if (tenClick != null) {
			SE.Play ("se_levelup_button");
			tenClick.OnNext (model);
		}
	}

	public void OnCellLevelUpHundredClick(PartyListModel model)
	{
		if (hundredClick != null) {
			SE.Play ("se_levelup_button");
			hundredClick.OnNext (model);
		}
	}

	public void OnPrestigeClick()
	{
		if (prestigeClick != null) {
			prestigeClick.OnNext (Unit.Default);
		}
	}

	public void OnGradeClick(PartyListModel model)
	{
		// Grade clicks are sent on the same subject as single level-up clicks, so they reach
		// ObserveClick subscribers.
		if (click != null) {
			SE.Play ("se_levelup_button");
			click.OnNext (model);
		}
	}

	public void OnResurrection(PartyListModel model)
	{
		// Unlike the level-up handlers, this handler and OnDetailClick play no sound.
		if (resurrectionClick != null) {
			resurrectionClick.OnNext (model);
		}
	}

	public void OnDetailClick(PartyListModel model)
	{
		if (detailClick != null) {
			detailClick.OnNext (model);
		}
	}
}
