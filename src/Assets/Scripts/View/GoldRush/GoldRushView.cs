/*
 * Concrete base with empty start and end hooks for a gold rush.
 */
using UnityEngine;

public class GoldRushView : MonoBehaviour
{
	public virtual void OnGoldRush ()
	{
	}

	public virtual void OnEndGoldRush ()
	{
	}
}
