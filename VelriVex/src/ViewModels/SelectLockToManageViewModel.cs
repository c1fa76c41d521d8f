/*
 * Lets the user pick a lock to manage and holds an optional client. One command asks the core to
 * open the configuration for that client's sync id with a fixed provider. The command can run only
 * when the view model is not busy and a client exists. It sets IsBusy while the request runs and
 * shows failures in an error alert instead of propagating them.
 */
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using DalviDex.AssistedLiving.Model;
using TellaRen;
using TellaRen.Request;
using TellaRen.Response;
using SharedUI.ViewModels;
using SharedUI.Navigation;

namespace VelriVex.ViewModels
{
    public class SelectLockToManageViewModel : AbstractRenritoViewModel<RenritoPhoneCoreApi>
    {
        private readonly Client client;

        public SelectLockToManageViewModel(INavigationService navigation, RenritoPhoneCoreApi core, string coreToken,
            Client client = null) : base(navigation, core, coreToken)
        {
            this.client = client;

            OpenFenrarenConfigurationCommand = new AsyncCommand(OpenFenrarenConfiguration, () => !IsBusy && client != null);
        }

        #region public commands

        public AsyncCommand OpenFenrarenConfigurationCommand { get; }

        #endregion

        #region public properties

        /// <summary>
        /// Requires the authorization permission, a client and the settable flag to all be true.
        /// The value is computed again on each read.
        /// </summary>
        public bool ShowFenrarenConfiguration => core.AssistedLivingManager.Authorization.Permissions.EnableFenrarenSigning && client != null && EnableFenrarenConfiguration;
        public bool EnableFenrarenConfiguration { get; set; }

        #endregion

        #region command methods

        private async Task OpenFenrarenConfiguration()
        {
            // Guards direct calls, even though the command's can-execute check also requires a
            // client.
            if (client == null)
            {
                return;
            }
            IsBusy = true;
            try
            {
                OpenFenrarenMcssRequest openFenrarenRequest = new OpenFenrarenMcssRequest(client.SyncId, FenrarenProvider.RenritoHomeCare);
                openFenrarenRequest.Token = coreToken;
                openFenrarenRequest.ConfigureClientConnection = true;
                await core.ProcessRequest<OpenFenrarenMcssRequest, OpenFenrarenMcssResponse>(openFenrarenRequest);
            }
            catch (Exception ex)
            {
                await navigation.ShowErrorAlert(ex);
            }

            IsBusy = false;
        }
        #endregion
    }
}
