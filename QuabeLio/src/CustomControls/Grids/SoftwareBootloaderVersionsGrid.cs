/*
 * Lays out two captioned values side by side: the application version on the left and the
 * bootloader version on the right. Each pair is a small caption in the secondary color above a
 * medium value in the primary color. Only the value labels are exposed, so callers bind or set
 * their text while the captions stay fixed.
 */
using SharedResources.AutomationIds;
using SharedResources.Styles;
using SharedUI.Helpers;
using Xamarin.Forms;
using SharedResources.Resources;


namespace QuabeLio.CustomControls.Grids
{
    internal class SoftwareBootloaderVersionsGrid : Grid
    {

        public SoftwareBootloaderVersionsGrid()
        {
            // A single auto-height row takes the height of the taller of the two stacks.
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Auto)
                },
            };

            //Software and Bootloader version
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition
                {
                    // Two equal star columns split the width in half, whatever the text length.
                    Width = new GridLength(1, GridUnitType.Star)
                },
                new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                }
            };

            var applicationLabel = new Label { Text = SharedResource.TextLocksmithSoftwareVersion, TextColor = SharedStyles.SecondaryTextColor, FontSize = SharedStyles.GetFontSize(SharedStyles.FontSize.Small) };
            ApplicationVersion = new Label { TextColor = SharedStyles.PrimaryTextColor, FontSize = SharedStyles.GetFontSize(NamedSize.Medium) };
            AutomationExtension.SetAutomationId(ApplicationVersion, AutomationIds.HomeCare.Locksmith.HandleFirmwarePage.LockSoftwareVersionInfo);
            // The bottom padding of 8 leaves space under each pair. The left stack sits at the
            // start of its column and the right stack at the end of its column.
            var leftStackLayout = new StackLayout { HorizontalOptions = LayoutOptions.StartAndExpand, Padding = new Thickness(0, 0, 0, 8) };
            leftStackLayout.Children.Add(applicationLabel);
            leftStackLayout.Children.Add(ApplicationVersion);

            var bootloaderLabel = new Label { Text = SharedResource.TextLocksmithBootloadVersion, TextColor = SharedStyles.SecondaryTextColor, FontSize = SharedStyles.GetFontSize(SharedStyles.FontSize.Small) };
            BootloaderVersion = new Label { TextColor = SharedStyles.PrimaryTextColor, FontSize = SharedStyles.GetFontSize(NamedSize.Medium) };
            AutomationExtension.SetAutomationId(BootloaderVersion, AutomationIds.HomeCare.Locksmith.HandleFirmwarePage.LockBootloaderVersionInfo);
            var rightStackLayout = new StackLayout { HorizontalOptions = LayoutOptions.EndAndExpand, Padding = new Thickness(0, 0, 0, 8) };
            rightStackLayout.Children.Add(bootloaderLabel);
            rightStackLayout.Children.Add(BootloaderVersion);
            // The arguments are column then row: the left stack goes in column 0, the right stack
            // in column 1, and both in row 0.
            Children.Add(leftStackLayout, 0, 0);
            Children.Add(rightStackLayout, 1, 0);
        }


        /// <summary>
        /// Both are set once in the constructor, and private setters stop outside code from
        /// replacing the labels.
        /// </summary>
        public Label ApplicationVersion { get; private set; }
        public Label BootloaderVersion { get; private set; }
    }
}
