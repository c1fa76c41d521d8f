/*
 * Builds a static empty-state panel that stacks a cached image, a bold heading and a description
 * label, and centres them vertically in whatever height the parent leaves free.
 */
using SVGImage = SharedUI.Controls.Images.SVGImage;
using SharedResources.Resources;
using Xamarin.Forms;
using static SharedUI.SharedControls;
using static SharedResources.Styles.SharedStyles;

namespace QuabeLio.CustomControls.Layouts
{
    public class ActivityEmptyStateLayout : StackLayout
    {
        #region Constructors

        public ActivityEmptyStateLayout()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            // CenterAndExpand makes the panel take the spare vertical space and sit in its middle
            // rather than at the top.
            VerticalOptions = LayoutOptions.CenterAndExpand;
            BackgroundColor = Color.Transparent;

            FFImageLoading.Forms.CachedImage image = LoadImage(name: Appearance.DalviDexImages.NoPlanningImage);
            // The 56-unit side margins keep the image narrower than the panel. Top and bottom
            // margins are zero, so the vertical gaps come from the stack's own spacing.
            image.Margin = new Thickness(left: 56, top: 0, right: 56, bottom: 0);

            Label labelShowplanningHere = GetLabelCenter(
                                                        text: SharedResource.TextActivitiesWillBeShownHere,
                                                        fontSize: NamedSize.Large,
                                                        textColor: BlueMonday,
                                                        fontAttributes: FontAttributes.Bold
                                                        );

            Label labelNoPlanning = GetLabelCenter(
                                                        text: SharedResource.TextHowToStartActivitiesDescription,
                                                        fontSize: NamedSize.Medium,
                                                        textColor: null
                                                        );
            // Only the description gets side margins, so a long description wraps inside the
            // 16-unit insets while the heading can use the full width.
            labelNoPlanning.Margin = GetThickness16(left: true, right: true);

            // The order of the Add calls sets the on-screen order from top to bottom.
            Children.Add(image);
            Children.Add(labelShowplanningHere);
            Children.Add(labelNoPlanning);
        }

        #endregion Constructors
    }
}
