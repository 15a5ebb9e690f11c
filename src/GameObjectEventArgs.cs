/*
 * Event data wrapping one Unity GameObject, which is null when built with the parameterless
 * constructor.
 */
using UnityEngine;

using System;

public class GameObjectEventArgs : EventArgs {
    public GameObject GameObject { get; set; }

    public GameObjectEventArgs() {
    }

    public GameObjectEventArgs(GameObject gameObject) {
        this.GameObject = gameObject;
    }
}
