/*
 * Shows one personal-assistance timesheet for a client and lets the user edit its assistance-time
 * entries, save them, start signing, reset the timesheet, or open help. The constructor builds the
 * layout and decides once, from the timesheet status, whether editing controls exist.
 * InitializePage must then run: it reports the client view, fills the header and repeater through
 * LoadTimesheet, and only then subscribes the repeater events. Every edit path goes through
 * Changes, which keeps the UnsavedChanges flag and the save button in step. CleanUpPage later
 * detaches the same four repeater handlers.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SharedCore.Logging;
using SharedUI.Pages;
using SharedUI;
using VelriVex;
using VelriVex.CustomControls;
using QuabeLio.Viewmodels.PersonalAssistance;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Request;
using SharedUI.Controls.Buttons;
using SharedResources.Styles;
using TellaRen.Exceptions;
using SharedUI.Navigation;
using DalviDex.AssistedLiving.PersonalAssistance.Model;
using DalviDex.AssistedLiving.Model;
using QuabeLio.Viewmodels.Common;
using QuabeLio.Pages.Common;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using System.Threading.Tasks;
using SharedResources.AutomationIds;
using SharedUI.Helpers;
using QuabeLio.CustomControls.Repeaters.TimeSheets;
using System.Linq;
using SharedResources.Resources;
using DalviDex.AssistedLiving.PersonalAssistance.Request;
using DalviDex.AssistedLiving.PersonalAssistance.Response.Timesheets;

namespace QuabeLio.Pages.PersonalAssistance
{
    public class PATimesheetDetails : AbstractRenritoPage
    {
        /// <summary>
        /// Sent as the Page value of the ClientInformationDisplayedRequest in InitializePage.
        /// </summary>
        const string PATH = "PATimesheetDetails";
        /// <summary>
        /// Tag passed to every Logger call on this page.
        /// </summary>
        const string DEBUG_TAG = "PATimesheetDetails";

        /// <summary>
        /// Bottom bar holding the save and sign buttons, placed in row 1 of the outer grid under
        /// the scrolling content.
        /// </summary>
        readonly View buttonLayout;
        /// <summary>
        /// Repeater listing the timesheet's AssistanceTimes. Its ItemsSource is reassigned with a
        /// freshly ordered sequence after every change to the list.
        /// </summary>
        readonly AssistanceTimesRepeater timesheetTimeItems;

        /// <summary>
        /// The timesheet being shown and edited. It is not readonly because ResetTimesheet replaces
        /// it with the object returned by the server.
        /// </summary>
        Timesheet detailedTimesheet;

        /// <summary>
        /// The three client labels are created in GetClientLayout with placeholder text, and
        /// LoadTimesheet fills them in.
        /// </summary>
        Label clientNameLabel;
        Label clientNationalIdNumberLabel;
        Label clientNumberLabel;
        /// <summary>
        /// Both buttons are assigned inside GetDoSigningButton. The constructor must call that
        /// method before it touches them in the read-only branch.
        /// </summary>
        Button saveButton;
        Button doSigningButton;

        /// <summary>
        /// Entry whose times are open in the edit popup. It is set by EditTimeAndDate and read by
        /// OnUpdatedValue when the popup reports a value.
        /// </summary>
        AssistanceTime ItemBeingChanged;

        /// <summary>
        /// allowBack goes both to the base page and to the navigation-bar back button.
        /// </summary>
        public PATimesheetDetails( INavigationService navigation, PATimesheetDetailsViewModel viewModel, Timesheet timesheet, bool allowBack)
            : base(navigation, viewModel, allowBack)
        {
            this.SetAutomationId(AutomationIds.HomeCare.PersonalAssistance.TimesheetDetailsPage.Page);

            //Page Navigation
            NavigationPage.SetBackButtonTitle(this, SharedResources.Resources.SharedResource.TextNavigationBack);
            // Only the back button's visibility depends on allowBack. The navigation bar itself is
            // always shown.
            NavigationPage.SetHasBackButton(this, allowBack);

            NavigationPage.SetHasNavigationBar(this, true);
            IconImageSource = SharedUI.SharedControls.LoadIconAsSource("\uE91D", SharedStyles.RenritoBlue);

            detailedTimesheet = timesheet;

            // Set to an empty string, so no title text is shown.
            PageTitle = string.Empty;

            BackgroundColor = SharedStyles.BackgroundGrayColor;

            Grid mainLayout = SharedControls.GetGrid();
            mainLayout.BackgroundColor = SharedStyles.BackgroundGrayColor;
            mainLayout.RowDefinitions.Clear();
            // The seven rows match the row indexes used by AddChild below. Rows 0 and 6 get
            // content only when the timesheet is editable; otherwise those Auto rows stay empty
            // and take no height.
            mainLayout.RowDefinitions = new RowDefinitionCollection()
            {
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) }, //Help
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) }, //Spacer
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) }, //Client Info
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) }, //Subheader label
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) }, //Separator
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) }, //Time Items
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) }  //Add Button
            };
            // A single star column makes every row span the full width.
            mainLayout.ColumnDefinitions = new ColumnDefinitionCollection() { new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) } };

            mainLayout.AddChild(SharedControls.GetSpacerSmall(SharedStyles.BackgroundGrayColor), 1);

            //Client Info
            mainLayout.AddChild(GetClientLayout(), 2);

            // The header label above the list of time items, with 16 horizontal and 8 vertical
            // margin.
            var subheaderTimerecords = SharedControls.GetLabel(SharedResource.TextTimesheetItemsRepeaterHeader, NamedSize.Medium, 0, null, SharedStyles.BackgroundGrayColor);
            subheaderTimerecords.Margin = new Thickness(16, 8, 16, 8);
            mainLayout.AddChild(subheaderTimerecords, 3);

            //Add Horizontal Line separator
            mainLayout.AddChild(SharedControls.GetLineHorizontal(null, 1), 4);

            // Items are editable only while the status is not Cosigned, Locked or
            // Signed. The same three-status test appears again below and in AddToolbarItems, and
            // all three copies must stay in sync.
            timesheetTimeItems = new AssistanceTimesRepeater(detailedTimesheet.Status != TimesheetStatus.Cosigned && detailedTimesheet.Status != TimesheetStatus.Locked && detailedTimesheet.Status != TimesheetStatus.Signed);

            // The repeater is placed now but stays empty until InitializePage calls LoadTimesheet.
            mainLayout.AddChild(timesheetTimeItems, 5);

            Grid mainMainLayout = SharedControls.GetMainGrid();

            // Must run before the status check below, because the read-only branch hides
            // saveButton and doSigningButton, and both are assigned inside this call.
            buttonLayout = GetDoSigningButton();
            mainMainLayout.AddChild(buttonLayout, 1);

            // Editable case: it adds the instruction text in row 0 and the add button in row 6.
            // The bottom bar keeps the visibility GetDoSigningButton gave it.
            if (detailedTimesheet.Status != TimesheetStatus.Cosigned && detailedTimesheet.Status != TimesheetStatus.Locked && detailedTimesheet.Status != TimesheetStatus.Signed)
            {
                StackLayout helpLayout = new StackLayout() { Padding = SharedStyles.GetThickness16() };
                helpLayout.BackgroundColor = SharedStyles.BackgroundColor;

                helpLayout.Children.Add(SharedControls.GetLabel(SharedResource.TextTimesheetItemsInstruction, NamedSize.Medium, 0, null, SharedStyles.BackgroundColor));

                // Sets the same padding again that the initializer already gave.
                helpLayout.Padding = SharedStyles.GetThickness16();

                mainLayout.AddChild(helpLayout, 0);

                //Add Button
                RenritoImageButton addTimeItemButton = new RenritoImageButton(
                    textTop: string.Empty,
                    textBottom: "",
                    textColor: null,
                    icon: SharedUI.SharedControls.LoadIconAsSource("\uE941", SharedStyles.PayDayGreen, 48),
                    iconHeight: 48,
                    progress: 0)
                {
                    Padding = SharedStyles.GetThickness16(),
                    BackgroundColor = SharedStyles.BackgroundGrayColor,
                    HorizontalOptions = LayoutOptions.Center
                };
                // Each click appends a new entry through AddTimeItemButton_Clicked.
                addTimeItemButton.Clicked += AddTimeItemButton_Clicked;
                addTimeItemButton.SetAutomationId(AutomationIds.HomeCare.PersonalAssistance.TimesheetDetailsPage.AddAssistanceTimeButton);
                mainLayout.AddChild(addTimeItemButton, 6);
            }
            else
            {
                // Read-only case: hides the whole bottom bar, and each button separately. No add
                // button or help text is created.
                buttonLayout.IsVisible = false;
                saveButton.IsVisible = false;
                doSigningButton.IsVisible = false;
            }

            // Runs after detailedTimesheet is set, because the reset item is added only for
            // editable statuses.
            AddToolbarItems();

            // Only the content grid scrolls, so the button bar in row 1 of the outer grid stays
            // fixed.
            ScrollView scroll = new ScrollView { Content = mainLayout };
            mainMainLayout.AddChild(scroll, 0);
            Content = mainMainLayout;
        }

        /// <summary>
        /// Builds a horizontal bar with save and sign side by side. As a side effect it stores both
        /// buttons in their fields so Changes and the constructor can toggle them.
        /// </summary>
        View GetDoSigningButton()
        {
            StackLayout mainLayout = SharedControls.GetStackLayout();
            mainLayout.BackgroundColor = Color.Transparent;
            mainLayout.Padding = new Thickness(16, 8, 16, 8);
            mainLayout.Spacing = 8;
            mainLayout.Orientation = StackOrientation.Horizontal;

            // The save button starts visible only if the timesheet already carries unsaved
            // changes.
            saveButton = new RenritoButton()
            {
                Text = SharedResources.Resources.SharedResource.TextSave,
                TextColor = SharedStyles.PayDayGreen,
                BackgroundColor = SharedStyles.DirtyWhite,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = detailedTimesheet.UnsavedChanges
            };
            saveButton.SetAutomationId(AutomationIds.HomeCare.PersonalAssistance.TimesheetDetailsPage.SaveTimesheetButton);
            saveButton.Clicked += SaveButton_Clicked;
            mainLayout.Children.Add(saveButton);

            // The sign button has no initial visibility rule. In the editable case it is always
            // shown, and DoSigningButton_Clicked decides whether to save first.
            doSigningButton = new RenritoButton()
            {
                Text = SharedResource.TextSign,
                TextColor = SharedStyles.PrimaryTextColorLight,
                BackgroundColor = SharedStyles.PayDayGreen,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            doSigningButton.SetAutomationId(AutomationIds.HomeCare.PersonalAssistance.TimesheetDetailsPage.SignTimesheetButton);
            doSigningButton.Clicked += DoSigningButton_Clicked;
            mainLayout.Children.Add(doSigningButton);

            return mainLayout;
        }

        /// <summary>
        /// Single place that marks the timesheet dirty or clean. With no argument it sets
        /// UnsavedChanges to true and shows save; Changes(true) clears the flag and hides save.
        /// OnBackButtonPressed and DoSigningButton_Clicked read the same flag.
        /// </summary>
        void Changes(bool hasBeenSaved = false)
        {
            detailedTimesheet.UnsavedChanges = !hasBeenSaved;
            saveButton.IsVisible = detailedTimesheet.UnsavedChanges;
        }

        /// <summary>
        /// Builds the client header grid with a status icon, the client name, the timesheet month,
        /// and a row holding the ID and client-number labels. The labels hold placeholder text
        /// until LoadTimesheet runs.
        /// </summary>
        Grid GetClientLayout()
        {
            Grid mainLayout = SharedControls.GetGrid();
            mainLayout.Padding = SharedStyles.GetThicknessNone();
            mainLayout.BackgroundColor = SharedStyles.BackgroundColor;
            mainLayout.ColumnSpacing = 0;
            mainLayout.RowSpacing = 0;
            mainLayout.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)},
                };
            mainLayout.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) },
                    new ColumnDefinition { Width = new GridLength(75, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) }
                };

            var clientStatusIcon = GetClientIcon();
            // The icon spans two cells so it sits beside both text rows.
            mainLayout.AddChild(clientStatusIcon, 0, 0, 2, 1);

            // Formats the first day of the timesheet's month as an abbreviated, upper-cased month
            // name in the current culture. For Month 3 under an English culture this gives "MAR".
            // Month must be 1 to 12 and Year valid, or the DateTime constructor throws.
            Label timesheetMonthLabelRight = SharedControls.GetLabelRight(new DateTime(detailedTimesheet.Year, detailedTimesheet.Month, 1).ToString("MMM", CultureInfo.CurrentCulture).ToUpper(), NamedSize.Medium);
            timesheetMonthLabelRight.Margin = new Thickness(0, 8, 16, 0);

            // Shows the unknown-client text until LoadTimesheet writes the real name.
            clientNameLabel = SharedControls.GetLabel(SharedResource.TextUnknownClient, NamedSize.Medium);
            clientNameLabel.LineBreakMode = LineBreakMode.WordWrap;
            clientNameLabel.Margin = new Thickness(8, 8, 0, 0);

            clientNationalIdNumberLabel = SharedControls.GetLabel(string.Empty, NamedSize.Medium);
            clientNationalIdNumberLabel.Margin = new Thickness(8, 0, 0, 8);

            clientNumberLabel = SharedControls.GetLabelRight(string.Empty, NamedSize.Medium);
            clientNumberLabel.Margin = new Thickness(8, 0, 16, 8);

            // Despite the name, this row holds the ID and client-number labels side by side.
            StackLayout externalStatusIcons = SharedControls.GetStackLayout();
            externalStatusIcons.Orientation = StackOrientation.Horizontal;
            externalStatusIcons.BackgroundColor = Color.Transparent;

            externalStatusIcons.Children.Add(clientNationalIdNumberLabel);
            externalStatusIcons.Children.Add(clientNumberLabel);

            mainLayout.AddChild(clientNameLabel, 0, 1);
            mainLayout.AddChild(timesheetMonthLabelRight, 0, 2);
            mainLayout.AddChild(externalStatusIcons, 1, 1, 1, 2);

            return mainLayout;
        }

        /// <summary>
        /// Picks the header icon from the status. Awaiting, Unsigned and Pending share one icon;
        /// Cosigned, Locked and Signed share a green one; Rejected has its own.
        /// </summary>
        Image GetClientIcon()
        {
            ImageSource statusimagesource = null;
            switch (detailedTimesheet.Status)
            {
                case TimesheetStatus.Awaiting:
                case TimesheetStatus.Unsigned:
                case TimesheetStatus.Pending:
                    statusimagesource = SharedControls.LoadIconAsSource("\uE91E", SharedStyles.BlueMonday, 48);
                    break;
                case TimesheetStatus.Cosigned:
                case TimesheetStatus.Locked:
                case TimesheetStatus.Signed:
                    statusimagesource = SharedControls.LoadIconAsSource("\uE936", SharedStyles.PayDayGreen, 48);
                    break;
                case TimesheetStatus.Rejected:
                    statusimagesource = SharedControls.LoadIconAsSource("\uE983", SharedStyles.BlueMonday, 48);
                    break;
            }

            // Any status not listed leaves the source null and gets an empty Image. It keeps the
            // same margin, so the header layout does not shift.
            Image clientstatusimage = statusimagesource != null ? SharedControls.LoadIconAsImage(statusimagesource) : new Image();

            clientstatusimage.Margin = new Thickness(16, 16, 16, 16);
            return clientstatusimage;
        }

        /// <summary>
        /// Help is always added to the toolbar. Reset is added only when the status allows editing,
        /// following the same rule as the constructor.
        /// </summary>
        void AddToolbarItems()
        {
            ToolbarItem resetTimesheetButton = new ToolbarItem
            {
                Text = SharedResource.TextResetTimesheet,
                Command = new Command(async () =>
                {
                    // Nothing is reset unless the user confirms the question.
                    var popupResult = await navigation.AskQuestion(
                        title: SharedResource.TextResetTimesheetQuestion,
                        question: SharedResource.TextResetTimesheetQuestionDescription);

                    if (popupResult)
                    {
                        await ResetTimesheet();
                    }
                }),
                Order = ToolbarItemOrder.Default,
                IconImageSource = SharedUI.SharedControls.LoadIconAsSource("\uE91A", SharedStyles.NavigationBarContentColor)
            };
            resetTimesheetButton.SetAutomationId(AutomationIds.HomeCare.PersonalAssistance.TimesheetDetailsPage.ResetTimeSheetButton);

            ToolbarItem showTimesheetHelpButton = new ToolbarItem
            {
                Text = SharedResources.Resources.SharedResource.TextHelp,
                Command = new Command(async () =>
                {
                    // The help view model and page are built fresh on each tap, with an app token
                    // fetched at that moment. Init and InitializePage both complete before the
                    // page is pushed.
                    PATimesheetHelpViewModel viewModel = new PATimesheetHelpViewModel(navigation, 
                                                                                      AbstractVelriVex.Core, 
                                                                                      await SharedAppUI.AppToken());
                    await viewModel.Init();

                    PATimesheetHelp helpPage = new PATimesheetHelp(navigation, viewModel);
                    await helpPage.InitializePage();
                    await navigation.PushAsync(helpPage);
                }),
                Order = ToolbarItemOrder.Default,
                IconImageSource = SharedUI.SharedControls.LoadIconAsSource("\uE962", SharedStyles.NavigationBarContentColor)
            };
            showTimesheetHelpButton.SetAutomationId(AutomationIds.HomeCare.PersonalAssistance.TimesheetDetailsPage.TimesheetHelpButton);

            if (detailedTimesheet.Status != TimesheetStatus.Cosigned
                && detailedTimesheet.Status != TimesheetStatus.Locked
                && detailedTimesheet.Status != TimesheetStatus.Signed)
            {
                ToolbarItems.Add(resetTimesheetButton);
            }

            ToolbarItems.Add(showTimesheetHelpButton);
        }

        /// <summary>
        /// Asks the server to reset the timesheet, swaps in the returned object, reloads the header
        /// and list from it, and marks it clean. Editability, toolbar items and button visibility
        /// were fixed in the constructor and are not recomputed here.
        /// </summary>
        async Task ResetTimesheet()
        {
            Exception exception = null;
            try
            {
                await navigation.ShowProgress(SharedResource.TextLoadingFromServer);

                // The returned timesheet replaces the field, so LoadTimesheet and later saves work
                // on the reset object.
                detailedTimesheet = await AbstractVelriVex.Core.PersonalAssistanceManager.TimesheetManager.ResetTimesheet(detailedTimesheet, AbstractVelriVex.Core.PersonalAssistanceManager.Authorization);

                await LoadTimesheet();

                // Runs only if the reset and reload succeed. A failure leaves the UnsavedChanges
                // flag as it was.
                Changes(true);
            }
            catch (TellaRenException e)
            {
                // Both catch branches only record the exception. Logging and the alert happen in
                // finally, after the progress indicator is hidden.
                exception = e;
            }
            catch (Exception e)
            {
                exception = e;
            }
            finally
            {
                // The name passed is used only in HideProgress's log lines; it does not pick which
                // ShowProgress call is ended.
                await navigation.HideProgress(false, "ResetTimesheet");

                if (exception != null)
                {
                    // The error is logged and shown only after the progress indicator has been
                    // dismissed.
                    Logger.Error(DEBUG_TAG, $"Exception when resetting Timesheet. Exception: {exception}", exception);

                    await navigation.ShowErrorAlert(exception);
                }
            }
        }

        /// <summary>
        /// Fills the client header and the repeater from detailedTimesheet. It first fetches
        /// entries from the server when the list is empty, then derives each entry's display
        /// interval and strings from its Day, From and To.
        /// </summary>
        async Task LoadTimesheet()
        {
            // A missing client is treated as an error rather than showing an empty header. Callers
            // get a MissingClient AssistedLivingException.
            Client client = await detailedTimesheet.GetClient(AbstractVelriVex.Core.AssistedLivingManager.Model, AbstractVelriVex.Core.AssistedLivingManager.Authorization, AbstractVelriVex.Core.Settings, false);
            if (client == null)
                throw new AssistedLivingException(DalviDex.AssistedLiving.Exceptions.AssistedLivingErrorCode.MissingClient);

            // Replaces the unknown-client placeholder set in GetClientLayout.
            clientNameLabel.Text = client.Fullname;

            // With no national ID, its label is hidden and the client number moves to the start of
            // the row, so the row does not begin with a blank slot.
            if (string.IsNullOrEmpty(client.NationalIdNumber))
            {
                clientNumberLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
                clientNumberLabel.HorizontalTextAlignment = TextAlignment.Start;
                clientNationalIdNumberLabel.IsVisible = false;
            }
            else
            {
                clientNationalIdNumberLabel.Text = client.NationalIdNumber;
            }

            if (string.IsNullOrWhiteSpace(client.ClientNumber))
            {
                clientNumberLabel.IsVisible = true;
            }
            else
            {
                clientNumberLabel.Text = client.ClientNumber;
            }

            // Fetches entries only when none are loaded. The response is not read here; the loop
            // below reads detailedTimesheet.AssistanceTimes again, so entries appear only if
            // processing the request adds them to this timesheet.
            if (detailedTimesheet.AssistanceTimes.Count == 0)
            {
                LoadTimesheetAssistanceTimesRequest request = new LoadTimesheetAssistanceTimesRequest(detailedTimesheet)
                {
                    Token = await SharedAppUI.AppToken()
                };

                await AbstractVelriVex.Core.ProcessRequest<LoadTimesheetAssistanceTimesRequest, LoadTimesheetAssistanceTimesResponse>(request);
            }

            // Rebuilds every entry's TimeInterval from the timesheet's year and month and the
            // entry's Day, From and To. For example, Day 14 with From 08:30 and To 12:00 gives
            // start 08:30 and end 12:00 on the 14th, shown as "08:30" and "12:00".
            foreach (AssistanceTime time in detailedTimesheet.AssistanceTimes)
            {
                time.TimeInterval = new TimeInterval();
                // Day must exist in the timesheet's month, and From.Hours and To.Hours must be
                // within 0 to 23, or the DateTime constructor throws and the exception propagates
                // to the caller.
                time.TimeInterval.StartTime = new DateTime(detailedTimesheet.Year, detailedTimesheet.Month, time.Day, time.From.Hours, time.From.Minutes, 0);
                time.TimeInterval.EndTime = new DateTime(detailedTimesheet.Year, detailedTimesheet.Month, time.Day, time.To.Hours, time.To.Minutes, 0);
                time.StartTime = time.TimeInterval.StartTime.ToString("HH:mm", CultureInfo.CurrentCulture).ToLower();
                time.EndTime = time.TimeInterval.EndTime.ToString("HH:mm", CultureInfo.CurrentCulture).ToLower();
            }
            // OrderBy returns a new sequence sorted by Day. Entries with the same Day keep their
            // list order because LINQ's OrderBy is stable.
            timesheetTimeItems.ItemsSource = detailedTimesheet.AssistanceTimes.OrderBy(time => time.Day);
        }

        /// <summary>
        /// Must complete before the page is used. It reports the client view, loads the data, and
        /// only then subscribes the repeater events, so no handler fires during the initial load.
        /// </summary>
        public override async Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, "Page is initializing");

            // The client is fetched here to get its ObjectId for the view-tracking request, and
            // fetched again inside LoadTimesheet. A missing client stops initialization with a
            // MissingClient AssistedLivingException.
            Client client = await detailedTimesheet.GetClient(AbstractVelriVex.Core.AssistedLivingManager.Model, AbstractVelriVex.Core.AssistedLivingManager.Authorization, AbstractVelriVex.Core.Settings, false);
            if (client == null)
                throw new AssistedLivingException(DalviDex.AssistedLiving.Exceptions.AssistedLivingErrorCode.MissingClient);

            await AbstractVelriVex.Core.ProcessRequest<ClientInformationDisplayedRequest, DalviDex.AssistedLiving.Response.ClientInformationDisplayedResponse>(new ClientInformationDisplayedRequest()
            {
                Token = await SharedAppUI.AppToken(),
                ClientId = client.ObjectId,
                Page = PATH
            });

            // If this throws, the handlers below are never attached. Removing them later in
            // CleanUpPage is then a no-op, since removing an unsubscribed delegate does nothing.
            await LoadTimesheet();

            timesheetTimeItems.DayChanged += TimesheetTimeItems_DayChanged;
            timesheetTimeItems.TimeTypeChanged += TimesheetTimeItems_TimeTypeChanged;
            timesheetTimeItems.ItemDeleted += TimesheetTimeItems_ItemDeleted;
            timesheetTimeItems.EditDateTime += EditTimeAndDate;
        }

        /// <summary>
        /// A time-type change only marks the timesheet dirty; this handler does not touch the entry
        /// itself.
        /// </summary>
        void TimesheetTimeItems_TimeTypeChanged(object sender, ValueChangedEventArgs e)
        {
            Changes();
        }

        /// <summary>
        /// Opens a time-only edit popup for the tapped entry. ItemBeingChanged remembers which
        /// entry OnUpdatedValue should write to when the popup reports a new interval.
        /// </summary>
        async void EditTimeAndDate(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is AssistanceTime timeItem)
            {
                ItemBeingChanged = timeItem;

                EditTimeAndDateViewModel viewModel = new EditTimeAndDateViewModel(timeItem.TimeInterval, navigation, AbstractVelriVex.Core, string.Empty)
                {
                    TimeOnly = true
                };
                // Subscribed before the popup is shown, so the first reported value is not missed.
                viewModel.ReportNewValue += OnUpdatedValue;
                await viewModel.Init();

                EditTimeAndDatePopUp popUp = new EditTimeAndDatePopUp(viewModel, string.Empty);
                await navigation.PushPopupAsync(popUp);
            }
        }

        /// <summary>
        /// Callback from the edit popup. It writes the new times into ItemBeingChanged only when
        /// the start or end actually changed, then refreshes the list and marks the page dirty. It
        /// always returns true.
        /// </summary>
        Task<bool> OnUpdatedValue(TimeInterval newValue, TimeInterval oldValue)
        {
            if (ItemBeingChanged != null)
            {
                // An identical interval is ignored, so reopening and confirming without changes
                // does not show the save button.
                if (newValue.EndTime != oldValue.EndTime || newValue.StartTime != oldValue.StartTime)
                {
                    // Only the time of day is copied into From and To; the entry's Day is left
                    // unchanged. For example, a new interval of 09:15 to 17:00 stores From 09:15
                    // and To 17:00, and the strings become "09:15" and "17:00".
                    ItemBeingChanged.From = newValue.StartTime.TimeOfDay;
                    ItemBeingChanged.To = newValue.EndTime.TimeOfDay;

                    ItemBeingChanged.TimeInterval = newValue;
                    ItemBeingChanged.StartTime = ItemBeingChanged.TimeInterval.StartTime.ToString("HH:mm", CultureInfo.CurrentCulture).ToLower();
                    ItemBeingChanged.EndTime = ItemBeingChanged.TimeInterval.EndTime.ToString("HH:mm", CultureInfo.CurrentCulture).ToLower();
                    // Re-sorting and reassigning ItemsSource makes the repeater redraw with the
                    // new strings.
                    timesheetTimeItems.ItemsSource = detailedTimesheet.AssistanceTimes.OrderBy(time => time.Day);
                    Changes();
                }
            }
            
            return Task.FromResult(true);
        }

        /// <summary>
        /// A day change only marks the timesheet dirty, as the time-type handler does.
        /// </summary>
        void TimesheetTimeItems_DayChanged(object sender, ValueChangedEventArgs e)
        {
            Changes();
        }

        /// <summary>
        /// Saves the timesheet and marks it clean on success. On failure UnsavedChanges stays true,
        /// so the save button stays visible and the back prompt still applies.
        /// </summary>
        async void SaveButton_Clicked(object sender, EventArgs e)
        {
            Exception exception = null;
            // Called before the try, so if showing progress itself throws, the finally block that
            // hides it does not run.
            await navigation.ShowProgress(SharedResource.TextSavingToRenritoCare);
            try
            {
                await AbstractVelriVex.Core.PersonalAssistanceManager.TimesheetManager.Savetimesheet(detailedTimesheet, AbstractVelriVex.Core.AssistedLivingManager.Authorization);

                Changes(true);
            }
            catch (TellaRenException TellaRenException)
            {
                exception = TellaRenException;
                Logger.Error(DEBUG_TAG, $"Renrito Exception when saving Timesheet {detailedTimesheet.ObjectId} Exception: {TellaRenException}", TellaRenException, "SaveButton_Clicked");
            }
            catch (Exception EDBException)
            {
                exception = EDBException;
                Logger.Error(DEBUG_TAG, $"Unknown Exception when saving Timesheet {detailedTimesheet.ObjectId} Exception: {EDBException}", EDBException, "SaveButton_Clicked");
            }
            finally
            {
                // Progress is hidden before any error alert, so the alert is not covered by the
                // indicator.
                await navigation.HideProgress(false, "SaveButton_Clicked");

                if (exception != null)
                    await navigation.ShowErrorAlert(exception);
            }
        }

        /// <summary>
        /// Starts signing. It saves first when there are unsaved changes or the status is anything
        /// other than Unsigned; for example, an Unsigned timesheet with no changes skips the save,
        /// while a Pending one is saved anyway. It then opens the wait-for-signing page as a modal.
        /// </summary>
        async void DoSigningButton_Clicked(object sender, EventArgs e)
        {
            Exception exception = null;

            if(detailedTimesheet.UnsavedChanges || detailedTimesheet.Status != TimesheetStatus.Unsigned)
            {
                await navigation.ShowProgress(SharedResource.TextSavingToRenritoCare);
                try
                {
                    await AbstractVelriVex.Core.PersonalAssistanceManager.TimesheetManager.Savetimesheet(detailedTimesheet, AbstractVelriVex.Core.AssistedLivingManager.Authorization);

                    Changes(true);
                }
                catch (TellaRenException ex)
                {
                    exception = ex;
                    Logger.Error(DEBUG_TAG, $"Renrito Exception when saving Timesheet {detailedTimesheet.ObjectId} Exception: {ex}", ex, "DoSigningButton_Clicked");
                }
                catch (Exception ex)
                {
                    exception = ex;
                    Logger.Error(DEBUG_TAG, $"Unknown Exception when saving Timesheet {detailedTimesheet.ObjectId} Exception: {ex}", ex, "DoSigningButton_Clicked");
                }
                finally
                {
                    await navigation.HideProgress(false, "DoSigningButton_Clicked");

                    if (exception != null)
                        await navigation.ShowErrorAlert(exception);
                }

                // A failed save stops here, so signing never starts on data the server did not
                // accept. The user has already seen the error alert in finally.
                if (exception != null)
                    return;
            }

            // The view model gets the timesheet's ObjectId and a freshly fetched app token.
            WaitForSigningViewModel viewModel = new WaitForSigningViewModel(detailedTimesheet.ObjectId, navigation, AbstractVelriVex.Core, await SharedAppUI.AppToken());
            WaitForSigning page = new WaitForSigning(navigation, viewModel);
            await navigation.PushModalAsync(page);
        }

        /// <summary>
        /// Appends a new entry from AssistanceTime.CreateNew. Re-sorting places it according to its
        /// Day, so it may not appear at the end of the list.
        /// </summary>
        void AddTimeItemButton_Clicked(object sender, object data)
        {
            detailedTimesheet.AssistanceTimes.Add(DalviDex.AssistedLiving.PersonalAssistance.Model.AssistanceTime.CreateNew());
            timesheetTimeItems.ItemsSource = detailedTimesheet.AssistanceTimes.OrderBy(time => time.Day);
            Changes();
        }

        /// <summary>
        /// Removes an entry only after the user confirms. Declining leaves both the list and the
        /// dirty flag untouched.
        /// </summary>
        async void TimesheetTimeItems_ItemDeleted(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is AssistanceTime item)
            {
                var popupResult = await navigation.AskQuestion(
                    title: SharedResource.TextQuestion,
                    question: SharedResource.TextRemoveTimeItemInTimesheet);

                if (popupResult)
                {
                    // Removes the tapped instance by reference from the timesheet's own list; the
                    // repeater is then refreshed from that list.
                    detailedTimesheet.AssistanceTimes.Remove(item);
                    timesheetTimeItems.ItemsSource = detailedTimesheet.AssistanceTimes.OrderBy(time => time.Day);
                    Changes();
                }
            }
        }

        /// <summary>
        /// With unsaved changes, the method returns true to cancel the default back navigation and
        /// asks on the main thread. The page is cleaned up and popped only if the user agrees.
        /// Without changes it cleans up and lets the base class handle back.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (detailedTimesheet.UnsavedChanges)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The title and message here are fixed strings, while the button labels come
                    // from SharedResource.
                    bool answer = await DisplayAlert("Unsaved Changes", "Unsaved changes exit anyways?", SharedResources.Resources.SharedResource.TextYes, SharedResources.Resources.SharedResource.TextNo);
                    if (answer)
                    {
                        CleanUpPage();

                        await navigation.PopPage(this);
                    }
                });
                // Returns true right away, before the user answers, because the dialog runs
                // asynchronously.
                return true;
            }
            else
            {
                CleanUpPage();
            }

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Detaches the four repeater handlers attached at the end of InitializePage, after the
        /// base cleanup.
        /// </summary>
        public override void CleanUpPage()
        {
            base.CleanUpPage();
            timesheetTimeItems.ItemDeleted -= TimesheetTimeItems_ItemDeleted;
            timesheetTimeItems.DayChanged -= TimesheetTimeItems_DayChanged;
            timesheetTimeItems.EditDateTime -= EditTimeAndDate;
            timesheetTimeItems.TimeTypeChanged -= TimesheetTimeItems_TimeTypeChanged;
        }
    }
}
