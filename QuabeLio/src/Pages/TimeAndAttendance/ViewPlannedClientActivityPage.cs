/*
 * Builds the screen that shows one planned client activity and lets the user start it. The
 * constructor assembles the whole view tree in code, reads commands and fixed values from the view
 * model, and binds the rest by property name against the view model, which becomes the page's
 * BindingContext at the end. The tree is a scrolling column of client sections above a pinned
 * start button. When the page initializes, it reports to the core that the client's information
 * was displayed, then loads client messages, then gives the battery banner its own client item to
 * bind to. When the page is pushed, the view model may show a discharged battery popup, and
 * cleanup disposes the messages layout.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using SharedCore.Logging;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedResources.Styles;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Response;
using VelriVex.CustomControls.BindingConverters;
using QuabeLio.CustomControls.Layouts;
using QuabeLio.CustomControls.Messages;
using QuabeLio.Viewmodels.TimeAndAttendance;
using QuabeLio.CustomControls.Repeaters.ServiceRepeaters;
using SharedUI;
using SharedUI.Controls;
using SharedUI.Controls.Buttons;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using SharedUI.ValueConveters;

namespace QuabeLio.Pages.TimeAndAttendance
{
    internal class ViewPlannedClientActivityPage : AbstractRenritoPage
    {
        /// <summary>
        /// Sent as the Page value of the displayed-information request in InitializePage, so the
        /// request names this page type.
        /// </summary>
        private const string PATH = nameof(ViewPlannedClientActivityPage);
        /// <summary>
        /// Tag passed to every Logger call in this class.
        /// </summary>
        private const string DEBUG_TAG = nameof(ViewPlannedClientActivityPage);

        /// <summary>
        /// Kept as a field so InitializePage can load its messages and CleanUpPage can dispose it
        /// after construction.
        /// </summary>
        private readonly ClientMessageLayout messagesLayout;

        /// <summary>
        /// Kept as a field because InitializePage replaces its BindingContext once the client item
        /// has been created.
        /// </summary>
        private readonly View batteryStatusLayout;

        /// <summary>
        /// Builds the full view tree in one pass. Row 0 of the main grid holds a scroll view with
        /// the client sections, and row 1 holds the start button, so the button stays in view while
        /// the content scrolls.
        /// </summary>
        public ViewPlannedClientActivityPage(INavigationService navigation, ViewPlannedClientActivityViewModel viewModel) : base(navigation, viewModel, true, true)
        {
            // Must be assigned before any builder method runs, because AddToolbarItems and the Get
            // methods read ViewModel directly for commands, text and colours, and would fail on a
            // null ViewModel.
            ViewModel = viewModel;
            PageTitle = ViewModel.Title;
            this.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.ViewPlannedClientActivityPage.Page);

            AddToolbarItems();

            BackgroundColor = SharedStyles.NavigationBarBackgroundColor;

            var mainGrid = SharedControls.GetMainGrid();
            mainGrid.BackgroundColor = SharedStyles.NavigationBarBackgroundColor;

            var mainStack = SharedControls.GetStackLayout();
            mainStack.BackgroundColor = SharedStyles.BackgroundLayer3;

            batteryStatusLayout = GetBatteryStatusLayout();
            mainStack.Children.Add(batteryStatusLayout);

            var clientLayout = GetClientLayout();
            mainStack.Children.Add(clientLayout);

            mainStack.Children.Add(GetClientAddressLayout());

            // The command is read from the view model once, here; only visibility is bound,
            // through ShowDocumentation.
            var documentationLayout = new DocumentationLayout(viewModel.OpenDocumentationCommand)
            {
                Margin = new Thickness(16, 8)
            };
            documentationLayout.SetBinding(DocumentationLayout.IsVisibleProperty, nameof(viewModel.ShowDocumentation));
            mainStack.Children.Add(documentationLayout);

            // The layout is created with the client fixed at construction time. Its messages are
            // loaded only later, in InitializePage.
            messagesLayout =
                new ClientMessageLayout(navigation, VelriVex.AbstractVelriVex.Core, ViewModel.Client)
                {
                    Margin = new Thickness(16, 8, 16, 8)
                };
            messagesLayout.SetBinding(IsVisibleProperty, nameof(ViewModel.ShowClientMessages));
            mainStack.Children.Add(messagesLayout);

            // Gray lower section. Its padding spacer comes first so the later children start below
            // it. FillAndExpand on both the stack and its round frame lets the gray area take the
            // rest of the height when there is little content.
            var bottomStack = SharedControls.GetStackLayout();
            bottomStack.VerticalOptions = LayoutOptions.FillAndExpand;
            bottomStack.Children.Add(SharedControls.GetSpacerLarge());
            bottomStack.BackgroundColor = SharedStyles.BackgroundGrayColor;

            var bottomStackRoundFrame = new RoundFrame
            {
                CornerRadius = 32,
                HasShadow = false,
                Content = bottomStack,
                Margin = new Thickness(0, 8, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var labelWithCalendarIcon = new LabelWithCalendarIconLayout
            {
                Margin = new Thickness(16, 0, 16, 8),
                HorizontalOptions = LayoutOptions.Start
            };
            // The time text comes only from the PlannedActivityTime binding, resolved against the
            // page's BindingContext once it is set at the end of the constructor.
            labelWithCalendarIcon.Label.SetBinding(Label.TextProperty, nameof(ViewModel.PlannedActivityTime));
            bottomStack.Children.Add(labelWithCalendarIcon);

            var activityLayout = new PlannedActivityDescriptionLayout("", "");

            // The whole block shows if either part is shown, while the header and description
            // labels below toggle on their own. For example, a name shown and a description hidden
            // leaves the block visible with only the header label.
            activityLayout.SetBinding(IsVisibleProperty, new MultiBinding
            {
                Bindings =
                {
                    new Binding(nameof(viewModel.ShowPlannedClientActivityName)),
                    new Binding(nameof(viewModel.ShowPlannedClientActivityDescription))
                },
                Converter = new OrValueConverter()
            });
            activityLayout.Header.SetBinding(Label.TextProperty, nameof(viewModel.PlannedClientActivityName));
            activityLayout.Header.SetBinding(Label.IsVisibleProperty, nameof(viewModel.ShowPlannedClientActivityName));
            activityLayout.Description.SetBinding(Label.TextProperty,
                nameof(viewModel.PlannedClientActivityDescription));
            activityLayout.Description.SetBinding(Label.IsVisibleProperty,nameof(viewModel.ShowPlannedClientActivityDescription));
            bottomStack.Children.Add(activityLayout);

            // The comment collection object is passed in once. Later changes inside that
            // collection are left to the layout, and only visibility is bound here.
            var plannedClientActivityCommentsLayout = new PlannedClientActivityCommentsLayout(
                ViewModel.PlannedClientActivityCommentCollection);
            plannedClientActivityCommentsLayout.SetBinding(IsVisibleProperty,
                nameof(viewModel.ShowPlannedClientActivityComments));
            bottomStack.Children.Add(plannedClientActivityCommentsLayout);

            var plannedServiceLayout = GetPlannedServiceLayout();
            bottomStack.Children.Add(plannedServiceLayout);
            mainStack.Children.Add(bottomStackRoundFrame);
            // The main stack sits inside a round frame with a 32-unit corner radius, so the whole
            // scrolling column has rounded corners against the navigation bar colour behind it.
            var scrollView = new ScrollView
            {
                Content = new RoundFrame()
                {
                    CornerRadius = 32,
                    HasShadow = false,
                    Content = mainStack,
                }
            };

            mainGrid.Children.Add(scrollView, 0, 0);
            mainGrid.Children.Add(GetStartActivityButton(), 0, 1);

            Content = mainGrid;

            // Set last, so every name-based binding created above resolves against the view model
            // from this point on.
            BindingContext = ViewModel;
        }

        public ViewPlannedClientActivityViewModel ViewModel { get; }

        /// <summary>
        /// Builds the red banner that warns about a critical client lock battery. Its icon and text
        /// are converted from WorstLockBatteryStatus, and the label text passed here is replaced by
        /// the converter binding.
        /// </summary>
        private StackLayout GetBatteryStatusLayout()
        {
            var batteryStatusLayout = new StackLayout
            {
                BackgroundColor = SharedStyles.TomatoRed,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = SharedStyles.GetThickness08(true, true, true, true),
            };

            // The property names come from nameof on the view model. After InitializePage, the
            // layout's BindingContext is the client item assigned there, and any binding without
            // an explicit source resolves these names against that item.
            batteryStatusLayout.SetBinding(IsVisibleProperty, new Binding(nameof(ViewModel.ShowBatteryStatus), source: ViewModel));

            var label = SharedControls.GetLabel(SharedResources.Resources.SharedResource.TextClientLockBatteryStatusCritical,
                NamedSize.Medium, 0, SharedStyles.SnowWhite);
            // Truncates long status text to one line so the banner height stays fixed next to the
            // icon.
            label.LineBreakMode = LineBreakMode.TailTruncation;

            var icon = SharedControls.LoadIconAsImage("\ue90c", SharedStyles.SnowWhite);
            icon.VerticalOptions = LayoutOptions.Center;

            batteryStatusLayout.SetBinding(IsVisibleProperty, nameof(ViewModel.ShowBatteryStatus));
            icon.SetBinding(Image.SourceProperty, nameof(ViewModel.WorstLockBatteryStatus),
                converter: new BatteryStatusImageConverter(SharedStyles.SnowWhite));
            label.SetBinding(Label.TextProperty, nameof(ViewModel.WorstLockBatteryStatus),
                converter: new BatteryStatusTextConverter(BatteryStatusTextConverter.TextMode.Client));

            batteryStatusLayout.Children.Add(icon);
            batteryStatusLayout.Children.Add(label);

            return batteryStatusLayout;
        }

        /// <summary>
        /// Wraps the start button in a transparent stack for row 1 of the main grid. Text and
        /// BackgroundColor are copied from the view model once, at construction, and are not bound.
        /// Only the command is live.
        /// </summary>
        private StackLayout GetStartActivityButton()
        {
            var batteryStatusLayout = SharedControls.GetStackLayout();
            batteryStatusLayout.BackgroundColor = Color.Transparent;

            var startActivityButton = new RenritoButton
            {
                Text = ViewModel.StartActivityText,
                TextColor = SharedStyles.PrimaryTextColorLight,
                BackgroundColor = ViewModel.StartActivityColor,
                Margin = SharedStyles.GetThickness08(true, true, true, true),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Command = ViewModel.StartActivityCommand,
            };
            startActivityButton.SetAutomationId(
                    AutomationIds.HomeCare.TimeAndAttendance.ViewPlannedClientActivityPage
                        .StartActivityButton);


            batteryStatusLayout.Children.Add(startActivityButton);

            return batteryStatusLayout;
        }

        /// <summary>
        /// Creates a header with a repeater whose items come from the ServiceItems binding. The
        /// margin aligns it with the 16-unit side insets of the other sections in the lower area.
        /// </summary>
        private StackLayout GetPlannedServiceLayout()
        {
            var layout = SharedControls.GetStackLayout();
            layout.Margin = new Thickness(16, 0, 16, 16);
            layout.BackgroundColor = Color.Transparent;

            var header = SharedControls.GetHeaderLabel(SharedResource.TextPlannedServices);

            var serviceRepeater = new ServiceRepeater()
            {
                BackgroundColor = Color.Transparent,
            };
            serviceRepeater.SetBinding(ServiceRepeater.ItemsSourceProperty, nameof(ViewModel.ServiceItems));

            layout.Children.Add(header);
            layout.Children.Add(serviceRepeater);

            return layout;
        }

        /// <summary>
        /// Builds a three-column row: the client's name takes the remaining width, and the call and
        /// open-client buttons each sit in a fixed 56-unit column that is wider than their 40-by-40
        /// size.
        /// </summary>
        private View GetClientLayout()
        {
            var clientFullName = new Label
            {
                Padding = new Thickness(0, 16, 0, 16),
                TextColor = SharedStyles.PrimaryTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };
            clientFullName.SetBinding(Label.TextProperty, nameof(ViewModel.ClientFullName));

            var makeCallButton = new RoundIconButtonWithBorder(SharedStyles.BlueMonday12, SharedControls.LoadIconAsSource("\ue93f", SharedStyles.BlueMonday), 40, 40)
            {
                Command = ViewModel.MakeCallCommand,
                OnCommandColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 8, 0),
            };
            makeCallButton.SetAutomationId(
                    AutomationIds.HomeCare.TimeAndAttendance.ViewPlannedClientActivityPage
                        .ClientPhoneCallButton);

            var openClientButton = new RoundIconButtonWithBorder(SharedStyles.BlueMonday12, SharedControls.LoadIconAsSource("\ue92b", SharedStyles.BlueMonday), 40, 40)
            {
                Command = ViewModel.OpenClientInformationCommand,
                OnCommandColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
            };
            openClientButton.SetAutomationId(
                    AutomationIds.HomeCare.TimeAndAttendance.ViewPlannedClientActivityPage
                        .OpenClientDetailButton);

            var grid = new Grid()
            {
                Padding = new Thickness(32, 24, 24, 8),
                ColumnDefinitions = new ColumnDefinitionCollection()
                {
                    new ColumnDefinition()
                    {
                        // The star column takes whatever width the two 56-unit button columns
                        // leave, so a long name is squeezed instead of pushing the buttons out of
                        // view.
                        Width = new GridLength(1, GridUnitType.Star),
                    },
                    new ColumnDefinition()
                    {
                        Width = new GridLength(56, GridUnitType.Absolute),
                    },
                    new ColumnDefinition()
                    {
                        Width = new GridLength(56, GridUnitType.Absolute),
                    },
                }
            };

            // Grid.Children.Add takes the column, then the row, so all three views share row 0.
            grid.Children.Add(clientFullName, 0, 0);
            grid.Children.Add(makeCallButton, 1, 0);
            grid.Children.Add(openClientButton, 2, 0);

            return grid;
        }

        /// <summary>
        /// Shows the main address over a muted zip code and city line, with a map button at the
        /// end. The whole frame is hidden when ShowAddress is false.
        /// </summary>
        private View GetClientAddressLayout()
        {
            var layout = SharedControls.GetStackLayout();
            layout.Padding = new Thickness(16, 16, 8, 16);
            layout.Orientation = StackOrientation.Horizontal;

            var clientInformationPart = SharedControls.GetStackLayout();
            // StartAndExpand lets the address text take the free width, which pushes the map
            // button to the end of the horizontal row.
            clientInformationPart.HorizontalOptions = LayoutOptions.StartAndExpand;

            var mainAddress = SharedControls.GetLabel();
            mainAddress.SetBinding(Label.TextProperty, nameof(ViewModel.MainAddress));
            var zipCodeAndCity = SharedControls.GetLabel();
            zipCodeAndCity.TextColor = SharedStyles.JackBlack60;
            zipCodeAndCity.SetBinding(Label.TextProperty, nameof(ViewModel.ZipCodeAndCity));

            clientInformationPart.Children.Add(mainAddress);
            clientInformationPart.Children.Add(zipCodeAndCity);

            var showMapButton = new RoundIconButtonWithBorder(SharedStyles.BlueMonday12, SharedControls.LoadIconAsSource("\ue92c", SharedStyles.BlueMonday), 40, 40)
            {
                Command = ViewModel.OpenMapCommand,
                OnCommandColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
            };

            layout.Children.Add(clientInformationPart);
            layout.Children.Add(showMapButton);

            var clientAddressRoundFrame = new RoundFrame()
            {
                HasShadow = false,
                Content = layout,
                Margin = new Thickness(16, 8, 16, 8)
            };
            // The automation id is formatted with the MainAddress value as it is at construction
            // time. Later changes to the address do not update it.
            clientAddressRoundFrame.SetAutomationId(
                string.Format(AutomationIds.HomeCare.TimeAndAttendance
                    .ViewPlannedClientActivityPage.HomeAddress, ViewModel.MainAddress));
            clientAddressRoundFrame.SetBinding(IsVisibleProperty, nameof(ViewModel.ShowAddress));
            return clientAddressRoundFrame;
        }

        /// <summary>
        /// Adds the page-options toolbar item. IsVisible on this toolbar subclass is bound to
        /// ShowPageOptions.
        /// </summary>
        private void AddToolbarItems()
        {
            var pageOptionsItem = new BindableToolbarItem
            {
                IconImageSource = SharedControls.LoadIconAsSource("\ue935", SharedStyles.NavigationBarContentColor),
                Command = ViewModel.PageOptionsCommand,
                Text = AutomationIds.HomeCare.TimeAndAttendance.ViewPlannedClientActivityPage.PageOptions,
                Order = ToolbarItemOrder.Primary,
                Parent = this
            };
            pageOptionsItem.SetAutomationId(AutomationIds.HomeCare.TimeAndAttendance.ViewPlannedClientActivityPage.PageOptions);
            pageOptionsItem.SetBinding(BindableToolbarItem.IsVisibleProperty, nameof(ViewModel.ShowPageOptions));
            ToolbarItems.Add(pageOptionsItem);
        }


        /// <summary>
        /// Each step is awaited in turn: the request to the core, then message loading, then the
        /// battery client item. A failure in an earlier step stops the later ones.
        /// </summary>
        public override async Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, "Page is initializing");
            var request = new ClientInformationDisplayedRequest()
            {
                Token = await SharedAppUI.AppToken(false),
                ClientId = ViewModel.Client.ObjectId,
                Page = PATH
            };
            await VelriVex.AbstractVelriVex.Core.ProcessRequest<ClientInformationDisplayedRequest, ClientInformationDisplayedResponse>(request);

            if (messagesLayout != null)
            {
                await messagesLayout.LoadClientMessages();
            }

            // Replaces the inherited page context for the battery banner only, so its bindings
            // read the client item created for ViewModel.Client and not the view model.
            batteryStatusLayout.BindingContext = await VelriVex.CustomControls.Repeaters.ClientsRepeater.ClientItem.CreateClientItem(VelriVex.AbstractVelriVex.Core, ViewModel.Client);
            Logger.Info(DEBUG_TAG, "Page completed initializing");
        }

        /// <summary>
        /// Runs the base cleanup first and then disposes the messages layout created in the
        /// constructor.
        /// </summary>
        public override void CleanUpPage()
        {
            base.CleanUpPage();
            messagesLayout?.Dispose();
        }

        /// <summary>
        /// The battery popup check runs only after the base push handling has finished.
        /// </summary>
        protected override async Task PagePushed()
        {
            await base.PagePushed();

            await ViewModel.CheckAndShowDischargedBatteryPopup();
        }
    }
}
