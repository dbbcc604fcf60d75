/*
 * Wraps a BigInteger amount as the gold currency. A factory struct and an arithmetic class let
 * generic currency and wallet code create and combine Gold values.
 */
using ScottGarland;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;

public struct Gold : ICurrency<BigInteger>
{
	private readonly BigInteger value;

	public Gold(BigInteger value)
	{
		this.value = value;
	}

	public BigInteger Value => this.value;

	public struct Factory : ICurrencyFactory<BigInteger, Gold>
	{
		public Gold CreateCurrency(BigInteger value)
		{
			return new Gold(value);
		}
	}

	public class Arithmetic : BigIntegerBasedCurrencyArithmeticBase<Gold, Factory>
	{
		public Arithmetic() : base()
		{
		}
	}
}
