/*
 * Forms the shared base for client activity pages. The constructor stores the view model and
 * builds the toolbar and the whole view tree. The tree is a scrolling rounded frame around a grid:
 * the client header sits in one row and a rounded card holding innerLayout sits in the star row.
 * innerLayout stacks, in order, the planned activity description, the middle buttons, the planned
 * comments, the planned services, the services section chosen by ServicesDisplayMode, and a
 * spacer. Controls bind by property path to the view model, which becomes the BindingContext last,
 * and every service repeater routes its events to the same view model handlers.
 */
using SharedCore.Logging;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls;
using SharedUI.Controls.Buttons;
using SharedUI.DropDownLists;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using System.Threading.Tasks;
using Xamarin.Forms;
using DalviDex.AssistedLiving.TimeAndAttendance.Settings;
using VelriVex;
using QuabeLio.CustomControls.Layouts;
using QuabeLio.CustomControls.Repeaters.ServiceRepeaters;
using QuabeLio.Viewmodels.TimeAndAttendance;

namespace QuabeLio.Pages.TimeAndAttendance
{
    public abstract class BaseClientActivityPage : AbstractRenritoPage
    {
        /// <summary>
        /// Passed as the tag for every log line this page writes.
        /// </summary>
        private const string DEBUG_TAG = nameof(BaseClientActivityPage);

        /// <summary>
        /// Exposed to subclasses after construction; it is shown only while the view model reports
        /// a planned client activity.
        /// </summary>
        protected readonly PlannedActivityDescriptionLayout descriptionLayout;
        /// <summary>
        /// Vertical stack inside the rounded card; the order of Children.Add calls in the
        /// constructor sets the on-screen order of the sections.
        /// </summary>
        protected readonly StackLayout innerLayout;
        /// <summary>
        /// Four-row grid: row 0 holds a spacer, row 1 the client header and row 3 the card; this
        /// constructor puts nothing in row 2.
        /// </summary>
        protected readonly Grid outerLayout;

        private readonly BaseClientActivityViewModel viewModel;
        
        protected Label activityTimeLabel;

        protected BaseClientActivityPage(INavigationService navigation, BaseClientActivityViewModel viewModel, bool enableBackButton = true)
            : base(navigation, viewModel, enableBackButton)
        {
            // Must be assigned before AddToolbarItems and the layout helpers run, since they read
            // commands and subscribe handlers on this field; moving it later would make them
            // dereference null.
            this.viewModel = viewModel;

            // TopLayout comes from the base page, and the scroll view built below is appended to
            // it.
            TopLayout.BackgroundColor = SharedStyles.NavigationBarBackgroundColor;

            AddToolbarItems();

            // innerLayout must exist before SetupServiceLayout is called, because that method
            // appends straight into it.
            innerLayout = SharedControls.GetStackLayout();
            // With spacing 1 on a gray background, the gaps between children show as thin gray
            // lines.
            innerLayout.BackgroundColor = SharedStyles.BackgroundGrayColor;
            innerLayout.Spacing = 1;
            innerLayout.VerticalOptions = LayoutOptions.FillAndExpand;

            // The sections are built here but only placed further down, so their creation order
            // does not affect the display order.
            var clientLayout = GetClientLayout();
            var middleButtonsLayout = GetMiddleButtonsLayout();
            var plannedActivityCommentsLayout = GetPlannedActivityCommentsLayout();

            var plannedServicesLayout = SetupPlannedServicesLayout();

            // The header and description text both come from the bindings that follow, not from
            // these constructor arguments.
            descriptionLayout = new PlannedActivityDescriptionLayout("", "");
            // These paths are plain strings rather than nameof, so renaming the view model
            // properties needs them updated by hand.
            descriptionLayout.SetBinding(IsVisibleProperty, "IsPlannedClientActivity");
            descriptionLayout.Header.SetBinding(Label.TextProperty, "PlannedClientActivityName");
            descriptionLayout.Header.SetBinding(IsVisibleProperty, "ShowPlannedClientActivityName");
            descriptionLayout.Description.SetBinding(Label.TextProperty, "PlannedClientActivityDescription");
            descriptionLayout.Description.SetBinding(IsVisibleProperty, "ShowPlannedClientActivityDescription");

            
            innerLayout.Children.Add(SharedControls.GetSpacerLarge());
            innerLayout.Children.Add(descriptionLayout);
            innerLayout.Children.Add(middleButtonsLayout);
            innerLayout.Children.Add(plannedActivityCommentsLayout);
            // Planned services come before the mode-dependent services section, so on screen they
            // appear above it.
            innerLayout.Children.Add(plannedServicesLayout);    
            // Appends one or two sections directly to innerLayout; it has to run here, between the
            // planned services and the closing spacer, to keep that order.
            SetupServiceLayout();
            innerLayout.Children.Add(SharedControls.GetSpacer());


            var patientsLayout = new RoundFrame
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = 32,
                HasShadow = false,
                Content = innerLayout
            };

