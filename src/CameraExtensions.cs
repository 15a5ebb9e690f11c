using UnityEngine;

/// <summary>Extensions for <see cref="Camera"/>: the world x or y that a screen or viewport coordinate shows, on the plane
/// facing the camera through the world origin, where the menu's rings stand (MenuRingStack slides them from x = 0).</summary>
public static class CameraExtensions
{
    /// <summary>The world x shown at this screen x (pixels from the left), halfway up the screen.</summary>
    public static float ScreenToWorldX(this Camera camera, float screenX)
    {
        return camera.ViewportToWorldX(screenX / camera.pixelWidth);
    }

    /// <summary>The world x shown at this viewport x (0 at the left edge, 1 at the right), halfway up the view.</summary>
    public static float ViewportToWorldX(this Camera camera, float viewportX)
    {
        return camera.ViewportToWorldPoint(new Vector3(viewportX, 0.5f, camera.DepthOfOrigin())).x;
    }

    /// <summary>The world y shown at this viewport y (0 at the bottom edge, 1 at the top), halfway across the view.</summary>
    public static float ViewportToWorldY(this Camera camera, float viewportY)
    {
        return camera.ViewportToWorldPoint(new Vector3(0.5f, viewportY, camera.DepthOfOrigin())).y;
    }

    /// <summary>The distance in front of the camera of the plane through the world origin; the near clip plane when the
    /// origin is not in front of it.</summary>
    private static float DepthOfOrigin(this Camera camera)
    {
        float depth = Vector3.Dot(Vector3.zero - camera.transform.position, camera.transform.forward);
        return depth > camera.nearClipPlane ? depth : camera.nearClipPlane;
    }
}
