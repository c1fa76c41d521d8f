/*
 * Describes a firmware file and holds its content, which may be loaded later. The internal
 * constructor uses the UUID as the object id. It attaches content only when the text is not blank.
 * LoadContent then fetches missing content from the model manager, but only for files marked as
 * having downloaded content.
 */
using System.Threading.Tasks;
using SharedCore.Model;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;


namespace DalviDex.AssistedLiving.DigitalKey.Model
{
	public class FirmwareFile : IdentifiableObject
	{
		public string UUID { get; set; } = string.Empty;
		public string Name { get; set; } = string.Empty;
		public string Description { get; set; } = string.Empty;


		public FirmwareFile()
		{
		}

		internal FirmwareFile(string uuid, string name, string description,
			FirmwareArchitectureType architectureType, string content, FirmwareContentType contentType,
			bool isCritical = false, bool isFota = false)
		{
			ObjectId = uuid;

			UUID = uuid;
			Name = name;
			Description = description;
			ArchitectureType = architectureType;
			ContentType = contentType;

			IsCritical = isCritical;
			IsFota = isFota;

			// Blank or whitespace content leaves FileContent null and marks the file as having no
			// downloaded content.
			if (!string.IsNullOrWhiteSpace(content))
			{
				FileContent = new FirmwareFileContent { ObjectId = uuid, Content = content };
				HasDownloadedContent = true;
			}
			else
			{
				HasDownloadedContent = false;
			}
		}
		
		public FirmwareArchitectureType ArchitectureType { get; set; }

		public FirmwareFileContent FileContent { get; set; }
		
		public FirmwareContentType ContentType { get; set; }

		public bool IsCritical { get; internal set; }
		
		public bool IsFota { get; internal set; }

		public bool HasDownloadedContent { get; internal set; }


		public async Task<bool> LoadContent(ModelManager modelManager)
		{
			// A file without downloaded content cannot be loaded at all, so this throws rather
			// than returning false.
			if (!HasDownloadedContent)
			{
				throw new DigitalKeyException(DigitalKeyErrorCode.FirmwareFileNotAvailable, "Firmware can not load content since it has no content available");
			}

			// Content that is already attached is reused, so repeated calls do not fetch again.
			if (FileContent != null)
			{
				return true;
			}

			// The result is true only if the model manager returns content for this UUID.
			FileContent = await modelManager.GetFirmwareContentByUUID(this.UUID);
			
			return FileContent != null;
		}

		
		public override string ToString()
		{
			return $"{this.Name} ({ArchitectureType})";
		}
	}

	public class FirmwareFileCollection: IdentifiableObjectCollection<FirmwareFile>
	{
	}
	
	public class FirmwareFileContent : IdentifiableObject
	{
		public string Content { get; set; } = string.Empty;
	}

	public class FirmwareFileContentCollection : IdentifiableObjectCollection<FirmwareFileContent>
	{
	}
}
