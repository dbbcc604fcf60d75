/*
 * Mana wallet that starts from an int property and writes each later balance back to it.
 */
using System;
using System.Linq;
using UniRx;

public class ManaWallet : WalletBase<Mana, Mana.Arithmetic>
{
	public ManaWallet(IReactiveProperty<int> source) : base(new Mana(source.Value))
	{
		(from x in this
		select x.Value).Subscribe(delegate(int x)
		{
			source.Value = x;
		});
	}
}
