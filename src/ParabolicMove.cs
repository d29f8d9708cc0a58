using System;
using UnityEngine;

/// <summary>
/// Flies its object from where it is to a target along a parabola peaking height units above the
/// straight line, in duration seconds. A Transform target is followed while it stays active.
/// EndMoveAction is raised on arrival; disabling the object cancels the flight.
/// </summary>
public class ParabolicMove : MonoBehaviour
{
    public float duration = 1f;
    public float height = 3f;

    public event Action EndMoveAction;

    Transform target;
    Vector3 startPos;
    Vector3 targetPos;
    float elapsed;
    bool moving;

    public void Init(Transform t)
    {
        target = t;
        Init(t.position);
    }

    public void Init(Vector3 pos)
    {
        startPos = transform.position;
        targetPos = pos;
        elapsed = 0f;
        moving = true;
    }

    void Update()
    {
        if (!moving)
        {
            return;
        }
        if (target != null && target.gameObject.activeInHierarchy)
        {
            targetPos = target.position;
        }
        elapsed += Time.deltaTime;
        float progress = Mathf.Clamp(elapsed / duration, 0f, 1f);
        transform.position = Vector3.Lerp(startPos, targetPos, progress) + Vector3.up * (height * 4f * progress * (1f - progress));
        if (progress >= 1f)
        {
            moving = false;
            target = null;
            if (EndMoveAction != null)
            {
                EndMoveAction();
            }
        }
    }

    void OnDisable()
    {
        moving = false;
        target = null;
    }
}
