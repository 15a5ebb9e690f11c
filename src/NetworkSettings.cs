/*
 * Builds the UNET ConnectionConfig for new connections. Fixed defaults and four channels are set
 * first. Then, if StateStore holds an XDocument under "Requirements", elements in it named after
 * config fields override those fields one by one. Each override finds the first element with that
 * name anywhere in the document, parses its text into the field's type, and assigns it only when
 * parsing succeeds, so a missing, empty or malformed element leaves the earlier value in place. A
 * new config is built on every call.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Xml.Linq;
using UnityEngine.Networking;

public static class NetworkSettings
{
  public static ConnectionConfig CreateConnectionConfig()
  {
    var connectionConfig = new ConnectionConfig();
    // The defaults below are set before the XML overrides, so any of them can be replaced; for
    // example, DisconnectTimeout stays 30000 only if no parsable DisconnectTimeout element exists.
    connectionConfig.MaxSentMessageQueueSize = 256;
    // This doubles whatever the library default is rather than setting a fixed number, and an XML
    // MaxCombinedReliableMessageCount replaces the doubled value outright instead of doubling
    // again.
    connectionConfig.MaxCombinedReliableMessageCount *= 2;
    connectionConfig.PingTimeout = 2000;
    connectionConfig.DisconnectTimeout = 30000;
    // Same doubling of the library default as above; an XML ResendTimeout replaces the result.
    connectionConfig.ResendTimeout *= 2;
    connectionConfig.NetworkDropThreshold = 25;
    connectionConfig.WebSocketReceiveBufferMaxSize = 32768;
    // Channels get ids in the order they are added, so Reliable, Unreliable, StateUpdate and
    // ReliableFragmented become channels 0 to 3, and code that sends on numeric channel ids
    // depends on this order.
    connectionConfig.AddChannel(QosType.Reliable);
    connectionConfig.AddChannel(QosType.Unreliable);
    connectionConfig.AddChannel(QosType.StateUpdate);
    connectionConfig.AddChannel(QosType.ReliableFragmented);

    XDocument requirements;
    // Without a stored requirements document, the method returns the defaults above unchanged.
    if (StateStore.TryGetValue("Requirements", out requirements))
    {
      // Descendants searches at any depth and FirstOrDefault takes the first match in document
      // order, so nesting does not matter and later elements with the same name have no effect.
      var ackDelay = requirements.Descendants("AckDelay").FirstOrDefault();
      if (ackDelay != null)
      {
        uint ackDelayValue;
        // Value is the element's combined text; a negative number, a non-number or anything beyond
        // uint's range fails TryParse and keeps the current AckDelay.
        if (uint.TryParse(ackDelay.Value, out ackDelayValue))
        {
          connectionConfig.AckDelay = ackDelayValue;
        }
      }

      var acksType = requirements.Descendants("AcksType").FirstOrDefault();
      // IsDefined with a string matches enum member names exactly, including case, so a numeric
      // string such as "1" is rejected here even though Enum.Parse alone would accept it; this
      // check also means the Parse below cannot throw.
      if (acksType != null && System.Enum.IsDefined(typeof(ConnectionAcksType), acksType.Value))
      {
        connectionConfig.AcksType = (ConnectionAcksType)System.Enum.Parse(typeof(ConnectionAcksType), acksType.Value);
      }

      var allCostTimeout = requirements.Descendants("AllCostTimeout").FirstOrDefault();
      if (allCostTimeout != null)
      {
        uint allCostTimeoutValue;
        if (uint.TryParse(allCostTimeout.Value, out allCostTimeoutValue))
        {
          connectionConfig.AllCostTimeout = allCostTimeoutValue;
        }
      }

      var bandwidthPeakFactor = requirements.Descendants("BandwidthPeakFactor").FirstOrDefault();
      if (bandwidthPeakFactor != null)
      {
        float bandwidthPeakFactorValue;
        // float.TryParse uses the current culture, so which decimal separator is accepted depends
        // on the machine's locale.
        if (float.TryParse(bandwidthPeakFactor.Value, out bandwidthPeakFactorValue))
        {
          connectionConfig.BandwidthPeakFactor = bandwidthPeakFactorValue;
        }
      }

      var connectTimeout = requirements.Descendants("ConnectTimeout").FirstOrDefault();
      if (connectTimeout != null)
      {
        uint connectTimeoutValue;
        if (uint.TryParse(connectTimeout.Value, out connectTimeoutValue))
        {
          connectionConfig.ConnectTimeout = connectTimeoutValue;
        }
      }

      var disconnectTimeout = requirements.Descendants("DisconnectTimeout").FirstOrDefault();
      if (disconnectTimeout != null)
      {
        uint disconnectTimeoutValue;
        if (uint.TryParse(disconnectTimeout.Value, out disconnectTimeoutValue))
        {
          connectionConfig.DisconnectTimeout = disconnectTimeoutValue;
        }
      }

      var fragmentSize = requirements.Descendants("FragmentSize").FirstOrDefault();
      if (fragmentSize != null)
      {
        ushort fragmentSizeValue;
        // ushort limits the value to 0–65535; an element such as 70000 overflows, fails to parse
        // and leaves FragmentSize as it was.
        if (ushort.TryParse(fragmentSize.Value, out fragmentSizeValue))
        {
          connectionConfig.FragmentSize = fragmentSizeValue;
        }
      }

      var initialBandwidth = requirements.Descendants("InitialBandwidth").FirstOrDefault();
      if (initialBandwidth != null)
      {
        uint initialBandwidthValue;
        if (uint.TryParse(initialBandwidth.Value, out initialBandwidthValue))
        {
          connectionConfig.InitialBandwidth = initialBandwidthValue;
        }
      }

      var maxCombinedReliableMessageCount = requirements.Descendants("MaxCombinedReliableMessageCount").FirstOrDefault();
      if (maxCombinedReliableMessageCount != null)
      {
        ushort maxCombinedReliableMessageCountValue;
        if (ushort.TryParse(maxCombinedReliableMessageCount.Value, out maxCombinedReliableMessageCountValue))
        {
          // This replaces the doubled default set near the top; for example, an element of 10
          // gives exactly 10.
          connectionConfig.MaxCombinedReliableMessageCount = maxCombinedReliableMessageCountValue;
        }
      }

      var maxCombinedReliableMessageSize = requirements.Descendants("MaxCombinedReliableMessageSize").FirstOrDefault();
      if (maxCombinedReliableMessageSize != null)
      {
        ushort maxCombinedReliableMessageSizeValue;
        if (ushort.TryParse(maxCombinedReliableMessageSize.Value, out maxCombinedReliableMessageSizeValue))
        {
          connectionConfig.MaxCombinedReliableMessageSize = maxCombinedReliableMessageSizeValue;
        }
      }

      var maxConnectionAttempt = requirements.Descendants("MaxConnectionAttempt").FirstOrDefault();
      if (maxConnectionAttempt != null)
      {
        byte maxConnectionAttemptValue;
        // byte accepts only 0–255, so this field and the two drop thresholds below reject larger
        // numbers such as 300.
        if (byte.TryParse(maxConnectionAttempt.Value, out maxConnectionAttemptValue))
        {
          connectionConfig.MaxConnectionAttempt = maxConnectionAttemptValue;
        }
      }

      var maxSentMessageQueueSize = requirements.Descendants("MaxSentMessageQueueSize").FirstOrDefault();
      if (maxSentMessageQueueSize != null)
      {
        ushort maxSentMessageQueueSizeValue;
        if (ushort.TryParse(maxSentMessageQueueSize.Value, out maxSentMessageQueueSizeValue))
        {
          // When present, this overrides the hard-coded queue size of 256.
          connectionConfig.MaxSentMessageQueueSize = maxSentMessageQueueSizeValue;
        }
      }

      var minUpdateTimeout = requirements.Descendants("MinUpdateTimeout").FirstOrDefault();
      if (minUpdateTimeout != null)
      {
        uint minUpdateTimeoutValue;
        if (uint.TryParse(minUpdateTimeout.Value, out minUpdateTimeoutValue))
        {
          connectionConfig.MinUpdateTimeout = minUpdateTimeoutValue;
        }
      }

      var networkDropThreshold = requirements.Descendants("NetworkDropThreshold").FirstOrDefault();
      if (networkDropThreshold != null)
      {
        byte networkDropThresholdValue;
        if (byte.TryParse(networkDropThreshold.Value, out networkDropThresholdValue))
        {
          // When parsable, this overrides the threshold of 25 set above.
          connectionConfig.NetworkDropThreshold = networkDropThresholdValue;
        }
      }

      var overflowDropThreshold = requirements.Descendants("OverflowDropThreshold").FirstOrDefault();
      if (overflowDropThreshold != null)
      {
        byte overflowDropThresholdValue;
        if (byte.TryParse(overflowDropThreshold.Value, out overflowDropThresholdValue))
        {
          connectionConfig.OverflowDropThreshold = overflowDropThresholdValue;
        }
      }

      var packetSize = requirements.Descendants("PacketSize").FirstOrDefault();
      if (packetSize != null)
      {
        ushort packetSizeValue;
        if (ushort.TryParse(packetSize.Value, out packetSizeValue))
        {
          connectionConfig.PacketSize = packetSizeValue;
        }
      }

      var pingTimeout = requirements.Descendants("PingTimeout").FirstOrDefault();
      if (pingTimeout != null)
      {
        uint pingTimeoutValue;
        if (uint.TryParse(pingTimeout.Value, out pingTimeoutValue))
        {
          // When parsable, this overrides the PingTimeout of 2000 set above.
          connectionConfig.PingTimeout = pingTimeoutValue;
        }
      }

      var resendTimeout = requirements.Descendants("ResendTimeout").FirstOrDefault();
      if (resendTimeout != null)
      {
        uint resendTimeoutValue;
        if (uint.TryParse(resendTimeout.Value, out resendTimeoutValue))
        {
          connectionConfig.ResendTimeout = resendTimeoutValue;
        }
      }

      var sendDelay = requirements.Descendants("SendDelay").FirstOrDefault();
      if (sendDelay != null)
      {
        uint sendDelayValue;
        if (uint.TryParse(sendDelay.Value, out sendDelayValue))
        {
          connectionConfig.SendDelay = sendDelayValue;
        }
      }

      var sslCAFilePath = requirements.Descendants("SSLCAFilePath").FirstOrDefault();
      // Only null or empty text is skipped, here and for the other two SSL paths; a
      // whitespace-only path is still assigned as it is.
      if (sslCAFilePath != null && !string.IsNullOrEmpty(sslCAFilePath.Value))
      {
        connectionConfig.SSLCAFilePath = sslCAFilePath.Value;
      }

      var sslCertFilePath = requirements.Descendants("SSLCertFilePath").FirstOrDefault();
      if (sslCertFilePath != null && !string.IsNullOrEmpty(sslCertFilePath.Value))
      {
        connectionConfig.SSLCertFilePath = sslCertFilePath.Value;
      }

      var sslPrivateKeyFilePath = requirements.Descendants("SSLPrivateKeyFilePath").FirstOrDefault();
      if (sslPrivateKeyFilePath != null && !string.IsNullOrEmpty(sslPrivateKeyFilePath.Value))
      {
        connectionConfig.SSLPrivateKeyFilePath = sslPrivateKeyFilePath.Value;
      }

      var udpSocketReceiveBufferMaxSize = requirements.Descendants("UdpSocketReceiveBufferMaxSize").FirstOrDefault();
      if (udpSocketReceiveBufferMaxSize != null)
      {
        uint udpSocketReceiveBufferMaxSizeValue;
        if (uint.TryParse(udpSocketReceiveBufferMaxSize.Value, out udpSocketReceiveBufferMaxSizeValue))
        {
          connectionConfig.UdpSocketReceiveBufferMaxSize = udpSocketReceiveBufferMaxSizeValue;
        }
      }

      var usePlatformSpecificProtocols = requirements.Descendants("UsePlatformSpecificProtocols").FirstOrDefault();
      if (usePlatformSpecificProtocols != null)
      {
        bool usePlatformSpecificProtocolsValue;
        // bool.TryParse accepts "true" or "false" in any letter case; values such as "1" or "yes"
        // fail and leave the setting unchanged.
        if (bool.TryParse(usePlatformSpecificProtocols.Value, out usePlatformSpecificProtocolsValue))
        {
          connectionConfig.UsePlatformSpecificProtocols = usePlatformSpecificProtocolsValue;
        }
      }

      var webSocketReceiveBufferMaxSize = requirements.Descendants("WebSocketReceiveBufferMaxSize").FirstOrDefault();
      if (webSocketReceiveBufferMaxSize != null)
      {
        ushort webSocketReceiveBufferMaxSizeValue;
        if (ushort.TryParse(webSocketReceiveBufferMaxSize.Value, out webSocketReceiveBufferMaxSizeValue))
        {
          // This replaces the 32768 set at the start; ushort caps it at 65535.
          connectionConfig.WebSocketReceiveBufferMaxSize = webSocketReceiveBufferMaxSizeValue;
        }
      }
    }
    // The config is returned even when no requirements were stored or every override failed to
    // parse.
    return connectionConfig;
  }
}
