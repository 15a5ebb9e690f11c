/*
 * Picks the first candidate position where a box the size of the object would not touch any
 * obstruction. Both candidates and obstructions come from delegates, so each search reads their
 * current values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlacementFinder
{
  private Func<IEnumerable<Vector3>> destinationsGetter; 
  private Func<IEnumerable<Bounds>> obstructionsGetter; 

  public PlacementFinder(Func<IEnumerable<Vector3>> destinationsGetter, Func<IEnumerable<Bounds>> obstructionsGetter)
  {
    this.destinationsGetter = destinationsGetter;
    this.obstructionsGetter = obstructionsGetter;
  }

  public Vector3? FindPlacement(Collider placee)
  {
    return FindPlacement(placee.bounds);
  }

  public Vector3? FindPlacement(Bounds placeeBounds)
  {
    // Candidates are tried in the order the getter yields them; the method returns null if there
    // are none or all are blocked.
    foreach(Vector3 destination in destinationsGetter())
    {
      Bounds destinationBounds = new Bounds(destination, placeeBounds.size);
      // obstructionsGetter is called again for every candidate. With no obstructions, All is true
      // and the first candidate wins. Bounds.Intersects counts touching faces as an intersection,
      // so a box exactly flush with an obstruction is rejected.
      if(obstructionsGetter().All(obstruction => !obstruction.Intersects(destinationBounds)))
      {
        return destination;
      }
    }
    return null;
  }
}
