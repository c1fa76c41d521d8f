/*
 * Shows a modal lock screen stacked into the base page's TopLayout: the logged-in account name, a
 * password field, an unlock button and a row with logout and info links. Unlocking sends a
 * ScreenLockRequest with the app token and the trimmed password through AbstractVelriVex.Core,
 * wrapped in a progress indicator and an error alert. Logout asks for confirmation before calling
 * the shared logout helper, and the info link formats the organisation and the lock time into an
 * alert.
 */
using System;
using System.Threading.Tasks;
using SharedCore;
using SharedCore.Logging;
using SharedResources.AutomationIds;
using SharedResources.Images;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls;
using SharedUI.Controls.Buttons;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using Xamarin.Forms;
using TellaRen.Request;
using TellaRen.Response;
using VelriVex;
using QuabeLio.CustomControls;
using QuabeLio.Helpers;
using QuabeLio.Viewmodels.Common;

namespace QuabeLio.Pages.Common
{
	/// <summary>
	/// Modal lock screen. It can be left only by unlocking or logging out: it has no close button and
	/// the back button is swallowed below.
	/// </summary>
	public class ScreenLockPage : AbstractRenritoModalPage
	{
		private const string DEBUG_TAG = "ScreenLockPage";

		private readonly EntryWithIcon passwordEdit;
		private readonly Button loginButton;

