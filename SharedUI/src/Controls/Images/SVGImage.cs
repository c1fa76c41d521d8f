using Xamarin.Forms;

namespace SharedUI.Controls.Images
{
    /// <summary>
    /// An image view for one of the app's vector images, named by its resource (file) name. It is
    /// shown as a plain Forms image of that resource.
    /// </summary>
    public class SVGImage : Image
    {
        public static readonly BindableProperty ResourceNameProperty =
            BindableProperty.Create(nameof(ResourceName), typeof(string), typeof(SVGImage), null, propertyChanged: OnResourceNameChanged);

        public SVGImage()
        {
            this.Aspect = Aspect.AspectFit;
        }

        public SVGImage(string resourceName) : this()
        {
            this.ResourceName = resourceName;
        }

        public string ResourceName
        {
            get => (string)this.GetValue(ResourceNameProperty);
            set => this.SetValue(ResourceNameProperty, value);
        }

        private static void OnResourceNameChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var image = (SVGImage)bindable;
            image.Source = string.IsNullOrWhiteSpace(newValue as string) ? null : SharedControls.LoadImageSource((string)newValue);
        }
    }
}
