/*
 * Base dialog listing ranking rewards. Show, Hide and SetRemunerationList default to no-ops, while
 * the OK click stream is abstract.
 */
using System;

using UnityEngine;
using UniRx;

public abstract class EventRankingRemunerationDialogView : MonoBehaviour
{
	public virtual void Show ()
	{
	}

	public virtual void Hide ()
	{
	}

	public virtual void SetRemunerationList(RankingRemunerationModel[] list)
	{
	}

	public abstract IObservable<Unit> ObserveRankingRemunerationOkClick ();
}
