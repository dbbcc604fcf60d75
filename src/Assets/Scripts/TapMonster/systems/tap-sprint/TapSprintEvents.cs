/// <summary>
/// Message payloads that TapSprint publishes at the start and end of a session, each carrying the
/// event model.
/// </summary>
public class TapSprintStartEvent  {
	TapMonster.EventModel ev;

	public TapSprintStartEvent(TapMonster.EventModel ev) {
		this.ev = ev;
	}

	public TapMonster.EventModel Event { get { return ev; } }
}

/// <summary>
/// Also carries the final tap count.
/// </summary>
public class TapSprintCompleteEvent {
	int tapCount;
	TapMonster.EventModel ev;

	public TapSprintCompleteEvent(int tapCount, TapMonster.EventModel ev) {
		this.tapCount = tapCount;
		this.ev = ev;
	}

	public int TapCount { get { return tapCount; } }
	public TapMonster.EventModel Event { get { return ev; } }
}
