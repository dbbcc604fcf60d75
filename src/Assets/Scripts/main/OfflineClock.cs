/*
 * Clock that never reports a time: CurrentTime is a constant null property, and Fetch and Revoke
 * do nothing.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;

public class OfflineClock : IClock
{
  private ConstantProperty<DateTimeOffset?> property = new ConstantProperty<DateTimeOffset?>(null);

  public OfflineClock()
  {
  }

  public UniRx.IReadOnlyReactiveProperty<DateTimeOffset?> CurrentTime
  {
    get { return property; }
  }

  public void Fetch()
  {
  }

  public void Revoke()
  {
  }

  public override string ToString()
  {
    return "OfflineClock";
  }
}
