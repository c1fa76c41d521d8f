/*
 * Stands between callers and CommunicationStorage. It assembles stored rows into model objects and
 * splits model objects back into rows. Online status is rebuilt by joining resource-to-device
 * mapping rows with stored online devices and the caller's resource list. Administration messages
 * are joined with per-resource receiver and read-by mappings and filtered by validity date.
 * Reports are handled only for AdministrationMessageReadByReport, and any other type throws.
 * ClearDatabase also resets three refresh timestamps in settings to DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedCore.Model;
using SharedCore.Settings;
using SharedCore.Storage.BaseSQLite;
using SharedCore.Time;
using DalviDex.AssistedLiving.Communication.Model.Reports;
using DalviDex.AssistedLiving.Communication.Settings;
using DalviDex.AssistedLiving.Communication.Storage;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Model.Reports;

namespace DalviDex.AssistedLiving.Communication.Model
{
    public class CommunicationModelManager : AbstractModelManager
    {
        private const string DEBUG_TAG = nameof(CommunicationModelManager);

        private readonly CommunicationStorage storage;

        internal CommunicationModelManager(IBaseSQLiteStorage baseSQLiteStorage, ISettingsManager settings) : base(baseSQLiteStorage, settings)
        {            
            // The storage wraps the same SQLite storage that is handed to the base class.
            storage = new CommunicationStorage(baseSQLiteStorage);
        }

        internal Task ClearDatabase()
        {
            // The settings are reset before the storage clear is started, so they change even if
            // the clear later fails.
            settingsManager.UpdateCoreSetting(CommunicationSettingTypes.LastOnlineResourcesRefresh, DateTime.MinValue);
            settingsManager.UpdateCoreSetting(CommunicationSettingTypes.AdministrationMessagesLastRefresh, DateTime.MinValue);
            settingsManager.UpdateCoreSetting(CommunicationSettingTypes.AdministrationMessagesLastBackendRefresh, DateTime.MinValue);
            return storage.ClearDatabase();
        }

        /// <summary>
        /// Produces one online entry per distinct ResourceId in the mapping rows. Every entry has
        /// IsOnline true, because only resources that have mappings are listed. A resource whose
        /// mappings all point at unknown devices is still added, with an empty device list.
        /// </summary>
        internal async Task<ResourceOnlineStatusCollection> GetAllOnlineResources(ResourceCollection availableResouces)
        {
            Logger.Debug(DEBUG_TAG,"Loading ResourceOnlineStatus from storage");

            var onlineResources = new ResourceOnlineStatusCollection();
            var resourceOnlineStatusMappings = await storage.GetAllResourceOnlineStatusMappings();
            var existingOnlineDevices = await GetAllOnlineDevices();

            var resourceOnlineStatusMappingGroups = resourceOnlineStatusMappings.GroupBy(x => x.ResourceId);
            foreach (var resourceOnlineStatusMappingGroup in resourceOnlineStatusMappingGroups)
            {
                var resourceOnlineStatus = new ResourceOnlineStatus();
                resourceOnlineStatus.IsOnline = true;
                resourceOnlineStatus.Resource = availableResouces.Find(r => r.ObjectId == resourceOnlineStatusMappingGroup.Key);

                var mappings = resourceOnlineStatusMappingGroup.ToList();
                foreach (var resourceOnlineStatusMapping in mappings)
                {
                    // Rows are stored one per app, so a device can appear several times in a
                    // group. It is added only once. Example: rows (R1, D1, AppA) and (R1, D1,
                    // AppB) give one D1 entry. Its AppInUses gains AppA and AppB on the first row,
                    // and the second row is skipped here.
                    if (resourceOnlineStatus.OnlineDevice.Any(device => device.ObjectId == resourceOnlineStatusMapping.OnlineDeviceId))
                    {
                        continue;
                    }

                    var device = existingOnlineDevices.Find(d => d.ObjectId == resourceOnlineStatusMapping.OnlineDeviceId);
                    if (device == null)
                    {
                        // Mappings that point to a device not found in storage are dropped.
                        continue;
                    }

                    // The device is cloned so that appending apps for this resource does not
                    // change the stored device object or the copy used for another resource. The
                    // clone keeps any apps the stored device already had.
                    device = (OnlineDevice)device.Clone();
                    var apps = resourceOnlineStatusMappingGroup.Where(d => d.OnlineDeviceId == resourceOnlineStatusMapping.OnlineDeviceId).Select(x => x.AppType);
                    device.AppInUses.AddRange(apps);
                    resourceOnlineStatus.OnlineDevice.Add(device);
                }

                onlineResources.Add(resourceOnlineStatus);
            }

            Logger.Debug(DEBUG_TAG,$"Found {onlineResources.Count} Online Resources");

            return onlineResources;
        }

        internal Task<List<OnlineDevice>> GetAllOnlineDevices()
        {
            return storage.GetAllOnlineDevice();
        }

        internal Task<OnlineDevice> GetOnlineDeviceByObjectId(string objectId)
        {
            return storage.GetOnlineDeviceByObjectId(objectId);
        }

        /// <summary>
        /// Returns null when the resource is not among the message's receivers. Otherwise it
        /// returns the stored message, which can itself be null. IsReadByLoggedInResource is set
        /// when any read-by mapping for that resource matches the message id.
        /// </summary>
        internal async Task<AdministrationMessage> GetAdministrationMessageByMessageId(string resourceId, string messageId)
        {
            var receiverMappings = await storage.GetAdministrationMessageReceiverMappings(resourceId);
            var receivingMappings = receiverMappings.Where(mapping => mapping.MessageId == messageId);
            if (!receivingMappings.Any())
            {
                return null;
            }

            var readByMappings = await storage.GetAdministrationMessageReadByMappings(resourceId);

            var readMessageIdMappings = readByMappings.Where(mapping => mapping.MessageId == messageId);

            var message = await storage.GetAdministrationMessage(messageId);

            if (message != null && readMessageIdMappings.Any())
            {
                message.IsReadByLoggedInResource = true;
            }

            return message;
        }

        internal async Task<AdministrationMessageCollection> GetAllAdministrationMessages(string resourceId)
        {
            Logger.Debug(DEBUG_TAG, "Loading administration messages from storage");
            
            var administrationMessages = new AdministrationMessageCollection();
            var readByMappings = await storage.GetAdministrationMessageReadByMappings(resourceId);
            var receivingMappings = await storage.GetAdministrationMessageReceiverMappings(resourceId);
            var readMessageIds = readByMappings.Select(mapping => mapping.MessageId).ToList();

            var messageIds = receivingMappings.Select(mapping => mapping.MessageId).ToList();

            var messages = await storage.GetAdministrationMessages();
            // Validity is checked against the current UTC date, with the time of day ignored.
            var date = TimeManager.GetTimeUTC().Date;
            
            // Only the date part of ValidTo is compared, so a message valid until any time today
            // is still included. Because of &&, expired messages are filtered out before Remove
            // runs and do not consume an id. Remove both checks that the message is addressed to
            // the resource and uses up that id, so each receiver mapping admits at most one stored
            // message with that ObjectId.
            administrationMessages.AddRange(messages.FindAll(message => date <= message.ValidTo.Date && messageIds.Remove(message.ObjectId)));

            foreach (var administrationMessage in administrationMessages)
            {
                // Removing the id means each read-by mapping marks at most one message as read.
                // Messages with no matching mapping get false.
                administrationMessage.IsReadByLoggedInResource = readMessageIds.Remove(administrationMessage.ObjectId);
            }

            Logger.Debug(DEBUG_TAG, $"Found {administrationMessages.Count} administration messages");

            return administrationMessages;
        }

        internal Task<ReportCollection<AdministrationMessageReadByReport>>
            GetAllUnsynchronizedAdministrationMessageReadByReports()
        {
            return storage.GetAllUnsynchronizedAdministrationMessageReadByReports();
        }

        internal async Task RemoveReport(Report report)
        {
            // A null report fails the type test and then throws NullReferenceException at
            // report.GetType() instead of SharedCoreException.
            if (report is AdministrationMessageReadByReport readByReport)
            {
                await storage.RemoveAdministrationMessageReadByReport(readByReport.ObjectId);
            }
            else
            {
                throw new SharedCore.Exceptions.SharedCoreException(SharedCore.Exceptions.SharedCoreErrorCode.NotSet, "Failed remove report. Type not supported; " + report.GetType().FullName);
            }
        }

        internal Task StoreOnlineDevices(List<OnlineDevice> deviceCollection)
        {
            return storage.StoreOnlineDevices(deviceCollection);
        }

        internal Task StoreOnlineResourceMappings(ResourceOnlineStatusMappingsCollection resourceOnlineStatusMappingsCollection)
        {
            return storage.StoreResourceOnlineStatusMappings(resourceOnlineStatusMappingsCollection);
        }

        internal async Task StoreAdministrationMessage(AdministrationMessage administrationMessage)
        {
            // The old read-by and receiver rows for this message are deleted before the new ones
            // are written, so receivers or readers absent from the incoming message do not remain
            // stored.
            await storage.RemoveAdministrationReadByMappingByMessageId(administrationMessage.ObjectId);
            await storage.RemoveAdministrationReceiverMappingByMessageId(administrationMessage.ObjectId);
            await storage.StoreAdministrationMessageReceiverMappings(administrationMessage.Receivers, false);
            await storage.StoreAdministrationMessageReadByMappings(administrationMessage.ReadBy, false);
            await storage.StoreAdministrationMessage(administrationMessage);
        }

        internal async Task StoreAdministrationMessages(AdministrationMessageCollection administrationMessages)
        {
            Logger.Debug(DEBUG_TAG, $"Storing {administrationMessages.Count} AdministrationMessage");
            // Flattens the receivers of every message into a single list so they are written in
            // one storage call. The read-by mappings are handled the same way below.
            var receivingMappingCollection = administrationMessages.Select(message => message.Receivers).SelectMany(mappings => mappings).ToList();

            Logger.Info(DEBUG_TAG, $"Storing {receivingMappingCollection.Count} AdministrationMessageReceiverMapping");
            await storage.StoreAdministrationMessageReceiverMappings(receivingMappingCollection, true);

            var readByMappingCollection = administrationMessages.Select(message => message.ReadBy).SelectMany(mappings => mappings).ToList();

            Logger.Info(DEBUG_TAG, $"Storing {readByMappingCollection.Count} AdministrationMessageReadByMapping");
            await storage.StoreAdministrationMessageReadByMappings(readByMappingCollection, true);
            
            // The messages themselves are written after both mapping sets.
            await storage.StoreAdministrationMessages(administrationMessages);
        }

        internal async Task StoreAdministrationMessageReadByMapping(AdministrationMessageReadByMapping administrationmessageReadByMapping)
        {
            await storage.StoreAdministrationMessageReadByMapping(administrationmessageReadByMapping);
            // The Updated event is keyed by MessageId and sent only after the read-by row is
            // stored, so listeners that reload the message see the new read state.
            EventManager.Send<AdministrationMessage>(SharedCore.Model.EventManager.EventType.Updated, administrationmessageReadByMapping.MessageId);
        }

        internal async Task StoreReport(Report report)
        {
            // Same type rule as RemoveReport: only AdministrationMessageReadByReport is accepted,
            // and a null report throws at GetType.
            if (report is AdministrationMessageReadByReport administrationMessageReadByReport)
            {
                await storage.StoreAdministrationMessageReadByReport(administrationMessageReadByReport);
            }
            else
            {
                throw new SharedCore.Exceptions.SharedCoreException(SharedCore.Exceptions.SharedCoreErrorCode.NotSet, "Failed storing report. Type not supported; " + report.GetType().FullName);
            }
        }
    }
}
