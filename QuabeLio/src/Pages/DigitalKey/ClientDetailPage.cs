/*
 * Builds a Xamarin.Forms page for one client, split into segment views that a SegmentControl
 * switches between. The control's selected index is two-way bound to
 * ClientDetailViewModel.SelectedSegmentIndex, and each segment view is visible only while that
 * index equals the index AddSegment returned for it. The overview segment is always added, ordered
 * services only when time and attendance is enabled, and devices only when digital key management
 * is enabled. The constructor builds the whole view tree; InitializePage then records the view on
 * the server, loads messages and fills the address, phone and comment containers the constructor
 * created. Device views bind to LockViewModel, whose handlers receive the repeaters' events, and
 * CleanUpPage disposes that view model, the repeaters and the message layout.
 */
using FFImageLoading.Forms;
using SharedCore;
using SharedCore.Logging;
using SharedCore.Request;
using SharedUI;
using SharedUI.Controls;
using SharedUI.Controls.Buttons;
using SharedUI.Controls.InformationSegments;
using SharedUI.Controls.Repeaters.RepeaterView;
using SharedUI.Controls.SegmentControls;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using SharedUI.ValueConveters;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedResources.Styles;
using System;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Response;
using TellaRen;
using VelriVex;
using VelriVex.Appearance;
using VelriVex.CustomControls;
using VelriVex.CustomControls.BindingConverters;
using VelriVex.CustomControls.Repeaters.DeviceControlRepeater;
using QuabeLio.CustomControls.Layouts;
using QuabeLio.CustomControls.Messages;
using QuabeLio.CustomControls.Repeaters.ServiceRepeaters;
using QuabeLio.Viewmodels.Common;
using QuabeLio.Viewmodels.DigitalKey;
using Xamarin.Forms;

namespace QuabeLio.Pages.DigitalKey
{
    public class ClientDetailPage : AbstractRenritoPage
    {
        /// <summary>
        /// PATH is sent as the Page value of the request made in InitializePage; DEBUG_TAG is only
        /// the tag for log lines.
        /// </summary>
        private const string PATH = "ClientDetailPage";
        private const string DEBUG_TAG = "ClientDetailPage";
        /// <summary>
        /// Used to send the displayed-client request, handed to the message layout, and its
        /// DigitalKeyManager.CurrentWorkspace is passed to every device repeater and to the
        /// access-denied layout.
        /// </summary>
        private readonly RenritoPhoneCoreApi core;
        /// <summary>
        /// Created by GetClientOverviewPage, filled by InitializePage when client messages are
        /// enabled, and disposed in CleanUpPage.
        /// </summary>
        private ClientMessageLayout messagesLayout;
        /// <summary>
        /// These three containers are created with a divider and a header, and InitializePage
        /// appends one entry per address, phone number or comment after them.
        /// </summary>
        private StackLayout clientAddressesLayout;
        private StackLayout clientPhonenumbersLayout;
        private StackLayout clientCommentsLayout;
        /// <summary>
        /// The repeaters are held in fields so CleanUpPage can dispose them; they stay null when
        /// digital key management is disabled, because only the devices segment creates them.
        /// </summary>
        private DeviceControlRepeater clientLocksRepeater;
        private DeviceControlRepeater clientKeysafesRepeater;
        private DeviceControlRepeater clientMedicineCabinetsRepeater;
        private DeviceControlRepeater clientLocationsRepeater;
        /// <summary>
        /// Binding context of the page itself, so every binding without its own context or source
        /// resolves against it.
        /// </summary>
        public ClientDetailViewModel ClientDetailViewModel { get; set; }

        /// <summary>
        /// Used unconditionally by the overview's battery warning, by PagePushed and by
        /// CleanUpPage, so it must not be null even when the devices segment is not built.
        /// </summary>
        public LockViewModel LockViewModel { get; set; }

