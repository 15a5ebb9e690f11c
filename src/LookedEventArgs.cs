/*
 * Event data carrying one look rotation in two forms, a quaternion and a two-component vector of
 * Euler angles.
 */
using System;
using UnityEngine;

public class LookedEventArgs : EventArgs {
    public Quaternion Rotation { get; set; }
    public Vector2 EulerAngles { get; set; }

    public LookedEventArgs() {
    }

    public LookedEventArgs(Quaternion rotation, Vector2 eulerAngles) {
        this.Rotation = rotation;
        this.EulerAngles = eulerAngles;
    }
}
