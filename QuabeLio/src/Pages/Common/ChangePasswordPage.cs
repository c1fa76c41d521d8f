/*
 * Builds the modal form for changing a password. It has three masked entries for the current, new
 * and repeated new password, each two-way bound to its own view model property, plus a button that
 * runs the view model's change command. The page itself never reads or compares the entries; the
 * command works from the bound properties. When the view model says the password must be changed,
 * the back button is swallowed and the third base argument is passed as false, both keyed on the
 * same flag.
 */
using System.Threading.Tasks;
using SharedResource = SharedResources.Resources.SharedResource;
using SharedResources.AutomationIds;
using SharedResources.Images;
using SharedUI.Controls;
using SharedUI.Controls.Buttons;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using Xamarin.Forms;
using QuabeLio.Viewmodels.Common;
using static SharedResources.Styles.SharedStyles;
using static SharedUI.SharedControls;

namespace QuabeLio.Pages.Common
{
    public class ChangePasswordPage : AbstractRenritoModalPage
    {
        private readonly ChangePasswordViewModel changePasswordViewModel;

        /// <summary>
        /// MustChangePassword is read only once here for the base argument. OnBackButtonPressed
        /// reads it again on every press, so a later change in the view model affects back handling
        /// but not what was passed to the base.
        /// </summary>
        internal ChangePasswordPage(INavigationService navigation, ChangePasswordViewModel viewModel) :
            base(navigation, viewModel, !viewModel.MustChangePassword, true)
        {
            changePasswordViewModel = viewModel;
            this.SetAutomationId(SharedResources.AutomationIds.AutomationIds.HomeCare.CommonHomeCare.ChangePasswordPage.Page);
            PageTitle = changePasswordViewModel.Title;
            BackgroundImageSource = LoadImageSource(SharedImages.BackgroundImage);

            #region Layout

            var bodyLayout = GetStackLayout();
            bodyLayout.BackgroundColor = Color.Transparent;
            bodyLayout.Padding = GetThickness16(sides: true, bottom: true);
            bodyLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            bodyLayout.VerticalOptions = LayoutOptions.StartAndExpand;

            bodyLayout.Children.Add(GetSpacerLarge());

            // Each entry gets two icon sources made from the same glyph, one gray and one blue,
            // plus a blue accent. All three entries are configured alike apart from binding,
            // placeholder and automation id.
            var currentEntryLayout = new EntryWithIcon(LoadIconAsSource("\ue905", PidgeonGray), LoadIconAsSource("\ue905", RenritoBlue), RenritoBlue, false);
            currentEntryLayout.WidthRequest = 250;
            currentEntryLayout.IsPassword = true;
            // Text is cleared before binding; with TwoWay mode, what the user types is pushed to
            // the view model property named by nameof.
            currentEntryLayout.Text = string.Empty;
            currentEntryLayout.Entry.SetAutomationId(SharedResources.AutomationIds.AutomationIds.HomeCare.CommonHomeCare.ChangePasswordPage.CurrentPasswordEntry);
            currentEntryLayout.SetBinding(EntryWithIcon.TextProperty, nameof(changePasswordViewModel.CurrentPasswordEntryText), BindingMode.TwoWay);
            currentEntryLayout.Placeholder = SharedResource.TextCurrentPassword;
            // All three entries share the keyboard type chosen by the view model, read once at
            // construction.
            currentEntryLayout.Keyboard = changePasswordViewModel.KeyboardType;
            bodyLayout.Children.Add(currentEntryLayout);

            // A spacer separates the current entry from the new one, but none is placed between
            // the new and repeated entries, so those two sit together.
            bodyLayout.Children.Add(GetSpacerLarge());

            var newEntryLayout = new EntryWithIcon(LoadIconAsSource("\ue905", PidgeonGray), LoadIconAsSource("\ue905", RenritoBlue), RenritoBlue, false);
            newEntryLayout.WidthRequest = 250;
            newEntryLayout.IsPassword = true;
            newEntryLayout.Text = string.Empty;
            newEntryLayout.Entry.SetAutomationId(SharedResources.AutomationIds.AutomationIds.HomeCare.CommonHomeCare.ChangePasswordPage.NewPasswordEntry);
            newEntryLayout.SetBinding(EntryWithIcon.TextProperty, nameof(changePasswordViewModel.NewPasswordEntryText), BindingMode.TwoWay);
            newEntryLayout.Placeholder = SharedResource.TextNewPassword;
            newEntryLayout.Keyboard = changePasswordViewModel.KeyboardType;
            bodyLayout.Children.Add(newEntryLayout);

            var repeatedEntryLayout = new EntryWithIcon(LoadIconAsSource("\ue905", PidgeonGray), LoadIconAsSource("\ue905", RenritoBlue), RenritoBlue, false);
            repeatedEntryLayout.WidthRequest = 250;
            repeatedEntryLayout.IsPassword = true;
            repeatedEntryLayout.Text = string.Empty;
            repeatedEntryLayout.Entry.SetAutomationId(SharedResources.AutomationIds.AutomationIds.HomeCare.CommonHomeCare.ChangePasswordPage.NewPasswordRepeatEntry);
            // The repeated entry binds to its own property; any comparison with the new password
            // is left to the view model.
            repeatedEntryLayout.SetBinding(EntryWithIcon.TextProperty, nameof(changePasswordViewModel.NewPasswordRepeatEntryText), BindingMode.TwoWay);
            repeatedEntryLayout.Placeholder = SharedResource.TextNewPasswordAgain;
            repeatedEntryLayout.Keyboard = changePasswordViewModel.KeyboardType;
            bodyLayout.Children.Add(repeatedEntryLayout);

            // Pressing the button runs the view model's command; no click handler on the page
            // touches the entries.
            var changePasswordButton = new RenritoButton
            {
                Text = SharedResource.ButtonChangePassword,
                TextColor = PrimaryTextColorLight,
                BackgroundColor = PayDayGreen,
                Margin = GetThickness08(true),
                Command = changePasswordViewModel.ChangePasswordButtonClickedCommand
            };

            changePasswordButton.SetAutomationId(SharedResources.AutomationIds.AutomationIds.HomeCare.CommonHomeCare.ChangePasswordPage.ChangePasswordButton);

            #endregion

            #region PageConstruct

            // The form and button are added to the base page's TopLayout rather than replacing
            // Content. The transparent background lets the background image set above show
            // through.
            TopLayout.BackgroundColor = Color.Transparent;
            TopLayout.Children.Add(bodyLayout);
            TopLayout.Children.Add(changePasswordButton);

            #endregion

            // Set last, so the three TwoWay bindings resolve against the view model only from this
            // point.
            BindingContext = changePasswordViewModel;
        }

        public override Task InitializePage()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returning true marks the back press as handled, so a user who must change the password
        /// cannot leave the page this way. Otherwise the base behaviour applies.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (changePasswordViewModel.MustChangePassword)
            {
                return true;
            }

            return base.OnBackButtonPressed();
        }

    }
}
