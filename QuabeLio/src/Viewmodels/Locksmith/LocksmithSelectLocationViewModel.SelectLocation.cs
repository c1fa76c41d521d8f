using System;
using System.Threading.Tasks;
using SharedCore.Logging;
using DalviDex.AssistedLiving.DigitalKey.Request;
using DalviDex.AssistedLiving.DigitalKey.Response;
using QuabeLio.Pages.Common;

namespace QuabeLio.Viewmodels.Locksmith
{
    public partial class LocksmithSelectLocationViewModel
    {
        /// <summary>
        /// Connects the lock to the chosen location, as LocksmithSelectClientViewModel.SelectClient
        /// does for a client: the picker closed and back to the root on success, the error page otherwise.
        /// </summary>
        async Task SelectLocation()
        {
            try
            {
                await core.ProcessRequest<ConnectLockToLocationRequest, ConnectLockToLocationResponse>(new ConnectLockToLocationRequest()
                {
                    Token = coreToken,
                    LockId = SelectedLock.ObjectId,
                    LocationId = int.Parse(SelectedLocationItem.Item.ObjectId)
                });

                await navigation.PopModalAsync();
                await navigation.PopToRootAsync();
            }
            catch (Exception ex)
            {
                Logger.Error(DEBUG_TAG, ex.Message, ex);
                await navigation.PushAsync(new ErrorPage(ex, core, coreToken));
            }
        }
    }
}
