/*
 * Builds the device registration screen as a single-column grid inside a scroll view, with every
 * input bound to a RegistrationViewModel that also supplies the page title and the commands. The
 * constructor sets the page chrome and creates a toolbar item whose visibility follows
 * ShowPageOptions. It then sets the binding context and calls GetRegistrationGrid to lay out the
 * controls row by row. Phone name, phone number and the four license-key parts are two-way bound,
 * so typed text flows into the view model and its changes flow back. Each time the page appears it
 * asks the view model to handle automatic registration, while InitializePage does no work.
 */
using System.Threading.Tasks;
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
using SharedUI.ViewModels;
using Xamarin.Forms;
using TellaRen;
using VelriVex;
using QuabeLio.Viewmodels.Common;

namespace QuabeLio.Pages.Common
{
    /// <summary>
    /// Derives from AbstractRenritoPage, whose constructor receives the same navigation service and
    /// view model; the view model is also kept in a typed property so the bindings and commands
    /// below can reach its members.
    /// </summary>
    public class RegistrationPage : AbstractRenritoPage
    {
        public RegistrationPage(INavigationService navigation, RegistrationViewModel viewModel) : base(navigation,
            viewModel)
        {
            // Stored before anything reads it, since the title, the toolbar item and every binding
            // built below go through this property.
            RegistrationViewModel = viewModel;
            PageTitle = RegistrationViewModel.Title;
            // The focused and unfocused icons use the same glyph and differ only in colour,
            // RenritoBlue versus PidgeonGray.
            FocusedIconImageSource = SharedControls.LoadIconAsSource("\ue943", SharedStyles.RenritoBlue);
            UnfocusedIconImageSource = SharedControls.LoadIconAsSource("\ue943", SharedStyles.PidgeonGray);
            BackgroundImageSource = SharedControls.LoadImageSource(SharedImages.BackgroundImage);
            AutomationExtension.SetAutomationId(this, AutomationIds.HomeCare.CommonHomeCare.RegistrationPage.Page);

            // The toolbar item runs ShowPageOptionsCommand and gets the view model as its own
            // binding context, so its IsVisible binding resolves against the view model.
            var menuItem = new BindableToolbarItem
            {
                IconImageSource = SharedControls.LoadIconAsSource("\ue935", SharedStyles.NavigationBarContentColor),
                Text = AutomationIds.HomeCare.CommonHomeCare.RegistrationPage.MoreIcon,
                Command = viewModel.ShowPageOptionsCommand,
                Order = ToolbarItemOrder.Primary,
                Parent = this,
                BindingContext = RegistrationViewModel
            };
            menuItem.SetAutomationId(AutomationIds.DorreVik.CommonDorreVik.AbstractDorreVikPage.MoreIcon);
            // IsVisible follows ShowPageOptions, so the item shows or hides as that view-model
            // property changes.
            menuItem.SetBinding(BindableToolbarItem.IsVisibleProperty, nameof(RegistrationViewModel.ShowPageOptions));
            // Set before the grid is built; controls added under this page inherit the context, so
            // their bindings can name view-model properties by nameof alone.
            BindingContext = RegistrationViewModel;
            var registrationGrid = this.GetRegistrationGrid();
            // Wrapping the grid in a ScrollView lets rows below the visible height be scrolled to.
            var scrollView = new ScrollView
            {
                Content = registrationGrid
            };
            this.Content = scrollView;
        }

        public RegistrationViewModel RegistrationViewModel { get; }
        
