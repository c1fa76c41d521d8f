/*
 * Session that sends a single lock or unlock command to a lock through the inherited
 * AugustLockCommunicator. The constructor stores the requested control type and the object
 * holder's id and type. Execute reads the control type, awaits the matching communicator call and
 * reports success.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Analytics;
using SharedCore.Logging;
using SharedCore.Settings;
using DalviDex.AssistedLiving.DigitalKey.Communication.Communicators;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.Model;
using ModelManager = DalviDex.AssistedLiving.DigitalKey.Model.ModelManager;
using DalviDex.Bluetooth.Interfaces;

namespace DalviDex.AssistedLiving.DigitalKey.Sessions
{
    internal class AugustLockControlSession : AbstractAugustLockSession
    {
        readonly string DEBUG_TAG = nameof(AugustLockControlSession);
        readonly AugustLockControlType LockControl;
        string ObjectHolderId { get; set; }
        RenritoObjectHolderType ObjectHolderType { get; set; }

        internal AugustLockControlSession(string lockId, string objectHolderId, RenritoObjectHolderType objectHolderType, AugustLockControlType lockControl, ISettingsManager settings, IAnalytics analytics, ModelManager model, IBluetoothManager bluetoothManager) : base(lockId, settings, analytics, model, bluetoothManager)
        {
            Logger.Debug(DEBUG_TAG, "Created!");
            LockControl = lockControl;
            ObjectHolderId = objectHolderId;
            ObjectHolderType = objectHolderType;
        }

        /// <summary>
        /// Any exception from the communicator call propagates out of Execute, so true is returned
        /// only when the awaited call completes.
        /// </summary>
        protected override async Task<bool> Execute()
        {
            Logger.Debug(DEBUG_TAG, $"{nameof(Execute)}!");

            // A control value other than Lock or Unlock matches no case, sends nothing, and still
            // reaches the true result below.
            switch (LockControl)
            {
                case AugustLockControlType.Lock:
                    await Communicator.Lock("identifier");
                    break;
                case AugustLockControlType.Unlock:
                    await Communicator.Unlock("identifier");
                    break;
            }

            return true;
        }
    }
}
