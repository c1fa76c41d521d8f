using System;
using System.Threading.Tasks;
using SharedCore.Helpers;
using SharedResources.AutomationIds;
using SharedUI.Controls.InformationSegments;
using SharedUI.Navigation;
using Xamarin.Forms;

namespace SharedUI.Popup
{
    /// <summary>
    /// A sheet that answers a question: the result of the chosen segment is raised as OnResult,
    /// and the sheet closes when the segment says so. Cancelling, or the sheet going away without
    /// an answer, answers false. OnResult is raised once.
    /// </summary>
    public class ActionsheetQuestionPopupPage : AbstractActionsheetPopupPage<ActionsheetWithResultSegment<bool>>
    {
        private bool hasResult;

        public ActionsheetQuestionPopupPage(INavigationService navigation, string header, View content = null, string customAutomationId = "")
            : base(navigation, header, string.Empty, content, string.IsNullOrWhiteSpace(customAutomationId) ? AutomationIds.Shared.ActionsheetQuestionPopupPage.Page : customAutomationId)
        {
        }

        public event EventHandler<bool> OnResult;

        public override void CleanUpPage()
        {
            base.CleanUpPage();

            this.SetResult(false);
        }

        protected override void OnSegmentAdded(ActionsheetWithResultSegment<bool> segment)
        {
            segment.OnResult += this.Segment_OnResult;
        }

        /// <summary>
        /// A tap does not close the sheet: the segment's result decides (see Segment_OnResult).
        /// </summary>
        protected override Task OnSegmentTapped(ActionsheetWithResultSegment<bool> segment)
        {
            return Task.CompletedTask;
        }

        protected override void OnCanceled()
        {
            this.SetResult(false);
        }

        private void Segment_OnResult(object sender, ActionsheetSegmentResultEventArgs<bool> e)
        {
            this.AnswerAsync(e.Result, e.ShouldPopOnResult).ForgetOrThrow(nameof(this.Segment_OnResult));
        }

        /// <summary>
        /// The answer is taken before the sheet closes, so closing does not answer false instead.
        /// </summary>
        private async Task AnswerAsync(bool result, bool close)
        {
            if (this.hasResult)
            {
                return;
            }

            this.hasResult = true;
            if (close)
            {
                await this.Close();
            }

            this.OnResult?.Invoke(this, result);
        }

        private void SetResult(bool result)
        {
            if (this.hasResult)
            {
                return;
            }

            this.hasResult = true;
            this.OnResult?.Invoke(this, result);
        }
    }
}
