/*
 * Implements the weapon list view as a debug IMGUI panel. Callers set capacity and items per hero
 * into one of seven cell lists. Draw renders hero buttons, the selected hero's item names, and
 * buttons that add unowned weapons to the inventory. Many view members do nothing or return
 * streams that never fire; only hero clicks are reported back. The game model arrives
 * asynchronously in Start, so Draw does nothing until the model is set and visibility is on.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using TapMonster;

public class WeaponListGui : WeaponListView
{
	GameModel gameModel;
	/// <summary>
	/// One list per hero slot, indexed through WeaponListUIInstance.ListIndexForHero and created in
	/// Awake.
	/// </summary>
	GuiWeaponCellList[] cellLists;

	ViewHeroId selectedHero = ViewHeroId.Main;
	Subject<ViewHeroId> heroClick;

	bool visible;

	public WeaponListGui ()
	{
	}

	public override bool GetVisible ()
	{
		return visible;
	}

	public override void SetVisible (bool value)
	{
		visible = value;
	}
	
	public override void SetItemCapacity (ViewHeroId heroId, int capacity)
	{
		var list = ListForHero(heroId);
		if (list == null) return;
		list.Resize(capacity);
	}
	
	/// <summary>
	/// Out-of-range indexes and lists not yet sized are ignored rather than thrown on.
	/// </summary>
	public override void SetItem (ViewHeroId heroId, int index, Item item)
	{
		var list = ListForHero(heroId);
		if (list == null) return;
		if (list.Items == null) return;
		if (index < 0 || index >= list.Items.Length) return;
		
		list.Items[index] = item;
	}

	public override void SetRune (string value)
	{
	}

	public override void SetSelectedHero (ViewHeroId heroId)
	{
		selectedHero = heroId;
	}

	public override void SetHeroEnabled (ViewHeroId heroId, bool value)
	{
	}

	public override void SetAttachTabSelected (bool value)
	{
	}

	public override void SetLevelUpTabSelected (bool value)
	{
	}

	public override IObservable<Unit> ObserveCloseClick ()
	{
		return Observable.Never<Unit> ();
	}
	
	public override IObservable<ViewHeroId> ObserveHeroClick ()
	{
		// Created on the first request; DrawHeroButton pushes clicks into this same subject.
		return heroClick ?? (heroClick = new Subject<ViewHeroId> ());
	}
	
	public override IObservable<Unit> ObserveAttachTabClick ()
	{
		return Observable.Never<Unit>();
	}
	
	public override IObservable<Unit> ObserveLevelUpClick ()
	{
		return Observable.Never<Unit>();
	}
	
	public override IObservable<Item> ObserveItemLevelUp ()
	{
		return Observable.Never<Item>();
	}
	
	public override IObservable<Item> ObserveItemAttach ()
	{
		return Observable.Never<Item>();
	}

	public void Draw()
	{
		if (!visible) return;
		if (gameModel == null) return;

		var list = ListForHero(selectedHero);
		if (list == null) return;
		
		using(GuiScope.Horizontal()) {
			DrawHeroButton(ViewHeroId.Main, "タクト");
			DrawHeroButton(ViewHeroId.Mage, "マリー");
			DrawHeroButton(ViewHeroId.Axeman, "ヨーゼフ");
			DrawHeroButton(ViewHeroId.Archer, "フィン");
		}
		using(GuiScope.Horizontal()) {
			DrawHeroButton(ViewHeroId.Healer, "シルヴィア");
			DrawHeroButton(ViewHeroId.Monk, "ケン");
			DrawHeroButton(ViewHeroId.Thief, "ヤイト");
		}
		
		// Slots that SetItem has not filled still hold the items the cell list created on resize.
		foreach(var item in list.Items) {
			DrawWeapon(item);
		}

		// Debug

		if (GUILayout.Button("すべての武器を追加")) {
			// Adds every unowned weapon with one shared creation context, and publishes a single
			// refresh request only if at least one weapon was added.
			bool modified = false;
			var context = CreateWeaponContext();
			foreach(var weapon in GetUnownedWeapons()) {
				gameModel.WeaponInventory.MutableItems.Add(new WeaponModel(weapon, context));
				modified = true;
			}
			
			if (modified) {
				MessageBroker.Default.Publish(WeaponListViewRequest.Default);
			}
		}

		// Unowned weapons
		foreach(var weapon in GetUnownedWeapons()) {
			using(GuiScope.Horizontal()) {
				GUILayout.Label(weapon.Name);
				if (GUILayout.Button("+")) {
					gameModel.WeaponInventory.MutableItems.Add(new WeaponModel(weapon, CreateWeaponContext()));
					MessageBroker.Default.Publish(WeaponListViewRequest.Default);
				}
			}
		}
	}

	void Awake()
	{
		// Seven lists, matching the seven hero buttons drawn in Draw.
		cellLists = new GuiWeaponCellList[7];
		for(int i = 0; i < cellLists.Length; i++) {
			cellLists[i] = new GuiWeaponCellList();
		}
	}

	// Use this for initialization
	void Start ()
	{
		// Takes only the first non-null model, and the subscription ends with this GameObject.
		GameModelContainer.FindWithTag()
			.Model
			.TakeNotNullOne()
			.Subscribe(x => {
				gameModel = x;
			})
			.AddTo(gameObject);
	}

	void DrawHeroButton(ViewHeroId heroId, string name)
	{
		// The selected hero's button is tinted yellow and the others white.
		var color = heroId == selectedHero ?
			Color.yellow
			: Color.white;
		using(GuiScope.Color(color)) {
			if (GUILayout.Button(name)) {
				heroClick.OnNext(heroId);
			}
		}
	}

	void DrawWeapon(Item item)
	{
		using(GuiScope.Horizontal())
		{
			GUILayout.Label(item.Name);
		}
	}

	GuiWeaponCellList ListForHero(ViewHeroId heroId)
	{
		var index = WeaponListUIInstance.ListIndexForHero (heroId);
		// ElementAtOrDefault returns null for an index outside the seven lists, so an unknown hero
		// yields no list instead of throwing.
		var list = cellLists.ElementAtOrDefault (index);
		if (list != null) return list;
		return null;
	}

	IEnumerable<WeaponType> GetUnownedWeapons()
	{
		// Yields weapon types whose Id is not a key in the inventory's ItemsForIds, evaluated
		// lazily on each enumeration.
		foreach(var weaponType in gameModel.WeaponTypeProvider.AllObjects()) {
			if (!gameModel.WeaponInventory.ItemsForIds.ContainsKey(weaponType.Id)) {
				yield return weaponType;
			}
		}
	}

	WeaponCreationContext CreateWeaponContext()
	{
		// Bundles the model's ticker, rune wallet and hero aliveness for building a WeaponModel.
		var context = new WeaponCreationContext();
		context.Ticks = gameModel.Ticker;
		context.RuneWallet = gameModel.MoneyInventory.RuneWallet;
		context.HeroAliveness = gameModel.HeroAliveness;
		return context;
	}
}