        /// <summary>
        /// The constructor must run the overview builder before InitializePage is called, because
        /// that builder assigns the fields InitializePage fills.
        /// </summary>
        internal ClientDetailPage(INavigationService navigation, RenritoPhoneCoreApi core, ClientDetailViewModel clientDetailViewModel, LockViewModel lockViewModel) : base(navigation, clientDetailViewModel, true)
        {
            this.core = core;
            ClientDetailViewModel = clientDetailViewModel;
            LockViewModel = lockViewModel;
            IconImageSource = SharedControls.LoadIconAsSource("\uE91E", SharedStyles.RenritoBlue);
            // The client's ObjectId is formatted into the automation id, so pages for different
            // clients get distinct ids.
            AutomationExtension.SetAutomationId(this, string.Format(AutomationIds.HomeCare.DigitalKeyManagement.ClientDetailPage.Page, clientDetailViewModel.Client.ObjectId));
            // Resolves against ClientDetailViewModel once BindingContext is assigned at the end of
            // the constructor.
            this.SetBinding(TitleProperty, "Title");

            var segmentControl = new SegmentControl
            {
                BackgroundColor = SharedStyles.BackgroundGrayColor,
                HorizontalOptions = LayoutOptions.Fill
            };
            // TwoWay lets a tap update SelectedSegmentIndex and lets the view model change the
            // selected segment.
            segmentControl.SetBinding(SegmentControl.SelectedIndexProperty, new Binding(nameof(ClientDetailViewModel.SelectedSegmentIndex), BindingMode.TwoWay));
            AutomationExtension.SetAutomationId(segmentControl, AutomationIds.HomeCare.DigitalKeyManagement.ClientDetailPage.SegmentController);

            var segmentControlLayout = new StackLayout()
            {
                BackgroundColor = SharedStyles.BackgroundGrayColor,
                Padding = new Thickness(8),
                Children =
                {
                    segmentControl
                }
            };
            var layout = SharedControls.GetStackLayout();
            layout.Children.Add(segmentControlLayout);

            // AddSegment returns the new segment's index, and the EqualityConverter compares
            // SelectedSegmentIndex with it, so only the view whose index matches the selection is
            // visible.
            var idx = segmentControl.AddSegment(SharedResource.TabOverview, null, Button.ButtonContentLayout.ImagePosition.Left);
            var page = GetClientOverviewPage();
            page.SetBinding(IsVisibleProperty, new Binding(nameof(ClientDetailViewModel.SelectedSegmentIndex), converter: new EqualityConverter(), converterParameter: idx));
            layout.Children.Add(page);

            // Segments are added in a fixed order: overview, then services, then devices. Each
            // optional one is skipped entirely when its feature flag is false.
            if (clientDetailViewModel.IsTimeAndAttendanceEnabled)
            {
                var serviceIdx = segmentControl.AddSegment(SharedResource.TabOrderedServices, null, Button.ButtonContentLayout.ImagePosition.Left);
                var servicePage = GetOrderedServicesPage();
                servicePage.SetBinding(IsVisibleProperty, new Binding(nameof(ClientDetailViewModel.SelectedSegmentIndex), converter: new EqualityConverter(), converterParameter: serviceIdx));

                layout.Children.Add(servicePage);
            }
            
            if (clientDetailViewModel.IsDigitalKeyManagementEnabled)
            {
                // The label depends on the other flag. With time and attendance also enabled the
                // tab reads as devices; with digital key management alone it reads as locks.
                var devicesIdx = segmentControl.AddSegment(clientDetailViewModel.IsTimeAndAttendanceEnabled ? SharedResource.TabDevices : SharedResource.TabLocks, null, Button.ButtonContentLayout.ImagePosition.Left);
                var devicesPage = GetClientDevicesPage();
                devicesPage.SetBinding(IsVisibleProperty, new Binding(nameof(ClientDetailViewModel.SelectedSegmentIndex), converter: new EqualityConverter(), converterParameter: devicesIdx));

                layout.Children.Add(devicesPage);
            }

            // The scrolled content goes in row 0 and the start-visit bar in row 1, outside the
            // ScrollView, so the button stays in place while the content scrolls.
            var grid = SharedControls.GetMainGrid();
            grid.Children.Add(new ScrollView() { Content = layout }, 0, 0);
            grid.Children.Add(GetStartVisitButtonLayout(), 0, 1);

            AddToolbarItems();

            // Assigned after all bindings are set. Child layouts that were given LockViewModel or
            // ClientItem as their own BindingContext keep it, because an explicitly set context is
            // not replaced by inheritance.
            BindingContext = ClientDetailViewModel;
            Content = grid;
        }

