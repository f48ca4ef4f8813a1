// Stand-in for the Unity engine's UI: RectTransformUtility, plain geometry between the screen and a RectTransform's plane.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        /// <summary>
        /// Without a camera the screen point is the world point (an overlay canvas); with one the
        /// point is taken at the rectangle's depth before the camera.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 world = ScreenPointToWorld(rect, screenPoint, cam);
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local);
            return rect.rect.Contains(local);
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }

        private static Vector3 ScreenPointToWorld(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (cam == null)
            {
                return screenPoint;
            }

            float depth = Vector3.Dot(rect.position - cam.transform.position, cam.transform.forward);
            return cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, depth));
        }
    }
}
