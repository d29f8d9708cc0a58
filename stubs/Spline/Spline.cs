// Stand-in for the community Spline script the enemies walk their paths with: Spline.MoveOnPath and EasingType.
using System;
using UnityEngine;

public enum EasingType { QUADRATIC }

public static class Spline
{
    /// <summary>
    /// Moves a point along the polyline through path's positions. step is the distance walked so far; it grows by
    /// speed per second. The position is taken at the eased fraction step / length (QUADRATIC eases in and out).
    /// At the end the point stops when stopAtEnd, else it starts over. When lookForward, orientation turns towards
    /// the direction from current to the new position by at most turnSpeed degrees per second.
    /// </summary>
    public static Vector3 MoveOnPath(Transform[] path, Vector3 current, ref float step, ref Quaternion orientation,
        float speed, float turnSpeed, EasingType easing, bool stopAtEnd, bool lookForward)
    {
        float length = 0f;
        for (int i = 1; i < path.Length; i++) length += Vector3.Distance(path[i - 1].position, path[i].position);
        if (length <= 0f) return path[0].position;

        step += speed * Time.deltaTime;
        step = stopAtEnd ? Math.Min(step, length) : step % length;
        float t = step / length;
        if (easing == EasingType.QUADRATIC) t = t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);

        float d = t * length;
        Vector3 next = path[path.Length - 1].position;
        for (int i = 1; i < path.Length; i++)
        {
            Vector3 a = path[i - 1].position, b = path[i].position;
            float segment = Vector3.Distance(a, b);
            if (d <= segment && segment > 0f) { next = a + (b - a) * (d / segment); break; }
            d -= segment;
        }

        if (lookForward && Vector3.Distance(current, next) > 0f)
            orientation = Quaternion.RotateTowards(orientation, Quaternion.LookRotation(next - current), turnSpeed * Time.deltaTime);
        return next;
    }
}
