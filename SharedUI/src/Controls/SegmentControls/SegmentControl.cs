/*
 * Draws a horizontal row of buttons, one per segment, and paints one segment at a time as
 * selected. A tap runs a shared command that writes the tapped index into the bindable
 * SelectedSegmentIndex. Its change callback repaints the old and new segments and awaits
 * SelectedSegmentIndexChanged. While that runs, isChangingIndex makes the command refuse further
 * taps. Changing any of the four color properties repaints every segment, and TapObject advances
 * the selection cyclically.
 */
using SharedResources.Styles;
using SharedUI.Helpers;
using SharedUI.Interfaces;
using System;
using System.Threading.Tasks;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedResources.AutomationIds;
using Xamarin.Forms;

namespace SharedUI.Controls.SegmentControls
{
    public class SegmentControl : ContentView, ITappable
    {
        private const string DEBUG_TAG = nameof(SegmentControl);

        /// <summary>
        /// Handlers return a Task, so the control can await them and keep taps blocked until the
        /// handler finishes.
        /// </summary>
        public delegate Task AsyncEventHandler(object sender, int index);

        /// <summary>
        /// Two-way by default, so a bound source receives the index set by taps;
        /// SelectedIndexChanged runs only when the stored value actually changes.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedSegmentIndex), typeof(int), typeof(SegmentControl), 0, BindingMode.TwoWay, null, SelectedIndexChanged);

