using SharedResources.Resources;
using Xamarin.Forms;
using static SharedUI.SharedControls;
using static SharedResources.Styles.SharedStyles;

namespace QuabeLio.CustomControls.Layouts
{
    /// <summary>
    /// Shown instead of the administration message list while it has no messages: an image above
    /// a bold heading, centred like the activity empty state.
    /// </summary>
    public class AdministrationInformationEmptyStateLayout : StackLayout
    {
        public AdministrationInformationEmptyStateLayout()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.CenterAndExpand;
            BackgroundColor = Color.Transparent;

            var image = LoadImage(Appearance.DalviDexImages.SceneHamsterLetterbox);
            image.Margin = new Thickness(56, 0, 56, 0);

            Label label = GetLabelCenter(SharedResource.TextItWasEmpty, NamedSize.Large, 0, BlueMonday, null, FontAttributes.Bold);

            Children.Add(image);
            Children.Add(label);
        }
    }
}
