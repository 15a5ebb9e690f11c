using UnityEngine.Networking;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Generic resource requesting system.</summary>
public class Availability
{
    private System.Action abandonedReaction;
    private System.Action requiredReaction;
    /// <summary>The requisitions made on the resource being controlled.</summary>
    private List<Requisition> requisitions;

    public Availability(System.Action abandoned, System.Action required)
    {
        abandonedReaction = abandoned;
        requiredReaction = required;
        requisitions = new List<Requisition>();
    }

    /// <summary>Makes a requisition for usage of the resource being controlled, queueing a required reaction if needed.</summary>
    /// <returns>A requisition for the resource.</returns>
    public Requisition Require()
    {
        // The required reaction fires only on the first outstanding requisition, before it is
        // added.
        if (requisitions.Count == 0)
        {
            requiredReaction();
        }

        // Each requisition gets the relinquish callback, so releasing it updates this list.
        var requisition = new Requisition(RelinquishRequisition);
        requisitions.Add(requisition);
        return requisition;
    }

    /// <summary>Relinquishes a requisition for usage of the controlled resource. Queues an abandoned reaction if necessary.</summary>
    /// <param name="requisition">The requisition to relinquish.</param>
    private void RelinquishRequisition(Requisition requisition)
    {
        // Remove fails for a requisition already released, so releasing twice cannot fire the
        // abandoned reaction again.
        if (requisitions.Remove(requisition) && requisitions.Count == 0)
        {
            abandonedReaction();
        }
    }
}
