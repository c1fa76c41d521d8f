/*
 * Aggregates one instance of each time-and-attendance page id class. Each is created when
 * TimeAndAttendance is constructed and returned unchanged by its getter. BaseClientActivityPage is
 * exposed directly and also through the two pages that derive from it. These three are separate
 * objects that hold the same inherited strings.
 */
namespace SharedResources.AutomationIds.QuabeLio
{
    public class TimeAndAttendance
    {
        public ActiveClientActivityPage ActiveClientActivityPage { get; } = new ActiveClientActivityPage();
        public ActiveResourceActivityPage ActiveResourceActivityPage { get; } = new ActiveResourceActivityPage();
        public ActiveWorkshiftPage ActiveWorkshiftPage { get; } = new ActiveWorkshiftPage();
        public ActivityCommentEditorPage ActivityCommentEditorPage { get; } = new ActivityCommentEditorPage();
        public ActivityCommentPage ActivityCommentPage { get; } = new ActivityCommentPage();
        public BaseClientActivityPage BaseClientActivityPage { get; } = new BaseClientActivityPage();
        /// <summary>
        /// DoneClientActivityPage gets OpenClientDetailButton by reading
        /// AutomationIds.HomeCare.TimeAndAttendance.ViewPlannedClientActivityPage, not through this
        /// object's ViewPlannedClientActivityPage property.
        /// </summary>
        public DoneClientActivityPage DoneClientActivityPage { get; } = new DoneClientActivityPage();
        public EditClientActivityPage EditClientActivityPage { get; } = new EditClientActivityPage();
        public EditResourceActivityPage EditResourceActivityPage { get; } = new EditResourceActivityPage();
        public SpecifiedTimePage SpecifiedTimePage { get; } = new SpecifiedTimePage();
        public ViewFuturePlannedClientActivitiesPage ViewFuturePlannedClientActivitiesPage { get; } = new ViewFuturePlannedClientActivitiesPage();
        public ViewPerformedWorkshiftPage ViewPerformedWorkshiftPage { get; } = new ViewPerformedWorkshiftPage();
        public ViewPlannedClientActivityPage ViewPlannedClientActivityPage { get; } = new ViewPlannedClientActivityPage();
        public ViewPlannedResourceActivityPage ViewPlannedResourceActivityPage { get; } = new ViewPlannedResourceActivityPage();
        public ViewPlannedWorkshiftPage ViewPlannedWorkshiftPage { get; } = new ViewPlannedWorkshiftPage();
        public WorkshiftSelectorPage WorkshiftSelectorPage { get; } = new WorkshiftSelectorPage();
    }
}
