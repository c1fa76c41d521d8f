/*
 * Renders one row of a single-choice client list: a radio icon and a name, both bound to a
 * ClientItem binding context. The nested converter turns the item's IsSelected flag into a
 * selected or unselected radio icon. A tap, or a call to TapObject, marks this item selected,
 * clears IsSelected on every other item in the parent ClientRepeater's ItemsSource, and then
 * raises that repeater's ItemSelected event. This works only when the binding context is a
 * ClientItem and the layout's parent is a ClientRepeater<ClientSelectorCell>.
 */
using Xamarin.Forms;
using System;

namespace VelriVex.CustomControls.Repeaters.ClientsRepeater
{
    using SharedUI;
    using SharedUI.Interfaces;
    using SharedUI.Helpers;
    using SharedResources.Styles;
    using SharedCore.Logging;

    /// <summary>
    /// Single repeater entry
    /// </summary>
    public class ClientSelectorCell: ViewCell, ITappable
    {
        /// <summary>
        /// Tag used when logging a warning after a tap that could not be handled.
        /// </summary>
        private const string DEBUG_TAG = "ClientSelectorCell";
        
        /// <summary>
        /// converter for various icon images
        /// </summary>
        public class ClientRadioImageConverter : IValueConverter
        {
            /// <summary>
            /// see the interface
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // The bound value must be a boxed bool; unboxing null throws a
                // NullReferenceException, and any other type throws an InvalidCastException.
                var selected = (bool) value;
                if (selected)
                    return SharedControls.LoadIconAsSource(Icons.RadioSelectedIcon, SharedStyles.PayDayGreen, 24);
                else
                    return SharedControls.LoadIconAsSource(Icons.RadioIcon, SharedStyles.PidgeonGray, 24);
            }

            /// <summary>
            /// see the interface
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // The binding is one-way from IsSelected to the icon, so converting back is
                // refused.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// constructor
        /// </summary>
        public ClientSelectorCell()
        {
            var stack = SharedControls.GetStackLayout();
            stack.Orientation = StackOrientation.Vertical;
            stack.VerticalOptions = LayoutOptions.Center;

            var grid = SharedControls.GetGrid();
            grid.HorizontalOptions = LayoutOptions.StartAndExpand;
            grid.VerticalOptions = LayoutOptions.Center;
            grid.Padding = SharedStyles.GetThickness08();
            grid.ColumnSpacing = 0;
            grid.RowSpacing = 0;
            grid.RowDefinitions = new RowDefinitionCollection
            {            
                new RowDefinition { Height = new GridLength (100, GridUnitType.Auto) }
            };
            // Column 0 is a fixed 50 units wide for the icon, and column 1 is the only star
            // column, so it takes all the remaining width.
            grid.ColumnDefinitions = new ColumnDefinitionCollection
            {            
                new ColumnDefinition { Width = new GridLength (50) },
                new ColumnDefinition { Width = new GridLength (100, GridUnitType.Star) }
            };
            //Image
            var image = SharedControls.LoadIconAsImage(Icons.RadioIcon, null, 24);
            image.VerticalOptions = LayoutOptions.Center;
            image.HeightRequest = 32;
            // The icon follows the item's IsSelected flag: true gives the green selected radio and
            // false gives the gray empty one.
            image.SetBinding(Image.SourceProperty, new Binding("IsSelected", converter: new ClientRadioImageConverter()));
            
            // Text layout
            var label =  new Label
            {
                FontSize = SharedStyles.GetFontSize(),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            label.SetBinding(Label.TextProperty, "Name");

            //Set to grid
            grid.Children.Add(image, 0, 0);
            grid.Children.Add(label, 1, 0);

            var lineHorizontal = SharedControls.GetLineHorizontal();
            // End alignment keeps the separator line at the bottom of the row.
            lineHorizontal.VerticalOptions = LayoutOptions.End;

            stack.Children.Add(grid);
            stack.Children.Add(lineHorizontal);

            var tapRecognizer = new TapGestureRecognizer();
            tapRecognizer.Command = new Command(TapRecognizer_Tapped);
            // The recognizer sits on the grid, so only taps on the icon-and-name area select the
            // row, not taps on the separator line.
            grid.GestureRecognizers.Add(tapRecognizer);

            // The tap handler casts View back to StackLayout, so View must stay a StackLayout.
            View = stack;
            
            //Automation
            grid.SetAutomationBinding("TestAutomationId");
        }

        /// <summary>
        /// behaviour when single cell is tapped
        /// </summary>
        void TapRecognizer_Tapped()
        {
            var baseStackLayout = View as StackLayout;
            if (baseStackLayout != null)
            {
                var selected = (baseStackLayout).BindingContext as ClientItem;
                if (selected != null)
                {
                    // The cast succeeds only when the stack's parent is exactly
                    // ClientRepeater<ClientSelectorCell>; any other parent falls through to the
                    // warning.
                    var rep = baseStackLayout.Parent as ClientRepeater<ClientSelectorCell>;
                    if (rep != null)
                    {
                        var item = (baseStackLayout).BindingContext as ClientItem;
                        if (item != null)
                        {
                            selected.IsSelected = true;

                            // Toggle
                            foreach (var cell in rep.ItemsSource)
                            {
                                // Items are matched by ObjectId. With items A, B and C, tapping B
                                // leaves B true and sets A and C false, and any other item that
                                // shares B's ObjectId is left unchanged.
                                if (selected.Item.ObjectId != cell.Item.ObjectId)
                                    cell.IsSelected = false;
                            }

                            // The repeater builds the event's index from the item's position in
                            // ItemsSource.
                            rep.OnItemSelectedEvent(baseStackLayout, item);
                            return;
                        }
                    }
                }
            }
            // Reached when any of the context, parent or item checks fails; nothing is selected in
            // that case.
            Logger.Warn(DEBUG_TAG, "Delete failed!");
        }

             
        /// <summary>
        /// OnBinfingContextChanged
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            // Copies the context onto the stack so that its bindings and the tap handler's
            // BindingContext lookup both see the current item.
            View.BindingContext = BindingContext;
            base.OnBindingContextChanged();
        }

        /// <summary>
        /// see the interface
        /// </summary>
        public void TapObject()
        {
            // Gives a programmatic tap the same selection path as a real tap.
            TapRecognizer_Tapped();
        }

        /// <summary>
        /// see the interface
        /// </summary>
        bool ITappable.IsEnabled { get { return IsEnabled; } }


    }
}
