/*
 * Wires up the personal-assistance feature: the constructor builds the authorization wrapper,
 * model manager, server connection and timesheet workspace from injected services, and hooks into
 * the time-and-attendance sync. Initialize must be called afterwards to attach server events,
 * register the connection with the status manager and register the feature's permission types.
 * Reset clears only the in-memory timesheet workspace. The sync hook's answer comes from the
 * current user's permission.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.ResourcePermissions;
using SharedCore.ResourcePermissions.Model;
using SharedCore.Server;
using SharedCore.Settings;
using SharedCore.Storage.BaseSQLite;
using SharedResources.Resources;
using DalviDex.AssistedLiving.Authorization;
using DalviDex.AssistedLiving.PersonalAssistance.Authorization;
using DalviDex.AssistedLiving.PersonalAssistance.Model;
using DalviDex.AssistedLiving.PersonalAssistance.ResourcePermissions;
using DalviDex.AssistedLiving.PersonalAssistance.Server;
using DalviDex.AssistedLiving.PersonalAssistance.Workspace;
using DalviDex.AssistedLiving.TimeAndAttendance.Model.Cache;

namespace DalviDex.AssistedLiving.PersonalAssistance
{
    public class PersonalAssistanceManager
    {
        private readonly IConnectionStatusManager connectionStatus;

        private readonly IPermissionManager permissions;

        public PersonalAssistanceManager(
            ITimeAndAttendanceSyncManager timeAndAttendanceSyncManager,
            IAssistedLivingAuthorization authorization,
            IBaseSQLiteStorage baseSQLiteStorage,
            ISettingsManager settings,
            IConnectionStatusManager connectionStatusManager,
            IPermissionManager permissionManager)
        {
            this.connectionStatus = connectionStatusManager;
            this.permissions = permissionManager;
            // Built before the server connection, which is constructed from it; the timesheet
            // manager likewise comes after the server, which it needs.
            this.Authorization = new PersonalAssistanceAuthorization(authorization, this.permissions);
            this.Model = new ModelManager(baseSQLiteStorage, settings: settings, authorization: authorization);
            // Registers the API implementation with the Xamarin.Forms dependency service so other
            // code can resolve IPersonalAssistanceApi; nothing here keeps a reference to it.
            Xamarin.Forms.DependencyService.Register<IPersonalAssistanceApi, PersonalAssistanceApi>();
            this.Server = new ServerConnection(this.Authorization, settings: settings);

            this.TimesheetManager = new TimesheetManager(this.Server, this.connectionStatus);

            timeAndAttendanceSyncManager.OnExternalCacheDependecy += this.TimeAndAttendanceSyncManager_OnExternalCacheDependecy;
        }

        public IPersonalAssistanceAuthorization Authorization { get; }

        public ServerConnection Server { get; }

        public ModelManager Model { get; }

        public TimesheetManager TimesheetManager { get; }

        public Task Initialize()
        {
            // Hookup server events
            this.Server.Setup();

            // Register server connection
            this.connectionStatus.AddServer(this.Server);

            // Registers this feature's permission types with the shared permission manager, the
            // same manager the sync handler queries.
            PersonalAssistancePermissionType.RegisterPermisstionTypes(this.permissions);

            return Task.CompletedTask;
        }

        public Task Reset()
        {
            // Only the timesheet workspace is cleared; authorization, model and server connection
            // keep their state.
            this.TimesheetManager.ResetWorkspace();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Answers true only when the current user holds the PersonalAssistance permission in the
        /// current organization.
        /// </summary>
        private async Task<bool> TimeAndAttendanceSyncManager_OnExternalCacheDependecy()
        {
            return await this.permissions.HasPermission(PersonalAssistancePermissionType.PersonalAssistance, this.Authorization.CurrentUserId, this.Authorization.CurrentOrganizationId);
        }
    }
}