        /// <summary>
        /// Builds a toolbar item whose command opens future planned activities. Its visibility
        /// follows IsPlannedTimeAndAttendanceEnabled, and its BindingContext is set directly rather
        /// than inherited.
        /// </summary>
        private void AddToolbarItems()
        {
            var futureVisitsToolbarItem = new BindableToolbarItem
            {
                IconImageSource = SharedControls.LoadIconAsSource("\uE910", SharedStyles.NavigationBarContentColor),
                Command = ClientDetailViewModel.ShowFuturePlannedClientActivitiesCommand,
                Order = ToolbarItemOrder.Primary
            };
            AutomationExtension.SetAutomationId(futureVisitsToolbarItem, AutomationIds.HomeCare.DigitalKeyManagement.ClientDetailPage.FuturePlannedClientActivitiesToolbarItem);
            futureVisitsToolbarItem.Parent = this;
            futureVisitsToolbarItem.SetBinding(BindableToolbarItem.IsVisibleProperty, nameof(ClientDetailViewModel.IsPlannedTimeAndAttendanceEnabled));
            futureVisitsToolbarItem.BindingContext = ClientDetailViewModel;
        }

        /// <summary>
        /// The bar is visible only when AllowStartClientActivity and IsTimeAndAttendanceEnabled are
        /// both true. For example, allowed = true with time and attendance off gives false, and the
        /// bar is hidden.
        /// </summary>
        private StackLayout GetStartVisitButtonLayout()
        {
            var startVisitLayout = SharedControls.GetStackLayout();
            startVisitLayout.BackgroundColor = Color.Transparent;
            startVisitLayout.SetBinding(IsVisibleProperty, new MultiBinding
            {
                Converter = new AndValueConverter(),
                Bindings =
                {
                    new Binding(nameof(ClientDetailViewModel.AllowStartClientActivity)),
                    new Binding(nameof(ClientDetailViewModel.IsTimeAndAttendanceEnabled))
                }
            });

            var startVisitButton = new RenritoButton()
            {
                Text = SharedResource.ButtonStartActivity,
                TextColor = SharedStyles.PrimaryTextColorLight,
                BackgroundColor = SharedStyles.PayDayGreen,
                Margin = SharedStyles.GetThickness08(),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            AutomationExtension.SetAutomationId(startVisitButton, AutomationIds.HomeCare.DigitalKeyManagement.ClientDetailPage.StartClientActivityButton);
            // The literal color, text and missing command above are replaced by the
            // StartVisitColor, StartVisitText and StartVisitCommand bindings once the page's
            // context is set.
            startVisitButton.SetBinding(BackgroundColorProperty, new Binding(nameof(ClientDetailViewModel.StartVisitColor)));
            startVisitButton.SetBinding(Button.TextProperty, new Binding(nameof(ClientDetailViewModel.StartVisitText)));
            startVisitButton.SetBinding(Button.CommandProperty, new Binding(nameof(ClientDetailViewModel.StartVisitCommand)));
            startVisitLayout.Children.Add(startVisitButton);

            return startVisitLayout;
        }

        /// <summary>
        /// Builds the overview segment in this order: battery warning, messages, personal info with
        /// optional addresses, phones, national id, client number and comments, then documentation.
        /// It also assigns messagesLayout and the three container fields.
        /// </summary>
        private View GetClientOverviewPage()
        {
            var layout = SharedControls.GetMainLayout();

            var batteryWarningLayout = new StackLayout
            {
                BackgroundColor = SharedStyles.TomatoRed,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = SharedStyles.GetThickness08()
            };
            AutomationExtension.SetAutomationId(batteryWarningLayout, AutomationIds.HomeCare.DigitalKeyManagement.ClientDetailPage.BatteryWarningLayout);
            // This block binds by string name against LockViewModel.ClientItem, not
            // ClientDetailViewModel, so ShowBatteryStatus and WorstLockBatteryStatus must exist on
            // that item's type.
            batteryWarningLayout.SetBinding(IsVisibleProperty, new Binding("ShowBatteryStatus"));
            batteryWarningLayout.BindingContext = LockViewModel.ClientItem;

            var iconWarningImage = SharedControls.LoadIconAsImage("\uE90C", SharedStyles.SnowWhite);
            iconWarningImage.VerticalOptions = LayoutOptions.Center;
            // The icon and the text both derive from WorstLockBatteryStatus through converters, so
            // the initial critical-status text is replaced by the converter's output.
            iconWarningImage.SetBinding(Image.SourceProperty, new Binding("WorstLockBatteryStatus", converter: new BatteryStatusImageConverter(SharedStyles.SnowWhite)));

            var batteryWarning = SharedControls.GetLabel(SharedResource.TextClientLockBatteryStatusCritical, NamedSize.Medium, 0, textColor: SharedStyles.SnowWhite);
            batteryWarning.LineBreakMode = LineBreakMode.WordWrap;
            batteryWarning.SetBinding(Label.TextProperty, new Binding("WorstLockBatteryStatus", converter: new BatteryStatusTextConverter(BatteryStatusTextConverter.TextMode.Client)));

            batteryWarningLayout.Children.Add(iconWarningImage);
            batteryWarningLayout.Children.Add(batteryWarning);

            // Only constructed here; its messages are fetched later in InitializePage.
            messagesLayout = new ClientMessageLayout(navigation, core, ClientDetailViewModel.Client) { Margin = new Thickness(16, 16, 16, 0) };
            messagesLayout.SetBinding(IsVisibleProperty, nameof(ClientDetailViewModel.EnableClientMessages));

            var personalInfoHeader = new HeaderSegment(SharedResource.TextPersonalInfo.ToUpper());
            // Name, national id and client number are passed as fixed values read from Client now,
            // not bound, so they show the values present at construction.
            var clientName = new InformationSegmentWithHeader(SharedResource.TextClientName, ClientDetailViewModel.Client.Fullname, false);

            clientAddressesLayout = SharedControls.GetStackLayout();
            clientAddressesLayout.SetBinding(IsVisibleProperty, nameof(ClientDetailViewModel.ShowClientAddresses));
            clientAddressesLayout.Children.Add(SharedControls.GetLineHorizontal());
            clientAddressesLayout.Children.Add(new HeaderSegment(SharedResource.TextClientAdress, true));

            clientPhonenumbersLayout = SharedControls.GetStackLayout();
            clientPhonenumbersLayout.SetBinding(IsVisibleProperty, nameof(ClientDetailViewModel.ShowClientPhoneNumbers));
            clientPhonenumbersLayout.Children.Add(SharedControls.GetLineHorizontal());
            clientPhonenumbersLayout.Children.Add(new HeaderSegment(SharedResource.TextClientPhone, true));

            // This divider shares ShowClientNationalIdNumber with the segment below it, so the
            // divider and the id hide together.
            var lineHorizontal = SharedControls.GetLineHorizontal();
            lineHorizontal.SetBinding(IsVisibleProperty, nameof(ClientDetailViewModel.ShowClientNationalIdNumber));

            var socSecNumber = new InformationSegmentWithHeader(SharedResource.TextClientSocialSecurityId, ClientDetailViewModel.Client.NationalIdNumber, false);
            socSecNumber.SetBinding(IsVisibleProperty, nameof(ClientDetailViewModel.ShowClientNationalIdNumber));

            var clientNumber = new InformationSegmentWithHeader(SharedResource.TextClientNumber, ClientDetailViewModel.Client.ClientNumber, false);
            clientNumber.SetBinding(IsVisibleProperty, nameof(ClientDetailViewModel.ShowClientNumber));

            // Tied to ShowClientNumber and added just before clientNumber, so it acts as that
            // segment's top divider.
            var clientNumberLineHorizontal = SharedControls.GetLineHorizontal();
            clientNumberLineHorizontal.SetBinding(IsVisibleProperty, nameof(ClientDetailViewModel.ShowClientNumber));

            clientCommentsLayout = SharedControls.GetStackLayout();
            clientCommentsLayout.SetBinding(IsVisibleProperty, nameof(ClientDetailViewModel.ShowClientComments));
            clientCommentsLayout.Children.Add(SharedControls.GetLineHorizontal());
            clientCommentsLayout.Children.Add(new HeaderSegment(SharedResource.TextClientComment, true));

            // The documentation command is passed into the layout at construction, while its
            // visibility follows ShowDocumentation.
            var documentationLayout = new DocumentationLayout(ClientDetailViewModel.OpenValmedorDocumentationCommand)
            {
                Margin = new Thickness(16, 8)
            };
            documentationLayout.SetBinding(IsVisibleProperty, new Binding(nameof(ClientDetailViewModel.ShowDocumentation)));

            // The order of these Add calls is the display order; the final plain divider and the
            // documentation block are always added, even when the sections above are hidden.
            layout.Children.Add(batteryWarningLayout);
            layout.Children.Add(messagesLayout);
            layout.Children.Add(personalInfoHeader);
            layout.Children.Add(clientName);
            layout.Children.Add(clientAddressesLayout);
            layout.Children.Add(clientPhonenumbersLayout);
            layout.Children.Add(lineHorizontal);
            layout.Children.Add(socSecNumber);
            layout.Children.Add(clientNumberLineHorizontal);
            layout.Children.Add(clientNumber);
            layout.Children.Add(clientCommentsLayout);
            layout.Children.Add(SharedControls.GetLineHorizontal());

            layout.Children.Add(documentationLayout);

            return layout;
        }

        /// <summary>
        /// Stacks the device lists, the empty state and the manage-locks entry. Each one sets its
        /// own visibility from LockViewModel, so any combination of them can show.
        /// </summary>
        private View GetClientDevicesPage()
        {
            var availableClientDevicesLayout = GetAvaibleClientDevicesLayout();
            var noClientDevicesLayout = GetNoClientDevicesAvaibleLayout();
            var manageLocksLayout = GetManageLocksLayout();

            var layout = SharedControls.GetMainLayout();
            layout.HorizontalOptions = LayoutOptions.FillAndExpand;
            layout.VerticalOptions = LayoutOptions.FillAndExpand;
            layout.Children.Add(availableClientDevicesLayout);
            layout.Children.Add(noClientDevicesLayout);

            layout.Children.Add(manageLocksLayout);
            return layout;
        }

        /// <summary>
        /// The repeater binds OrderedServices against the inherited ClientDetailViewModel context,
        /// since this layout is given no context of its own.
        /// </summary>
        private View GetOrderedServicesPage()
        {
            var layout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = SharedStyles.BackgroundGrayColor
            };

            var servicesHeader = SharedControls.GetHeaderLabel(SharedResource.TextOrderedServices.ToUpper());

            var repeater = new ServiceRepeater();
            repeater.SetBinding(ServiceRepeater.ItemsSourceProperty, nameof(ClientDetailViewModel.OrderedServices));

            layout.Children.Add(servicesHeader);
            layout.Children.Add(repeater);

            return layout;
        }

