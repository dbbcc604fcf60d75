/*
 * Abstract enemy view. It shows an enemy by prefab, type and size, plays attack, damage and death,
 * and preloads a prefab as an observable.
 */
using UnityEngine;
using UniRx;

public abstract class EnemyView : MonoBehaviour
{
	public enum EnemyType
	{
		Nomal,
		Normal = Nomal,
		MediumBoss,
		Boss,
	}

	public virtual void Show (string prefabName, EnemyType enemyType, float enemySize, bool noSound = false)
	{
	}

	public abstract void Attack ();
	public abstract void Damage ();
	public abstract void Death ();
	public abstract IObservable<Unit> Preload (string prefabName);
}
