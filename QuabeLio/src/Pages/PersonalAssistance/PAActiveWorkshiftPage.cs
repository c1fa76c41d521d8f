/*
 * Builds the screen for an active personal-assistance workshift and binds every part of it to one
 * view model. A scrolling inner grid stacks seven sections: the client header and logout button
 * over a shared background image, client messages, a notes row chosen by permission, breaks, the
 * awake-night switch and a closing divider. The end-workshift button sits outside the scroll area.
 * The constructor must create `clientMessageLayout` before it is added to the grid;
 * `InitializePage` later loads its messages and `CleanUpPage` disposes it. User actions go back to
 * view model commands, and the view model becomes the `BindingContext` only after all bindings are
 * declared.
 */
using System;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using SharedCore;
using SharedCore.Logging;
using SharedCore.Request;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls;
using SharedUI.Controls.Buttons;
using SharedUI.Controls.Repeaters.RepeaterView;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using SharedUI.ViewModels;
using Xamarin.Forms;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Response;
using DalviDex.AssistedLiving;
using VelriVex;
using VelriVex.CustomControls;
using VelriVex.Pages;
using QuabeLio.Appearance;
using QuabeLio.CustomControls.Messages;
using QuabeLio.CustomControls.Repeaters.BreakRepeaters;
using QuabeLio.Viewmodels.PersonalAssistance;

namespace QuabeLio.Pages.PersonalAssistance
{
    /// <summary>
    /// Page for a running workshift; it reads permissions from `AbstractVelriVex.Core` and
    /// delegates every user action to `PaActiveWorkshiftViewModel`.
    /// </summary>
    public class PAActiveWorkshiftPage : AbstractPAPage
    {
        /// <summary>
        /// Sent as the `Page` field of the client-information-displayed request in
        /// `InitializePage`.
        /// </summary>
        private const string PATH = "PAActiveWorkshiftPage";
        /// <summary>
        /// Tag passed to `Logger` so this page's log lines can be filtered.
        /// </summary>
        private const string DEBUG_TAG = "PAActiveWorkshiftPage";

        /// <summary>
        /// Fixed at construction and copied into `IgnoreScreenLock` of the request in
        /// `InitializePage`.
        /// </summary>
        private readonly bool ignoreSensitiveClientScreenLock;

        /// <summary>
        /// Assigned by `GetClientMessageLayout` during construction, then used by `InitializePage`
        /// and `CleanUpPage`; it is null only if construction failed before that call.
        /// </summary>
        private ClientMessageLayout clientMessageLayout;

        public PaActiveWorkshiftViewModel PaActiveWorkshiftViewModel { get; }

        /// <summary>
        /// Builds the whole visual tree at once; the permission checks below run only here, so a
        /// permission change needs a new page to show a different notes row.
        /// </summary>
        public PAActiveWorkshiftPage(INavigationService navigation, PaActiveWorkshiftViewModel paActiveWorkshiftViewModel, bool ignoreSensitiveClientScreenLock = false) : base(navigation, paActiveWorkshiftViewModel)
        {
            PaActiveWorkshiftViewModel = paActiveWorkshiftViewModel;
            this.ignoreSensitiveClientScreenLock = ignoreSensitiveClientScreenLock;

            PageTitle = PaActiveWorkshiftViewModel.Title;

            this.SetAutomationId(AutomationIds.HomeCare.PersonalAssistance.ActiveWorkShiftPage.Page);

            // The same glyph is loaded twice at size 24, differing only in color between the
            // focused and unfocused states.
            FocusedIconImageSource = SharedControls.LoadIconAsSource("\ue997", SharedStyles.RenritoBlue, 24);
            UnfocusedIconImageSource = SharedControls.LoadIconAsSource("\ue997", SharedStyles.PidgeonGray, 24);

            BackgroundColor = SharedStyles.BackgroundGrayColor;
            var mainGrid = SharedControls.GetMainGrid();
            mainGrid.RowSpacing = 0;
            mainGrid.ColumnSpacing = 0;
            mainGrid.BackgroundColor = Color.Transparent;

            var grid = SharedControls.GetGrid();
            grid.BackgroundColor = Color.Transparent;
            grid.RowSpacing = 0;
            // One Auto row per section, by index: 0 client header, 1 logout, 2 client messages, 3
            // notes, 4 breaks, 5 awake-night switch, 6 divider. A row whose content is absent or
            // hidden collapses to zero height.
            grid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition {Height = new GridLength(0, GridUnitType.Auto)},
                new RowDefinition {Height = new GridLength(0, GridUnitType.Auto)},
                new RowDefinition {Height = new GridLength(0, GridUnitType.Auto)},
                new RowDefinition {Height = new GridLength(0, GridUnitType.Auto)},
                new RowDefinition {Height = new GridLength(0, GridUnitType.Auto)},
                new RowDefinition {Height = new GridLength(0, GridUnitType.Auto)},
                new RowDefinition {Height = new GridLength(0, GridUnitType.Auto)}
            };
            // With only one column, the 100-star width just means the full width.
            grid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition {Width = new GridLength(100, GridUnitType.Star)}
            };

