/*
 * Holds fixed ids for the comment editor page: its save, cancel and delete buttons, the text
 * editor and the comment type picker.
 */
namespace SharedResources.AutomationIds.QuabeLio
{
    public class ActivityCommentEditorPage
    {
        public string Page { get; } = "com.renrito.Id.ActivityCommentEditorPage";
        public string SaveCommentButton { get; } = "com.renrito.Id.SaveCommentButton";
        public string CancelCommentButton { get; } = "com.renrito.Id.CancelCommentButton";
        public string DeleteCommentButton { get; } = "com.renrito.Id.DeleteCommentButton";
        public string CommentEditior { get; } = "com.renrito.Id.CommentEditior";
        public string CommentTypePicker { get; } = "com.renrito.Id.CommentTypePicker";
    }
}
