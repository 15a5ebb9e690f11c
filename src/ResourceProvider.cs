/*
 * Wraps Resources.Load with a formatted path. A null, empty or "/"-ending format is rejected
 * before loading, and a missing asset is logged as a warning.
 */
using System;

using UnityEngine;


/// <summary>
/// Provides access to Unity's asset system.
/// </summary>
public static class ResourceProvider {
	public static T Load <T>(string resourcePathFormat, params object[] pathElements) where T : UnityEngine.Object {
		if (resourcePathFormat == null) {
			throw new ArgumentNullException("resourcePathFormat");
		}
		if (resourcePathFormat == string.Empty || resourcePathFormat.EndsWith("/")) {
			throw new ArgumentException("No resource was specified", "resourcePathFormat");
		}
		
		string resourcePath = string.Format(resourcePathFormat, pathElements);
		UnityEngine.Object resource = Resources.Load(resourcePath, typeof(T));
		if (resource == null) {
			Debug.LogWarning(string.Format("Resource not found at Resources/{0}.", resourcePath));
		}
		// A missing asset casts to null, so callers must check the result.
		return (T) resource;
	}
}
