using UnityEngine;

/// <summary>The aura shown behind a boss (true) or a medium boss (false); how the two differ lives in the effect's art.</summary>
public class BossEffect : MonoBehaviour {
    /// <summary>
    /// Activates the object first, since particle systems on an inactive object do not play.
    /// </summary>
    public void Play(bool boss) {
        gameObject.SetActive(true);
        foreach (var particle in GetComponentsInChildren<ParticleSystem>()) {
            particle.Play();
        }
    }
}