        /// <summary>
        /// Builds the device lists. LockViewModel is set as this layout's context at the end, so
        /// every binding here without an explicit source resolves against LockViewModel.
        /// </summary>
        private View GetAvaibleClientDevicesLayout()
        {
            var layout = SharedControls.GetMainLayout();
            layout.VerticalOptions = LayoutOptions.Start;

            // Receives the current workspace directly; its visibility is not set here.
            var lockAccessDeniedLayout = new LockAccessDeniedByScheduleLayout(core.DigitalKeyManager.CurrentWorkspace);

            var clientLocksHeader = SharedControls.GetHeaderLabel(SharedResource.TextClientLock.ToUpper());
            clientLocksHeader.SetBinding(IsVisibleProperty, new Binding(nameof(LockViewModel.ShowClientLocks)));
            clientLocksRepeater = new DeviceControlRepeater(core.DigitalKeyManager.CurrentWorkspace, 8);
            clientLocksRepeater.SetBinding(DeviceControlRepeater.ItemsSourceProperty, new Binding(nameof(LockViewModel.ClientLocks)));
            clientLocksRepeater.SetBinding(IsVisibleProperty, new Binding(nameof(LockViewModel.ShowClientLocks)));
            // Locks and key safes forward unlock, lock, arrival and departure to the same four
            // LockViewModel handlers.
            clientLocksRepeater.UnlockEvent += LockViewModel.ClientLocksRepeater_UnlockEvent;
            clientLocksRepeater.LockEvent += LockViewModel.ClientLocksRepeater_LockEvent;
            clientLocksRepeater.ArrivalEvent += LockViewModel.ClientLocksRepeater_ArrivalEvent;
            clientLocksRepeater.DepartureEvent += LockViewModel.ClientLocksRepeater_DepartureEvent;

            var clientKeysafesHeader = SharedControls.GetHeaderLabel(SharedResource.TextKeySafe.ToUpper());
            clientKeysafesHeader.SetBinding(IsVisibleProperty, new Binding(nameof(LockViewModel.ShowKeysafes)));
            clientKeysafesRepeater = new DeviceControlRepeater(core.DigitalKeyManager.CurrentWorkspace, 8);
            clientKeysafesRepeater.SetBinding(DeviceControlRepeater.ItemsSourceProperty, new Binding(nameof(LockViewModel.Keysafes)));
            clientKeysafesRepeater.SetBinding(IsVisibleProperty, new Binding(nameof(LockViewModel.ShowKeysafes)));
            clientKeysafesRepeater.UnlockEvent += LockViewModel.ClientLocksRepeater_UnlockEvent;
            clientKeysafesRepeater.LockEvent += LockViewModel.ClientLocksRepeater_LockEvent;
            clientKeysafesRepeater.DepartureEvent += LockViewModel.ClientLocksRepeater_DepartureEvent;
            clientKeysafesRepeater.ArrivalEvent += LockViewModel.ClientLocksRepeater_ArrivalEvent;

            var clientMedicineCabinetsHeader = SharedControls.GetHeaderLabel(SharedResource.TextMedicineCabinets.ToUpper());
            // The header shows when there are cabinets or when Fenraren signing is available, so the
            // signing entry below still has a heading when the cabinet list is empty. The repeater
            // itself follows ShowMedicineCabinets alone.
            clientMedicineCabinetsHeader.SetBinding(IsVisibleProperty, new MultiBinding
            {
                Converter = new OrValueConverter(),
                Bindings =
                {
                    new Binding(nameof(LockViewModel.ShowMedicineCabinets)),
                    new Binding(nameof(ClientDetailViewModel.ShowFenrarenSigning), source: ClientDetailViewModel)
                }
            });
            // Medicine cabinets forward only unlock and lock; no arrival or departure handlers are
            // attached.
            clientMedicineCabinetsRepeater = new DeviceControlRepeater(core.DigitalKeyManager.CurrentWorkspace, 8);
            clientMedicineCabinetsRepeater.SetBinding(DeviceControlRepeater.ItemsSourceProperty, new Binding(nameof(LockViewModel.MedicineCabinets)));
            clientMedicineCabinetsRepeater.SetBinding(IsVisibleProperty, new Binding(nameof(LockViewModel.ShowMedicineCabinets)));
            clientMedicineCabinetsRepeater.UnlockEvent += LockViewModel.ClientLocksRepeater_UnlockEvent;
            clientMedicineCabinetsRepeater.LockEvent += LockViewModel.ClientLocksRepeater_LockEvent;

            var fenrarenSigningSegment = new InformationSegmentWithIcons(SharedResource.TextFenrarenMcssShowClient, SharedControls.LoadImage2(DalviDexSharedImages.FenrarenMcss, 24, 24), SharedControls.LoadIconAsSource("\uE90B"))
            {
                Command = ClientDetailViewModel.OpenFenrarenSigningCommand
            };
            // The source is set explicitly because this segment would otherwise resolve
            // ShowFenrarenSigning against LockViewModel.
            fenrarenSigningSegment.SetBinding(IsVisibleProperty, new Binding(nameof(ClientDetailViewModel.ShowFenrarenSigning), BindingMode.Default, source: ClientDetailViewModel));

            // Location locks use the separate ClientLocationsRepeater handlers for unlock and
            // lock.
            var clientPlaceLocksHeader = SharedControls.GetHeaderLabel(SharedResource.TextClientPlaceLock.ToUpper());
            clientPlaceLocksHeader.SetBinding(IsVisibleProperty, new Binding(nameof(LockViewModel.ShowLocationLocks)));
            clientLocationsRepeater = new DeviceControlRepeater(core.DigitalKeyManager.CurrentWorkspace, 8);
            clientLocationsRepeater.SetBinding(DeviceControlRepeater.ItemsSourceProperty, new Binding(nameof(LockViewModel.LocationLocks)));
            clientLocationsRepeater.SetBinding(IsVisibleProperty, new Binding(nameof(LockViewModel.ShowLocationLocks)));
            clientLocationsRepeater.UnlockEvent += LockViewModel.ClientLocationsRepeater_UnlockEvent;
            clientLocationsRepeater.LockEvent += LockViewModel.ClientLocationsRepeater_LockEvent;

            // Display order: access-denied notice, locks, key safes, medicine cabinets, signing
            // entry, then location locks.
            layout.Children.Add(lockAccessDeniedLayout);
            layout.Children.Add(clientLocksHeader);
            layout.Children.Add(clientLocksRepeater);

            layout.Children.Add(clientKeysafesHeader);
            layout.Children.Add(clientKeysafesRepeater);

            layout.Children.Add(clientMedicineCabinetsHeader);
            layout.Children.Add(clientMedicineCabinetsRepeater);

            layout.Children.Add(fenrarenSigningSegment);

            layout.Children.Add(clientPlaceLocksHeader);
            layout.Children.Add(clientLocationsRepeater);

            // This must be set for the unqualified bindings above; the medicine-cabinet header and
            // the signing segment still reach ClientDetailViewModel through their explicit source.
            layout.BindingContext = LockViewModel;

            return layout;
        }

