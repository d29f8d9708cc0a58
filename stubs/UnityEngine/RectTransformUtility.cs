// Stand-in for Unity's RectTransformUtility (engine): converts a screen point to a point in a RectTransform's
// local space, through the canvas camera, or with no camera as a screen space overlay canvas (world = pixels).
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 world = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            if (cam != null)
            {
                // Where the ray through the screen point meets the rectangle's plane.
                Ray ray = cam.ScreenPointToRay(screenPoint);
                float facing = Vector3.Dot(rect.forward, ray.direction);
                if (facing == 0f) return false;
                world = ray.GetPoint(Vector3.Dot(rect.position - ray.origin, rect.forward) / facing);
            }
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
    }
}
