/*
 * Drives a Tyra lock over a TyraLockProtocol. Most public methods pack a small payload and send
 * one command through Protocol.Request, and some check the reply length before decoding it,
 * throwing DigitalKeyException on a short reply. Traffic the lock starts itself arrives through
 * two protocol events hooked in the constructor. Of the async notifications, only lock-control
 * results are turned into OnLockControlled; requests from the lock are answered on the thread
 * pool. In a B3FOTA transfer, B3fotaStartSync stores the sync id and buffer size, and the lock
 * then pulls data through requests that OnB3fotaRequestData serves; a transfer-complete request
 * ends the sync. B3fotaStopSync, which Cleanup also runs, clears the sync id and waits on an
 * AutoResetEvent that the request handler sets after answering with an error.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Model;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.Tyra;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.Bluetooth.Transport;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Communicators.Tyra
{
    /// <summary>
    /// Result of a lock-control notification: Success follows the protocol error code, and
    /// LockEngineControlSuccessfull follows the first payload byte.
    /// </summary>
    internal class LockControlledEventArgs : EventArgs
    {
        public bool LockEngineControlSuccessfull { get; set; }
        public bool Success { get; set; }
    }

    /// <summary>
    /// Passed to OnB3fotaRequestData. SyncId and Offset come from the lock's 8-byte request, and
    /// MaxNbrOfBytes comes from the buffer size reported at sync start.
    /// </summary>
    internal class B3FotaRequestDataEventArgs : EventArgs
    {
        public int SyncId { get; set; }
        public int Offset { get; set; }
        public int MaxNbrOfBytes { get; set; }
    }

    internal class B3FotaErrorEventArgs : EventArgs
    {
        public int SyncId { get; set; }
        public B3fotaErrorCode ErrorCode { get; set; }
        public Exception Exception { get; set; }
    }

    /// <summary>
    /// Message holds the two bytes after the result byte of a transfer-complete request.
    /// </summary>
    internal class B3FotaTransferCompleteEventArgs : EventArgs
    {
        public int SyncId { get; set; }
        public B3fotaTransferCompleteResult Result { get; set; }
        public int Message { get; set; }
    }


    internal class TyraLockCommunicator : AbstractCommunicator<TyraLockProtocol>
    {
        /// <summary>
        /// Unlike a plain EventHandler, this delegate returns the bytes sent back to the lock. With
        /// several subscribers, only the last one's return value is used, as with any multicast
        /// delegate.
        /// </summary>
        internal delegate byte[] B3fotaEventHandler(object sender, B3FotaRequestDataEventArgs e);

        private readonly string DEBUG_TAG;

        /// <summary>
        /// This is a public delegate field, not an event, so callers assign it directly and Dispose
        /// sets it to null.
        /// </summary>
        internal EventHandler<LockControlledEventArgs> OnLockControlled;


        internal event B3fotaEventHandler OnB3fotaRequestData;
        internal EventHandler<B3FotaTransferCompleteEventArgs> OnB3fotaTransferComplete;
        internal EventHandler<B3FotaErrorEventArgs> OnB3fotaError;

        /// <summary>Sync identifier used to cancel an running B3FOTA transfer</summary>
        internal int B3fotaSyncId { get; set; }

        /// <summary>
        /// Taken from the first byte of the start-sync reply, so it lies in 0..255; it is copied
        /// into every data request's MaxNbrOfBytes.
        /// </summary>
        private int B3fotaMaxBufferSize;
        /// <summary>
        /// Starts unsignalled. The request handler sets it each time it answers the lock with an
        /// error, and B3fotaStopSync waits on it.
        /// </summary>
        private readonly AutoResetEvent ResponseToIncomingRequestFail;

        public TyraLockCommunicator(AbstractTransport transport) : base(new TyraLockProtocol(transport))
        {
            // Id comes from the base class; the tag prefixes every log line written by this
            // instance.
            DEBUG_TAG = $"{Id} - TyraLockCommunicator";
            Protocol.OnReceivedAsync += Protocol_OnReceivedAsync;
            Protocol.OnReceivedRequest += Protocol_OnReceivedRequest;
            B3fotaSyncId = 0;
            B3fotaMaxBufferSize = 0;
            ResponseToIncomingRequestFail = new AutoResetEvent(false);
        }

        /// <summary>
        /// The sync is stopped before base cleanup, so this call can wait up to 30 seconds when a
        /// sync is active and the transport is connected.
        /// </summary>
        public override async Task<bool> Cleanup(bool forced = false)
        {
            await B3fotaStopSync(30);

            return await base.Cleanup(forced);
        }

        public async Task<uint> GetBlacklistVersion()
        {
            byte[] response = await Protocol.Request(TyraLockProtocolCommand.CMD_BLOCKLIST_TIMESTAMP);

            if (response.Length == 0)
            {
                throw new DigitalKeyException("No response");
            }

            // BitConverter reads the first four bytes in the machine's byte order. A reply of one
            // to three bytes makes it throw ArgumentException instead of DigitalKeyException.
            uint result = BitConverter.ToUInt32(response, 0);
            return result;
        }

        public Task UpdateBlacklist(string base64EncodedData)
        {
            // Convert.FromBase64String throws FormatException on malformed input before anything
            // is sent.
            byte[] payload = Convert.FromBase64String(base64EncodedData);
            return Protocol.Request(TyraLockProtocolCommand.CMD_CREATE_BLOCKLIST, payload);
        }

        public async Task<int> Login(int userId, int phoneId, int numberofAccesses)
        {
            uint timestamp = (uint) DateTimeHandler.GetUTCTime();
            // The payload is 13 bytes, with each int written least significant byte first: userId
            // in 0..3, phoneId in 4..7, the UTC timestamp in 8..11 and the access count in 12. For
            // example, userId 0x01020304 becomes 04 03 02 01, and 300 accesses keeps only its low
            // byte, 44.
            byte[] payload =
            {
                (byte) (userId & 0xFF),
                (byte) ((userId >> 8) & 0xFF),
                (byte) ((userId >> 16) & 0xFF),
                (byte) ((userId >> 24) & 0xFF),
                (byte) (phoneId & 0xFF),
                (byte) ((phoneId >> 8) & 0xFF),
                (byte) ((phoneId >> 16) & 0xFF),
                (byte) ((phoneId >> 24) & 0xFF),
                (byte) (timestamp & 0xFF),
                (byte) ((timestamp >> 8) & 0xFF),
                (byte) ((timestamp >> 16) & 0xFF),
                (byte) ((timestamp >> 24) & 0xFF),
                (byte) numberofAccesses
            };

            byte[] response = await Protocol.Request(TyraLockProtocolCommand.CMD_LOGIN, payload);

            // The lock must answer with exactly one byte, which is returned as 0..255; any other
            // length throws.
            if (response.Length == 1)
            {
                return response[0];
            }

            throw new DigitalKeyException("Invalid response!");
        }

        public Task Authenticate(string base64EncodedData)
        {
            byte[] payload = Convert.FromBase64String(base64EncodedData);
            return Protocol.Request(TyraLockProtocolCommand.CMD_AUTHENTICATE, payload);
        }

        public Task Lock()
        {
            // Lock and Unlock share one command and differ only in the payload byte, 0 here and 1
            // in Unlock.
            var payload = new byte[1] { 0 };
            return Protocol.Request(TyraLockProtocolCommand.CMD_CONTROL_LOCK, payload);
        }

        public Task Unlock()
        {
            var payload = new byte[1] { 1 };
            return Protocol.Request(TyraLockProtocolCommand.CMD_CONTROL_LOCK, payload);
        }

        public Task RegisterArrive()
        {
            // Uses the same command as RegisterLeave; the payload byte is 2 here and 3 there.
            var payload = new byte[1] { 2 };
            return Protocol.Request(TyraLockProtocolCommand.CMD_REGISTRATION, payload);
        }

        public Task RegisterLeave()
        {
            var payload = new byte[1] { 3 };
            return Protocol.Request(TyraLockProtocolCommand.CMD_REGISTRATION, payload);
        }

        public Task<byte[]> GetParameters()
        {
            return Protocol.Request(TyraLockProtocolCommand.CMD_GET_PARAMETERS);
        }

        public Task SetParameters(byte[] parameters)
        {
            return Protocol.Request(TyraLockProtocolCommand.CMD_SET_PARAMETERS, parameters);
        }

        public Task<byte[]> GetInformation()
        {
            return Protocol.Request(TyraLockProtocolCommand.CMD_GET_LOCK_DATA);
        }

        public Task<byte[]> GetProperties()
        {
            return Protocol.Request(TyraLockProtocolCommand.CMD_GET_PROPERTIES);
        }

        public Task<byte[]> GetLog(LogType log)
        {
            byte[] payload = { (byte)log };
            return Protocol.Request(TyraLockProtocolCommand.CMD_GET_LOG, payload);
        }

        public async Task<SoftwareVersion> GetBootloaderVersion()
        {
            byte[] response = await Protocol.Request(TyraLockProtocolCommand.CMD_GET_BOOTLOADER_VERSION);

            // At least three bytes are required before SoftwareVersion.Build reads from offset 0.
            if (response.Length < 3)
            {
                throw new DigitalKeyException("Invalid/no response!");
            }

            return SoftwareVersion.Build(response, 0, false);
        }

        public Task<byte[]> GetTestData()
        {
            var payload = new byte[1] { 0 };
            return Protocol.Request(TyraLockProtocolCommand.CMD_GET_TEST_DATA, payload);
        }

        public Task<byte[]> GetCounters()
        {
            return Protocol.Request(TyraLockProtocolCommand.CMD_GET_COUNTERS);
        }

        public async Task SetBootMode(TyraBootmode bootmode)
        {
            // Each boot mode maps to its own command, and any other enum value throws before
            // anything is sent.
            switch (bootmode)
            {
                case TyraBootmode.Classic:
                    await Protocol.Request(TyraLockProtocolCommand.CMD_BOOTLOAD);
                    break;
                case TyraBootmode.LE:
                    await Protocol.Request(TyraLockProtocolCommand.CMD_BOOTLOAD_BLE);
                    break;
                default:
                    throw new DigitalKeyException("Unsupported bootmode");
            }
        }

        public Task ReferenceDrive()
        {
            /*
             * If the product (test loader binary) is not compiled with a specific movement scale, 
             * ERROR_NOT_SUPPORTED will be returned.
             */
            return Protocol.Request(TyraLockProtocolCommand.CMD_DO_REFERENCE, new byte[] { 10 });
        }

        public Task FactoryReset()
        {
            return Protocol.Request(TyraLockProtocolCommand.CMD_FACTORY_RESET);
        }

        public Task Logout()
        {
            return Protocol.Request(TyraLockProtocolCommand.CMD_LOGOUT);
        }

        public async Task<B3fotaSyncState> B3fotaStartSync(int syncId, int size)
        {
            // The 8-byte payload holds the sync id in bytes 0..3 and the total size in 4..7, both
            // converted by ByteHelper.IntToByteArray.
            var payload = new byte[8];
            // The id is stored before the request is sent, so IsB3fotaSyncActive is true from here
            // on even if the request throws. A syncId of 0 leaves the sync inactive.
            B3fotaSyncId = syncId;

            // SyncId [0..3], 
            byte[] bytes = ByteHelper.IntToByteArray(syncId);
            Buffer.BlockCopy(bytes, 0, payload, 0, 4);

            // Total bytes to transfer [4..7]
            bytes = ByteHelper.IntToByteArray(size);
            Buffer.BlockCopy(bytes, 0, payload, 4, 4);

            byte[] response = await Protocol.Request(TyraLockProtocolCommand.CMD_B3FOTA_START_SYNC, payload, 20);

            if (response.Length < 2)
            {
                throw new DigitalKeyException("Invalid/no response!");
            }

            // The first reply byte is the lock's per-request buffer size, which is handed to every
            // later data request.
            B3fotaMaxBufferSize = response[0];

            // An unknown state byte falls back to NOT_STARTED instead of throwing.
            var state = EnumUtils.ParseEnum<B3fotaSyncState>(response[1], B3fotaSyncState.NOT_STARTED);

            return state;
        }

        public async Task<bool> B3fotaStopSync(int timeoutSeconds = 30)
        {
            // Returns true only when a sync was active, the transport was connected and an error
            // response followed within the timeout; every other path returns false.
            if (IsB3fotaSyncActive())
            {
                // Block any further requests
                B3fotaSyncId = 0;

                // Respond a failure (ERROR_INVALID_PARAM) on next pending request
                if (Protocol.Transport.Connected)
                {
                    Logger.Debug(DEBUG_TAG, "*** Waiting for incoming request to fail!");
                    // With the id cleared, the lock's next data request is refused with
                    // CMD_ERROR_NOT_FOUND, and answering it sets ResponseToIncomingRequestFail.
                    // WaitOne runs inside Task.Run so the blocking wait stays off the caller's
                    // thread.
                    bool timeout = await Task.Run(() => !ResponseToIncomingRequestFail.WaitOne(TimeSpan.FromSeconds(timeoutSeconds)));
                    if(timeout)
                    {
                        Logger.Warn(DEBUG_TAG, "B3FOTA timeout waiting for failing an incoming request");
                    }
                    else
                    {
                        Logger.Debug(DEBUG_TAG, "B3FOTA stopped successfully");
                        return true;
                    }
                }
                else
                {
                    Logger.Debug(DEBUG_TAG, "Not connected -- skip B3fotaStopSync on Transport level");
                }
            }
            else
            {
                Logger.Debug(DEBUG_TAG, "No active B3Fota -- skip B3fotaStopSync");
            }
            return false;
        }

        public bool IsB3fotaSyncActive()
        {
            // Zero means no sync. B3fotaStartSync sets the id, and B3fotaStopSync and a completed
            // transfer reset it.
            return B3fotaSyncId != 0;
        }

        public async Task B3fotaApplyFirmware(int syncId, FirmwareContentType contentType)
        {
            // The 5-byte payload holds the sync id in bytes 0..3, then a flag byte that is 1 only
            // for FirmwareContentType.BootloaderOnly and 0 for every other type.
            var payload = new byte[5];

            // SyncId
            byte[] bytes = ByteHelper.IntToByteArray(syncId);
            Buffer.BlockCopy(bytes, 0, payload, 0, 4);

            // Addional info about the FW
            payload[4] = (byte)(contentType == FirmwareContentType.BootloaderOnly ? 1 : 0);

            await Protocol.Request(TyraLockProtocolCommand.CMD_B3FOTA_APPLY_FIRMWARE, payload, 40);
        }

        public async Task<int> B3fotaGetStorageSize()
        {
            byte[] response = await Protocol.Request(TyraLockProtocolCommand.CMD_B3FOTA_GET_STORAGE_SIZE);
            
            // At least four bytes are required; the size is read from the first four with
            // ByteHelper.ByteArrayToInt.
            if (response is null || response.Length < 4)
            {
                throw new DigitalKeyException("Invalid/no response!");
            }
            else
            {
                return ByteHelper.ByteArrayToInt(response, 0);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removing the protocol handlers stops later traffic from reaching this instance,
                // and setting the callbacks to null drops the references to their subscribers.
                Protocol.OnReceivedAsync -= Protocol_OnReceivedAsync;
                Protocol.OnReceivedRequest -= Protocol_OnReceivedRequest;
                OnLockControlled = null;
                OnB3fotaRequestData = null;
                OnB3fotaTransferComplete = null;
                OnB3fotaError = null;
            }
            base.Dispose(disposing);
        }

        private void Protocol_OnReceivedAsync(object sender, TyraLockProtocolReceivedAsyncEventArgs e)
        {
            Logger.Debug(DEBUG_TAG, $"Received async (cmd:{e.Command.ToString()}, errorCode:{e.ErrorCode.ToString()})");
            // Only CMD_CONTROL_LOCK notifications are acted on; others are just logged. No args
            // are built when OnLockControlled is unassigned.
            switch (e.Command)
            {
                case TyraLockProtocolCommand.CMD_CONTROL_LOCK:
                    if (OnLockControlled != null)
                    {
                        var args = new LockControlledEventArgs();
                        args.Success = e.ErrorCode == TyraLockProtocolErrorCode.CMD_ERROR_NO_ERROR;
                        if(e.Payload.Length > 0)
                        {
                            Logger.Debug(DEBUG_TAG, "LockControlEvent contains extra Payload: {0}", () => { return new object[] { ByteHelper.ByteArrayToString(e.Payload) }; });
                            // Only a first payload byte of 4 marks the engine operation as failed.
                            // Any other value, or an empty payload, counts as success, whatever
                            // Success says.
                            if (e.Payload[0] == 4)
                            {
                                Logger.Debug(DEBUG_TAG, $"LockControlEvent Payload indicates operation failed: {e.Payload?[0].ToString()}");
                                args.LockEngineControlSuccessfull = false;
                            }
                            else
                            {
                                Logger.Debug(DEBUG_TAG, $"LockControlEvent Payload indicates operation was successfull: {e.Payload?[0].ToString()}");
                                args.LockEngineControlSuccessfull = true;
                            }
                        }
                        else
                        {
                            Logger.Debug(DEBUG_TAG, "LockControlEvent has no extra Payload, setting default args");
                            args.LockEngineControlSuccessfull = true;
                        }
                        OnLockControlled(this, args);
                    }
                    break;

            }
        }

        private void Protocol_OnReceivedRequest(object sender, TyraLockProtocolReceivedRequestEventArgs e)
        {
            Logger.Debug(DEBUG_TAG, $"Received request (cmd:{e.Command.ToString()})");
            // The work runs on the thread pool so the protocol event returns at once. Every
            // received request gets one Respond call; commands not handled below are answered with
            // NO_ERROR and an empty payload.
            Task.Run(async () =>
            {
                // Local stuff
                var errorCode = TyraLockProtocolErrorCode.CMD_ERROR_NO_ERROR;
                var outputData = new byte[0];

                switch (e.Command)
                {
                    case TyraLockProtocolCommand.CMD_B3FOTA_REQUEST_DATA:
                        Logger.Debug(DEBUG_TAG, $"B3FOTA just request data with nbr bytes: {e.Payload.Length.ToString()}");
                        // A data request is served only while a sync is active, its payload is
                        // exactly 8 bytes and a data handler is subscribed. Each failed check
                        // picks the error code sent back instead.
                        if (!IsB3fotaSyncActive())
                        {
                            Logger.Debug(DEBUG_TAG, "Ignored... no active B3FOTA sync");
                            errorCode = TyraLockProtocolErrorCode.CMD_ERROR_NOT_FOUND;
                        }
                        else if (e.Payload.Length != 8)
                        {
                            errorCode = TyraLockProtocolErrorCode.CMD_ERROR_INVALID_PARAM;
                        }
                        else if (OnB3fotaRequestData == null)
                        {
                            errorCode = TyraLockProtocolErrorCode.CMD_ERROR_NOT_FOUND;
                        }
                        else
                        {
                            var eventArgs = new B3FotaRequestDataEventArgs();

                            // Lock info: Bytes available
                            eventArgs.MaxNbrOfBytes = B3fotaMaxBufferSize;

                            // SyncId [0..3], other way around
                            eventArgs.SyncId = ByteHelper.ByteArrayToInt(e.Payload, 0);

                            // Offset [4..7], other way around
                            eventArgs.Offset = ByteHelper.ByteArrayToInt(e.Payload, 4);

                            Logger.Debug(DEBUG_TAG, $"... MaxNbrOfBytes; {eventArgs.MaxNbrOfBytes.ToString()}");
                            Logger.Debug(DEBUG_TAG, $"... SyncId; {eventArgs.SyncId.ToString()}");
                            Logger.Debug(DEBUG_TAG, $"... Offset; {eventArgs.Offset.ToString()}");

                            // Delegate to registered handler
                            try
                            {
                                // The handler's returned bytes become the response payload. If the
                                // handler throws, an empty payload goes back with
                                // CMD_ERROR_INVALID_PARAM.
                                outputData = OnB3fotaRequestData(this, eventArgs);
                            }
                            catch (Exception ex)
                            {
                                Logger.Warn(DEBUG_TAG, "B3FOTA data handler failed!", ex);
                                errorCode = TyraLockProtocolErrorCode.CMD_ERROR_INVALID_PARAM;
                            }
                        }
                        break;

                    case TyraLockProtocolCommand.CMD_B3FOTA_TRANSFER_COMPLETE:
                        Logger.Debug(DEBUG_TAG, "B3FOTA transfer complete");
                        // A transfer-complete request needs an active sync and a 5-byte payload: a
                        // result byte followed by a two-byte message.
                        if (!IsB3fotaSyncActive())
                        {
                            Logger.Debug(DEBUG_TAG, "Ignored... no active B3FOTA sync");
                            errorCode = TyraLockProtocolErrorCode.CMD_ERROR_NOT_FOUND;
                        }
                        else if (e.Payload.Length != 5)
                        {
                            errorCode = TyraLockProtocolErrorCode.CMD_ERROR_INVALID_PARAM;
                        }
                        break;
                }

                try
                {
                    Logger.Debug(DEBUG_TAG, "... responding with data");
                    // A failed send is reported through OnB3fotaError but leaves errorCode
                    // unchanged, so the branches below still run.
                    await Protocol.Respond(e.Command, errorCode, outputData);
                }
                catch(Exception ex)
                {
                    Logger.Warn(DEBUG_TAG, "Failed responding to B3FOTA data-request!", ex);
                    if (OnB3fotaError != null)
                    {
                        var args = new B3FotaErrorEventArgs();
                        args.SyncId = B3fotaSyncId;
                        args.ErrorCode = B3fotaErrorCode.REQUEST_DATA_RESPONSE_FAILED;
                        args.Exception = ex;
                        OnB3fotaError(this, args);
                    }
                }

                if (errorCode == TyraLockProtocolErrorCode.CMD_ERROR_NO_ERROR)
                {
                    // Callback for certain requests
                    switch (e.Command)
                    {
                        // Completion is reported only after a response without error. The sync id
                        // is copied into the args before it is reset to 0, and the reset happens
                        // only when a handler is subscribed.
                        case TyraLockProtocolCommand.CMD_B3FOTA_TRANSFER_COMPLETE:
                            if (OnB3fotaTransferComplete != null)
                            {
                                var args = new B3FotaTransferCompleteEventArgs();
                                args.SyncId = B3fotaSyncId;
                                // Result is the first payload byte, and Message is read from bytes
                                // 1..2.
                                args.Result = (B3fotaTransferCompleteResult)e.Payload[0];
                                args.Message = ByteHelper.ByteArrayToShort(e.Payload, 1);
                                B3fotaSyncId = 0;   // Restore, not connected anymore
                                OnB3fotaTransferComplete(this, args);
                            }
                            break;
                    }
                }
                else
                {
                    // Every error response, whichever check chose it, signals
                    // ResponseToIncomingRequestFail so a waiting B3fotaStopSync can return.
                    // OnB3fotaError then receives a BluetoothInvalidCommand exception.
                    Logger.Warn(DEBUG_TAG, $"Response was NOT success due to ErrorCode: {errorCode}");

                    // Let applied handlers know that failure was detected internally
                    ResponseToIncomingRequestFail.Set();
                    if (OnB3fotaError != null)
                    {
                        var args = new B3FotaErrorEventArgs();
                        args.SyncId = B3fotaSyncId;
                        args.ErrorCode = B3fotaErrorCode.REQUEST_DATA_RESPONSE_FAILED;
                        args.Exception = new DigitalKeyException(DigitalKeyErrorCode.BluetoothInvalidCommand);
                        OnB3fotaError(this, args);
                    }
                }
            });
        }
    }
}
