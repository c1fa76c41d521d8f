/*
 * Hands out the parsed records one at a time, each with a trailing LF and encoded as UTF-8.
 * GetFirstRecord must come first to reset the position.
 */
using System;
using SharedCore.Logging;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
	public class ArmIntelHexFile : AbstractIntelHexFile
	{
		public ArmIntelHexFile(String fileAsBase64) : base(fileAsBase64)
		{
		}

		public override Byte[] GetFirstRecord()
		{
			this.CurrentRecordIndex = 0;
			// An empty record list makes this index throw.
			String rec = this.Records[this.CurrentRecordIndex] + "\n";
			return GetBytes(rec);
		}

		public override Byte[] GetNextRecord()
		{
			this.CurrentRecordIndex = this.CurrentRecordIndex + 1;
			if (this.CurrentRecordIndex < this.Records.Count)
			{
				String rec = this.Records[this.CurrentRecordIndex] + "\n";
				return GetBytes(rec);
			}
			// An empty array marks the end of the records.
			return new byte[0];
		}

		public override int GetNbrOfRecords()
		{
			return this.Records.Count;
		}
	}
}
