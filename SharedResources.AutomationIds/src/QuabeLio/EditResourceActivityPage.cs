namespace SharedResources.AutomationIds.QuabeLio
{
    public class EditResourceActivityPage
    {
        public string Page => "com.renrito.Id.EditResourceActivityPage";
        public string EditButton => "com.renrito.Id.EditResourceActivityEditButton";
        public string CloseButton => "com.renrito.Id.EditResourceActivityCloseButton";
        public string RemoveResourceActivityIcon => "com.renrito.Id.RemoveResourceActivityIcon";
        /// <summary>
        /// These two use "com.Renrito" with a capital D. Matching is case-sensitive, so keep the
        /// case exactly.
        /// </summary>
        public string PerformedActivityStartTimePicker => "com.Renrito.Id.PerformedActivityStartTimePicker";
        public string PerformedActivityEndTimePicker => "com.Renrito.Id.PerformedActivityEndTimePicker";

        /// <summary>
        /// Shared with ViewPlannedResourceActivityPage through the HomeCare catalogue.
        /// </summary>
        public ResourceTaskItem ResourceTaskItem => AutomationIds.HomeCare.CommonHomeCare.ResourceTaskItem;
    }
}
