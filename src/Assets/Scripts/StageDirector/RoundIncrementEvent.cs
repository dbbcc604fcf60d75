/// <summary>
/// Message carrying the round number that has just been entered.
/// </summary>
public struct RoundIncrementEvent {
    public int Round;

    public RoundIncrementEvent(int round) {
        Round = round;
    }
}
