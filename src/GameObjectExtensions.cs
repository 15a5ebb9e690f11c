/*
 * Collects the T component from each game object in a collection into an array that is sized to
 * the collection's Count.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>Extensions for <see cref="GameObject"/>. Suitable for the Unity framework.</summary>
public static class GameObjectExtensions
{
    public static T[] GetComponents<T>(this ICollection<GameObject> gameObjects) where T : Component
    {
        T[] components = new T[gameObjects.Count];
        int index = 0;
        foreach (GameObject gameObject in gameObjects)
        {
            // Slots follow the collection's enumeration order, and a slot is null where that game
            // object has no T.
            components[index++] = gameObject.GetComponent<T>();
        }
        return components;
    }
}
