/*
 * Abstract base whose only hook, skill refresh playback, is empty.
 */
using UnityEngine;

public abstract class ScreenEffectView : MonoBehaviour
{
	public virtual void PlaySkillRefresh ()
	{
	}
}
