using UnityEngine;

/// <summary>
/// Spins its object while enabled, by rotationSpeed degrees per second about each local axis.
/// </summary>
public class Rotator : MonoBehaviour
{
    public Vector3 rotationSpeed = new Vector3(0f, 0f, 720f);

    void Update()
    {
        transform.Rotate(rotationSpeed * Time.deltaTime);
    }
}
