using System;
using System.Collections.Generic;
using DalviDex.AssistedLiving.Storage;
using DalviDex.AssistedLiving.Storage.SQLite;
using System.Linq;
using System.Threading.Tasks;
using SharedCore.Logging;
using DalviDex.AssistedLiving.TimeAndAttendance.Tracking;
using DalviDex.AssistedLiving.Core.Collections.Generic;
using DalviDex.AssistedLiving.Core.Text.Json;
using Newtonsoft.Json.Linq;
using DalviDex.AssistedLiving.TimeAndAttendance.Bluetooth;
using SQLite;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Model.Reports;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.ClientInfo;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.FieldInfo;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.Reports;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.Responses;
using DalviDex.AssistedLiving.DigitalKey.Storage;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Model.Responses;
using Newtonsoft.Json;
using DalviDex.AssistedLiving.TimeAndAttendance.Utils;
using DalviDex.AssistedLiving.Core.IO;
using DalviDex.AssistedLiving.TimeAndAttendance.Model.Statistic;
using DalviDex.AssistedLiving.TimeAndAttendance.Model.Requests;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.BiometricInfo;
using DalviDex.AssistedLiving.TimeAndAttendance.ApiClient;
using SharedResources;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage.Reports;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage.Reports.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Utils.FieldEnsembles;
using DalviDex.AssistedLiving.TimeAndAttendance.Services;
using DalviDex.AssistedLiving.TimeAndAttendance.Storage.SQLite.Model.Reports.ClientOrdered;
using DalviDex.AssistedLiving.DigitalKey.Storage.SQLite;
#if WINDOWS_PHONE
using SharedCore.Hardware;
#endif
namespace DalviDex.AssistedLiving.TimeAndAttendance.Storage
{
    internal partial class SQLiteStorage : DalviDex.AssistedLiving.DigitalKey.Storage.SQLiteStorage, ITimeAndAttendanceStorage
    {
        public async Task<bool> StorePerformedSpecifiedTime(PerformedSpecifiedTime specifiedTime)
        {
            Logger.Debug(DEBUG_TAG, "Storing SpecifiedTime" + specifiedTime, nameof(StorePerformedSpecifiedTime));

            await storage.InsertOrUpdateObject<SQLitePerformedSpecifiedTime, PerformedSpecifiedTime>(specifiedTime);
            return true;
        }

        public async Task<bool> StorePlannedClientActivity(PlannedClientActivity plannedClientActivity)
        {
            Logger.Debug(DEBUG_TAG, "Storing planned client activity " + plannedClientActivity, nameof(StorePlannedClientActivity));
            await storage.InsertOrUpdateObject<SQLitePlannedClientActivity, PlannedClientActivity>(plannedClientActivity);
            return true;
        }

        public async Task<bool> StorePlannedClientActivityComments(PlannedClientActivityCommentCollection plannedActivityComments)
        {
            Logger.Debug(DEBUG_TAG, $"Storing {plannedActivityComments.Count} PlannedActivityComments", nameof(StorePlannedClientActivityComments));

            await storage.BulkInsertObjects<SQLitePlannedClientActivityComment, PlannedClientActivityComment>(plannedActivityComments);
            return true;
        }

        public async Task<bool> StorePlannedResourceActivity(PlannedResourceActivity plannedResourceActivity)
        {
            Logger.Debug(DEBUG_TAG, "Storing planned resource activity " + plannedResourceActivity, nameof(StorePlannedResourceActivity));
            await storage.InsertOrUpdateObject<SQLitePlannedResourceActivity, PlannedResourceActivity>(plannedResourceActivity);
            return true;
        }

        public async Task<bool> StorePerformedClientActivity(PerformedClientActivity activity)
        {
            Logger.Debug(DEBUG_TAG, "Storing client activity with id " + activity, nameof(StorePerformedClientActivity));

            await storage.InsertOrUpdateObject<SQLitePerformedClientActivity, PerformedClientActivity>(activity);
            return true;
        }
        public async Task<bool> StorePerformedResourceActivity(PerformedResourceActivity activity)
        {
            Logger.Debug(DEBUG_TAG, "Storing performed resource activity with id " + activity, nameof(StorePerformedResourceActivity));

            await storage.InsertOrUpdateObject<SQLitePerformedResourceActivity, PerformedResourceActivity>(activity);
            return true;
        }

        public async Task<bool> StorePlannedService(PlannedService plannedService)
        {
            Logger.Debug(DEBUG_TAG, $"Storing planned service {plannedService}", nameof(StorePlannedService));

            await storage.InsertOrUpdateObject<SQLitePlannedService, PlannedService>(plannedService);
            return true;
        }

        public async Task<bool> StorePerformedService(PerformedService performedService)
        {
            Logger.Debug(DEBUG_TAG, $"Storing performed service {performedService}", nameof(StorePerformedService));

            await storage.InsertOrUpdateObject<SQLitePerformedService, PerformedService>(performedService);
            return true;
        }

