/*
 * Holds the player's monsters as inventory items converted from source entries with
 * MonsterModel.Converter. Exposes the talents combined from those items, a query for the monsters
 * paired with a given hero, and a reset that unpairs and wakes every monster.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TapMonster;
using UniRx;
using MiniJSON;

public class MonsterInventory : Inventory<MonsterModel, MonsterType>, ITalentOwner
{
	private ITalentOwner combinedTalentOwner;

	public IReadOnlyReactiveCollection<ITalent> Talents
	{
		get
		{
			return this.combinedTalentOwner.Talents;
		}
	}

	public MonsterInventory(Dictionary<string, object> source, IIdedObjectProvider<MonsterType> monsterTypeProvider, MonsterCreationContext context) : base(source, monsterTypeProvider, new MonsterModel.Converter(monsterTypeProvider, context), () => new List<object>())
	{
		this.combinedTalentOwner = this.Items.CombineIntoTalentOwner<MonsterModel>();
	}

	public IEnumerable<MonsterModel> MonstersPairedWithHero(string heroId)
	{
		// Lazily evaluated, so partner ids are read when the result is enumerated, not when this
		// method is called.
		return from x in this.Items
		where x.PartnerHeroId.Value == heroId
		select x;
	}

	public void ResetMonsters()
	{
		foreach (MonsterModel monster in this.Items)
		{
			if (monster.PartnerHeroId != null)
			{
				monster.PartnerHeroId.Value = null;
			}
			// Waking clears any sleep cooldown, so each reset monster can be paired again at once.
			monster.WakeUp();
		}
	}
}
