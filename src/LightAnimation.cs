/*
 * Fades a material's tint from black to maxColor over timeColor seconds while playing a particle
 * effect; Reset turns it back to black.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LightAnimation : MonoBehaviour
{
    public Color maxColor;
    private Material mat;
    public float timeColor = 1f;
    float currentTime;
    public ParticleSystem fx;
    
    void Awake()
    {
        useGUILayout = false;
    }

    // Start is called before the first frame update
    void Start()
    {
        // sharedMaterial is edited, so every renderer using this material changes tint too.
        mat = GetComponent<Renderer>().sharedMaterial;
        mat.SetColor("_TintColor", Color.black);
    }

    IEnumerator ColorAnimation()
    {
        var wait = new WaitForEndOfFrame();

        float prog = 0;
        // Each Play fades in from black again.
        currentTime = 0;
        while (prog < 1)
        {
            currentTime += Time.deltaTime;
            // The last step can pass 1: with timeColor 1 and currentTime 1.02, the tint is
            // maxColor times 1.02.
            prog = currentTime / timeColor;
            mat.SetColor("_TintColor", maxColor * prog);

            yield return wait;
        }
    }

    public void Play()
    {
        StartCoroutine(ColorAnimation());
        fx.Play();
    }

    public void Reset()
    {
        mat.SetColor("_TintColor", Color.black);
    }
}
