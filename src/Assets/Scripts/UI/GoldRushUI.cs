/*
 * Starts and stops a gold rush particle effect, and does nothing when no effect is assigned.
 */
using UnityEngine;

public class GoldRushUI : GoldRushView
{
    public ParticleSystem goldRushEffect;

    public override void OnGoldRush()
    {
        if(goldRushEffect != null)
        {
            goldRushEffect.Play();
        }
    }

    public override void OnEndGoldRush()
    {
        if(goldRushEffect != null)
        {
            goldRushEffect.Stop();
        }
    }
}
