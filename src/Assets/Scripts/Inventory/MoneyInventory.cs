/*
 * Builds the player's currency wallets from one dictionary of saved values. Each wallet reads its
 * starting amount from a key ("gold", "purchased_diamonds", "free_diamonds", "mana", "rune")
 * through a converted reactive property. Gold defaults to the string "0" converted to BigInteger,
 * and the others default to 0. Mana and rune balances are written back to their keys through
 * subscriptions.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using TapMonster;
using ScottGarland;
using MiniJSON;

public class MoneyInventory : DisposableBase
{
	private ReactiveDictionary<string, object> source;

	private GoldWallet goldWallet;

	private DiamondWallet diamondWallet;

	private ManaWallet manaWallet;

	private RuneWallet runeWallet;

	public IDictionary<string, object> Source
	{
		get
		{
			return this.source;
		}
	}

	public GoldWallet GoldWallet
	{
		get
		{
			return this.goldWallet;
		}
	}

	public DiamondWallet DiamondWallet
	{
		get
		{
			return this.diamondWallet;
		}
	}

	public ManaWallet ManaWallet
	{
		get
		{
			return this.manaWallet;
		}
	}

	public RuneWallet RuneWallet
	{
		get
		{
			return this.runeWallet;
		}
	}

	public MoneyInventory(Dictionary<string, object> source)
	{
		this.source = source.ToReactiveDictionary<string, object>();
		this.goldWallet = new GoldWallet(this.source.ValueAsReactiveProperty("gold", "0").SelectReactiveProperty<object, BigInteger>(MyValueConverterProvider.Default));
		this.diamondWallet = new DiamondWallet(this.source.ValueAsReactiveProperty("purchased_diamonds", 0).SelectReactiveProperty<object, int>(MyValueConverterProvider.Default), this.source.ValueAsReactiveProperty("free_diamonds", 0).SelectReactiveProperty<object, int>(MyValueConverterProvider.Default));
		this.manaWallet = new ManaWallet(this.source.ValueAsReactiveProperty("mana", 0).SelectReactiveProperty<object, int>(MyValueConverterProvider.Default));
		// The rune wallet receives only an initial Rune value, so the subscription below is what
		// writes later balances back to "rune". It is disposed together with this inventory.
		IReactiveProperty<int> runeSource = this.source.ValueAsReactiveProperty("rune", 0).SelectReactiveProperty<object, int>(MyValueConverterProvider.Default);
		this.runeWallet = new RuneWallet(new Rune(runeSource.Value));
		(from r in this.runeWallet
		select r.Value).SubscribeToProperty(runeSource).AddTo(this.Disposables);
	}
}
