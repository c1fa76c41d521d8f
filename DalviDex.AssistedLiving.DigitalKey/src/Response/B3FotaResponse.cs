
namespace DalviDex.AssistedLiving.DigitalKey.Response
{
    /// <summary>
    /// Reply of a lock session that may transfer or apply firmware over the air (B3FOTA / DFU).
    /// </summary>
    public class B3FotaResponse : AbstractLockSessionResponse
    {
        /// <summary>
        /// Set when a firmware transfer to the lock was started during the request.
        /// </summary>
        public bool FotaDidStart { get; set; }

        /// <summary>
        /// Set when the lock reported the firmware transfer as complete.
        /// </summary>
        public bool FotaTransferCompleted { get; set; }

        /// <summary>
        /// Set when the lock reported the firmware as installed without a transfer in this request.
        /// </summary>
        public bool FotaFirmwareAlreadyApplied { get; set; }
    }
}
