/*
 * Message that carries how much gold was gained; GoldWallet publishes it whenever its balance
 * rises.
 */
using ScottGarland;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;

public struct GoldIncreaseEvent
{
	public BigInteger Amount;

	public GoldIncreaseEvent(BigInteger amount)
	{
		this.Amount = amount;
	}
}
