/*
 * Payload-free broker message that signals a finished tap sprint result.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class TapSprintResultCompleteEvent {
	public static readonly TapSprintResultCompleteEvent Default = new TapSprintResultCompleteEvent();
}
