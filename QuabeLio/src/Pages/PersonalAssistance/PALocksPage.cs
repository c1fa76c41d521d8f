/*
 * Builds a page that lists a client's locks in four sections: client locks, key safes, medicine
 * cabinets and location locks. Each section is a header label plus a repeater, both bound to a
 * collection and a Show flag on LockViewModel. Lock and unlock events from the repeaters, and
 * arrival and departure events from two of them, go to handler methods on that view model. An
 * empty-state block and a manage-locks button are bound to ShowEmptyState and sit below the
 * sections. The page view model goes to the base class and supplies the title and first name,
 * while all bindings resolve against the lock view model.
 */
using System.Threading.Tasks;
using FFImageLoading.Forms;
using SharedCore.Logging;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls;
using SharedUI.Controls.InformationSegments;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.ValueConveters;
using static VelriVex.AbstractVelriVex;
using VelriVex.Appearance;
using VelriVex.CustomControls;
using VelriVex.CustomControls.Repeaters.DeviceControlRepeater;
using QuabeLio.Viewmodels.Common;
using QuabeLio.Viewmodels.PersonalAssistance;
using Xamarin.Forms;

namespace QuabeLio.Pages.PersonalAssistance
{
    internal class PALocksPage : AbstractPAPage
    {
        private const string DEBUG_TAG = "PALocksPage";
        /// <summary>
        /// Stored as the base PAViewModel type, although the constructor receives a
        /// PALocksViewModel.
        /// </summary>
        private readonly PAViewModel pALocksViewModel;
        private readonly LockViewModel lockViewModel;

        public PALocksPage(INavigationService navigation,
            PALocksViewModel pALocksViewModel, LockViewModel lockViewModel) 
            : base(navigation, pALocksViewModel)
        {
            this.pALocksViewModel = pALocksViewModel;
            this.lockViewModel = lockViewModel;

            PageTitle = pALocksViewModel.Title;
            this.SetAutomationId(AutomationIds.HomeCare.PersonalAssistance.PALocksPage.Page);

            // The focused and unfocused tab icons use the same glyph at size 24 and differ only in
            // colour.
            FocusedIconImageSource = SharedControls.LoadIconAsSource("\ue905",
                SharedStyles.RenritoBlue, 24);
            UnfocusedIconImageSource = SharedControls.LoadIconAsSource("\ue905",
                SharedStyles.PidgeonGray, 24);

            var layout = SharedControls.GetMainLayout();
            layout.VerticalOptions = LayoutOptions.Start;

            // Built from the current workspace of the digital key manager and placed above every
            // lock section, at the top of the main layout.
            LockAccessDeniedByScheduleLayout accessDeniedLayout = new(VelriVex.AbstractVelriVex.Core.DigitalKeyManager.CurrentWorkspace);

            Label clientTitle = SharedControls.GetHeaderLabel(SharedResource.TextClientLock.ToUpper());
            // The header and its repeater bind IsVisible to the same flag, so a section shows or
            // hides as a whole.
            clientTitle.SetBinding(IsVisibleProperty, nameof(LockViewModel.ShowClientLocks));

            DeviceControlRepeater clientLocksListView = new(VelriVex.AbstractVelriVex.Core.DigitalKeyManager.CurrentWorkspace, 8);
            clientLocksListView.SetBinding(DeviceControlRepeater.ItemsSourceProperty, nameof(LockViewModel.ClientLocks));
            clientLocksListView.SetBinding(IsVisibleProperty, nameof(LockViewModel.ShowClientLocks));
            // Client locks forward all four repeater events: unlock, lock, arrival and departure.
            clientLocksListView.UnlockEvent += lockViewModel.ClientLocksRepeater_UnlockEvent;
            clientLocksListView.LockEvent += lockViewModel.ClientLocksRepeater_LockEvent;
            clientLocksListView.ArrivalEvent += lockViewModel.ClientLocksRepeater_ArrivalEvent;
            clientLocksListView.DepartureEvent += lockViewModel.ClientLocksRepeater_DepartureEvent;

            Label keysafeTitle = SharedControls.GetHeaderLabel(SharedResource.TextKeySafe.ToUpper());
            keysafeTitle.SetBinding(IsVisibleProperty, nameof(LockViewModel.ShowKeysafes));

            DeviceControlRepeater keysafeLocksListView = new(VelriVex.AbstractVelriVex.Core.DigitalKeyManager.CurrentWorkspace, 8);
            keysafeLocksListView.SetBinding(DeviceControlRepeater.ItemsSourceProperty, nameof(LockViewModel.Keysafes));
            keysafeLocksListView.SetBinding(IsVisibleProperty, nameof(LockViewModel.ShowKeysafes));
            // Key safes reuse the client-lock handlers rather than having handlers of their own,
            // so key safe actions follow the same view-model path as client locks.
            keysafeLocksListView.UnlockEvent += lockViewModel.ClientLocksRepeater_UnlockEvent;
            keysafeLocksListView.LockEvent += lockViewModel.ClientLocksRepeater_LockEvent;
            keysafeLocksListView.DepartureEvent += lockViewModel.ClientLocksRepeater_DepartureEvent;
            keysafeLocksListView.ArrivalEvent += lockViewModel.ClientLocksRepeater_ArrivalEvent;

            Label medicineCabinetTitle = SharedControls.GetHeaderLabel(SharedResource.TextMedicineCabinets.ToUpper());
            medicineCabinetTitle.SetBinding(IsVisibleProperty, nameof(LockViewModel.ShowMedicineCabinets));

            DeviceControlRepeater medicineCabinetsRepeater = new(VelriVex.AbstractVelriVex.Core.DigitalKeyManager.CurrentWorkspace, 8);
            medicineCabinetsRepeater.SetBinding(DeviceControlRepeater.ItemsSourceProperty, nameof(LockViewModel.MedicineCabinets));
            medicineCabinetsRepeater.SetBinding(IsVisibleProperty, nameof(LockViewModel.ShowMedicineCabinets));
            // Medicine cabinets wire only unlock and lock, so arrival and departure events from
            // this repeater reach no handler.
            medicineCabinetsRepeater.UnlockEvent += lockViewModel.ClientLocksRepeater_UnlockEvent;
            medicineCabinetsRepeater.LockEvent += lockViewModel.ClientLocksRepeater_LockEvent;

            Label locationLockTitle = SharedControls.GetHeaderLabel(SharedResource.TextClientPlaceLock.ToUpper());
            locationLockTitle.SetBinding(IsVisibleProperty, nameof(LockViewModel.ShowLocationLocks));

            DeviceControlRepeater placeLocksListView = new(VelriVex.AbstractVelriVex.Core.DigitalKeyManager.CurrentWorkspace, 8);
            placeLocksListView.SetBinding(DeviceControlRepeater.ItemsSourceProperty, nameof(LockViewModel.LocationLocks));
            placeLocksListView.SetBinding(IsVisibleProperty, nameof(LockViewModel.ShowLocationLocks));
            // Location locks use the separate ClientLocations handlers and, like medicine
            // cabinets, wire only unlock and lock.
            placeLocksListView.UnlockEvent += lockViewModel.ClientLocationsRepeater_UnlockEvent;
            placeLocksListView.LockEvent += lockViewModel.ClientLocationsRepeater_LockEvent;

            // The order in which children are added is the top-to-bottom display order: the
            // access-denied notice, then each header followed by its repeater.
            layout.Children.Add(accessDeniedLayout);
            layout.Children.Add(clientTitle);
            layout.Children.Add(clientLocksListView);
            layout.Children.Add(keysafeTitle);
            layout.Children.Add(keysafeLocksListView);
            layout.Children.Add(medicineCabinetTitle);
            layout.Children.Add(medicineCabinetsRepeater);
            layout.Children.Add(locationLockTitle);
            layout.Children.Add(placeLocksListView);

            StackLayout emptyLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };

