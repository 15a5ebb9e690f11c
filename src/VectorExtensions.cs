using UnityEngine;

/// <summary>Extensions for <see cref="Vector2"/> and <see cref="Vector3"/>. A <see cref="Vector2"/> here is often a horizontal
/// vector, its y standing for the world z: <see cref="WithoutY(Vector3)"/> and <see cref="WithY(Vector2, float)"/> convert
/// between the two.</summary>
public static class VectorExtensions
{
    /// <summary>Interpolates from <paramref name="a"/> to <paramref name="b"/> by this fraction, clamped to 0..1.</summary>
    public static Vector3 Lerp(this float t, Vector3 a, Vector3 b)
    {
        return Vector3.Lerp(a, b, t);
    }

    public static Vector3 ReplaceX(this Vector3 vector, float x)
    {
        vector.x = x;
        return vector;
    }

    public static Vector3 ReplaceY(this Vector3 vector, float y)
    {
        vector.y = y;
        return vector;
    }

    /// <summary>Drops the y component, giving the horizontal (x, z) as a <see cref="Vector2"/>.</summary>
    public static Vector2 WithoutY(this Vector3 vector)
    {
        return new Vector2(vector.x, vector.z);
    }

    /// <summary>Drops the z component, giving (x, y).</summary>
    public static Vector2 WithoutZ(this Vector3 vector)
    {
        return new Vector2(vector.x, vector.y);
    }

    /// <summary>Inserts a y component, giving (x, y, vector.y): the inverse of <see cref="WithoutY(Vector3)"/>.</summary>
    public static Vector3 WithY(this Vector2 vector, float y)
    {
        return new Vector3(vector.x, y, vector.y);
    }

    /// <summary>Appends a z component, giving (x, y, z): the inverse of <see cref="WithoutZ(Vector3)"/>.</summary>
    public static Vector3 WithZ(this Vector2 vector, float z)
    {
        return new Vector3(vector.x, vector.y, z);
    }

    /// <summary>Limits this vector's length to <paramref name="maxLength"/>, keeping its direction.</summary>
    public static Vector2 Clamp(this Vector2 vector, float maxLength)
    {
        return Vector2.ClampMagnitude(vector, maxLength);
    }

    /// <summary>Limits this vector's length to <paramref name="maxLength"/>, keeping its direction.</summary>
    public static Vector3 Clamp(this Vector3 vector, float maxLength)
    {
        float sqrMagnitude = vector.sqrMagnitude;
        if (sqrMagnitude > maxLength * maxLength)
        {
            return vector * (maxLength / (float)System.Math.Sqrt(sqrMagnitude));
        }
        return vector;
    }

    /// <summary>Gives the displacement from this point to <paramref name="target"/> (target - this). Not normalized: its length is the distance.</summary>
    public static Vector3 DirectionTo(this Vector3 origin, Vector3 target)
    {
        return target - origin;
    }

    public static float DistanceTo(this Vector3 origin, Vector3 target)
    {
        return Vector3.Distance(origin, target);
    }

    /// <summary>Gives the cosine of the angle between the two vectors: 1 for the same direction, 0 at right angles, -1 opposed.
    /// 0 when either is zero.</summary>
    public static float AlignmentWith(this Vector2 vector, Vector2 other)
    {
        Vector2 a = vector.normalized;
        Vector2 b = other.normalized;
        return a.x * b.x + a.y * b.y;
    }

    /// <summary>Gives the cosine of the angle between the two vectors: 1 for the same direction, 0 at right angles, -1 opposed.
    /// 0 when either is zero.</summary>
    public static float AlignmentWith(this Vector3 vector, Vector3 other)
    {
        return Vector3.Dot(vector.normalized, other.normalized);
    }

    /// <summary>Converts this world-space point into the local space of <paramref name="space"/>. As <see cref="Transform.InverseTransformPoint(Vector3)"/>.</summary>
    public static Vector3 ToLocalPoint(this Vector3 point, Transform space)
    {
        return space.InverseTransformPoint(point);
    }

    /// <summary>Converts a direction from the local space of this transform into world space (rotation only, not scale). As
    /// <see cref="Transform.TransformDirection(Vector3)"/>. Kept here, out of UnityExtension.TransformExtensions, because its
    /// callers do not import that namespace.</summary>
    public static Vector3 GlobalizeDirection(this Transform space, Vector3 localDirection)
    {
        return space.TransformDirection(localDirection);
    }
}
