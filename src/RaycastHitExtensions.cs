/*
 * Shortcuts that let Unity raycasts read as methods on a Ray, plus a membership test over arrays
 * of hits.
 */
using UnityEngine;


public static class RaycastHitExtensions
{
	public static bool Contains(this RaycastHit[] hits, Collider collider)
	{
		// Linear scan comparing each hit's collider using Unity's equality; an empty array returns
		// false.
		foreach (RaycastHit hit in hits)
			if (hit.collider == collider) return true;
		
		return false;
	}
	
	
	public static bool Cast(this UnityEngine.Ray ray, out RaycastHit hit, float distance = Mathf.Infinity, int layerMask = Physics.DefaultRaycastLayers)
		=> Physics.Raycast(ray, out hit, distance, layerMask);
	public static bool Cast(this UnityEngine.Ray ray, Collider collider, out RaycastHit hit, float distance = Mathf.Infinity)
		=> collider.Raycast(ray, out hit, distance);
	
	
	public static Vector3 Cast(this UnityEngine.Ray ray, Plane plane)
	{
		// Returns the point at whatever distance Plane.Raycast reports; the boolean it returns is
		// not consulted.
		float distance; plane.Raycast(ray, out distance);
		return ray.GetPoint(distance);
	}
	
	
	public static RaycastHit[] CastAll(this UnityEngine.Ray ray, float distance = Mathf.Infinity, int layerMask = Physics.DefaultRaycastLayers)
		=> Physics.RaycastAll(ray, distance, layerMask);
}
