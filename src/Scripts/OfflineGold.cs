/*
 * Flies a coin along a Bezier curve to the object tagged header_coin, over about one second. It
 * then hands itself to the parent OfflineGoldUI. The goal lookup is cached in a static field
 * shared by all coins.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class OfflineGold : MonoBehaviour {
    const string __tag = "header_coin";

	private OfflineGoldView.Coin coin;
    /// <summary>
    /// Stays null until an object with the tag exists; later coins retry the lookup in Start.
    /// </summary>
    private static GameObject goal;
	public Bezier bezier;
	float t = 0;


	void Start()
	{
        if (goal == null)
        {
            GameObject obj = GameObject.FindGameObjectWithTag(__tag);
            if(obj != null)
            {
                goal = obj;
            }
        }

        if (goal != null)
        {
            // The control points are a random point within 0.5 of the origin and a random point
            // within 0.5 of the goal.
            bezier = new Bezier(transform.position, Random.insideUnitSphere * 0.5f, goal.transform.position + Random.insideUnitSphere * 0.5f, goal.transform.position);
        }
	}
	
	// Update is called once per frame
	void Update () {

		if (bezier != null)
		{
			transform.position = bezier.GetPointAtTime(t);
			// 経過時間を足しこむ
			t += Time.deltaTime;
			// しきい値で制御
			if (t > 1)
			{
				// Runs on every frame after t passes 1, until this coin is removed.
				OfflineGoldUI ui = GetComponentInParent<OfflineGoldUI>();
				if(ui != null)
				{
					ui.GetCoin(this);
				}
			}
		}
	}

	public void SetCoin(OfflineGoldView.Coin coin) {
		this.coin = coin;
	}

	public object GetCoinKey() {
		if (coin != null) {
			return coin.key;
		}

		return null;
	}

	public OfflineGoldView.Coin GetCoin() {
		return coin;
	}
}