        /// <summary>
        /// BackgroundColor here is a separate property that hides VisualElement.BackgroundColor; it
        /// colors unselected segments rather than the view itself. All four color properties share
        /// one callback that repaints every segment.
        /// </summary>
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(SegmentControl), SharedStyles.BackgroundColor, BindingMode.TwoWay, null, SomeColorPropertyChanged);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SegmentControl), SharedStyles.PrimaryTextColor, BindingMode.TwoWay, null, SomeColorPropertyChanged);
        public static readonly BindableProperty SelectedBackgroundColorProperty = BindableProperty.Create(nameof(SelectedBackgroundColor), typeof(Color), typeof(SegmentControl), SharedStyles.RenritoBlue, BindingMode.TwoWay, null, SomeColorPropertyChanged);
        public static readonly BindableProperty SelectedTextColorProperty = BindableProperty.Create(nameof(SelectedTextColor), typeof(Color), typeof(SegmentControl), SharedStyles.PrimaryTextColorLight, BindingMode.TwoWay, null, SomeColorPropertyChanged);

        private readonly StackLayout layout;
        /// <summary>
        /// One command instance is shared by every segment; each button passes its own index as
        /// CommandParameter.
        /// </summary>
        private readonly Command clickedCommand;

        public event AsyncEventHandler SelectedSegmentIndexChanged;
        bool ITappable.IsEnabled => IsEnabled;

        public SegmentControl()
        {
            // The layout background takes SelectedBackgroundColor once, at construction; the
            // one-unit padding and spacing let it show around and between the buttons as thin
            // dividers.
            layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = 1,
                Spacing = 1,
                BackgroundColor = SelectedBackgroundColor
            };

            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.Start;
            Padding = new Thickness(0, 0);
            Content = layout;
            // CanExecute is false while an index change is being handled, which disables the
            // buttons during the awaited event.
            clickedCommand = new Command(SetSelectedSegment, parameter => !isChangingIndex);
        }

        public Color SelectedBackgroundColor
        {
            get => (Color)GetValue(SelectedBackgroundColorProperty);
            set => SetValue(SelectedBackgroundColorProperty, value);
        }

        public Color SelectedTextColor
        {
            get => (Color)GetValue(SelectedTextColorProperty);
            set => SetValue(SelectedTextColorProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public Color BackgroundColor
        {
            get => (Color)GetValue(BackgroundColorProperty);
            set => SetValue(BackgroundColorProperty, value);
        }

        public int SelectedSegmentIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        /// <summary>
        /// Returns the index of the new segment, which is also the value a tap on it writes to
        /// SelectedSegmentIndex.
        /// </summary>
        public int AddSegment(string segmentText = "", ImageSource icon = null, Button.ButtonContentLayout.ImagePosition iconPosition = Button.ButtonContentLayout.ImagePosition.Left)
        {
            // CommandParameter is the child count before the add, which is this button's index:
            // the third segment added gets 2. The text color set here is replaced right after by
            // SetSelectedState.
            var segment = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderColor = SelectedBackgroundColor,
                CornerRadius = 0,
                BorderWidth = 0,
                Text = segmentText,
                TextColor = SelectedBackgroundColor,
                BackgroundColor = BackgroundColor,
                Command = clickedCommand,
                CommandParameter = layout.Children.Count,
            };

            segment.SetAutomationId(string.Format(AutomationIds.Shared.SegmentControl.Segment, segmentText));

            if (icon != null)
            {
                segment.ImageSource = icon;
                segment.ContentLayout = new Button.ButtonContentLayout(iconPosition, 8);
            }

            layout.Children.Add(segment);
            // Paints the new segment as selected if its index already equals SelectedSegmentIndex;
            // with the default index 0, the first segment added starts out selected.
            SetSelectedState(layout.Children.Count - 1, layout.Children.Count - 1 == SelectedSegmentIndex, false);

            return (layout.Children.Count - 1);
        }

        /// <summary>
        /// Command target: the parameter is the button's int index. Setting the property triggers
        /// SelectedIndexChanged, which does the repainting and raises the event.
        /// </summary>
        private void SetSelectedSegment(object o)
        {
            Logger.Info("TestSegment", "Starting attempt to change index...");

            var index = (int)o;
            SelectedSegmentIndex = index;
        }

        /// <summary>
        /// Indices at or past the child count are ignored. The border color is updated only when
        /// asked, as color-property changes do.
        /// </summary>
        private void SetSelectedState(int indexer, bool isSelected, bool setBorderColor = false)
        {
            if (layout.Children.Count <= indexer) return;
            var child = (Button)layout.Children[indexer];
            if (isSelected)
            {
                child.BackgroundColor = SelectedBackgroundColor;
                child.TextColor = SelectedTextColor;
                if (child.ImageSource is FontImageSource font) font.Color = SelectedTextColor;
            }
            else
            {
                child.BackgroundColor = BackgroundColor;
                child.TextColor = TextColor;
                if (child.ImageSource is FontImageSource font) font.Color = TextColor;
            }

            if (setBorderColor) child.BorderColor = SelectedBackgroundColor;
        }

        /// <summary>
        /// Property change callbacks are synchronous, so the async work is started here and handed
        /// to ForgetOrThrow instead of being awaited.
        /// </summary>
        private static void SelectedIndexChanged(BindableObject bindable, object oldValue, object newValue)
        {
            InternalSelectedIndexChanging(bindable, oldValue, newValue).ForgetOrThrow(nameof(SelectedIndexChanged));
        }

        /// <summary>
        /// Deselects the old index and selects the new one, skipping either when it falls outside 0
        /// to Count-1. The event is raised only for an in-range new index, so setting 5 with three
        /// segments clears the selection without notifying.
        /// </summary>
        private static async Task InternalSelectedIndexChanging(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is SegmentControl self)) return;
            if (self.layout == null || oldValue == newValue) return;
            Logger.Debug(DEBUG_TAG, $"SelectedIndex Changing From: {oldValue} To: {newValue}");

            // Raising CanExecuteChanged makes the buttons re-query the command and disable
            // themselves until the finally block resets the flag.
            self.isChangingIndex = true;
            self.clickedCommand.ChangeCanExecute();

            try
            {
                if (oldValue is int oldIndex)
                {
                    if (oldIndex >= 0 && oldIndex < self.layout.Children.Count)
                    {
                        self.SetSelectedState(oldIndex, false);
                    }
                }

                if (newValue is int newIndex)
                {
                    if (newIndex >= 0 && newIndex < self.layout.Children.Count)
                    {
                        self.SetSelectedState(newIndex, true);

                        // With several subscribers, invoking the delegate runs them all but awaits
                        // only the Task returned by the last one.
                        if (self.SelectedSegmentIndexChanged != null) await self.SelectedSegmentIndexChanged(self, newIndex);
                    }
                }
            }
            finally
            {
                // Runs even if a handler throws, so taps are re-enabled in every case.
                self.isChangingIndex = false;
                self.clickedCommand.ChangeCanExecute();
            }
        }

        private static void SomeColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            Logger.Debug(DEBUG_TAG, $"SomeColor Changed From: {oldValue} To: {newValue}");

            if (bindable is SegmentControl self)
            {
                if (self.layout == null || oldValue == newValue) return;
                // Repaints every segment against the current index, updating the border color as
                // well.
                for (var i = 0; i < self.layout.Children.Count; ++i)
                {
                    self.SetSelectedState(i, i == self.SelectedSegmentIndex, true);
                }
            }
        }

        private bool isChangingIndex = false;
        public void TapObject()
        {
            // Selects the next segment, wrapping from the last to the first: with three segments
            // at index 2, (2 + 1) % 3 gives 0. Needs at least one segment, since the modulo
            // divides by the child count.
            clickedCommand.Execute((SelectedSegmentIndex + 1) % layout.Children.Count);
        }
    }
}
