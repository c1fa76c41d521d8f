/*
 * A protocol with no transport. Setup, Cleanup, Initialize, Lock and Unlock all complete at once
 * with true, and only Setup and Cleanup log anything.
 */
using System.Threading.Tasks;
using SharedCore.Logging;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols
{
	internal class AugustLockProtocol : AbstractProtocol
	{
		private const string DEBUG_TAG = "AugustLockProtocol";

		public AugustLockProtocol()
		{
			Logger.Debug(DEBUG_TAG, $"Creating");
		}

        public override Task<bool> Setup(System.TimeSpan timeout)
		{
			Logger.Debug(DEBUG_TAG, $"Setting up");
			return Task.FromResult(true);
		}

		public override Task<bool> Cleanup(bool forced)
		{
			Logger.Debug(DEBUG_TAG, $"Cleaning up (forced = {forced})");
			return Task.FromResult(true);
		}

		/// <summary>
		/// None of these three methods reads its arguments or sends anything.
		/// </summary>
		internal Task<bool> Initialize(string accessToken, string apiKey)
		{
			return Task.FromResult(true);
		}

		internal Task<bool> Lock(string identifier)
		{
			return Task.FromResult(true);
		}

		internal Task<bool> Unlock(string identifier)
		{
			return Task.FromResult(true);
		}
	}
}
