/*
 * A view model for a problem-report form. It collects a date, time, category, description, support
 * number and screenshots, and sends them to the core as a ReportProblemRequest. OnPagePushed must
 * run first: it shows the privacy popup and stores the user's answer, which is later copied into
 * the request. Each edit to the form sets changesMade, and ShouldClosePage uses that flag to
 * decide whether to ask before closing. Optional delegates given to the constructor can add extra
 * information and files at send time. Sending shows progress and, on failure, a popup or alert,
 * then closes the modal page.
 */
using SharedCore;
using SharedCore.Device;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Logging.Azure;
using SharedCore.Request;
using SharedCore.Response;
using SharedCore.Settings.Model;
using SharedCore.Time;
using SharedResources;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI.Controls;
using SharedUI.Controls.InformationSegments;
using SharedUI.Controls.Layouts;
using SharedUI.Controls.ViewCells;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Popup;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace SharedUI.ViewModels
{
    public class ReportAProblemViewModel : AbstractRenritoViewModel<Core>
    {
        private const string DEBUG_TAG = nameof(ReportAProblemViewModel);

        /// <summary>
        /// Set by OnPagePushed from the privacy popup's result and sent as the request's
        /// AgreedToPrivacy flag.
        /// </summary>
        bool agreedToPrivacy = false;
        /// <summary>
        /// Becomes true when a property setter actually changes a value or when a screenshot is
        /// added. Nothing in this class sets it back to false. ShouldClosePage reads it.
        /// </summary>
        protected bool changesMade = false;

        /// <summary>
        /// Optional delegates taken from the constructor. When one is non-null, OnSendButtonCommand
        /// awaits it and appends its results to the request.
        /// </summary>
        protected Func<Task<IEnumerable<AdditionalInformation>>> GatherAdditionalInformation;
        protected Func<Task<IEnumerable<AdditionalFile>>> GatherAdditionalFiles;

        /// <summary>
        /// The order matters because CategoryIndex is used as an index into this list to build the
        /// request's Category. Index 0 is the general category.
        /// </summary>
        public List<string> AvailableCategories { get; } = new List<string>()
        {
            SharedResource.TextReportAProblemCategoryGeneral,
            SharedResource.TextReportAProblemCategoryDigitalKey,
            SharedResource.TextReportAProblemCategoryRegistering,
            SharedResource.TextReportAProblemCategoryLogin,
            SharedResource.TextReportAProblemCategoryPlannedWorkshifts,
            SharedResource.TextReportAProblemCategoryQRCodes,
            SharedResource.TextReportAProblemCategoryNfcReading
        };

        public bool AllowChangeCategory
        {
            get;
            protected set;
        } = true;

        /// <summary>
        /// Date and Time both start from the local time at construction. Time keeps only the
        /// time-of-day part.
        /// </summary>
        DateTime date = TimeManager.GetTimeLocal();
        public DateTime Date
        {
            get => date;
            set
            {
                // SetProperty returns true only when the value differs, so assigning the same
                // value again does not mark the form as changed.
                if (SetProperty(ref date, value))
                {
                    changesMade = true;
                }
            }
        }

        TimeSpan time = TimeManager.GetTimeLocal().TimeOfDay;
        public TimeSpan Time
        {
            get => time;
            set
            {
                if (SetProperty(ref time, value))
                {
                    changesMade = true;
                }
            }
        }

        /// <summary>
        /// Defaults to 0, which is the first entry of AvailableCategories. An index outside the
        /// list makes the indexer throw during sending, and the general catch in
        /// OnSendButtonCommand then reports it as an alert.
        /// </summary>
        int categoryIndex;
        public int CategoryIndex
        {
            get => categoryIndex;
            set
            {
                if (SetProperty(ref categoryIndex, value))
                {
                    changesMade = true;
                }
            }
        }

        string problemDescription = string.Empty;
        public string ProblemDescription
        {
            get => problemDescription;
            set
            {
                if (SetProperty(ref problemDescription, value))
                {
                    changesMade = true;

                    // AllowSendReport and the button's look depend on this text, so those computed
                    // properties are raised too, and bindings re-read them.
                    OnPropertyChanged(nameof(AllowSendReport));
                    OnPropertyChanged(nameof(SendButtonBackgroundColor));
                    OnPropertyChanged(nameof(SendButtonTextColor));
                    OnPropertyChanged(nameof(SendButtonBorderWidth));
                }
            }
        }

        string supportnumber = string.Empty;
        public string Supportnumber
        {
            get => supportnumber;
            set
            {
                if (SetProperty(ref supportnumber, value))
                {
                    changesMade = true;

                    OnPropertyChanged(nameof(AllowSendReport));
                    OnPropertyChanged(nameof(SendButtonBackgroundColor));
                    OnPropertyChanged(nameof(SendButtonTextColor));
                    OnPropertyChanged(nameof(SendButtonBorderWidth));
                }
            }
        }

        /// <summary>
        /// Maps Renrito to "Renrito-" and INC to "INC". Any other partner gives an empty string.
        /// </summary>
        public string PartnerText
        {
            get
            {
                if (SelectedPartner == SharedCore.Enums.Partner.Renrito)
                {
                    return "Renrito-";
                }
                else if (SelectedPartner == SharedCore.Enums.Partner.INC)
                {
                    return "INC";
                }

                return string.Empty;
            }
        }

        SharedCore.Enums.Partner selectedPartner;
        public SharedCore.Enums.Partner SelectedPartner
        {
            get => selectedPartner;
            set
            {
                if (SetProperty(ref selectedPartner, value))
                {
                    // PartnerText is computed from SelectedPartner, so it must be raised whenever
                    // the partner changes.
                    OnPropertyChanged(nameof(PartnerText));
                }
            }
        }

        /// <summary>
        /// When false, no field is required: sending is always allowed and the labels drop the
        /// asterisk. Its setter raises no change notification for the properties that depend on it.
        /// </summary>
        public bool HasRequiredEntrys { get; protected set; } = true;

        public string SendButtonText { get; protected set; } = SharedResource.TextReportAProblemSend;

        public bool AllowSendReport
        {
            get
            {
                // With required entries, all three checks must pass, and the support number needs
                // at least five characters. For example, "1234" gives false and "12345" gives
                // true, provided the description is not empty.
                if (HasRequiredEntrys && categoryIndex >= 0 && problemDescription.Length > 0 && supportnumber.Length >= 5)
                {
                    return true;
                }
                else if (!HasRequiredEntrys)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Disabled look: DirtyWhite background, primary text colour and a 1-wide border. Enabled
        /// look: RenritoBlue background, DirtyWhite text and no border.
        /// </summary>
        public Color SendButtonBackgroundColor
        {
            get
            {
                if (!AllowSendReport)
                {
                    return SharedStyles.DirtyWhite;
                }

                return SharedResources.Styles.SharedStyles.RenritoBlue;
            }
        }

        public Color SendButtonTextColor
        {
            get
            {
                if (!AllowSendReport)
                {
                    return SharedStyles.PrimaryTextColor;
                }

                return SharedStyles.DirtyWhite;
            }
        }

        public int SendButtonBorderWidth
        {
            get
            {
                return !AllowSendReport ? 1 : 0;
            }
        }

        /// <summary>
        /// Required fields are marked with a trailing asterisk. This label also adds a colon in
        /// both cases.
        /// </summary>
        public string SupportNumberText
        {
            get
            {
                if (!HasRequiredEntrys)
                {
                    return SharedResource.TextReportAProblemSupportnumber + ":";
                }

                return SharedResource.TextReportAProblemSupportnumber + ": *";
            }
        }

        public string CategoryText
        {
            get
            {
                if (!HasRequiredEntrys)
                {
                    return SharedResource.TextReportAProblemCategory;
                }

                return SharedResource.TextReportAProblemCategory + " *";
            }
        }

        public string ProblemDescriptionText
        {
            get
            {
                if (!HasRequiredEntrys)
                {
                    return SharedResource.TextReportAProblemProblemDescription;
                }

                return SharedResource.TextReportAProblemProblemDescription + " *";
            }
        }

        /// <summary>
        /// Holds each ImageHolder Id at most once, because OnAddScreenshotCommand rejects
        /// duplicates. HasScreenshots is computed, so it is raised by hand after each add or
        /// remove.
        /// </summary>
        public ObservableCollection<ImageHolder> SelectedScreenshots { get; } = new ObservableCollection<ImageHolder>();

        public bool HasScreenshots => SelectedScreenshots.Any();

        public Command AddScreenshotCommand { get; }

        public Command RemoveScreenshotCommand { get; }

        public Command SendButtonCommand { get; }

        /// <summary>
        /// Every command can run only while not busy. The Command callbacks are synchronous, so the
        /// async handlers are started through ForgetOrThrow. RemoveScreenshotCommand gets the
        /// ImageHolder to remove as its command parameter.
        /// </summary>
        public ReportAProblemViewModel(INavigationService navigation, Core core, string coreToken, Func<Task<IEnumerable<AdditionalInformation>>> gatherAdditionalInformation = null, Func<Task<IEnumerable<AdditionalFile>>> gatherAdditionalFiles = null) : base(navigation, core, coreToken)
        {
            GatherAdditionalInformation = gatherAdditionalInformation;
            GatherAdditionalFiles = gatherAdditionalFiles;

            AddScreenshotCommand = new Command(() => OnAddScreenshotCommand().ForgetOrThrow(), () => !IsBusy);
            RemoveScreenshotCommand = new Command(OnRemoveScreenshotCommand, (removedImageHolder) => !IsBusy);
            SendButtonCommand = new Command(() => OnSendButtonCommand().ForgetOrThrow(), () => !IsBusy);
        }

        internal async Task OnPagePushed()
        {
            // Tapping the background cannot close this popup, so the user must either agree or
            // choose the "don't agree" cancel text.
            ActionsheetQuestionPopupPage actionsheetPopup = new ActionsheetQuestionPopupPage(navigation, SharedResource.ReportAProblemPrivacyPrivacyTitle, new PrivacyAgreementLayout())
            {
                CloseWhenBackgroundIsClicked = false,
                CancelText = SharedResource.ReportAProblemPrivacyDontAgree
            };

            actionsheetPopup.AddSegment(new ActionsheetWithResultSegment<bool>(SharedResource.ReportAProblemPrivacyAgree, () => Task.FromResult(true), navigation));

            // Only the agree segment yields true. Any other result pops the modal page, which
            // closes the form.
            agreedToPrivacy = await navigation.PushActionsheetAsync(actionsheetPopup, true);
            if (!agreedToPrivacy)
            {
                await navigation.PopModalAsync();
            }
        }

        /// <summary>
        /// Asks the user only if something was edited. The answer to the question decides whether
        /// the page closes. With no edits it resolves to true at once.
        /// </summary>
        internal Task<bool> ShouldClosePage()
        {
            if (changesMade)
            {
                return navigation.AskQuestion(SharedResource.ReportAProblemUnsavedChangesTitle, string.Empty, null, null, QuestionPopupPage.Buttons.Negative, SharedControls.LoadImageSource(SharedResources.Images.SharedImages.PaperbinHamster), true, -1);
            }

            return Task.FromResult(true);
        }

        private async Task OnAddScreenshotCommand()
        {
            // SelectScreenshot returns null when the user picks nothing, and then nothing else
            // happens.
            ImageHolder imageData = await SelectScreenshot();

            if (imageData is not null)
            {
                // Screenshots are compared by Id. A repeat selection shows an alert and is not
                // added.
                if (!SelectedScreenshots.Any(image => image.Id == imageData.Id))
                {
                    changesMade = true;
                    SelectedScreenshots.Add(imageData);
                    OnPropertyChanged(nameof(HasScreenshots));
                }
                else
                {
                    await navigation.ShowAlert(SharedResource.TextReportAProblemScreenshotAlreadySelected, SharedResource.TextReportAProblemSelectScreenshot, SharedResource.ButtonOk);
                }
            }
        }

        /// <summary>
        /// Parameters that are not an ImageHolder are ignored. HasScreenshots is raised only when
        /// an item was actually removed.
        /// </summary>
        private void OnRemoveScreenshotCommand(object removedImageholder)
        {
            if (removedImageholder is ImageHolder imageHolder)
            {
                if (SelectedScreenshots.Remove(imageHolder))
                {
                    OnPropertyChanged(nameof(HasScreenshots));
                }
            }
        }

        /// <summary>
        /// Builds the request, sends it and closes the form. Any exception is stored and handled in
        /// the finally block, which hides the progress as failed and shows an alert: the specific
        /// error alert for an AbstractException, or a generic message otherwise.
        /// </summary>
        private async Task OnSendButtonCommand()
        {
            Exception occuredWhileSendingException = null;

            try
            {
                await navigation.ShowProgress(SharedResource.TextSendingClientMessage);

                ReportProblemRequest request = new ReportProblemRequest()
                {
                    ProblemDate = Date,
                    ProblemTime = Time,
                    Supportnumber = Supportnumber,
                    ProblemDescription = ProblemDescription,
                    Category = AvailableCategories[categoryIndex],
                    NavigationStack = navigation.CollectNavigationStack(),
                    AgreedToPrivacy = agreedToPrivacy
                };

                // The two gatherers run one after the other, after the base request exists, and
                // their results are appended to it.
                if (GatherAdditionalInformation != null)
                {
                    request.AdditionalInformation.AddRange(await GatherAdditionalInformation());
                }

                if (GatherAdditionalFiles != null)
                {
                    request.AdditionalFiles.AddRange(await GatherAdditionalFiles());
                }

                // Screenshots are sent as raw image bytes, in the order they were selected.
                foreach (ImageHolder screenshot in SelectedScreenshots)
                {
                    request.Screenshots.Add(screenshot.Data);
                }

                ReportProblemResponse response = await core.ProcessRequest<ReportProblemRequest, ReportProblemResponse>(request);

                if (response is not null)
                {
                    // The progress indicator is hidden with the server's success flag. On failure,
                    // the popup is awaited before the page closes, so the form closes whether or
                    // not the report was accepted.
                    await navigation.HideProgress(response.Success);

                    if (!response.Success)
                    {
                        MessagePopupPage popupPage = new MessagePopupPage(SharedResource.TextReportAProblemUnableToSendTitle, SharedResource.TextReportAProblemUnableToSendMessage, SharedResource.ButtonOk, SharedControls.LoadImageSource(SharedResources.Images.SharedImages.Paperplane), SharedResources.AutomationIds.AutomationIds.Shared.ReportProblemPage.UnableToSendReportMessagePopup);
                        await navigation.PushPopupAndWaitForFinish(popupPage, -1);
                    }

                    await navigation.PopModalAsync();
                }
            }
            catch (Exception exc)
            {
                Logger.Error(DEBUG_TAG, $"Unknown Exception when sending problem report, Exception: {exc}", exc);

                occuredWhileSendingException = exc;
            }
            finally
            {
                if (occuredWhileSendingException is not null)
                {
                    await navigation.HideProgress(showSuccess: false);

                    if (occuredWhileSendingException is AbstractException abstractException)
                    {
                        await navigation.ShowErrorAlert(abstractException);
                    }
                    else
                    {
                        await navigation.ShowAlert(SharedResource.TextReportAProblemUnableToCreateAndSend, null, SharedResource.ButtonOk);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the media picker on the main thread and copies the chosen photo fully into memory
        /// before building the ImageHolder. Both streams are disposed when the lambda ends. A
        /// cancelled pick yields null.
        /// </summary>
        private async Task<ImageHolder> SelectScreenshot()
        {
            ImageHolder imageData = await SharedEssentials.GetMainThread.InvokeOnMainThreadAsync(async () =>
            {
                var photo = await SharedEssentials.GetMediaPicker.PickPhotoAsync();

                if (photo is null)
                {
                    return null;
                }

                using var stream = await photo.OpenReadAsync();
                using var memoryStream = new MemoryStream();

                await stream.CopyToAsync(memoryStream);

                return new ImageHolder(memoryStream.ToArray());
            });

           return imageData;
        }
    }
}
