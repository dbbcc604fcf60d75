/*
 * Spins two effect transforms around the z axis at one full turn per second, whatever the frame
 * rate.
 */
using UnityEngine;

public class InfoButtonUI : MonoBehaviour {

    public Transform effect1;
    public Transform effect2;

    void Update() 
    {
        effect1.Rotate(Vector3.forward * 360 * Time.deltaTime);
        effect2.Rotate(Vector3.forward * 360 * Time.deltaTime);
    }
}
