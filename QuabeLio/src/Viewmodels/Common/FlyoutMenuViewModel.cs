/*
 * Backs the side flyout menu: it exposes one command per menu entry, a set of Show...Segment flags
 * that decide which entries are visible, and the flows each entry runs. Visibility depends on
 * IsLoggedIn and IsRegistered, which app state events set, and on a legacy-mode flag that is read
 * from core settings and refreshed when that setting changes. Handlers that toggle IsBusy trigger
 * OnIsBusyChanged, which re-queries each command's CanExecute so entries are disabled while a flow
 * runs. Most flows ask a question, show progress, send a request through core.ProcessRequest or
 * open a page through navigation, and report failures with ShowErrorAlert. Dispose removes the two
 * subscriptions made in the constructor.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Response;
using DalviDex.AssistedLiving.Server;
using TellaRen;
using TellaRen.Exceptions;
using TellaRen.Request;
using TellaRen.Response;
using VelriVex;
using VelriVex.Appearance;
using VelriVex.Pages;
using VelriVex.ViewModels;
using QuabeLio.Appearance;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using TaskExtensions = SharedCore.Helpers.TaskExtensions;
using DalviDex.AssistedLiving.Settings;
using SharedCore;
using SharedCore.Logging;
using SharedCore.Logging.Azure;
using SharedCore.Request;
using SharedCore.Settings.Model;
using SharedCore.Device;
using SharedCore.Server;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Navigation;
using SharedUI.Pages;
using SharedUI.Popup;
using SharedUI.ViewModels;
using DalviDex.AssistedLiving.DigitalKey.Settings;

namespace QuabeLio.Viewmodels.Common
{
	/// <summary>
	/// Not partial, so core, navigation, coreToken, IsBusy and the SetProperty/OnPropertyChanged
	/// helpers used below all come from the generic base, bound here to RenritoPhoneCoreApi.
	/// </summary>
	public class FlyoutMenuViewModel : SharedFlyoutMenuViewModel<RenritoPhoneCoreApi>
	{
		const string DEBUG_TAG = nameof(FlyoutMenuViewModel);

		/// <summary>
		/// Computed once in the constructor and never updated; it gates the help-a-friend and
		/// legacy-mode entries.
		/// </summary>
		readonly bool isAndroidDevice;
		/// <summary>
		/// Kept in a field because the public ActivateLegacyModeCommand property returns null while
		/// legacy mode is active, yet the command must still exist for when it is handed out again.
		/// </summary>
		readonly AsyncCommand activateLegacyModeCommand;

		bool isLoggedIn;
		bool isRegistered;
		bool isLegacyModeActive;
		/// <summary>
		/// Written on each countdown step of CrashWithDelay and bound through CrashWithDelayText.
		/// </summary>
		string crashWithDelayText;

		/// <summary>
		/// Stays null until CheckServerConnection has run once, since nothing else assigns it.
		/// </summary>
		ImageSource serverConnectionImageSource;

		public FlyoutMenuViewModel(INavigationService navigation, RenritoPhoneCoreApi core)
			: base(navigation, core, string.Empty)
		{
			// Exact, case-sensitive comparison with the Xamarin.Forms platform string, so any
			// other platform yields false.
			this.isAndroidDevice = Device.RuntimePlatform.Equals("Android");
			// Goes through the property setter so the text, icon and command notifications fire;
			// Settings_CoreSettingChanged keeps the flag in sync afterwards.
			this.IsLegacyModeActive = core.Settings.GetCoreSetting<bool>(AssistedLivingSettingTypes.LegacyModeActivated);

            // Both subscriptions are undone in Dispose; without that, the app-state source and
            // core.Settings would keep this view model alive and keep calling into it.
            HomeCareUI.Current.AppStateChangedEvent += OnAppStateChanged;
            core.Settings.CoreSettingChanged += Settings_CoreSettingChanged;

            // Each Task-returning flow is wrapped in ForgetOrThrow so a synchronous Command can
            // start it without awaiting; the !IsBusy predicate is re-queried in OnIsBusyChanged.
            UpgradeCommand = new Command(() => TaskExtensions.ForgetOrThrow(SharedUI.Helpers.Common.CheckSoftwareUpdate(navigation, core)), () => !IsBusy);
			ReregisterCommand = new Command(() => TaskExtensions.ForgetOrThrow(Reregister()), () => !IsBusy);
			DeleteDataCommand = new Command(() => TaskExtensions.ForgetOrThrow(DeleteData()), () => !IsBusy);
			LogoutCommand = new Command(() => TaskExtensions.ForgetOrThrow(Logout()), () => !IsBusy);
			SyncDataCommand = new Command(() => TaskExtensions.ForgetOrThrow(SyncData()), () => !IsBusy);
			LockAppCommand = new Command(() => TaskExtensions.ForgetOrThrow(LockApp()), () => !IsBusy);
			ChangePasswordCommand = new Command(() => TaskExtensions.ForgetOrThrow(ChangePassword()), () => !IsBusy);
			HelpAFriendCommand = new Command(() => TaskExtensions.ForgetOrThrow(HelpAFriend()), () => !IsBusy);
			// HelpAFriendInfo is synchronous, so it is called directly without the ForgetOrThrow
			// wrapper.
			HelpAFriendInfoCommand = new Command(() => HelpAFriendInfo(), () => !IsBusy);
			// An AsyncCommand takes the Task-returning delegate directly; its CanExecute is
			// refreshed through RaiseCanExecuteChanged rather than ChangeCanExecute.
			this.activateLegacyModeCommand = new AsyncCommand(() => ActivateLegacyMode(), () => !IsBusy);
			AboutCommand = new Command(() => TaskExtensions.ForgetOrThrow(About()), () => !IsBusy);
			CheckServerConnectionCommand = new Command(() => TaskExtensions.ForgetOrThrow(CheckServerConnection()), () => !IsBusy);
			ReportProblemCommand = new Command(() => TaskExtensions.ForgetOrThrow(ReportProblem()), () => !IsBusy);
			CrashCommand = new Command(() => Crash(), () => !IsBusy);
			// No CanExecute delegate is given, so this entry stays enabled even while IsBusy is
			// true.
			CrashWithDelayCommand = new Command(() => CrashWithDelay());
			AppCenterCrashCommand = new Command(() => AppCenterCrash(), () => !IsBusy);
			AtlantisDebugCommand = new Command(() => TaskExtensions.ForgetOrThrow(AtlantisDebug()), () => !IsBusy);
			TestLocksCommand = new Command(() => TaskExtensions.ForgetOrThrow(TestLocks()), () => !IsBusy);
		}

		public Command UpgradeCommand { get; }

		public Command ReregisterCommand { get; }

		public Command DeleteDataCommand { get; }

		public Command LogoutCommand { get; }

		public Command SyncDataCommand { get; }

		public Command LockAppCommand { get; }

		public Command ChangePasswordCommand { get; }

		public Command HelpAFriendCommand { get; }

		public Command HelpAFriendInfoCommand { get; }

		/// <summary>
		/// While legacy mode is active the bound entry receives null and has no command; the
		/// IsLegacyModeActive setter raises a change for this property so bindings re-read it when
		/// the flag flips.
		/// </summary>
		public AsyncCommand ActivateLegacyModeCommand => this.IsLegacyModeActive ? null : this.activateLegacyModeCommand;

		public Command AboutCommand { get; }

		public Command CheckServerConnectionCommand { get; }

		public Command ReportProblemCommand { get; }

		public Command CrashCommand { get; }

		public Command CrashWithDelayCommand { get; }

		public Command AppCenterCrashCommand { get; }

		public Command AtlantisDebugCommand { get; }

		public Command TestLocksCommand { get; }

		public bool IsLoggedIn
		{
			get => this.isLoggedIn;

			set
			{
				// SetProperty returns true only when the value actually changes, so repeated
				// identical app states raise nothing; every property below reads IsLoggedIn.
				if (this.SetProperty(ref this.isLoggedIn, value))
				{
					this.OnPropertyChanged(nameof(ShowUpgradeSegment));
					this.OnPropertyChanged(nameof(ShowReregisterSegment));
					this.OnPropertyChanged(nameof(ShowDeleteDataSegment));
					this.OnPropertyChanged(nameof(HeaderImageSource));
					this.OnPropertyChanged(nameof(ResourceName));
					this.OnPropertyChanged(nameof(ResourceId));
					this.OnPropertyChanged(nameof(ShowResourceSegment));
					this.OnPropertyChanged(nameof(ShowLogoutSegment));
					this.OnPropertyChanged(nameof(ShowSyncDataSegment));
					this.OnPropertyChanged(nameof(ShowLockAppSegment));
					this.OnPropertyChanged(nameof(ShowChangePasswordSegment));
					this.OnPropertyChanged(nameof(ShowHelpAFriendSegment));
					this.OnPropertyChanged(nameof(ShowLegacyModeSegment));
				}
				
			}
		}

		public bool IsRegistered
		{
			get => this.isRegistered;

			set
			{
				// Only these four derived properties read IsRegistered, so only they are re-raised
				// here.
				if (this.SetProperty(ref this.isRegistered, value))
				{
					this.OnPropertyChanged(nameof(ShowReregisterSegment));
					this.OnPropertyChanged(nameof(ShowDeleteDataSegment));
					this.OnPropertyChanged(nameof(ShowHelpAFriendSegment));
					this.OnPropertyChanged(nameof(ShowLegacyModeSegment));
				}
				
			}
		}

		/// <summary>
		/// Falls back to TextInfoMissing when CoreInfo is null or has no logged-in resource name.
		/// </summary>
		public string ResourceName => this.core.CoreInfo?.LoggedinResource ?? SharedResource.TextInfoMissing;

		/// <summary>
		/// Label, a space, then the id; for example an id of 17 gives TextResourceId followed by "
		/// 17", and a null CoreInfo gives the label followed by TextInfoMissing.
		/// </summary>
		public string ResourceId => $"{SharedResource.TextResourceId} {this.core.CoreInfo?.LoggedInResourceId ?? SharedResource.TextInfoMissing}";

		public bool IsLegacyModeActive
		{
			get => this.isLegacyModeActive;

			// Private setter: only the constructor and Settings_CoreSettingChanged write it, both
			// from the stored LegacyModeActivated setting.
			private set
			{
				if (this.SetProperty(ref this.isLegacyModeActive, value))
				{
					this.OnPropertyChanged(nameof(LegacyModeText));
					this.OnPropertyChanged(nameof(LegacyModeIcon));
					this.OnPropertyChanged(nameof(ActivateLegacyModeCommand));
				}
				
			}
		}

		public string LegacyModeText => this.IsLegacyModeActive ? SharedResource.TextLegacyModeActive : SharedResource.TextActivateLegacyMode;

		/// <summary>
		/// Both icons use size 24.0 with no colour argument; only the glyph differs between the two
		/// states.
		/// </summary>
		public ImageSource LegacyModeIcon => this.IsLegacyModeActive ? SharedControls.LoadIconAsSource("\uE970", null, 24.0) : SharedControls.LoadIconAsSource("\uE91B", null, 24.0);

		public string CrashWithDelayText
		{
			get => this.crashWithDelayText;

			set => this.SetProperty(ref this.crashWithDelayText, value);
		}

		/// <summary>
		/// Re-raised from the IsLoggedIn setter, so the header image swaps on login and logout.
		/// </summary>
		public ImageSource HeaderImageSource => SharedControls.LoadImageSource(this.IsLoggedIn ? DalviDexSharedImages.HcFlyoutLoggedIn : DalviDexSharedImages.HcFlyoutLoggedOut);

		public ImageSource ServerConnectionImageSource
		{
			get => this.serverConnectionImageSource;

			set => this.SetProperty(ref this.serverConnectionImageSource, value);
		}

		/// <summary>
		/// Shown only when logged out and the install source is Google Play or Huawei; the source
		/// is queried up to twice, and the flag is re-raised only when IsLoggedIn changes.
		/// </summary>
		public bool ShowUpgradeSegment => !this.IsLoggedIn && (this.core.NativeImplementations.GetInstallationSourceType() == InstallationSourceType.GooglePlay || this.core.NativeImplementations.GetInstallationSourceType() == InstallationSourceType.Huawei);

		/// <summary>
		/// True only for a registered device with no user logged in; ShowDeleteDataSegment uses the
		/// same condition.
		/// </summary>
		public bool ShowReregisterSegment => !this.IsLoggedIn && this.IsRegistered;

		public bool ShowDeleteDataSegment => !this.IsLoggedIn && this.IsRegistered;

		/// <summary>
		/// These four segments simply mirror IsLoggedIn and are all re-raised from its setter.
		/// </summary>
		public bool ShowResourceSegment => this.IsLoggedIn;

		public bool ShowLogoutSegment => this.IsLoggedIn;

		public bool ShowSyncDataSegment => this.IsLoggedIn;

		/// <summary>
		/// Shown whenever the user is logged in, whatever the login method.
		/// </summary>
		public bool ShowLockAppSegment => this.IsLoggedIn;

		public bool ShowChangePasswordSegment => this.IsLoggedIn;

		/// <summary>
		/// With a null CoreInfo the comparison with Unkown is true, so on Android the entry shows
		/// even before CoreInfo is available.
		/// </summary>
		public bool ShowHelpAFriendSegment => this.isAndroidDevice && this.core.CoreInfo?.SystemLockProtocol != SystemLockProtocols.Unkown;

		/// <summary>
		/// Adds registered and logged out to the help-a-friend test, so the entry hides once a user
		/// logs in; a null CoreInfo also passes the protocol check.
		/// </summary>
		public bool ShowLegacyModeSegment => this.isAndroidDevice && this.core.CoreInfo?.SystemLockProtocol != SystemLockProtocols.Unkown && this.IsRegistered && !this.IsLoggedIn;

        protected override void Dispose(bool disposing)
        {
            // The base is disposed first, then both event handlers attached in the constructor are
            // detached.
            base.Dispose(disposing);
            HomeCareUI.Current.AppStateChangedEvent -= OnAppStateChanged;
            this.core.Settings.CoreSettingChanged -= Settings_CoreSettingChanged;
        }

        protected override async Task OnIsBusyChanged()
		{
			// Runs after the base reacts to the IsBusy change; each call below makes the bound
			// control re-query its !IsBusy predicate.
			await base.OnIsBusyChanged();

			this.UpgradeCommand.ChangeCanExecute();
			this.ReregisterCommand.ChangeCanExecute();
			this.DeleteDataCommand.ChangeCanExecute();
			this.LogoutCommand.ChangeCanExecute();
			this.SyncDataCommand.ChangeCanExecute();
			this.LockAppCommand.ChangeCanExecute();
			this.ChangePasswordCommand.ChangeCanExecute();
			this.HelpAFriendCommand.ChangeCanExecute();
			this.HelpAFriendInfoCommand.ChangeCanExecute();
			// Null-conditional because the property is null while legacy mode is active.
			this.ActivateLegacyModeCommand?.RaiseCanExecuteChanged();
			this.AboutCommand.ChangeCanExecute();
			this.CheckServerConnectionCommand.ChangeCanExecute();
			this.ReportProblemCommand.ChangeCanExecute();
			this.CrashCommand.ChangeCanExecute();
			this.CrashWithDelayCommand.ChangeCanExecute();
			this.AppCenterCrashCommand.ChangeCanExecute();
			this.AtlantisDebugCommand.ChangeCanExecute();
			this.TestLocksCommand.ChangeCanExecute();
		}

		/// <summary>
		/// Maps the app state onto the two flags. Any other state (Init) leaves both flags
		/// unchanged and is only logged.
		/// </summary>
		void OnAppStateChanged(object? sender, AppState e)
		{
			switch (e)
			{
				// IsRegistered is set before IsLoggedIn; each setter raises its own notifications,
				// so shared properties such as ShowReregisterSegment may be raised twice.
				case AppState.Unregistered:
					this.IsRegistered = false;
					this.IsLoggedIn = false;
					break;
				case AppState.LoggedOut:
					this.IsRegistered = true;
					this.IsLoggedIn = false;
					break;
				case AppState.LoggedIn:
					this.IsRegistered = true;
					this.IsLoggedIn = true;
					break;
				default:
					Logger.Info(DEBUG_TAG, $"Unexpected AppState enum value: {e}");
					break;
			}
		}

        Task Settings_CoreSettingChanged(CoreSettingType eventArgs)
        {
            // Every other setting change is ignored; the value is re-read from settings rather
            // than taken from the event.
            if (eventArgs == AssistedLivingSettingTypes.LegacyModeActivated)
            {
                this.IsLegacyModeActive = core.Settings.GetCoreSetting<bool>(AssistedLivingSettingTypes.LegacyModeActivated);
            }

            // The work is synchronous, so a completed task is returned to satisfy the handler's
            // Task signature.
            return Task.CompletedTask;
        }

        async Task Reregister()
		{
			try
			{
				// The question comes before IsBusy is set; on a No answer the early return still
				// runs the finally, which clears IsBusy.
				bool answer = await this.navigation.AskQuestion(SharedResource.TextAppInfoVerifyReregistrationTitle, SharedResource.TextAppInfoVerifyReregistration);

				if (!answer)
				{
					return;
				}

				this.IsBusy = true;

				PerformRegistrationViewModel viewModel = new PerformRegistrationViewModel(navigation, core)
				{
					DoReregistration = true
				};

				// The confirmation alert appears only when the registration view model raises
				// RegistrationCompleted; its task is not awaited inside the handler.
				viewModel.RegistrationCompleted += (sender, e) =>
				{
					this.navigation.ShowAlert(SharedResource.TextAppInfoReregistered, SharedResource.TextInfo, SharedResource.TextClose);
				};

				await viewModel.Init();

				PerformRegistrationPage page = new PerformRegistrationPage(viewModel);

				await page.InitializePage();

				await this.navigation.PushPopupAsync(page);

				// Raised so bindings re-read SystemLockProtocol from CoreInfo once the popup has
				// been pushed.
				OnPropertyChanged(nameof(ShowHelpAFriendSegment));
			}
			catch (Exception ex)
			{
				Logger.Error(DEBUG_TAG, $"Unhandled exception when reregistering: {ex}", ex);

				await this.navigation.ShowErrorAlert(ex);
			}
			finally
			{
				this.IsBusy = false;
			}
		}

		async Task DeleteData()
		{
			// Unlike Reregister, IsBusy is set before the question, so every entry stays disabled
			// while the dialog is open.
			this.IsBusy = true;

			// Capturing the error lets the finally hide the progress indicator before the error
			// alert opens, so the alert is not shown under the progress overlay.
			Exception? error = null;
			bool answer = await this.navigation.AskQuestion(SharedResource.TextQuestion, SharedResource.TextAppInfoVerifyErase);

			if (answer)
			{
				try
				{
					await this.navigation.ShowProgress(SharedResource.TextAppInfoErasingData, showCancel: false, caller: nameof(DeleteData));

					ClearSettingsRequest request = new ClearSettingsRequest
					{
						ClearSettings = true
					};

					await this.core.ProcessRequest<ClearSettingsRequest, ClearSettingsResponse>(request);

					// Progress is paused so the alert can show, then resumed before navigating to
					// the registration view.
					await this.navigation.PauseProgress();

					await this.navigation.ShowAlert(SharedResource.TextAppInfoDataErased, SharedResource.TextInfo, SharedResource.TextClose);

					await this.navigation.ResumeProgress();

					await RenritoViews.PushRegistrationView(this.navigation);
				}
				catch (Exception ex)
				{
					error = ex;
				}
				finally
				{
					await this.navigation.HideProgress(caller: nameof(DeleteData));

					if (error != null)
					{
						await this.navigation.ShowErrorAlert(error);
					}
				}
			}

			this.IsBusy = false;
		}

		async Task Logout()
		{
			this.IsBusy = true;

			// The explicit button texts replace the defaults; DoLogout runs only on confirmation,
			// and no exception handling surrounds it.
			bool answer = await this.navigation.AskQuestion(SharedResource.TextQuestion, SharedResource.TextAccountVerifyLogout, SharedResource.TextLogout, SharedResource.ButtonCancel);
			if (answer)
			{
				await QuabeLio.Helpers.Common.DoLogout(this.navigation);
			}

			this.IsBusy = false;
		}

		async Task SyncData()
		{
			this.IsBusy = true;

			Exception? error = null;
			bool answer = await this.navigation.AskQuestion(SharedResource.TextQuestion, SharedResource.TextAppInfoVerifySync);
			if (answer)
			{
				try
				{
					await this.navigation.ShowProgress(SharedResource.TextAppInfoSyncing, showCancel: false, caller: nameof(SyncData));
					// The timer starts before the token is fetched, so the logged time covers both
					// the token await and the sync request, formatted as a TimeSpan such as
					// 00:00:02.5000000.
					Stopwatch time = new Stopwatch();
					time.Start();

					ServerSyncRequest req = new ServerSyncRequest
					{
						Token = await SharedAppUI.AppToken()
					};
					await this.core.ProcessRequest<ServerSyncRequest, ServerSyncResponse>(req);

					time.Stop();
					Logger.Info(DEBUG_TAG, $"Server sync time taken; {time.Elapsed.ToString()}");

					// After a sync CoreInfo may carry a new resource name, id or lock protocol, so
					// these three bindings are re-raised.
					OnPropertyChanged(nameof(ResourceName));
					OnPropertyChanged(nameof(ResourceId));
					OnPropertyChanged(nameof(ShowHelpAFriendSegment));

					Logger.Info(DEBUG_TAG, $"Server Sync Completed, displaying {nameof(SharedResource.TextAppInfoDataSynced)}-dialog");
					await this.navigation.ShowAlert(SharedResource.TextAppInfoDataSynced, SharedResource.TextInfo, SharedResource.TextClose);
				}
				catch (Exception ex)
				{
					error = ex;
				}
				finally
				{
					await this.navigation.HideProgress(caller: nameof(SyncData));

					if (error != null)
					{
						await this.navigation.ShowErrorAlert(error);
					}
				}
			}

			this.IsBusy = false;
		}

		async Task LockApp()
		{
			this.IsBusy = true;

			try
			{
					// Fetches a fresh app token and sends a Lock operation; any failure is shown
					// with ShowErrorAlert, and IsBusy is cleared afterwards either way.
					ScreenLockRequest req = new ScreenLockRequest { Token = await SharedAppUI.AppToken() };

					req.Operation = ScreenLockRequest.ScreenLockRequestType.Lock;

					await this.core.ProcessRequest<ScreenLockRequest, ScreenLockResponse>(req);
			}
			catch (Exception ex)
			{
				await this.navigation.ShowErrorAlert(ex);
			}

			this.IsBusy = false;
		}

		async Task ChangePassword()
		{
			this.IsBusy = true;

			// Takes its token from AppStorage rather than coreToken; no try block surrounds this
			// flow.
			ChangePasswordViewModel viewModel = new ChangePasswordViewModel(this.navigation, this.core, await AppStorage.LoadToken());
			
			await viewModel.Init();

			// Page_Completed hides the keyboard and pops this modal once the password change is
			// reported.
			viewModel.OnPasswordChanged += Page_Completed;

			Pages.Common.ChangePasswordPage page = new Pages.Common.ChangePasswordPage(this.navigation, viewModel);
			
			await page.InitializePage();

			await this.navigation.PushModalAsync(page);

			this.IsBusy = false;
		}

		void HelpAFriendInfo()
		{
			this.IsBusy = true;

			// The alert task is not awaited, so IsBusy is cleared straight after the alert is
			// started; the two lines are separated by a blank line.
			TaskExtensions.ForgetOrThrow(this.navigation.ShowAlert($"{SharedResource.TextHelpAFriendLine1}{Environment.NewLine}{Environment.NewLine}{SharedResource.TextHelpAFriendLine2}", SharedResource.TextBluetoothAddress));

			this.IsBusy = false;
		}

		async Task HelpAFriend()
		{
			this.IsBusy = true;

			// Passes false as the first argument; ActivateLegacyMode builds the same view model
			// and page with true.
			HelpAFriendViewModel viewModel = new HelpAFriendViewModel(false, this.navigation, this.core, await AppStorage.LoadToken());
			await viewModel.Init();

			HelpMyFriendPage popupPage = new HelpMyFriendPage(viewModel);

			await this.navigation.PushPopupAsync(popupPage);

			this.IsBusy = false;
		}

		async Task ActivateLegacyMode()
		{
			// As in Reregister, the question comes first, so declining returns without touching
			// IsBusy.
			bool answer = await this.navigation.AskQuestion(SharedResource.TextHelpAFriend, $"{SharedResource.TextLegacyMode}\n\n{SharedResource.TextLegacyModeQuestion}");

			if (!answer)
            {
				return;
            }

			this.IsBusy = true;

			HelpAFriendViewModel viewModel = new HelpAFriendViewModel(true, this.navigation, this.core, await AppStorage.LoadToken());
			await viewModel.Init();

			HelpMyFriendPage popupPage = new HelpMyFriendPage(viewModel);

			await this.navigation.PushPopupAsync(popupPage);

			this.IsBusy = false;
		}

		async Task About()
		{
			this.IsBusy = true;

			// Uses the inherited coreToken instead of loading a token from storage.
			AboutViewModel viewModel = new AboutViewModel(this.navigation, this.core, this.coreToken);

			await viewModel.Init();

			Pages.Common.AboutPage page = new Pages.Common.AboutPage(this.navigation, viewModel);

			await page.InitializePage();

			await this.navigation.PushModalAsync(page);

			this.IsBusy = false;
		}

		async Task Page_Completed()
		{
			// DependencyService.Get may return null when no implementation is registered; the
			// null-conditional then skips hiding the keyboard.
			DependencyService.Get<INativeImplementations>()?.HideKeyboard();
			await this.navigation.PopModalAsync();
		}

		async Task CheckServerConnection()
		{
			this.IsBusy = true;

			await this.navigation.ShowProgress(SharedResource.TextCheckingServer, showCancel: false, caller: nameof(CheckServerConnection));

			Exception? error = null;
			// Stays Undetermined when CoreInfo is null or the check throws, which leads to the
			// default branch with the grey icon.
			ServerConnectionState status = ServerConnectionState.Undetermined;
			try
			{
				if (this.core.CoreInfo != null)
				{
					// refreshState forces a fresh round trip instead of a cached status.
					status = await this.core.CoreInfo.Connection.GetConnectionStatus<ServerConnection>(refreshState: true);
				}
			}
			catch (TellaRenException ex)
			{
				Logger.Error(DEBUG_TAG, $"RenritoException when checking server connection. Exception: {ex}", ex);
				error = ex;
			}
			catch (Exception ex)
			{
				Logger.Error(DEBUG_TAG, $"Exception when checking server connection. Exception: {ex}", ex);
				error = ex;
			}
			finally
			{
				await this.navigation.HideProgress(caller: nameof(CheckServerConnection));

				if (error != null)
				{
					await this.navigation.ShowErrorAlert(error);
				}
			}

			// Read whether or not the check succeeded; when non-null, its message is appended to
			// every alert except the no-internet one.
			Exception? remoteCommunicationError = this.core.CoreInfo?.Connection.GetLastHeartBeatException<ServerConnection>();
			// Empty when no heartbeat exception is recorded, so the alerts end with just a
			// newline.
			string debugString = remoteCommunicationError != null ? $"Status: {remoteCommunicationError?.Message}" : string.Empty;

			// The same glyph is used in each case: red for the three failure states, green for
			// Connected, and grey for anything else, including Undetermined.
			switch (status)
			{
				case ServerConnectionState.NoInternet:
					this.ServerConnectionImageSource = SharedControls.LoadIconAsSource("\uE953", SharedStyles.TomatoRed, 24.0);
					await this.navigation.ShowAlert($"{SharedResource.TextNoInternetAvailable}", null);
					break;
				case ServerConnectionState.NotAvailable:
					this.ServerConnectionImageSource = SharedControls.LoadIconAsSource("\uE953", SharedStyles.TomatoRed, 24.0);
					await this.navigation.ShowAlert($"{SharedResource.TextServerIsNotAvailable}{Environment.NewLine}{debugString}", null);
					break;
				case ServerConnectionState.RenritoCareNotAvailable:
					this.ServerConnectionImageSource = SharedControls.LoadIconAsSource("\uE953", SharedStyles.TomatoRed, 24.0);
					await this.navigation.ShowAlert($"{SharedResource.TextRenritoCareNotAvailable}{Environment.NewLine}{debugString}", null);
					break;
				case ServerConnectionState.Connected:
					this.ServerConnectionImageSource = SharedControls.LoadIconAsSource("\uE953", SharedStyles.PayDayGreen, 24.0);
					await this.navigation.ShowAlert($"{SharedResource.TextConnectionSuccessfull}{Environment.NewLine}{debugString}", null);
					break;
				default:
					this.ServerConnectionImageSource = SharedControls.LoadIconAsSource("\uE953", SharedStyles.PidgeonGray, 24.0);
					await this.navigation.ShowAlert($"{SharedResource.TextUnknownServerStatus}{Environment.NewLine}{debugString}", null);
					break;
			}

			this.IsBusy = false;
		}

		async Task ReportProblem()
		{
			this.IsBusy = true;

			// The lambda runs only when the view model invokes it, so its values reflect that
			// moment rather than the moment the page opened.
			ReportAProblemViewModel viewModel = new ReportAProblemViewModel(this.navigation, this.core, this.coreToken, () =>
			{
				AdditionalInformation info = new AdditionalInformation("App");
				// A null CoreInfo gives an empty version string instead of throwing.
				info.Information.Add("RenritoCareApplicationVersion", this.core.CoreInfo?.RenritoCareApplicationVersion.ToString() ?? string.Empty);
				info.Information.Add("LastKnownServerTime", this.core.AssistedLivingManager.Server.LastHeartbeatUtcString);
				info.Information.Add("InstallerType", $"{this.core.NativeImplementations.GetInstallationSourceType()} ({this.core.NativeImplementations.GetInstallationSourceName()})");
				info.Information.Add("IsB3FotaEnabled", this.core.Settings.GetCoreSetting<bool>(DigitalKeySettingTypes.B3fotaEnabled).ToString());
				info.Information.Add("SystemLockProtocol", this.core.Settings.GetCoreSetting<SystemLockProtocols>(AssistedLivingSettingTypes.SystemLockProtocolType).ToString());

				// Wraps the single "App" entry in a one-item list returned as an already completed
				// task.
				return Task.FromResult<System.Collections.Generic.IEnumerable<AdditionalInformation>>(new System.Collections.Generic.List<AdditionalInformation>() { info });
			});

			ReportProblemPage page = new ReportProblemPage(this.navigation, viewModel);

			await page.InitializePage();

			await this.navigation.PushModalAsync(page);

			this.IsBusy = false;
		}

		void Crash()
		{
			this.IsBusy = true;

			int x = 42;
			int y = 0;
			// Integer division by a zero divisor throws DivideByZeroException here.
			Console.WriteLine((x / y).ToString());

			this.IsBusy = false;
		}

		async Task CrashWithDelay()
		{
			// Counts from 10 down to 0, eleven steps in all: each step sets and speaks the text,
			// then waits one second, and only the 0 step uses the closing phrase.
			for (int i = 10; i >= 0; i--)
			{
				if (i == 0)
				{
					this.CrashWithDelayText = "Hasta la vista, baby.";
					await SharedEssentials.GetTextToSpeech.SpeakAsync(this.CrashWithDelayText);
				}
				else
				{
					this.CrashWithDelayText = i.ToString();
					await SharedEssentials.GetTextToSpeech.SpeakAsync(this.CrashWithDelayText);
				}

				await Task.Delay(TimeSpan.FromSeconds(1));
			}
			int x = 42;
			int y = 0;
			// Reached after the countdown; the integer division by zero throws
			// DivideByZeroException.
			Console.WriteLine((x / y).ToString());
		}

		/// <summary>
		/// Public so a view's switch can bind to it; it does nothing when CoreInfo is null.
		/// </summary>
		public void CellDisableServerCommunication_Toggled(object sender, ToggledEventArgs data)
		{
			if (this.core.CoreInfo != null)
			{
				this.core.CoreInfo.DisableAllServerCommunication = data.Value;
			}
		}

		void AppCenterCrash()
		{
			this.IsBusy = true;

			this.IsBusy = false;
		}

		Task AtlantisDebug()
		{
			this.IsBusy = true;

			// Closes the flyout before navigating, and IsBusy is cleared before the push starts;
			// the push task is returned, not awaited.
			this.navigation.FlyoutControls.IsPresented = false;

			this.IsBusy = false;

			return this.navigation.PushAsync(new Pages.Common.TestPage());
		}

		async Task TestLocks()
		{
			this.IsBusy = true;

			// The flyout is closed first so the modal test page opens over the main content.
			this.navigation.FlyoutControls.IsPresented = false;
			Pages.Common.LockTestinatorViewModel viewModel = new Pages.Common.LockTestinatorViewModel(this.navigation, this.core, await SharedAppUI.AppToken());
			await viewModel.Init();
			await this.navigation.PushModalAsync(new Pages.Common.LockTestinatorPage(this.navigation, viewModel));

			this.IsBusy = false;
		}
	}
}