		public ScreenLockPage(INavigationService navigation, ScreenLockViewModel viewModel) : base(navigation, viewModel, enableCloseButton: false)
		{
			Title = SharedResource.TextHomeCareIsLocked;
			BackgroundImageSource = SharedControls.LoadImageSource(SharedImages.BackgroundImage);
			AutomationExtension.SetAutomationId(this, AutomationIds.HomeCare.CommonHomeCare.ScreenLockPage.Page);
			var mainLayout = SharedControls.GetStackLayout();
			mainLayout.Padding = new Thickness(16,16,16,16);
			mainLayout.BackgroundColor = Color.Transparent;
			mainLayout.Spacing = 16;
			// If CoreInfo or its LoggedinResource is null, the label shows the TextUnknown text
			// after the "logged in as" prefix.
			var infoLabel = SharedControls.GetLabelCenter(
				string.Format("{0} {1}", SharedResource.TextLoggedInAs,
					AbstractVelriVex.Core.CoreInfo?.LoggedinResource ?? SharedResource.TextUnknown), NamedSize.Medium, 0,
				SharedStyles.RenritoBlue);
			passwordEdit = new EntryWithIcon(SharedControls.LoadIconAsSource("\ue905", SharedStyles.PidgeonGray),
				SharedControls.LoadIconAsSource("\ue905", SharedStyles.RenritoBlue),
				SharedStyles.RenritoBlue)
			{
				WidthRequest = 250,
				IsPassword = true,
				Placeholder = SharedResource.TextPassword,
				Text = string.Empty,
			};
			passwordEdit.Entry.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.ScreenLockPage.PasswordInput);
			// When CoreInfo is null the null-conditional falls back to false, so the default
			// keyboard is used.
			if(AbstractVelriVex.Core.CoreInfo?.IsPasswordNumeric ?? false)
				passwordEdit.Keyboard = Keyboard.Numeric;
			else
				passwordEdit.Keyboard = Keyboard.Default;
			var logoutLabel = new RenritoClickableLabel(SharedResource.TextLogout, SharedStyles.RenritoBlue)
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				HorizontalTextAlignment = TextAlignment.Start
			};
			logoutLabel.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.ScreenLockPage.LogoutButton);
			logoutLabel.Clicked += LogoutLabel_Clicked;
			var infoLabelSmallText = new RenritoClickableLabel(SharedResource.AppLockInfo, SharedStyles.RenritoBlue)
			{
				HorizontalOptions = LayoutOptions.EndAndExpand,
				HorizontalTextAlignment = TextAlignment.End
			};
			infoLabelSmallText.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.ScreenLockPage.InfoButton);
			infoLabelSmallText.Clicked += InfoLabel_Clicked;
			var logoutLayout = SharedControls.GetStackLayout();
			logoutLayout.Orientation = StackOrientation.Horizontal;
			logoutLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
			logoutLayout.Children.Add(logoutLabel);
			logoutLayout.Children.Add(infoLabelSmallText);
			logoutLayout.BackgroundColor = Color.Transparent;
			loginButton = new RenritoButton()
			{
				Text = SharedResource.ButtonUnlock,
				TextColor = SharedStyles.PrimaryTextColorLight,
				BackgroundColor = SharedStyles.RenritoBlue,
				WidthRequest = 300,
				HeightRequest = 48,
			};
			loginButton.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.ScreenLockPage.LoginButton);
			loginButton.Clicked += LoginButton_Clicked;
			mainLayout.Children.Add(SharedControls.LoadIconAsImage("\ue908"));
			mainLayout.Children.Add(infoLabel);
			mainLayout.Children.Add(passwordEdit);
			mainLayout.Children.Add(loginButton);
			mainLayout.Children.Add(logoutLayout);
            TopLayout.BackgroundColor = Color.Transparent;
            TopLayout.Children.Add(mainLayout);
		}
		
		/// <summary>
		/// This is async void because it is an event handler, and exceptions are caught inside it.
		/// The button is disabled only after ShowProgress returns, and it is re-enabled after the
		/// finally block hides the progress.
		/// </summary>
		async void LoginButton_Clicked(object sender, EventArgs e)
		{
			try
			{
				await navigation.ShowProgress(SharedResource.UnlockingApplicationLock, showCancel: false, caller: nameof(LoginButton_Clicked));
				loginButton.IsEnabled = false;
				var req = new ScreenLockRequest();
				req.Token = await SharedAppUI.AppToken();
				req.Operation = ScreenLockRequest.ScreenLockRequestType.Unlock;
				// The field is cleared as soon as its value is copied into the request, so the
				// password does not stay in the field whether or not the unlock succeeds.
				req.Password = passwordEdit.Text.Trim();
				passwordEdit.Text = "";
				var response = await AbstractVelriVex.Core.ProcessRequest<ScreenLockRequest, ScreenLockResponse>(req);
			}
			catch (Exception exc)
            {
				// Any failure, including one thrown by ProcessRequest, is shown as an alert, and
				// the finally block hides the progress in either case.
				await navigation.ShowErrorAlert(exc);
            }
			finally
            {
				await navigation.HideProgress(caller: nameof(LoginButton_Clicked));
			}
			loginButton.IsEnabled = true;
		}

		/// <summary>
		/// The logout goes ahead only when the Logout button is picked in the confirmation; Cancel
		/// leaves the lock screen in place.
		/// </summary>
		private async void LogoutLabel_Clicked()
        {
			if (await DisplayAlert(SharedResource.TextQuestion, SharedResource.TextAccountVerifyLogout, SharedResource.TextLogout,SharedResource.ButtonCancel))
			{
				await QuabeLio.Helpers.Common.DoLogout(HomeCareUI.Current.NavigationService);
			}
		}

		private void InfoLabel_Clicked()
		{
			// When CoreInfo is null, ScreenLockTime is null too, and string.Format inserts an
			// empty string for it.
			var infoText = string.Format(SharedResource.AppLockInfoText, AbstractVelriVex.Core.CoreInfo?.Organization ?? SharedResource.TextUnknown, AbstractVelriVex.Core.CoreInfo?.ScreenLockTime);
			DisplayAlert(SharedResource.AppLockInfo, infoText, SharedResource.ButtonClose);
		}


		/// <summary>
		/// Returning true marks the back press as handled, so the platform does not dismiss the
		/// modal.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			return true;
		}

		public override Task InitializePage()
		{
			Logger.Info(DEBUG_TAG, "Page is initializing");
			return Task.CompletedTask;
		}
	}
}
