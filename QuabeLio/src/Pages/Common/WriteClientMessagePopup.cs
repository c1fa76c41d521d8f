/*
 * Popup in which the user types a message of up to 200 characters for one client id and sends it
 * to the server. GetInformationScreen builds every control once and stores it in a field, and
 * SetUIState switches those same controls between the writing, sending, sent, quota-full and
 * server-failed views. The send handler adds the app token to the request, processes it through
 * the core and, on success, shows the sent view and starts a one-shot two-second timer that closes
 * the popup. On failure it maps two SharedCoreException codes to their own views and otherwise
 * shows an error alert and returns to writing. Tapping the background does not close the popup;
 * only the close and cancel buttons or the timer do.
 */
using System;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls;
using SharedUI.Controls.Buttons;
using SharedUI.Helpers;
using SharedUI.Pages;
using SharedUI.Popup;
using Rg.Plugins.Popup.Interfaces.Animations;
using Xamarin.Forms;
using SharedCore.Exceptions;
using SharedCore.Logging;
using DalviDex.AssistedLiving.Request;
using TellaRen.Exceptions;
using QuabeLio.Appearance;
using AutomationIds = SharedResources.AutomationIds.AutomationIds;

namespace QuabeLio.Pages.Common
{
    class WriteClientMessagePopup : AbstractPopupPage
    {
        private const string DEBUG_TAG = nameof(WriteClientMessagePopup);
        /// <summary>
        /// Client id supplied by the caller and copied into every request sent from this popup.
        /// </summary>
        private readonly string selectedClient;
        /// <summary>
        /// One-shot timer, started only after a successful send, that pops the popup two seconds
        /// later.
        /// </summary>
        private readonly System.Timers.Timer autoCloseTimer;

        /// <summary>
        /// Views SetUIState can show; each case sets the visibility and enabled state of every
        /// control it touches.
        /// </summary>
        private enum WriteMessageUIState
        {
            Writing,
            Sending,
            ServerContactFailed,
            MessagesFull,
            MessageSent,
        };

        private Label headerLabel;
        private CachedImage stateImage;
        private Button sendMessageButton;
        private ImageButton closeButton;
        private Editor messageEntry;
        private Button cancelMessageButton;
        private Frame messageEntryFrame;
        private Label errorLabel;
    
        internal WriteClientMessagePopup(string clientId) : base(AutomationIds.HomeCare.CommonHomeCare.WriteClientMessagePopup.Page)
        {
            selectedClient = clientId;
            // Keeps a tap outside the popup from discarding the typed message or interrupting a
            // send.
            CloseWhenBackgroundIsClicked = false;
            // With AutoReset false the Elapsed handler runs once per Start, so the popup is popped
            // a single time.
            autoCloseTimer = new System.Timers.Timer(2000) { AutoReset = false };
            autoCloseTimer.Elapsed += (sender, e) => { SharedAppUI.Current.NavigationService.PopPopupAsync(true); };
            
            Animation = new UserAnimation();
            
            var informationScreen = GetInformationScreen();
            
            var informationalScreenHolder = SharedControls.GetFrame(informationScreen);
            informationalScreenHolder.BackgroundColor = SharedStyles.BackgroundGrayColor;
            informationalScreenHolder.Margin = SharedStyles.GetThickness32(true, false, true, false);
            informationalScreenHolder.HorizontalOptions = LayoutOptions.FillAndExpand;
            informationalScreenHolder.VerticalOptions = LayoutOptions.Center;

            Content = informationalScreenHolder;
        }
        
        public override Task InitializePage()
        {
            return Task.CompletedTask;
        }

        public override void CleanUpPage()
        {
        }

        protected override async Task OnAppearingAnimationEndAsync()
        {
            await base.OnAppearingAnimationEndAsync();
            // Focus is requested only after the appearing animation has finished, placing the
            // cursor in the editor once the popup is in place.
            messageEntry.Focus();
        }

        /// <summary>
        /// Builds the whole layout and assigns every control field that SetUIState later uses, so
        /// it must run, as it does in the constructor, before any state change or text event.
        /// </summary>
        private Grid GetInformationScreen()
        {
            var resultGrid = SharedControls.GetMainGrid();
            resultGrid.Margin = SharedStyles.GetThickness08(true, true, true, true);
            resultGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            resultGrid.VerticalOptions = LayoutOptions.Center;
            resultGrid.BackgroundColor = SharedStyles.BackgroundGrayColor;

            resultGrid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
            };
            
