/*
 * Drives a Help-A-Friend popup in one of two roles, fixed at construction. When getHelp is true,
 * the device registers its Bluetooth address and sets up a server through the core; otherwise it
 * sends an assistant request. The command runs through the core's ProcessRequest and pops the
 * popup on success. On failure it turns the error into status and description text and swaps the
 * cancel button for a status image. Busy changes re-query the command states, and Cancel asks the
 * request created in the constructor to stop.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedResources.Resources;
using SharedUI.Navigation;
using SharedUI.ViewModels;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.Settings;
using DalviDex.AssistedLiving.DigitalKey.Request;
using DalviDex.AssistedLiving.DigitalKey.Response;
using TellaRen;
using TellaRen.Request;
using TellaRen.Response;

namespace VelriVex.ViewModels
{
    public class HelpAFriendViewModel : BaseViewModel<RenritoPhoneCoreApi>
    {
        // --------------------------------------------------
        // definitions
        // --------------------------------------------------

        private const string DEBUG_TAG = "HelpAFriendViewModel";

        /// <summary>
        /// Chosen once in the constructor; it decides both the initial description and which branch
        /// HelpAFriend takes.
        /// </summary>
        private readonly bool getHelp;
        /// <summary>
        /// Holds an assistant request when getHelp is false and a requester request when it is
        /// true; Cancel always acts on this instance.
        /// </summary>
        private readonly AbstractHelpFriendRequest helpAFriendRequest;

        // --------------------------------------------------
        // properties
        // --------------------------------------------------

        public AsyncCommand HelpAFriendCommand { get; private set; }
        public Command CancelCommand { get; private set; }
        private string descriptionText;
        public string DescriptionText
        {
            get { return descriptionText; }
            private set { SetProperty(ref descriptionText, value); }
        }

        private string statusText = String.Empty;
        public string StatusText
        {
            get { return statusText; }
            private set { SetProperty(ref statusText, value); }
        }

        /// <summary>
        /// The popup starts with the description and cancel button visible and the status image
        /// hidden; every failure path turns cancel off and the image on.
        /// </summary>
        private bool showDescription = true;
        public bool ShowDescription
        {
            get { return showDescription; }
            private set { SetProperty(ref showDescription, value); }
        }

        private bool showStatusImage = false;
        public bool ShowStatusImage
        {
            get { return showStatusImage; }
            private set { SetProperty(ref showStatusImage, value); }
        }

        private bool showCancel = true;
        public bool ShowCancel
        {
            get { return showCancel; }
            private set { SetProperty(ref showCancel, value); }
        }

        // --------------------------------------------------
        // public methods
        // --------------------------------------------------

        public HelpAFriendViewModel(bool getHelp, INavigationService navigation, RenritoPhoneCoreApi core,
            string coreToken) : base(navigation, core, coreToken)
        {
            this.getHelp = getHelp;

            if (!getHelp)
            {
                helpAFriendRequest = new HelpFriendAssistantRequest();
                DescriptionText = SharedResource.TextHelpFriendAssistantHelpLine1;
            }
            else
            {
                helpAFriendRequest = new HelpFriendRequesterRequest();
                DescriptionText = SharedResource.TextHelpAFriendOtherDevice;
            }

            // The command can run only while the view model is not busy; OnIsBusyChanged raises
            // the change notification so bound buttons re-evaluate this.
            HelpAFriendCommand = new AsyncCommand(HelpAFriend, () => !IsBusy);
            CancelCommand = new Command(Cancel);
        }

        public override async Task Init()
        {
            await base.Init();

            Logger.Info(DEBUG_TAG, "ViewModel is initializing");
        }

        // --------------------------------------------------
        // protected methods
        // --------------------------------------------------

        protected override async Task OnIsBusyChanged()
        {
            await base.OnIsBusyChanged();

            // Without these calls, bound controls would keep the enabled state they had before
            // IsBusy changed.
            HelpAFriendCommand.RaiseCanExecuteChanged();
            CancelCommand.ChangeCanExecute();
        }

        // --------------------------------------------------
        // private methods
        // --------------------------------------------------

        private async Task HelpAFriend()
        {
            try
            {
                // The @ prefix only writes the identifier verbatim; this is the ordinary getHelp
                // field.
                if (@getHelp)
                {
                    // request help with bluetooth address
                    var response =
                        await core.ProcessRequest<RegisterBluetoothAddressAndSetupServerRequest, RegisterBluetoothAddressResponse>(
                            new RegisterBluetoothAddressAndSetupServerRequest(core.Settings.GetCoreSetting<string>(AssistedLivingSettingTypes.DeviceBluetoothAddress)));

                    // A failed response is handled here without an exception and returns before
                    // the popup is dismissed, so the popup stays open and shows the error.
                    if (!response.IsSuccess)
                    {
                        Logger.Error(DEBUG_TAG,
                            $"Failed to request Help-A-Friend: {response.ErrorTitle} - {response.ErrorText} ar {response.ErrorPosition}");
                        StatusText = response.ErrorText;
                        ShowCancel = false;
                        ShowStatusImage = true;
                        ShowDescription = true;
                        // The error text becomes a resource key by replacing dots and square
                        // brackets with underscores, e.g. "A.B[2]" becomes "A_B_2_".
                        string translatedError =
                            response.ErrorText
                                .Replace('.', '_')
                                .Replace('[', '_')
                                .Replace(']', '_');

                        DescriptionText = SharedResource.ResourceManager.GetString(translatedError);

                        // When no resource matches that key, the description falls back to the
                        // error title.
                        if (String.IsNullOrEmpty(DescriptionText))
                            DescriptionText = response.ErrorTitle;

                        return;
                    }
                }
                else
                {
                    // The response is not inspected, so in this role only an exception counts as
                    // failure.
                    await core.ProcessRequest<HelpFriendAssistantRequest, HelpFriendResponse>(
                        helpAFriendRequest as HelpFriendAssistantRequest);
                }

                // dismiss popup
                await navigation.PopPopupAsync();
            }
            catch (DigitalKeyException nkex)
            {
                Logger.Error(DEBUG_TAG,
                    $"Failed to request Help-A-Friend: {nkex.Message}", nkex);

                // Every DigitalKeyException hides the cancel button; exceptions of other types are
                // not caught here and propagate out of this method.
                ShowCancel = false;

                // The four Bluetooth codes each map to a fixed text written to both status and
                // description; any other code shows the exception message as status and leaves the
                // current description in place.
                switch (nkex.GetEnumErrorCode())
                {
                    case DigitalKeyErrorCode.BluetoothDeviceNotFound:
                        StatusText = DescriptionText = SharedResource.TextHelpAFriendBluetoothGaveUp;
                        break;
                    case DigitalKeyErrorCode.BluetoothConnectionFailed:
                        StatusText = DescriptionText = SharedResource.TextHelpAFriendCallFailed;
                        break;
                    case DigitalKeyErrorCode.BluetoothCommandTimeout:
                        StatusText = DescriptionText = SharedResource.TextHelpAFriendCallFailedToStart;
                        break;
                    case DigitalKeyErrorCode.BluetoothConnectionLost:
                        StatusText = DescriptionText = SharedResource.TextHelpAFriendCallFolded;
                        break;
                    default:
                        StatusText = nkex.Message;
                        break;
                }

                ShowStatusImage = true;
                ShowDescription = true;
            }
        }

        private void Cancel()
        {
            // Cancel reports whether the request could be stopped; when it returns false, nothing
            // on screen changes.
            if (helpAFriendRequest.Cancel())
            {
                ShowCancel = false;
                ShowDescription = false;
            }
        }

        /// <summary>
        /// Only a non-null message updates the status; the cancel flag, progress and cancel text
        /// are ignored.
        /// </summary>
        private void Core_CoreStatusUpdate(string message, bool showCancel, int progress, string canceltext = null)
        {
            if (message != null) StatusText = message;
        }
    }
}
