/*
 * Abstract view for an achievement list. Callers fill a header and rows, patch rows by index or
 * append them, and subscribe to close and row-click streams.
 */
using UnityEngine;
using UniRx;

public abstract class AchievementView : MonoBehaviour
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
	public virtual void SetHeader (string diamond, string title)
	{
		SetHeader (ScrollHeaderType.Diamond, diamond, title);
	}

	public abstract void SetHeader (ScrollHeaderType headerType, string num, string name);
	public abstract void SetList (AchievementListModel[] models);

	public abstract void ChangeModel (int index, AchievementListModel model);
	public abstract void AddModel (AchievementListModel model);

	public abstract IObservable<Unit> ObserveCloseClick ();
	public abstract IObservable<AchievementListModel> ObserveClick ();
}
