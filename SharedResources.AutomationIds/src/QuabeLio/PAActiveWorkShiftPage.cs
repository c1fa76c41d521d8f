/*
 * Ids for the personal assistance active work shift page. It inherits OpenTimesheetsButton from
 * AbstractPAPage.
 */
namespace SharedResources.AutomationIds.QuabeLio
{
    public class PAActiveWorkShiftPage : AbstractPAPage
    {
        public string Page { get; } = "com.renrito.Id.PersonalAssistanceActiveWorkshiftPage";
        public string EndWorkShiftButton { get; } = "com.renrito.Id.EndPersonalAssistanceWorkshiftButton";
        public string CreateBreaksButton { get; } = "com.renrito.Id.CreateBreaksButton";
        /// <summary>
        /// Two-slot template, like DeleteBreakItemButton: string.Format(BreakItem, 1, 2) gives
        /// com.renrito.Id.BreakItem_1-2.
        /// </summary>
        public string BreakItem { get; } = "com.renrito.Id.BreakItem_{0}-{1}";
        public string DeleteBreakItemButton { get; } = "com.renrito.Id.DeleteBreakItemButton_{0}-{1}";
        public string OpenNotesButton { get; } = "com.renrito.Id.OpenNotesButton";
        public string ActiveNoteItem { get; } = "com.renrito.Id.ActiveNoteItem";
        public string LogoutButton { get; } = "com.renrito.Id.PALogoutButton";
        /// <summary>
        /// The property name says Switch, but the value ends in NightWatchToggle; lookups must use
        /// the value.
        /// </summary>
        public string NightWatchSwitch { get; } = "com.renrito.Id.NightWatchToggle";
    }
}
