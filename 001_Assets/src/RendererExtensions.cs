/*
 * Tests how much of a RectTransform lies on screen. Both public checks project its four world
 * corners through the camera and count the ones inside the screen rectangle: full visibility needs
 * all four corners, partial visibility at least one.
 */
using UnityEngine;

public static class RendererExtensions
{
    public static bool IsFullyVisibleFrom(this RectTransform rectTransform, Camera camera)
    {
        return CountCornersVisibleFrom(rectTransform, camera) == 4;
    }

    public static bool IsVisibleFrom(this RectTransform rectTransform, Camera camera)
    {
        return CountCornersVisibleFrom(rectTransform, camera) > 0;
    }

    private static int CountCornersVisibleFrom(this RectTransform rectTransform, Camera camera)
    {
        Rect screenBounds = new Rect(0f, 0f, Screen.width, Screen.height);
        Vector3[] objectCorners = new Vector3[4];
        rectTransform.GetWorldCorners(objectCorners);

        int visibleCorners = 0;
        Vector3 tempScreenSpaceCorner; 

        for (var i = 0; i < objectCorners.Length; i++)
        {
            tempScreenSpaceCorner = camera.WorldToScreenPoint(objectCorners[i]);
            // Only x and y are compared with the screen bounds; the projected depth is not
            // checked.
            if (screenBounds.Contains(tempScreenSpaceCorner))
            {
                visibleCorners++;
            }
        }        

        return visibleCorners;
    }
}
