using UnityEngine;

namespace UnityExtension
{
    /// <summary>Extensions for <see cref="Transform"/>.</summary>
    public static class TransformExtensions
    {
        /// <summary>Queries whether this transform is <paramref name="ancestor"/> itself or lies anywhere below it in the hierarchy.</summary>
        /// <param name="transform">The extended transform.</param>
        /// <param name="ancestor">The transform that might contain this one.</param>
        /// <returns><code>true</code> if <paramref name="ancestor"/> is this transform or one of its parents, however far up. Otherwise, <code>false</code>.</returns>
        public static bool IsDescendentOf(this Transform transform, Transform ancestor)
        {
            for (Transform current = transform; current != null; current = current.parent)
            {
                if (current == ancestor)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
