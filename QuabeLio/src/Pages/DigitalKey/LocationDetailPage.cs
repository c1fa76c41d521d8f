/*
 * Shows one location's locks, with the page title bound to the view model's Title. A
 * DeviceControlRepeater lists LocationLocks and forwards its lock and unlock events to
 * LocationDetailViewModel handlers. A schedule notice sits above the repeater, and a manage-locks
 * row below it runs ManageLocksCommand. The repeater is kept in a field so that CleanUpPage can
 * dispose of it after the base cleanup.
 */
using SharedUI;
using SharedCore.Logging;

using SharedUI.Controls;
using SharedUI.Controls.InformationSegments;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using static SharedUI.SharedControls;

using VelriVex;
using VelriVex.Appearance;
using VelriVex.CustomControls;
using VelriVex.CustomControls.Repeaters.DeviceControlRepeater;
using QuabeLio.Viewmodels.DigitalKey;

using Xamarin.Forms;


using Resource = SharedResources.Resources.SharedResource;

namespace QuabeLio.Pages.DigitalKey
{
    internal class LocationDetailPage : AbstractRenritoPage
    {
        #region Constants

        private const string DEBUG_TAG = nameof(LocationDetailPage);

        #endregion

        #region Properties

        public LocationDetailViewModel ViewModel { get; }
        #endregion

        #region Fields

        /// <summary>
        /// This field is held only so that CleanUpPage can reach the repeater created in the
        /// constructor.
        /// </summary>
        private readonly DeviceControlRepeater locationLocksRepeater;

        #endregion

        #region Constructors

        public LocationDetailPage(INavigationService navigation, LocationDetailViewModel viewModel) : base(navigation, viewModel, true, true)
        {
            ViewModel = viewModel;

            // The title is bound rather than set, so it follows the view model's Title once
            // BindingContext is assigned at the end of the constructor.
            SetBinding(TitleProperty, new Binding("Title"));
            
            this.SetAutomationId(SharedResources.AutomationIds.AutomationIds.HomeCare.DigitalKeyManagement.LocationDetailPage.Page);

            IconImageSource = SharedControls.LoadIconAsSource("\uE92C", SharedResources.Styles.SharedStyles.RenritoBlue);

            StackLayout pageLayout = new StackLayout
            {
                Padding = new Thickness(20, 5),
            };

            StackLayout contentLayout = new StackLayout();

            Label locationLocksLabel = SharedControls.GetHeaderLabel(Resource.TextLocationLocks);

            // Both the notice layout and the repeater receive DigitalKeyManager's CurrentWorkspace
            // as it is when this page is built.
            LockAccessDeniedByScheduleLayout lockAccessDeniedByScheduleLayout = new LockAccessDeniedByScheduleLayout(AbstractVelriVex.Core.DigitalKeyManager.CurrentWorkspace);

            locationLocksRepeater = new DeviceControlRepeater(AbstractVelriVex.Core.DigitalKeyManager.CurrentWorkspace, 8);
            // Both handlers are subscribed before ItemsSource is assigned.
            locationLocksRepeater.UnlockEvent += ViewModel.LocationLocksRepeater_UnlockEvent;
            locationLocksRepeater.LockEvent += ViewModel.LocationLocksRepeater_LockEvent;
            locationLocksRepeater.ItemsSource = ViewModel.LocationLocks;

            // default(Color?) passes a null color to the icon loader.
            InformationSegmentWithIcons manageLocksSegment = new InformationSegmentWithIcons(Resource.TextManageLocks, SharedControls.LoadIconAsSource("\uE93A", default(Color?)));
            manageLocksSegment.Command = ViewModel.ManageLocksCommand;

            contentLayout.Children.Add(locationLocksLabel);
            contentLayout.Children.Add(lockAccessDeniedByScheduleLayout);
            contentLayout.Children.Add(locationLocksRepeater);
            contentLayout.Children.Add(SharedControls.GetLineHorizontal());
            contentLayout.Children.Add(manageLocksSegment);

            ScrollView scrollView = new ScrollView()
            {
                Content = contentLayout,
            };

            StackLayout newLayout = new StackLayout();
            newLayout.Children.Add(pageLayout);
            newLayout.Children.Add(scrollView);

            BindingContext = ViewModel;
            Content = newLayout;
        }

        #endregion

        #region AbstractDalviDexPage

        public override System.Threading.Tasks.Task InitializePage()
        {
            // Besides logging, nothing else runs; an already completed task is returned.
            Logger.Info(DEBUG_TAG, "Page is initializing");

            return System.Threading.Tasks.Task.CompletedTask;
        }

        public override void CleanUpPage()
        {
            // The base cleanup runs before the repeater is disposed; the repeater still holds the
            // ViewModel lock and unlock handlers subscribed in the constructor.
            base.CleanUpPage();
            locationLocksRepeater.Dispose();
        }
        #endregion

    }
}
