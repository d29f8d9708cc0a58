// Stand-in for the Unity engine's Camera: a plain perspective model from the transform's position and
// rotation (looking along +z), the vertical fieldOfView in degrees and Screen.width/height.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Host.Objects)
                    if (go.activeInHierarchy && go.CompareTag("MainCamera"))
                        foreach (Camera c in go.GetComponents<Camera>()) if (c.enabled) return c;
                return null;
            }
        }

        float TanHalf => (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
        float Aspect => (float)Screen.width / Screen.height;

        // Camera-space direction through a screen point, with z = 1.
        Vector3 Through(Vector3 s)
        {
            return new Vector3((2 * s.x / Screen.width - 1) * TanHalf * Aspect, (2 * s.y / Screen.height - 1) * TanHalf, 1);
        }

        // z of the result is the distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = l.z * TanHalf;
            return new Vector3(0.5f + l.x / (h * Aspect) / 2, 0.5f + l.y / h / 2, l.z);
        }

        // position.z is the distance in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position) { return transform.position + transform.rotation * (Through(position) * position.z); }

        public Ray ScreenPointToRay(Vector3 pos) { return new Ray(transform.position, transform.rotation * Through(pos)); }
    }
}
