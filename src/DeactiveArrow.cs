/*
 * Retires a spent arrow visual. Desactive destroys the Particles child, disables any LineRenderer,
 * hides the Model child and destroys the object after time seconds. Hide only moves it to (1000,
 * 1000, 1000).
 */
using UnityEngine;
using System.Collections;

public class DeactiveArrow : MonoBehaviour 
{
    public float time = 4f;
    GameObject particleSyst;
    WaitForSeconds destroyDelay;

    void Awake()
    {
        useGUILayout = false; 
    }
 
    void Start()
    {
        // The wait is built once from time, so later changes to time do not affect it.
        destroyDelay = new WaitForSeconds(time);

        if (transform.Find("Particles") != null)
        {
            particleSyst = transform.Find("Particles").gameObject;
        }
    }

    public void Hide()
    {
		transform.position = Vector3.one * 1000f;
    }

    public void Desactive()
    {
        if (particleSyst != null)
        {
            Destroy(particleSyst);
        }

        if(GetComponent<LineRenderer>() != null)
        {
            GetComponent<LineRenderer>().enabled = false;
        }

        // Requires a child named Model.
        transform.Find("Model").gameObject.SetActive(false);

        StartCoroutine(DestroyThis());
    }

    IEnumerator DestroyThis()
    {
        yield return destroyDelay;
        Destroy(gameObject);
    }
}
