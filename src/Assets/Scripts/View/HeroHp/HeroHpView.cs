/*
 * Concrete base whose SetHp default ignores the value.
 */
using UnityEngine;

public class HeroHpView : MonoBehaviour
{
	public virtual void SetHp(float hp)
	{
	}
}
