/*
 * Defines Rune as an int-valued currency struct. Its Factory is given to the shared int-based
 * arithmetic so that arithmetic can build Runes, and RuneWallet holds a Rune balance.
 */
namespace TapMonster
{
	public struct Rune : ICurrency<int>
	{
		int value;

		public Rune(int value)
		{
			this.value = value;
		}

		public int Value { get { return value; } }

		public struct Factory : ICurrencyFactory<int, Rune>
		{
			public Rune CreateCurrency(int value)
			{
				return new Rune(value);
			}
		}

		public class Arithmetic : IntBasedCurrencyArithmeticBase<Rune, Factory>
		{
		}
	}

	public class RuneWallet : WalletBase<Rune, Rune.Arithmetic>
	{
		public RuneWallet(Rune initialValue) : base(initialValue)
		{
		}
	}
}
