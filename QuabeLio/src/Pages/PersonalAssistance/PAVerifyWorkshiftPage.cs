/*
 * Lets the user review and adjust the working periods of the active personal-assistance workshift
 * before ending it. InitializePage fetches the workshift's breaks, sorts them and turns them into
 * working intervals: the gaps between breaks, running from the active client activity's start to
 * the workshift end or the current time. A VisitRepeater shows these intervals. Tapping one opens
 * an edit popup whose reported value reaches OnUpdatedValue, which validates it with the API,
 * re-sorts the list, may move the client activity start, then deletes and re-saves the workshift's
 * breaks on the server. The two bottom buttons check every interval again and send the
 * end-workshift request, signed or not, then log out.
 */
using Rg.Plugins.Popup;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Request;
using SharedCore.Time;
using SharedResources;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls.Buttons;
using SharedUI.Controls.Repeaters.RepeaterView;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using SharedUI.Popup;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.PersonalAssistance;
using DalviDex.AssistedLiving.PersonalAssistance.Model;
using DalviDex.AssistedLiving.PersonalAssistance.Request;
using DalviDex.AssistedLiving.PersonalAssistance.Response;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using VelriVex;
using QuabeLio.CustomControls.Repeaters.VisitRepeaters;
using QuabeLio.Helpers;
using QuabeLio.Pages.Common;
using QuabeLio.Viewmodels.Common;
using QuabeLio.Viewmodels.PersonalAssistance;
using Xamarin.Forms;

namespace QuabeLio.Pages.PersonalAssistance
{
    /// <summary>
    /// The constructor builds only the layout; the repeater stays empty until InitializePage has
    /// loaded the breaks and subscribed to tap events.
    /// </summary>
    class PAVerifyWorkshiftPage : AbstractRenritoPage
    {
        /// <summary>
        /// Tag passed to every Logger call on this page.
        /// </summary>
        private const string DEBUG_TAG = "PAVerifyWorkshiftPage";

        private StackLayout clientActivityLayout;
        private VisitRepeater clientActivityRepeater;
        /// <summary>
        /// Set once in the constructor and sent unchanged as IsNightwatch when the workshift is
        /// ended.
        /// </summary>
        private readonly bool IsNightWatch;
        /// <summary>
        /// Set by OnUpdatedValue as soon as an edit changes a time, before the API check, so a
        /// rejected edit still makes CancelPage ask for confirmation.
        /// </summary>
        private bool IsModified = false;

        /// <summary>
        /// Working intervals sorted by start time and bound as the repeater's ItemsSource; each
        /// rebuild assigns a new list rather than changing this one, which lets OnUpdatedValue
        /// restore a snapshot on failure.
        /// </summary>
        private List<VisitItem> clientActivitiesItems = new List<VisitItem>();

        /// <summary>
        /// Breaks loaded in InitializePage and replaced by the recreated set after each successful
        /// edit; this is the collection sent as Breaks when the workshift ends.
        /// </summary>
        private BreakCollection orignalBreakCollection = new BreakCollection();

        /// <summary>
        /// The layout is a main grid holding a scroll view (instructions and interval list) above a
        /// fixed button bar.
        /// </summary>
        public PAVerifyWorkshiftPage(INavigationService navigation, PAVerifyWorkshiftViewModel viewModel, bool isNightWatch)
            : base(navigation, viewModel, enableBackButton: true)
        {
            AutomationExtension.SetAutomationId(this, AutomationIds.HomeCare.PersonalAssistance.VerifyWorkshiftPage.Page);
            IsNightWatch = isNightWatch;
            NavigationPage.SetBackButtonTitle(this, SharedResource.TextNavigationBack);
            // The system back button is hidden and OnBackButtonPressed swallows the hardware back
            // key, so the toolbar cancel item is the way out, and it goes through the
            // unsaved-changes check in CancelPage.
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, true);
            IconImageSource = SharedControls.LoadIconAsSource("\uE90F", SharedStyles.RenritoBlue, 24d);
            PageTitle = SharedResource.TextAssistanceCheckTimes;
            var cancelButton = new ToolbarItem
            {
                IconImageSource = SharedControls.LoadIconAsSource("\uE911", SharedStyles.NavigationBarContentColor, 24d),
                Command = new Command(async () => await CancelPage()),
                Text = AutomationIds.HomeCare.PersonalAssistance.VerifyWorkshiftPage.CancelVerifyWorkshiftButton
            };
            AutomationExtension.SetAutomationId(cancelButton, AutomationIds.HomeCare.PersonalAssistance.VerifyWorkshiftPage.CancelVerifyWorkshiftButton);
            ToolbarItems.Add(cancelButton);
            
