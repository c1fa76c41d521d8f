/*
 * Enums for the B3 FOTA file transfer: the transfer-complete result codes, the sync state, and the
 * step a NACK refers to.
 */
namespace DalviDex.AssistedLiving.DigitalKey.Communication.Communicators.Tyra
{
    enum B3fotaTransferCompleteResult
    {
        OK = 0x00,
        CRC_ERROR = 0x01,
        INVALID_LENGTH = 0x02,
        FILE_ERROR = 0x03
    }

    #region -- State --

    enum B3fotaSyncState {
        NOT_STARTED = 0,
        TRANSFERING = 1,
        TRANSFER_COMPLETE = 2,
        ALREADY_APPLIED = 3
    }

    #endregion

    #region -- NACK --

    /// <summary>
    /// Names which step failed: the data-request response or the transfer-complete acknowledgement.
    /// </summary>
    enum B3fotaErrorCode {
        REQUEST_DATA_RESPONSE_FAILED = 0,
        TRANSFER_COMPLETE_ACK_FAILED = 1
    }

    #endregion
}
