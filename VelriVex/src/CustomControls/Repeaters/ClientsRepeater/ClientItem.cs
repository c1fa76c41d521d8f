using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedResources.AutomationIds;
using DalviDex.AssistedLiving.DigitalKey.Extensions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Extensions;
using TellaRen;

namespace VelriVex.CustomControls.Repeaters.ClientsRepeater
{
    /// <summary>
    /// Row model for one client in the client lists. The device and message flags are read once by
    /// CreateClientItem; selection, messages and battery status are raised through PropertyChanged.
    /// </summary>
    public class ClientItem : INotifyPropertyChanged
    {
        private const string DEBUG_TAG = nameof(ClientItem);

        private readonly RenritoPhoneCoreApi core;
        private bool isSelected;

        /// <summary>
        /// Private so that items are only created through CreateClientItem, which fills in the
        /// flags.
        /// </summary>
        private ClientItem(RenritoPhoneCoreApi core, Client client)
        {
            this.core = core;
            Item = client;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Lock, cabinet, location and key safe flags need digital key management, NFC, Bluetooth
        /// button and QR code need time and attendance, and messages need client messages; without
        /// the permission a flag stays false.
        /// </summary>
        public static async Task<ClientItem> CreateClientItem(RenritoPhoneCoreApi core, Client client)
        {
            var item = new ClientItem(core, client);

            if (core.DigitalKeyManager.Authorization.Permissions.IsDigitalKeyManagementEnabled)
            {
                var locks = await client.GetLocks(core.DigitalKeyManager.Model);
                item.HasLock = locks.Count > 0;
                var cabinets = await client.ClientMedicineCabinets(core.DigitalKeyManager.Model);
                item.HasMedicalCabinet = cabinets.Count > 0;
                var locations = await client.ClientLocations(core.DigitalKeyManager.Model);
                item.HasLocation = locations.Count > 0;
                var keysafes = await client.ClientKeySafes(core.DigitalKeyManager.Model);
                item.HasKeysafe = keysafes.Count > 0;

                item.WorstLockBatteryStatus = await item.FindWorstBatteryStatus();
            }

            if (core.TimeAndAttendance.Authorization.Permissions.IsTimeAndAttendanceEnabled)
            {
                var clientBluetoothButton = await client.ClientBluetoothTag(core.DigitalKeyManager.Model);
                item.HasBluetoothButton = clientBluetoothButton != null;
                var clientNfc = await client.ClientNFC(core.TimeAndAttendance.Model);
                item.HasNfc = clientNfc != null;
                // QR code is only the receipt when the client has no lock, NFC tag, Bluetooth tag
                // or key safe, as in the start and end flows.
                item.HasQRCode = !string.IsNullOrEmpty(client.QRCode) && !item.HasLock && clientNfc == null && clientBluetoothButton == null && !item.HasKeysafe;
            }

            if (core.AssistedLivingManager.Authorization.Permissions.EnableClientMessages)
            {
                await item.ReadMessages();
            }

            return item;
        }

        public Client Item { get; }

        public Client Client => Item;

        public string Name => Item.Fullname;

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                }
            }
        }

        public bool HasLock { get; private set; }
        public bool HasMedicalCabinet { get; private set; }
        public bool HasKeysafe { get; private set; }
        public bool HasLocation { get; private set; }
        public bool HasNfc { get; private set; }
        public bool HasBluetoothButton { get; private set; }
        public bool HasQRCode { get; private set; }
        public bool HasMessages { get; private set; }
        public bool AnyMessageUnread { get; private set; }

        public BatteryStatus WorstLockBatteryStatus { get; private set; }

        /// <summary>
        /// Critical is always shown; Low and worse only when CoreInfo enables the battery icons.
        /// </summary>
        public bool ShowBatteryStatus
        {
            get
            {
                if (core.DigitalKeyManager.Authorization.Permissions.IsDigitalKeyManagementEnabled)
                {
                    if (WorstLockBatteryStatus == BatteryStatus.Critical)
                        return true;
                    else if (core.CoreInfo?.ShowCriticalBatteryInformationIcons ?? false)
                        return WorstLockBatteryStatus >= BatteryStatus.Low;
                }

                return false;
            }
        }

        public string TestAutomationId => string.Format(AutomationIds.HomeCare.DalviDexShared.ClientItem.Item, Name);

        public string BatteryStatusIconTestAutomationId => string.Format(AutomationIds.HomeCare.DalviDexShared.ClientItem.BatteryStatusIcon, WorstLockBatteryStatus, Name);

        public string ClientMessageIconTestAutomationId => string.Format(AutomationIds.HomeCare.DalviDexShared.ClientItem.ClientMessageIcon, AnyMessageUnread ? "Unread" : "Read", Name);

        /// <summary>
        /// Reads the client's messages again and raises both message flags.
        /// </summary>
        public async Task RefreshMessages()
        {
            await ReadMessages();

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasMessages)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AnyMessageUnread)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ClientMessageIconTestAutomationId)));
        }

        /// <summary>
        /// Does nothing without the digital key permission; notifies only on an actual change.
        /// </summary>
        public async Task RefreshLockBatteryStatus()
        {
            if (core.DigitalKeyManager.Authorization.Permissions.IsDigitalKeyManagementEnabled)
            {
                var newBatteryStatus = await FindWorstBatteryStatus();
                if (WorstLockBatteryStatus != newBatteryStatus)
                {
                    WorstLockBatteryStatus = newBatteryStatus;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(WorstLockBatteryStatus)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowBatteryStatus)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BatteryStatusIconTestAutomationId)));
                }
            }
        }

        /// <summary>
        /// A message counts as unread until the logged-in resource is among its readers.
        /// </summary>
        private async Task ReadMessages()
        {
            var clientMessages = await Item.GetClientMessages(core.AssistedLivingManager.Model, doRefresh: true);
            HasMessages = clientMessages.Count > 0;
            AnyMessageUnread = clientMessages.Any(clientMessage => !clientMessage.ReadBy.Any(x => x.ResourceId == core.AssistedLivingManager.Authorization.CurrentUserId));
        }

        /// <summary>
        /// The client and each of its medicine cabinets, locations and key safes are asked for
        /// their worst battery status; Critical, the highest state, ends the search.
        /// </summary>
        private async Task<BatteryStatus> FindWorstBatteryStatus()
        {
            var possibleParents = new List<RenritoObjectHolder> { Item };
            possibleParents.AddRange(await Item.ClientMedicineCabinets(core.DigitalKeyManager.Model));
            possibleParents.AddRange(await Item.ClientLocations(core.DigitalKeyManager.Model));
            possibleParents.AddRange(await Item.ClientKeySafes(core.DigitalKeyManager.Model));

            var worst = BatteryStatus.Unknown;
            foreach (var parent in possibleParents)
            {
                var status = await parent.GetWorstBatteryStatus(core.DigitalKeyManager.Model);
                if (status > worst)
                {
                    worst = status;
                    if (worst == BatteryStatus.Critical)
                        break;
                }
            }

            Logger.Debug(DEBUG_TAG, $"Worst battery status of the locks connected to the client: {worst}");
            return worst;
        }
    }
}
