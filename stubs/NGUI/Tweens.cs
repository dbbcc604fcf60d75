// Stand-in for NGUI's tweens (UITweener, TweenScale) and EventDelegate: a played tween ends on the next frame.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Nothing is animated: a tween that plays (PlayForward/PlayReverse, or enabled from outside) jumps to its end value on
/// its next Update, disables itself and then calls onFinished. It ends on the next frame rather than inside Play, because
/// callers add their onFinished delegate right after playing (Sns.OnCancel).
/// </summary>
public abstract class UITweener : MonoBehaviour
{
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    bool forward = true;

    /// <summary>0 at the start value, 1 at the end value.</summary>
    public float tweenFactor { get; private set; }

    public void PlayForward() { Play(true); }
    public void PlayReverse() { Play(false); }
    public void Play(bool forward) { this.forward = forward; enabled = true; }

    /// <summary>
    /// Duplicates are found only by reference here; NGUI's EventDelegate counts one with the same
    /// callback as equal.
    /// </summary>
    public void AddOnFinished(EventDelegate del) { if (!onFinished.Contains(del)) onFinished.Add(del); }
    public void RemoveOnFinished(EventDelegate del) { onFinished.Remove(del); }

    void Update()
    {
        tweenFactor = forward ? 1f : 0f;
        OnUpdate(tweenFactor);
        enabled = false;
        EventDelegate.Execute(onFinished);
    }

    protected abstract void OnUpdate(float factor);
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;
    protected override void OnUpdate(float factor) { transform.localScale = from + (to - from) * factor; }
}

public class EventDelegate
{
    public delegate void Callback();

    readonly Callback callback;
    public EventDelegate(Callback call) { callback = call; }
    public void Execute() { callback?.Invoke(); }
    /// <summary>Calls each delegate of a copy of the list, so a delegate may remove itself.</summary>
    public static void Execute(List<EventDelegate> list) { if (list != null) foreach (var d in list.ToArray()) d?.Execute(); }
}
