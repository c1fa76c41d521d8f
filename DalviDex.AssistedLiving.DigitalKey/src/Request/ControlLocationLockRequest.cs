/*
 * Lock-control request bound to a location; LocationId reads and writes the inherited
 * ObjectHolderId, so setting either changes both.
 */
using DalviDex.AssistedLiving.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
	public class ControlLocationLockRequest : ControlLockRequest
	{
		public string LocationId
		{
			get => ObjectHolderId;
			set => ObjectHolderId = value;
		}

		public ControlLocationLockRequest(string lockId) : base(lockId)
		{
			TypeOfObjectHolder = RenritoObjectHolderType.Location;
		}
	}
}
