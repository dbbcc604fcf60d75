/*
 * Plays full-screen overlay effects by changing sprite alpha frame by frame in coroutines: a
 * prestige flash, a skill-refresh glow, and hero damage or death flashes on a shared damage
 * sprite. Flags guard the hero effects. A damage flash never starts during a death flash, and a
 * death flash cancels a running damage flash. isPrestige is set when the prestige effect starts
 * and is cleared only through OnPrestigeEffectEnd.
 */
using System.Collections;
using UnityEngine;

public class ScreenEffect : ScreenEffectView
{
	public UISprite damage;
	public UISprite refresh;
	public UISprite prestige;
	public ParticleSystem refreshEffect;
	public ParticleSystem prestigeEffect;

	bool isPrestige;
	bool isHeroDamage;
	bool isHeroDead;
	Coroutine heroDamage;

	public bool IsPrestge()
	{
		return isPrestige;
	}

	public void OnPrestigeEffectEnd()
	{
		isPrestige = false;
	}

	public void PlayPrestige(PrestigeUI ui)
	{
		StartCoroutine (Prestige(ui));
	}

	IEnumerator Prestige(PrestigeUI ui)
	{
		isPrestige = true;
		prestigeEffect.Play();
		float speed = 0.5f;
		refreshEffect.Play();
		// Fades from the current alpha at 0.5 per second, so a rise from 0 takes about two
		// seconds; the UI is notified at full opacity, before the fade-out begins.
		float a = prestige.alpha;
		while (a < 1) {
			a += Time.deltaTime * speed;
			prestige.alpha = a;
			yield return null;
		}
		ui.OnPrestigeEffectEnd();
		while (a > 0) {
			a -= Time.deltaTime * speed;
			prestige.alpha = a;
			yield return null;
		}
		prestige.alpha = 0;
		prestigeEffect.Stop();
	}

	public override void PlaySkillRefresh()
	{
		StartCoroutine (SkillRefresh());
	}

	IEnumerator SkillRefresh()
	{
		// Peaks at half opacity: at 0.35 per second, going from 0 up to 0.5 and back takes about
		// 2.9 seconds.
		float speed = 0.35f;
		refreshEffect.Play();
		float a = refresh.alpha;
		while (a < 0.5f) {
			a += Time.deltaTime * speed;
			refresh.alpha = a;
			yield return null;
		}
		while (a > 0) {
			a -= Time.deltaTime * speed;
			refresh.alpha = a;
			yield return null;
		}
		refresh.alpha = 0;
	}

	public void PlayHeroDamageEffect()
	{
		if (!isHeroDamage && !isHeroDead) {
			heroDamage = StartCoroutine (HeroDamage());
		}
	}

	IEnumerator HeroDamage()
	{
		isHeroDamage = true;
		float speed = 10f;
		float a = damage.alpha;
		// Three blinks up to 0.5 alpha; at speed 10 each half takes about 0.05 seconds, so the
		// whole flash lasts roughly 0.3 seconds.
		for (int i = 0; i < 3; ++i) {
			while (a < 0.5f) {
				a += Time.deltaTime * speed;
				damage.alpha = a;
				yield return null;
			}
			while (a > 0) {
				a -= Time.deltaTime * speed;
				damage.alpha = a;
				yield return null;
			}
		}
		damage.alpha = 0;
		isHeroDamage = false;
	}

	public void PlayHeroDeadEffect()
	{
		if (!isHeroDead) {
			if (isHeroDamage) {
				// The stopped coroutine never reaches its own reset, so the flag is cleared here;
				// the death flash then starts from whatever alpha the damage flash left.
				StopCoroutine (heroDamage);
				isHeroDamage = false;
			}
			StartCoroutine (HeroDead());
		}
	}

	IEnumerator HeroDead()
	{
		isHeroDead = true;
		float speed = 5f;
		float a = damage.alpha;
		for (int i = 0; i < 1; ++i) {
			while (a < 0.5f) {
				a += Time.deltaTime * speed;
				damage.alpha = a;
				yield return null;
			}
			while (a > 0) {
				a -= Time.deltaTime * speed;
				damage.alpha = a;
				yield return null;
			}
		}
		damage.alpha = 0;
		isHeroDead = false;
	}
}
