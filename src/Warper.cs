using UnityEngine;
using UnityEngine.Networking;

using System;

/// <summary>
/// Warps a <see cref="MobilitySuit"/> from this instance's transform
/// to a destination upon entering this instance's <see cref="Collider"/>.
/// </summary>
/// <remarks>
/// Attach to an object to turn it into a "Warp Zone".
/// </remarks>
[RequireComponent(typeof(Collider))]
public class Warper : MonoBehaviour
{
    /// <summary>
    /// Selects between destinations at random and cycling sequentially.
    /// </summary>
    public enum DestinationSelectionMode
    {
        /// <summary>
        /// Always selects a destination at random.
        /// </summary>
        Random,

        /// <summary>
        /// Always selects the next destination in order.
        /// </summary>
        Sequential
    }

    /// <summary>
    /// Any value other than Random behaves as Sequential.
    /// </summary>
    public DestinationSelectionMode mode;

    /// <summary>
    /// The warp destinations available to this instance.
    /// </summary>
    public Transform[] destinations;

    private System.Random random;
    private int nextDestination;

    private void Awake()
    {
        random = new System.Random();
        nextDestination = 0;
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only the server warps suits, so position changes come from one authority.
        if (NetworkServer.active && other.CompareTag("Player"))
        {
            MobilitySuit suit = other.GetComponent<MobilitySuit>();
            if (suit != null)
            {
                Transform destination;
                switch (mode)
                {
                    case DestinationSelectionMode.Random:
                        // destinations must not be empty; an empty array makes the index out of
                        // range here.
                        destination = destinations[random.Next(destinations.Length)];
                        break;

                    case DestinationSelectionMode.Sequential:
                        // nextDestination is shared by all suits and wraps around. With 3
                        // destinations the order is 0, 1, 2, 0.
                        destination = destinations[nextDestination];
                        nextDestination = (nextDestination + 1) % destinations.Length;
                        break;

                    default:
                        destination = destinations[nextDestination];
                        nextDestination = (nextDestination + 1) % destinations.Length;
                        break;
                }

                suit.Warp(destination.position, destination.rotation);
            }
        }
    }
}
