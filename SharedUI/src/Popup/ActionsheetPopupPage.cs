using System.Threading.Tasks;
using SharedResources.AutomationIds;
using SharedUI.Controls.InformationSegments;
using SharedUI.Navigation;

namespace SharedUI.Popup
{
    /// <summary>
    /// A sheet of actions: tapping a segment closes the sheet (unless the segment says otherwise)
    /// and runs the segment's action.
    /// </summary>
    public class ActionsheetPopupPage : AbstractActionsheetPopupPage<ActionsheetSegment>
    {
        public ActionsheetPopupPage(INavigationService navigation, string header, string description = "", string customAutomationId = "")
            : base(navigation, header, description, null, string.IsNullOrWhiteSpace(customAutomationId) ? AutomationIds.Shared.ActionsheetPopupPage.Page : customAutomationId)
        {
        }

        protected override Task OnSegmentTapped(ActionsheetSegment segment)
        {
            return segment.ShouldPopActionsheet ? this.Close() : Task.CompletedTask;
        }
    }
}
