/*
 * Builds one row of a client list: a colored stripe, the client name and a row of feature icons,
 * all bound to properties of a ClientItem. The constructor decides once which icons exist, from
 * the permission flags of the digital key, time and attendance and assisted living modules. Each
 * added icon then shows or hides through its IsVisible binding. The cell copies its binding
 * context onto its View, and both tap paths read the item from there.
 */
using System;
using System.Linq;
using System.Reflection;
using SharedCore.Logging;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Helpers;
using SharedUI.Interfaces;
using static Xamarin.Forms.VisualElement;
using Xamarin.Forms;
using VelriVex.CustomControls.BindingConverters;

namespace VelriVex.CustomControls.Repeaters.ClientsRepeater
{
    public class ClientStandardCell : ViewCell, ITappable
    {
        private const string DEBUG_TAG = nameof(ClientStandardCell);

        public ClientStandardCell()
        {
            // Children run left to right: stripe, name, then icons in the order they are added
            // below; the name label expands, which pushes the icons to the right edge.
            StackLayout _indicatorTextStackLayout = new StackLayout()
            {
                Padding = new Thickness(0, 0, 16, 0),
                Margin = SharedStyles.GetThicknessNone(),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = SharedStyles.BackgroundColor,
                Children =
                {
                    // left line (battery status indicator)
                    SharedControls.GetLineVertical(Color.Transparent, 8)
                        .Bind(BoxView.ColorProperty,
                            nameof(ClientItem.WorstLockBatteryStatus),
                            converter: new BatteryStatusFrameColorConverter()),

                    // text label with client name
                    new Label
                    {
                        Padding = new Thickness(8,0,0, 0),
                        BackgroundColor = Color.Transparent,
                        TextColor = SharedStyles.PrimaryTextColor,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        FontSize = SharedStyles.GetFontSize(NamedSize.Large, typeof(Label)),
                        VerticalTextAlignment = TextAlignment.Center,
                        LineBreakMode = LineBreakMode.TailTruncation
                    }.Bind(Label.TextProperty, nameof(ClientItem.Name))
                }
            };

            // These flags are read only in the constructor, so a later permission change does not
            // add or remove icons on cells already built.
            if (AbstractVelriVex.Core.DigitalKeyManager.Authorization.Permissions.IsDigitalKeyManagementEnabled)
            {
                // One image carries two bindings. ShowBatteryStatus controls whether it is
                // visible, and the converter replaces its source. The converter returns null for
                // any status other than Discharged, Acute or Critical, which leaves a visible
                // image with no source.
                var batteryStatusAlertIcon =
                    SharedControls.LoadIconAsImage("\uE90C", SharedStyles.TomatoRed, 24)
                        .Bind(IsVisibleProperty, nameof(ClientItem.ShowBatteryStatus))
                        .Bind(Image.SourceProperty, nameof(ClientItem.WorstLockBatteryStatus),
                            converter: new BatteryStatusImageConverter(SharedStyles.TomatoRed));
                batteryStatusAlertIcon.SetAutomationBindingWithName("BatteryStatusIconTestAutomationId");

                _indicatorTextStackLayout.Children.Add(batteryStatusAlertIcon);

                // Location
                _indicatorTextStackLayout.Children.Add(
                    SharedControls.LoadIconAsImage("\uE902", SharedStyles.PidgeonGray, 24)
                        .Bind(IsVisibleProperty, nameof(ClientItem.HasLocation)));

                // Lock
                _indicatorTextStackLayout.Children.Add(
                    SharedControls.LoadIconAsImage("\uE905", SharedStyles.PidgeonGray, 24)
                        .Bind(IsVisibleProperty, nameof(ClientItem.HasLock)));

                // Keysafe
                _indicatorTextStackLayout.Children.Add(
                    SharedControls.LoadIconAsImage("\uE903", SharedStyles.PidgeonGray, 24)
                        .Bind(IsVisibleProperty, nameof(ClientItem.HasKeysafe)));

                // Medicine cabinet
                _indicatorTextStackLayout.Children.Add(
                    SharedControls.LoadIconAsImage("\uE907", SharedStyles.PidgeonGray, 24)
                        .Bind(IsVisibleProperty, nameof(ClientItem.HasMedicalCabinet)));
            }

            if (AbstractVelriVex.Core.TimeAndAttendance.Authorization.Permissions.IsTimeAndAttendanceEnabled)
            {

                // NFC
                _indicatorTextStackLayout.Children.Add(
                    SharedControls.LoadIconAsImage("\uE904", SharedStyles.PidgeonGray, 24)
                        .Bind(IsVisibleProperty, nameof(ClientItem.HasNfc)));

                // Time and attendance
                _indicatorTextStackLayout.Children.Add(
                    SharedControls.LoadIconAsImage("\uE901", SharedStyles.PidgeonGray, 24)
                        .Bind(IsVisibleProperty, nameof(ClientItem.HasBluetoothButton)));

                // Have QR code
                _indicatorTextStackLayout.Children.Add(
                    SharedControls.LoadIconAsImage("\uE906", SharedStyles.PidgeonGray, 24)
                        .Bind(IsVisibleProperty, nameof(ClientItem.HasQRCode)));
            }

            // MessageIconConverter replaces this glyph and color with ones chosen from
            // AnyMessageUnread once the binding applies.
            if (AbstractVelriVex.Core.AssistedLivingManager.Authorization.Permissions.EnableClientMessages)
            {

                // Messages
                _indicatorTextStackLayout.Children.Add(SharedControls
                    .LoadIconAsImage("\uE946", SharedStyles.PidgeonGray, 24)
                    .Bind(IsVisibleProperty, nameof(ClientItem.HasMessages))
                    .Bind(Image.SourceProperty, nameof(ClientItem.AnyMessageUnread),
                        converter: new MessageIconConverter()));
            }

            View = _indicatorTextStackLayout;
            View.SetAutomationBindingWithName("TestAutomationId");
        }