        /// <summary>
        /// Empty-state view shown when LockViewModel.ShowEmptyState is true. Its text is the
        /// client's first name, a space, then the no-devices resource text, fixed at construction.
        /// </summary>
        private View GetNoClientDevicesAvaibleLayout()
        {
            var layout = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, BackgroundColor = Color.Transparent };

            AutomationExtension.SetAutomationId(layout, AutomationIds.HomeCare.DigitalKeyManagement.ClientDetailPage.NoClientDeviceLayout);
            layout.SetBinding(IsVisibleProperty, new Binding(nameof(LockViewModel.ShowEmptyState)));
            layout.BindingContext = LockViewModel;

            var image = SharedControls.LoadImage(DalviDexSharedImages.NoDevicesImage, 0, 0);
            image.Margin = new Thickness(56, 0, 56, 0);
            var text = SharedControls.GetLabelCenter(ClientDetailViewModel.Client.Firstname + " " + SharedResource.TextClientDoesNotHaveAnyDevices, NamedSize.Medium, 0, SharedStyles.BlueMonday, fontAttributes: FontAttributes.Bold);

            layout.Children.Add(image);
            layout.Children.Add(text);

            return layout;
        }

        /// <summary>
        /// Shows a spacer and a manage-locks entry while ShowManageLocks is true; the entry's
        /// command is assigned directly from LockViewModel rather than bound.
        /// </summary>
        private View GetManageLocksLayout()
        {
            var layout = SharedControls.GetStackLayout();
            layout.Orientation = StackOrientation.Vertical;
            layout.HorizontalOptions = LayoutOptions.FillAndExpand;
            layout.SetBinding(IsVisibleProperty, new Binding(nameof(LockViewModel.ShowManageLocks)));
            layout.BindingContext = LockViewModel;

            var button = new InformationSegmentWithIcons(SharedResource.TextManageLocks, SharedControls.LoadIconAsSource("\uE955"), null);
            AutomationExtension.SetAutomationId(button, AutomationIds.HomeCare.DigitalKeyManagement.ClientDetailPage.ManageLocksButton);
            button.Command = LockViewModel.ManageLocksCommand;

            layout.Children.Add(SharedControls.GetSpacer(SharedStyles.BackgroundGrayColor));
            layout.Children.Add(button);

            return layout;
        }

