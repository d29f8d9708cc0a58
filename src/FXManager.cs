/*
 * Pools particle effects by type and plays them at requested positions, returning each to its pool
 * in one of three ways. Awake builds one pool per prefab from an inactive template copy.
 * PlayOneShot waits for the particles to stop, PlayDuringTime waits a fixed time, and Play hands
 * the instance to the caller, who must return it with Stop or StopDelayed. Every path goes through
 * DeactivateFX.
 */
using FenvotiaPool;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FXManager : MonoBehaviour
{
    public GameObject[] effectList;
    public Dictionary<FX_TYPE, Pool<FXSettings>> fxDictionary;

    public int normalPoolSize = 5;

    void Awake()
    {
        fxDictionary = new Dictionary<FX_TYPE, Pool<FXSettings>>();

        //POOLING
        for (int i = 0; i < effectList.Length; i++)
        {
            var element = Instantiate(effectList[i], transform).GetComponent<FXSettings>();
            element.gameObject.SetActive(false);
            FX_TYPE fxType = effectList[i].GetComponent<FXSettings>().type;
            
            // Dictionary.Add throws on a repeated key, so each FX_TYPE may appear only once in
            // effectList.
            fxDictionary.Add(fxType, new Pool<FXSettings>(element));
            fxDictionary[fxType].SetSize(normalPoolSize);

        }
    }

    FXSettings GetFX(FX_TYPE type, Vector3 pos)
    {
        return fxDictionary[type].Take(true);
    }

    public void PlayOneShot(FX_TYPE type, Vector3 pos)
    {
        FXSettings fxParticles = GetFX(type, pos);

        fxParticles.transform.position = pos;
        fxParticles.gameObject.SetActive(true);

        fxParticles.Play();
        // An optional FX component adds extra behaviour, such as ejected parts, on top of the
        // particles.
        FX fx = fxParticles.GetComponent<FX>();
        if (fx != null)
        {
            fx.Play();
        }

        StartCoroutine(DeactivateAtEnd(fxParticles));
    }

    public void PlayDuringTime(FX_TYPE type, Vector3 pos, float time)
    {
        FXSettings fxParticles = GetFX(type, pos);

        fxParticles.transform.position = pos;
        fxParticles.gameObject.SetActive(true);

        fxParticles.Play();
        FX fx = fxParticles.GetComponent<FX>();
        if (fx != null)
        {
            fx.Play();
        }

        StartCoroutine(WaitForDeactivate(fxParticles, time));
    }

    public void PlayDelayed(FX_TYPE type, Vector3 pos, float time)
    {
        StartCoroutine(WaitForPlay(type, pos, time));
    }

    IEnumerator WaitForPlay(FX_TYPE type, Vector3 pos, float time)
    {
        yield return new WaitForSeconds(time);
        PlayOneShot(type, pos);
    }

    public FXSettings Play(FX_TYPE type, Vector3 pos)
    {
        FXSettings fxParticles = GetFX(type, pos);

        fxParticles.transform.position = pos;
        fxParticles.gameObject.SetActive(true);

        fxParticles.Play();
        FX fx = fxParticles.GetComponent<FX>();
        if (fx != null)
        {
            fx.Play();
        }

        return fxParticles;
    }

    public void Stop(FXSettings fx)
    {
        DeactivateFX(fx);
    }

    public void StopDelayed(FXSettings fx, float time)
    {
        StartCoroutine(WaitForDeactivate(fx, time));
    }

    void DeactivateFX(FXSettings fx)
    {
        // The effect's own type field picks the pool, so an instance goes back to the pool it was
        // taken from.
        fxDictionary[fx.type].Release(fx);
        fx.gameObject.SetActive(false);
    }

    IEnumerator WaitForDeactivate(FXSettings fx, float time)
    {
        yield return new WaitForSeconds(time);
        DeactivateFX(fx);
    }

    IEnumerator DeactivateAtEnd(FXSettings fx)
    {
        ParticleSystem particles = fx.GetComponent<ParticleSystem>();
        var wait = new WaitForSeconds(0.1f);
        // Polls every 0.1 s, so the instance can stay taken up to that long after its particles
        // finish.
        while (particles.isPlaying)
        {
            yield return wait;
        }
        DeactivateFX(fx);
    }
}
