/*
 * Carries a request value and its payload bytes; Payload starts as an empty array rather than
 * null.
 */
using System;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols
{
	internal class PeerProtocolReceivedRequestEventArgs : EventArgs
	{
		public PeerProtocolRequest Request { get; set; }
		public byte[] Payload { get; set; } = new byte[0];
	}
}
