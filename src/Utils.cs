using UnityEngine;
using DG.Tweening;

/// <summary>
/// Small helpers shared by the whole game: logging, camera shake and camera moves.
/// </summary>
public static class Utils
{
    static Tweener shakeTween;
    static GameManager.ActionEvent interpolation;

    public static void Log(string message)
    {
        Debug.Log(message);
    }

    /// <summary>
    /// Shakes the main camera around where it stands; a new shake first ends the one running, so
    /// the camera always comes back to its place.
    /// </summary>
    public static void ShakeCamera(float duration, int vibrato, float randomness, float strength)
    {
        if (shakeTween != null)
        {
            shakeTween.Kill(true);
        }
        Camera cam = Camera.main;
        if (cam != null)
        {
            shakeTween = cam.transform.DOShakePosition(duration, Vector3.one * strength, vibrato, randomness);
        }
    }

    /// <summary>
    /// Moves and turns target to pos and euler over time seconds, stepped by GameManager.OnUpdate.
    /// A new call replaces the move still running.
    /// </summary>
    public static void InterpolateTransform(GameObject target, Vector3 pos, Vector3 euler, float time)
    {
        GameManager.OnUpdate -= interpolation;
        Transform t = target.transform;
        Vector3 startPos = t.position;
        Quaternion startRot = t.rotation, endRot = Quaternion.Euler(euler);
        float elapsed = 0f;
        interpolation = () =>
        {
            elapsed += Time.deltaTime;
            float f = Mathf.Clamp(elapsed / time, 0f, 1f);
            if (t != null)
            {
                t.position = Vector3.Lerp(startPos, pos, f);
                t.rotation = Quaternion.Slerp(startRot, endRot, f);
            }
            if (f >= 1f || t == null)
            {
                GameManager.OnUpdate -= interpolation;
            }
        };
        GameManager.OnUpdate += interpolation;
    }
}
