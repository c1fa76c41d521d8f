/*
 * Builds the display model for one activity row in a list. It holds the text lines, a local
 * "HH:mm-HH:mm" time range, icon flags and a receipt state. Instances come only from two async
 * factories, one for client activities and one for resource activities. The factories query the
 * core API's models (client, addresses, locks, tags, messages, notes) and fill the properties
 * before the item is returned. The activity and the core API handle are kept so that
 * RefreshMessages and RefreshLockBatteryStatus can query again later and raise PropertyChanged for
 * the values they change. All other properties are either set once by the factories or derived on
 * each read from the activity's current state, and they raise no change notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.DigitalKey.Extensions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Extensions;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using Activity = DalviDex.AssistedLiving.TimeAndAttendance.Model.Activity;
using TellaRen;
using SharedCore.Logging;
using AutomationIds = SharedResources.AutomationIds.AutomationIds;
using Resources = SharedResources.Resources.SharedResource;

namespace QuabeLio.CustomControls.Repeaters.Activities
{
    public class ActivityItem : INotifyPropertyChanged
    {
        #region Debug

        /// <summary>
        /// Tag passed to every Logger call in this class so its messages can be told apart.
        /// </summary>
        private readonly string DEBUG_TAG = "ActivityItem";

        #endregion

        #region Activity info

        /// <summary>
        /// Filled by the factories as "start-end" in local time. The planned paths fall back to
        /// DateTime.MinValue, so a missing time shows "00:00". The performed paths fall back to an
        /// empty string, so a missing end gives, for example, "08:15-".
        /// </summary>
        public string ActivityTime { get; internal set; } = string.Empty;

        public string PlannedActivityId { get; private set; } = string.Empty;
        /// <summary>
        /// Stays empty unless travel time display is enabled and a planned client activity has a
        /// travel time. PlannedTravelTimeVisible reads this to decide visibility.
        /// </summary>
        public string PlannedTravelTime { get; set; } = string.Empty;
        /// <summary>
        /// Holds the client's full name, the unknown-client text when no client is found, or the
        /// resource activity's name.
        /// </summary>
        public string UpperTextLine { get; private set; } = string.Empty;
        /// <summary>
        /// Holds the client's chosen address for client activities, or the description for resource
        /// activities. It stays empty when a client has no addresses.
        /// </summary>
        public string LowerTextLine { get; private set; } = string.Empty;

        #endregion

        #region ActivityStuff

        /// <summary>
        /// Kept after construction so the refresh methods, FindWorstBatteryStatus and
        /// ShowBatteryStatus can reach the models, permissions and settings.
        /// </summary>
        private readonly RenritoPhoneCoreApi core;

        /// <summary>
        /// Private, so every item passes through one of the factories, which set all the remaining
        /// state.
        /// </summary>
        private ActivityItem(Activity item, RenritoPhoneCoreApi core)
        {
            this.core = core;

            Item = item;
        }

        /// <summary>
        /// The client lookup runs first, and each feature block after it runs only when its
        /// permission is enabled, so flags for disabled features stay false. The time text is then
        /// built by whether the activity is planned or performed, and this runs even when the
        /// client was not found.
        /// </summary>
        internal static async Task<ActivityItem> CreateFromClientActivity(ClientActivity clientActivity,
            RenritoPhoneCoreApi core)
        {
            var item = new ActivityItem(clientActivity, core);
            var client = await clientActivity.GetClient(
                core.TimeAndAttendance.Model,
                core.TimeAndAttendance.Authorization, core.Settings);
            // A null client marks the item unavailable. Its address, lock, tag and message flags
            // then keep their defaults.
            if (client != null)
            {
                item.ClientAvailable = true;
                item.UpperTextLine = client.Fullname;
                var addresses = await client.ClientAddresses(core.AssistedLivingManager.Model);
                ClientAddress address;
                // A Home address is preferred. Otherwise the first address in the list is used,
                // and an empty list yields null and leaves the lower line empty.
                if (addresses.Any(a => a.AddressType == ClientAddressType.Home))
                    address = addresses.Find(address => address.AddressType == ClientAddressType.Home);
                else
                    address = addresses.FirstOrDefault();
                if (address != null)
                    item.LowerTextLine = address.MainAddress;

                // Each kind of digital key object is fetched with its own await, and its flag is
                // true when at least one exists. The battery status is computed after these flags;
                // that call fetches the client and the lock parents again.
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

                    // The Bluetooth tag is read from the digital key model and the NFC tag from
                    // the time-and-attendance model. Each flag is true only when a tag object is
                    // returned.
                    var clientBluetoothButton = await client.ClientBluetoothTag(core.DigitalKeyManager.Model);
                    item.HasBluetoothButton = clientBluetoothButton != null;
                    var clientNfc = await client.ClientNFC(core.TimeAndAttendance.Model);
                    item.HasNfc = clientNfc != null;
                    // The QR code flag is set only when the client has a QR code and no other
                    // check-in means: no lock, NFC tag, Bluetooth tag or keysafe. When digital key
                    // management is disabled, HasLock and HasKeysafe are still false here, so they
                    // do not block it.
                    if (!string.IsNullOrEmpty(client.QRCode) && !item.HasLock && clientNfc == null && clientBluetoothButton == null && !item.HasKeysafe)
                    {
                        item.HasQRCode = true;
                    }

                }

                if (core.AssistedLivingManager.Authorization.Permissions.EnableClientMessages)
                {
                    var clientMessages = await client.GetClientMessages(core.AssistedLivingManager.Model);
                    item.HasClientMessages = clientMessages.Count > 0;

                    // The loop stops at the first message whose ReadBy list lacks the current
                    // user. For example, with three messages where only the second is unread, the
                    // flag becomes true after two iterations.
                    foreach (var clientMessage in clientMessages)
                    {
                        var hasBeenRead = clientMessage.ReadBy
                            .Any(x => x.ResourceId == core.AssistedLivingManager.Authorization.CurrentUserId);
                        if (!hasBeenRead)
                        {
                            item.AnyClientMessageUnread = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                item.ClientAvailable = false;
                item.UpperTextLine = Resources.TextUnknownClient;
            }

            // Set false for every client activity first. Only the performed branch can turn it
            // true, when notes exist.
            item.HasNotes = false;

            if (clientActivity is PlannedClientActivity)
            {
                item.IsPlannedActivity = true;
                item.PlannedActivityId = clientActivity.ObjectId;
                // Planned client activities take their times straight from the activity, converted
                // to local time.
                var startTime = clientActivity.StartTime?.ToLocalTime() ?? DateTime.MinValue;
                var endTime = clientActivity.EndTime?.ToLocalTime() ?? DateTime.MinValue;
                item.ActivityTime = $"{startTime:HH:mm}-{endTime:HH:mm}";
                var pCA = (PlannedClientActivity)clientActivity;
                if (core.CoreInfo?.DisplayTravelTime ?? false)
                {
                    if (pCA.TravelTime != null)
                    {
                        // Under one hour, only the minutes are shown: 45 minutes formats 45.
                        // Otherwise the truncated total hours and the minute component are used:
                        // 1h30 gives 1 and 30, and 25h10 gives 25 and 10, so days fold into the
                        // hours.
                        if (pCA.TravelTime.Value.TotalHours < 1)
                            item.PlannedTravelTime = string.Format(Resources.TextClientActivityTravelTimeMinutes,
                                pCA.TravelTime.Value.Minutes);
                        else
                            item.PlannedTravelTime = string.Format(Resources.TextClientActivityTravelTimeHoursAndMinutes,
                                (int)pCA.TravelTime.Value.TotalHours, pCA.TravelTime.Value.Minutes);
                    }
                }
            }
            else if (clientActivity is PerformedClientActivity)
            {
                var performedClientActivity = (PerformedClientActivity)clientActivity;
                item.DoubleManning = performedClientActivity.IsDoubleManned;

                var notes = await performedClientActivity.GetNotes(core.TimeAndAttendance.Model, true);
                if (notes.Count > 0)
                    item.HasNotes = true;
                var specifiedTimes = await performedClientActivity.GetSpecifiedTimes(core.TimeAndAttendance.Model, true);
                if (specifiedTimes.Count > 0)
                    item.HasSpecifiedTimes = true;

                // Starts as All and is narrowed by which receipt types are None. Both None gives
                // None, only the start set gives Arrival, and only the end set gives Departure.
                // Both set keeps All.
                item.ReceiptState = ReceiptStatus.All;
                if (performedClientActivity.StartActivityReceiptType == RenritoObjectType.None &&
                    performedClientActivity.EndActivityReceiptType == RenritoObjectType.None
                )
                {
                    item.ReceiptState = ReceiptStatus.None;
                }
                else if (performedClientActivity.StartActivityReceiptType != RenritoObjectType.None &&
                         performedClientActivity.EndActivityReceiptType == RenritoObjectType.None
                )
                {
                    item.ReceiptState = ReceiptStatus.Arrival;
                }
                else if (performedClientActivity.StartActivityReceiptType == RenritoObjectType.None &&
                         performedClientActivity.EndActivityReceiptType != RenritoObjectType.None
                )
                {
                    item.ReceiptState = ReceiptStatus.Departure;
                }

                item.IsPlannedActivity = false;
                // Performed activities store their planned id here, not their own object id.
                item.PlannedActivityId = performedClientActivity.PlannedId;
                // A pre-planned activity in the Planned state shows its planned start and end,
                // with MinValue as the fallback. Once it has moved on, the recorded or edited
                // times are shown instead.
                if (performedClientActivity.IsPrePlanned)
                {
                    if (performedClientActivity.CurrentState == ActivityState.Planned ||
                        performedClientActivity.CurrentState == ActivityState.Planned)
                    {
                        // Not started activity, use planned times
                        var startTime = performedClientActivity.PlannedStartTime?.ToLocalTime() ?? DateTime.MinValue;
                        var endTime = performedClientActivity.PlannedEndTime?.ToLocalTime() ?? DateTime.MinValue;
                        item.ActivityTime = $"{startTime:HH:mm}-{endTime:HH:mm}";
                    }
                    else
                    {
                        // When EditTime is set, each end uses its edited value if present and
                        // otherwise the recorded one. For example, an edited start of 09:05 with
                        // no edited end and a recorded end of 10:00 gives "09:05-10:00".
                        if (performedClientActivity.EditTime != null)
                        {
                            var startTime = performedClientActivity.EditedStartTime == null
                                ? (performedClientActivity.StartTime
                                    ?.ToLocalTime().ToString("HH:mm") ?? string.Empty)
                                : (performedClientActivity.EditedStartTime.Value.ToLocalTime()
                                    .ToString("HH:mm"));
                            var endTime = performedClientActivity.EditedEndTime == null
                                ? (performedClientActivity.EndTime
                                    ?.ToLocalTime().ToString("HH:mm") ?? string.Empty)
                                : (performedClientActivity.EditedEndTime.Value.ToLocalTime()
                                    .ToString("HH:mm"));
                            item.ActivityTime = $"{startTime}-{endTime}";
                        }
                        else
                        {
                            var startTime =
                                performedClientActivity.StartTime?.ToLocalTime().ToString("HH:mm") ??
                                string.Empty;
                            var endTime =
                                performedClientActivity.EndTime?.ToLocalTime().ToString("HH:mm") ??
                                string.Empty;
                            item.ActivityTime = $"{startTime}-{endTime}";
                        }
                    }
                }
                else
                {
                    // Activities that were not pre-planned use the same rule: edited value first
                    // when EditTime is set, otherwise the recorded times.
                    if (performedClientActivity.EditTime != null)
                    {
                        var startTime = performedClientActivity.EditedStartTime == null
                            ? (performedClientActivity.StartTime?.ToLocalTime().ToString("HH:mm") ?? string.Empty)
                            : (performedClientActivity.EditedStartTime.Value.ToLocalTime().ToString("HH:mm"));
                        var endTime = performedClientActivity.EditedEndTime == null
                            ? (performedClientActivity.EndTime?.ToLocalTime().ToString("HH:mm") ?? string.Empty)
                            : (performedClientActivity.EditedEndTime.Value.ToLocalTime().ToString("HH:mm"));
                        item.ActivityTime = $"{startTime}-{endTime}";
                    }
                    else
                    {
                        var startTime =
                            performedClientActivity.StartTime?.ToLocalTime().ToString("HH:mm") ?? string.Empty;
                        var endTime = performedClientActivity.EndTime?.ToLocalTime().ToString("HH:mm") ?? string.Empty;
                        item.ActivityTime = $"{startTime}-{endTime}";
                    }
                }
            }

            return item;
        }

        /// <summary>
        /// Resource items get no client lookups. The initializer turns the lower line on
        /// permanently, turns icons off, clears notes and sets the receipt state to None, and only
        /// the time text depends on the activity's kind.
        /// </summary>
        internal static async Task<ActivityItem> CreateFromResourceActivity(ResourceActivity resourceActivity,
            RenritoPhoneCoreApi core)
        {
            var item = new ActivityItem(resourceActivity, core)
            {
                UpperTextLine = resourceActivity.Name,
                LowerTextLine = resourceActivity.Description,
                alwaysShowLowerLine = true,
                ShowIcons = false,
                HasNotes = false,
                ReceiptState = ReceiptStatus.None
            };

            // Planned resource activities are formatted the same way as planned client ones, with
            // MinValue when a time is missing.
            if (resourceActivity is PlannedResourceActivity)
            {
                item.IsPlannedActivity = true;
                item.PlannedActivityId = resourceActivity.ObjectId;
                var startTime = resourceActivity.StartTime?.ToLocalTime() ?? DateTime.MinValue;
                var endTime = resourceActivity.EndTime?.ToLocalTime() ?? DateTime.MinValue;
                item.ActivityTime = $"{startTime:HH:mm}-{endTime:HH:mm}";
            }
            else if (resourceActivity is PerformedResourceActivity)
            {
                var performedResourceActivity = (PerformedResourceActivity)resourceActivity;

                item.IsPlannedActivity = false;
                item.PlannedActivityId = performedResourceActivity.PlannedId;
                item.UpperTextLine = performedResourceActivity.Name;
                var resourceTask = await performedResourceActivity.GetResourceTask(core.TimeAndAttendance.Model);
                item.LowerTextLine = performedResourceActivity.Description;
                // A pre-planned resource activity still in the Planned state returns early with
                // its StartTime and EndTime. A null EndTime leaves the end blank, as in "08:00-",
                // and the early return skips the edited-time logic below.
                if (performedResourceActivity.IsPrePlanned)
                {
                    if (performedResourceActivity.CurrentState == ActivityState.Planned ||
                        performedResourceActivity.CurrentState == ActivityState.Planned)
                    {
                        // Not started activity, use planned times
                        var startTime = performedResourceActivity.StartTime?.ToLocalTime() ?? DateTime.MinValue;
                        item.ActivityTime =
                            $"{startTime:HH:mm}-{performedResourceActivity.EndTime?.ToLocalTime():HH:mm}";
                        return item;
                    }
                }

                // Started activities, and those not pre-planned, use the edited time for each end
                // when EditTime is set, otherwise the recorded time.
                if (performedResourceActivity.EditTime != null)
                {
                    var startTime = performedResourceActivity.EditedStartTime == null
                        ? (performedResourceActivity.StartTime?.ToLocalTime().ToString("HH:mm") ?? string.Empty)
                        : (performedResourceActivity.EditedStartTime.Value.ToLocalTime().ToString("HH:mm"));
                    var endTime = performedResourceActivity.EditedEndTime == null
                        ? (performedResourceActivity.EndTime?.ToLocalTime().ToString("HH:mm") ?? string.Empty)
                        : (performedResourceActivity.EditedEndTime.Value.ToLocalTime().ToString("HH:mm"));
                    item.ActivityTime = $"{startTime}-{endTime}";
                }
                else
                {
                    var startTime = performedResourceActivity.StartTime?.ToLocalTime().ToString("HH:mm") ?? string.Empty;
                    var endTime = performedResourceActivity.EndTime?.ToLocalTime().ToString("HH:mm") ?? string.Empty;
                    item.ActivityTime = $"{startTime}-{endTime}";
                }
            }

            return item;
        }

        #endregion

        #region Test-automation-id

        /// <summary>
        /// Computed on every read by formatting a shared template with the current state, a type
        /// label, the upper text line and an id. Pre-planned performed activities use their planned
        /// id, so the id matches the one used for the planned item.
        /// </summary>
        public string TestAutomationId
        {
            get
            {
                var text = AutomationIds.HomeCare.CommonHomeCare.ActivityItem.Item;
                var id = Item.ObjectId;
                if (Item is ClientActivity)
                {
                    var cA = (ClientActivity)Item;

                    if (cA is PerformedClientActivity)
                    {
                        var pCA = (PerformedClientActivity)cA;
                        if (pCA.IsPrePlanned)
                        {
                            id = pCA.PlannedId;
                        }
                    }

                    text = string.Format(text, Item.CurrentState.ToString(), "ClientActivity", UpperTextLine, id);
                }
                else if (Item is ResourceActivity)
                {
                    var rA = (ResourceActivity)Item;
                    if (rA is PerformedResourceActivity)
                    {
                        var pRA = (PerformedResourceActivity)rA;
                        if (pRA.IsPrePlanned)
                        {
                            id = pRA.PlannedId;
                        }
                    }

                    text = string.Format(text, Item.CurrentState.ToString(), "ResourceActivity", UpperTextLine, id);
                }
                else
                {
                    text = string.Format(text, Item.CurrentState.ToString(), "ActivityItem", UpperTextLine, id);
                }

                return text;
            }
        }

        #endregion

        #region Activity props

        /// <summary>
        /// Prefers the edited start of a performed activity, then the activity's StartTime, then
        /// DateTime.MinValue. Unlike ActivityTime, the value is returned without conversion to
        /// local time.
        /// </summary>
        public DateTime StartTime
        {
            get
            {
                if (Item is PerformedClientActivity activity)
                    if (activity.EditedStartTime != null)
                        return activity.EditedStartTime.Value;
                if (Item is PerformedResourceActivity resourceActivity)
                    if (resourceActivity.EditedStartTime != null)
                        return resourceActivity.EditedStartTime.Value;
                if (Item.StartTime != null)
                    return Item.StartTime.Value;

                return DateTime.MinValue;
            }
        }

        public string ActivityId => Item.ObjectId;
        public bool PlannedTravelTimeVisible => !string.IsNullOrWhiteSpace(PlannedTravelTime);

        public bool IsPlannedActivity { get; private set; }


        public ActivityState ActivityState => Item.CurrentState;

        /// <summary>
        /// True only for states ordered before Ongoing in the ActivityState enum.
        /// </summary>
        public bool ShowAddress => Item.CurrentState < ActivityState.Ongoing;

        /// <summary>
        /// Reads true whenever the address is shown, whatever was set. The setter only changes the
        /// always-show flag, so setting it false still leaves the line visible before Ongoing.
        /// </summary>
        public bool ShowLowerLine
        {
            get => ShowAddress || alwaysShowLowerLine;
            set => alwaysShowLowerLine = value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private bool alwaysShowLowerLine;
        private bool showIcons = true;

        /// <summary>
        /// Icons appear only while the lower line is hidden and the icon flag is set. Client items
        /// therefore show them once the state reaches Ongoing. Resource items have the icon flag
        /// cleared and the lower line forced on, so they never show icons.
        /// </summary>
        public bool ShowIcons
        {
            get => !ShowLowerLine && showIcons;
            set => showIcons = value;
        }

        public bool DoubleManning { get; private set; }

        public bool HasSpecifiedTimes { get; private set; }

        public bool HasNotes { get; private set; }

        public ReceiptStatus ReceiptState { get; private set; }

        #endregion

        #region Interface for MainActivity

        /// <summary>
        /// The source activity, read live by the derived properties. Changes in its state show up
        /// on the next read but raise no PropertyChanged.
        /// </summary>
        public Activity Item { get; private set; }

        #region Messages

        public bool ClientAvailable { get; private set; }
        public bool HasClientMessages { get; private set; }

        public bool AnyClientMessageUnread { get; private set; }

        /// <summary>
        /// Applies only to client activities, and unlike the factory it does not check the
        /// client-messages permission. If the client can no longer be found, it logs a warning and
        /// returns without raising any change.
        /// </summary>
        public async Task RefreshMessages()
        {
            if (Item is ClientActivity clientActivity)
            {
                var client = await clientActivity.GetClient(
                    core.TimeAndAttendance.Model,
                    core.TimeAndAttendance.Authorization, core.Settings);
                if (client == null)
                {
                    Logger.Warn(DEBUG_TAG, "Unable to find to client when refreshing messages");
                    return;
                }

                var clientMessages = await client.GetClientMessages(core.AssistedLivingManager.Model);
                HasClientMessages = clientMessages.Count > 0;

                // Each message the current user has read sets the unread flag false, and the first
                // unread one sets it true and ends the loop. If every message has been read, the
                // flag ends false.
                foreach (var clientMessage in clientMessages)
                {
                    var hasBeenRead = clientMessage.ReadBy
                        .Any(x => x.ResourceId == core.AssistedLivingManager.Authorization.CurrentUserId);
                    if (!hasBeenRead)
                    {
                        AnyClientMessageUnread = true;
                        break;
                    }

                    AnyClientMessageUnread = false;
                }

                // Both message flags are announced after each successful refresh, even when their
                // values did not change.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasClientMessages)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AnyClientMessageUnread)));
            }
        }

        #endregion

        #region Battery status

        /// <summary>
        /// Does nothing when digital key management is disabled. It raises PropertyChanged only
        /// when the recomputed status differs from the stored one. The Has* lock flags are not
        /// refreshed here.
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
                }
            }
        }

        public bool HasLock { get; set; }
        public bool HasMedicalCabinet { get; set; }
        public bool HasKeysafe { get; set; }
        public bool HasLocation { get; set; }
        public bool HasNfc { get; set; }
        public bool HasBluetoothButton { get; set; }
        public bool HasQRCode { get; set; }

        /// <summary>
        /// Relies on BatteryStatus ordering, where a larger value means a worse battery, as in
        /// FindWorstBatteryStatus. Critical always shows while the permission is on. Low or worse
        /// shows only when the ShowCriticalBatteryInformationIcons setting is true.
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

        public BatteryStatus WorstLockBatteryStatus { get; set; }

        /// <summary>
        /// Collects the client and its medicine cabinets, locations and keysafes, asks each for its
        /// worst battery status, and keeps the largest, starting from Unknown. For example,
        /// statuses Low then Critical end the loop at the second parent and skip the rest.
        /// Non-client activities, or a missing client, return Unknown. The elapsed time is logged
        /// at debug level.
        /// </summary>
        private async Task<BatteryStatus> FindWorstBatteryStatus()
        {
            var stopwatch = Stopwatch.StartNew();
            if (Item is ClientActivity clientActivity)
            {
                var client = await clientActivity.GetClient(
                    core.TimeAndAttendance.Model,
                    core.TimeAndAttendance.Authorization, core.Settings);
                if (client == null)
                {
                    Logger.Warn(DEBUG_TAG, "Unable to find to client when checking for worst battery status");
                    return BatteryStatus.Unknown;
                }

                var possibleParents =
                    new List<RenritoObjectHolder>
                    {
                        client
                    };
                possibleParents.AddRange(await client.ClientMedicineCabinets(core.DigitalKeyManager.Model));
                possibleParents.AddRange(await client.ClientLocations(core.DigitalKeyManager.Model));
                possibleParents.AddRange(await client.ClientKeySafes(core.DigitalKeyManager.Model));
                var worst = BatteryStatus.Unknown;
                foreach (var pParent in possibleParents)
                {
                    var status = await pParent.GetWorstBatteryStatus(core.DigitalKeyManager.Model);
                    if (status > worst)
                    {
                        worst = status;
                        if (worst == BatteryStatus.Critical)
                            //Already at max, break!
                            break;
                    }
                }

                stopwatch.Stop();
                Logger.Debug(DEBUG_TAG,
                    $"Completed getting worst batterystus of any lock connected to client, time taken: {stopwatch.ElapsedMilliseconds} ms");

                return worst;
            }

            return BatteryStatus.Unknown;
        }

        #endregion

        #endregion
    }
}
