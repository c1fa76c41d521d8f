/*
 * Loads an Intel HEX image from a base64 string and splits its bytes into text records, one per
 * line, when it is constructed. Subclasses walk those records through GetFirstRecord,
 * GetNextRecord and CurrentRecordIndex. CheckValidFile and PatchFile give default checks and
 * patching that subclasses may override.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SharedCore.Logging;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
	public abstract class AbstractIntelHexFile
	{
		private const string DEBUG_TAG = "IntelHexFile";


		protected readonly byte[] FileData;
		protected readonly List<string> Records;

		public int CurrentRecordIndex { get; protected set; }


		protected AbstractIntelHexFile(string fileAsBase64)
		{
			this.Records = new List<string>();
			// An invalid base64 string throws here and stops construction; a read failure during
			// splitting does not.
			this.FileData = Convert.FromBase64String(fileAsBase64);

			ExtractRecordsFromData(this.FileData);
			Logger.Debug(DEBUG_TAG, $"Created with {Records.Count} records (lines) of data");
		}


		public virtual bool CheckValidFile()
		{
			Logger.Debug(DEBUG_TAG, "Check if file is valid...");

			// Records is created in the constructor, so in practice only a file with no lines
			// fails here.
			if (this.Records == null || this.Records.Count == 0)
			{
				throw new DigitalKeyException("Not valid Hex file");
			}

			return true;
		}

		public byte[] GetFileData()
		{
			return this.FileData;
		}

		public abstract byte[] GetFirstRecord();

		public abstract byte[] GetNextRecord();

		public virtual bool PatchFile(int bLoaderSize)
		{
			Logger.Debug(DEBUG_TAG, "Default patch impl -- do nothing...");
			return true;
		}

		public abstract int GetNbrOfRecords();

		private void ExtractRecordsFromData(byte[] data)
		{
			this.Records.Clear();
			var stream = new MemoryStream(data);
			try
			{
				String s;
				while ((s = ReadLine(stream)) != null)
				{
					this.Records.Add(s);
				}
			}
			catch (Exception ioe)
			{
				Logger.Debug(DEBUG_TAG, $"Failed reading Hex-file. Exception: {ioe.Message}");
			}
		}

		private String ReadLine(MemoryStream stream)
		{
			var sb = new StringBuilder();
			while (true)
			{
				int c = stream.ReadByte();
				if (c == -1)
				{
					Logger.Debug(DEBUG_TAG, "EOF found!!");
					if (sb.Length == 0)
					{
						return null;
					}
					break;
				}
				// A line ends only at a CR followed by LF; a lone CR or LF stays inside the record
				// text.
				if ((c == '\n') && (sb.Length > 0) && sb[sb.Length-1] == '\r')
				{
					sb.Remove(sb.Length-1,1);
					break;
				}
				
				// Each byte becomes one char, with no multi-byte decoding.
				sb.Append((char)c);
			}
			return sb.ToString();
		}


		protected byte[] GetBytes(String str)
		{
			var b = Encoding.UTF8.GetBytes(str);
			return b;
		}
	}
}