            // A single star column lets each row stretch across the full width of the popup.
            resultGrid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star)},					
            };
            
            var topRow = SharedControls.GetStackLayout();
            topRow.BackgroundColor = SharedStyles.BackgroundGrayColor;
            topRow.Orientation = StackOrientation.Horizontal;
            
            
            headerLabel = SharedControls.GetLabel(SharedResource.TextWriteClientMessageHeader, NamedSize.Large,
                0, SharedStyles.PrimaryTextColor);
            headerLabel.Margin = new Thickness(8, 8, 8, 8);
            headerLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
            headerLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            headerLabel.VerticalTextAlignment = TextAlignment.Center;
            topRow.Children.Add(headerLabel);
            
            closeButton = new ImageButton();
            closeButton.Source = SharedControls.LoadIconAsSource("\uE911", SharedStyles.PrimaryTextColor, 24);
            closeButton.Margin = new Thickness(8, 8, 8, 8);
            closeButton.BackgroundColor = Color.Transparent;
            closeButton.Clicked += CloseButton_Clicked;
            closeButton.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.WriteClientMessagePopup.CloseEditorButton);
            topRow.Children.Add(closeButton);
            
            
            stateImage = SharedControls.LoadImage(DalviDexImages.PaperPlaneFlying, 116);
            stateImage.HorizontalOptions = LayoutOptions.FillAndExpand;
            stateImage.VerticalOptions = LayoutOptions.FillAndExpand;
            stateImage.Margin = new Thickness(8, 8, 8, 8);
            stateImage.Aspect = Aspect.AspectFill;
            // Hidden until the sent or quota-full view assigns it an image and shows it.
            stateImage.IsVisible = false;
            
            messageEntry = new CustomEditor();
            // The 200-character limit is enforced by the editor itself; the send handler sends the
            // text as it is.
            messageEntry.MaxLength = 200;
            messageEntry.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.WriteClientMessagePopup.Editor);
            messageEntry.BackgroundColor = Color.Transparent;
            messageEntry.TextColor = SharedStyles.PrimaryTextColor;
            // Enables the send button only while the text holds something other than whitespace.
            messageEntry.TextChanged += MessageEntry_TextChanged;
            // The editor grows in height as lines are added instead of scrolling inside a fixed
            // box.
            messageEntry.AutoSize = EditorAutoSizeOption.TextChanges;

            messageEntryFrame = new Frame();
            messageEntryFrame.BorderColor = SharedStyles.JackBlack38;
            messageEntryFrame.Margin = new Thickness(8, 8, 8, 8);
            messageEntryFrame.CornerRadius = 15;
            messageEntryFrame.BackgroundColor = SharedStyles.BackgroundColor;
            messageEntryFrame.HasShadow = false;
            messageEntryFrame.Content = messageEntry;
            
            errorLabel = SharedControls.GetLabel(string.Empty, NamedSize.Medium, 0, SharedStyles.PrimaryTextColor);
            errorLabel.Margin = new Thickness(8, 8, 8, 8);
            errorLabel.IsVisible = false;
            errorLabel.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.WriteClientMessagePopup.ErrorLabel);
           
            // Disabled at start because the editor is empty; MessageEntry_TextChanged enables it
            // once real text is typed.
            sendMessageButton = new RenritoButton()
            {
                Text = SharedResource.TextSendClientMessage,
                TextColor = SharedStyles.PrimaryTextColorLight,
                BackgroundColor = SharedStyles.BackgroundColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsEnabled = false
            };
            sendMessageButton.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.WriteClientMessagePopup.SendClientMessageButton);
            sendMessageButton.Clicked += SendMessageButton_Clicked;

            // Hidden in the writing view; only the quota-full and server-failed views show it,
            // each with its own styling.
            cancelMessageButton = new RenritoButton()
            {
                Text = SharedResource.ButtonClose,
                TextColor = SharedStyles.PrimaryTextColorLight,
                BackgroundColor = SharedStyles.BlueMonday,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderColor = SharedStyles.JackBlack87,
                IsVisible = false
            };
            cancelMessageButton.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.WriteClientMessagePopup.CancelWriteClientMessageButton);
            cancelMessageButton.Clicked += CancelButton_Clicked;



            var buttonRow = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 16,
                Margin = new Thickness(8, 8, 8, 8)
            };
            buttonRow.Children.Add(cancelMessageButton);
            buttonRow.Children.Add(sendMessageButton);
            
            var sendingLabel = SharedControls.GetLabelCenter(SharedResource.TextSendingClientMessage, NamedSize.Medium,
                0, SharedStyles.SecondaryTextColor);
            var activityIndicator = new ActivityIndicator
            {
                Color = SharedStyles.BlueMonday,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 24,
                IsRunning = true
            };

            // Label and spinner that indicate a request is in progress; created hidden.
            var statusRow = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 8, 0, 0),
                Orientation = StackOrientation.Horizontal,
                Children = { sendingLabel, activityIndicator },
                IsVisible = false
            };
            
            resultGrid.Children.Add(topRow, 0, 0);
            resultGrid.Children.Add(stateImage, 0, 1);
            resultGrid.Children.Add(messageEntryFrame, 0, 2);
            resultGrid.Children.Add(errorLabel, 0, 3);
            resultGrid.Children.Add(buttonRow, 0, 4);
            resultGrid.Children.Add(statusRow, 0, 5);

            return resultGrid;
        }
        
        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            SharedAppUI.Current.NavigationService.PopPopupAsync();
        }

        /// <summary>
        /// Whitespace-only text counts as empty, so blank or space-only messages can never be sent.
        /// </summary>
        private void MessageEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                sendMessageButton.BackgroundColor = SharedStyles.BackgroundColor;
                sendMessageButton.IsEnabled = false;
            }
            else
            {
                sendMessageButton.BackgroundColor = SharedStyles.BlueMonday;
                sendMessageButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Used both for the first send and for the Retry button in the server-failed view, which
        /// sends the same text again because the editor keeps it.
        /// </summary>
        private async void SendMessageButton_Clicked(object sender, EventArgs e)
        {
            // Disabling the send button and hiding the close button before awaiting blocks a
            // second send and leaves no button to close the popup while the request runs.
            SetUIState(WriteMessageUIState.Sending);
            
            // Holds the caught exception so the UI reaction can be picked after the catch blocks;
            // it stays null on success, so none of the branches below run.
            Exception ex = null;
            try
            {
                var writeClientMessageRequest = new WriteClientMessageRequest()
                {
                    ClientId = selectedClient,
                    Message = messageEntry.Text
                };
                // The token is fetched per send rather than stored, so each attempt, including a
                // retry, uses the current one.
                writeClientMessageRequest.Token = await SharedAppUI.AppToken();
                await VelriVex.AbstractVelriVex.Core.ProcessRequest<WriteClientMessageRequest, DalviDex.AssistedLiving.Response.WriteClientMessagesResponse>(writeClientMessageRequest);
                SetUIState(WriteMessageUIState.MessageSent);
                // Starting the timer only after the sent view is shown gives the user two seconds
                // to see it before the popup closes.
                autoCloseTimer.Start();
            }
            catch (SharedCoreException sex)
            {
                Logger.Error(DEBUG_TAG, "SharedCoreException when sending ClientMessage. Exception: " + sex.ToString(), sex);
                ex = sex;
            }
            catch (TellaRenException xex)
            {
                Logger.Error(DEBUG_TAG, "TellaRenException when sending ClientMessage. Exception: " + xex.ToString(), xex);
                ex = xex;
            }
            catch (Exception exc)
            {
                Logger.Error(DEBUG_TAG, "Unhandled exception when sending ClientMessage. Exception: " + exc.ToString(), exc);
                ex = exc;
            }
            
            // The cast is null for any exception that is not a SharedCoreException, sending those
            // to the generic alert branch below.
            var sce = ex as SharedCoreException;

            if (sce != null)
            {
                // A failed request moves to the retry view, keeping the typed message visible so
                // it can be resent.
                if (sce.GetEnumErrorCode() == SharedCoreErrorCode.RequestFailed)
                {
                    SetUIState(WriteMessageUIState.ServerContactFailed);
                }
                else if (sce.GetEnumErrorCode() == SharedCoreErrorCode.ClientMessageNoMoreMessageQuotaAvailableInApplication)
                {
                    // With no message quota left a retry is pointless, so this view hides the
                    // editor and send button and leaves only the close button.
                    SetUIState(WriteMessageUIState.MessagesFull);
                }
                else
                {
                    // Any other core error is shown as an alert and the editor is unlocked so the
                    // user can edit and try again.
                    await SharedAppUI.Current.NavigationService.ShowErrorAlert(ex);
                    SetUIState(WriteMessageUIState.Writing);
                }
            }
            else if (ex != null)
            {
                await SharedAppUI.Current.NavigationService.ShowErrorAlert(ex);
                SetUIState(WriteMessageUIState.Writing);
            }
        }

        /// <summary>
        /// Sets each control touched in each case explicitly, so switching between views does not
        /// depend on the previous one, except for controls a case leaves untouched.
        /// </summary>
        private void SetUIState(WriteMessageUIState state)
        {
            switch (state)
            {
                case WriteMessageUIState.Writing:
                    headerLabel.Text = SharedResource.TextWriteClientMessageHeader;
                    closeButton.IsVisible = true;
                    messageEntry.IsEnabled = true;
                    messageEntryFrame.IsVisible = true;
                    sendMessageButton.IsVisible = true;
                    // TextChanged fires only when the text changes, so after an error the enabled
                    // state is recomputed here from the text that remains.
                    sendMessageButton.IsEnabled = !string.IsNullOrWhiteSpace(messageEntry.Text);
                    sendMessageButton.Text = SharedResource.TextSendClientMessage;
                    cancelMessageButton.IsVisible = false;
                    stateImage.IsVisible = false;
                    errorLabel.IsVisible = false;
                    
                    break;
                case WriteMessageUIState.Sending:
                    headerLabel.Text = SharedResource.TextWriteClientMessageHeader;
                    // The send button stays visible but disabled while the request runs.
                    closeButton.IsVisible = false;
                    messageEntry.IsEnabled = false;
                    messageEntryFrame.IsVisible = true;
                    sendMessageButton.IsEnabled = false;
                    sendMessageButton.Text = SharedResource.TextSendClientMessage;
                    cancelMessageButton.IsVisible = false;
                    stateImage.IsVisible = false;
                    errorLabel.IsVisible = false;
                    break;
                // Replaces the editor with a speech-bubble image and description and turns the
                // cancel button into the single primary close button.
                case WriteMessageUIState.MessagesFull:
                    headerLabel.Text = SharedResource.TextWriteClientMessageMaxReachedHeader;
                    closeButton.IsVisible = false;
                    messageEntry.IsEnabled = false;
                    messageEntryFrame.IsVisible = false;
                    sendMessageButton.IsVisible = false;
                    cancelMessageButton.IsVisible = true;
                    cancelMessageButton.BackgroundColor = SharedStyles.BlueMonday;
                    cancelMessageButton.TextColor = SharedStyles.PrimaryTextColorLight;
                    cancelMessageButton.BorderWidth = 0;
                    stateImage.Source = SharedControls.LoadImageSource(DalviDexImages.ColouredSpeechBubbles);
                    stateImage.IsVisible = true;
                    errorLabel.IsVisible = true;
                    errorLabel.Text = SharedResource.TextWriteClientMessageMaxReachedDescription;
                    break;
                // The editor stays visible but locked, and the send button becomes Retry, so only
                // the same message can be resent; the cancel button gets a bordered secondary look
                // beside it.
                case WriteMessageUIState.ServerContactFailed:
                    headerLabel.Text = SharedResource.TextWriteClientMessageServerContactFailedHeader;
                    closeButton.IsVisible = false;
                    messageEntry.IsEnabled = false;
                    messageEntryFrame.IsVisible = true;
                    sendMessageButton.IsEnabled = true;
                    sendMessageButton.Text = SharedResource.TextRetry;
                    cancelMessageButton.IsVisible = true;
                    cancelMessageButton.BackgroundColor = SharedStyles.DirtyWhite;
                    cancelMessageButton.TextColor = SharedStyles.PrimaryTextColor;
                    cancelMessageButton.BorderWidth = 1;
                    stateImage.IsVisible = false;
                    errorLabel.IsVisible = true;
                    errorLabel.Text = SharedResource.TextWriteClientMessageServerContactFailedDescription;
                    break;
                // Everything interactive is hidden; the popup is closed by the auto-close timer
                // started in the send handler.
                case WriteMessageUIState.MessageSent:
                    headerLabel.Text = SharedResource.TextClientMessageSentAndReady;
                    closeButton.IsVisible = false;
                    messageEntry.IsEnabled = false;
                    messageEntryFrame.IsVisible = false;
                    sendMessageButton.IsVisible = false;
                    cancelMessageButton.IsVisible = false;
                    stateImage.Source = SharedControls.LoadImageSource(DalviDexImages.PaperPlaneFlying);
                    stateImage.IsVisible = true;
                    errorLabel.IsVisible = false;
                    break;
            }
        }
        
        private async void CloseButton_Clicked(object sender, EventArgs e)
        {
            await SharedAppUI.Current.NavigationService.PopPopupAsync();
        }
    }
}
