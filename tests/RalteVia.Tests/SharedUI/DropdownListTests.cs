using System.Linq;
using SharedUI.DropDownLists;
using SharedUI.Interfaces;
using Xamarin.Forms;
using Xunit;

namespace RalteVia.Tests.SharedUI
{
    [Collection("AssistedLiving")]
    public class DropdownListTests
    {
        /// <summary>
        /// A tap through ITappable opens the content and, as a tap on the header does, toggles the
        /// header and shows its expanded icon in place of the collapsed one.
        /// </summary>
        [Fact]
        public void TapObjectTogglesTheHeaderWithTheContent()
        {
            Forms.Init(new global::Android.App.Application(), null);
            var header = new DropDownTemplate("Troubleshooting");
            var content = new Label { Text = "Content" };
            ITappable list = new DropdownList(header, content);

            list.TapObject();

            Assert.True(((VisualElement)content.Parent).IsVisible);
            Assert.True(header.IsToggled);
            Assert.Equal(new[] { false, true }, header.Children.OfType<Image>().Select(icon => icon.IsVisible));
        }
    }
}
