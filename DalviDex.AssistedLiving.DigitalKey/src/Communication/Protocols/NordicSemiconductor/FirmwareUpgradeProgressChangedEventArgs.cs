/*
 * Carries one firmware-upgrade progress report: the raw byte counts, a whole-number percentage,
 * and the DFU state translated to SmpFirmwareState.
 */
using System;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.NordicSemiconductor
{
	class FirmwareUpgradeProgressChangedEventArgs : EventArgs
	{
		internal FirmwareUpgradeProgressChangedEventArgs(int bytesTransfered, int totalBytes, DFU.DFU.State state) {
			BytesTransfered = bytesTransfered;
			BytesTotal = totalBytes;
			// Integer division truncates, e.g. 1500 of 4000 bytes gives 150000 / 4000 = 37; a
			// totalBytes of zero throws DivideByZeroException.
			PercentComplete = bytesTransfered * 100 / totalBytes;


			switch (state)
			{
				case DFU.DFU.State.UPLOAD:
					State = SmpFirmwareState.Upload;
					break;
				case DFU.DFU.State.RESET:
					State = SmpFirmwareState.Reset;
					break;
				case DFU.DFU.State.CONFIRM:
					State = SmpFirmwareState.Confirm;
					break;
				case DFU.DFU.State.TEST:
					State = SmpFirmwareState.Test;
					break;
				// Any DFU state without its own case is reported as Idle.
				default:
					State = SmpFirmwareState.Idle;
					break;
			}
		}

		public int BytesTransfered { get; }
		public int BytesTotal { get; }
		public int PercentComplete { get; }
		public SmpFirmwareState State { get; }

	}
}
