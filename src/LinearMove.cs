using UnityEngine;

/// <summary>
/// Moves its object in a straight line to a point at speed units per second, until it gets there
/// or Stop is called.
/// </summary>
public class LinearMove : MonoBehaviour
{
    public float speed = 10f;

    Vector3 targetPos;
    bool moving;

    public void Init(Vector3 pos)
    {
        targetPos = pos;
        moving = true;
    }

    public void Stop()
    {
        moving = false;
    }

    void Update()
    {
        if (moving)
        {
            Vector3 toTarget = targetPos - transform.position;
            float step = speed * Time.deltaTime;
            moving = toTarget.magnitude > step;
            transform.position = moving ? transform.position + toTarget.normalized * step : targetPos;
        }
    }
}
