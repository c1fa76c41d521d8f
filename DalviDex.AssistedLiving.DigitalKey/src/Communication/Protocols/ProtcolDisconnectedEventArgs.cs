/*
 * Event arguments that carry no data beyond the EventArgs base.
 */
using System;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols
{
	internal class ProtcolDisconnectedEventArgs : EventArgs
	{
		public ProtcolDisconnectedEventArgs()
		{
		}
	}
}
