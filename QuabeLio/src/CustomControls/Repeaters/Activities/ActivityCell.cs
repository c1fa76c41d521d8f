/*
 * Builds one list row for an activity item and the value converters that turn the item's state
 * values into icons. The constructor lays out a grid with a state icon, a planned travel time, two
 * text lines, the activity time and two rows of indicator icons. Every value on screen comes
 * through a binding on the cell's BindingContext, so the row only shows data once a context is
 * set. Which indicator icons exist is decided by permission flags read in the constructor.
 * TapObject lets a caller act out a tap, either through the view's tap gesture commands or by
 * calling the parent ListView's ItemTapped handlers.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using SharedResources.AutomationIds;
using SharedUI;
using SharedResources.Styles;
using SharedUI.Helpers;
using SharedUI.Interfaces;
using Xamarin.Forms;
using DalviDex.AssistedLiving.TimeAndAttendance;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using VelriVex.CustomControls.BindingConverters;
using DalviDex.AssistedLiving.DigitalKey;
using DalviDex.AssistedLiving;
using DalviDex.AssistedLiving.PersonalAssistance;
using VelriVex;

namespace QuabeLio.CustomControls.Repeaters.Activities {
    /// <summary>
    /// Keeps no item data in fields: all shown values reach the child views through bindings, and
    /// ITappable gives callers a way to trigger the row's tap in code.
    /// </summary>
    internal class ActivityCell : ViewCell, ITappable {

        /// <summary>
        /// Builds the whole view tree once. Permission checks happen only here, so a cell built
        /// before a permission changes keeps its original set of icons.
        /// </summary>
        public ActivityCell() {

            var cell = new StackLayout {
                Padding = SharedStyles.GetThicknessNone(),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = SharedStyles.BackgroundColor
            };

            // Three rows: row 0 sizes to the travel-time label, and rows 1 and 2 split the rest
            // evenly between the upper line and the lower line or icons.
            var backgroundGrid = SharedControls.GetGrid();
            backgroundGrid.Padding = new Thickness(8);
            backgroundGrid.RowDefinitions = new RowDefinitionCollection {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Star },
                new RowDefinition { Height = GridLength.Star }
            };
            // Column 0 is a fixed 50 units for the state icon, column 1 takes the star width for
            // text, and column 2 is auto-sized for the time and the right-hand icons.
            backgroundGrid.ColumnDefinitions = new ColumnDefinitionCollection {
                new ColumnDefinition { Width = new GridLength(50) },
                new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(3, GridUnitType.Auto) }
            };
            backgroundGrid.ColumnSpacing = 0;
            backgroundGrid.RowSpacing = 0;
            backgroundGrid.BackgroundColor = Color.Transparent;

            // The glyph loaded here is replaced by the bound source once a context is set; when
            // the converter returns null, the image shows nothing.
            var statusIcon = SharedControls.LoadIconAsImage("\uE900", null, 24);
            statusIcon.SetBinding(Image.SourceProperty, new Binding(nameof(ActivityItem.ActivityState),
                    BindingMode.Default, new ActivityStateIconConverter()));

            // The arguments are left, right, top and bottom, so the icon covers column 0 across
            // all three rows.
            backgroundGrid.Children.Add(statusIcon, 0, 1, 0, 3);

            var plannedTime = new Label {
                TextColor = SharedStyles.RenritoBlue,
                FontSize = SharedStyles.GetFontSize(NamedSize.Default, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            plannedTime.Padding = new Thickness(0);
            plannedTime.Margin = new Thickness(0);
            // Both the visibility and the text come from the item, so the top row collapses when
            // PlannedTravelTimeVisible is false.
            plannedTime.SetBinding(VisualElement.IsVisibleProperty, nameof(ActivityItem.PlannedTravelTimeVisible));
            plannedTime.SetBinding(Label.TextProperty, nameof(ActivityItem.PlannedTravelTime));
            // The automation id is built from the item's ActivityId, which gives each row's label
            // an id that UI tests can tell apart.
            plannedTime.SetAutomationBinding(nameof(ActivityItem.ActivityId), AutomationIds.HomeCare.CommonHomeCare.ActivityItem.ClientActivityItemTravelTime);
            backgroundGrid.Children.Add(plannedTime, 1, 2, 0, 1);
            
            var upperLabel = new Label {
                TextColor = SharedStyles.PrimaryTextColor,
                FontSize = SharedStyles.GetFontSize(NamedSize.Default, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            upperLabel.SetBinding(Label.TextProperty, nameof(ActivityItem.UpperTextLine));
            backgroundGrid.Children.Add(upperLabel, 1, 1);

            var lowerLabel = new Label {
                TextColor = SharedStyles.SecondaryTextColor,
                FontSize = SharedStyles.GetFontSize(NamedSize.Default, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            lowerLabel.SetBinding(Label.TextProperty, nameof(ActivityItem.LowerTextLine));
            // This assignment runs after the initializer, so the lower line uses the small named
            // size rather than the default size set above.
            lowerLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            lowerLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(ActivityItem.ShowLowerLine));
            // The lower label and the icon row below are both placed at column 1, row 2. Which one
            // shows depends on the ShowLowerLine and ShowIcons bindings.
            backgroundGrid.Children.Add(lowerLabel, 1, 2);

            var timeLabel = new Label {
                FontSize = SharedStyles.GetFontSize(NamedSize.Default, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                LineBreakMode = LineBreakMode.NoWrap
            };
            timeLabel.SetBinding(Label.TextProperty, nameof(ActivityItem.ActivityTime));
            timeLabel.TextColor = SharedStyles.RenritoBlue;
            timeLabel.SetAutomationBinding(nameof(ActivityItem.ActivityId), AutomationIds.HomeCare.CommonHomeCare.ActivityItem.ClientActivityItemTime);
            backgroundGrid.Children.Add(timeLabel, 2, 1);

            // The row starts hidden so that it stays invisible until a context supplies ShowIcons.
            var iconStackLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false
            };
            iconStackLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(ActivityItem.ShowIcons));
            backgroundGrid.Children.Add(iconStackLayout, 1, 2);

            // The receipt icon is always visible, but ActivityReceiptIconConverter returns null
            // for ReceiptStatus.None, which leaves it empty.
            var receiptIcon = SharedControls.LoadIconAsImage("\uE900", null, 24);
            receiptIcon.IsVisible = true;
            receiptIcon.SetBinding(Image.SourceProperty, new Binding(nameof(ActivityItem.ReceiptState), BindingMode.Default, new ActivityReceiptIconConverter()));
            iconStackLayout.Children.Add(receiptIcon);

            var hasDoubleManningIcon = SharedControls.LoadIconAsImage("\uE94C", null, 24);
            // Each indicator starts hidden and only appears when its bound flag on the item is
            // true.
            hasDoubleManningIcon.IsVisible = false;
            hasDoubleManningIcon.SetBinding(VisualElement.IsVisibleProperty, nameof(ActivityItem.DoubleManning));
            hasDoubleManningIcon.SetAutomationBinding(nameof(ActivityItem.ActivityId), AutomationIds.HomeCare.CommonHomeCare.ActivityItem.ClientActivityItemHasDoubleManning);
            iconStackLayout.Children.Add(hasDoubleManningIcon);

            var hasNotesIcon = SharedControls.LoadIconAsImage("\uE93C", null, 24);
            hasNotesIcon.IsVisible = false;
            hasNotesIcon.SetBinding(VisualElement.IsVisibleProperty, nameof(ActivityItem.HasNotes));
            hasNotesIcon.SetAutomationBinding(nameof(ActivityItem.ActivityId), AutomationIds.HomeCare.CommonHomeCare.ActivityItem.ClientActivityItemHasNotes);
            iconStackLayout.Children.Add(hasNotesIcon);

            var hasSpecifiedTimes = SharedControls.LoadIconAsImage("\uE940", null, 24);
            hasSpecifiedTimes.IsVisible = false;
            hasSpecifiedTimes.SetBinding(VisualElement.IsVisibleProperty, nameof(ActivityItem.HasSpecifiedTimes));
            hasSpecifiedTimes.SetAutomationBinding(nameof(ActivityItem.ActivityId), AutomationIds.HomeCare.CommonHomeCare.ActivityItem.ClientActivityItemHasSpecifiedTimes);
            iconStackLayout.Children.Add(hasSpecifiedTimes);

            var secondColumnStackLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            // Holds the permission-gated icons in column 2, row 2. If none of the three
            // permissions below is on, the layout stays empty.
            backgroundGrid.Children.Add(secondColumnStackLayout, 2, 2);

            // These five icons are created only when digital key management is enabled. Otherwise
            // they never exist in this cell, whatever the item's flags say.
            if (AbstractVelriVex.Core.DigitalKeyManager.Authorization.Permissions.IsDigitalKeyManagementEnabled) {

                var batteryWarningIcon = SharedControls.LoadIconAsImage("\uE90C", SharedStyles.TomatoRed, 24);
                // Visibility and image are bound separately: ShowBatteryStatus decides whether the
                // icon shows, and WorstLockBatteryStatus decides which image the converter picks,
                // with TomatoRed passed as its color.
                batteryWarningIcon.SetBinding(VisualElement.IsVisibleProperty, nameof(ActivityItem.ShowBatteryStatus));
                batteryWarningIcon.SetBinding(Image.SourceProperty,
                        new Binding(nameof(ActivityItem.WorstLockBatteryStatus), BindingMode.Default,
                            new BatteryStatusImageConverter(SharedStyles.TomatoRed)));
                batteryWarningIcon.SetAutomationBinding(nameof(ActivityItem.ActivityId), AutomationIds.HomeCare.CommonHomeCare.ActivityItem.ClientActivityItemBatteryWarning);
                secondColumnStackLayout.Children.Add(batteryWarningIcon);

                var hasLocationIcon = SharedControls.LoadIconAsImage("\uE902", SharedStyles.PidgeonGray, 24);
                hasLocationIcon.SetBinding(VisualElement.IsVisibleProperty, nameof(ActivityItem.HasLocation));
                hasLocationIcon.SetAutomationBinding(nameof(ActivityItem.ActivityId), AutomationIds.HomeCare.CommonHomeCare.ActivityItem.ClientActivityItemHasLocation);
                secondColumnStackLayout.Children.Add(hasLocationIcon);

                var hasLockIcon = SharedControls.LoadIconAsImage("\uE905", SharedStyles.PidgeonGray, 24);
                hasLockIcon.SetBinding(VisualElement.IsVisibleProperty, nameof(ActivityItem.HasLock));
                hasLockIcon.SetAutomationBinding(nameof(ActivityItem.ActivityId), AutomationIds.HomeCare.CommonHomeCare.ActivityItem.ClientActivityItemHasClientLock);
                secondColumnStackLayout.Children.Add(hasLockIcon);

                var hasKeysafeIcon = SharedControls.LoadIconAsImage("\uE903", SharedStyles.PidgeonGray, 24);
                hasKeysafeIcon.SetBinding(VisualElement.IsVisibleProperty, nameof(ActivityItem.HasKeysafe));
                hasKeysafeIcon.SetAutomationBinding(nameof(ActivityItem.ActivityId), AutomationIds.HomeCare.CommonHomeCare.ActivityItem.ClientActivityItemHasClientKeysafe);
                secondColumnStackLayout.Children.Add(hasKeysafeIcon);

                var hasMedicalCabinet = SharedControls.LoadIconAsImage("\uE907", SharedStyles.PidgeonGray, 24);
                hasMedicalCabinet.SetBinding(VisualElement.IsVisibleProperty, nameof(ActivityItem.HasMedicalCabinet));
                hasMedicalCabinet.SetAutomationBinding(nameof(ActivityItem.ActivityId), AutomationIds.HomeCare.CommonHomeCare.ActivityItem.ClientActivityItemHasMedicalCabinet);
                secondColumnStackLayout.Children.Add(hasMedicalCabinet);
            }

            // Time-and-attendance indicators are added after the digital key ones, so when both
            // sets exist they appear in this left-to-right order.
            if (AbstractVelriVex.Core.TimeAndAttendance.Authorization.Permissions.IsTimeAndAttendanceEnabled) {

                var hasNfcIcon = SharedControls.LoadIconAsImage("\uE904", SharedStyles.PidgeonGray, 24);
                hasNfcIcon.SetBinding(VisualElement.IsVisibleProperty, nameof(ActivityItem.HasNfc));
                hasNfcIcon.SetAutomationBinding(nameof(ActivityItem.ActivityId), AutomationIds.HomeCare.CommonHomeCare.ActivityItem.ClientActivityItemHasNfc);
                secondColumnStackLayout.Children.Add(hasNfcIcon);

                var hasBluetoothButtonIcon = SharedControls.LoadIconAsImage("\uE901", SharedStyles.PidgeonGray, 24);
                hasBluetoothButtonIcon.SetBinding(VisualElement.IsVisibleProperty, nameof(ActivityItem.HasBluetoothButton));
                secondColumnStackLayout.Children.Add(hasBluetoothButtonIcon);

                var hasQRCodeIcon = SharedControls.LoadIconAsImage("\uE906", SharedStyles.PidgeonGray, 24);
                hasQRCodeIcon.SetBinding(VisualElement.IsVisibleProperty, nameof(ActivityItem.HasQRCode));
                hasQRCodeIcon.SetAutomationBinding(nameof(ActivityItem.ActivityId), AutomationIds.HomeCare.CommonHomeCare.ActivityItem.ClientActivityItemHasQRCode);
                secondColumnStackLayout.Children.Add(hasQRCodeIcon);
            }

            if (AbstractVelriVex.Core.AssistedLivingManager.Authorization.Permissions.EnableClientMessages) {

                var messagesIcon = SharedControls.LoadIconAsImage("\uE946", SharedStyles.PidgeonGray, 24);
                messagesIcon.SetBinding(VisualElement.IsVisibleProperty, nameof(ActivityItem.HasClientMessages));
                // The visibility follows HasClientMessages, while MessageIconConverter picks the
                // glyph and color from AnyClientMessageUnread.
                messagesIcon.SetBinding(Image.SourceProperty,
                        new Binding(nameof(ActivityItem.AnyClientMessageUnread), BindingMode.Default, new MessageIconConverter()));
                messagesIcon.SetAutomationBinding(nameof(ActivityItem.ActivityId), AutomationIds.HomeCare.CommonHomeCare.ActivityItem.ClientActivityItemHasClientMessages);
                secondColumnStackLayout.Children.Add(messagesIcon);
            }
            cell.Children.Add(backgroundGrid);
            // The cell's View is set only after the tree is complete, and OnBindingContextChanged
            // relies on View not being null.
            View = cell;
            View.SetAutomationBinding(nameof(ActivityItem.TestAutomationId), null);

        }

        /// <summary>
        /// Acts out a user tap. If the root view has gesture recognizers, their commands run. If it
        /// has none, the ItemTapped handlers of the parent ListView are called with this row's item
        /// and its index.
        /// </summary>
        public void TapObject() {
            var gestureRecognizers = View.GestureRecognizers;
            if (gestureRecognizers.Any()) {
                foreach (var gestureRecognizer in gestureRecognizers) {
                    if (gestureRecognizer is TapGestureRecognizer tapGestureRecognizer) {
                        // Each TapGestureRecognizer's command gets the cell's BindingContext,
                        // which is the row's item, as its parameter. Recognizers of other types
                        // are skipped.
                        tapGestureRecognizer.Command.Execute(BindingContext);
                    }
                }
            }
            else {
                // The fallback only applies when the cell's parent is a ListView. For any other
                // parent the call does nothing.
                if (Parent is ListView listView) {
                    // An event can't be raised from outside its class, so its non-public backing
                    // field is read through reflection to get the delegate of current subscribers.
                    var itemTapped = typeof(ListView).GetField("ItemTapped", BindingFlags.Instance | BindingFlags.NonPublic);
                    var multicastDelegate = itemTapped.GetValue(listView) as MulticastDelegate;
                    // The delegate is null when nothing has subscribed to ItemTapped, and then no
                    // handler is called.
                    if (multicastDelegate != null) {
                        // The index is found by reference equality with the context. For example,
                        // with items A, B and C and the context B, the loop stops at 1. If the
                        // item isn't found, the index ends up equal to the item count.
                        int itemPosition = 0;
                        foreach (object s in listView.ItemsSource) {
                            if (s == BindingContext) {
                                break;
                            }

                            itemPosition++;
                        }

                        var listIListenerSubscriptions = multicastDelegate.GetInvocationList();
                        foreach (Delegate listIListenerSubscription in listIListenerSubscriptions) {
                            // The arguments match what ListView passes to ItemTapped: the list as
                            // sender, plus event args with the source, the item and its index. The
                            // return makes the loop stop after calling the first entry in the
                            // invocation list.
                            listIListenerSubscription.Method.Invoke(listIListenerSubscription.Target, new object[] { listView, new ItemTappedEventArgs(listView.ItemsSource, BindingContext, itemPosition) });
                            return;
                        }
                    }
                }
            }
        }

        protected override void OnBindingContextChanged() {
            // Propagate the binding context through the entire cell tree
            View.BindingContext = BindingContext;
            base.OnBindingContextChanged();
        }

        /// <summary>
        /// Forwards the interface member to the cell's own IsEnabled, so code that taps through
        /// ITappable sees the same enabled state as the list.
        /// </summary>
        bool ITappable.IsEnabled
            => IsEnabled;

    }

    /// <summary>
    /// Turns the unread flag into a message icon: blue when unread, gray otherwise.
    /// </summary>
    public class MessageIconConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // A null value gives the same gray glyph as false, so a missing flag looks like "no
            // unread messages".
            if (value == null) {
                return SharedControls.LoadIconAsSource("\uE947", SharedStyles.PidgeonGray, 24);
            }

            // A non-null value is unboxed straight to bool, so the bound property must be a bool.
            bool boolvalue = (bool)value;

            if (boolvalue) {
                return SharedControls.LoadIconAsSource("\uE946", SharedStyles.BlueMonday, 24);
            }

            return SharedControls.LoadIconAsSource("\uE947", SharedStyles.PidgeonGray, 24);
        }

        /// <summary>
        /// Every binding that uses these converters is one-way, so converting back is never
        /// supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Maps an ActivityState to a glyph and color. Each "Reported" state reuses the glyph of its
    /// base state, tinted PayDayGreen.
    /// </summary>
    public class ActivityStateIconConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value == null) {
                return null;
            }

            // The value is cast directly, so the bound property must hold an ActivityState.
            ActivityState activityState = (ActivityState)value;

            if (activityState == ActivityState.Planned) {
                return SharedControls.LoadIconAsSource("\uE910", null, 24);
            }

            if (activityState == ActivityState.Ongoing) {
                return SharedControls.LoadIconAsSource("\uE976", null, 24);
            }

            // For example, OngoingReported gives the same glyph as Ongoing, but in PayDayGreen
            // instead of the default color, which is passed as null.
            if (activityState == ActivityState.OngoingReported) {
                return SharedControls.LoadIconAsSource("\uE976", SharedStyles.PayDayGreen, 24);
            }

            if (activityState == ActivityState.Ended) {
                return SharedControls.LoadIconAsSource("\uE913", null, 24);
            }

            if (activityState == ActivityState.EndedReported) {
                return SharedControls.LoadIconAsSource("\uE913", SharedStyles.PayDayGreen, 24);
            }

            if (activityState == ActivityState.Declined) {
                return SharedControls.LoadIconAsSource("\uE912", null, 24);
            }

            if (activityState == ActivityState.DeclinedReported) {
                return SharedControls.LoadIconAsSource("\uE912", SharedStyles.PayDayGreen, 24);
            }

            // Conflict and ValidationFailure share one glyph and differ only in color:
            // RoadConeOrange for a conflict, TomatoRed for a validation failure.
            if (activityState == ActivityState.Conflict) {
                return SharedControls.LoadIconAsSource("\uE950", SharedStyles.RoadConeOrange, 24);
            }

            if (activityState == ActivityState.ValidationFailure) {
                return SharedControls.LoadIconAsSource("\uE950", SharedStyles.TomatoRed, 24);
            }

            if (activityState == ActivityState.Deleted) {
                return SharedControls.LoadIconAsSource("\uE94B", null, 24);
            }

            // Any state not checked above gives null, so the state image is empty for it.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Maps a ReceiptStatus to the receipt glyph shown in the lower icon row.
    /// </summary>
    public class ActivityReceiptIconConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value == null) {
                return null;
            }

            var reciptType = (ReceiptStatus)value;

            // None gives null rather than an image, so the always-visible receipt image shows
            // nothing for items without a receipt.
            if (reciptType == ReceiptStatus.None) {
                return null;
            }

            if (reciptType == ReceiptStatus.Arrival) {
                return SharedControls.LoadIconAsSource("\uE91C", null, 24);
            }

            if (reciptType == ReceiptStatus.Departure) {
                return SharedControls.LoadIconAsSource("\uE97F", null, 24);
            }

            // All has its own glyph; it isn't drawn as the Arrival and Departure glyphs together.
            if (reciptType == ReceiptStatus.All) {
                return SharedControls.LoadIconAsSource("\uE978", null, 24);
            }

            // Values other than the four checked cases also give an empty image.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
