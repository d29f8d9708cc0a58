/*
 * Pooled particle effect tagged with its FX_TYPE; the pool clones it inactive, far off-screen,
 * under the FX manager, and Play starts the particle system only when it is not already playing,
 * never restarting it.
 */
using FenvotiaPool;
using UnityEngine;

public class FXSettings : MonoBehaviour, IPooleableObject
{
    public FX_TYPE type;

    ParticleSystem particles;

    public IPooleableObject Generate()
    {
        //GENERATE
        var fxObject = Instantiate(this.gameObject, new Vector3(999999f, 999999f, 999999f), Quaternion.identity, LevelSettings.instance.fxManager.transform);
        fxObject.SetActive(false);
        return fxObject.GetComponent<FXSettings>();
    }

    public void DestroyObject()
    {
        Destroy(this.gameObject);
    }

    void Awake()
    {
        particles = GetComponent<ParticleSystem>();
    }

    public void Play()
    {
        if (!particles.isPlaying)
        {
            particles.Play();
        }
    }
}
