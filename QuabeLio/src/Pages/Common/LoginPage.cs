/*
 * Builds a login screen from a single-column grid of eight auto-height rows: a top spacer, app
 * icon, title, second spacer, username and password entries, a forgot-credentials button and a
 * login button. The grid is stacked above a logo inside a scroll view. All state lives in
 * LoginViewModel: entry text binds two-way to Username and Password, visibility follows
 * ShowAppNameAndIcon and ShowUsernameAndPasswordEntries, focus events go to view-model handlers,
 * and the buttons run its commands. BindingContext is assigned last, once every binding is
 * declared, and the hardware back button is swallowed.
 */
using FFImageLoading.Forms;
using SharedCore;
using SharedCore.Logging;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI.Controls;
using SharedUI.Controls.Buttons;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using SharedUI.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using QuabeLio.Viewmodels.Common;
using static SharedUI.SharedControls;
using static SharedResources.Images.SharedImages;
using static SharedResources.Styles.SharedStyles;
using static SharedResources.Resources.SharedResource;
using AutomationIds = SharedResources.AutomationIds.AutomationIds;

namespace QuabeLio.Pages.Common
{
	/// <summary>
	/// A List that also carries a Name, which starts as an empty string rather than null.
	/// </summary>
	internal class NamedList<T> : List<T>
	{
		public string Name { get; set; } = string.Empty;
	}

	public class LoginPage : AbstractRenritoPage
	{
		private const string DEBUG_TAG = "LoginPage";