        /// <summary>
        /// First awaits a request telling the server this client's details were displayed, sending
        /// the client id, an app token and PATH. Because the request is awaited with no catch, a
        /// failure stops the method before anything below runs. After that it loads messages and
        /// appends entries.
        /// </summary>
        public override async Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, "Page is initializing");

            await core.ProcessRequest<ClientInformationDisplayedRequest, ClientInformationDisplayedResponse>(
                new ClientInformationDisplayedRequest()
                {
                    ClientId = ClientDetailViewModel.Client.ObjectId,
                    Token = await SharedAppUI.AppToken(),
                    Page = PATH
                });

            //Load messages
            if (ClientDetailViewModel.EnableClientMessages)
            {
                // messagesLayout is never null here, since the constructor always builds the
                // overview segment.
                await messagesLayout.LoadClientMessages();
            }

            // Nothing is cleared before these loops, so calling this method a second time appends
            // a second set of entries after the headers.
            foreach (var clientAddress in ClientDetailViewModel.ClientAddresses)
            {
                var layout = new ClientAddressLayout(clientAddress);
                // Address and phone taps go to view model handlers, so each entry only shows its
                // data and raises a click.
                layout.OnClick += ClientDetailViewModel.LayoutAddress_OnClick;
                clientAddressesLayout.Children.Add(layout);
            }

            foreach (var clientPhonenumber in ClientDetailViewModel.ClientPhoneNumbers)
            {
                var layout = new ClientPhonenumberLayout(clientPhonenumber);
                layout.OnClick += ClientDetailViewModel.LayoutPhoneNumber_OnClick;
                clientPhonenumbersLayout.Children.Add(layout);
            }

            foreach (var clientComment in ClientDetailViewModel.ClientComments)
            {
                // Comments are plain segments, with the subject as header and the body as content,
                // and they have no click handler.
                var commentSegment = new InformationSegmentWithHeader(clientComment.Subject, clientComment.Body, false);
                clientCommentsLayout.Children.Add(commentSegment);
            }
        }

        /// <summary>
        /// The base cleanup runs first. The repeaters use null-conditional Dispose because they
        /// exist only when the devices segment was built; LockViewModel is disposed without a
        /// check.
        /// </summary>
        public override void CleanUpPage()
        {
            base.CleanUpPage();
            LockViewModel.Dispose();
            clientLocksRepeater?.Dispose();
            clientKeysafesRepeater?.Dispose();
            clientLocationsRepeater?.Dispose();
            clientMedicineCabinetsRepeater?.Dispose();
            messagesLayout?.Dispose();
        }

        /// <summary>
        /// The base push handling completes before LockViewModel checks battery status and may show
        /// the discharged-battery popup.
        /// </summary>
        protected override async Task PagePushed()
        {
            await base.PagePushed();
            await LockViewModel.CheckAndShowDischargedBatteryPopup();
        }
    }
}
