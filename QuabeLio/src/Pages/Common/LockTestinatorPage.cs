/*
 * Builds a modal page for exercising locks, with controls shown only when
 * VelriVex.AbstractVelriVex.Core.SpecialFeatures.SpecialFeaturesElevated is true. Every control
 * binds to LockTestinatorViewModel and switches on its IsTesting flag. While IsTesting is false,
 * the page shows the run-count entry, the exercise button, the result text and the grouped list of
 * locks to tick. While IsTesting is true, it shows the per-lock result list and the cancel button
 * instead.
 */
using System.Threading.Tasks;
using SharedUI.Controls;
using SharedUI.Navigation;
using SharedUI.Pages;
using SharedUI.ViewModels;
using Xamarin.Forms;

namespace QuabeLio.Pages.Common
{
    class LockTestinatorPage : AbstractRenritoModalPage
    {
        LockTestinatorViewModel viewModel;
        public LockTestinatorPage(INavigationService navigation, LockTestinatorViewModel viewModel) : base(navigation, viewModel, true, true)
        {
            this.viewModel = viewModel;

            // The children added below stack vertically in the order they are added, 4 units
            // apart.
            this.TopLayout.Spacing = 4;

            // When the flag is false, nothing is added, and the page keeps only what the base
            // class supplies.
            if (VelriVex.AbstractVelriVex.Core.SpecialFeatures.SpecialFeaturesElevated)
            {
                StackLayout specialFeatures = new StackLayout();
                // NotValueConverter inverts IsTesting, so this whole block is hidden while a test
                // runs.
                specialFeatures.SetBinding(Xamarin.Forms.Layout.IsVisibleProperty, "IsTesting", BindingMode.Default, new SharedUI.ValueConveters.NotValueConverter());

                CustomEntry amountOfCyclesEntry = new CustomEntry
                {
                    Keyboard = Keyboard.Numeric,
                    Placeholder = "Enter amount of runs per lock",
                    Margin = 8
                };
                // OneWayToSource pushes each edit of the entry to EntryText but never writes
                // EntryText back into the entry.
                amountOfCyclesEntry.SetBinding(Entry.TextProperty, "EntryText", BindingMode.OneWayToSource);
                specialFeatures.Children.Add(amountOfCyclesEntry);

                specialFeatures.Children.Add(new SharedUI.Controls.Buttons.RenritoButton
                {
                    Text = "Exercise lock",
                    Command = viewModel.ExerciseLockCommand,
                    Margin = 8
                });
                 
                SharedUI.Controls.InformationSegments.InformationSegmentWithMultipleLines resultSegment = new SharedUI.Controls.InformationSegments.InformationSegmentWithMultipleLines("Exercise lock result: ")
                {
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // Only the label inside the segment binds to ResultText; the header text stays
                // fixed.
                resultSegment.Information.SetBinding(Label.TextProperty, "ResultText", BindingMode.Default);
                resultSegment.SetBinding(Xamarin.Forms.Layout.IsVisibleProperty, "IsTesting", BindingMode.Default, new SharedUI.ValueConveters.NotValueConverter());



                CollectionView searchableLocks = new CollectionView
                {
                    BackgroundColor = SharedResources.Styles.SharedStyles.BackgroundGrayColor,
                    ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 1 },
                    ItemTemplate = new DataTemplate(() =>
                    {
                        CheckBox checkBox = new CheckBox();
                        // TwoWay writes each tick back to the item's IsChecked property, not just
                        // to the checkbox.
                        checkBox.SetBinding(CheckBox.IsCheckedProperty, "IsChecked", BindingMode.TwoWay);

                        SharedUI.Controls.InformationSegments.InformationSegment informationSegment = new SharedUI.Controls.InformationSegments.InformationSegment(string.Empty)
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        };
                        // This joins two item properties into one line; for example, SerialNumber
                        // "A1" and Protocol "X" display as "A1, X".
                        informationSegment.Information.SetBinding(Label.TextProperty, new MultiBinding { Bindings = { new Binding("SerialNumber"), new Binding("Protocol") }, StringFormat = "{0}, {1}" });

                        return new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal, Children = { checkBox, informationSegment } };
                    }),
                    GroupHeaderTemplate = new DataTemplate(() =>
                    {
                        SharedUI.Controls.InformationSegments.InformationSegment informationSegment = new SharedUI.Controls.InformationSegments.InformationSegment(string.Empty);
                        informationSegment.Information.SetBinding(Label.TextProperty, "Name");
                        return informationSegment;
                    }),
                    IsGrouped = true,
                    ItemsSource = viewModel.ClientsAndLocks
                };
                // Label.IsVisibleProperty is the same bindable property that every element
                // inherits from VisualElement, so it applies to this CollectionView.
                searchableLocks.SetBinding(Label.IsVisibleProperty, "IsTesting", BindingMode.Default, new SharedUI.ValueConveters.NotValueConverter());

                CollectionView locksBeingTested = new CollectionView
                {
                    BackgroundColor = SharedResources.Styles.SharedStyles.BackgroundGrayColor,
                    ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 1 },
                    ItemTemplate = new DataTemplate(() =>
                    {
                        SharedUI.Controls.InformationSegments.InformationSegmentWithHeader informationSegment = new SharedUI.Controls.InformationSegments.InformationSegmentWithHeader(string.Empty, string.Empty, false);
                        informationSegment.Header.SetBinding(Label.TextProperty, "SerialNumber");
                        informationSegment.Information.SetBinding(Label.TextProperty, "ResultText");

                        return informationSegment;
                    }),
                    ItemsSource = viewModel.CheckedLocks
                };
                // There is no converter here, so this list is visible exactly when the selection
                // list above is hidden.
                locksBeingTested.SetBinding(Label.IsVisibleProperty, "IsTesting", BindingMode.Default);

                SharedUI.Controls.Buttons.RenritoButton cancelButton = new SharedUI.Controls.Buttons.RenritoButton
                {
                    Text = "Cancel",
                    Command = viewModel.CancelCommand,
                    Margin = 8
                };
                cancelButton.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, "IsTesting", BindingMode.Default);
                // Once bound, CancelText replaces the initial "Cancel" text.
                cancelButton.SetBinding(Xamarin.Forms.Button.TextProperty, "CancelText", BindingMode.Default);

                this.TopLayout.Children.Add(specialFeatures);
                this.TopLayout.Children.Add(resultSegment);
                this.TopLayout.Children.Add(searchableLocks);
                this.TopLayout.Children.Add(locksBeingTested);
                this.TopLayout.Children.Add(cancelButton);
            }

            // The binding context is set after every binding is declared. The page-level bindings
            // then resolve against viewModel, while template items bind to their own list entries.
            this.BindingContext = viewModel;
        }

        /// <summary>
        /// Initialization has nothing to load and completes immediately.
        /// </summary>
        public override Task InitializePage()
        {
            return Task.CompletedTask;
        }
    }
}
