/*
 * Holds text shown when an event starts: time, info and button caption.
 */
using UnityEngine;

public class EventStartModel {
	public string time;
	public string info;
	public string button_title;
}
