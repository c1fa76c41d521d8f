/*
 * Holds one client's timesheet for a year and month, with its assistance times and status.
 * GetClient loads the client lazily and caches it. When restricted resources are not supported,
 * the client is loaded only if it shares at least one group with the current user; otherwise it is
 * loaded without that check.
 */
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Settings;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Request;

namespace DalviDex.AssistedLiving.PersonalAssistance.Model
{
    public class Timesheet : SharedCore.Model.IdentifiableObject
    {
        #region Class Variables
        private Client? client = null;
        #endregion

        #region Properties

        public int Year { get; internal set; }
        public int Month { get; internal set; }
        public string ClientId { get; internal set; } = string.Empty;
        public AssistanceTimeCollection AssistanceTimes { get; internal set; } = new AssistanceTimeCollection();
        public bool UnapprovedClientActivities { get; internal set; }
        public TimesheetStatus Status { get; internal set; }

        public int ResourceId { get; internal set; }
        public bool UnsavedChanges { get; set; }
        #endregion

        public async Task<Client> GetClient(DalviDex.AssistedLiving.Model.ModelManager modelManager, IAssistedLivingAuthorization authorization, SharedCore.Settings.ISettingsManager settingsManager, bool doRefresh = false)
        {
            // A null cache is retried on every call, so a lookup that found no shared group is
            // repeated next time.
            if (client == null || doRefresh)
            {
                if (!settingsManager.GetCoreSetting<bool>(AssistedLivingSettingTypes.RestrictedResourcesSupported))
                {
                    var authorizedGroups = await modelManager.GetGroupsForResource(authorization.CurrentUserId);

                    var groupsByClient = await modelManager.GetGroupsForClient(ClientId);

                    foreach (var clientGroup in groupsByClient)
                    {
                        // The first shared group ends the search; with no shared group, client
                        // keeps its previous value, which is the earlier cached client when
                        // doRefresh is set.
                        if (authorizedGroups.Exists(group => group.ObjectId == clientGroup.ObjectId))
                        {
                            client = await modelManager.GetClientByObjectId(ClientId);
                            break;
                        }
                    }
                }
                else
                {
                    client = await modelManager.GetClientByObjectId(ClientId);
                }
                
            }

            return client;
        }
    }
}
