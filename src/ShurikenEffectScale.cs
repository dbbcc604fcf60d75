/*
 * On awake, scales the start size of every particle system on this object and its children.
 */
using UnityEngine;

public class ShurikenEffectScale : MonoBehaviour
{
    /// <summary>
    /// 1 leaves sizes unchanged and 2 doubles them; scaling happens once, at Awake.
    /// </summary>
    public float m_Scale = 1f;

    void Awake ()
    {
        ParticleSystem[] o = gameObject.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem p in o) {
            p.startSize *= m_Scale;
        }
    }
}
