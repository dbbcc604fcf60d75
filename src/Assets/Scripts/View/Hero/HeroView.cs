/*
 * Base hero view whose show, attack, damage, death, cure, revive, skill, level-up and grade-up
 * hooks all have empty bodies by default.
 */
using UnityEngine;
using UniRx;

public abstract class HeroView : MonoBehaviour
{
	public virtual void Show()
	{
	}

	public virtual void PlayAddHeroEffect()
	{
	}

	public virtual void Hide()
	{
	}

	public virtual void Attack(float timeScale)
	{
	}

	public virtual void OnTakeDamage()
	{
	}

	public virtual void OnDie(bool screenEffect)
	{
	}

	public virtual void OnHighSpeed()
	{
	}

	public virtual void OnCure()
	{
	}

	public virtual void OnRevive()
	{
	}

	public virtual void OnSkillActivated()
	{
	}

	public virtual void OnLevelUp()
	{
	}

	public virtual void OnGradeUp()
	{
	}

	public virtual void SetHealth(float normalizedHealth)
	{
	}

	public virtual void ShowPear(string spriteName)
	{		
	}

	public virtual void HidePear()
	{		
	}

	/// <summary>
	/// The default never emits, so subscribers get no attack-hit events unless a subclass overrides
	/// it.
	/// </summary>
	public virtual IObservable<Unit> ObserveAttackHit()
	{
		return Observable.Never<Unit>();
	}
}
