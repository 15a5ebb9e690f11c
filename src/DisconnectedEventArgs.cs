/*
 * Event data carrying the network peer recorded as the initiator of a disconnect.
 */
using System;

public class DisconnectedEventArgs : EventArgs {
	public NetworkPeer Initiator { get; set; }

	public DisconnectedEventArgs(NetworkPeer initiator) {
		this.Initiator = initiator;
	}
}
