// Stand-in for UnityEngine's RectTransformUtility (screen-space overlay math; no engine here).
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        // The canvas is taken as a screen-space overlay at scale 1: local = screen point - the rect's world position.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 p = rect.position;
            localPoint = new Vector2(screenPoint.x - p.x, screenPoint.y - p.y);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            ScreenPointToLocalPointInRectangle(rect, screenPoint, null, out Vector2 local);
            return rect.rect.Contains(local);
        }
    }
}
