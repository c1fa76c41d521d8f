/*
 * Measures the size that text needs at a given width, font size and optional font.
 */
using Xamarin.Forms;

namespace SharedUI.Helpers
{
    public interface ITextMeasurment
    {
         Size MeasureTextSize(string text, double width, double fontSize, string? fontName = null);
    }
}
