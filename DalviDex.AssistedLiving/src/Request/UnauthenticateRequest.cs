/*
 * Logs the current resource out. It resets the workspace and checks the server connection. When
 * connected, it calls the server logout and logs any failure without rethrowing. Otherwise it
 * starts an offline-logout report under this request's token without awaiting it. In either branch
 * it then clears local authorization and returns an empty response.
 */
using System;
using System.Threading.Tasks;
using SharedCore;
using SharedCore.Exceptions;
using DalviDex.AssistedLiving.Response;
using SharedCore.Server;
using SharedCore.Request;
using DalviDex.AssistedLiving.Model.Reports;
using SharedCore.Time;
using DalviDex.AssistedLiving.Request;
using SharedCore.Helpers;
using SharedCore.Logging;
using System.Runtime.CompilerServices;

namespace DalviDex.AssistedLiving.Request
{
    public class UnauthenticateRequest : AbstractLoggedInRequest<UnauthenticateResponse, IAssistedLivingSupportedCore>
    {
        private const string DEBUG_TAG = "UnauthenticateRequest";

        public string LogoutReason { get; set; } = string.Empty;

        protected override async Task<UnauthenticateResponse> ProcessRequest()
        {
            Logger.Info(DEBUG_TAG, $"Logout started");

            Core.AssistedLivingManager.CurrentWorkspace.ResetWorkspace();
            
            var connectionState = await Core.ConnectionStatus.GetConnectionStatus<DalviDex.AssistedLiving.Server.ServerConnection>(true);
            
            if (connectionState == ServerConnectionState.Connected)
            {
                try
                {
                    await Core.AssistedLivingManager.Server.Logout();
                }
                catch (Exception ex)
                {
                    // The failure is swallowed so that local unauthorization still runs after a
                    // failed online logout.
                    Logger.Error(DEBUG_TAG, $"Exception during OnlineLogout. Exception: {ex}", ex);
                }
            }
            else
            {
                // The report is built before UnauthorizeResource runs, while CurrentUserId still
                // refers to the resource that is logging out.
                CreateReportRequest report = new CreateReportRequest(new ResourceLoggedOutOfflineReport()
                {
                    ResourceId = Core.AssistedLivingManager.Authorization.CurrentUserId,
                    LoggedOutAt = TimeManager.GetTimeUTC()
                })
                {
                    // The request's own token is passed on, so the report request is sent on
                    // behalf of the session being closed.
                    Token = Token
                };
                
                // The report runs on the same core as this request.
                report.SetExecutingCore(Core);
                // The report is not awaited, so the logout proceeds without waiting for the report
                // to be processed.
                report.Process().ForgetOrThrow(nameof(ProcessRequest));
            }

            await Core.AssistedLivingManager.Authorization.UnauthorizeResource();
            
            Logger.Info("Logout", "Logout finished");

            return new UnauthenticateResponse();
        }

    }
}
