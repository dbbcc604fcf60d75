/*
 * Abstract shared scroll list view. Overloads of SetList and ChangeModel accept monster,
 * achievement, shop or party models, while AddModel and the level-up click stream exist only for
 * party rows.
 */
using UnityEngine;
using UniRx;

public abstract class ScrollView : MonoBehaviour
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
	/// ScrollHeaderType here is this class's own nested enum, separate from the same-named enums in
	/// other views even though the members match.
	/// </summary>
	public abstract void SetHeader (ScrollHeaderType headerType, string num, string name);
	public abstract void SetList (MonsterListModel[] models);
	public abstract void ChangeModel (int index, MonsterListModel model);
	public abstract void SetList (AchievementListModel[] models);
	public abstract void ChangeModel (int index, AchievementListModel model);
	public abstract void SetList (ShopListModel[] models);
	public abstract void ChangeModel (int index, ShopListModel model);
	public abstract void SetList (PartyListModel[] models);
	public abstract void ChangeModel (int index, PartyListModel model);
	public abstract void AddModel (PartyListModel model);

	public abstract IObservable<Unit> ObserveCloseClick ();
	public abstract IObservable<PartyListModel> ObservePartyItemLevelUpClick ();
}
