using SharedUI.Controls.Repeaters.RepeaterView;
using Xamarin.Forms;

namespace SharedUI.Controls.Repeaters
{
    /// <summary>
    /// The app's list without scrolling or recycling: one TCell per item of ItemsSource, stacked
    /// with the given spacing. TCell (a View or a ViewCell) is the default template; subclasses may
    /// set another ItemTemplate.
    /// </summary>
    public class RenritoRepeater<TCell, TItem> : RepeaterView<TItem>
    {
        public RenritoRepeater(int spacing = 0)
        {
            this.Spacing = spacing;
            this.ItemTemplate = new DataTemplate(typeof(TCell));
        }
    }
}
