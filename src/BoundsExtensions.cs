using System.Linq;
using UnityEngine;
using UnityExtension;

/// <summary>Extensions for <see cref="Bounds"/>.</summary>
public static class BoundsExtensions
{
    /// <summary>Gets a rect defining the bounding box around a bounds in screen coordinates.</summary>
    /// <param name="bounds">The extended bounds.</param>
    /// <param name="relativeToCamera">The camera relative to which the rect is calculated. Optional; if not specified, uses <see cref="Camera.main"/>.</param>
    /// <returns>The dimensions of a rectangular view that surrounds exactly the specified bounds. Axes origin is at top left and origin is that of the screen, in pixels.</returns>
    public static Rect ToScreenRect(this Bounds bounds, Camera relativeToCamera = null)
    {
        // ?? ignores Unity's overloaded null check, so a destroyed camera passed in is kept and
        // then caught by the == test below.
        Camera cam = relativeToCamera ?? Camera.main;
        if (cam == null)
        {
            Debug.LogError("ToScreenRect invoked with relativeToCamera is null and Camera.main is null.");
            return Rect.zero;
        }
        // A negative z means the center lies behind the camera, where projected corners come out
        // mirrored, so an empty rect is returned instead.
        if (cam.WorldToScreenPoint(bounds.center).z < 0)
        {   // Near Clipping Plane
            return Rect.zero;
        }
        // All eight corners of the box are projected, because under perspective any of them can be
        // the extreme point on screen.
        Vector3[] cornerPoints = new Vector3[8];
        cornerPoints[0] = cam.WorldToScreenPoint(new Vector3(bounds.center.x + bounds.extents.x,
                                                             bounds.center.y + bounds.extents.y,
                                                             bounds.center.z + bounds.extents.z));
        cornerPoints[1] = cam.WorldToScreenPoint(new Vector3(bounds.center.x + bounds.extents.x,
                                                             bounds.center.y + bounds.extents.y,
                                                             bounds.center.z - bounds.extents.z));
        cornerPoints[2] = cam.WorldToScreenPoint(new Vector3(bounds.center.x + bounds.extents.x,
                                                             bounds.center.y - bounds.extents.y,
                                                             bounds.center.z + bounds.extents.z));
        cornerPoints[3] = cam.WorldToScreenPoint(new Vector3(bounds.center.x + bounds.extents.x,
                                                             bounds.center.y - bounds.extents.y,
                                                             bounds.center.z - bounds.extents.z));
        cornerPoints[4] = cam.WorldToScreenPoint(new Vector3(bounds.center.x - bounds.extents.x,
                                                             bounds.center.y + bounds.extents.y,
                                                             bounds.center.z + bounds.extents.z));
        cornerPoints[5] = cam.WorldToScreenPoint(new Vector3(bounds.center.x - bounds.extents.x,
                                                             bounds.center.y + bounds.extents.y,
                                                             bounds.center.z - bounds.extents.z));
        cornerPoints[6] = cam.WorldToScreenPoint(new Vector3(bounds.center.x - bounds.extents.x,
                                                             bounds.center.y - bounds.extents.y,
                                                             bounds.center.z + bounds.extents.z));
        cornerPoints[7] = cam.WorldToScreenPoint(new Vector3(bounds.center.x - bounds.extents.x,
                                                             bounds.center.y - bounds.extents.y,
                                                             bounds.center.z - bounds.extents.z));
        for (int i = 0; i < cornerPoints.Length; i++)
        {   // Invert y data to match near clipping rectangle offset
            // WorldToScreenPoint puts its origin at the bottom left; flipping y gives the top-left
            // origin the returned Rect uses. On a 1080-pixel-high screen, y 100 becomes 980.
            cornerPoints[i].y = Screen.height - cornerPoints[i].y;
        }
        Vector3 minima = cornerPoints[0];
        Vector3 maxima = cornerPoints[0];
        for (int i = 1; i < cornerPoints.Length; i++)
        {   // Find minima and maxima
            // Takes the minimum and maximum of each component across the corners; z is carried
            // along, but the rect does not use it.
            minima = Vector3.Min(minima, cornerPoints[i]);
            maxima = Vector3.Max(maxima, cornerPoints[i]);
        }
        return Rect.MinMaxRect(minima.x, minima.y, maxima.x, maxima.y);
    }

    /// <summary>Gets a rect defining the bounding box around a bounds in viewport units.</summary>
    /// <param name="bounds">The extended bounds.</param>
    /// <param name="relativeToCamera">The camera relative to which the rect is calculated. Optional; if not specified, uses <see cref="Camera.main"/>.</param>
    /// <returns>The dimensions of a rectangular view that surrounds exactly the specified bounds. Axes origin is at top left and origin is that of the screen, in view units.</returns>
    public static Rect ToViewportRect(this Bounds bounds, Camera relativeToCamera = null)
    {
       // Divides screen pixels by the screen size: a 960×540 rect at 0,0 on a 1920×1080 screen
       // becomes 0, 0, 0.5, 0.5. Rect.zero stays zero.
       Rect screenRect = bounds.ToScreenRect(relativeToCamera);
       return new Rect(screenRect.x / Screen.width, screenRect.y / Screen.height,
                       screenRect.width / Screen.width, screenRect.height / Screen.height);
    }
}
