/*
 * Shop list view with a header showing one currency icon and a grid of ShopCell rows. SetList
 * rebuilds the grid, AddModel appends a row and ChangeModel updates one row in place. Close and
 * item clicks are pushed to subjects created on first observe and disposed with the game object.
 */
using System;
using UnityEngine;
using UniRx;

public class ShopScrollUI : ShopView
{
	public UISprite diamond;
	public UISprite coin;
	public UISprite feed;
	public UILabel count;
	public UILabel headerName;

	Subject<Unit> closeClick;
	Subject<ShopListModel> click;

	public UIGrid grid;
	public ShopCell shopCellPrefab;

	public override void Show ()
	{
		this.gameObject.SetActive (true);
	}

	public override void Hide ()
	{
		this.gameObject.SetActive (false);
	}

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

	//Shop(ダイヤ、コイン)
	public override void SetList (ShopListModel[] models)
	{
		NGUITools.DestroyChildren (grid.transform);
		for (int i = 0; i < models.Length; i++) {
			ShopCell cell = Instantiate (shopCellPrefab);
			cell.SetModel (models [i]);
			cell.transform.SetParent (grid.transform, false);
		}
		grid.Reposition ();
	}

	public override void ChangeModel (int index, ShopListModel model)
	{
		// index is the cell's position among the grid's children, which follows the order in which
		// cells were added.
		Transform obj = grid.transform.GetChild (index);
		obj.GetComponent<ShopCell> ().SetModel (model);
	}

	public override void AddModel(ShopListModel model)
	{
		ShopCell cell = Instantiate (shopCellPrefab);
		cell.SetModel (model);
		cell.transform.SetParent (grid.transform, false);
		grid.Reposition ();
	}


	public override IObservable<Unit> ObserveCloseClick ()
	{
		return closeClick ?? (closeClick = new Subject<Unit> ().AddTo (gameObject));
	}

	public override IObservable<ShopListModel> ObserveClick ()
	{
		return click ?? (click = new Subject<ShopListModel> ().AddTo (gameObject));
	}

	public void OnCloseClick ()
	{
		if (closeClick != null) {
			closeClick.OnNext (Unit.Default);
		}
		// The close sound plays even when no one observes the close stream.
		SE.Play ("se_button");
	}


	public void OnClick (ShopListModel model)
	{
		if (click != null) {
			click.OnNext (model);
		}

		// The sound depends on the model, with diamond items using the level-up sound and all
		// others the shop sound; it plays whether or not a listener exists.
		if (model.isDiamond) {
			SE.Play ("se_levelup_button");
		} else {
			SE.Play ("se_shop");
		}

	}
}
