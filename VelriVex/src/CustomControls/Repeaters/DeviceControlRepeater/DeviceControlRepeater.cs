using System;
using System.Linq;
using DalviDex.AssistedLiving.DigitalKey.Workspace;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using SharedResources.Styles;

namespace VelriVex.CustomControls.Repeaters.DeviceControlRepeater
{
#pragma warning disable ClassMustBeInstantiated
	/// <summary>
	/// Repeater that builds one DeviceControlCell per DeviceControlItem; the constructor subscribes
	/// to the workspace manager, so Dispose must be called to drop that subscription.
	/// </summary>
	public class DeviceControlRepeater : SharedUI.Controls.Repeaters.RenritoRepeater<DeviceControlCell, DeviceControlItem>, IDisposable
#pragma warning restore ClassMustBeInstantiated
    {
        /// <summary>
        /// Each of the four events re-raises a cell action with the item and its position in
        /// ItemsSource; the group argument is always null.
        /// </summary>
        public event EventHandler<ItemTappedEventArgs> UnlockEvent;
        public event EventHandler<ItemTappedEventArgs> LockEvent;
        public event EventHandler<ItemTappedEventArgs> ArrivalEvent;
        public event EventHandler<ItemTappedEventArgs> DepartureEvent;

        readonly WorkspaceManager workspaceManager;
        public DeviceControlRepeater(WorkspaceManager workspaceManager, int itemSpacing) : base(itemSpacing)
        {
            this.workspaceManager = workspaceManager;

            BackgroundColor = SharedStyles.BackgroundGrayColor;

            // From here the workspace manager holds a reference to this repeater through the
            // handler until Dispose removes it.
            workspaceManager.LockAccessScheduleStateChanged += ActiveWorkspace_LockAccessScheduleStateChanged;
        }

        void ActiveWorkspace_LockAccessScheduleStateChanged(object sender, DalviDex.AssistedLiving.DigitalKey.Model.LockAccessScheduleState e)
        {
            // Runs on every schedule change, and each item refreshes itself; a null ItemsSource at
            // that moment means there is nothing to refresh, as in MultipleItems.
            if (ItemsSource == null)
                return;
            foreach (var item in ItemsSource)
            {
                item.OnLockAccessScheduleStateChanged();
            }
        }

        internal bool MultipleItems
        {
            get
            {
                // Count() walks the whole source, and the result is true only for two or more
                // items, so a null source, zero items or one item all give false.
                return ItemsSource != null && ItemsSource.Count() > 1 ? true : false;
            }
        }

        internal void OnUnlockEvent(object sender, DeviceControlItem item)
        {
            // The index comes from copying ItemsSource to a list and calling IndexOf, which uses
            // Equals: with items A, B, C a tap on B gives 1, a duplicate gives its first position,
            // and an item not in the source gives -1; a null ItemsSource makes ToList throw.
            UnlockEvent?.Invoke(sender, new ItemTappedEventArgs(null, item, ItemsSource.ToList().IndexOf(item)));
        }
        internal void OnLockEvent(object sender, DeviceControlItem item)
        {
            LockEvent?.Invoke(sender, new ItemTappedEventArgs(null, item, ItemsSource.ToList().IndexOf(item)));
        }
        internal void OnArrivalEvent(object sender, DeviceControlItem item)
        {
            ArrivalEvent?.Invoke(sender, new ItemTappedEventArgs(null, item, ItemsSource.ToList().IndexOf(item)));
        }
        internal void OnDepartureEvent(object sender, DeviceControlItem item)
        {
            DepartureEvent?.Invoke(sender, new ItemTappedEventArgs(null, item, ItemsSource.ToList().IndexOf(item)));
        }

        /// <summary>
        /// Only the schedule handler is detached; items and event subscribers are left as they are.
        /// </summary>
        public void Dispose()
        {
            workspaceManager.LockAccessScheduleStateChanged -= ActiveWorkspace_LockAccessScheduleStateChanged;
        }
    }
}
