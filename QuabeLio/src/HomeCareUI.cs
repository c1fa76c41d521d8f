/*
 * The home care app's Xamarin.Forms application object. The constructor subscribes to three core
 * events: screen lock on, screen lock off and forced logout. It then shows a splash page as the
 * flyout detail, and Dispose removes the same three handlers. OnSleep and OnResume record the
 * sleep state on Core and send a suspension or focus request to the core. An NFC tag arrives
 * either from a background scan or from a precision scan started by tapping the icon. Either way
 * Nfc_OnBackgroundScan resolves the tag to a client and starts or ends that client's activity,
 * depending on whether an activity is currently active.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using DalviDex.AssistedLiving;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Extensions;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using QuabeLio.Appearance;
using static QuabeLio.Appearance.RenritoViews;
using QuabeLio.Deeplinks;
using QuabeLio.Helpers;
using QuabeLio.Pages.Common;
using QuabeLio.Pages.Common.Flyout;
using QuabeLio.Pages.TimeAndAttendance;
using QuabeLio.Viewmodels.Common;
using QuabeLio.Viewmodels;
using TellaRen;
using TellaRen.Exceptions;
using TellaRen.Request;
using TellaRen.Response;
using VelriVex;
using SharedCore.Device;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Model;
using SharedCore.NFC;
using SharedCore.Time;
using SharedCore.Request;
using SharedCore.Response;
using SharedUI;
using SharedUI.Controls.InformationSegments;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using SharedUI.ViewModels;
using SharedResources.Resources;
using SharedCore;
using SharedUI.Popup;

namespace QuabeLio
{
	public class HomeCareUI : AbstractVelriVex
	{
		
		private const string DEBUG_TAG = nameof(HomeCareUI);

		public HomeCareUI(RenritoPhoneCoreApi api) : base(api)
		{
			// These three subscriptions are undone one for one in Dispose, so adding or removing
			// one here must be mirrored there.
			Core.ActivateScreenLock += ActivateScreenlock;
			Core.InactivateScreenLock += DeactivateScreenlock;
			Core.ResourceHasBeenLoggedOut += renritoAPI_ResourceHasBeenLoggedOut;

			DeepLinkManager = new DeepLinkManager(this.NavigationService, Core);

            // Both pages passed here are empty Page instances; the detail is replaced by the
            // splash navigation page a few lines below.
            FlyoutPage = new HomeCareFlyoutPage(new Page(), new Page());

            var splashViewModel = new SplashViewModel(NavigationService, Core);
            var splash = new SplashPage(NavigationService, splashViewModel);
			// The splash page is initialised before being wrapped in the navigation page and shown
			// as MainPage.
			splash.InitializePage();
			FlyoutPage.Detail = new SharedUI.Pages.CustomNavigationPage(splash);
			MainPage = FlyoutPage;
		}

		/// <summary>
		/// Throws InvalidCastException when the running SharedAppUI is not a HomeCareUI; the logout
		/// and screen-unlock handlers below rely on it to reach NavigationService.
		/// </summary>
		public static HomeCareUI Current
		{
			get
			{
				if (SharedAppUI.Current is HomeCareUI hcUI)
					return hcUI;

				throw new InvalidCastException();
			}
		}

		public DeepLinkManager DeepLinkManager { get; }

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			Core.ActivateScreenLock -= ActivateScreenlock;
			Core.InactivateScreenLock -= DeactivateScreenlock;
			Core.ResourceHasBeenLoggedOut -= renritoAPI_ResourceHasBeenLoggedOut;
		}

		#region Lifecycle events

		protected override void OnStart()
		{
			base.OnStart();
		}

		/// <summary>
		/// The sleep flag and time are set before the core request is awaited, so they are recorded
		/// even when the suspension request throws.
		/// </summary>
		protected override async void OnSleep()
		{
			base.OnSleep();

			Core.IsInSleep = true;
			Core.EnteredSleepAt = TimeManager.GetUnverifiedTimeLocal();
			try
			{
				var request = new PrepareForSuspensionRequest();
				var response = await Core.ProcessRequest<PrepareForSuspensionRequest, PrepareForSuspensionResponse>(request);
            }
            catch (Exception e)
			{
				// Core and shared-core exceptions are logged at info level with only their error
				// code; any other exception is logged at error level with the full exception.
				if (e is TellaRenException core)
				{
					Logger.Info(DEBUG_TAG, $"Unable to prepare app for suspension, due to: {core.GetEnumErrorCode()}");
				}
				else if (e is SharedCoreException shared)
				{
					Logger.Info(DEBUG_TAG, $"Unable to prepare app for suspension, due to: {shared.GetEnumErrorCode()}");
				}
				else
				{
					Logger.Error(DEBUG_TAG, $"Unable to prepare app for suspension, due exception: {e}", e);
				}
			}
		}

		/// <summary>
		/// Reverses OnSleep: clears the sleep flag, resets EnteredSleepAt to its default and tells
		/// the core the app regained focus; any failure is only logged.
		/// </summary>
		protected override async void OnResume()
		{
			base.OnResume();

			try
			{
				Core.IsInSleep = false;
				Core.EnteredSleepAt = default;
				var req = new FocusChangeRequest { Token = await SharedAppUI.AppToken(), GotFocus = true };
				await Core.ProcessRequest<FocusChangeRequest, FocusChangeResponse>(req);
			}
			catch (Exception ex)
			{
				Logger.Error(DEBUG_TAG, "Exception occured: " + ex, ex);
			}
		}
		#endregion

		/// <summary>
		/// The awaited work ends once the UI lambda is queued on the main thread; the alert, logout
		/// request and navigation to the login view run later inside that lambda.
		/// </summary>
		private async Task renritoAPI_ResourceHasBeenLoggedOut(string reason)
		{
			await SharedAppUI.TestGurka();
			Device.BeginInvokeOnMainThread(async () =>
			{
				Logger.Info(DEBUG_TAG, "Core told us to logout, processing force logout");
				await NavigationService.ShowAlert(reason, SharedResource.TextInfo, SharedResource.ButtonClose);
				await NavigationService.ShowProgress(reason, false);

				try
				{
					var req = new LogoutRequest { Token = await SharedAppUI.AppToken(), LogoutReason = reason };
					await Core.ProcessRequest<LogoutRequest, LogoutResponse>(req);
					Logger.Info(DEBUG_TAG, "Force logout complete, switching to loginpage");
					await RenritoViews.PushLoginView(Current.NavigationService);
				}
				catch (Exception logoutEx)
				{
					Logger.Error("RenritoPhoneSharedCore.LogoutResource", $"Exception during Forced logout: {logoutEx.Message}", logoutEx);
				}

				// Runs whether the logout succeeded or failed, because the catch above only logs
				// the exception.
				await NavigationService.HideProgress();
			});
		}

		/// <summary>
		/// Returns true when a ScreenLockPage is already on the modal stack or has just been
		/// pushed, and false without showing anything when IsSleeping is set.
		/// </summary>
		internal async Task<bool> ActivateScreenlock()
		{
			if (NavigationService.ModalStack.Any(modal => modal is ScreenLockPage))
			{
				Logger.Debug(DEBUG_TAG, "Screenlock already displaying, returning success");
				return true;
			}
			if (IsSleeping)
			{
				Logger.Debug(DEBUG_TAG, "No Screenlock activated due to app is in background, screenlock will be activated on app-resume");
				return false;
			}

			await SharedEssentials.GetMainThread.InvokeOnMainThreadAsync(async () =>
			{
				// Closes the flyout menu and disables its swipe gesture while locked;
				// DeactivateScreenlock turns the gesture back on.
				FlyoutPage.IsPresented = false;
				FlyoutPage.IsGestureEnabled = false;

				var viewModel = new ScreenLockViewModel(NavigationService, Core, await SharedAppUI.AppToken());
				await viewModel.Init();
				var screenLockPage = new ScreenLockPage(NavigationService, viewModel);

				Logger.Debug(DEBUG_TAG, "Pushing Screenlock for display");
				// Make sure the screenlock becomes the display and not the popup
				if (NavigationService.PopupStack.Count > 0 && NavigationService.PopupStack.Last() is AbstractActionsheetPopupPage<ActionsheetSegment>)
				{
					// Only an actionsheet popup on top of the popup stack is dismissed; other
					// popups are left in place.
					await NavigationService.PopPopupAsync();
				}
				await NavigationService.PushModalAsync(screenLockPage);
				// Progress display is paused while the lock is shown and resumed in
				// DeactivateScreenlock.
				await NavigationService.PauseProgress();
			});
			return true;
		}

		/// <summary>
		/// Resumes progress, pops the topmost modal page and re-enables the flyout gesture, undoing
		/// the steps taken in ActivateScreenlock.
		/// </summary>
		private async Task DeactivateScreenlock()
		{
			await SharedAppUI.TestGurka();
			await Current.NavigationService.ResumeProgress();
			await Current.NavigationService.Navigation.PopModalAsync();
			FlyoutPage.IsGestureEnabled = true;
		}

		public async void NfcManager_NfcScanOngoingRequest(object sender, EventArgs e)
		{
			Logger.Warn(DEBUG_TAG, "Nfc scanned during ongoing Nfc request");
			await NavigationService.ShowToast(SharedResource.ExceptionNFCNotAvailable);
		}

		/// <summary>
		/// Resolves a scanned tag to a client through the core and, with the matching permission,
		/// ends that client's active activity or starts a new one. Refusals are shown as alerts,
		/// and errors are shown through ShowErrorAlert.
		/// </summary>
		public async Task Nfc_OnBackgroundScan(NfcScannedTag e)
		{
			Logger.Debug(DEBUG_TAG, $"Main NFC Scan-event received, TagId: {e.Id.MaskWithStars()}");

			// While the screen lock is active, scans are dropped silently, with no alert.
			if (Core.ScreenLockActive)
			{
				Logger.Info(DEBUG_TAG, "Scan ignored, screenlock active");
				return;
			}

			// The finally block of the try below resumes this timer.
			Core.RequestTimerPause();
			if (Core.ActiveWorkspace == null)
			{
				Logger.Info(DEBUG_TAG, "No active workspace found to handle the incoming NFC scan");
				await NavigationService.ShowAlert(SharedResource.TextNoWorkshiftsFound);
				return;
			}

			try
			{
				// Scans are refused whenever an EditClientActivityPage is anywhere in the
				// navigation stack, not only when it is on top.
				var editPageIsActive = NavigationService.NavigationStack.Any(page => page is EditClientActivityPage);
				if (editPageIsActive)
				{
					await NavigationService.ShowAlert(SharedResource.TextNFCScanNotAllowedDuringEdit);
					return;
				}

				//See if client exist with this NFC Serialnumber
				var getClientByNfcResponse = await Core.ProcessRequest<DalviDex.AssistedLiving.TimeAndAttendance.Request.GetClientsByNfcRequest, DalviDex.AssistedLiving.Response.GetClientsResponse>(new DalviDex.AssistedLiving.TimeAndAttendance.Request.GetClientsByNfcRequest
				{
					Token = await SharedAppUI.AppToken(),
					NFCIdentifier = e.Id
				});

				// No matching client gives an alert; when several clients match, only the first
				// one is used below.
				if (getClientByNfcResponse.Clients.Count == 0)
				{
					Logger.Debug(DEBUG_TAG, $"No client found for the scanned NFCTag. NFCTag ID: {e.Id.MaskWithStars()}");
					await NavigationService.ShowAlert(SharedResource.TextNoClientForThisNFC);
					return;
				}

				//We found one client, check current activity status
				if (Core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity != null) //end current activity
				{
					// The end branch is taken when the current workspace has an active client
					// activity and requires the AllowEndActivityWithNFC permission.
					if (!Core.TimeAndAttendance.Authorization.Permissions.AllowEndActivityWithNFC)
					{
						Logger.Info(DEBUG_TAG, "Premission to Auto-End Activity with NFC is denied.");
						await NavigationService.ShowAlert(SharedResource.TextMissingPermissionEndActivityNfc);
						return;
					}

					var client = getClientByNfcResponse.Clients.FirstOrDefault();
					if (client == null) { throw new AssistedLivingException(AssistedLivingErrorCode.MissingClient); }

					// The tag must belong to the client of the active activity. For example, if
					// the active activity is for client 42 and the tag resolves to client 7, an
					// alert is shown and nothing is ended.
					if (client.ObjectId != Core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity.ClientId)
					{
						Logger.Info(DEBUG_TAG, $"Not the correct NFCTag was scanned to End the current Clientactivity. ClientID: {client.ObjectId} NFCTag ID: {e.Id.MaskWithStars()}");
						await NavigationService.ShowAlert(SharedResource.TextNfcDoesNotBelongToActiveClient);
						return;
					}

					Logger.Debug(DEBUG_TAG, $"Attempting to End ClientActivity by autoscanning NFC, ClientID: {client.ObjectId} NFCTag: {e.Id.MaskWithStars()}");
					// The client's NFC object is looked up from the model; its ObjectId is passed
					// below as the preselected NFC receipt for the operation.
					var clientNfc = await client.ClientNFC(Core.TimeAndAttendance.Model);
					if (clientNfc == null)
					{
						throw new InvalidOperationException("Missing NFC");
					}
					var operationHelper = new ActivityOperationHelper(NavigationService, Core, await SharedAppUI.AppToken(), client, ActivityOperation.End);
					await operationHelper.ProcessActivityWithPreselectedReceipt(RenritoObjectType.NFC, clientNfc.ObjectId); //Preselecting Receipt that we have successfully scanned
				}
				else //Start new activity
				{
					// The start branch runs when no activity is active and requires the
					// AllowStartActivityWithNFC permission.
					if (!Core.TimeAndAttendance.Authorization.Permissions.AllowStartActivityWithNFC)
					{
						Logger.Info(DEBUG_TAG, "Premission to Auto-Start Activity with NFC is denied.");
						await NavigationService.ShowAlert(SharedResource.TextMissingPermissionStartActivityNfc);
						return;
					}

					var client = getClientByNfcResponse.Clients.FirstOrDefault();
					if (client == null) { throw new AssistedLivingException(AssistedLivingErrorCode.MissingClient); }

					Logger.Debug(DEBUG_TAG, $"Attempting to Start ClientActivity by autoscanning NFC, ClientID: {client.ObjectId} NFCTag: {e.Id.MaskWithStars()}");
					var clientNfc = await client.ClientNFC(Core.TimeAndAttendance.Model);
					if (clientNfc == null)
					{
						throw new InvalidOperationException("Missing NFC");
					}
					var operationHelper = new ActivityOperationHelper(NavigationService, Core, await SharedAppUI.AppToken(), client, ActivityOperation.Start);
					await operationHelper.ProcessActivityWithPreselectedReceipt(RenritoObjectType.NFC, clientNfc.ObjectId); //Preselecting Receipt that we have successfully scanned
				}
			}
			catch (TellaRenException pe)
			{
				// TellaRen exceptions are caught before the general handler; both log the
				// exception and show it in an error alert.
				Logger.Error(DEBUG_TAG, $"RenritoSharedCoreException occured during AutoScan NFC Exception: {pe}", pe);
				await NavigationService.ShowErrorAlert(pe);
			}
			catch (Exception ex)
			{
				Logger.Error(DEBUG_TAG, $"Exception occured during AutoScan NFC Exception: {ex}", ex);
				await NavigationService.ShowErrorAlert(ex);
			}
			finally
			{
				Core.RequestTimerResume();
			}
		}

		/// <summary>
		/// Starts a precision scan through the core; when the response carries a tag it goes
		/// through the same handling as a background scan, and when it carries no tag nothing
		/// further happens.
		/// </summary>
		public override async Task NfcIconTapped()
		{
			var req = new StartPrecisionNfcScanRequest { };
			try
			{
				var resp = await Core.ProcessRequest<StartPrecisionNfcScanRequest, NfcScanResponse>(req);
				if (resp.NfcScannedTag != null)
				{
					await Nfc_OnBackgroundScan(resp.NfcScannedTag);
				}
			}
			catch (Exception ex)
			{
				Logger.Error(DEBUG_TAG, $"Error while trying to scan NFC through tapping icon. Ex: {ex}", ex);
				await NavigationService.ShowErrorAlert(ex);
			}
		}
	}
}
