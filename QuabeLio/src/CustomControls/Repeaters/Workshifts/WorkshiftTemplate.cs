/*
 * Builds a rounded card for a workshift entry, together with the cell that binds it to data. The
 * card is a one-row grid holding a coloured sidebar strip, an icon, a two-line text column and a
 * right-aligned label. The cell restyles these parts, binds their text, visibility and icon to the
 * item's properties, and forwards its binding context to the card. The cell can also be tapped
 * from code, which runs the commands of the card's tap gesture recognizers with the current item.
 */
using SharedResources.Styles;
using SharedUI;
using SharedUI.Controls;
using SharedUI.Helpers;
using SharedUI.Interfaces;
using Xamarin.Forms;

namespace QuabeLio.CustomControls.Repeaters.Workshifts
{
    /// <summary>
    /// The layout for the repeater item for the <see cref="WorkshiftRepeater"/>
    /// </summary>
    internal class WorkshiftTemplate : RoundFrame
    {
        /// <summary>
        /// The parts are exposed read-only so WorkshiftTodayCell can bind and restyle them after
        /// construction.
        /// </summary>
        internal Label MiddleColumnUpperLabel { get; private set; }
        internal Label MiddleColumnLowerLabel { get; private set; }
        internal Label UpperRightLabel { get; private set; }
        internal Image Icon { get; private set; }
        internal StackLayout Sidebar { get; private set; }

        public WorkshiftTemplate()
        {
            Margin = new Thickness(16, 0, 16, 0);
            // The columns are 8 units for the sidebar, 40 for the icon, a star column for the text
            // that takes all remaining width, and an auto column sized to the right label.
            var repeaterContainer = new Grid
            {
                BackgroundColor = Color.Transparent,
                ColumnSpacing = 0, 
                RowSpacing = 0,
                Padding = new Thickness(0),
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {
                        Height = new GridLength(1, GridUnitType.Star)
                    },
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition
                    {
                        Width = new GridLength(8),
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(40),
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Star),
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Auto),
                    }
                }
            };

            MiddleColumnUpperLabel = new Label
            {
                FontSize = SharedStyles.GetFontSize(NamedSize.Medium, typeof(Label)),
                TextColor = SharedStyles.JackBlack87,
            };
            MiddleColumnLowerLabel = new Label
            {
                FontSize = SharedStyles.GetFontSize(NamedSize.Medium, typeof(Label)),
                TextColor = SharedStyles.JackBlack87,
            };
            // The 16-unit top margin matches the text column's top padding, so the upper texts
            // start at the same height.
            UpperRightLabel = new Label
            {
                FontSize = SharedStyles.GetFontSize(NamedSize.Medium, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(0, 16, 16, 0),
                TextColor = SharedStyles.JackBlack87,
            };

            var middleColumnContainer = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Padding = new Thickness(8, 16, 8, 16),
                Children =
                {
                    MiddleColumnUpperLabel,
                    MiddleColumnLowerLabel,
                }
            };

            Icon = SharedControls.LoadIconAsImage("\uE997");

            Icon.Margin = new Thickness(0);

            // The sidebar has no children and shows only as a coloured strip filling the 8-unit
            // column. The cell replaces its colour.
            Sidebar = new StackLayout
            {
                BackgroundColor = SharedStyles.ClayGrey,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            repeaterContainer.Children.Add(Sidebar, 0, 0);
            repeaterContainer.Children.Add(Icon, 1, 0);
            repeaterContainer.Children.Add(middleColumnContainer, 2, 0);
            repeaterContainer.Children.Add(UpperRightLabel, 3, 0);
            Content = repeaterContainer;
        }
    }

    /// <summary>
    /// ViewCell for the Workshift repeater
    /// </summary>
    internal class WorkshiftTodayCell : ViewCell, ITappable
    {
        public WorkshiftTodayCell()
        {
            var template = new WorkshiftTemplate();

            // Binds the workshift today templates item properties to a GeneralRepeaterItem in the repeater
            template.MiddleColumnLowerLabel.SetBinding(Label.TextProperty, "NumberOfActivities");
            // When HasClientActivities is false, the lower label is hidden and the text column
            // shows only the date line.
            template.MiddleColumnLowerLabel.SetBinding(VisualElement.IsVisibleProperty, "HasClientActivities");

            template.MiddleColumnUpperLabel.SetBinding(Label.TextProperty, "FormattedStartDate", converter: new WorkshiftDateFormatConverter());
            template.UpperRightLabel.SetBinding(Label.TextProperty, "Time");

            // These assignments override the colours and font weight set in WorkshiftTemplate, so
            // the cell's look differs from the template defaults.
            template.BackgroundColor = SharedStyles.MrBlueSky;
            template.MiddleColumnLowerLabel.TextColor = SharedStyles.JackBlack60;
            template.MiddleColumnUpperLabel.FontAttributes = FontAttributes.Bold;
            template.Sidebar.BackgroundColor = SharedStyles.BlueMonday;
            // The icon loaded in the template is replaced by whatever
            // WorkshiftStateToIconConverter returns for the item's State.
            template.Icon.SetBinding(Image.SourceProperty, new Binding("State", converter: new WorkshiftStateToIconConverter()));

            View = template;

            View.SetAutomationBinding("TestAutomationId", null);
        }

        protected override void OnBindingContextChanged()
        {
            // This causes the cells bindingcontext to be passed on to the views it contains.
            // Otherwise, it will not be passed in to the content view.
            View.BindingContext = BindingContext;
            base.OnBindingContextChanged();
        }

        /// <summary>
        /// Simulates a tap from code. Every TapGestureRecognizer attached to the card has its
        /// command executed, other recognizer types are skipped, and with no recognizers nothing
        /// happens.
        /// </summary>
        public void TapObject()
        {
            var tappables = View.GestureRecognizers;

            foreach (var item in tappables)
            {
                // Must cast to an implementation of the interface.
                // Xamarin does not support casting to interfaces from base classes, only implementations.
                if (item is TapGestureRecognizer xRecognizer)
                {
                    // The cell's BindingContext is passed as the parameter, not the recognizer's
                    // CommandParameter.
                    xRecognizer.Command.Execute(BindingContext);
                }
            }
        }
        /// <summary>
        /// The explicit implementation lets ITappable callers read the cell's own IsEnabled.
        /// </summary>
        bool ITappable.IsEnabled => base.IsEnabled;
    }
}
