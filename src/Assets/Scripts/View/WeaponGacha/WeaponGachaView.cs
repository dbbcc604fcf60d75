/*
 * Abstract gacha view. Callers set visibility, box type, result type, weapon or rune details, cost
 * and diamond text, and the gacha button state, then react to OK and gacha clicks.
 */
using UnityEngine;
using UniRx;

public abstract class WeaponGachaView : MonoBehaviour
{
	public enum TreasureBoxType
	{
		Red = 0,
		Purple = 1,
		Gold = 2,
	}
	public enum WeaponRarity
	{
		/// <summary>
		/// None is 0 and the named rarities are 2 to 4, so no member has the value 1; casting 3
		/// yields Three.
		/// </summary>
		None = 0,
		Two = 2,
		Three = 3,
		Four = 4,
	}

	public enum ResultType
	{
		Weapon,
		Runes,
	}

	public abstract bool GetVisible ();
	public abstract void SetVisible (bool value);
	public abstract void SetTreasureBoxType(TreasureBoxType value);
	public abstract void SetResultType(ResultType value);
	public abstract void SetCost (string text);
	public abstract void SetWeaponName (string text);
	public abstract void SetWeaponSpriteName (string value);
	public abstract void SetWeaponRarity(WeaponRarity rarity);
	public abstract void SetRunes(string text);
	public abstract void SetDiamonds (string text);
	public abstract void SetGachaButtonEnabled (bool value);
	public abstract IObservable<Unit> ObserveOkClick ();
	public abstract IObservable<Unit> ObserveGachaClick ();
}
