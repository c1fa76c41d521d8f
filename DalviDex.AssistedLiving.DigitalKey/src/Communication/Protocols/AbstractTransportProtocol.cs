/*
 * Binds a protocol to one transport. The constructor subscribes to the transport's data and
 * disconnect events and forwards them to the subclass's ReceivedTransportData and to
 * OnProtocolDisconnected. Setup goes straight to the transport. Cleanup and AwaitCleanup run the
 * transport step first and then the base step, and they report true only if both return true.
 * Dispose unsubscribes both handlers before disposing the transport, so that transport no longer
 * calls into this protocol.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Logging;
using DalviDex.Bluetooth.Transport;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols
{
	internal abstract class AbstractTransportProtocol<T> : AbstractProtocol where T : AbstractTransport
	{
		protected abstract void ReceivedTransportData(byte[] data);

		internal T Transport { get; set; }

		private string DEBUG_TAG = "AbstractTransportProtocol";

		protected AbstractTransportProtocol(T transport)
		{
			Logger.Debug(DEBUG_TAG, "Creating");

			Transport = transport;
			Transport.OnReceivedTransportData += Transport_OnReceivedTransportData;
			Transport.OnTransportDisconnected += Transport_OnTransportDisconnected;
		}

		public override int Id
		{
			internal set
			{
				base.Id = value;
				// The tag is rebuilt whenever Id is set, so later log lines carry the Id; the
				// constructor's log line still uses the plain tag.
				DEBUG_TAG = $"{Id} - AbstractTransportProtocol";
			}
		}

		public override Task<bool> Setup(TimeSpan timeout)
		{
			Logger.Debug(DEBUG_TAG, "Setup Transport");
			return Transport.Setup(timeout);
		}

		public override async Task<bool> Cleanup(bool forced)
		{
			// Both steps always run, even when the transport step returns false; their results are
			// combined only afterwards.
			bool transportCleanUp = await Transport.Cleanup(forced);
			bool protocolCleanUp = await base.Cleanup(forced);

			return transportCleanUp && protocolCleanUp;
		}
		public override async Task<bool> AwaitCleanup(TimeSpan timeout)
		{
			Logger.Debug(DEBUG_TAG, "Waiting for Transport CleanUp");
			bool transportCleanUp = await Transport.AwaitCleanup(timeout);
			bool protocolCleanUp = await base.AwaitCleanup(timeout);

			return transportCleanUp && protocolCleanUp;
		}

		public override bool Cancel()
		{
			// The transport is cancelled only when the base Cancel returns true.
			if (base.Cancel())
			{
				Transport.Cancel();
			}

			return false;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (disposing)
			{
				Transport.OnReceivedTransportData -= Transport_OnReceivedTransportData;
				Transport.OnTransportDisconnected -= Transport_OnTransportDisconnected;
				Transport.Dispose();
			}
		}

		private void Transport_OnTransportDisconnected(object sender, TransportStateChangedEventArgs e)
		{
			OnProtocolDisconnected();
		}
		private void Transport_OnReceivedTransportData(object sender, byte[] e)
		{
			ReceivedTransportData(e);
		}
	}
}