            // The three Auto rows size to their content, and the Star row gives the card all
            // remaining height.
            outerLayout = new Grid
            {
                Margin = 0,
                RowSpacing = 1,
                BackgroundColor = SharedStyles.BackgroundLayer3,
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                }
            };
            // Added without a position, so it lands in row 0, column 0.
            outerLayout.Children.Add(SharedControls.GetSpacerLarge());
            outerLayout.Children.Add(clientLayout, 0, 1);
            outerLayout.Children.Add(patientsLayout, 0, 3);

            // Wrapping everything in a ScrollView lets the stacked sections scroll when they are
            // taller than the screen.
            TopLayout.Children.Add(new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new RoundFrame()
                {
                    CornerRadius = 32,
                    HasShadow = false,
                    Content = outerLayout
                }
            });

            // Set last, so that every path binding created above resolves against this view model,
            // which child controls inherit as their context.
            BindingContext = viewModel;
        }

        /// <summary>
        /// Only writes a log line and returns an already completed task; no loading happens here.
        /// </summary>
        public override Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, "Page is initializing");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Does nothing; the handlers subscribed in the constructor stay attached.
        /// </summary>
        public override void CleanUpPage()
        {
        }

        /// <summary>
        /// Builds the services section for the All display mode: a header row above a repeater fed
        /// from AllServices.
        /// </summary>
        protected View SetupAllServicesLayout()
        {
            var allServicesLayout = new StackLayout
            {
                BackgroundColor = SharedStyles.SpacingGrayColor,
                Spacing = 1
            };

            var curHeaderLayout = SharedControls.GetStackLayout();
            curHeaderLayout.Orientation = StackOrientation.Horizontal;
            curHeaderLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            curHeaderLayout.VerticalOptions = LayoutOptions.Center;
            // Gives the header row horizontal padding only, so the label is inset from the card
            // edges.
            curHeaderLayout.Padding = SharedStyles.GetThickness16(true, false, true, false);

            // Setup header
            var curServiceHeader = SharedControls.GetLabel(SharedResource.TextServices, NamedSize.Medium, 50);
            curHeaderLayout.Children.Add(curServiceHeader);
            
            // Setup repeater
            var curServiceRepeater = new ServiceRepeater();
            // All four service repeaters use this same wiring, so a check, quantity, time or
            // status change reaches the same view model handler no matter which list raised it.
            curServiceRepeater.ItemChecked += viewModel.GenericServiceList_ItemChecked;
            curServiceRepeater.QuantityChanged += viewModel.ServiceList_ItemQtyPicked;
            curServiceRepeater.HourChanged += viewModel.ServiceList_ItemTimePicked;
            // Hour and minute changes share one handler, so that handler has to cope with either
            // part of the time changing.
            curServiceRepeater.MinutesChanged += viewModel.ServiceList_ItemTimePicked;
            curServiceRepeater.ServiceStatusChanged += viewModel.ServiceList_ItemServiceStatusPicked;
            curServiceRepeater.SetBinding(ServiceRepeater.ItemsSourceProperty, nameof(BaseClientActivityViewModel.AllServices));

            allServicesLayout.Children.Add(curHeaderLayout);
            allServicesLayout.Children.Add(curServiceRepeater);

            return allServicesLayout;
        }

        /// <summary>
        /// Used for both the Granted and the Grouped modes.
        /// </summary>
        protected View SetupOrderedServiceLayout()
        {
            // Same structure as the All section, but the header uses the ordered services text and
            // the repeater reads OrderedServices.
            var orderedServicesLayout = new StackLayout
            {
                BackgroundColor = SharedStyles.SpacingGrayColor,
                Spacing = 1
            };

            var orderedServicesHeaderLayout = SharedControls.GetStackLayout();
            orderedServicesHeaderLayout.Orientation = StackOrientation.Horizontal;
            orderedServicesHeaderLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            orderedServicesHeaderLayout.VerticalOptions = LayoutOptions.Center;
            orderedServicesHeaderLayout.Padding = SharedStyles.GetThickness16(true, false, true, false);

            // Setup header
            var orderedServiceHeader = SharedControls.GetLabel(SharedResource.TextOrderedServices, NamedSize.Medium, 50);
            orderedServicesHeaderLayout.Children.Add(orderedServiceHeader);

            // Setup repeater
            var orderedServiceRepeater = new ServiceRepeater();
            orderedServiceRepeater.ItemChecked += viewModel.GenericServiceList_ItemChecked;
            orderedServiceRepeater.QuantityChanged += viewModel.ServiceList_ItemQtyPicked;
            orderedServiceRepeater.HourChanged += viewModel.ServiceList_ItemTimePicked;
            orderedServiceRepeater.MinutesChanged += viewModel.ServiceList_ItemTimePicked;
            orderedServiceRepeater.ServiceStatusChanged += viewModel.ServiceList_ItemServiceStatusPicked;
            orderedServiceRepeater.SetBinding(ServiceRepeater.ItemsSourceProperty, nameof(BaseClientActivityViewModel.OrderedServices));

            orderedServicesLayout.Children.Add(orderedServicesHeaderLayout);
            orderedServicesLayout.Children.Add(orderedServiceRepeater);

            return orderedServicesLayout;
        }

        /// <summary>
        /// Called once from the constructor, before the mode-dependent section is added.
        /// </summary>
        private View SetupPlannedServicesLayout()
        {
            var plannedServicesLayout = new StackLayout
            {
                BackgroundColor = SharedStyles.SpacingGrayColor,
                Spacing = 1
            };
            // The whole block, header included, is hidden unless the activity is a planned one.
            plannedServicesLayout.SetBinding(IsVisibleProperty, nameof(BaseClientActivityViewModel.IsPlannedClientActivity));

            // Setup header
            var plannedServicesHeader = SharedControls.GetLabel(SharedResource.TextPlannedServices, NamedSize.Medium, 50, null, SharedStyles.BackgroundColor);
            // Set on the label itself here, because this header has no surrounding row layout to
            // carry the padding.
            plannedServicesHeader.Padding = new Thickness(16, 0);

            // Setup repeater
            var plannedServicesRepeater = new ServiceRepeater();
            plannedServicesRepeater.ItemChecked += viewModel.GenericServiceList_ItemChecked;
            plannedServicesRepeater.QuantityChanged += viewModel.ServiceList_ItemQtyPicked;
            plannedServicesRepeater.HourChanged += viewModel.ServiceList_ItemTimePicked;
            plannedServicesRepeater.MinutesChanged += viewModel.ServiceList_ItemTimePicked;
            plannedServicesRepeater.ServiceStatusChanged += viewModel.ServiceList_ItemServiceStatusPicked;
            plannedServicesRepeater.SetBinding(ServiceRepeater.ItemsSourceProperty, nameof(BaseClientActivityViewModel.PlannedServices));

            plannedServicesLayout.Children.Add(plannedServicesHeader);
            plannedServicesLayout.Children.Add(plannedServicesRepeater);

            return plannedServicesLayout;
        }

        /// <summary>
        /// Used only in Grouped mode, under the ordered section; the repeater of UnorderedServices
        /// sits inside a collapsible dropdown instead of a plain stack.
        /// </summary>
        protected View SetupNotOrderedServicesLayout()
        {
            var notOrderedServicesRepeater = new ServiceRepeater();
            notOrderedServicesRepeater.ItemChecked += viewModel.GenericServiceList_ItemChecked;
            notOrderedServicesRepeater.QuantityChanged += viewModel.ServiceList_ItemQtyPicked;
            notOrderedServicesRepeater.HourChanged += viewModel.ServiceList_ItemTimePicked;
            notOrderedServicesRepeater.MinutesChanged += viewModel.ServiceList_ItemTimePicked;
            notOrderedServicesRepeater.ServiceStatusChanged += viewModel.ServiceList_ItemServiceStatusPicked;
            notOrderedServicesRepeater.SetBinding(ServiceRepeater.ItemsSourceProperty, nameof(BaseClientActivityViewModel.UnorderedServices));
            var dropDown = new DropdownList(new DropDownTemplate(SharedResource.TextNotOrderedServices), notOrderedServicesRepeater);
            // Lets the view model act before the list opens.
            dropDown.BeforeExpanding += viewModel.DropDown_BeforeExpanding;
            return dropDown;
        }

        /// <summary>
        /// Builds both toolbar items but adds each one only when its condition holds at
        /// construction time; neither condition is bound, so a later change in the view model or
        /// permissions does not add or remove the items.
        /// </summary>
        protected void AddToolbarItems()
        {
            // Secondary order puts the item in the overflow menu, and its Text holds the
            // automation id string.
            var pageOptions = new ToolbarItem
            {
                IconImageSource = SharedControls.LoadIconAsSource("\uE935", SharedStyles.NavigationBarContentColor, 24),
                Command = viewModel.OpenPageOptionsCommand,
                Text = SharedResources.AutomationIds.AutomationIds.HomeCare.TimeAndAttendance.BaseClientActivityPage.PageOptions,
                Order = ToolbarItemOrder.Secondary,
                Parent = this
            };
            pageOptions.SetAutomationId(SharedResources.AutomationIds.AutomationIds.HomeCare.TimeAndAttendance.BaseClientActivityPage.PageOptions);

            var showPlannedClientActivities = new ToolbarItem
            {
                IconImageSource = SharedControls.LoadIconAsSource("\uE910", SharedStyles.NavigationBarContentColor, 24),
                Command = viewModel.ShowFuturePlannedClientActivitiesCommand,
                Text = SharedResources.AutomationIds.AutomationIds.HomeCare.TimeAndAttendance.BaseClientActivityPage.ShowFutureClientActivities,
                Order = ToolbarItemOrder.Secondary
            };
            showPlannedClientActivities.SetAutomationId(SharedResources.AutomationIds.AutomationIds.HomeCare.TimeAndAttendance.BaseClientActivityPage.ShowFutureClientActivities);

            // Without this permission the item is created but never added to the toolbar.
            if (AbstractVelriVex.Core.TimeAndAttendance.Authorization.Permissions.IsPlannedTimeAndAttendanceEnabled)
            {
                ToolbarItems.Add(showPlannedClientActivities);
            }

            // Read once here; ShowPageOptions changing later does not update the toolbar.
            if (viewModel.ShowPageOptions)
            {
                ToolbarItems.Add(pageOptions);
            }
        }

        /// <summary>
        /// Builds the client header: the name next to an info button on one row, then a horizontal
        /// row with a two-line block for the SSN and one for the client number.
        /// </summary>
        private StackLayout GetClientLayout()
        {
            var patientNameLabel = new Label
            {
                Padding = new Thickness(0, 16, 0, 16),
                TextColor = SharedStyles.PrimaryTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            patientNameLabel.SetBinding(Label.TextProperty, "ClientName");
            // The Binding arguments are path, mode, converter, converter parameter and string
            // format, so the automation id string acts as a format applied to ClientName, and
            // OneTime means it is set only once, from the first value.
            patientNameLabel.SetAutomationBinding(new Binding(nameof(BaseClientActivityViewModel.ClientName), BindingMode.OneTime, null, null, SharedResources.AutomationIds.AutomationIds.HomeCare.TimeAndAttendance.BaseClientActivityPage.ClientFullName));

            var openPatientInfoButton = new RoundIconButtonWithBorder(
                SharedStyles.BlueMonday12,
                SharedControls.LoadIconAsSource("\uE92B", SharedStyles.BlueMonday, 24),
                40.0f,
                40.0f)
            {
                Command = viewModel.OpenClientInformationCommand,
                OnCommandColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End
            };
            openPatientInfoButton.SetAutomationId(SharedResources.AutomationIds.AutomationIds.HomeCare.TimeAndAttendance.BaseClientActivityPage.OpenClientInformationButton);

            var patientSSNLabel = new Label
            {
                Padding = new Thickness(0, 0, 16, 8),
                TextColor = SharedStyles.SecondaryTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Text = SharedResource.TextClientSocialSecurityId
            };
            // The SSN caption and its value share this flag, so they show and hide together.
            patientSSNLabel.SetBinding(IsVisibleProperty, nameof(BaseClientActivityViewModel.ShowSocialSecurityNumber));

            var patientSSN = new Label
            {
                Padding = new Thickness(0, 0, 16, 0),
                TextColor = SharedStyles.PrimaryTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            patientSSN.SetBinding(Label.TextProperty, nameof(BaseClientActivityViewModel.ClientSocialSecurityNumber));
            // The value is hidden together with its caption through the same flag.
            patientSSN.SetBinding(IsVisibleProperty, nameof(BaseClientActivityViewModel.ShowSocialSecurityNumber));

            var patientIdLabel = new Label
            {
                Padding = new Thickness(0, 0, 0, 8),
                TextColor = SharedStyles.SecondaryTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Text = SharedResource.TextClientNumber
            };
            var patientId = new Label
            {
                Padding = 0,
                TextColor = SharedStyles.PrimaryTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            patientId.SetBinding(Label.TextProperty, nameof(BaseClientActivityViewModel.ClientNumber));
            // Only the number label is bound to ShowClientNumber; the caption above it has no
            // visibility binding.
            patientId.SetBinding(IsVisibleProperty, nameof(BaseClientActivityViewModel.ShowClientNumber));
            
            // Checked once at build time rather than bound: when the SSN block is not shown, the
            // client number aligns to the start.
            if (!viewModel.ShowSocialSecurityNumber)
            {
                patientId.HorizontalTextAlignment = TextAlignment.Start;
            }

            var patientNameLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            patientNameLayout.Children.Add(patientNameLabel);
            patientNameLayout.Children.Add(openPatientInfoButton);

            var patientSSNLayout = new StackLayout();
            patientSSNLayout.Children.Add(patientSSNLabel);
            patientSSNLayout.Children.Add(patientSSN);

            var patientIdLayout = new StackLayout();
            patientIdLayout.Children.Add(patientIdLabel);
            patientIdLayout.Children.Add(patientId);

            var patientInformationLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            patientInformationLayout.Children.Add(patientSSNLayout);
            patientInformationLayout.Children.Add(patientIdLayout);

            // The extra left padding of 32 indents the client header further than the other
            // sections.
            var clientLayout = new StackLayout
            {
                Padding = new Thickness(32, 0, 24, 16)
            };
            clientLayout.Children.Add(patientNameLayout);
            clientLayout.Children.Add(patientInformationLayout);
            return clientLayout;
        }

        /// <summary>
        /// Builds the middle section: the double-manning switch, then a row with the notes and
        /// specified-times buttons, then documentation, each hidden through its own view model
        /// flag.
        /// </summary>
        private StackLayout GetMiddleButtonsLayout()
        {
            var middleButtonsLayout = new StackLayout
            {
                Spacing = 16,
                Margin = new Thickness(16, 0, 16, 8)
            };

            var doubleManningLayout = new DoubleManningLayout();
            // The Toggled handler runs besides the two-way binding below; it also fires when the
            // view model pushes a new IsDoubleManned value into the switch, not only on user taps.
            doubleManningLayout.DoubleManningSwitch.Toggled += viewModel.OnDoubleManningToggle;
            doubleManningLayout.DoubleManningSwitch.SetBinding(Switch.IsToggledProperty, new Binding(nameof(BaseClientActivityViewModel.IsDoubleManned), BindingMode.TwoWay));

            var upperButtonLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var notesLayout = new NotesLayout();
            notesLayout.NotesButton.Command = viewModel.OpenNotesCommand;
            notesLayout.SetBinding(IsVisibleProperty, nameof(BaseClientActivityViewModel.ShowNotes));

            // This layout shows when HasSpecifiedTimes is true.
            var slicedTimeLayout = new SpecifiedTimesLayout();
            slicedTimeLayout.SetBinding(IsVisibleProperty, nameof(BaseClientActivityViewModel.HasSpecifiedTimes));
            slicedTimeLayout.SpecifiedTimesButton.Command = viewModel.OpenSpecifiedTimesCommand;
            // When notes are also shown, both share the row, so this button switches to a vertical
            // layout to fit.
            slicedTimeLayout.SpecifiedTimesButton.SetBinding(ImageButtonWithInformation.HasVerticalLayoutProperty, nameof(BaseClientActivityViewModel.ShowNotes));

            upperButtonLayout.Children.Add(notesLayout);
            upperButtonLayout.Children.Add(slicedTimeLayout);

            var documentationLayout = new DocumentationLayout(viewModel.OpenDocumentationCommand);
            documentationLayout.SetBinding(IsVisibleProperty, nameof(BaseClientActivityViewModel.ShowDocumentation));

            middleButtonsLayout.Children.Add(doubleManningLayout);
            middleButtonsLayout.Children.Add(upperButtonLayout);
            middleButtonsLayout.Children.Add(documentationLayout);
            return middleButtonsLayout;
        }

        private View GetPlannedActivityCommentsLayout()
        {
            // Takes the comments value the view model holds at construction and passes it in
            // directly; only the visibility is bound.
            var layout = new PlannedClientActivityCommentsLayout(viewModel.PlannedActivityComments);
            layout.SetBinding(IsVisibleProperty, nameof(BaseClientActivityViewModel.ShowPlannedActivityComments));
            return layout;
        }

        /// <summary>
        /// Adds nothing when CoreInfo is null or the mode matches none of these cases. Granted
        /// shows the ordered list alone, and Grouped adds the not-ordered dropdown beneath it.
        /// </summary>
        protected void SetupServiceLayout()
        {
            switch (AbstractVelriVex.Core.CoreInfo?.ServicesDisplayMode)
            {
                case ServicesDisplayMode.All:
                    innerLayout.Children.Add(SetupAllServicesLayout());
                    break;
                case ServicesDisplayMode.Granted:
                    innerLayout.Children.Add(SetupOrderedServiceLayout());
                    break;
                case ServicesDisplayMode.Grouped:
                    innerLayout.Children.Add(SetupOrderedServiceLayout());
                    innerLayout.Children.Add(SetupNotOrderedServicesLayout());
                    break;
            }
        }
    }
}