        /// <summary>
        /// Lays the controls out top to bottom in one star-width column, one control per row:
        /// spacer, icon image, heading, spacer, instruction text, phone name, phone number, code
        /// entry, spacer, register button and QR button.
        /// </summary>
        private Grid GetRegistrationGrid()
        {
            var grid = SharedControls.GetGrid();
            grid.Padding = 0;
            grid.BackgroundColor = Color.Transparent;
            // Auto rows take the height of their content, so each row is as tall as the control
            // placed in it.
            grid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition {Height = new GridLength(2, GridUnitType.Auto)},
                new RowDefinition {Height = new GridLength(2, GridUnitType.Auto)},
                new RowDefinition {Height = new GridLength(2, GridUnitType.Auto)},
                new RowDefinition {Height = new GridLength(2, GridUnitType.Auto)},
                new RowDefinition {Height = new GridLength(2, GridUnitType.Auto)},
                new RowDefinition {Height = new GridLength(2, GridUnitType.Auto)},
                new RowDefinition {Height = new GridLength(2, GridUnitType.Auto)},
                new RowDefinition {Height = new GridLength(2, GridUnitType.Auto)},
                new RowDefinition {Height = new GridLength(2, GridUnitType.Auto)},
                new RowDefinition {Height = new GridLength(2, GridUnitType.Auto)},
            };
            grid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
            };
            grid.Children.Add(SharedControls.GetSpacerLarge(Color.Transparent), 0, 0);
            grid.Children.Add(SharedControls.LoadImage2(SharedImages.IconRounded, 128, 128), 0, 1);
            grid.Children.Add(new Label()
            {
                Text = "Home Care",
                Margin = SharedStyles.GetThickness08(),
                TextColor = SharedStyles.RenritoBlue,
                FontSize = SharedStyles.GetFontSize(NamedSize.Title),
                HorizontalTextAlignment = TextAlignment.Center
            }, 0, 2);
            grid.Children.Add(SharedControls.GetSpacer(Color.Transparent), 0, 3);
            grid.Children.Add(new Label()
                {
                    Text = SharedResource.TextRegisterDevice,
                    Margin = new Thickness(16, 8, 16, 0),
                    TextColor = SharedStyles.PrimaryTextColor,
                    FontSize = SharedStyles.GetFontSize(NamedSize.Small)
                },
                0, 4);
            // The two icon sources differ only in colour: the default one and one tinted
            // RenritoBlue.
            var phoneNameEntry = new EntryWithIcon(SharedControls.LoadIconAsSource("\ue93f"),
                SharedControls.LoadIconAsSource("\ue93f", SharedStyles.RenritoBlue), SharedStyles.RenritoBlue)
            {
                Placeholder = SharedResource.TextRegisterPhoneName
            };
            phoneNameEntry.Keyboard = Keyboard.Text;
            // MaxLength caps the name at 30 characters, and because the Text binding is TwoWay the
            // capped text is what reaches PhoneName.
            phoneNameEntry.MaxLength = 30;
            phoneNameEntry.SetBinding(EntryWithIcon.TextProperty, nameof(RegistrationViewModel.PhoneName),
                BindingMode.TwoWay);
            // The automation id goes on the inner Entry rather than on the EntryWithIcon wrapper.
            phoneNameEntry.Entry.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.RegistrationPage
                .PhoneNameEntry);
            grid.Children.Add(phoneNameEntry, 0, 5);
        
            var phoneNumberEntry = new EntryWithIcon(SharedControls.LoadIconAsSource("\ue958"),
                SharedControls.LoadIconAsSource("\ue958", SharedStyles.RenritoBlue), SharedStyles.RenritoBlue)
            {
                Placeholder = SharedResource.TextRegisterPhoneNumber
            };
            // A numeric keyboard and a 20-character cap, with the text flowing two ways into
            // PhoneNumber.
            phoneNumberEntry.Keyboard = Keyboard.Numeric;
            phoneNumberEntry.MaxLength = 20;
            phoneNumberEntry.SetBinding(EntryWithIcon.TextProperty, nameof(RegistrationViewModel.PhoneNumber),
                BindingMode.TwoWay);
            phoneNumberEntry.Entry.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.RegistrationPage
                .PhoneNumberEntry);
            grid.Children.Add(phoneNumberEntry, 0, 6);
            
            // The code entry holds four separate entries, each given its own automation id and
            // bound to its own property, LicenseKey1 through LicenseKey4.
            var codeEntry = new RegistrationCodeEntry(
                SharedControls.LoadIconAsSource("\ue943", SharedStyles.PidgeonGray),
                SharedControls.LoadIconAsSource("\ue943", SharedStyles.RenritoBlue),
                SharedStyles.RenritoBlue);
            codeEntry.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.RegistrationPage.RegistrationCodeEntry);
            codeEntry.RegistrationCodeEntry1.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.RegistrationPage
                .RegistrationCodeEntryOne);
            codeEntry.RegistrationCodeEntry2.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.RegistrationPage
                .RegistrationCodeEntryTwo);
            codeEntry.RegistrationCodeEntry3.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.RegistrationPage
                .RegistrationCodeEntryThree);
            codeEntry.RegistrationCodeEntry4.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.RegistrationPage
                .RegistrationCodeEntryFour);
            // FallbackValue makes an entry show empty text when its binding cannot resolve the
            // path.
            codeEntry.RegistrationCodeEntry1.SetBinding(Entry.TextProperty,
                new Binding(nameof(RegistrationViewModel.LicenseKey1), BindingMode.TwoWay) {FallbackValue = string.Empty});
            codeEntry.RegistrationCodeEntry2.SetBinding(Entry.TextProperty,
                new Binding(nameof(RegistrationViewModel.LicenseKey2), BindingMode.TwoWay) {FallbackValue = string.Empty});
            codeEntry.RegistrationCodeEntry3.SetBinding(Entry.TextProperty,
                new Binding(nameof(RegistrationViewModel.LicenseKey3), BindingMode.TwoWay) {FallbackValue = string.Empty});
            codeEntry.RegistrationCodeEntry4.SetBinding(Entry.TextProperty,
                new Binding(nameof(RegistrationViewModel.LicenseKey4), BindingMode.TwoWay) {FallbackValue = string.Empty});
            // All four parts bind IsEnabled to the same RegistrationCodeEntryIsEnabled, so the
            // view model enables or disables the whole code at once.
            codeEntry.RegistrationCodeEntry1.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty,
                nameof(RegistrationViewModel.RegistrationCodeEntryIsEnabled));
            codeEntry.RegistrationCodeEntry2.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty,
                nameof(RegistrationViewModel.RegistrationCodeEntryIsEnabled));
            codeEntry.RegistrationCodeEntry3.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty,
                nameof(RegistrationViewModel.RegistrationCodeEntryIsEnabled));
            codeEntry.RegistrationCodeEntry4.SetBinding(Xamarin.Forms.VisualElement.IsEnabledProperty,
                nameof(RegistrationViewModel.RegistrationCodeEntryIsEnabled));
            grid.Children.Add(codeEntry, 0, 7);
            grid.Children.Add(SharedControls.GetSpacerLarge(), 0, 8);
            // Register runs RegisterCommand; HeightRequest 64 and the horizontal padding match the
            // QR button below, so both buttons share the same shape.
            var registerButton = new RenritoButton
            {
                Text = SharedResource.ButtonRegisterText,
                TextColor = SharedStyles.PrimaryTextColorLight,
                BackgroundColor = SharedStyles.RenritoBlue,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 64,
                Padding = SharedStyles.GetThickness48(true, false, true, false),
                Command = RegistrationViewModel.RegisterCommand
            };
            registerButton.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.RegistrationPage.RegisterButton);
            grid.Children.Add(registerButton, 0, 9);
            
            var qrRegisterButton = new RenritoButton()
            {
                Text = "Using QR-Code",
                TextColor = SharedStyles.PrimaryTextColorLight,
                BackgroundColor = SharedStyles.BlueMonday,
                HeightRequest = 64,
                Padding = SharedStyles.GetThickness48(true, false, true, false),
                HorizontalOptions = LayoutOptions.Center,
                Command = RegistrationViewModel.QrCodeRegisterCommand
            };
            qrRegisterButton.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.RegistrationPage
                .QrRegisterButton);
            // The QR button is shown only while ShowQrCodeRegistration is true, and it runs
            // QrCodeRegisterCommand.
            qrRegisterButton.SetBinding(VisualElement.IsVisibleProperty,
                nameof(RegistrationViewModel.ShowQrCodeRegistration));
            grid.Children.Add(qrRegisterButton, 0, 10);
            return grid;
        }

        /// <summary>
        /// Runs on every appearance, not just the first, so HandleAutoRegistration is called again
        /// each time the page comes back into view.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            RegistrationViewModel.HandleAutoRegistration();
        }

        /// <summary>
        /// Nothing is loaded asynchronously because all setup happens in the constructor, so a
        /// completed task is returned.
        /// </summary>
        public override Task InitializePage()
        {
            return Task.CompletedTask;
        }
    }
}
