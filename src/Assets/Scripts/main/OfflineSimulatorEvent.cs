/*
 * Immutable message describing one offline catch-up: time away, health regenerated per living hero
 * and gold granted.
 */
using ScottGarland;
using System;

public class OfflineSimulatorEvent
{
  private TimeSpan elapsedTime;
  private BigInteger regenerationAmount;
  private BigInteger goldAmount;
  /// <summary>
  /// Calling it formats the gold formula from the inputs captured when the event was made.
  /// </summary>
  private Func<string> goldDetail;

  public OfflineSimulatorEvent(TimeSpan elapsedTime, BigInteger regenerationAmount, BigInteger goldAmount, Func<string> goldDetail)
  {
    this.elapsedTime = elapsedTime;
    this.regenerationAmount = regenerationAmount;
    this.goldAmount = goldAmount;
    this.goldDetail = goldDetail;
  }

  public TimeSpan ElapsedTime
  {
    get { return elapsedTime; }
  }

  public BigInteger RegenerationAmount
  {
    get { return regenerationAmount; }
  }

  public BigInteger GoldAmount
  {
    get { return goldAmount; }
  }

  public Func<string> GoldDetail
  {
    get { return goldDetail; }
  }
}
