/*
 * Fills one weapon list row from a WeaponListView.Item and turns clicks on its attach and level-up
 * buttons into observables that carry that item. Apply must run before a click can emit anything,
 * because both streams drop clicks while no item is set. Apply swaps the icon texture, sets the
 * star sprites and labels, and leaves exactly one of the five button objects active. The cell
 * destroys the icon texture it last received on the next Apply and when it is destroyed.
 */
using System;
using UnityEngine;
using UniRx;
using NguiTriggers;

public class WeaponCell : MonoBehaviour
{
	public UITexture icon;
	public UISprite[] stars;
	public UILabel weaponName;
	public UILabel level;
	public UILabel weaponSkill;
	public UILabel partySkill;
	public GameObject buttonAttach;
	public GameObject buttonAttached;
	public GameObject buttonLevelUp;
	public GameObject buttonLevelUpInactive;
	public GameObject buttonLevelMax;
	public UILabel levelUpCost;
	public UILabel levelUpCostInactive;

	/// <summary>
	/// Set by Apply; the click streams read it when the click happens, so a click emits whichever
	/// item is current at that moment.
	/// </summary>
	private WeaponListView.Item item;
	private IObservable<WeaponListView.Item> levelUp;
	private IObservable<WeaponListView.Item> attach;

	/// <summary>
	/// Texture from the previous Apply, destroyed before the next one is fetched and again in
	/// OnDestroy.
	/// </summary>
	private Texture2D lastTexture;

	public WeaponListView.Item Item { get { return item; } }

	// レベルアップボタンのイベントを通知
	public IObservable<WeaponListView.Item> ObserveLevelUp ()
	{
		// Built once and shared, so every subscriber uses the same click pipeline; CanLevelUp is
		// checked at click time, and a click before Apply or on an item that can't level up emits
		// nothing.
		return levelUp ?? (levelUp = this.buttonLevelUp.OnClickAsObservable ()
			.Where (_ => this.item != null && this.item.CanLevelUp)
			.Select (_ => this.item)
			.Share ());
	}

	// 装備ボタンのイベントを通知
	public IObservable<WeaponListView.Item> ObserveAttach ()
	{
		return attach ?? (attach = this.buttonAttach.OnClickAsObservable ()
			.Where (_ => this.item != null && !this.item.IsAttached)
			.Select (_ => this.item)
			.Share ());
	}

	public void Apply (WeaponListView.Item item, bool levelUp)
	{
		this.item = item;

		// Unity's implicit bool check skips this on the first Apply, when no texture has been set
		// yet.
		if (lastTexture) Destroy (lastTexture);
		Texture2D texture = WeaponDownloader.GetTexture (this.item.IconSpriteName);
		this.icon.mainTexture = texture;
		lastTexture = texture;

		SetRarity (this.item.Rarity);
		this.weaponName.text = this.item.Name;
		this.level.text = this.item.Level;
		this.weaponSkill.text = this.item.WeaponSkill;
		this.partySkill.text = this.item.PartySkill;

		// Level-up mode hides both attach buttons; at max level only the max marker shows,
		// otherwise either the active or the inactive level-up button shows, with the cost copied
		// onto whichever one is visible.
		if (levelUp) {
			if (item.IsLevelMax) {
				buttonAttach.SetActive (false);
				buttonAttached.SetActive (false);
				buttonLevelUp.SetActive (false);
				buttonLevelUpInactive.SetActive (false);
				buttonLevelMax.SetActive (true);
			} else {
				buttonAttach.SetActive (false);
				buttonAttached.SetActive (false);
				buttonLevelMax.SetActive (false);
				if (item.CanLevelUp) {
					buttonLevelUp.SetActive (true);
					buttonLevelUpInactive.SetActive (false);
					levelUpCost.text = item.LevelUpCost;
				} else {
					buttonLevelUp.SetActive (false);
					buttonLevelUpInactive.SetActive (true);
					levelUpCostInactive.text = item.LevelUpCost;
				}
			}
		} 
		else if (this.item.IsAttached)
		{
			// Outside level-up mode the attached marker replaces the attach button, which matches
			// ObserveAttach ignoring clicks on attached items.
			this.buttonAttach.SetActive (false);
			this.buttonAttached.SetActive (true);
			buttonLevelUp.SetActive (false);
			buttonLevelUpInactive.SetActive (false);
			buttonLevelMax.SetActive (false);
		}
		else
		{
			this.buttonAttach.SetActive (true);
			this.buttonAttached.SetActive (false);
			buttonLevelUp.SetActive (false);
			buttonLevelUpInactive.SetActive (false);
			buttonLevelMax.SetActive (false);
		}
	}

	void OnDestroy ()
	{
		if (lastTexture) Destroy (lastTexture);
	}

	private void SetRarity (WeaponListView.WeaponRarity rarity)
	{
		// Rarity cast to int is the number of filled stars; with rarity 3 and five sprites,
		// indexes 0–2 get the filled sprite and 3–4 the empty one.
		for(int i = 0; i < this.stars.Length; i++)
		this.stars [i].spriteName = i >= (int)rarity ? "weapons_rarity_empty" : "weapons_rarity";
	}
}
