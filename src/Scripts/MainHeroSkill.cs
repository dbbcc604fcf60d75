/*
 * Plays the main hero's skill as one timed coroutine. It swaps the base hero for the action model,
 * fires start and fire particles, and launches the model upward with a decaying speed while the
 * fire follows it. It then brings the model back down with a growing speed, shows the skill model,
 * shakes earthquakeTarget and finally restores the base hero. isPlaying blocks overlapping runs.
 */
using UnityEngine;
using System.Collections;

public class MainHeroSkill : MonoBehaviour
{
	public GameObject baseMainHero;
	public Animation mainHeroSkillAction;
	public Animation mainHeroSkill;
	public ParticleSystem main_hero_skill_start;
	public ParticleSystem main_hero_fire;
	public ParticleSystem main_hero_smoke;
	public Transform earthquakeTarget;

	bool isPlaying;

	public void Play()
	{
		// The coroutine is started by name, and isPlaying is set inside it, so repeated calls
		// while it runs are ignored.
		if(isPlaying == false)
			StartCoroutine("PlayMainHeroSkill");
	}

	private IEnumerator PlayMainHeroSkill()
	{
		isPlaying = true;
		baseMainHero.SetActive(false);
		mainHeroSkill["Idel"].time = 0;
		mainHeroSkillAction["Idel"].time = 0;
		mainHeroSkillAction.gameObject.SetActive(true);
		mainHeroSkillAction.Play("Idel");

		yield return new WaitForSeconds(0.2f);

		main_hero_skill_start.Play();
		SE.Play("se_takuto_skill_01");

		main_hero_fire.transform.localPosition = new Vector3(-100f, -200f, 0f);
		main_hero_fire.Play();
		SE.Play("se_takuto_skill_02");

		var skillActionY = mainHeroSkillAction.transform.position.y;
		yield return new WaitForSeconds(0.8f);

		main_hero_fire.transform.localPosition = new Vector3(0f, -50f, 0f);
		SE.Play("se_takuto_skill_03");
		main_hero_smoke.Play();

		var speed = 12500f;
		// Decay factor per frame. At a dt of 0.016, speed shrinks by 40% (12500 to 7500), with a
		// minimum of 0.5.
		var t = 25f;
		var pos = mainHeroSkillAction.transform.localPosition;
		var basePos = pos;
		while (pos.y < 300)
		{
			pos.y += Time.deltaTime * speed;
			SetLocalPosition(mainHeroSkillAction.transform, pos);
			speed -= speed * (Time.deltaTime * t);
			if (speed < 0.5f)
			{
				speed = 0.5f;
			}

			// The fire's offset tracks how far the model has risen in world space since launch.
			var dist = mainHeroSkillAction.transform.position.y - skillActionY;
			main_hero_fire.transform.localPosition = new Vector3(0f, -50f + dist, 0f);
			
			yield return null;
		}

		SetLocalPosition(mainHeroSkillAction.transform, new Vector3(0f, 250f, 0f));
		main_hero_fire.Stop();

		speed = 1f;
		// Descent starts at speed 1 and grows by a factor of (1 + dt·25) each frame, e.g. ×1.5 at
		// a dt of 0.02, until the base height is reached.
		while (basePos.y < pos.y)
		{
			pos.y -= Time.deltaTime * speed;
			SetLocalPosition (mainHeroSkillAction.transform, pos);
			speed += speed * (Time.deltaTime * t);
			if(speed < 0.5f)
			{
				speed = 0.5f;
			}
			
			yield return null;
		}

		
		SetLocalPosition(mainHeroSkillAction.transform, basePos);
		mainHeroSkill.gameObject.SetActive(true);
		
		// Shakes the target for 0.3 s with an amplitude of 20 on each axis.
		earthquakeTarget.GetComponent<Earthquaker>().Play(System.TimeSpan.FromSeconds(0.3), new Vector2(20f, 20f), 20);
		SE.Play("se_takuto_skill_04");
		yield return new WaitForSeconds (0.5f);
		
		baseMainHero.SetActive(true);
		mainHeroSkill.gameObject.SetActive(false);
		mainHeroSkillAction.gameObject.SetActive(false);

		var baseAnim = baseMainHero.GetComponent<Animation>();
		baseAnim.Play("Idel");
		isPlaying = false;
	}

	void SetLocalPosition(Transform t, Vector3 l)
	{
		t.localPosition = l;
	}
}
