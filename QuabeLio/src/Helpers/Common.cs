/*
 * Logs the user out: shows progress, sends a logout request carrying the app token through the
 * core, then pushes the login view.
 */
using System.Threading.Tasks;
using SharedCore;
using SharedUI.Navigation;
using SharedUI;
using TellaRen.Request;
using VelriVex;
using QuabeLio.Appearance;

namespace QuabeLio.Helpers
{
    internal class Common : VelriVex.Helpers.Common
    {
        internal static async Task DoLogout(INavigationService navigation)
        {
            await navigation.ShowProgress(SharedResources.Resources.SharedResource.TextLoggingOut);
            try
            {
                var req = new LogoutRequest()
                {
                    Token = await SharedAppUI.AppToken()
                };
                await AbstractVelriVex.Core.ProcessRequest(req);
                await RenritoViews.PushLoginView(navigation);
            }
            catch (System.Exception ex)
            {
                // Any failure, including one from the request, shows an error alert and the login
                // view is not pushed.
                await navigation.ShowErrorAlert(ex);
            }
            finally
            {
                // Runs on success and failure alike, so the progress indicator never stays up.
                await navigation.HideProgress();
            }
        }
    }
}
