using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI.Controls;
using SharedUI.Controls.InformationSegments;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using Xamarin.Forms;

namespace SharedUI.Popup
{
    /// <summary>
    /// A sheet of choices at the bottom of the screen: a header, an optional description and
    /// content, one segment per choice and a cancel button. Cancelling (the button, or the
    /// background when CloseWhenBackgroundIsClicked) raises Canceling and closes the sheet; what a
    /// tapped segment does to the sheet is up to the subclass.
    /// </summary>
    public abstract class AbstractActionsheetPopupPage<T> : AbstractPopupPage
        where T : ActionsheetSegment
    {
        private const string DEBUG_TAG = "AbstractActionsheetPopupPage";

        protected readonly INavigationService navigation;

        private readonly StackLayout segmentsLayout;

        private readonly RenritoClickableLabel cancelLabel;

        private readonly List<T> segments = new List<T>();

        private readonly Dictionary<T, AsyncEventHandlerHelper.SingleAsyncEventHandler> segmentTappedHandlers = new Dictionary<T, AsyncEventHandlerHelper.SingleAsyncEventHandler>();

        private bool isClosing;

        protected AbstractActionsheetPopupPage(INavigationService navigation, string header, string description, View content, string customAutomationId)
            : base(customAutomationId)
        {
            this.navigation = navigation;

            this.CloseWhenBackgroundIsClicked = true;
            this.Animation = new UserAnimation();

            var layout = SharedControls.GetStackLayout();
            layout.BackgroundColor = SharedStyles.BackgroundColor;

            var headerLabel = SharedControls.GetLabelCenter(header, NamedSize.Medium, 0, SharedStyles.PrimaryTextColor, null, FontAttributes.Bold);
            headerLabel.Margin = SharedStyles.GetThickness16();
            headerLabel.IsVisible = !string.IsNullOrWhiteSpace(header);
            headerLabel.SetAutomationId(AutomationIds.Shared.ActionsheetPopupPage.Header);
            layout.Children.Add(headerLabel);

            var descriptionLabel = SharedControls.GetLabelCenter(description, NamedSize.Small, 0, SharedStyles.SecondaryTextColor);
            descriptionLabel.Margin = SharedStyles.GetThickness16(true, false, true, true);
            descriptionLabel.IsVisible = !string.IsNullOrWhiteSpace(description);
            descriptionLabel.SetAutomationId(AutomationIds.Shared.ActionsheetPopupPage.Description);
            layout.Children.Add(descriptionLabel);

            if (content != null)
            {
                content.Margin = SharedStyles.GetThickness16(true, false, true, true);
                layout.Children.Add(content);
            }

            this.segmentsLayout = SharedControls.GetStackLayout();
            layout.Children.Add(this.segmentsLayout);

            layout.Children.Add(SharedControls.GetLineHorizontal());

            this.cancelLabel = new RenritoClickableLabel(SharedResource.ButtonCancel, SharedStyles.BlueMonday)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Padding = SharedStyles.GetThickness16()
            };
            this.cancelLabel.SetAutomationId(AutomationIds.Shared.ActionsheetPopupPage.Cancel);
            this.cancelLabel.Clicked += this.CancelLabel_Clicked;
            layout.Children.Add(this.cancelLabel);

            var frame = SharedControls.GetFrame(new ScrollView { Content = layout });
            frame.Margin = SharedStyles.GetThickness16();
            frame.HorizontalOptions = LayoutOptions.FillAndExpand;
            frame.VerticalOptions = LayoutOptions.End;

            this.Content = frame;
        }

        /// <summary>
        /// Raised when the sheet is cancelled instead of a segment being chosen.
        /// </summary>
        public event EventHandler Canceling;

        /// <summary>
        /// The number of segments added.
        /// </summary>
        public int Count => this.segments.Count;

        public string CancelText
        {
            get => this.cancelLabel.Text;
            set => this.cancelLabel.Text = value;
        }

        /// <summary>
        /// Adds a choice below the ones added before, separated by a line.
        /// </summary>
        public void AddSegment(T segment)
        {
            if (this.segments.Count > 0)
            {
                this.segmentsLayout.Children.Add(SharedControls.GetLineHorizontal());
            }

            this.segments.Add(segment);
            this.segmentsLayout.Children.Add(segment);

            AsyncEventHandlerHelper.SingleAsyncEventHandler handler = () => this.OnSegmentTapped(segment);
            this.segmentTappedHandlers[segment] = handler;
            segment.OnSegmentTapped += handler;

            this.OnSegmentAdded(segment);
        }

        public override string ToString()
        {
            return $"{this.GetType().Name} ({string.Join(", ", this.segments.ConvertAll(segment => segment.Information.Text))})";
        }

        public override Task InitializePage()
        {
            return Task.CompletedTask;
        }

        public override void CleanUpPage()
        {
            foreach (KeyValuePair<T, AsyncEventHandlerHelper.SingleAsyncEventHandler> segmentHandler in this.segmentTappedHandlers)
            {
                segmentHandler.Key.OnSegmentTapped -= segmentHandler.Value;
            }

            this.segmentTappedHandlers.Clear();
            this.cancelLabel.Clicked -= this.CancelLabel_Clicked;
        }

        /// <summary>
        /// Called for each segment added, after it is shown.
        /// </summary>
        protected virtual void OnSegmentAdded(T segment)
        {
        }

        /// <summary>
        /// Called when a segment is tapped, before the segment runs its command.
        /// </summary>
        protected abstract Task OnSegmentTapped(T segment);

        /// <summary>
        /// Called when the sheet is cancelled, after Canceling was raised.
        /// </summary>
        protected virtual void OnCanceled()
        {
        }

        /// <summary>
        /// Takes this sheet off the popup stack, once.
        /// </summary>
        protected Task Close()
        {
            if (this.isClosing)
            {
                return Task.CompletedTask;
            }

            this.isClosing = true;
            return this.navigation.RemovePopupPageAsync(this);
        }

        protected override bool OnBackgroundClicked()
        {
            if (this.CloseWhenBackgroundIsClicked)
            {
                this.Cancel();
                return false;
            }

            return base.OnBackgroundClicked();
        }

        private void CancelLabel_Clicked()
        {
            this.Cancel();
        }

        private void Cancel()
        {
            Logger.Info(DEBUG_TAG, $"Actionsheet {this} canceled");
            this.Canceling?.Invoke(this, EventArgs.Empty);
            this.OnCanceled();
            this.Close().ForgetOrThrow(nameof(this.Cancel));
        }
    }
}
