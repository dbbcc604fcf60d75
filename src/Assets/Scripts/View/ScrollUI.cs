/*
 * Scroll list view that fills one grid with monster, achievement, shop or party cells, depending
 * on which SetList overload is called. The egg list button is shown only for the monster list.
 * Each SetList destroys the old cells and then creates one cell per model. ChangeModel updates a
 * cell in place by child index and expects the grid to hold the matching cell type. Close and
 * party level-up clicks go to subjects created on first observe and are dropped when nothing has
 * observed them.
 */
using System;
using UnityEngine;
using UniRx;

public class ScrollUI : ScrollView
{
	public UISprite diamond;
	public UISprite coin;
	public UISprite feed;
	public UILabel count;
	public UILabel headerName;
	public GameObject eggListBtn;

	Subject<Unit> closeClick;
	Subject<PartyListModel> partyItemLevelUpClick;

	public UIGrid grid;
	public MonsterCell monsterCellPrefab;
	public AchievementCell achievementCellPrefab;
	public ShopCell shopCellPrefab;
	public PartyCell partyCellPrefab;

	public override void Show ()
	{
		this.gameObject.SetActive (true);
	}

	public override void Hide ()
	{
		this.gameObject.SetActive (false);
	}

	/// <summary>
	/// At most one currency icon ends up visible; other header types show none.
	/// </summary>
	public override void SetHeader (ScrollHeaderType headerType, string num, string name)
	{
		diamond.gameObject.SetActive (false);
		coin.gameObject.SetActive (false);
		feed.gameObject.SetActive (false);

		if (headerType == ScrollHeaderType.Diamond) {
			diamond.gameObject.SetActive (true);
		}
		if (headerType == ScrollHeaderType.Coin) {
			coin.gameObject.SetActive (true);
		}
		if (headerType == ScrollHeaderType.Feed) {
			feed.gameObject.SetActive (true);
		}

		count.text = num;
		headerName.text = name;
	}

	//Monsters
	public override void SetList (MonsterListModel[] models)
	{
		NGUITools.DestroyChildren (grid.transform);
		for (int i = 0; i < models.Length; i++) {
			MonsterCell cell = Instantiate (monsterCellPrefab);
			cell.SetModel (models [i]);
			cell.transform.SetParent (grid.transform, false);
		}
		// Only the monster list shows the egg list button; the other three SetList overloads hide
		// it.
		eggListBtn.SetActive (true);
		grid.Reposition ();
	}

	public override void ChangeModel (int index, MonsterListModel model)
	{
		// If the child at index is a different cell type, as after switching lists, GetComponent
		// returns null and the SetModel call throws.
		Transform obj = grid.transform.GetChild (index);
		obj.GetComponent<MonsterCell> ().SetModel (model);
	}

	//Achievements
	public override void SetList (AchievementListModel[] models)
	{
		NGUITools.DestroyChildren (grid.transform);
		for (int i = 0; i < models.Length; i++) {
			AchievementCell cell = Instantiate (achievementCellPrefab);
			cell.SetModel (models [i]);
			cell.transform.SetParent (grid.transform, false);
		}
		eggListBtn.SetActive (false);
		grid.Reposition ();
	}

	public override void ChangeModel (int index, AchievementListModel model)
	{
		Transform obj = grid.transform.GetChild (index);
		obj.GetComponent<AchievementCell> ().SetModel (model);
	}

	//Shop(ダイヤ、コイン)
	public override void SetList (ShopListModel[] models)
	{
		NGUITools.DestroyChildren (grid.transform);
		for (int i = 0; i < models.Length; i++) {
			ShopCell cell = Instantiate (shopCellPrefab);
			cell.SetModel (models [i]);
			cell.transform.SetParent (grid.transform, false);
		}
		eggListBtn.SetActive (false);
		grid.Reposition ();
	}

	public override void ChangeModel (int index, ShopListModel model)
	{
		Transform obj = grid.transform.GetChild (index);
		obj.GetComponent<ShopCell> ().SetModel (model);
	}

	//Party
	public override void SetList (PartyListModel[] models)
	{
		NGUITools.DestroyChildren (grid.transform);
		for (int i = 0; i < models.Length; i++) {
			PartyCell cell = Instantiate (partyCellPrefab);
			cell.SetModel (models [i]);
			cell.transform.SetParent (grid.transform, false);
		}
		eggListBtn.SetActive (false);
		grid.Reposition ();
	}

	public override void AddModel(PartyListModel model)
	{
		// Appends without clearing and leaves eggListBtn unchanged.
		PartyCell cell = Instantiate (partyCellPrefab);
		cell.SetModel (model);
		cell.transform.SetParent (grid.transform, false);
		grid.Reposition ();
	}

	public override void ChangeModel (int index, PartyListModel model)
	{
		Transform obj = grid.transform.GetChild (index);
		obj.GetComponent<PartyCell> ().SetModel (model);
	}

	public override IObservable<Unit> ObserveCloseClick ()
	{
		// Created on the first call and disposed with the game object; later calls return the same
		// subject.
		return closeClick ?? (closeClick = new Subject<Unit> ().AddTo (gameObject));
	}

	public override IObservable<PartyListModel> ObservePartyItemLevelUpClick ()
	{
		return partyItemLevelUpClick ?? (partyItemLevelUpClick = new Subject<PartyListModel> ().AddTo (gameObject));
	}

	public void OnCloseClick ()
	{
		if (closeClick != null) {
			closeClick.OnNext (Unit.Default);
		}
	}

	public void OnCellLevelUpClick (PartyListModel model)
	{
		// Forwards the model only after ObservePartyItemLevelUpClick has been called; no sound is
		// played.
		if (partyItemLevelUpClick != null) {
			partyItemLevelUpClick.OnNext (model);
		}
	}
}
