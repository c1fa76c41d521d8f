/*
 * Lock report describing a firmware transfer through its file identifier, file size, bytes
 * transferred and transfer status.
 */
using Newtonsoft.Json;

namespace DalviDex.AssistedLiving.DigitalKey.Model.Reports
{
    class FirmwareTransferLockReport : LockReport
    {
        public FirmwareTransferLockReport() { }

        /// <summary>
        /// Sets all four fields at once; the parameterless constructor leaves the identifier empty
        /// and the numbers zero.
        /// </summary>
        public FirmwareTransferLockReport(string fileIdentifier, int fileSize, int bytesTransfered, FirmwareTransferStatus status)
        {
            FileIdentifier = fileIdentifier;
            FileSize = fileSize;
            BytesTransfered = bytesTransfered;
            Status = status;
        }

        public string FileIdentifier { get; set; } = string.Empty;

        public int FileSize { get; set; }

        public int BytesTransfered { get; set; }

        public FirmwareTransferStatus Status { get; set; }
    }
}
