/*
 * GoldWallet copies every balance it emits back into the given reactive property and publishes a
 * GoldIncreaseEvent on each rise. GoldHelper splits an amount into roughly equal, randomly varied
 * pieces.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ScottGarland;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;

public class GoldWallet : WalletBase<Gold, Gold.Arithmetic>
{
	private bool isDisposed = false;
	private IDisposable sourceSubscription;
	private IDisposable increaseSubscription;

	public GoldWallet(IReactiveProperty<BigInteger> source) : base(new Gold(source.Value))
	{
		this.sourceSubscription = this.Subscribe(x => source.Value = x.Value);

		this.increaseSubscription = this
			.Select(x => x.Value)
			.Pairwise((old, new_) => new_ - old)
			.Where(x => x > 0)
			.Subscribe(x =>
			{
				MessageBroker.Default.Publish(new GoldIncreaseEvent(x));
			});
	}

	protected override void Dispose(bool disposing)
	{
		// Makes repeated Dispose calls no-ops.
		if (isDisposed) return;
		isDisposed = true;

		this.sourceSubscription.Dispose();
		this.sourceSubscription = null;
		this.increaseSubscription.Dispose();
		this.increaseSubscription = null;

		base.Dispose(disposing);
	}
}

public static class GoldHelper
{
	public static List<BigInteger> Split(BigInteger value, int maxCount, float randomness = 0.1f)
	{
		if (value <= 0)
		{
			return new List<BigInteger>(1) { BigIntegerConstants.Zero };
		}

		if (value < maxCount)
		{
			// With fewer units than maxCount, the piece count is capped at value.
			maxCount = BigInteger.ToInt32(value);
		}

		var accum = value;
		var list = new List<BigInteger>();
		for (var i = 0; i < maxCount - 1; i++)
		{
			// For value 100 and maxCount 4: three pieces of about 25, each scaled by 0.9 to 1.1,
			// and then the remainder. The pieces therefore always add up to value.
			var current = (value / maxCount).Multiply(UnityEngine.Random.Range(1 - randomness, 1 + randomness));
			if (current > accum) current = accum;
			if (current >= 1)
			{
				list.Add(current);
				accum -= current;
			}
		}

		if (accum >= 1)
		{
			list.Add(accum);
		}

		return list;
	}
}
