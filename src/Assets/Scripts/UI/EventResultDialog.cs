/*
 * Event result dialog used for both the first-time and the later result screens. It exposes OK,
 * watch and next clicks as separate UniRx subjects created on first request and shows the tap
 * count. Show ignores isFirst here, because the loader chooses the prefab.
 */
using UnityEngine;

using UniRx;
using UniRx.Triggers;

public class EventResultDialog : EventResultDialogView
{
	public UILabel tapCountLabel;

	public override void Show(bool isFirst)
	{

	}

	public override void Hide()
	{

	}

	Subject<Unit> firstResultOkClick;

	Subject<Unit> firstResultWatchClick;

	Subject<Unit> resultNextClick;

	public override IObservable<Unit> ObserveFirstResultOkClick()
	{
		return firstResultOkClick ?? (firstResultOkClick = new Subject<Unit>().AddTo(gameObject));
	}

	public override IObservable<Unit> ObserveFirstResultWatchClick()
	{
		return firstResultWatchClick ?? (firstResultWatchClick = new Subject<Unit>().AddTo(gameObject));
	}

	public override IObservable<Unit> ObserveResultNextClick()
	{
		return resultNextClick ?? (resultNextClick = new Subject<Unit>().AddTo(gameObject));
	}

	public override void SetTapCount(string num)
	{
		tapCountLabel.text = num;
	}

	/// <summary>
	/// Each click handler emits and plays a sound only when its subject exists, that is, when
	/// someone has asked to observe it.
	/// </summary>
	public void OnFirstResultOkClick()
	{
		if (firstResultOkClick != null)
		{
			firstResultOkClick.OnNext(Unit.Default);

			SE.Play("se_button");
		}
	}

	public void OnFirstResultWatchClick()
	{
		if (firstResultWatchClick != null)
		{
			firstResultWatchClick.OnNext(Unit.Default);

			SE.Play("se_button");
		}
	}

	public void OnResultNextClick()
	{
		if (resultNextClick != null)
		{
			resultNextClick.OnNext(Unit.Default);

			SE.Play("se_button");
		}
	}
}
