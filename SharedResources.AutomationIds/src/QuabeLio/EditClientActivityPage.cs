/*
 * Extends BaseClientActivityPage with ids for finishing an edit and for the two performed-time
 * pickers.
 */
namespace SharedResources.AutomationIds.QuabeLio
{
    public class EditClientActivityPage : BaseClientActivityPage
    {
        public string Page { get; } = "com.renrito.Id.EditClientActivityPage";
        public string DoneEditActivityButton { get; } = "com.renrito.Id.EditClientActivityDoneEditActivityButton";
        /// <summary>
        /// These two ids start with com.Renrito, with a capital R, so exact matching must keep that
        /// casing.
        /// </summary>
        public string PerformedActivityStartTimePicker { get; } = "com.Renrito.Id.PerformedActivityStartTimePicker";
        public string PerformedActivityEndTimePicker { get; } = "com.Renrito.Id.PerformedActivityEndTimePicker";
    }
}
