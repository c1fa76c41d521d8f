/*
 * Shows one client message from a collection on a blue page, with a position header and two
 * buttons: one removes the message, the other marks it as read, and either closes the page when
 * done. The constructor builds the fixed layout around an empty frame. InitializePage must then be
 * awaited to fill that frame, because looking up the author is asynchronous. If removal fails with
 * an offline error, a popup offers a retry that reruns the remove handler. The hardware back
 * button is consumed, so the page closes only through its own handlers.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedResources;
using SharedResources.AutomationIds;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls.Buttons;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using SharedUI.ViewModels;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Response;
using Xamarin.Forms;
using VelriVex;
using SharedCore.Time;
using SharedResources.Resources;

namespace QuabeLio.Pages.Common
{
    internal class ReadClientMessagesPage : AbstractRenritoPage
    {
        #region Public Constructors

		/// <summary>
		/// indexToShow is zero-based and is used both to pick the message and to build the header.
		/// </summary>
		internal ReadClientMessagesPage(INavigationService navigation, Viewmodels.Common.ReadClientMessagesViewModel viewModel,
				ClientMessageCollection clientMessages, int indexToShow)
			: base(navigation, viewModel, false, false)
		{
			PageTitle = SharedResource.TextClientMessagesHeader;
            BackgroundColor = SharedStyles.MrBlueSky;

            // An index at or past Count leaves displayedClientMessage null. Later code then shows
            // placeholder texts and sends an empty message id, while the header still prints
            // indexToShow + 1.
            if(indexToShow < clientMessages.Count)
                displayedClientMessage = clientMessages[indexToShow];

            Grid mainGrid = SharedControls.GetMainGrid();
            mainGrid.BackgroundColor = SharedStyles.MrBlueSky;

            Grid grid = SharedControls.GetGrid();
            grid.BackgroundColor = SharedStyles.MrBlueSky;
            grid.Padding = new Thickness(16, 16, 16, 16);
            grid.HorizontalOptions = LayoutOptions.FillAndExpand;
            grid.VerticalOptions = LayoutOptions.StartAndExpand;

            grid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
            };
            grid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) }
            };

            // The header gets a one-based position and the total: indexToShow 0 with three
            // messages passes 1 and 3 to the format string.
            grid.Children.Add(SharedControls.GetLabel(String.Format(SharedResource.TextReadClientMessagesHeader, (indexToShow + 1), clientMessages.Count), 
                NamedSize.Medium, 0, SharedStyles.PrimaryTextColor), 0, 0);
            grid.Children.Add(SharedControls.GetSpacerLarge(), 0, 1);

            // The frame starts with no content; InitializePage later sets its Content to the
            // layout from GetReadMessageLayout.
            messageFrame = SharedControls.GetFrame(null);
            messageFrame.BorderColor = Color.Transparent;
            messageFrame.HasShadow = false;
            messageFrame.HorizontalOptions = LayoutOptions.FillAndExpand;
            messageFrame.BackgroundColor = SharedStyles.BackgroundColor;
            grid.Children.Add(messageFrame, 0, 2);

            StackLayout buttonLayout = SharedControls.GetStackLayout();
            buttonLayout.Padding = new Thickness(16, 16, 16, 16);
            buttonLayout.Spacing = 16;
            buttonLayout.Orientation = StackOrientation.Horizontal;
            buttonLayout.BackgroundColor = Color.Transparent;

            // Despite its variable name, this button calls RemoveClientMessageButton_Clicked,
            // which deletes the message.
            RenritoButton leaveButton = new RenritoButton
            {
                Text = SharedResource.ButtonThrow,
                TextColor = SharedStyles.PrimaryTextColorLight,
                BackgroundColor = SharedStyles.BlueMonday,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            leaveButton.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.ReadClientMessagesPage.DeleteClientMessageButton);
            leaveButton.Clicked += RemoveClientMessageButton_Clicked;

            // This button only marks the message as read through LeaveClientMessageButton_Clicked,
            // so the message is kept.
            RenritoButton keepButton = new RenritoButton
            {
                Text = SharedResource.TextKeepClientMessage,
                TextColor = SharedStyles.PrimaryTextColorLight,
                BackgroundColor = SharedStyles.BlueMonday,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            keepButton.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.ReadClientMessagesPage.LeaveClientMessageButton);
            keepButton.Clicked += LeaveClientMessageButton_Clicked;

            buttonLayout.Children.Add(leaveButton);
            buttonLayout.Children.Add(keepButton);

            // Only the message grid scrolls; the button row sits in the main grid's second row and
            // stays visible below it.
            ScrollView messageScrollView = new ScrollView
            {
                Content = grid
            };
            mainGrid.Children.Add(messageScrollView, 0, 0);
            mainGrid.Children.Add(buttonLayout, 0, 1);

            Content = mainGrid;
		}
        #endregion Public Constructors

        #region Private Methods

        /// <summary>
        /// Builds the author and time row above the message text, with a placeholder for each value
        /// it cannot get.
        /// </summary>
        private async Task<StackLayout> GetReadMessageLayout()
        {
            StackLayout messageLayout = SharedControls.GetStackLayout();
            messageLayout.Orientation = StackOrientation.Vertical;
            messageLayout.Margin = new Thickness(16, 16, 16, 16);
            messageLayout.Spacing = 16;

            // The author lookup runs only when a message exists; a null result falls back to the
            // unknown-author text below.
            var writtenBy = (displayedClientMessage != null) ? await displayedClientMessage.GetWrittenByResource(AbstractVelriVex.Core.AssistedLivingManager.Model) : null;

            // Meta Data
            StackLayout metadataStack = SharedControls.GetStackLayout();
            metadataStack.Spacing = 16;
            metadataStack.Orientation = StackOrientation.Horizontal;

            var starIcon = SharedControls.LoadIconAsImage("\uE93D", SharedStyles.PidgeonGray, 16);
            metadataStack.Children.Add(starIcon);

            var writtenByLabel = SharedControls.GetLabel(writtenBy?.Fullname ?? SharedResource.TextUnknown, NamedSize.Small, 0, SharedStyles.SecondaryTextColor);
            metadataStack.Children.Add(writtenByLabel);

            // This plain, unstyled placeholder is kept only when there is no message; otherwise
            // one of the three branches replaces it.
            var dateAndTimeLabel = new Label { Text = SharedResource.TextInfoMissing };

            if (displayedClientMessage != null)
            {
                // The local date is compared against the local date of the UTC clock, and the
                // time is shown in local time, so "today" and "yesterday" follow the local day.
                if (displayedClientMessage.WrittenAt.ToLocalTime().Date == TimeManager.GetTimeUTC().ToLocalTime().Date)
                    dateAndTimeLabel = SharedControls.GetLabelRight(String.Format("{0} {1}", SharedResource.TextToday, displayedClientMessage.WrittenAt.ToLocalTime().ToString("HH:mm")), NamedSize.Small, 0, SharedStyles.SecondaryTextColor);
                else if (displayedClientMessage.WrittenAt.ToLocalTime().Date == TimeManager.GetTimeUTC().ToLocalTime().AddDays(-1).Date)
                    dateAndTimeLabel = SharedControls.GetLabelRight(String.Format("{0} {1}", SharedResource.TextYesterday, displayedClientMessage.WrittenAt.ToLocalTime().ToString("HH:mm")), NamedSize.Small, 0, SharedStyles.SecondaryTextColor);
                else
                    dateAndTimeLabel = SharedControls.GetLabelRight(displayedClientMessage.WrittenAt.ToLocalTime().ToString("d MMM HH:mm"), NamedSize.Small, 0, SharedStyles.SecondaryTextColor);
            }
            metadataStack.Children.Add(dateAndTimeLabel);

            Label clientMessageLabel = SharedControls.GetLabel(displayedClientMessage?.Message ?? SharedResource.TextInfoMissing, NamedSize.Medium, 0, SharedStyles.PrimaryTextColor);

            messageLayout.Children.Add(metadataStack);
            messageLayout.Children.Add(clientMessageLabel);

            return messageLayout;
        }

        /// <summary>
        /// Marks the displayed message as read. The response is not examined: any completed request
        /// pops the page, and any exception is logged, shown in an error alert, and the page is
        /// popped anyway.
        /// </summary>
        private async void LeaveClientMessageButton_Clicked(object sender, EventArgs e)
        {
            Exception exception = null;
            try
            {
                MarkClientMessageAsReadRequest markClientMessageAsRead = new MarkClientMessageAsReadRequest
                {
                    ClientMessageId = displayedClientMessage?.ObjectId ?? String.Empty,
                    Token = await SharedAppUI.AppToken()
                };

                var response = await VelriVex.AbstractVelriVex.Core.ProcessRequest<MarkClientMessageAsReadRequest, MarkClientMessageAsReadResponse>(markClientMessageAsRead);
                await navigation.PopPage(this);
            }
            catch (TellaRen.Exceptions.TellaRenException cEx)
            {
                Logger.Error(DEBUG_TAG, String.Format("RenritoSharedCoreException during marking ClientMessage as read. Exception: {0}", cEx), cEx);
                exception = cEx;
            }
            catch (Exception ex)
            {
                Logger.Error(DEBUG_TAG, String.Format("Exception during marking ClientMessage as read. Exception: {0}", ex), ex);
                exception = ex;
            }

            if (exception != null)
            {
                await navigation.ShowErrorAlert(exception);
                await navigation.PopPage(this);
            }
        }

        /// <summary>
        /// Deletes the displayed message behind a progress indicator, and every path hides that
        /// indicator. Success pops the page. An offline error leaves the page open behind a retry
        /// popup. Any other error shows an alert and then pops the page.
        /// </summary>
        private async void RemoveClientMessageButton_Clicked(object sender, EventArgs e)
        {
            await navigation.ShowProgress(SharedResource.TextDeletingClientMessage);

            Exception exception = null;
            try
            {
                RemoveClientMessageRequest removeClientMessageRequest = new RemoveClientMessageRequest
                {
                    ClientMessageId = displayedClientMessage?.ObjectId ?? String.Empty,
                    Token = await SharedAppUI.AppToken()
                };
                await VelriVex.AbstractVelriVex.Core.ProcessRequest<RemoveClientMessageRequest, RemoveClientMessageResponse>(removeClientMessageRequest);
            }
            catch (Exception cEx)
            {
                // One catch takes every exception; the log line puts the runtime type name first
                // so each failure kind can be told apart.
                Logger.Error(DEBUG_TAG, String.Format("{0} during remove ClientMessage request. Exception: {1}", cEx.GetType().Name, cEx), cEx);
                exception = cEx;
            }

            if (exception != null)
            {
                // Only a SharedCoreException whose error code is OfflineError goes to the retry
                // popup; all others take the alert path.
                if (exception is SharedCoreException sExc && sExc.GetEnumErrorCode() == SharedCoreErrorCode.OfflineError)
                {
                    DeleteClientMessageErrorPopup errorPopup = new DeleteClientMessageErrorPopup();
                    // The retry handler is attached before the popup is pushed, so the popup's
                    // answer reaches DeleteClientMessageErrorPopup_DoRetry.
                    errorPopup.DoRetry += DeleteClientMessageErrorPopup_DoRetry;
                    await errorPopup.InitializePage();
                    await navigation.PushPopupAsync(errorPopup);
                    await navigation.HideProgress();
                    // The early return skips the final PopPage, so the page is still open if the
                    // user retries.
                    return;
                }
                else
                {
                    await navigation.HideProgress();
                    await navigation.ShowErrorAlert(exception);
                }
            }
            else
                await navigation.HideProgress();

            await navigation.PopPage(this);
        }

        /// <summary>
        /// A true answer reruns the remove handler from the start, with its own progress indicator
        /// and request. A false answer does nothing and leaves the page open.
        /// </summary>
        private void DeleteClientMessageErrorPopup_DoRetry(object sender, bool doRetry)
        {
            if(doRetry)
            {
                // The handler is async void, so this call does not wait for the retry to finish.
                RemoveClientMessageButton_Clicked(this, new EventArgs());
            }
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Must run after the constructor, because it fills messageFrame; each call builds a new
        /// layout and replaces the frame's content.
        /// </summary>
        public override async Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, "Page is initializing");

            StackLayout layout = await GetReadMessageLayout();
            messageFrame.Content = layout;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the page stays until a button
            // handler pops it.
            return true;
        }

        #endregion Public Methods

        #region Private Fields
        /// <summary>
        /// Null when the constructor's index was out of range; every use guards with a null check
        /// or the ?. operator.
        /// </summary>
        private readonly DalviDex.AssistedLiving.Model.ClientMessage displayedClientMessage;
        private readonly Frame messageFrame;
        #endregion Private Fields

        private const String DEBUG_TAG = "ReadClientMessagesPage";
    }
}
