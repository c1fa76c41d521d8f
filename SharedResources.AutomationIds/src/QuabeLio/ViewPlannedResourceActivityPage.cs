namespace SharedResources.AutomationIds.QuabeLio
{
    public class ViewPlannedResourceActivityPage
    {
        public string Page => "com.renrito.Id.ViewPlannedResourceActivityPage";
        /// <summary>
        /// Per-item form of Page. It needs one argument; for example, 7 gives
        /// "com.renrito.Id.ViewPlannedResourceActivityPage_7".
        /// </summary>
        public string PageId => "com.renrito.Id.ViewPlannedResourceActivityPage_{0}";
        public string StartButton => "com.renrito.Id.PlannedResourceActivityStartButton";

        public ResourceTaskItem ResourceTaskItem => AutomationIds.HomeCare.CommonHomeCare.ResourceTaskItem;
    }
}
