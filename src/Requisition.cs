/*
 * A handle whose Relinquish passes itself to the supplied callback once; later calls do nothing.
 */
using System;


public sealed class Requisition {
	private Action<Requisition> relinquish;
	
	public Requisition (Action<Requisition> relinquisher) {
		relinquish = relinquisher;
		IsRetained = true;
	}

	public bool IsRetained {
		get; private set;
	}

	public void Relinquish () {
		if (IsRetained) {
			relinquish(this);
			IsRetained = false;
		}
	}
}
