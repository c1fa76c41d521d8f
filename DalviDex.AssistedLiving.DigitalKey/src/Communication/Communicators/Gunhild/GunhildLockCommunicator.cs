/*
 * Wraps the Gunhild lock protocol as typed commands and turns the lock's unsolicited messages into
 * .NET events. Each command packs its arguments into a small byte payload and awaits
 * Protocol.Request, which returns the lock's reply bytes. The constructor subscribes to the
 * protocol's async notifications and incoming requests; Dispose removes those handlers and clears
 * the public events. Lock-control results come back as async notifications and are raised as
 * LockControlledFinished or LockUnlocked. Requests sent by the lock are answered on the thread
 * pool with an empty success reply. EnableSmpService pairs a request with a wait on the
 * transport's ServicesChanged event through an AutoResetEvent.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using SharedCore.Helpers;
using SharedCore.Logging;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Extensions;
using DalviDex.AssistedLiving.DigitalKey.Communication.Transports;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.Gunhild;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Communicators.Gunhild
{
    /// <summary>
    /// Communicator for using in the Gunhild lock
    /// </summary>
    internal class GunhildLockCommunicator : AbstractCommunicator<GunhildLockProtocol>
    {
        //// Members
        private readonly string DEBUG_TAG;
        /// <summary>
        /// Set by Transport_ServicesChanged and awaited by EnableSmpService; being auto-reset, it
        /// releases one wait and then resets itself.
        /// </summary>
        private readonly AutoResetEvent servicesHasChanged;
        /// <summary>
        /// Set by Protocol_OnReceivedRequest when the reply it sent carried an error code.
        /// </summary>
        private readonly AutoResetEvent responseToIncomingRequestFail;

        /// <summary>
        /// Lock is UNLOCKING
        /// </summary>
        internal event EventHandler<LockControlledEventArgs> LockUnlocked;

        /// <summary>
        /// Lock is LOCKING or UNLOCKING
        /// </summary>
        internal event EventHandler<LockControlledFinishedEventArgs> LockControlledFinished;

        #region Constructor

        /// <summary>
        /// The base constructor runs first, so Id is already available when DEBUG_TAG is built.
        /// Both protocol handlers are attached here so that notifications from the very first
        /// request are caught.
        /// </summary>
        public GunhildLockCommunicator(BleCentralSessionTransport transport) : base(new GunhildLockProtocol(transport))
        {
            DEBUG_TAG = $"{Id} - {nameof(GunhildLockCommunicator)}";
            Protocol.OnReceivedAsync += Protocol_OnReceivedAsync;
            Protocol.OnReceivedRequest += Protocol_OnReceivedRequest;

            servicesHasChanged = new AutoResetEvent(false);
            responseToIncomingRequestFail = new AutoResetEvent(false);
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Removes the protocol subscriptions so the protocol cannot call back into a disposed
        /// communicator. Nulling the events drops every external subscriber at once.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                LockUnlocked = null;
                LockControlledFinished = null;
                Protocol.OnReceivedAsync -= Protocol_OnReceivedAsync;
                Protocol.OnReceivedRequest -= Protocol_OnReceivedRequest;
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Cleanup

        public override Task<bool> Cleanup(bool forced = false)
        {
            return base.Cleanup(forced);
        }

        #endregion

        #region Commands

        /// <summary>
        /// Returns the single status byte of the reply as 0..255, and throws DigitalKeyException if
        /// the reply has any other length.
        /// </summary>
        public async Task<int> Login(int userId, int phoneId, int numberofAccesses)
        {
            // Seconds since the Unix epoch in UTC, truncated to 32 bits.
            uint unixtime = (uint)DateTimeHandler.GetUTCTime();

            // Builds a 14-byte little-endian payload. For example, userId 0x01020304 becomes bytes
            // 04 03 02 01. numberofAccesses keeps only its low 8 bits, so 300 is sent as 44. Byte
            // 13 is always 0.
            byte[] data = new byte[]
            {
                (byte)((userId >> 0) & 0xFF),        /* Byte 0, bit 7..0 */
                (byte)((userId >> 8) & 0xFF),        /* Byte 1, bit 15.. 8 */
                (byte)((userId >> 16) & 0xFF),        /* Byte 2, bit 23..16 */
                (byte)((userId >> 24) & 0xFF),       /* Byte 3, bit 31..24 */

                (byte)((phoneId >> 0) & 0xFF),        /* Byte 4, bit 7..0 */
                (byte)((phoneId >> 8) & 0xFF),        /* Byte 5, bit 15.. 8 */
                (byte)((phoneId >> 16) & 0xFF),       /* Byte 6, bit 23..16 */
                (byte)((phoneId >> 24) & 0xFF),       /* Byte 7, bit 31..24 */

                (byte)((unixtime >> 0) & 0xFF),        /* Byte 8, bit 7..0 */
                (byte)((unixtime >> 8) & 0xFF),        /* Byte 9, bit 15.. 8 */
                (byte)((unixtime >> 16) & 0xFF),       /* Byte 10, bit 23..16 */
                (byte)((unixtime >> 24) & 0xFF),       /* Byte 11, bit 31..24 */

                (byte)numberofAccesses,                /* Byte 12 */

                0,                           /* Byte 13 */
            };

            byte[] response = await Protocol.Request(GunhildLockProtocolCommand.CMD_LOGIN, data);

            if (response.Length == 1)
            {
                return response[0];
            }
            else
            {
                throw new Exceptions.DigitalKeyException("Invalid response!");
            }
        }

        /// <summary>
        /// The base64 text is decoded here, so malformed input throws FormatException before
        /// anything is sent.
        /// </summary>
        public Task Authenticate(string base64EncodedData)
        {
            var data = Convert.FromBase64String(base64EncodedData);
            return Protocol.Request(GunhildLockProtocolCommand.CMD_AUTHENTICATE, data);
        }

        /// <summary>
        /// CMD_CONTROL_LOCK selects its action with the first payload byte: 0 locks, 1 unlocks, 2
        /// registers an arrival and 3 registers a leave. The second byte is always 0.
        /// </summary>
        public Task Lock()
        {
            byte[] data = new byte[2];
            return Protocol.Request(GunhildLockProtocolCommand.CMD_CONTROL_LOCK, data);
        }

        public Task Unlock()
        {
            byte[] data = new byte[] {
                0x01,                       /* Byte 0 */
                0                           /* Byte 1 */
            };

            return Protocol.Request(GunhildLockProtocolCommand.CMD_CONTROL_LOCK, data);
        }

        public Task RegisterArrive()
        {
            byte[] data = new byte[] {
                0x02,                       /* Command 2 */
                0                           /* Reserved byte */
            };

            return Protocol.Request(GunhildLockProtocolCommand.CMD_CONTROL_LOCK, data);
        }

        public Task RegisterLeave()
        {
            byte[] data = new byte[] {
                0x03,                       /* Command 3 */
                0                           /* Reserved byte */
            };

            return Protocol.Request(GunhildLockProtocolCommand.CMD_CONTROL_LOCK, data);
        }

        /// <summary>
        /// Trigger the lock to start advertising again, this time as a DFU-service
        /// </summary>
        public async Task EnableSmpService()
        {
            // The handler is attached before the request is sent. A ServicesChanged event that
            // fires while the request is still in flight then still sets the event, and the wait
            // below returns at once.
            Protocol.Transport.ServicesChanged += Transport_ServicesChanged;

            //Alert the lock so it's ready to disconnect
            await Protocol.Request(GunhildLockProtocolCommand.CMD_ENABLE_DFU);

            //Wait for servicesChanged to trigger
            try
            {
                // WaitOne blocks, so it runs on a pool thread. The lambda returns true only when
                // the 2000 ms wait expires without a signal.
                var timeout = await Task.Run(() =>
                {
                    Logger.Debug(DEBUG_TAG, $"Waiting for ServicesChanged...");
                    return !servicesHasChanged.WaitOne(2000);
                });
                // A timeout is only logged and the method still completes normally, so callers
                // cannot tell it apart from success.
                if (timeout)
                {
                    Logger.Warn(DEBUG_TAG, $"Waiting for ServicesChanged timed out!");
                }
            }
            finally
            {
                // Detached in finally so that a failed request or wait leaves no stale handler on
                // the transport.
                Protocol.Transport.ServicesChanged -= Transport_ServicesChanged;
            }
        }

        public Task<byte[]> GetCounters()
        {
            return Protocol.Request(GunhildLockProtocolCommand.CMD_GET_COUNTERS);
        }

        public Task<byte[]> GetLockInformation()
        {
            return Protocol.Request(GunhildLockProtocolCommand.CMD_GET_LOCK_INFORMATION);
        }

        /// <summary>
        /// Uses the log-data command with offset 0, count 0 and mode byte 0. The reply is converted
        /// to an int, which the method's return type presents as log information.
        /// </summary>
        public async Task<int> GetLogInfo()
        {
            List<byte> sendData = new List<byte>();
            sendData.AddRange(ByteHelper.IntToByteArray(0));
            sendData.AddRange(ByteHelper.IntToByteArray(0));
            sendData.Add(0x00);
            sendData.Add(0x00);

            byte[] recieveData = await Protocol.Request(GunhildLockProtocolCommand.CMD_GET_LOG_DATA, sendData.ToArray());

            return recieveData.ByteArrayToInt();
        }

        public Task<byte[]> GetLogData(int recordOffset, int recordCount)
        {

            List<byte> sendData = new List<byte>();
            sendData.AddRange(ByteHelper.IntToByteArray(recordOffset));
            sendData.AddRange(ByteHelper.IntToByteArray(recordCount));
            // Mode byte 1 asks for records, unlike the 0 in GetLogInfo. The second byte is always
            // 0.
            sendData.Add(0x01);
            sendData.Add(0x00);

            return Protocol.Request(GunhildLockProtocolCommand.CMD_GET_LOG_DATA, sendData.ToArray());
        }

        public Task<byte[]> SetUsbInterfaceState(bool enabled)
        {
            List<byte> sendData = new List<byte>
            {
                (byte)(enabled ? 1 : 0),
                0x00
            };

            return Protocol.Request(GunhildLockProtocolCommand.CMD_SET_USB_OPTION, sendData.ToArray());
        }

        public Task<byte[]> GetSettings()
        {
            return Protocol.Request(GunhildLockProtocolCommand.CMD_GET_SETTINGS);
        }

        /// <summary>
        /// BitConverter uses the machine's byte order, which is little-endian on common platforms.
        /// The payload is 4 bytes: a 2-byte index followed by a 2-byte value.
        /// </summary>
        public Task SetSettings(UInt16 index, Int16 value)
        {
            var data = new List<byte>();
            data.AddRange(BitConverter.GetBytes(index));
            data.AddRange(BitConverter.GetBytes(value));
            return Protocol.Request(GunhildLockProtocolCommand.CMD_SET_SETTING, data.ToArray());
        }

        public Task Logout()
        {
            return Protocol.Request(GunhildLockProtocolCommand.CMD_LOGOUT);
        }
        #endregion

        #region Event-handling

        private void Protocol_OnReceivedAsync(object sender, GunhildLockProtocolReceivedAsyncEventArgs e)
        {
            Logger.Debug(DEBUG_TAG, $"Received async (cmd:{e.Command.ToString()}, errorCode:{e.ErrorCode.ToString()})");
            // Only the two lock-control commands are turned into events; every other async command
            // is logged and dropped.
            switch (e.Command)
            {
                case GunhildLockProtocolCommand.CMD_CONTROL_LOCK:
                    // The event args, including the parsed lock information, are built only when
                    // someone is subscribed.
                    if (LockControlledFinished != null)
                    {
                        var eventArgs = new LockControlledFinishedEventArgs(new GunhildLockInformation(e.Payload));
                        switch (e.ErrorCode)
                        {
                            // A bad battery sets both BadBattery and a failure. Timeout and motor
                            // errors are plain failures. Any other error code falls to the default
                            // branch and is reported as success.
                            case GunhildLockProtocolErrorCode.CMD_ERROR_NO_ERROR:
                                eventArgs.Success = true;
                                break;

                            case GunhildLockProtocolErrorCode.CMD_ERROR_BAD_BATTERY:
                                eventArgs.BadBattery = true;
                                eventArgs.Success = false;
                                break;

                            case GunhildLockProtocolErrorCode.CMD_ERROR_TIMEOUT:
                            case GunhildLockProtocolErrorCode.CMD_MOTOR_ERROR:
                                eventArgs.Success = false;
                                break;

                            default:
                                //Report as success to get user engaged.
                                eventArgs.Success = true;
                                break;
                        }
                        LockControlledFinished(this, eventArgs);
                    }
                    break;

                case GunhildLockProtocolCommand.CMD_CONTROL_LOCK_UNLOCKED:
                    // Success is true only for CMD_ERROR_NO_ERROR; every other code raises the
                    // event with Success false.
                    LockUnlocked?.Invoke(this, new LockControlledEventArgs { Success = e.ErrorCode == GunhildLockProtocolErrorCode.CMD_ERROR_NO_ERROR });
                    break;

                default:
                    break;
            }
        }

        private void Protocol_OnReceivedRequest(object sender, GunhildLockProtocolReceivedRequestEventArgs e)
        {
            Logger.Debug(DEBUG_TAG, $"Received request (cmd:{e.Command.ToString()})");
            //Wrapped in Task.Run since no other methods in CentralCommunicator are awaiting the response to this request.
            Task.Run(async () =>
            {
                // Every command currently gets an empty payload with CMD_ERROR_NO_ERROR.
                GunhildLockProtocolErrorCode errorCode = GunhildLockProtocolErrorCode.CMD_ERROR_NO_ERROR;
                byte[] responseData = new byte[0];

                switch (e.Command)
                {
                    default:
                        //No command specific behaviour needed, just reply with success
                        errorCode = GunhildLockProtocolErrorCode.CMD_ERROR_NO_ERROR;
                        responseData = new byte[0];
                        break;
                }

                // A failed reply is logged and swallowed. Exceptions inside this fire-and-forget
                // task would otherwise go unobserved.
                try
                {
                    Logger.Debug(DEBUG_TAG, $"... responding with data");
                    await Protocol.Respond(e.Command, errorCode, responseData);
                }
                catch (Exception ex)
                {
                    Logger.Warn(DEBUG_TAG, $"Failed responding to data-request!", ex);
                }

                if (errorCode != GunhildLockProtocolErrorCode.CMD_ERROR_NO_ERROR)
                {
                    Logger.Warn(DEBUG_TAG, $"Response was NOT success due to ErrorCode: {errorCode}");
                    responseToIncomingRequestFail.Set();
                }
            });
        }

        #endregion

        #region Support-methods

        private void Transport_ServicesChanged(object sender, EventArgs e)
        {
            servicesHasChanged.Set();
        }

        #endregion
    }

    /// <summary>
    /// Success can be set only inside this assembly, so subscribers can read it but not change it.
    /// </summary>
    internal class LockControlledEventArgs : EventArgs
    {
        public bool Success { get; internal set; }
        public LockControlledEventArgs()
        {
        }
    }

    /// <summary>
    /// Carries the lock information parsed from the notification payload, plus the bad-battery
    /// flag.
    /// </summary>
    internal sealed class LockControlledFinishedEventArgs : LockControlledEventArgs
    {
        public bool BadBattery { get; internal set; }
        public GunhildLockInformation LockInformation { get; }
        public LockControlledFinishedEventArgs(GunhildLockInformation lockInformation)
        {
            LockInformation = lockInformation;
        }
    }
}