            emptyLayout.SetAutomationId(AutomationIds.HomeCare.DigitalKeyManagement.ClientDetailPage.NoClientDeviceLayout);
            emptyLayout.SetBinding(IsVisibleProperty, nameof(LockViewModel.ShowEmptyState));
            // Sets the binding context directly on this block rather than waiting for it to be
            // inherited from the page at the end of the constructor.
            emptyLayout.BindingContext = lockViewModel;

            CachedImage image = SharedControls.LoadImage(DalviDexSharedImages.NoDevicesImage, 0, 0);
            image.Margin = new Thickness(56, 0, 56, 0);

            // The text is the first name, a space, then the resource sentence; the trailing empty
            // interpolation adds nothing.
            Label emptyLabel = SharedControls.GetLabelCenter($"{pALocksViewModel.Firstname} " +
                $"{SharedResource.TextClientDoesNotHaveAnyDevices}" +
                $"", NamedSize.Medium, 0, SharedStyles.BlueMonday,
                null, FontAttributes.Bold);

            emptyLayout.Children.Add(image);
            emptyLayout.Children.Add(emptyLabel);

            var manageLocksButtonLayout = SharedControls.GetStackLayout();
            manageLocksButtonLayout.Orientation = StackOrientation.Vertical;
            manageLocksButtonLayout.HorizontalOptions = LayoutOptions.FillAndExpand;

            // Binds to the same ShowEmptyState flag as emptyLayout, but through NotValueConverter
            // rather than directly.
            manageLocksButtonLayout.SetBinding(IsVisibleProperty, nameof(LockViewModel.ShowEmptyState), 
                converter: new NotValueConverter());

            InformationSegmentWithIcons manageLocksLayout = new InformationSegmentWithIcons(
                SharedResource.TextManageLocks,
                SharedControls.LoadIconAsSource("\ue955", null, 24),
                null);

            manageLocksLayout.SetAutomationId(AutomationIds.HomeCare.DigitalKeyManagement.ClientDetailPage.ManageLocksButton);
            // Tapping the segment runs ManageLocksCommand on the lock view model.
            manageLocksLayout.Command = lockViewModel.ManageLocksCommand;
            // A spacer in the background grey colour sits above the manage-locks segment, so the
            // segment appears below a gap.
            manageLocksButtonLayout.Children.Add(SharedControls.GetSpacer(SharedStyles.BackgroundGrayColor, 24));
            manageLocksButtonLayout.Children.Add(manageLocksLayout);

            // The three blocks are stacked inside one ScrollView in this order: the lock sections,
            // the empty state, then the manage button. Long lists can therefore scroll.
            ScrollView view = new()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        layout,
                        emptyLayout,
                        manageLocksButtonLayout
                    }
                }
            };

            // TopLayout comes from the base page; the scroll view is added as its content area.
            TopLayout.Children.Add(view);
            // Set last; every IsVisible and ItemsSource binding above is written against
            // LockViewModel property names and resolves once this context is inherited.
            BindingContext = lockViewModel;

        }

        /// <summary>
        /// Only logs and returns an already-completed task, so any caller awaiting initialisation
        /// carries on at once; no data loading happens here.
        /// </summary>
        public override Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, "Initializing page", "InitializePage");
            return Task.CompletedTask;
        }
    }
}
