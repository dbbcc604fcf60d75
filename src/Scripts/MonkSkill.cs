/*
 * Animates both renderers by stepping their texture offset through eight fixed frames at about 30
 * frames per second.
 */
using UnityEngine;

public class MonkSkill : MonoBehaviour
{
	public MeshRenderer back;
	public MeshRenderer front;
	float time;
	int i;

	readonly Vector2[] offset =
		{
			new Vector2(0.18798828f, 0.4753906f),
			new Vector2(0.7519531f, 0f),
			new Vector2(0.37597656f, 0.465f),
			new Vector2(0f, 0.4753906f),
			new Vector2(0.56396484f, 0f),
			new Vector2(0.18798828f, 0f),
			new Vector2(0f, 0f),
			new Vector2(0.37597656f, 0f)
		};

	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		float d = 0.0333333f;

		// Time is added after the check, so the first frame only accumulates. At 60 fps a frame
		// advances roughly every second update.
		if (time > d)
		{
			time -= d;
			if (i >= 8)
			{
				i = 0;
			}

			back.material.SetTextureOffset("_MainTex", offset[i]);
			front.material.SetTextureOffset("_MainTex", offset[i]);
			++i;
		}
		time += Time.deltaTime;
	}
}
