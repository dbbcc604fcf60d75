/*
 * Stands in for the event server without any network access. FindAsync and SaveAsync each wait one
 * second and then emit one JSON string, while GetRewardsAsync fails at once. The Find payload
 * holds a single dummy event whose schedule times are set relative to the current clock. A
 * PlayerPrefs key, "event_simulator_mode", selects which phase of the event the schedule falls in.
 * SaveAsync returns a score record that repeats the event id and score it was given.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using UniRx;
using UniRx.Diagnostics;
using UnityEngine;

public class EventApiSimulator : IEventApi
{
    /// <summary>
    /// Every simulated event and score record uses this id; the string constant must stay equal to
    /// it.
    /// </summary>
    public const int DUMMY_EVENT_ID = 9000;
    public const string DUMMY_EVENT_ID_STRING = "9000";

    static readonly UniRx.Diagnostics.Logger logger = new UniRx.Diagnostics.Logger("EventApiSimulator");

    public EventApiSimulator()
    {
        logger.Log("init");
    }

    public IObservable<string> FindAsync(string userId, string token)
    {
        // Timer fires once after one second, and only then does ContinueWith build and serialize
        // the result. The subscriber therefore gets exactly one string, followed by completion,
        // and "now" is taken at the moment of emission.
        return Observable.Timer(TimeSpan.FromSeconds(1))
            .ContinueWith(_ => Observable.Return(Json.Serialize(CreateFindResult())));
    }

    public IObservable<string> SaveAsync(string userId, string token, int eventId, int score)
    {
        return Observable.Timer(TimeSpan.FromSeconds(1))
            .ContinueWith(_ => Observable.Return(Json.Serialize(CreateSaveResult(eventId, score))));
    }

    public IObservable<string> GetRewardsAsync(int eventId)
    {
        // The error is delivered through OnError when subscribed, not thrown by this call.
        return Observable.Throw<string>(new NotImplementedException());
    }

    /// <summary>
    /// Builds {"item": [event]}; the event dictionary is filled by one of the four Set* methods
    /// according to the simulator mode.
    /// </summary>
    Dictionary<string, object> CreateFindResult()
    {
        var now = DateTimeOffset.Now;

        var dummyEvent = new Dictionary<string, object>();
        dummyEvent["eventId"] = DUMMY_EVENT_ID;
        dummyEvent["eventName"] = "dummy event";
        dummyEvent["tapReceptionTime"] = 10;
        // currentTime and all schedule offsets are computed from the same instant, so the times
        // seen by the client stay consistent with each other.
        dummyEvent["currentTime"] = UnixTime.FromDateTimeOffset(now);
        // GetString returns an empty string when the key is missing, so an unset mode, like any
        // unknown value, takes the final else and becomes not-started.
        var mode = PlayerPrefs.GetString("event_simulator_mode");
        if (mode == "not_started")
        {
            SetNotStarted(dummyEvent, now, DUMMY_EVENT_ID);
        }
        else if (mode == "can_participate")
        {
            SetCanParticipate(dummyEvent, now, DUMMY_EVENT_ID);
        }
        else if (mode == "waiting_for_result")
        {
            SetWaitingForResult(dummyEvent, now, DUMMY_EVENT_ID);
        }
        else if (mode == "can_receive_rewards")
        {
            SetCanReceiveRewards(dummyEvent, now, DUMMY_EVENT_ID);
        }
        else
        {
            SetNotStarted(dummyEvent, now, DUMMY_EVENT_ID);
        }

        var res = new Dictionary<string, object>();
        res["item"] = new List<object> { dummyEvent };
        return res;
    }

    /// <summary>
    /// Not started: open and start are one hour ahead, end and score deadline two hours ahead,
    /// reward deadline and close three hours ahead.
    /// </summary>
    void SetNotStarted(Dictionary<string, object> dict, DateTimeOffset now, int eventId)
    {
        dict["openTime"] = UnixTime.FromDateTimeOffset(now + TimeSpan.FromHours(1));
        dict["startTime"] = UnixTime.FromDateTimeOffset(now + TimeSpan.FromHours(1));
        dict["endTime"] = UnixTime.FromDateTimeOffset(now + TimeSpan.FromHours(2));
        dict["scoreDeadlineTime"] = UnixTime.FromDateTimeOffset(now + TimeSpan.FromHours(2));
        dict["rewardDeadlineTime"] = UnixTime.FromDateTimeOffset(now + TimeSpan.FromHours(3));
        dict["closeTime"] = UnixTime.FromDateTimeOffset(now + TimeSpan.FromHours(3));
        dict["userCount"] = 0;
        dict["monsters"] = new List<object> {
            new Dictionary<string,object> { { "eventId", eventId }, { "monsterId", 2 } }
        };
        // In all four modes rewardItems is null and the score is an 888 record from CreateScore.
        dict["rewardItems"] = null;
        dict["score"] = CreateScore(eventId, 888);
    }

    /// <summary>
    /// Running: the event started an hour ago and ends in an hour; reward deadline and close are
    /// two hours ahead.
    /// </summary>
    void SetCanParticipate(Dictionary<string, object> dict, DateTimeOffset now, int eventId)
    {
        dict["openTime"] = UnixTime.FromDateTimeOffset(now - TimeSpan.FromHours(1));
        dict["startTime"] = UnixTime.FromDateTimeOffset(now - TimeSpan.FromHours(1));
        dict["endTime"] = UnixTime.FromDateTimeOffset(now + TimeSpan.FromHours(1));
        dict["scoreDeadlineTime"] = UnixTime.FromDateTimeOffset(now + TimeSpan.FromHours(1));
        dict["rewardDeadlineTime"] = UnixTime.FromDateTimeOffset(now + TimeSpan.FromHours(2));
        dict["closeTime"] = UnixTime.FromDateTimeOffset(now + TimeSpan.FromHours(2));
        dict["userCount"] = 0;
        dict["monsters"] = new List<object> {
            new Dictionary<string,object> { { "eventId", eventId }, { "monsterId", 2 } }
        };
        dict["rewardItems"] = null;
        dict["score"] = CreateScore(eventId, 888);
    }

    /// <summary>
    /// Ended exactly now (offset of zero hours), with reward deadline and close one hour ahead.
    /// </summary>
    void SetWaitingForResult(Dictionary<string, object> dict, DateTimeOffset now, int eventId)
    {
        dict["openTime"] = UnixTime.FromDateTimeOffset(now - TimeSpan.FromHours(1));
        dict["startTime"] = UnixTime.FromDateTimeOffset(now - TimeSpan.FromHours(1));
        dict["endTime"] = UnixTime.FromDateTimeOffset(now - TimeSpan.FromHours(0));
        dict["scoreDeadlineTime"] = UnixTime.FromDateTimeOffset(now - TimeSpan.FromHours(0));
        dict["rewardDeadlineTime"] = UnixTime.FromDateTimeOffset(now + TimeSpan.FromHours(1));
        dict["closeTime"] = UnixTime.FromDateTimeOffset(now + TimeSpan.FromHours(1));
        dict["userCount"] = 0;
        dict["monsters"] = new List<object> {
            new Dictionary<string,object> { { "eventId", eventId }, { "monsterId", 2 } }
        };
        dict["rewardItems"] = null;
        dict["score"] = CreateScore(eventId, 888);
    }

    /// <summary>
    /// Ended an hour ago, and the score deadline and close were half an hour ago. Only the reward
    /// deadline, one hour ahead, is still open, so close falls before rewardDeadlineTime in this
    /// mode only.
    /// </summary>
    void SetCanReceiveRewards(Dictionary<string, object> dict, DateTimeOffset now, int eventId)
    {
        dict["openTime"] = UnixTime.FromDateTimeOffset(now - TimeSpan.FromHours(2));
        dict["startTime"] = UnixTime.FromDateTimeOffset(now - TimeSpan.FromHours(2));
        dict["endTime"] = UnixTime.FromDateTimeOffset(now - TimeSpan.FromHours(1));
        dict["scoreDeadlineTime"] = UnixTime.FromDateTimeOffset(now - TimeSpan.FromHours(0.5));
        dict["closeTime"] = UnixTime.FromDateTimeOffset(now - TimeSpan.FromHours(0.5));
        dict["rewardDeadlineTime"] = UnixTime.FromDateTimeOffset(now + TimeSpan.FromHours(1));
        dict["userCount"] = 0;
        dict["monsters"] = new List<object> {
            new Dictionary<string,object> { { "eventId", eventId }, { "monsterId", 2 } }
        };
        dict["rewardItems"] = null;
        dict["score"] = CreateScore(eventId, 888);
    }

    /// <summary>
    /// Save reply is {"item": score record} built from the caller's own event id and score.
    /// </summary>
    Dictionary<string, object> CreateSaveResult(int eventId, int score)
    {
        var res = new Dictionary<string, object>();
        res["item"] = CreateScore(eventId, score);
        return res;
    }

    /// <summary>
    /// Creation and update times are both the current instant; ranking is fixed at 1 and
    /// rankingRate at 0.
    /// </summary>
    Dictionary<string, object> CreateScore(int eventId, int score)
    {
        var now = DateTimeOffset.Now;
        var maxScore = new Dictionary<string, object>();
        maxScore["eventId"] = eventId;
        maxScore["score"] = score;
        maxScore["creationTime"] = UnixTime.FromDateTimeOffset(now);
        maxScore["updateTime"] = UnixTime.FromDateTimeOffset(now);
        maxScore["ranking"] = 1;
        maxScore["rankingRate"] = 0;
        return maxScore;
    }
}
