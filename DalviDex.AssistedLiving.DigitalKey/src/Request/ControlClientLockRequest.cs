/*
 * Lock-control request for a client holder: the constructor sets the holder type to Client and
 * leaves the holder id empty.
 */
using DalviDex.AssistedLiving.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
	public class ControlClientLockRequest : ControlLockRequest
	{
		public ControlClientLockRequest(string lockId) : base(lockId)
		{
			TypeOfObjectHolder = RenritoObjectHolderType.Client;
			ObjectHolderId = string.Empty;
		}
	}
}