            BackgroundColor = SharedStyles.BackgroundGrayColor;
            var mainGrid = SharedControls.GetMainGrid();
            mainGrid.RowSpacing = 0;
            mainGrid.ColumnSpacing = 0;
            mainGrid.BackgroundColor = Color.Transparent;

            var contentGrid = SharedControls.GetGrid();
            contentGrid.BackgroundColor = Color.Transparent;
            contentGrid.RowSpacing = 0;
            contentGrid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition{Height=new GridLength(0,GridUnitType.Auto)},
                new RowDefinition{Height=new GridLength(0,GridUnitType.Auto)},
                new RowDefinition{Height=new GridLength(0,GridUnitType.Auto)},
            };
            contentGrid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition{Width=new GridLength(100,GridUnitType.Star)}
            };
            var labelLayout = GetInfoTextLayout();
            contentGrid.Children.Add(labelLayout, 0, 0);

            var breaksLayout = GetBreaksLayout();
            contentGrid.Children.Add(breaksLayout, 0, 1);

            // Only the instructions and intervals scroll; the end-workshift buttons sit in a
            // separate main-grid row and stay visible.
            var scrollLayout = new ScrollView
            {
                Content = contentGrid
            };

            mainGrid.Children.Add(scrollLayout, 0, 0);

            var endWorkshiftButton = GetEndWorkshiftButton();
            mainGrid.Children.Add(endWorkshiftButton, 0, 1);

            Content = mainGrid;
        }

        private StackLayout GetInfoTextLayout()
        {
            var infoLayout = SharedControls.GetStackLayout();
            infoLayout.Padding = new Thickness(16, 8, 16, 8);
            infoLayout.BackgroundColor = SharedStyles.BackgroundGrayColor;
            var text = SharedControls.GetLabel(SharedResource.TextAssistanceCheckTimesInstruction, NamedSize.Medium);
            infoLayout.Children.Add(text);
            return infoLayout;
        }

        /// <summary>
        /// Assigns clientActivityLayout and clientActivityRepeater as a side effect, so it must run
        /// in the constructor before InitializePage subscribes to the repeater's EditDateTime
        /// event.
        /// </summary>
        private View GetBreaksLayout()
        {
            var stackLayout = SharedControls.GetStackLayout();
            stackLayout.BackgroundColor = Color.Transparent;
            stackLayout.Padding = new Thickness(0, 8, 0, 32);
            var breaksHeaderLayout = SharedControls.GetStackLayout();
            breaksHeaderLayout.BackgroundColor = Color.Transparent;
            breaksHeaderLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            breaksHeaderLayout.VerticalOptions = LayoutOptions.Center;
            breaksHeaderLayout.Padding = new Thickness(16, 16, 16, 16);
            var headerLabel = SharedControls.GetLabel(SharedResource.TextAssistanceCheckTimesHeader, NamedSize.Medium);
            breaksHeaderLayout.Children.Add(headerLabel);

            clientActivityLayout = SharedControls.GetStackLayout();

            clientActivityLayout.BackgroundColor = Color.Transparent;
            clientActivityLayout.Padding = new Thickness() { Bottom = 16 };

            clientActivityRepeater = new VisitRepeater();
            clientActivityLayout.Children.Add(clientActivityRepeater);

            stackLayout.Children.Add(breaksHeaderLayout);
            stackLayout.Children.Add(clientActivityLayout);
            return stackLayout;
        }

        /// <summary>
        /// Both buttons lead to DoEndWorkshift; the only difference is the SignWorkshift flag,
        /// false for the later button and true for the report-now button.
        /// </summary>
        private StackLayout GetEndWorkshiftButton()
        {
            var buttonLayout = SharedControls.GetStackLayout();
            buttonLayout.BackgroundColor = SharedStyles.BackgroundGrayColor;
            buttonLayout.Margin = SharedStyles.GetThickness08(true, true, true, true);
            var laterButton = new RenritoButton()
            {
                Text = SharedResource.ButtonAssistanceLater
            };
            laterButton.BackgroundColor = SharedStyles.DirtyWhite;
            laterButton.HorizontalOptions = LayoutOptions.FillAndExpand;
            laterButton.VerticalOptions = LayoutOptions.FillAndExpand;
            laterButton.Margin = SharedStyles.GetThickness08(false, false, false, true);
            AutomationExtension.SetAutomationId(laterButton, AutomationIds.HomeCare.PersonalAssistance.VerifyWorkshiftPage.ReportWorkshiftLaterButton);
            laterButton.Clicked += EndWorkshiftButton_Clicked;

            var reportNowButton = new RenritoButton()
            {
                Text = SharedResource.ButtonAssistanceNow,
                TextColor = SharedStyles.PrimaryTextColorLight
            };
            reportNowButton.BackgroundColor = SharedStyles.PayDayGreen;
            reportNowButton.HorizontalOptions = LayoutOptions.FillAndExpand;
            reportNowButton.VerticalOptions = LayoutOptions.FillAndExpand;
            AutomationExtension.SetAutomationId(reportNowButton, AutomationIds.HomeCare.PersonalAssistance.VerifyWorkshiftPage.ReportWorkshiftNowButton);
            reportNowButton.Clicked += ReportNowButton_Clicked;

            buttonLayout.Children.Add(laterButton);
            buttonLayout.Children.Add(reportNowButton);
            return buttonLayout;
        }

        /// <summary>
        /// The boolean becomes SignWorkshift in the end-workshift request.
        /// </summary>
        private async void ReportNowButton_Clicked(object sender, EventArgs e) => await DoEndWorkshift(true);
        private async void EndWorkshiftButton_Clicked(object sender, EventArgs e) => await DoEndWorkshift(false);

        /// <summary>
        /// Without edits the page is popped at once; after an edit it is popped only if the user
        /// answers yes to the exit question.
        /// </summary>
        private async Task CancelPage()
        {
            if (IsModified)
            {
                var result = await navigation.AskQuestion(SharedResource.TextExit, SharedResource.TextExitInfo);
                if (result)
                    await navigation.PopPage(this);
            }
            else
            {
                await navigation.PopPage(this);
            }
        }

        /// <summary>
        /// Asks the API whether an interval fits with the current intervals. Success means only
        /// that no exception was thrown, since the response is not read. Every failure is shown to
        /// the user here and reported as false, so callers just stop.
        /// </summary>
        private async Task<bool> CheckTimeAndDate(TimeInterval timeIntervalToVerify)
        {
            // During an edit this still holds the interval's old value, because OnUpdatedValue
            // writes the new value into the list only after this check passes.
            TimeIntervalCollection timeIntervalCollection = new TimeIntervalCollection();
            foreach (VisitItem ti in this.clientActivitiesItems)
            {
                timeIntervalCollection.Add(ti.Item);
            }
            var verifyTimeMessage = new VerifyTimeAndDateRequest
            {
                Token = await SharedAppUI.AppToken(),
                WorkshiftId = AbstractVelriVex.Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift?.ObjectId ?? String.Empty,
                TimeToCheck = timeIntervalToVerify,
                TimeCollection = timeIntervalCollection,
                VerifyIntervalStartAgainstBeforeWorkshift = false,
                VerifyIntervalEndAgainstBeforeWorkshift = false
            };

            try
            {
                await AbstractVelriVex.Core.ProcessRequest<VerifyTimeAndDateRequest, DalviDex.AssistedLiving.TimeAndAttendance.Response.VerifyTimeAndDateResponse>(verifyTimeMessage);

            }
            catch (TimeAndAttendanceException ex)
            {
                var errorCode = ex.GetEnumErrorCode();
                if (errorCode == TimeAndAttendanceErrorCode.InvalidActivityLength)
                {
                    await navigation.ShowErrorAlert(SharedResource.TextClientActivityLenghtTooShort);
                }
                else
                    await navigation.ShowErrorAlert(ex);
                return false;
            }
            catch (Exception exp)
            {
                await navigation.ShowErrorAlert(exp);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false when the API rejects the new interval or the update fails; a failed update
        /// is shown and the periods are put back as they were. Unchanged times return true.
        /// </summary>
        private async Task<bool> OnUpdatedValue(TimeInterval newValue, TimeInterval oldValue)
        {
            if (newValue.EndTime != oldValue.EndTime || newValue.StartTime != oldValue.StartTime) //No need to continue if times are the same
            {
                IsModified = true;
                // The snapshot holds new VisitItems around the same interval objects; because the
                // loop below swaps each VisitItem's Item reference instead of changing the
                // interval, the snapshot keeps the old times.
                List<VisitItem> itemsBeforeEdit = this.clientActivitiesItems.Select(item => VisitItem.CreateBreakViewItem(item.Item)).ToList();
                try
                {
                    //Check with API
                    bool isValid = await CheckTimeAndDate(newValue);
                    // Nothing has been changed yet and CheckTimeAndDate already showed the error,
                    // so this returns without touching the snapshot.
                    if (isValid == false)
                    {
                        return false;
                    }

                    foreach (VisitItem visitItem in this.clientActivitiesItems)
                    {
                        // Every item whose Item equals oldValue under TimeInterval's == operator
                        // receives newValue.
                        if (visitItem.Item == oldValue)
                        {
                            visitItem.Item = newValue;
                        }
                    }

                    //Create new visit items list:
                    var newVisitItems = new List<VisitItem>();
                    // Items are rebuilt and re-sorted because an edit can change the order: if
                    // 10:00–11:00 is moved to 15:00–16:00 while another interval starts at 12:00,
                    // it now comes after that interval.
                    foreach (VisitItem item in this.clientActivitiesItems)
                    {
                        VisitItem v = VisitItem.CreateBreakViewItem(item.Item);
                        newVisitItems.Add(v);
                    }
                    this.clientActivitiesItems = newVisitItems.OrderBy(o => o.Item.StartTime).ToList();
                    // A new list is assigned so the repeater redraws with the new order.
                    this.clientActivityRepeater.ItemsSource = this.clientActivitiesItems;

                    //Is the first start activity edited? Then we have to edit this too:
                    if (clientActivitiesItems.FirstOrDefault() != null)
                    {
                        if (AbstractVelriVex.Core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity != null)
                        {
                            if (AbstractVelriVex.Core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity.StartTime.HasValue)
                            {
                                if (clientActivitiesItems.FirstOrDefault().Item.StartTime != AbstractVelriVex.Core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity.StartTime.Value.ToLocalTime())
                                {
                                    var editActivityRequest = new EditClientActivityRequest()
                                    {
                                        ClientActivityId = AbstractVelriVex.Core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity.ObjectId,
                                        NewStartTime = clientActivitiesItems.FirstOrDefault().Item.StartTime,
                                        Token = await SharedAppUI.AppToken()
                                    };
                                    var response = await AbstractVelriVex.Core.ProcessRequest<EditClientActivityRequest, DalviDex.AssistedLiving.TimeAndAttendance.Response.EditActivityResponse>(editActivityRequest);
                                }
                            }
                        }
                    }
                    //Is the last end activity edited? Then we have to check if it is allowed with the current workshift.
                    if (clientActivitiesItems.LastOrDefault() != null)
                    {
                        //Is it edited AFTER the end workshift time?
                        if (clientActivitiesItems.LastOrDefault().Item.EndTime.ToUniversalTime() > AbstractVelriVex.Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift?.EndTime)
                        {
                            // Throwing here lands in the catch below, which restores the snapshot
                            // and shows the exception message.
                            throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.ActivityStartTimeOutsideWorkshift);
                        }
                    }

                    // Server breaks are rebuilt only after the API check and the workshift-end
                    // check have passed.
                    await this.RecreateAllBreaksFromVisitItems();
                }
                catch (Exception ex)
                {
                    // Any failure logs the exception, puts back the pre-edit list and repeater
                    // source, shows the message and reports false.
                    Logger.Error(DEBUG_TAG, $"Exception while updating edited time for Activity. Exception: {ex}", ex);
                    this.clientActivitiesItems = itemsBeforeEdit;
                    this.clientActivityRepeater.ItemsSource = this.clientActivitiesItems;
                    await navigation.ShowAlert(ex.Message);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Turns sorted breaks into the working periods between them, so n breaks give n+1
        /// intervals. Example: activity start 08:00, breaks 10:00–10:30 and 12:00–12:45, workshift
        /// end 16:00 give 08:00–10:00, 10:30–12:00 and 12:45–16:00. It relies on
        /// orignalBreakCollection being in start order, which InitializePage ensures.
        /// </summary>
        private void CreateVisitItemsFromBreaks()
        {
            int count = 0;
            List<VisitItem> localVisitItems = new List<VisitItem>();
            Break firstBreak = new Break
            {
                ObjectId = count++.ToString()
            };

            // With no active client activity or no start time, the first interval's start is left
            // unset.
            if (AbstractVelriVex.Core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity != null)
            {
                if (AbstractVelriVex.Core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity.StartTime.HasValue)
                {
                    firstBreak.StartTime = AbstractVelriVex.Core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity.StartTime.Value.ToLocalTime();
                }
            }
            foreach (Break b in orignalBreakCollection)
            {
                // The open interval ends where this break starts; the next interval then begins
                // where the break ends.
                firstBreak.EndTime = b.StartTime.ToLocalTime();
                VisitItem visitItem = VisitItem.CreateBreakViewItem(firstBreak);
                localVisitItems.Add(visitItem);
                firstBreak = new Break
                {
                    ObjectId = count++.ToString()
                };
                firstBreak.StartTime = b.EndTime.ToLocalTime();
            }
            //Add the final interval:
            if (AbstractVelriVex.Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift != null
                && AbstractVelriVex.Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift.EndTime.HasValue)
            {
                // Without a workshift end time, the last interval ends at the current local time.
                firstBreak.EndTime = AbstractVelriVex.Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift.EndTime.Value.ToLocalTime();
            }
            else
            {
                firstBreak.EndTime = TimeManager.GetTimeLocal();
            }
            VisitItem visitItem1 = VisitItem.CreateBreakViewItem(firstBreak);
            localVisitItems.Add(visitItem1);
            // Sorted by start so an unset first start does not break the order the rest of the
            // page expects.
            this.clientActivitiesItems = localVisitItems.OrderBy(o => o.Item.StartTime).ToList();
            this.clientActivityRepeater.ItemsSource = this.clientActivitiesItems;
        }

        /// <summary>
        /// Subscribes to interval taps, fetches the breaks of the active workshift (empty id if
        /// none) and sorts them by start before building the intervals.
        /// </summary>
        public override async Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, $"Page is initializing", "InitializePage");
            clientActivityRepeater.EditDateTime += BreakElementEditTimeAndDate;
            var breaksResponse = await AbstractVelriVex.Core.ProcessRequest<GetBreaksByWorkshiftIdRequest, GetBreaksResponse>(new GetBreaksByWorkshiftIdRequest { Token = await SharedAppUI.AppToken(), WorkshiftId = AbstractVelriVex.Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift?.ObjectId ?? string.Empty });
            this.orignalBreakCollection.AddRange(breaksResponse.WorkBreaks.OrderBy(b => b.StartTime));

            CreateVisitItemsFromBreaks();
        }

        /// <summary>
        /// Only VisitItem taps are handled. The popup's view model reports the chosen value to
        /// OnUpdatedValue, which decides whether it is kept.
        /// </summary>
        private async void BreakElementEditTimeAndDate(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is VisitItem visitItem)
            {
                var viewModel = new EditTimeAndDateViewModel(visitItem.Item, navigation, AbstractVelriVex.Core, String.Empty);
                viewModel.ReportNewValue += OnUpdatedValue;
                await viewModel.Init();
                var popUp = new EditTimeAndDatePopUp(viewModel, String.Empty);
                await navigation.PushPopupAsync(popUp);
            }
        }

        /// <summary>
        /// Deletes all of the workshift's breaks on the server, then saves the gaps between
        /// consecutive intervals as new breaks. Example: intervals 08:00–10:00, 10:30–12:00 and
        /// 12:45–16:00 give breaks 10:00–10:30 and 12:00–12:45. The last interval's end opens a
        /// break that is never closed or saved.
        /// </summary>
        private async Task RecreateAllBreaksFromVisitItems()
        {
            BreakCollection recreatedBreaks = new BreakCollection();
            // The removal response is not read; an error here throws back to OnUpdatedValue's
            // catch.
            var removeBreaksResponse = await AbstractVelriVex.Core.ProcessRequest<RemoveAllBreaksByWorkshiftIdRequest, RemoveBreakResponse>(new RemoveAllBreaksByWorkshiftIdRequest { Token = await SharedAppUI.AppToken(), WorkshiftId = AbstractVelriVex.Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift?.ObjectId ?? string.Empty });
            Break lastB = null;
            //Important that we recreate them in right order
            foreach (var item in this.clientActivitiesItems.OrderBy(item => item.StartTime))
            {
                // The first interval only opens a pending break at its end.
                if (lastB == null)
                {
                    lastB = new Break();
                    lastB.StartTime = item.Item.EndTime;
                    continue;
                }
                // The pending break closes at this interval's start and is stored.
                lastB.EndTime = item.Item.StartTime;
                recreatedBreaks.Add(lastB);
                lastB = new Break();
                lastB.StartTime = item.Item.EndTime;
            }

            foreach (Break newBreak in recreatedBreaks)
            {
                // One save request per break, sent one after another; the responses are not read.
                var response = await AbstractVelriVex.Core.ProcessRequest<SaveBreakRequest, SaveBreakResponse>(new SaveBreakRequest
                {
                    Token = await SharedAppUI.AppToken(),
                    StartTime = newBreak.StartTime,
                    EndTime = newBreak.EndTime,
                    WorkshiftId = AbstractVelriVex.Core.TimeAndAttendance.CurrentWorkspace.ActiveWorkshift?.ObjectId ?? string.Empty
                });
            }
            // The end-workshift request sends this collection, so it must reflect the breaks just
            // saved.
            this.orignalBreakCollection = recreatedBreaks;
        }

        /// <summary>
        /// Runs under a progress indicator that the finally block hides on every path, including
        /// the early return. It needs an active client activity, checks each interval with the API
        /// and stops at the first rejection, whose message CheckTimeAndDate already showed. It then
        /// ends the workshift and logs out.
        /// </summary>
        private async Task DoEndWorkshift(bool approval)
        {
            await navigation.ShowProgress(SharedResource.TextEndingWorkshift);
            try
            {
                // This exception is caught below and shown like any other error.
                if (AbstractVelriVex.Core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity == null)
                    throw new DalviDex.AssistedLiving.TimeAndAttendance.Exceptions.TimeAndAttendanceException(TimeAndAttendanceErrorCode.ActivityStartTimeOutsideWorkshift);

                foreach (VisitItem Id in this.clientActivitiesItems)
                {
                    // Each interval is checked as a copy, alongside the full list, which also
                    // includes this interval.
                    bool isValid = await this.CheckTimeAndDate(new TimeInterval
                    {
                        StartTime = Id.Item.StartTime,
                        EndTime = Id.Item.EndTime,
                        ObjectId = Id.Item.ObjectId
                    });
                    if (isValid == false)
                    {
                        return;
                    }
                }
                var endWorkshiftRequest = new EndPersonalAssistanceWorkshiftRequest
                {
                    SignWorkshift = approval,
                    Token = await SharedAppUI.AppToken(),
                    ClientId = (await AbstractVelriVex.Core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity.GetClient(AbstractVelriVex.Core.TimeAndAttendance.Model, AbstractVelriVex.Core.TimeAndAttendance.Authorization, AbstractVelriVex.Core.Settings, false))?.ObjectId ?? String.Empty,
                    Breaks = orignalBreakCollection,
                    IsNightwatch = IsNightWatch,
                    WorkShiftEndTime = clientActivitiesItems.LastOrDefault() == null ? TimeManager.GetTimeLocal() : clientActivitiesItems.LastOrDefault().Item.EndTime
                };

                await AbstractVelriVex.Core.ProcessRequest<EndPersonalAssistanceWorkshiftRequest, DalviDex.AssistedLiving.TimeAndAttendance.Response.EndWorkshiftResponse>(endWorkshiftRequest);
                // Logout happens only after the end request succeeded.
                await QuabeLio.Helpers.Common.DoLogout(HomeCareUI.Current.NavigationService);
            }
            catch (AssistedLivingException lex)
            {
                var errorCode = lex.GetEnumErrorCode();
                // A shift below the minimum interval is shown as a plain alert with the exception
                // message; other errors go to ShowErrorAlert.
                if (errorCode == AssistedLivingErrorCode.TheShiftDidNotMeetTheMinIntervalCriterion)
                {
                    await navigation.ShowAlert(lex.Message);
                    return;
                }
                await navigation.ShowErrorAlert(lex);
            }
            catch (Exception exp)
            {
                await navigation.ShowErrorAlert(exp);
            }
            finally
            {
                await navigation.HideProgress();
            }
        }

        /// <summary>
        /// Returning true consumes the hardware back press.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;
    }
}
