/*
 * Abstract shop list view. Callers fill a header and rows, update rows by index or append them,
 * and subscribe to close and row-click streams.
 */
using UnityEngine;
using UniRx;

public abstract class ShopView : MonoBehaviour
{
	public enum ScrollHeaderType
	{
		Diamond,
		Coin,
		Feed,
	}

	public abstract void Show ();
	public abstract void Hide ();

	/// <summary>
	/// Shorthand that always uses the Diamond header type.
	/// </summary>
	public virtual void SetHeader (string diamonds, string title)
	{
		SetHeader (ScrollHeaderType.Diamond, diamonds, title);
	}

	public abstract void SetHeader (ScrollHeaderType headerType, string num, string name);
	public abstract void SetList (ShopListModel[] models);
	public abstract void ChangeModel (int index, ShopListModel model);
	public abstract void AddModel (ShopListModel model);

	public abstract IObservable<Unit> ObserveCloseClick ();
	public abstract IObservable<ShopListModel> ObserveClick ();
}
