using UnityEngine;

/// <summary>
/// Extra behaviour of an effect, run by FXManager after the effect's own ParticleSystem starts:
/// by default it starts the particle systems beneath it too. Effects such as SkullExplosion
/// override Play.
/// </summary>
public class FX : MonoBehaviour
{
    public virtual void Play()
    {
        foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>())
        {
            particles.Play();
        }
    }
}