        public async Task<bool> StoreNFCTagAssignmentChanges(NfcAssignments assignments)
        {
            Logger.Debug(DEBUG_TAG, $"Storing NFC tag assignment changes ({assignments.Count})", nameof(StoreNFCTagAssignmentChanges));

            var nfcOps = new List<NfcResourceOperation>();
            foreach (var assignment in assignments)
            {
                if (assignment.Remove)
                {
                    var storageTag = await storage.ReadObjectFirst<SQLiteNfcTag>(t => t.Id == assignment.NfcId);
                    if (storageTag != null)
                    {
                        if (storageTag.AssignedResourceId > 0) // resource assignment exists
                        {
                            // enqueue removal operation
                            Logger.Debug(DEBUG_TAG, $"Storing removal for resource {storageTag.AssignedResourceId} assigned to nfc tag {assignment.NfcId}.", nameof(StoreNFCTagAssignmentChanges));
                            nfcOps.Add(new NfcResourceOperation(NfcResourceOperation.OperationType.Removal, UserInfo.Current.SelectedClient.Id, storageTag.AssignedResourceId, new NfcTag(storageTag)));

                            // clear nfc assignment
                            storageTag.AssignedResourceId = 0;
                            await storage.InsertOrUpdateObject(storageTag);
                        }
                        else
                        {
                            Logger.Debug(DEBUG_TAG, $"NFC tag not known to backend. Removing from storage.", nameof(StoreNFCTagAssignmentChanges));
                            await storage.DeleteObject(storageTag);
                        }
                    }
                    else
                    {
                        Logger.Error(DEBUG_TAG, $"NFC tag {assignment.NfcId} not found.", nameof(StoreNFCTagAssignmentChanges));
                    }
                }
                else
                {
                    // enqueue new assignment operation
                    nfcOps.Add(new NfcResourceOperation(NfcResourceOperation.OperationType.Assignment, UserInfo.Current.SelectedClient.Id, assignment.ResourceId, new NfcTag(assignment.Name, assignment.NfcId, new List<int?> { assignment.ResourceId })));
                    
                    // store nfc assignment locally
                    var storageTag = await storage.ReadObjectFirst<SQLiteNfcTag>(t => t.Id == assignment.NfcId);
                    if (storageTag != null)
                    {
                        storageTag.AssignedResourceId = assignment.ResourceId;
                        await storage.InsertOrUpdateObject(storageTag);
                    }
                    else
                    {
                        Logger.Error(DEBUG_TAG, $"NFC tag {assignment.NfcId} not found.", nameof(StoreNFCTagAssignmentChanges));
                    }
                }
            }

            Logger.Debug(DEBUG_TAG, $"Storing {nfcOps.Count} nfc assignment operations.", nameof(StoreNFCTagAssignmentChanges));
            await storage.BulkInsertObjects(nfcOps);
            return true;
        }

        public async Task<bool> StoreNFCTags(NfcTagCollection nfcTags)
        {
            Logger.Debug(DEBUG_TAG, $"Storing NFCTags (count: {nfcTags.Count})", nameof(StoreNFCTags));

            await storage.BulkInsertObjects<SQLiteNfcTag, NfcTag>(nfcTags);
            return true;
        }

        public async Task<bool> StoreArrivedAtNFCReport(ArrivedNfcReport reportObject)
        {
            Logger.Debug(DEBUG_TAG, "Storing NFC Arrival Tag", nameof(StoreArrivedAtNFCReport));

            await storage.InsertOrUpdateObject<SQLiteArrivedNfcReport, ArrivedNfcReport>(reportObject);
            return true;
        }

        public async Task<bool> StoreArrivedBluetoothTagAtBluetoothReport(ArrivedBluetoothTagReport reportObject)
        {
            Logger.Debug(DEBUG_TAG, "Storing Bluetooth Arrival Tag", nameof(StoreArrivedBluetoothTagAtBluetoothReport));

            await storage.InsertOrUpdateObject<SQLiteArrivedBluetoothTagReport, ArrivedBluetoothTagReport>(reportObject);
            return true;
        }

        public async Task<bool> StoreArrivedAtClientOrderedScheduleReport(ArrivedClientOrderedScheduleReport report)
        {
            try
            {
                List<ClientOrderedServiceMapping> orderdServiceMappings = report.SelectedServices.Select(item => new ClientOrderedServiceMapping(item, report.Client.Id)).ToList();
                await storage.BulkInsertObjects<SQLiteClientOrderedServiceMapping, ClientOrderedServiceMapping>(orderdServiceMappings);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(DEBUG_TAG, $"Unable to store ArrivedClient-OrderedServiceMapping, reason:{ex.Message}", nameof(StoreArrivedAtClientOrderedScheduleReport));
                return false;
            }
        }
    }
}