            var image = SharedControls.LoadImage(DalviDexImages.PABackgroundImage);

            // The background height is the parent width divided by this constant; a 360-unit-wide
            // page gives an image about 159 units tall.
            const double AspectRatio = 2.264;

            var relativeLayout = new RelativeLayout();
            image.Aspect = Aspect.Fill;
            image.HorizontalOptions = LayoutOptions.FillAndExpand;
            image.VerticalOptions = LayoutOptions.FillAndExpand;
            // The image is pinned at the origin and sized from the parent, so its height tracks
            // width changes such as rotation. `Aspect.Fill` stretches it into that box.
            relativeLayout.Children.Add(image,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Width / AspectRatio));
            // The arguments are left 0, right 1, top 0, bottom 2, so the image spans rows 0 and 1.
            // It is added before the header and logout button, which puts it behind them.
            grid.Children.Add(relativeLayout, 0, 1, 0, 2);

            var client = GetClientLayout();
            grid.Children.Add(client, 0, 0);

            var logoutButtonLayout = GetLogoutButtonLayout();
            grid.Children.Add(logoutButtonLayout, 0, 1);

            // This call stores the layout in the field instead of returning it. It must come
            // before the next line, which adds that field to the grid.
            GetClientMessageLayout();
            grid.Children.Add(clientMessageLayout, 0, 2);

            // Valmedor documentation takes priority: when it is enabled, the personal-assistance
            // note row is never built, even if adding notes is also allowed. With neither
            // permission, row 3 stays empty and its Auto height collapses.
            if (AbstractVelriVex.Core.AssistedLivingManager.Authorization.Permissions.EnableValmedorDocumentation)
            {
                var notes = GetValmedorNotesLayout();
                grid.Children.Add(notes, 0, 3);
            }
            else if (AbstractVelriVex.Core.PersonalAssistanceManager.Authorization.Permissions.IsPersonalAssistanceAddNoteEnabled)
            {
                var notes = GetNotesLayout();
                grid.Children.Add(notes, 0, 3);
            }

            var breaks = GetBreaksLayout();
            grid.Children.Add(breaks, 0, 4);

            var services = GetServicesLayout();
            grid.Children.Add(services, 0, 5);

            // Divider at the end of the scroll content, with 32 units of bottom padding before the
            // end button.
            var lineLayout = new StackLayout
            {
                Children =
                {
                    SharedControls.GetLineHorizontal()
                },
                Padding = new Thickness()
                {
                    Bottom = 32
                }
            };
            grid.Children.Add(lineLayout, 0, 6);

            // Only the inner grid scrolls; the end-workshift button added below stays outside the
            // scroll view and remains on screen.
            var scrollView = new ScrollView {Content = grid};

            mainGrid.Children.Add(scrollView, 0, 0);

            var endWorkshiftButton = GetEndWorkshiftButton();
            mainGrid.Children.Add(endWorkshiftButton, 0, 1);

            Content = mainGrid;
            // All bindings above are declared by property name and resolve once this context is
            // set; child views inherit it unless they bind their own.
            BindingContext = PaActiveWorkshiftViewModel;
        }

        /// <summary>
        /// Awake-night section; the whole grid is hidden while `ShowServices` is false.
        /// </summary>
        private View GetServicesLayout()
        {
            var serviceGrid = SharedControls.GetGrid();
            serviceGrid.BackgroundColor = SharedStyles.BackgroundColor;
            serviceGrid.Padding = SharedStyles.GetThickness16(true, true, true, true);
            serviceGrid.ColumnSpacing = 1;
            serviceGrid.RowSpacing = 1;
            serviceGrid.RowDefinitions = new RowDefinitionCollection()
            {
                new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) }
            };
            // The Auto column takes the switch's natural width, and the star column gives the
            // label the rest.
            serviceGrid.ColumnDefinitions = new ColumnDefinitionCollection()
            {
                new ColumnDefinition(){ Width = new GridLength(1, GridUnitType.Auto)},
                new ColumnDefinition(){ Width = new GridLength(1, GridUnitType.Star)},
            };

            serviceGrid.SetBinding(VisualElement.IsVisibleProperty, nameof(PaActiveWorkshiftViewModel.ShowServices));

            var switchButton = new Switch();

            switchButton.SetAutomationId(AutomationIds.HomeCare.PersonalAssistance.ActiveWorkShiftPage.NightWatchSwitch);
            // Two-way binding keeps the switch and `IsNightwatch` in sync in both directions.
            switchButton.SetBinding(Switch.IsToggledProperty, nameof(PaActiveWorkshiftViewModel.IsNightwatch), BindingMode.TwoWay);
            // `Toggled` fires on every change of `IsToggled`, including changes pushed from the
            // view model through the binding. The command runs with a null parameter.
            switchButton.Toggled += (sender, e) => { PaActiveWorkshiftViewModel.ToggleNightwatchCommand.Execute(null); };
            var switchLabel = SharedControls.GetLabel(SharedResource.TextAwakeNight);

            serviceGrid.Children.Add(switchButton, 0, 0);
            serviceGrid.Children.Add(switchLabel, 1, 0);

            return serviceGrid;
        }

        /// <summary>
        /// Documentation row used instead of the notes row when that permission is on. The label is
        /// always shown, while the button follows `ShowDocumentation`.
        /// </summary>
        private View GetValmedorNotesLayout()
        {
            var horizontalLayout = SharedControls.GetStackLayout();
            horizontalLayout.BackgroundColor = Color.Transparent;
            horizontalLayout.Padding = SharedStyles.GetThickness16(true, false, true, false);

            var stackLayout = SharedControls.GetStackLayout();
            stackLayout.BackgroundColor = Color.Transparent;
            stackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            stackLayout.VerticalOptions = LayoutOptions.Center;
            stackLayout.Padding = SharedStyles.GetThickness16(false, true, false, true);

            var label = SharedControls.GetLabel(SharedResource.TextSocialDocumentation);

            stackLayout.Children.Add(label);

            // The button is wired through `Command`, so its enabled state follows the command's
            // `CanExecute`.
            var button = new Button
            {
                Text = SharedResource.ButtonDocumentation,
                HorizontalOptions = LayoutOptions.Fill,
                Margin = SharedStyles.GetThickness16(true, true, true, true),
                BackgroundColor = SharedStyles.BackgroundColor,
                TextColor = SharedStyles.PrimaryTextColor,
                Command = PaActiveWorkshiftViewModel.OpenDocumentationCommand
            };

            button.SetAutomationId(AutomationIds.HomeCare.DalviDexShared.OpenValmedorDocumentationButton);
            button.SetBinding(VisualElement.IsVisibleProperty, nameof(PaActiveWorkshiftViewModel.ShowDocumentation));

            horizontalLayout.Children.Add(stackLayout);
            horizontalLayout.Children.Add(button);

            return horizontalLayout;
        }

        /// <summary>
        /// Notes row: a header, a create button shown while `ShowCreateNoteButton` is true, and the
        /// current note card shown while `ShowNote` is true.
        /// </summary>
        private View GetNotesLayout()
        {
            var horizontalLayout = SharedControls.GetStackLayout();
            horizontalLayout.BackgroundColor = Color.Transparent;
            horizontalLayout.Padding = SharedStyles.GetThickness16(true, false, true, false);

            var stackLayout = SharedControls.GetStackLayout();
            stackLayout.BackgroundColor = Color.Transparent;
            stackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            stackLayout.VerticalOptions = LayoutOptions.Center;
            stackLayout.Padding = SharedStyles.GetThickness16(false, true, false, true);

            var label = SharedControls.GetLabel(SharedResource.TextNote);

            stackLayout.Children.Add(label);

            var plusButton = new RenritoImageButton(string.Empty, "", icon: SharedControls.LoadIconAsSource("\ue968", SharedStyles.BlueMonday, 48))
            {
                BackgroundColor = Color.Transparent
            };
            plusButton.SetAutomationId(AutomationIds.HomeCare.PersonalAssistance.ActiveWorkShiftPage.OpenNotesButton);

            // The create action runs from `Clicked` instead of the `Command` property, so the
            // button's enabled state does not depend on the command's `CanExecute`.
            plusButton.Clicked += (sender, data) => { PaActiveWorkshiftViewModel.CreateNoteCommand.Execute(null); };

            plusButton.SetBinding(VisualElement.IsVisibleProperty, nameof(PaActiveWorkshiftViewModel.ShowCreateNoteButton));

            // The resource text passed here is only the starting value; the `Text` binding below
            // replaces it.
            var noteTextLabel = SharedControls.GetLabel(SharedResource.TextNote, NamedSize.Medium, 0, null, SharedStyles.DirtyWhite);
            // This path is resolved against the label's own binding context, set on the next line,
            // so the label shows `ActivityNote.Text` and not a page-level property.
            noteTextLabel.SetBinding(Label.TextProperty, "Text");
            // The label's binding context is bound from the inherited page context to
            // `ActivityNote`. Both bindings are needed to reach the note's text.
            noteTextLabel.SetBinding(BindingContextProperty, nameof(PaActiveWorkshiftViewModel.ActivityNote));

            var noteLayout = SharedControls.GetStackLayout();
            noteLayout.BackgroundColor = SharedStyles.BackgroundGrayColor;
            noteLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            noteLayout.VerticalOptions = LayoutOptions.Center;
            noteLayout.Padding = SharedStyles.GetThicknessNone();
            noteLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(PaActiveWorkshiftViewModel.ShowNote));

            // Tapping anywhere on the note card runs `EditNoteCommand` through the layout's
            // `Command`.
            var commandStackLayout = new CommandStackLayout
                {BackgroundColor = SharedStyles.DirtyWhite, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Padding = SharedStyles.GetThickness16(true, true, true, true), Command = PaActiveWorkshiftViewModel.EditNoteCommand};

            commandStackLayout.SetAutomationId(AutomationIds.HomeCare.PersonalAssistance.ActiveWorkShiftPage.ActiveNoteItem);

            commandStackLayout.Children.Add(noteTextLabel);
            noteLayout.Children.Add(commandStackLayout);

            horizontalLayout.Children.Add(stackLayout);
            horizontalLayout.Children.Add(plusButton);
            horizontalLayout.Children.Add(noteLayout);

            return horizontalLayout;
        }

        /// <summary>
        /// Breaks section, top to bottom: header, repeated break items, a divider while
        /// `ShowBreaks` is true, then the add button. That button has no visibility binding and is
        /// always shown.
        /// </summary>
        private View GetBreaksLayout()
        {
            var mainLayout = SharedControls.GetStackLayout();
            mainLayout.BackgroundColor = Color.Transparent;
            mainLayout.Padding = new Thickness()
            {
                Bottom = 32
            };

            var stackLayout = SharedControls.GetStackLayout();
            stackLayout.BackgroundColor = Color.Transparent;
            stackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            stackLayout.VerticalOptions = LayoutOptions.Center;
            stackLayout.Padding = SharedStyles.GetThickness16(true, true, true, true);

            var label = SharedControls.GetLabel(SharedResource.TextBreaks);

            stackLayout.Children.Add(label);

            var plusButton = new RenritoImageButton(string.Empty, "", icon: SharedControls.LoadIconAsSource("\ue942", SharedStyles.BlueMonday, 48))
            {
                BackgroundColor = Color.Transparent
            };
            plusButton.SetAutomationId(AutomationIds.HomeCare.PersonalAssistance.ActiveWorkShiftPage.CreateBreaksButton);

            plusButton.Clicked += (sender, data) => { PaActiveWorkshiftViewModel.CreateBreakCommand.Execute(null); };

            var line = SharedControls.GetLineHorizontal();
            line.SetBinding(IsVisibleProperty, nameof(PaActiveWorkshiftViewModel.ShowBreaks));

            // The repeater reads its rows straight from `BreakItems`, so the list stays tied to
            // that collection and is not copied.
            var breakRepeater = new BreakRepeater(1)
            {
                ItemsSource = PaActiveWorkshiftViewModel.BreakItems
            };
            // Delete and edit events pass the affected break item (`e.Item`) as the command
            // parameter.
            breakRepeater.DeleteDateTime += (sender, e) => { PaActiveWorkshiftViewModel.DeleteBreakCommand.Execute(e.Item); };
            breakRepeater.EditDateTime += (sender, e) => { PaActiveWorkshiftViewModel.EditBreakTimeAndDateCommand.Execute(e.Item); };
            mainLayout.Children.Add(stackLayout);
            mainLayout.Children.Add(breakRepeater);
            mainLayout.Children.Add(line);
            mainLayout.Children.Add(plusButton);
            return mainLayout;
        }

        /// <summary>
        /// Client header drawn over the background image. The name is on the first star row, and
        /// the social security number and client number sit side by side on the second.
        /// </summary>
        private View GetClientLayout()
        {
            var layout = SharedControls.GetGrid();
            layout.BackgroundColor = Color.Transparent;
            layout.Padding = new Thickness()
            {
                Top = 8,
                Left = 16,
                Right = 16,
                Bottom = 8
            };
            layout.ColumnSpacing = 1;
            layout.RowSpacing = 1;
            layout.RowDefinitions = new RowDefinitionCollection()
            {
                new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) },
                new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) }
            };
            layout.ColumnDefinitions = new ColumnDefinitionCollection()
            {
                new ColumnDefinition(){ Width = new GridLength(1, GridUnitType.Star)},
            };

            var clientName = SharedControls.GetLabel(textColor: SharedStyles.PrimaryTextColorLightPermanent, fontSize: NamedSize.Large);
            clientName.SetBinding(Label.TextProperty, nameof(PaActiveWorkshiftViewModel.ClientName));

            var clientNumberSsnStackLayout = SharedControls.GetStackLayout();
            clientNumberSsnStackLayout.Orientation = StackOrientation.Horizontal;
            clientNumberSsnStackLayout.BackgroundColor = Color.Transparent;

            var clientSocialSecurityNumber = SharedControls.GetLabel(textColor: SharedStyles.PrimaryTextColorLightPermanent);
            clientSocialSecurityNumber.SetBinding(Label.TextProperty, nameof(PaActiveWorkshiftViewModel.ClientSocialSecurityNumber));
            // The number and its visibility are bound separately, so the label can be hidden while
            // its text still updates.
            clientSocialSecurityNumber.SetBinding(VisualElement.IsVisibleProperty, nameof(PaActiveWorkshiftViewModel.ShowClientSocialSecurityNumber));
            clientNumberSsnStackLayout.Children.Add(clientSocialSecurityNumber);

            var clientNumber = SharedControls.GetLabelRight(textColor: SharedStyles.PrimaryTextColorLightPermanent);
            clientNumber.SetBinding(Label.TextProperty, nameof(PaActiveWorkshiftViewModel.ClientNumber));
            clientNumber.SetBinding(VisualElement.IsVisibleProperty, nameof(PaActiveWorkshiftViewModel.ShowClientNumber));
            // The client number's alignment comes from the view model, so its position in the row
            // can change at run time.
            clientNumber.SetBinding(Label.HorizontalTextAlignmentProperty, nameof(PaActiveWorkshiftViewModel.ClientNumberTextAlignment));
            clientNumberSsnStackLayout.Children.Add(clientNumber);

            layout.Children.Add(clientName, 0, 0);
            layout.Children.Add(clientNumberSsnStackLayout, 0, 1);
            return layout;
        }

        /// <summary>
        /// Fixed 64-unit bar that the constructor places outside the scroll view; the button fills
        /// it and runs `EndWorkshiftCommand`.
        /// </summary>
        private StackLayout GetEndWorkshiftButton()
        {
            var layout = SharedControls.GetStackLayout();
            layout.BackgroundColor = SharedStyles.BlueMonday;
            layout.HeightRequest = 64;

            var button = new RenritoButton
            {
                Text = SharedResource.ButtonEndWorkshift,
                BackgroundColor = Color.Transparent,
                TextColor = SharedStyles.PrimaryTextColorLight,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Command = PaActiveWorkshiftViewModel.EndWorkshiftCommand
            };

            button.SetAutomationId(AutomationIds.HomeCare.PersonalAssistance.ActiveWorkShiftPage.EndWorkShiftButton);

            layout.Children.Add(button);
            return layout;
        }

        /// <summary>
        /// Logout button placed under the client header. The 32-unit bottom padding separates it
        /// from the client messages below.
        /// </summary>
        private View GetLogoutButtonLayout()
        {
            var layout = SharedControls.GetStackLayout();
            layout.BackgroundColor = Color.Transparent;
            layout.Padding = new Thickness
            {
                Bottom = 32,
                Top = 0,
                Left = 16,
                Right = 16
            };

            var button = new RenritoButton
            {
                BackgroundColor = SharedStyles.BackgroundGrayColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Command = PaActiveWorkshiftViewModel.LogoutCommand
            };

            button.SetAutomationId(AutomationIds.HomeCare.PersonalAssistance.ActiveWorkShiftPage.LogoutButton);
            // In the interpolated string, `{{0}}` becomes a literal `{0}`, so the format is the
            // logout text, a space, then the bound value. For example, "Log out" with "Team A"
            // shows "Log out Team A".
            button.SetBinding(Button.TextProperty, nameof(PaActiveWorkshiftViewModel.LoggedInResource), stringFormat: $"{SharedResource.TextLogout} {{0}}");

            layout.Children.Add(button);
            return layout;
        }

        /// <summary>
        /// Creates the message layout for the view model's current `Client` and stores it in the
        /// field. Its visibility follows `EnableClientMessages`, while `InitializePage` decides
        /// separately whether messages are loaded.
        /// </summary>
        private void GetClientMessageLayout()
        {
            clientMessageLayout = new ClientMessageLayout(navigation, AbstractVelriVex.Core, PaActiveWorkshiftViewModel.Client)
            {
                Margin = new Thickness(16, 16, 16, 16)
            };

            clientMessageLayout.SetBinding(IsVisibleProperty, nameof(PaActiveWorkshiftViewModel.EnableClientMessages));
        }

        /// <summary>
        /// Logs, reports to the core that this client's information was displayed, and only after
        /// that request finishes loads client messages when permitted.
        /// </summary>
        public override async Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, $"Page is initializing");

            // The app token is awaited while the request object is built, so the request is sent
            // only after a token is available. `Page` and `IgnoreScreenLock` come from this page's
            // constant and constructor flag.
            await AbstractVelriVex.Core.ProcessRequest<ClientInformationDisplayedRequest, ClientInformationDisplayedResponse>(new ClientInformationDisplayedRequest
            {
                Token = await SharedUI.SharedAppUI.AppToken(),
                ClientId = PaActiveWorkshiftViewModel.Client.ObjectId,
                Page = PATH,
                IgnoreScreenLock = ignoreSensitiveClientScreenLock,
            });

            // Message loading is gated by the permission here, while the layout's visibility comes
            // from the view model. The two checks are independent.
            if (AbstractVelriVex.Core.AssistedLivingManager.Authorization.Permissions.EnableClientMessages)
            {
                await clientMessageLayout.LoadClientMessages();
            }
        }

        /// <summary>
        /// Runs the base cleanup first, then disposes the message layout. The null-conditional
        /// skips disposal when the layout was never created.
        /// </summary>
        public override void CleanUpPage()
        {
            base.CleanUpPage();
            clientMessageLayout?.Dispose();
        }
    }
}
