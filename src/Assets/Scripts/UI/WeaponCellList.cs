/*
 * Keeps weapon cells made from a prefab under a grid. It merges the level-up or attach clicks of
 * whichever cells exist after the latest resize into one stream.
 */
using System.Linq;
using UniRx;
using UnityEngine;

/// <summary>The weapon cells of one hero in the weapon list's grid, like GuiWeaponCellList for the debug menu.</summary>
public class WeaponCellList : ResizableArray<WeaponCell>
{
	readonly UIGrid grid;
	readonly WeaponCell cellPrefab;

	public WeaponCellList(UIGrid grid, WeaponCell cellPrefab)
	{
		this.grid = grid;
		this.cellPrefab = cellPrefab;
	}

	public IObservable<WeaponListView.Item> ObserveLevelUp()
	{
		return ObserveCells(cell => cell.ObserveLevelUp());
	}

	public IObservable<WeaponListView.Item> ObserveAttach()
	{
		return ObserveCells(cell => cell.ObserveAttach());
	}

	IObservable<WeaponListView.Item> ObserveCells(Func<WeaponCell, IObservable<WeaponListView.Item>> selector)
	{
		// Switch drops the old cells' merged subscription at each resize, so replaced cells stop
		// feeding the stream.
		return ObserveResized()
			.Select(_ => Items.Select(selector).Merge())
			.Switch();
	}

	protected override WeaponCell CreateItem()
	{
		var cell = UnityEngine.Object.Instantiate(cellPrefab);
		cell.transform.SetParent(grid.transform, false);
		return cell;
	}

	protected override void DisposeItem(WeaponCell item)
	{
		// Unity's bool check skips cells whose object is already destroyed.
		if (item)
		{
			UnityEngine.Object.Destroy(item.gameObject);
		}
	}
}
