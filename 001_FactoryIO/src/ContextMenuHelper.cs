/*
 * Computes where to place a menu or submenu so that it stays inside the UI camera's view, flipping
 * it left or up when its bottom-right corner would pass the right or bottom edge.
 */
using UnityEngine;

public class ContextMenuHelper
{
    public static Vector3 CalculateThePointToShow(Vector3 origPoint, Bounds boundsToShow)
    {
        Camera winCamera = NGUITools.FindCameraForLayer(GameObject.Find("/UI Root (2D)").layer);
        
        Vector3 test = origPoint + new Vector3(boundsToShow.size.x, -boundsToShow.size.y, boundsToShow.size.z);
        test = winCamera.WorldToViewportPoint(test);

        bool isTooRight = test.x > 1.0f;
        bool isTooDown = test.y < 0.0f;

        // Too far right moves the box left by its width, so its right edge sits at the original
        // point; too low moves it up by its height.
        if (isTooRight)
            origPoint = new Vector3(origPoint.x - boundsToShow.size.x, origPoint.y, origPoint.z);

        if (isTooDown)
            origPoint = new Vector3(origPoint.x, origPoint.y + boundsToShow.size.y, origPoint.z);

        // y is kept within -1 to 1 after the shifts; for example 1.3 becomes 1.
        origPoint.y = Mathf.Clamp(origPoint.y, -1.0f, 1.0f);
        return origPoint;
    }

    public static Vector3 CalculateThePointToShow(Vector3 origPoint, Vector3 origPointBelow, Bounds boundsToShow, Bounds existingBounds)
    {
        Camera winCamera = NGUITools.FindCameraForLayer(GameObject.Find("/UI Root (2D)").layer);

        Vector3 test = origPoint + new Vector3(boundsToShow.size.x, -boundsToShow.size.y, boundsToShow.size.z);
        test = winCamera.WorldToViewportPoint(test);

        bool isTooRight = test.x > 1.0f;
        bool isTooDown = test.y < 0.0f;
        
        // Too low re-anchors on the lower point so the box's bottom lines up with it.
        if (isTooDown)
        {
            origPoint = new Vector3(origPointBelow.x, origPointBelow.y + boundsToShow.size.y, origPointBelow.z);
        }

        if (isTooRight)
        {
            // Too far right flips the submenu to the other side of the existing menu, moving it
            // left by both widths.
            origPoint = new Vector3(origPoint.x - (existingBounds.size.x + boundsToShow.size.x), origPoint.y, origPoint.z);
        }
        
        origPoint.y = Mathf.Clamp(origPoint.y, -1.0f, 1.0f);
        return origPoint;
    }
}
