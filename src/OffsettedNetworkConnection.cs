/*
 * Shifts the connection id up by a fixed 20 when the connection is initialized, and shifts it back
 * down when sending through the transport.
 */
using UnityEngine.Networking;

public class OffsettedNetworkConnection : NetworkConnection
{
  private const int idOffset = 20;

  public OffsettedNetworkConnection()
  {}

  public override void Initialize(string networkAddress, int networkHostId, int networkConnectionId, HostTopology hostTopology)
  {
    base.Initialize(networkAddress, networkHostId, networkConnectionId+idOffset, hostTopology);
  }
  public override bool TransportSend(byte[] bytes, int numBytes, int channelId, out byte error)
  {
    // Undoes the offset before sending, e.g. a stored id of 23 sends on transport connection 3.
    return NetworkTransport.Send(hostId, connectionId-idOffset, channelId, bytes, numBytes, out error);
  }
}
