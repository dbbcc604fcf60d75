/*
 * Shows the egg list: SetItems rebuilds a grid with one EggListCell per item and shows a
 * placeholder text when there are none. A close click is exposed through a subject created on
 * first request.
 */
using UnityEngine;
using System;
using UniRx;

public class EggUI : EggView
{
	public UILabel noEggText;
	public override void Show()
	{
	}

	public override void Hide()
	{
	}

	Subject<Unit> closeClick;

	public UIGrid grid;
	public EggListCell eggListCellPrefab;

	public override void SetItems(EggViewItem[] items)
	{
		grid.marginY = 10.0f;

		// Old cells are removed first, so each call replaces the list instead of appending to it.
		NGUITools.DestroyChildren(grid.transform);

		// An empty array shows the placeholder and leaves the grid empty.
		noEggText.gameObject.SetActive(items.Length == 0);

		for (int i = 0; i < items.Length; ++i)
		{
			var eggListCell = Instantiate(eggListCellPrefab);
			eggListCell.SetModel(items[i]);
			eggListCell.transform.SetParent(grid.transform, false);
		}

		// Lays out the new cells with the 10-unit vertical margin set above.
		grid.Reposition();
	}

	public override IObservable<Unit> ObserveCloseClick()
	{
		return closeClick ?? (closeClick = new Subject<Unit>().AddTo(gameObject));
	}

	public void OnCloseClick()
	{
		if (closeClick != null)
		{
			closeClick.OnNext(Unit.Default);

			SE.Play("se_button");
		}
	}
}
