using System;
using UnityEngine;
using UnityExtension;

/// <summary>Extensions for <see cref="Component"/>.</summary>
public static class ComponentExtensions
{
    /// <summary>Queries whether this <see cref="Component"/> belongs to a specified <see cref="GameObject"/>.</summary>
    /// <param name="component">The extended component.</param>
    /// <param name="gameObject">The game object to which this component might belong.</param>
    /// <returns><code>true</code> if this component belongs to <paramref name="gameObject"/>. Otherwise, <code>false</code>.</returns>
    public static bool IsComponentOf(this Component component, GameObject gameObject)
    {
        // This is an exact object match, so a component on a child object gives false.
        return component.gameObject == gameObject;
    }

    /// <summary>Queries whether this <see cref="Component"/> belongs to a specified <see cref="GameObject"/> or its descendents.</summary>
    /// <param name="component">The extended component.</param>
    /// <param name="gameObject">The game object to which this component might belong.</param>
    /// <returns><code>true</code> if this component belongs to <paramref name="gameObject"/> or any of its descendents as determined by <see cref="TransformExtensions.IsDescendentOf(Transform, Transform)"/>. Otherwise, <code>false</code>.</returns>
    public static bool IsComponentOfDescendentOf(this Component component, GameObject gameObject)
    {
        // Hands the ancestry test to TransformExtensions.IsDescendentOf, applied to the
        // component's transform.
        return component.transform.IsDescendentOf(gameObject.transform);
    }

    /// <summary>Searches a component's game object and its descendents for a transform with a matching name.</summary>
    /// <param name="component">The extended component.</param>
    /// <param name="name">The name of the transform to search.</param>
    /// <returns>The transform if found, as determined by <see cref="Transform.Find(String)"/> or a depth-first search to child nodes. Otherwise <code>null</code>.</returns>
    public static Transform FindDescendent(this Component component, string name)
    {
        // Transform.Find checks direct children (or a slash path) first, so a shallow match wins
        // over a deeper one with the same name.
        Transform found = component.transform.Find(name);
        if (found == null)
        {
            foreach (Transform child in component.transform)
            {
                // Transform is itself a Component, so this recurses; children are searched in
                // order and the first hit ends the loop.
                found = child.FindDescendent(name);
                if (found != null)
                {
                    break;
                }
            }
        }
        // Null when no descendant matches; the component's own object is not compared by name.
        return found;
    }
}
