/*
 * Shows strings as a stack of word-wrapped labels: each TextItem holds one line, and the repeater
 * builds one label per item, bound to that item's Text.
 */
using SharedResources.Styles;
using SharedUI.Controls.Repeaters.RepeaterView;
using Xamarin.Forms;

namespace SharedUI.Controls.Repeaters.SimpleTextRepeater
{
    /// <summary>
    /// One line of text in a SimpleTextRepeater.
    /// </summary>
    public class TextItem
    {
        private TextItem(string text)
        {
            this.Text = text;
        }

        public string Text { get; }

        public static TextItem CreateTextItem(string text)
        {
            return new TextItem(text);
        }
    }

    /// <summary>
    /// Shows its TextItems as a list of plain text labels.
    /// </summary>
    public class SimpleTextRepeater : RepeaterView<TextItem>
    {
        public SimpleTextRepeater()
        {
            // Setting the template repopulates at once, which shows nothing until ItemsSource is
            // set.
            this.ItemTemplate = new DataTemplate(() =>
            {
                // The colour is read once, so a label keeps its theme's colour after a switch.
                var label = new Label
                {
                    FontSize = SharedStyles.GetFontSize(NamedSize.Medium, typeof(Label)),
                    TextColor = SharedStyles.PrimaryTextColor,
                    LineBreakMode = LineBreakMode.WordWrap,
                    Margin = new Thickness(16, 4, 16, 4)
                };
                // RepeaterView sets each label's BindingContext to its TextItem.
                label.SetBinding(Label.TextProperty, nameof(TextItem.Text));
                return label;
            });
        }
    }
}
