/*
 * Reads lock status fields from a raw byte buffer at fixed offsets. Shorts are at 0, 2, 4, 6, 8
 * and 24. Single bytes are at 10 and 11, ints are at 12, 16 and 20, and a flag byte is at 26. Each
 * getter checks that the buffer reaches the end of its field and returns 0 (false for the flag)
 * when it does not, so short buffers give partial data rather than errors.
 */
using System;
using SharedCore.Helpers;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
	internal class GunhildLockInformation
	{
		private readonly byte[] rawbytes;

		internal GunhildLockInformation(byte[] rawbytes)
		{
			this.rawbytes = rawbytes;
		}

		internal int Version
		{
			get
			{
				// Version needs bytes 0 and 1; a one-byte buffer yields 0.
				if (this.rawbytes.Length >= 2)
				{
					return ByteHelper.ByteArrayToShort(this.rawbytes, 0);
				}
				return 0;
			}
		}

		internal int Voltage
		{
			get
			{
				if (this.rawbytes.Length >= 4)
				{
					return ByteHelper.ByteArrayToShort(this.rawbytes, 2);
				}
				return 0;
			}
		}

		internal int VoltageWithLoad
		{
			get
			{
				if (this.rawbytes.Length >= 6)
				{
					return ByteHelper.ByteArrayToShort(this.rawbytes, 4);
				}
				return 0;
			}
		}

		internal int BatteryRun
		{
			get
			{
				if (this.rawbytes.Length >= 8)
				{
					return ByteHelper.ByteArrayToShort(this.rawbytes, 6);
				}
				return 0;
			}
		}

		internal int CurrentRun
		{
			get
			{
				if (this.rawbytes.Length >= 10)
				{
					return ByteHelper.ByteArrayToShort(this.rawbytes, 8);
				}
				return 0;
			}
		}

		internal int LockType
		{
			get
			{
				if (this.rawbytes.Length >= 10 + 1)
				{
					return this.rawbytes[10];
				}
				return 0;
			}
		}

		internal int DoorType
		{
			get
			{
				if (this.rawbytes.Length >= 11 + 1)
				{
					return this.rawbytes[11];
				}
				return 0;
			}
		}

		internal int Distance
		{
			get
			{
				if (this.rawbytes.Length >= 16)
				{
					return ByteHelper.ByteArrayToInt(this.rawbytes, 12);
				}
				return 0;
			}
		}

		internal int TSServer
		{
			get
			{
				if (this.rawbytes.Length >= 20)
				{
					return ByteHelper.ByteArrayToInt(this.rawbytes, 16);
				}
				return 0;
			}
		}

		internal int PowerConsumption
		{
			get
			{
				if (this.rawbytes.Length >= 24)
				{
					return ByteHelper.ByteArrayToInt(this.rawbytes, 20);
				}
				return 0;
			}
		}

		internal int Temperature
		{
			get
			{
				if (this.rawbytes.Length >= 26)
				{
					return ByteHelper.ByteArrayToShort(this.rawbytes, 24);
				}
				return 0;
			}
		}

		internal bool PulseCounterFailed
		{
			get
			{
				// The flag is set only when byte 26 equals exactly 1; any other value reads as
				// false.
				return this.rawbytes.Length >= 26 + 1 && this.rawbytes[26] == 1;
			}
		}

		public int TemperatureCelsius
		{
			get
			{
				// Subtracts 273 from the raw value, so a raw 295 gives 22, and a too-short buffer
				// gives -273.
				return this.Temperature - 273;
			}
		}
	}
}
