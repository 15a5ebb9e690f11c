/*
 * Carries a velocity and an airborne flag for movement events.
 */
using System;
using UnityEngine;

/// <summary>Provides data for events related to moving.</summary>
public class MovedEventArgs : EventArgs
{
    #region Constructors
    /// <summary>
    /// Leaves Velocity at the zero vector and CharacterIsAirborne false.
    /// </summary>
    public MovedEventArgs() { }
    
    public MovedEventArgs(Vector3 velocity, bool airborne)
    {
        Velocity = velocity;
        CharacterIsAirborne = airborne;
    }
    #endregion Constructors

    #region Properties
    public Vector3 Velocity { get; set; }
    public bool CharacterIsAirborne { get; set; }
    #endregion Properties
}
