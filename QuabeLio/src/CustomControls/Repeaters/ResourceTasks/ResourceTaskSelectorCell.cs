/*
 * Renders one ResourceTaskItem as a radio-style row and makes a tap select it exclusively among
 * its siblings. The constructor builds a vertical stack holding a two-column grid of icon and
 * name, followed by a separator. The icon binds IsSelected through the nested converter, which
 * swaps glyph and color. A tap, whether from the gesture recognizer or through
 * ITappable.TapObject, marks the bound item selected and clears IsSelected on every other item in
 * the parent ResourceTaskRepeater whose ObjectId differs. It then has the repeater raise
 * ItemSelected. The cell copies its BindingContext onto the stack so the bindings and the tap
 * handler see the item.
 */
using System;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using QuabeLio.Helpers;
using SharedUI.Controls;
using DalviDex.AssistedLiving.TimeAndAttendance;
using SharedUI.Controls.Repeaters;
using SharedUI;
using SharedUI.Helpers;
using SharedUI.Interfaces;
using SharedResources.Resources;
using SharedResources;
using SharedResources.Styles;
using SharedCore.Logging;
using SharedCore.Model;


namespace QuabeLio.CustomControls.Repeaters.ResourceTasks
{
    /// <summary>
    /// View Cell for a selectable resource task
    /// </summary>
    class ResourceTaskSelectorCell : ViewCell, ITappable
    {
        /// <summary>
        /// The debug tag
        /// </summary>
        const string DEBUG_TAG = "ResourceTaskSelectorCell";

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceTaskSelectorCell"/> class.
        /// View Cell for a listed resource task
        /// </summary>
        public ResourceTaskSelectorCell()
        {
            var mainView = SharedControls.GetStackLayout();
            mainView.Orientation = StackOrientation.Vertical;
            mainView.VerticalOptions = LayoutOptions.Center;

            var cellView = SharedControls.GetGrid();
            cellView.HorizontalOptions = LayoutOptions.StartAndExpand;
            cellView.VerticalOptions = LayoutOptions.Center;
            cellView.Padding = SharedStyles.GetThickness08(true, true, true, true);
            cellView.ColumnSpacing = 0;
            cellView.RowSpacing = 0;
            // One row sized to its content; with GridUnitType.Auto the 100 does not set the
            // height.
            cellView.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength ( 100, GridUnitType.Auto) }
            };
            // The icon column is a fixed 50 units wide; the name column is the only star column,
            // so it takes all remaining width.
            cellView.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength (50, GridUnitType.Absolute)},
                new ColumnDefinition { Width = new GridLength (100, GridUnitType.Star) }
            };

            // Starts with the same glyph the converter uses for the unselected state; the binding
            // below replaces the source with the result for the bound IsSelected value.
            var cellViewImage = SharedControls.LoadIconAsImage("\ue914");
            cellViewImage.VerticalOptions = LayoutOptions.Center;
            cellViewImage.HeightRequest = 32;
            cellViewImage.SetBinding(Image.SourceProperty, new Binding("IsSelected", converter: new ResourceTaskRadioImageConverter()));

            var taskLabel = new Label
            {
                FontSize = SharedStyles.GetFontSize(NamedSize.Default, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            taskLabel.SetBinding(Label.TextProperty, "Name");

            cellView.Children.Add(cellViewImage, 0, 0);
            cellView.Children.Add(taskLabel, 1, 0);

            var separator = SharedControls.GetLineHorizontal();

            separator.VerticalOptions = LayoutOptions.End;

            mainView.Children.Add(cellView);
            mainView.Children.Add(separator);

            // The recognizer is attached to the grid only, so taps on the separator do nothing.
            var tapRecognizer = new Xamarin.Forms.TapGestureRecognizer();
            tapRecognizer.Command = new Xamarin.Forms.Command(TapRecognizer_Tapped);
            cellView.GestureRecognizers.Add(tapRecognizer);

            View = mainView;

            // Binds the grid's automation id to TestAutomationId on the bound item.
            cellView.SetAutomationBinding(path: "TestAutomationId");
        }

        /// <summary>
        /// Taps the recognizer tapped.
        /// </summary>
        internal void TapRecognizer_Tapped()
        {
            // Three checks must pass in turn: the view is the constructor's stack, its context is
            // a ResourceTaskItem, and the stack's parent is a ResourceTaskRepeater of this cell
            // type. If any check fails, nothing changes and a warning is logged.
            if (View is StackLayout slMain)
            {
                if (slMain.BindingContext is ResourceTaskItem BindContext)
                {
                    if (slMain.Parent is ResourceTaskRepeater<ResourceTaskSelectorCell> taskRepeater)
                    {
                        // The tapped item is selected first, then other items are cleared by
                        // ObjectId, so an item sharing the tapped item's ObjectId keeps its state.
                        // For example, with A, B and C and a tap on B, A and C end unselected and
                        // B selected.
                        BindContext.IsSelected = true;
                        foreach (ResourceTaskItem taskItem in taskRepeater.ItemsSource)
                        {
                            if (BindContext.Item.ObjectId != taskItem.Item.ObjectId)
                            {
                                taskItem.IsSelected = false;
                            }
                        }
                        // Raised only after all selection states are updated, so handlers see the
                        // final state; the sender is the stack, not the cell.
                        taskRepeater.OnItemSelectedEvent(slMain, slMain.BindingContext);
                        return;
                    }
                }
            }

            // Reached only when one of the type checks above fails.
            Logger.Warn(DEBUG_TAG, "Failed to tap!");
        }

        /// <summary>
        /// Taps the object.
        /// </summary>
        public void TapObject()
        {
            // Runs the same path as a real tap, so ITappable callers get the same selection and
            // event.
            TapRecognizer_Tapped();
        }

        /// <summary>
        /// Raises the <see cref="E:BindingContextChanged" /> event.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            // The context is copied to the stack before base handling so that the label, icon and
            // automation bindings, and the context check in TapRecognizer_Tapped, resolve against
            // the item.
            View.BindingContext = BindingContext;
            base.OnBindingContextChanged();
        }

        /// <summary>
        /// ITappable reports the cell's own IsEnabled value.
        /// </summary>
        bool ITappable.IsEnabled => base.IsEnabled;

        /// <summary>
        /// Converter to transform a selection state into a radio icon image
        /// </summary>
        public class ResourceTaskRadioImageConverter : IValueConverter
        {
            /// <summary>
            /// Convert Logic
            /// </summary>
            /// <param name="value">Incoming Value</param>
            /// <param name="targetType">Not Used</param>
            /// <param name="parameter">Not Used</param>
            /// <param name="culture">Not Used</param>
            /// <returns>Icon Image</returns>
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // The direct cast throws on null or on a non-bool value. True yields the selected
                // glyph in PayDayGreen; false yields the unselected glyph in PidgeonGray.
                var isSelected = (bool)value;
                if (isSelected)
                {
                    return SharedControls.LoadIconAsSource("\ue913", SharedStyles.PayDayGreen);
                }
                else
                {
                    return SharedControls.LoadIconAsSource("\ue914", SharedStyles.PidgeonGray);
                }
            }

            /// <summary>
            /// Not Implemented backward conversion
            /// </summary>
            /// <param name="value">Not Used</param>
            /// <param name="targetType">Not Used</param>
            /// <param name="parameter">Not Used</param>
            /// <param name="culture">Not Used</param>
            /// <returns></returns>
            /// <exception cref="NotImplementedException"></exception>
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }
    }
}
