/*
 * Reward list dialog for the event ranking. SetRemunerationList rebuilds a grid of
 * RemunerationCell copies, one per model, and the OK click is exposed through a subject created on
 * first request.
 */
using UnityEngine;

using UniRx;
using UniRx.Triggers;

public class EventRankingRemunerationDialog : EventRankingRemunerationDialogView
{
	public UIGrid grid;
	public RemunerationCell prefab;

	public override void Show()
	{

	}

	public override void Hide()
	{

	}

	Subject<Unit> rankingRemunerationOkClick;

	public override IObservable<Unit> ObserveRankingRemunerationOkClick()
	{
		return rankingRemunerationOkClick ?? (rankingRemunerationOkClick = new Subject<Unit>().AddTo(gameObject));
	}

	public override void SetRemunerationList(RankingRemunerationModel[] models)
	{
		// Removing the old cells makes each call replace the list.
		NGUITools.DestroyChildren(grid.transform);

		for (int i = 0; i < models.Length; ++i)
		{
			var cell = Instantiate(prefab);
			// Each cell also gets its zero-based position in the array.
			cell.SetModel(models[i], i);
			cell.transform.SetParent(grid.transform, false);
		}

		grid.Reposition();
	}

	public void OnRankingRemunerationOkClick()
	{
		if (rankingRemunerationOkClick != null)
		{
			rankingRemunerationOkClick.OnNext(Unit.Default);

			SE.Play("se_button");
		}
	}
}
