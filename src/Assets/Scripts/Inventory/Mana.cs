/// <summary>
/// Integer currency amount; Factory builds instances from an int and Arithmetic supplies int-based
/// arithmetic for wallets.
/// </summary>
public struct Mana : ICurrency<int>
{
	public struct Factory : ICurrencyFactory<int, Mana>
	{
		public Mana CreateCurrency(int value)
		{
			return new Mana(value);
		}
	}

	public class Arithmetic : IntBasedCurrencyArithmeticBase<Mana, Mana.Factory>
	{
	}

	private int value;

	public int Value
	{
		get
		{
			return this.value;
		}
	}

	public Mana(int value)
	{
		this.value = value;
	}
}
