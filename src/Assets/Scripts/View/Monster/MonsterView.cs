/*
 * Abstract monster list view. Callers fill a header and rows, update rows by index, append rows
 * (AddModel returns an int), and subscribe to close, row-click and pair streams.
 */
using UnityEngine;
using UniRx;

public abstract class MonsterView : MonoBehaviour
{
	public enum ScrollHeaderType
	{
		Diamond,
		Coin,
		Feed,
	}

	public class Pair
	{
		public MonsterListModel monster;
		public HeroJobType jobType;
	}

	public abstract void Show ();
	public abstract void Hide ();

	/// <summary>
	/// Shorthand that always uses the Feed header type.
	/// </summary>
	public virtual void SetHeader (string feed, string title)
	{
		SetHeader (ScrollHeaderType.Feed, feed, title);
	}

	public abstract void SetHeader (ScrollHeaderType headerType, string num, string name);
	public abstract void SetList (MonsterListModel[] models);

	public abstract void ChangeModel (int index, MonsterListModel model);
	public abstract int AddModel (MonsterListModel model);

	public abstract IObservable<Unit> ObserveCloseClick ();
	public abstract IObservable<MonsterListModel> ObserveClick ();

	/// <summary>
	/// The pair stream and SetFlash do nothing by default.
	/// </summary>
	public virtual IObservable<Pair> ObservePair ()
	{
		return Observable.Never<Pair>();
	}

	public virtual void SetFlash (bool isFlash)
	{
	}
}
