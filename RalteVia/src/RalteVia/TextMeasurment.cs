using SharedUI.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

[assembly: Dependency(typeof(RalteVia.TextMeasurment))]
namespace RalteVia
{
    /// <summary>
    /// Measures text as the platform lays it out: a label with the text and font, measured by the
    /// platform at the given width.
    /// </summary>
    public class TextMeasurment : ITextMeasurment
    {
        public Size MeasureTextSize(string text, double width, double fontSize, string? fontName = null)
        {
            Label label = new Label
            {
                Text = text,
                FontSize = fontSize,
                FontFamily = fontName,
                LineBreakMode = LineBreakMode.WordWrap
            };
            return Device.PlatformServices.GetNativeSize(label, width, double.PositiveInfinity).Request;
        }
    }
}
