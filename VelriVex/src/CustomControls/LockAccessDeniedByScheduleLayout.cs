/*
 * Builds a gray banner with a padlock icon and wrapping white text that reports when a schedule
 * denies lock access. It starts hidden. If the workspace manager has active schedules at
 * construction, the banner binds its visibility to AccessIsDenied and its text to
 * AccessDeniedReason on that object; otherwise it stays hidden with empty text.
 */
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Workspace;
using SharedResources.AutomationIds;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Helpers;
using Xamarin.Forms;
using SharedCore.Helpers;

namespace VelriVex.CustomControls
{
    public class LockAccessDeniedByScheduleLayout : StackLayout
    {
        public LockAccessDeniedByScheduleLayout( WorkspaceManager workspaceManager)
        {
            BackgroundColor = SharedStyles.PidgeonGray;
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Padding = SharedStyles.GetThickness08();
            // Hidden by default, so the banner appears only once the schedule binding reports a
            // denial.
            IsVisible = false;
            this.SetAutomationId(AutomationIds.DalviDexShared.LockAccessDeniedByScheduleLayout.Layout);

            var textLabel = SharedControls.GetLabel(text: string.Empty, fontSize: NamedSize.Medium, textColor: SharedStyles.SnowWhite);
            textLabel.LineBreakMode = LineBreakMode.WordWrap;

            var imagePadLock = SharedControls.LoadIconAsImage("\uE950", SharedStyles.SnowWhite, 24);
            imagePadLock.VerticalOptions = LayoutOptions.Center;

            Children.Add(imagePadLock);
            Children.Add(textLabel);

            // The evaluation is started without being awaited, so the bound values may update
            // after the constructor returns.
            workspaceManager.EvaluateLockAccessSchedule(workspaceManager.ActiveLockAccessSchedules)
                .ForgetOrThrow();

            // Only the value at construction time counts; if it is null, no bindings are made.
            if(workspaceManager.ActiveLockAccessSchedules != null)
            {
                SetBinding(IsVisibleProperty, new Binding(nameof(LockAccessSchedule.AccessIsDenied)));
                textLabel.SetBinding(Label.TextProperty, new Binding(nameof(LockAccessSchedule.AccessDeniedReason)));
                // Set after both bindings so they resolve together against the schedules object.
                BindingContext = workspaceManager.ActiveLockAccessSchedules;                
            }
        }
    }
}
