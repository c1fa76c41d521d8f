/*
 * Holds the three communication feature flags granted to one user in one organization, and records
 * whether they have been loaded.
 */
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedCore.ResourcePermissions;
using DalviDex.AssistedLiving.Communication.ResourcePermissons;

namespace DalviDex.AssistedLiving.Communication.Authorization
{
    public class GrantedCommunicationPermissions
    {
        public bool EnableConversations { get; private set; }
        public bool EnableConversationsByPhonecall { get; private set; }
        public bool EnableAdministrationMessages { get; private set; }
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// The caller passes the current user id as resourceId. The three lookups run one after
        /// another. IsInitialized is set only after all three succeed. If a later lookup throws,
        /// the flags already assigned keep their new values and IsInitialized keeps its previous
        /// value.
        /// </summary>
        internal async Task Initialize(IPermissionManager permissionManager, string resourceId, string organisationId)
        {
            EnableConversations = await permissionManager.HasPermission(CommunicationResourcePermissionType.EnableConversations, resourceId, organisationId);
            EnableConversationsByPhonecall = await permissionManager.HasPermission(CommunicationResourcePermissionType.EnableConversationsByPhonecall, resourceId, organisationId);
            EnableAdministrationMessages = await permissionManager.HasPermission(CommunicationResourcePermissionType.EnableAdministrationMessages, resourceId, organisationId);
            IsInitialized = true;
        }
    }
}
