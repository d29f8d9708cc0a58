/*
 * Breakable cover that swaps through damage-stage models as its health drops and finally breaks
 * apart. Start caches the smoke, broken-pieces and model children, gives each model a
 * health-fraction threshold and shows only the first; it must run before Attacked. Attacked
 * subtracts damage, picks the model for the new health fraction, plays sound and smoke and starts
 * a shake. While shaking, DoUpdate, fed by GameManager.OnUpdate only while enabled, jitters the
 * position around the spot saved in Start; at zero health the pieces are ejected and the object is
 * destroyed 0.2 s later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Cover : MonoBehaviour
{
    public float health;
    float healthMax;
    Hashtable models = new Hashtable();
    public float timeShake = 0.3f;
    bool shaking;
    public float amplitudeShake = 0.075f;
    Vector3 initPos;

    GameObject modelActive;

    ParticleSystem smoke;

    GameObject elementBroken;
    EjectParts elementBrokenEjectParts;

    [Header("Sounds")]
    public AudioClip destroySound;
    public AudioClip[] breakSounds;
    SoundManager soundManager;

    void Awake()
    {
        useGUILayout = false;
    }

    // Start is called before the first frame update
    void Start()
    {
        soundManager = SoundManager.instance;

        smoke = transform.Find("Polvo").GetComponent<ParticleSystem>();
        elementBroken = transform.Find("TrozosCobertura").gameObject;
        elementBrokenEjectParts = elementBroken.GetComponent<EjectParts>();

        initPos = transform.position;

        int i = 0;
        foreach (Transform child in transform.Find("Model"))
        {
            // Child i of n gets threshold (n - i) / n, so with four models the keys are 1, 0.75,
            // 0.5 and 0.25; the first child starts active.
            float threshold = (transform.Find("Model").childCount - i);
            threshold /= transform.Find("Model").childCount;
            models.Add(threshold, child.gameObject);

            if (i != 0)
            {
                child.gameObject.SetActive(false);
            }
            else
            {
                modelActive = child.gameObject;
            }

            i++;
        }

        // The inspector health at Start becomes the maximum, so rate is 1 at full health.
        healthMax = health;
    }

    void OnEnable()
    {
        GameManager.OnUpdate += DoUpdate;
    }

    void OnDisable()
    {
        GameManager.OnUpdate -= DoUpdate;
    }

    public void Attacked(Damage damage)
    {
        // Already broken: the destroy is on its way.
        if (health <= 0) return;
        health -= damage.damage;
        if (health <= 0)
        {
            //ROMPER DEL TODO
            smoke.Play();
            elementBroken.SetActive(true);
            elementBrokenEjectParts.EjectBroken(true);
            soundManager.PlayClip(destroySound, false);
            StartCoroutine(DestroyThis(0.2f));
        }
        else
        {
            float rate = health / healthMax;

            //GET NEW MODEL
            float min = float.MaxValue;
            GameObject activeChild = null;
            // Picks the smallest threshold still above rate: at 60 of 100 health, rate 0.6 lies
            // under 1 and 0.75, so the 0.75 model (second child) shows.
            foreach (float threshold in models.Keys)
            {
                if (rate < threshold)
                {
                    if (threshold < min)
                    {
                        min = threshold;
                        activeChild = (GameObject)models[threshold];
                    }
                }
            }

            if (activeChild != null && activeChild != modelActive)
            {
                modelActive.SetActive(false);
                modelActive = activeChild;
                modelActive.SetActive(true);

                smoke.Play();
            }

            soundManager.PlayClip(breakSounds[Random.Range(0, breakSounds.Length)], false);
            StartCoroutine(Shake(timeShake));
        }
    }

    

    IEnumerator Shake(float time)
    {
        // A hit during a shake does not extend it; the first shake ends on its own timer and snaps
        // back to initPos.
        if (!shaking)
        {
            shaking = true;
            yield return new WaitForSeconds(time);
            transform.position = initPos;
            shaking = false;
        }
    }

    IEnumerator DestroyThis(float t)
    {
        yield return new WaitForSeconds(t);
        Destroy(gameObject);
    }

    void DoUpdate()
    {
        if (shaking)
        {
            transform.position = initPos + Random.insideUnitSphere * amplitudeShake;
        }
    }
}
