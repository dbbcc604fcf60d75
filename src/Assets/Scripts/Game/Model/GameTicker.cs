/*
 * Feeds the base Ticker one TimeSpan per Unity frame, equal to that frame's Time.deltaTime in
 * seconds.
 */
using System;
using System.Linq;
using ScottGarland;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;

public class GameTicker : Ticker, IGameTicker
{
	public GameTicker() : base(Observable.EveryUpdate().Select(_ => TimeSpan.FromSeconds(Time.deltaTime)))
	{
	}
}
