/*
 * Runs an authenticated conversation with a Harald lock over the communicator that the base
 * session provides. Execute calls the pre-authentication hook and then logs in with the current
 * user id and the device Bluetooth address. If that login is refused, it gets a passthru (online
 * from the server, otherwise a stored offline one) and writes it to the lock before continuing.
 * Subclasses supply the three hooks: the authenticated hook runs after login or passthru, and the
 * post hook runs only after Logout when SkipLogout is false. Subclasses pass the shared
 * passthruIsUsed flag to GetKeyFileForLock, which picks a cached or downloaded key file, or builds
 * a default one when the lock holds a zero list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Server;
using Newtonsoft.Json;
using DalviDex.AssistedLiving.DigitalKey.Server.Response;
using SharedCore.Logging;
using DalviDex.AssistedLiving.DigitalKey.Server.Request;
using SharedCore.Exceptions;
using System.Linq;
using DalviDex.AssistedLiving.DigitalKey.Model.Reports;
using DalviDex.Bluetooth.Interfaces;
using DalviDex.Bluetooth.Transport;
using System.Text;
using DalviDex.AssistedLiving.DigitalKey.Communication.Communicators;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols;
using SharedCore.Settings;
using SharedCore.Settings.Model;
using SharedCore.Analytics;
using System.Security.Cryptography;
using SharedCore.Server;
using DalviDex.AssistedLiving.Settings;
using Resources = SharedResources.Resources;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions.Harald
{
    /// <summary>
    /// Template for sessions that must authenticate before talking to the lock; derived classes
    /// implement the three Execute*Session hooks, and Execute calls them in a fixed order.
    /// </summary>
    internal abstract class AbstractAuthenticatedHaraldLockSession : AbstractHaraldLockSession
    {
        /// <summary>
        /// Set in the constructor to include the lock id, so every log line of this session carries
        /// it.
        /// </summary>
        private readonly string DEBUG_TAG;

        /// <summary>
        /// Becomes true only after a passthru response has been written to the lock in Execute.
        /// Subclasses pass it to GetKeyFileForLock to force an online key file download, and the
        /// catch in Execute uses it to choose the MissingAccess detail code.
        /// </summary>
        protected bool passthruIsUsed;

        /// <summary>

        /// Whether or not the lock should force a keyfile download & check

        /// If set to true, a download of the keyfile will occur - comparing with the version inside the lock and updating the lock as required.

        /// </summary>

        public bool ForceKeyfileDownload { get; set; }

        /// <summary>
        /// Supplies CurrentUserId for the Login call in Execute.
        /// </summary>
        protected readonly IAssistedLivingAuthorization resourceAuthorization;

        protected abstract Task ExecutePreAuthenticatedSession();

        protected abstract Task ExecuteAuthenticatedSession();

        protected abstract Task ExecutePostAuthenticatedSession();

        /// <summary>
        /// When true, Execute skips both Communicator.Logout and ExecutePostAuthenticatedSession;
        /// the constructor starts it as false.
        /// </summary>
        protected bool SkipLogout { get; set; }

        internal AbstractAuthenticatedHaraldLockSession(AbstractTransport transport, string lockId, IAssistedLivingAuthorization authorization, ISettingsManager settings, IAnalytics analytics, ModelManager model, ServerConnection server, IConnectionStatusManager connectionStatus, IBluetoothManager bluetoothManager) : base(transport, lockId, settings, analytics, model, server, connectionStatus, bluetoothManager)
        {
            DEBUG_TAG = $"{lockId} - AbstractAuthenticatedHaraldLockSession";

            Logger.Debug(DEBUG_TAG, "Created!");

            this.resourceAuthorization = authorization;
            SkipLogout = false;
        }

        /// <summary>
        /// Returns true when every step completes, and any failure surfaces as an exception rather
        /// than false. The pre-authentication hook runs before any login attempt, so it talks to a
        /// lock that has not been authenticated yet.
        /// </summary>
        protected override async Task<bool> Execute()
        {
            Logger.Info(DEBUG_TAG, "Executing!");


            await ExecutePreAuthenticatedSession();

            UpdateSessionStatus(Resources.SharedResource.Authenticating);

            // The login identifies the user by id and this device by its stored Bluetooth address;
            // a false result, not an exception, is what triggers the passthru fallback.
            var success = await Communicator.Login(resourceAuthorization.CurrentUserId, settingsManager.GetCoreSetting<string>(AssistedLivingSettingTypes.DeviceBluetoothAddress));

            if (!success)
            {
                // Declared outside the try so the catch can read IsOfflinePassthru when it picks
                // the error detail.
                Passthru needsPassthruForLock = null;

                try
                {
                    Logger.Info(DEBUG_TAG, $"Trying with Passthru for LockId: {RenritoObjectId}");

                    UpdateSessionStatus(Resources.SharedResource.TextMissingAccessUsingPassthru);

                    byte[] heraldChallenge = await Communicator.GetPassthruChallengeFromLock();

                    // The raw challenge bytes are Base64-encoded and then passed through
                    // Uri.EscapeDataString, so characters such as '+', '/' and '=' are
                    // percent-encoded before GetPassthruForLock sends them.
                    string challengeBase64 = Convert.ToBase64String(heraldChallenge);
                    string escapedChallengeCode = Uri.EscapeDataString(challengeBase64);

                    needsPassthruForLock = await GetPassthruForLock(RenritoObjectId, escapedChallengeCode);

                    // GetPassthruForLock returns null only when the online request failed and no
                    // offline passthru is stored; that case is turned into an exception so it
                    // lands in the catch below with the other failures.
                    if (needsPassthruForLock == null)
                    {
                        throw new DigitalKeyException(DigitalKeyErrorCode.NoAvaiblePassthru);
                    }

                    // After the response is written there is no second Login call; control falls
                    // through to ExecuteAuthenticatedSession just as it does after a successful
                    // login.
                    await Communicator.WritePassthruResponseToLock(needsPassthruForLock.PassthruCode);

                    passthruIsUsed = true;

                    // The report type records whether the passthru came from the server or from
                    // local storage.
                    if (needsPassthruForLock.IsOfflinePassthru)
                    {
                        CreateLockReport(new Model.Reports.OfflinePassthruUsedLockReport { LockId = RenritoObjectId });
                    }
                    else
                    {
                        CreateLockReport(new Model.Reports.PassthruUsedLockReport { LockId = RenritoObjectId });
                    }
                }
                catch (Exception ex)
                {
                    
                    // Every failure in the passthru path ends here, including the null case above.
                    // It is tracked with the lock's software version, logged and rethrown as
                    // MissingAccess, so the session stops before the authenticated hook runs.
                    var lockObject = await GetLockObject();
                    analyticsManager.TrackEvent("Failed using Passthru", new Dictionary<string, string> {
                        { "SoftwareVersion", lockObject.SoftwareVersion.ToString() }
                    });

                    UpdateSessionStatus(Resources.SharedResource.TextMissingAccessDisconnecting);

                    Logger.Error(DEBUG_TAG, $"Login against LockId {RenritoObjectId} failed, due to {ex.Message} ", ex);
                    // Detail code is 1 when passthruIsUsed is false, otherwise 2 for an offline
                    // passthru and 3 for an online one. '??' binds tighter than '?:', so a null
                    // passthru counts as not offline and yields 3. Because the flag becomes true
                    // only after the write succeeds, a failure while fetching or writing gives 1,
                    // provided the flag was still false when the attempt began.
                    throw new DigitalKeyException(DigitalKeyErrorCode.MissingAccess, passthruIsUsed ? (needsPassthruForLock?.IsOfflinePassthru ?? false ? 2 : 3) : 1);
                }
            }

            await ExecuteAuthenticatedSession();

            UpdateSessionStatus(Resources.SharedResource.Finalizing);

            // Logout and the post hook are skipped together, so a subclass that sets SkipLogout
            // also loses its post-authenticated step.
            if (!SkipLogout)
            {
                await Communicator.Logout();

                await ExecutePostAuthenticatedSession();
            }
            
            return true;
        }

      
        
        /// <summary>

        /// Obtains a Keyfile for a lock and returns it for usage or return null if there is none.

        /// </summary>

        /// <param name="lockId">The ObjectId of the lock</param>

        /// <param name="passthruIsUsed">Whether or not a passthru was used prior to this call (A passthru will try to force a keyfile download online!)</param>

        /// <param name="zeroListInLock">Whether or not a zero-list (totally empty aka never been allocated) was in the lock</param>

        /// <returns>A keyfile object</returns>

        protected async Task<KeyFile> GetKeyFileForLock(string lockId, bool passthruIsUsed, bool zeroListInLock, byte[] lockFirmwareVersion)
        {
            // The cached key file is the fallback: it is used unchanged when no download is
            // triggered, or when the download fails or returns null.
            var keyfile = await modelManager.GetKeyFileByObjectId(lockId);

            if (keyfile != null)
            {
                Logger.Info(DEBUG_TAG, "Keyfile found in cache");
            }

            // A download is attempted only when a passthru was used, the lock reports a zero list,
            // or ForceKeyfileDownload is set; otherwise only the cache is consulted.
            if (passthruIsUsed || zeroListInLock || ForceKeyfileDownload)
            {
                try
                {
                    UpdateSessionStatus(Resources.SharedResource.TextGettingAccessListFromServer);

                    Logger.Info(DEBUG_TAG, $"Trying to download keyfile for LockId {lockId} online. Since PassthruUsed: {passthruIsUsed} ZeroListInLock: {zeroListInLock}");

                    // Not being connected is raised as an exception, so it follows the same
                    // log-and-continue path as a failed request.
                    var conState = await this.connectionStatusManager.GetConnectionStatus<ServerConnection>(true);

                    if (conState != ServerConnectionState.Connected)
                    {
                        throw new SharedCoreException(SharedCoreErrorCode.ServerConnectionUnavailable);
                    }

                    var fileFromServer = await serverConnection.GetKeyFile(lockId);

                    if (fileFromServer != null)
                    {
                        // A downloaded file replaces the cached one before it is checked, so it
                        // stays stored even if it later proves too small or the session fails.
                        await modelManager.StoreKeyFile(fileFromServer);
                        keyfile = fileFromServer;
                    }
                }
                catch (Exception ex)
                {
                    // Download errors are swallowed after logging, and the method continues with
                    // whatever the cache held.
                    Logger.Error(DEBUG_TAG, $"Failed to get keyfile for LockId {lockId} online, Because: {ex.Message}", ex);
                }
            }

            if (keyfile != null)
            {
                var keyFileBytes = Convert.FromBase64String(keyfile.Content);
                // Content of 32 decoded bytes or fewer counts as empty. For example, 24 bytes is
                // treated as a zero list, while the 34-byte default from CreateDefaultKeyFile
                // passes.
                var keyFileLargeEnough = keyFileBytes.Length > 32;

                if (keyFileLargeEnough)
                {
                    Logger.Info(DEBUG_TAG, "Keyfile has proper size");
                    return keyfile;
                }
                else
                {
                    var lockObject = await GetLockObject();
                    analyticsManager.TrackEvent("ZeroList KeyFile from Backend detected", new Dictionary<string, string> {
                        { "SoftwareVersion", lockObject.SoftwareVersion.ToString() }
                    });

                    // An undersized file is replaced by a default only when the lock itself is
                    // empty; a lock that already holds a list is left alone, because null is
                    // returned.
                    if (zeroListInLock)
                    {
                        Logger.Info(DEBUG_TAG, "Keyfile not large enough and ZeroList in Lock. Replacing with default KeyFile");

                        var defaultKeyFile = await CreateDefaultKeyFile(lockId, lockFirmwareVersion);

                        return defaultKeyFile;
                    }

                    Logger.Info(DEBUG_TAG, "Keyfile not large enough, but already has a proper Keyfile. Let keep it. Returning no Keyfile");

                    return null;
                }
            }
            else
            {
                // Without any key file the same rule applies: a default is built only for a
                // zero-list lock, and null tells the caller there is nothing to install.
                if (zeroListInLock)
                {
                    Logger.Info(DEBUG_TAG, "No Keyfile available. But ZeroList in Lock. Replacing with default KeyFile");

                    var defaultKeyFile = await CreateDefaultKeyFile(lockId, lockFirmwareVersion);

                    return defaultKeyFile;
                }

                Logger.Info(DEBUG_TAG, "No Keyfile available. And Lock contains Keyfile, lets keep it that way. Returning no KeyFile ");

                return null;
            }
        }

        /// <summary>

        /// Creates a new, well-formatted, default content for zero-list locks.

        /// </summary>

        /// <param name="lockId">The object id of the lock (used when creating the keyfile locally)</param>

        /// <returns>An empty keyfile in the correct format</returns>

        private async Task<KeyFile> CreateDefaultKeyFile(string lockId, byte[] lockFirmwareVersion)
        {

            // Expects lockFirmwareVersion to hold at least two bytes, read as major and minor.
            Logger.Info(DEBUG_TAG, "Preparing default keyfile to replace ZeroList");

            // Four table members are written, and the same count goes into the header byte marked
            // #DevicesInKeyFile.
            int deviceInKeyFile = 4;
            // Format 0x06 is the default; only the firmware check below lowers it.
            byte keyFileFormat = 0x06;


            // Majors 0x02, 0x04 and 0x05 with a minor below 0x1E (30) get format 0x04. For
            // example, firmware 2.29 gets 0x04, while 2.30, 3.10 and 4.30 keep 0x06.
            if (lockFirmwareVersion[0] == 0x02 || lockFirmwareVersion[0] == 0x04 || lockFirmwareVersion[0] == 0x05)
            {
                if (lockFirmwareVersion[1] < 0x1E)
                {
                    keyFileFormat = 0x04;

                    var lockObject = await GetLockObject();
                    analyticsManager.TrackEvent("Out-of-date lock detected, DataVersion 0x04, when preparing default keyfile", new Dictionary<string, string> {
                        { "SoftwareVersion", lockObject.SoftwareVersion.ToString() }
                    });
                }
            }



            List<byte> keyFileBytes = new List<byte>
            {
                keyFileFormat, //KeyFileFormat [? 04,05,06]
                0x13, //KeyFileSize
                0x05, //ChallengeID
                0x0A, //AlgoCB
                0x0B, //AlgoR
                0x0C, //AlgoH
                (byte)deviceInKeyFile, //#DevicesInKeyFile
                0x00, //xReserved
                0x01, //Version
                0x00 //ValidPeriod
            };

            // A cryptographic generator supplies the member bytes, so each default file gets
            // unpredictable member entries.
            RandomNumberGenerator rngCsp = RandomNumberGenerator.Create();

            for (int i = 0; i < deviceInKeyFile; i++) //For total amount of table-members
            {
                // Each member is six bytes: a leading 0xFF followed by five random bytes. Format
                // 0x04 appends two more 0xFF bytes, so the file totals 10 + 4 × 6 = 34 bytes for
                // 0x06 and 10 + 4 × 8 = 42 bytes for 0x04.
                var member = new byte[6]
                {
                    0xFF,
                    0x00,0x00,0x00,0x00,0x00
                };

                // Offset 1 and count 5 leave the leading 0xFF untouched.
                rngCsp.GetBytes(member, 1, member.Length - 1);

                keyFileBytes.AddRange(member);


                if (keyFileFormat == 0x04)
                {
                    keyFileBytes.AddRange(new byte[] { 0xff, 0xff }); // Add 2 ExtMemberField bytes (0xFF), only applicable to Format 0x04
                }

             }


            // The file is only built in memory and never stored here; its Version of 1 is what the
            // control session compares against the lock's header.
            KeyFile keyFile = new KeyFile
            {
                ObjectId = "1",
                LockId = lockId,
                Version = 1,
                Content = Convert.ToBase64String(keyFileBytes.ToArray())
            };

            return keyFile;
        
        }

        /// <summary>

        /// Attempts to obtain a passthru for a lock, online first and otherwise from a stored offline passthru.

        /// </summary>

        /// <param name="LockId">The ObjectId of the lock</param>

        /// <param name="escapedChallengeCode">The challenge code to obtain a passthru with.</param>

        /// <returns>A passthru ready for the current lock or null - meaning no passthru was available</returns>

        private async Task<Passthru> GetPassthruForLock(string LockId, string escapedChallengeCode)
        {
            // The online path is tried first; any exception in it, including a missing connection,
            // falls through to the offline lookup instead of propagating.
            try
            {
                UpdateSessionStatus(Resources.SharedResource.TextGettingOnlinePassthru);

                var conState = await this.connectionStatusManager.GetConnectionStatus<ServerConnection>(true);

                if (conState != ServerConnectionState.Connected)
                {
                    throw new SharedCoreException(SharedCoreErrorCode.ServerConnectionUnavailable);
                }

                // The server's Base64 passthru is decoded into raw bytes, which Execute writes to
                // the lock unchanged.
                JsonPassThruResponse passThru = await serverConnection.GetPassthru(LockId, escapedChallengeCode);

                var passthrudata = new Passthru() {
                    PassthruCode = Convert.FromBase64String(passThru.Passthru),

                    IsOfflinePassthru = false
                };

                return passthrudata;
            }
            catch (Exception ex)
            {
                Logger.Error(DEBUG_TAG, $"Failed to get Passthru for LockId {LockId} online, Because: {ex.Message}", ex);

                analyticsManager.TrackEvent("PassthruOnline failed", new Dictionary<string, string> {
                       { "Reson", ex.Message }
                });
            }

            Logger.Debug(DEBUG_TAG, $"Checking if OfflinePassthru exists for LockId {LockId}");

            // A stored offline passthru is used as it is; its Content is Base64 like the online
            // one.
            var pt = await modelManager.GetOfflinePassthruByObjectId(LockId);

            if (pt != null)
            {
                Logger.Debug(DEBUG_TAG, $"Found OfflinePassthru for LockId {LockId} using it");

                var lockObject = await GetLockObject();
                analyticsManager.TrackEvent("Attempting to use Offline Passthru", new Dictionary<string, string> {
                       { "SoftwareVersion", lockObject.SoftwareVersion.ToString() }
                });

                return new Passthru { PassthruCode = Convert.FromBase64String(pt.Content), IsOfflinePassthru = true };
            }

            // Null means neither source produced a passthru, and Execute turns it into
            // NoAvaiblePassthru.
            return null;
        }



    }
}
