/*
 * Abstract activity tied to a client through ClientId. It loads the client once and caches it, and
 * when a core setting is off it loads the client only if the current user shares a group with that
 * client. Loading planned services is left to subclasses. InvalidateCachedData clears the cached
 * client, so the next GetClient call fetches it again.
 */
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Settings;
using DalviDex.AssistedLiving.TimeAndAttendance.Authorization;
using SharedCore.Settings;
using SharedCore.Settings.Model;
using Client = DalviDex.AssistedLiving.Model.Client;

namespace DalviDex.AssistedLiving.TimeAndAttendance.Model
{
    public abstract class ClientActivity : Activity
    {
        #region Properties

        public string ClientId {get; set;} = string.Empty;

        #endregion

        #region Instance Variables

        private Client client;
        protected ServiceCollection plannedServices;
        #endregion

        public async Task<Client> GetClient(ModelManager modelManager, ITimeAndAttendanceAuthorization authorization, ISettingsManager settingsManager, bool doRefresh = false)
        {
            if ((client == null) || doRefresh)
            {
                // When RestrictedResourcesSupported is false, the client is loaded only if one of
                // the current user's resource groups has the same ObjectId as one of the client's
                // groups. With no shared group the method returns null, or on a refresh the client
                // that was already cached.
                if (!settingsManager.GetCoreSetting<bool>(AssistedLivingSettingTypes.RestrictedResourcesSupported))
                {
                    var groups = await modelManager.GetGroupsForResource(authorization.CurrentUserId);
                    var clientGroups = await modelManager.GetGroupsForClient(ClientId);
                    foreach (var clientGroup in clientGroups)
                    {
                        if (groups.Exists(group => group.ObjectId == clientGroup.ObjectId))
                        {
                            client = await modelManager.GetClientByObjectId(ClientId);
                            // The first shared group is enough, so the loop stops there and loads
                            // the client once.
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

        public abstract Task<ServiceCollection> GetPlannedServices(ModelManager modelManager, bool doRefresh = false);

        #region Abstract Methods

        public override ActivityType GetActivityType()
        {
            return (ActivityType.ClientActivity);
        }

        #endregion

        /// <summary>
        /// The base runs first, then the client is cleared, so the next GetClient reloads it
        /// whatever doRefresh is set to.
        /// </summary>
        public override void InvalidateCachedData()
        {
            base.InvalidateCachedData();
            this.client = null;
        }
    }
}
