/*
 * Exposes an inspector-assigned array as an enumerable sequence for the element type a subclass
 * fixes; Count reports zero when the array is null.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public abstract class ValueEnumeration<T> : MonoBehaviour, IEnumerable<T> {
	[SerializeField] private T[] values;

	public int Count {
		get { return this.values != null ? this.values.Length : 0; }
	}

	public IEnumerator<T> GetEnumerator () {
		return this.values.AsEnumerable ().GetEnumerator ();
	}
	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator () {
		return this.GetEnumerator ();
	}
}
