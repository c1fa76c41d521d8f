/*
 * Lock-control request bound to a medicine cabinet; MedicineCabineteId reads and writes the
 * inherited ObjectHolderId, so both always agree.
 */
using DalviDex.AssistedLiving.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Request
{
	public class ControlMedicineCabinetLockRequest : ControlLockRequest
	{
		public string MedicineCabineteId
		{
			get => ObjectHolderId;
			set => ObjectHolderId = value;
		}

		public ControlMedicineCabinetLockRequest(string lockId) : base(lockId)
		{
			TypeOfObjectHolder = RenritoObjectHolderType.MedicineCabinet;
		}
	}
}
