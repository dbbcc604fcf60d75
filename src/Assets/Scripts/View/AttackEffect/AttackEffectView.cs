/*
 * Abstract hook that plays an attack effect with the given time scale.
 */
using UnityEngine;

public abstract class AttackEffectView : MonoBehaviour
{
	public abstract void PlayAttackEffect (float timeScale);
}
