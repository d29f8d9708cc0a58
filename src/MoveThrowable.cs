/*
 * Spins the model by speedRotate degrees every 0.1 seconds. It turns around the negative up axis
 * when rotateUp is set, otherwise around the right axis when rotateRight is set, and not at all
 * when neither is set.
 */
using System.Collections;
using UnityEngine;

public class MoveThrowable : MonoBehaviour
{
    private Transform thisTransform;
   
    public bool rotateUp;
    public bool rotateRight;
    public float speedRotate = 1f;

    private void Awake()
    {
        useGUILayout = false;
    }

    private void Start()
    {
        thisTransform = GetComponent<Transform>();
        StartCoroutine(RotateModel());
    }

    public void Reset()
    {
        StartCoroutine(RotateModel());
    }

    private IEnumerator RotateModel()
    {
        // One wait object is reused. At time scale 1 with speedRotate 1, this gives about 10
        // degrees a second, and steps are skipped while time scale is 0.
        WaitForSeconds waitStep = new WaitForSeconds(0.1f);
        while (true)
        {
            if (Time.timeScale > 0f)
            {
                if (rotateUp)
                {
                    thisTransform.Rotate(-transform.up, speedRotate);
                }else if (rotateRight) {
                    thisTransform.Rotate(transform.right, speedRotate);
                }
            }
            yield return waitStep;
        }
    }
}
