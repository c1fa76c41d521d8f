/*
 * Content page with separate focused and unfocused tab icons for use with CustomTabbedPage.
 */
using Xamarin.Forms;


namespace SharedUI.Pages
{
    public class CustomPage : ContentPage
    {
        public ImageSource FocusedIconImageSource { get; set; }

        private ImageSource unfocusedIconImageSource = null;
        
        public ImageSource UnfocusedIconImageSource 
        {
            get => unfocusedIconImageSource;
            set
            {
                unfocusedIconImageSource = value;
                // Fills the icon only when none is set yet, so the tab shows an icon before any
                // tab change.
                if (IconImageSource == null)
                    IconImageSource = unfocusedIconImageSource;
            }
        }
    }
}
