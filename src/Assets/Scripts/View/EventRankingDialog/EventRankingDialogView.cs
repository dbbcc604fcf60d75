/*
 * Base ranking result dialog. Setters for rank, diamond, mana and egg rewards default to no-ops,
 * while subclasses must supply the OK click stream.
 */
using System;

using UnityEngine;
using UniRx;

public abstract class EventRankingDialogView : MonoBehaviour
{
	public virtual void Show ()
	{
	}

	public virtual void Hide ()
	{
	}

	public virtual void SetRanking (string rank)
	{
	}

	public virtual void SetDiamondNum (string num)
	{
	}

	public virtual void SetManaNum (string num)
	{
	}

	public virtual void SetEggSpriteName (string spriteName)
	{
	}

	public virtual void SetEggNum (string num)
	{
	}

	public virtual void SetEggVisible(bool visible)
	{
	}

	public abstract IObservable<Unit> ObserveRankingOkClick ();
}