        protected override void OnTapped()
        {
            base.OnTapped();
            // Both checks must pass: the View's parent must be a ClientRepeater of this cell type
            // and the context must be a ClientItem. Any other host, such as a plain ListView,
            // reaches the warning below and raises no selection.
            if (View?.Parent is ClientRepeater<ClientStandardCell> clientRepeater &&
                View.BindingContext is ClientItem clientItem)
            {
                clientRepeater.OnItemSelectedEvent(View, clientItem);
                return;
            }

            Logger.Warn(DEBUG_TAG, "OnTapped failed!");
        }

        /// <summary>
        /// Simulates a user tap. If the View has any gesture recognizers, each TapGestureRecognizer
        /// among them runs its Command with the cell's BindingContext. If recognizers exist but
        /// none is a tap recognizer, nothing happens and the ListView path is not tried.
        /// </summary>
        public void TapObject()
        {
            var gestureRecognizers = View.GestureRecognizers;
            bool IsTapGestureRecognizerPresent = gestureRecognizers.Any();

            if (IsTapGestureRecognizerPresent)
            {
                foreach (var gestureRecognizer in gestureRecognizers)
                {
                    if (gestureRecognizer is TapGestureRecognizer tgr)
                    {
                        tgr.Command.Execute(BindingContext);
                    }
                }
            }
            else if (Parent is ListView parent)
            {
                // this only works for ListViews at the moment because repeaters require at least one TapGestureRecognizer on them and it's irrelevant what's inside them
                var itemTappedEvent = typeof(ListView).GetField("ItemTapped", BindingFlags.NonPublic | BindingFlags.Instance);
                
                // Uses reflection to read the private instance field named ItemTapped behind the
                // ListView event. Its value is the subscribed delegate, or null when there are no
                // subscribers, and then no event is raised.
                var itemTappedInvocationList = ((MulticastDelegate)itemTappedEvent.GetValue(parent))?.GetInvocationList();
                if (itemTappedInvocationList != null)
                {
                    // Both sides are typed object, so the loop matches by reference. With
                    // ItemsSource [a, b, c] and BindingContext b it stops at index 1; if the item
                    // is absent, index ends equal to the count, 3 here.
                    var index = 0;
                    foreach (var _ in parent.ItemsSource)
                    {
                        if (_ == BindingContext)
                            break;
                        index++;
                    }

                    // Only the first subscriber is invoked, directly through its MethodInfo with
                    // the ListView as sender, rather than the whole invocation list.
                    var itemTappedHandler = itemTappedInvocationList.FirstOrDefault();
                    itemTappedHandler?.Method.Invoke(itemTappedHandler.Target, new object[]
                    {
                        parent,
                        new ItemTappedEventArgs(
                            parent.ItemsSource,
                            BindingContext,
                            index)
                    });
                }
            }
        }

        protected override void OnBindingContextChanged()
        {
            // Copies the context before the base handler runs, so the stack layout's bindings and
            // the View.BindingContext check in OnTapped see the same ClientItem.
            View.BindingContext = BindingContext;
            base.OnBindingContextChanged();
        }

        /// <summary>
        /// Explicit implementation, so ITappable callers see the cell's own IsEnabled.
        /// </summary>
        bool ITappable.IsEnabled => base.IsEnabled;
    }
}
