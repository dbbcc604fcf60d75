/*
 * On start, this sets the object's x position to a small random value and destroys it one second
 * later.
 */
using UnityEngine;

public class DamageTextUI : MonoBehaviour
{
	// Use this for initialization
	void Start ()
    {
        Vector3 pos = this.transform.position;
        pos.x = UnityEngine.Random.Range(-0.005f, 0.005f);
        this.transform.position = pos;

        Destroy(gameObject, 1.0f);
	}
}
