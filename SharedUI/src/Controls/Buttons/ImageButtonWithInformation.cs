/*
 * Builds a tappable tile on a CommandGridLayout that shows an image and a centred text label,
 * either side by side or stacked. The constructor sets up two Auto rows and two star columns,
 * creates the label from the given text, then places the image and label according to the
 * hasVerticalLayout flag. HasVerticalLayout is a bindable property. When its value changes, the
 * callback clears the grid's children and places the same Image and Information views again, with
 * the padding and alignment of the other layout.
 */
using Xamarin.Forms;
using SharedResources.Styles;

namespace SharedUI.Controls.Buttons
{
    public class ImageButtonWithInformation : CommandGridLayout
    {
        /// <summary>
        /// The default binding runs one way, into the control, and the change callback redoes the
        /// layout.
        /// </summary>
        public static readonly BindableProperty HasVerticalLayoutProperty = BindableProperty.Create(nameof(HasVerticalLayout), typeof(bool), typeof(ImageButtonWithInformation), propertyChanged: OnHasVerticalLayoutPropertyChanged, defaultBindingMode: BindingMode.OneWay);

        public ImageButtonWithInformation(Image image, string information, bool hasVerticalLayout = false)
        {
            BackgroundColor = SharedStyles.BackgroundColor;
            VerticalOptions = LayoutOptions.Center;

            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Auto)
                },
                new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Auto)
                }
            };

            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition
                {
                    // Star widths split the width 1.2 to 1: of 220 units, column 0 gets 120 and
                    // column 1 gets 100.
                    Width = new GridLength(1.2, GridUnitType.Star)
                },
                new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                }
            };

            Image = image;
            Image.VerticalOptions = LayoutOptions.Center;
            Image.HeightRequest = 30;
            Information = new Label
            {
                Text = information,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = SharedStyles.PrimaryTextColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 30
            };
            HasVerticalLayout = hasVerticalLayout;
            if (HasVerticalLayout == true)
            {
                Padding = new Thickness(16, 16);
                Image.HorizontalOptions = LayoutOptions.CenterAndExpand;
                Information.HorizontalOptions = LayoutOptions.CenterAndExpand;
                // Children.Add takes left, right, top and bottom, with right and bottom exclusive,
                // so 0, 2, 0, 1 spans both columns of row 0.
                Children.Add(Image, 0, 2, 0, 1);
                Children.Add(Information, 0, 2, 1, 2);
            }
            else
            {
                Padding = new Thickness(16, 8);
                // End and Start pull the image and the text toward the shared column boundary, so
                // they sit next to each other.
                Image.HorizontalOptions = LayoutOptions.End;
                Information.HorizontalOptions = LayoutOptions.Start;
                // Side by side, the image fills column 0 and the label fills column 1, each
                // spanning both rows.
                Children.Add(Image, 0, 1, 0, 2);
                Children.Add(Information, 1, 2, 0, 2);
            }
        }

        #region Public Properties

        public Image Image { get; }

        public Label Information { get; }

        public bool HasVerticalLayout
        {
            get => (bool)GetValue(HasVerticalLayoutProperty);
            set => SetValue(HasVerticalLayoutProperty, value);
        }

        /// <summary>
        /// Acts only on instances of this class, and moves the existing views rather than creating
        /// new ones, so Image and Information keep referring to what is on screen.
        /// </summary>
        static void OnHasVerticalLayoutPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ImageButtonWithInformation imageButtonWithInformation)
            {
                var newHasVertical = (bool)newValue;
                // Clearing first keeps the views from being added again while they still sit at
                // their old positions.
                imageButtonWithInformation.Children.Clear();
                if (newHasVertical == true)
                {
                    imageButtonWithInformation.Padding = new Thickness(16, 16);
                    imageButtonWithInformation.Image.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    imageButtonWithInformation.Information.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    imageButtonWithInformation.Children.Add(imageButtonWithInformation.Image, 0, 2, 0, 1);
                    imageButtonWithInformation.Children.Add(imageButtonWithInformation.Information, 0, 2, 1, 2);
                }
                else
                {
                    imageButtonWithInformation.Padding = new Thickness(16, 8);
                    imageButtonWithInformation.Image.HorizontalOptions = LayoutOptions.End;
                    imageButtonWithInformation.Information.HorizontalOptions = LayoutOptions.Start;
                    imageButtonWithInformation.Children.Add(imageButtonWithInformation.Image, 0, 1, 0, 2);
                    imageButtonWithInformation.Children.Add(imageButtonWithInformation.Information, 1, 2, 0, 2);
                }
            }
        }
        #endregion Public Properties
    }
}
