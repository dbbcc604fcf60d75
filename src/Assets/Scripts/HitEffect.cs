/*
 * Flies a projectile toward a target and reacts when it reaches the target's 2D collider.
 * PlayAttackEffect places the image, the moving particle or, if neither is set, the hit particle
 * at the start point and fixes a unit direction. Update then steps that visual each frame, probes
 * Physics2D.OverlapPoint at the new spot and, on contact, plays the hit particle, stops, destroys
 * itself after a second and notifies the parent CommonHeroUI.
 */
using UnityEngine;

public class HitEffect : MonoBehaviour
{
	public UITexture img;
	public ParticleSystem moveParticle;
	public ParticleSystem hitParticle;

	private float speed;
	private const float g = 0.98f;
	/// <summary>
	/// Vertical lift added to v.y each frame; it starts at power and drops by g per second, so a
	/// positive power bends the path up first and then down.
	/// </summary>
	private float p = 0f;

	private Transform target;
	private bool isPlaying = false;
	private Vector3 v;

	void Update()
	{
		// A destroyed target ends the effect at once, before any hit is reported.
		if(!target)
		{
			Destroy(gameObject);
			return;
		}

		if(isPlaying)
		{
			if(img != null)
			{
				p -= g * Time.deltaTime;

				var pos = img.transform.position;
				v.y += p;
				pos += v * Time.deltaTime * speed;
				img.transform.LookAt(pos);
				LookAt2D(img.transform, pos, Vector2.right);

				var col = Physics2D.OverlapPoint(pos);
				// The probe uses the already advanced position, so contact counts on the frame the
				// step lands inside the collider.
				if(col && col.gameObject == target.gameObject)
				{
					hitParticle.transform.position = pos;
					hitParticle.Play();

					isPlaying = false;
					img.enabled = false;
					Destroy(gameObject, 1f);
				}
				else
				{
					img.transform.position = pos;
				}
			}
			else if(moveParticle != null)
			{
				p -= g * Time.deltaTime;

				var pos = moveParticle.transform.position;
				v.y += p;
				pos += v * Time.deltaTime * speed;

				var col = Physics2D.OverlapPoint(pos);
				if(col && col.gameObject == target.gameObject)
				{
					moveParticle.Stop();

					hitParticle.transform.position = pos;
					hitParticle.Play();

					isPlaying = false;
					Destroy(gameObject, 1f);
				}
				else
				{
					moveParticle.transform.position = pos;
				}
			}
			else
			{
				// With only the hit particle there is no lift, so the flight is a straight line.
				var pos = hitParticle.transform.position;
				pos += v * (Time.deltaTime * speed);
				hitParticle.transform.position = pos;

				var col = Physics2D.OverlapPoint(pos);
				if(col && col.gameObject == target.gameObject)
				{
					hitParticle.Play();

					isPlaying = false;
					Destroy(gameObject, 1f);
				}
			}

			if(isPlaying == false)
			{
				var h = GetComponentInParent<CommonHeroUI>();
				if(h != null)
				{
					h.OnAttackHit();
				}
			}
		}
	}

	public void PlayAttackEffect(Vector3 startPos, Transform target, float power, float speed)
	{
		this.speed = speed;
		p = power;

		if(img != null)
		{
			img.transform.position = startPos;
		}
		else if(moveParticle != null) 
		{
			moveParticle.Play();
			moveParticle.transform.position = startPos;
		}
		else 
		{
			hitParticle.transform.position = startPos;
		}
		this.target = target;

		var anchorPos = target.transform.position;
		// Aims at half the mesh's upper bound above the target position; the target object must
		// carry a SkinnedMeshRenderer.
		anchorPos.y += target.GetComponent<SkinnedMeshRenderer>().bounds.max.y * 0.5f;
		// Direction runs from this object's own position, and is normalized so that speed alone
		// sets the pace.
		v = anchorPos - transform.position;

		v.Normalize();

		isPlaying = true;
	}

	#region Utility method

	public static void LookAt2D(Transform self, Vector3 target, Vector2 forward)
	{
		//	視線を向けるベクトルから角度を求める
		float degAngle = GetForwardDiffPoint(forward);
		var dirV3 = target - self.position;
		// Example: with forward right, a point straight above gives atan2 of π/2, so the rotation
		// is -90° about Z.
		var radAngle = -Mathf.Atan2(dirV3.y, dirV3.x);
		var lookAngle = radAngle * Mathf.Rad2Deg - degAngle;
		// 回転する
		self.rotation = Quaternion.AngleAxis(lookAngle, Vector3.forward);
	}

	private static float GetForwardDiffPoint(Vector2 forward)
	{
		if(forward == Vector2.up)
		{
			return 90f;
		}
		else if(forward == Vector2.right)
		{
			return 00f;
		}

		return 00f;
	}

	#endregion
}