		public LoginPage(INavigationService navigation, LoginViewModel viewModel)
			: base(navigation, viewModel, false)
		{
			// The same instance as the viewModel parameter; LoginCommand and BindingContext reach
			// it through this property.
			ViewModel = viewModel;
			// The focused and unfocused tab icons use the same glyph at size 24 and differ only in
			// colour, blue versus gray.
			FocusedIconImageSource = LoadIconAsSource("\uE92D", RenritoBlue, 24);
			UnfocusedIconImageSource = LoadIconAsSource("\uE92D", PidgeonGray, 24);
			BackgroundImageSource = LoadImageSource(BackgroundImage);
			PageTitle = TextLoginPageTitle;

			this.SetAutomationId(
                AutomationIds.HomeCare.CommonHomeCare.LoginPage.Page);

			var rootView = GetGrid();
			rootView.BackgroundColor = Color.Transparent;
			rootView.HorizontalOptions = LayoutOptions.FillAndExpand;
			rootView.VerticalOptions = LayoutOptions.FillAndExpand;
            rootView.RowSpacing = 0;

			// Row indexes 0 to 7 match the Children.Add calls below, so adding or reordering a
			// child means editing both places.
			rootView.RowDefinitions = new RowDefinitionCollection
			{
				new RowDefinition() { Height = new GridLength(0, GridUnitType.Auto) },
				new RowDefinition() { Height = new GridLength(0, GridUnitType.Auto) },
				new RowDefinition() { Height = new GridLength(0, GridUnitType.Auto) },
				new RowDefinition() { Height = new GridLength(0, GridUnitType.Auto) },
				new RowDefinition() { Height = new GridLength(0, GridUnitType.Auto) },
				new RowDefinition() { Height = new GridLength(0, GridUnitType.Auto) },
				new RowDefinition() { Height = new GridLength(0, GridUnitType.Auto) },
				new RowDefinition() { Height = new GridLength(0, GridUnitType.Auto) },
			};

			// There is only one star column, so the weight of 100 takes the full width and every
			// child spans the page.
			rootView.ColumnDefinitions = new ColumnDefinitionCollection
			{
				new ColumnDefinition() { Width = new GridLength(100, GridUnitType.Star) },
			};

			var appIconImage = LoadImage(IconRounded, 128, 128);
			// nameof yields only the property name as a binding path, which resolves once
			// BindingContext is set at the end of the constructor.
			appIconImage.SetBinding(VisualElement.IsVisibleProperty, nameof(viewModel.ShowAppNameAndIcon));

			var loginPageTitle = new Label
			{
				Text = SharedResource.AppNameHomeCare,
				Margin = GetThickness08(),
				TextColor = RenritoBlue,
				FontSize = GetFontSize(NamedSize.Title),
				HorizontalTextAlignment = TextAlignment.Center
			};
			loginPageTitle.SetBinding(VisualElement.IsVisibleProperty, nameof(viewModel.ShowAppNameAndIcon));

			// The two entries differ in the final bool argument, true here and false for the
			// password entry.
			var usernameEntry = new EntryWithIcon(
				LoadIconAsSource("\uE908", PidgeonGray, 24),
				LoadIconAsSource("\uE908", RenritoBlue, 24),
				RenritoBlue,
				true)
			{
				Placeholder = TextUsername,
				WidthRequest = 250,
				Text = string.Empty,
				IsTextPredictionEnabled = false,
				IsSpellCheckEnabled = false,
			};

            usernameEntry
                .Entry
                .SetAutomationId(AutomationIds
                    .HomeCare.CommonHomeCare.LoginPage.UsernameInput);

			// Both entries share the same focus and unfocus handlers, so the view model receives
			// the same event from either field.
			usernameEntry.Focused += viewModel.FullUsernameAndPasswordEdit_Focused;
			usernameEntry.Unfocused += viewModel.FullUsernameAndPasswordEdit_Unfocused;
			// TwoWay binding pushes typed text back into Username, which LoginCommand can then
			// read from the view model.
			usernameEntry.SetBinding(EntryWithIcon.TextProperty, nameof(viewModel.Username), BindingMode.TwoWay);
			usernameEntry.SetBinding(EntryWithIcon.KeyboardProperty, nameof(viewModel.UsernameKeyboard));
			usernameEntry.SetBinding(VisualElement.IsVisibleProperty, nameof(viewModel.ShowUsernameAndPasswordEntries));

			var passwordEntry = new EntryWithIcon(
				LoadIconAsSource("\uE905", PidgeonGray, 24),
				LoadIconAsSource("\uE905", RenritoBlue, 24),
				RenritoBlue,
				false)
			{
				Placeholder = TextPassword,
				WidthRequest = 250,
				IsPassword = true,
				Text = string.Empty,
			};


            passwordEntry
                .Entry
                .SetAutomationId(AutomationIds
                    .HomeCare.CommonHomeCare.LoginPage.PasswordInput);

            passwordEntry.Focused += viewModel.FullUsernameAndPasswordEdit_Focused;
			passwordEntry.Unfocused += viewModel.FullUsernameAndPasswordEdit_Unfocused;
			passwordEntry.SetBinding(EntryWithIcon.TextProperty, nameof(viewModel.Password), BindingMode.TwoWay);
			passwordEntry.SetBinding(EntryWithIcon.KeyboardProperty, nameof(viewModel.PasswordKeyboard));
			// The password entry and the forgot-credentials button share one visibility flag with
			// the username entry, so all three show or hide together.
			passwordEntry.SetBinding(VisualElement.IsVisibleProperty, nameof(viewModel.ShowUsernameAndPasswordEntries));

			var forgotCredentialsButton = new RenritoButton
			{
				Text = TextForgotCredentialsTitle,
				TextColor = RenritoBlue,
				BackgroundColor = Color.Transparent,
				Margin = new Thickness(16, 0, 16, 8),
				HorizontalOptions = LayoutOptions.Center,
				Command = viewModel.InformationCommand,
			};

            forgotCredentialsButton
                .SetAutomationId(AutomationIds
                    .HomeCare.CommonHomeCare.LoginPage.LoginInformationButton);
            
			forgotCredentialsButton.SetBinding(VisualElement.IsVisibleProperty, nameof(viewModel.ShowUsernameAndPasswordEntries));

			// The login button has no visibility binding, so it stays visible even when the
			// credential entries are hidden.
			var loginButton = new RenritoButton
			{
				Text = ButtonLoginText,
				TextColor = PrimaryTextColorLight,
				BackgroundColor = RenritoBlue,
				Margin = new Thickness(16, 8, 16, 8),
				Padding = GetThickness48(top: false, bottom: false),
				HorizontalOptions = LayoutOptions.Center,
				HeightRequest = 48,
				Command = ViewModel.LoginCommand
			};


            loginButton
                .SetAutomationId(AutomationIds
                    .HomeCare.CommonHomeCare.LoginPage.LoginButton);


            // The top spacer is 48 units tall on iOS and 24 on other platforms.
            rootView.Children.Add(GetSpacer(Color.Transparent, Xamarin.Forms.Device.RuntimePlatform == "iOS" ? 48 : 24), 0, 0);
			rootView.Children.Add(appIconImage, 0, 1);
			rootView.Children.Add(loginPageTitle, 0, 2);
			rootView.Children.Add(GetSpacer(Color.Transparent, 16), 0, 3);
			rootView.Children.Add(usernameEntry, 0, 4);
			rootView.Children.Add(passwordEntry, 0, 5);
			rootView.Children.Add(forgotCredentialsButton, 0, 6);
			rootView.Children.Add(loginButton, 0, 7);

			// Set to LayoutOptions.End, the logo follows the grid in the stack, with AspectFit
			// keeping its proportions.
			CachedImage logo = LoadImage(RenritoRenvetecLogo, 0, 0);
			logo.Margin = GetThickness16();
			logo.VerticalOptions = LayoutOptions.End;
			logo.HorizontalOptions = LayoutOptions.Center;
			logo.Aspect = Aspect.AspectFit;

			var pageLayout = new StackLayout { Orientation = StackOrientation.Vertical };
			pageLayout.Children.Add(rootView);
			pageLayout.Children.Add(logo);

			// Wrapping the stack in a ScrollView lets the whole form scroll when its content is
			// taller than the page.
			var scroll = new ScrollView() { Content = pageLayout };
			Content = scroll;
			// This assignment is made after every SetBinding call, so all of those paths resolve
			// against the view model at once.
			BindingContext = ViewModel;
		}

		public LoginViewModel ViewModel { get; }

		/// <summary>
		/// Only logs the event and returns an already completed task; no asynchronous work happens
		/// here.
		/// </summary>
		public override Task InitializePage()
		{
			Logger.Info(DEBUG_TAG, "Page is initializing");
			return Task.CompletedTask;
		}

		/// <summary>
		/// Returning true marks the back press as handled, so the platform never navigates back
		/// from the login page.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			return true;
		}

		/// <summary>
		/// Adds nothing to the base behaviour beyond calling it.
		/// </summary>
		protected override void OnAppearing()
		{			
			base.OnAppearing();
		}
	}
}
