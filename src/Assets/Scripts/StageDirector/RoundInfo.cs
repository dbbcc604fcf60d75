/// <summary>
/// Snapshot of the current round number and wave number.
/// </summary>
public struct RoundInfo {
    public int Round;
    public int Wave;

    public RoundInfo(int round, int wave) {
        Round = round;
        Wave = wave;
    }
}
