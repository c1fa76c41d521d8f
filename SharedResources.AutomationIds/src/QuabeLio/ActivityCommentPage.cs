/*
 * Ids for the comment list page. SavedActivityNote is a template, so
 * string.Format(SavedActivityNote, 1) gives com.renrito.Id.SavedActivityNote_1.
 */
namespace SharedResources.AutomationIds.QuabeLio
{
    public class ActivityCommentPage
    {
        public string Page { get; } = "com.renrito.Id.ActivityCommentPage";
        public string AddCommentButton { get; } = "com.renrito.Id.AddCommentButton";
        public string NoCommentsLayout { get; } = "com.renrito.Id.NoCommentsLayout";
        public string SavedActivityNote { get; } = "com.renrito.Id.SavedActivityNote_{0}";
    }
}
