using FFImageLoading.Forms;
using SharedResources.Styles;
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// Builds the app's standard views: labels, layouts, lines and spacers, and images from the
    /// icon font or from the app's image files. Every view comes out in the shared styles, so the
    /// screens look alike; callers change single properties afterwards.
    /// </summary>
    public static class SharedControls
    {
        /// <summary>
        /// The font the icon glyphs ("\uE900" and up) are drawn from.
        /// </summary>
        public const string IconFontFamily = "IconFont";

        #region Font sizes

        public static double GetFontsizeMedium()
        {
            return SharedStyles.GetFontSize(NamedSize.Medium, typeof(Label));
        }

        public static double GetFontsizeLarge()
        {
            return SharedStyles.GetFontSize(NamedSize.Large, typeof(Label));
        }

        #endregion

        #region Icons and images

        /// <summary>
        /// One glyph of the icon font as an image source; without a colour it takes the primary
        /// text colour.
        /// </summary>
        public static FontImageSource LoadIconAsSource(string glyph, Color? iconColor = null, double iconSize = 24)
        {
            return new FontImageSource
            {
                Glyph = glyph,
                FontFamily = IconFontFamily,
                Color = iconColor ?? SharedStyles.PrimaryTextColor,
                Size = iconSize
            };
        }

        /// <summary>
        /// One glyph of the icon font as an image view of the glyph's size.
        /// </summary>
        public static Image LoadIconAsImage(string glyph, Color? iconColor = null, double iconSize = 24)
        {
            return LoadIconAsImage(LoadIconAsSource(glyph, iconColor, iconSize));
        }

        /// <summary>
        /// An image view showing an icon source; an icon font source also gives the view its size.
        /// </summary>
        public static Image LoadIconAsImage(ImageSource iconSource)
        {
            var image = new Image
            {
                Source = iconSource,
                Aspect = Aspect.AspectFit,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Center
            };

            if (iconSource is FontImageSource fontImageSource)
            {
                image.HeightRequest = fontImageSource.Size;
                image.WidthRequest = fontImageSource.Size;
            }

            return image;
        }

        /// <summary>
        /// An image file of the app (by file name) as an image source.
        /// </summary>
        public static ImageSource LoadImageSource(string name)
        {
            return ImageSource.FromFile(name);
        }

        /// <summary>
        /// An image file of the app in a caching image view; a width or height of 0 leaves that side
        /// to the image itself.
        /// </summary>
        public static CachedImage LoadImage(string name, int imageWidth = 0, int imageHeight = 0)
        {
            return ShowImage(new CachedImage(), name, imageWidth, imageHeight);
        }

        /// <summary>
        /// As LoadImage, in a plain Forms image view.
        /// </summary>
        public static Image LoadImage2(string name, int imageWidth = 0, int imageHeight = 0)
        {
            return ShowImage(new Image(), name, imageWidth, imageHeight);
        }

        /// <summary>
        /// Shows an image file of the app (by file name) in the image view, fitted and centred.
        /// </summary>
        private static T ShowImage<T>(T image, string name, int imageWidth, int imageHeight) where T : Image
        {
            image.Source = LoadImageSource(name);
            image.Aspect = Aspect.AspectFit;
            image.HorizontalOptions = LayoutOptions.Center;
            image.VerticalOptions = LayoutOptions.Center;
            SetImageSize(image, imageWidth, imageHeight);
            return image;
        }

        #endregion

        #region Labels

        /// <summary>
        /// A text label. A height of 0 leaves the height to the text; without colours the text takes
        /// the primary text colour on a transparent background.
        /// </summary>
        public static Label GetLabel(string text = "", NamedSize fontSize = NamedSize.Medium, int height = 0, Color? textColor = null, Color? backgroundColor = null)
        {
            var label = new Label
            {
                Text = text,
                FontSize = SharedStyles.GetFontSize(fontSize, typeof(Label)),
                TextColor = textColor ?? SharedStyles.PrimaryTextColor,
                BackgroundColor = backgroundColor ?? Color.Transparent,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap
            };

            if (height > 0)
            {
                label.HeightRequest = height;
            }

            return label;
        }

        /// <summary>
        /// As GetLabel, with the text centred across the full width.
        /// </summary>
        public static Label GetLabelCenter(string text = "", NamedSize fontSize = NamedSize.Medium, int height = 0, Color? textColor = null, Color? backgroundColor = null, FontAttributes fontAttributes = FontAttributes.None)
        {
            var label = GetLabel(text, fontSize, height, textColor, backgroundColor);
            label.HorizontalTextAlignment = TextAlignment.Center;
            label.HorizontalOptions = LayoutOptions.FillAndExpand;
            label.FontAttributes = fontAttributes;
            return label;
        }

        /// <summary>
        /// As GetLabel, with the text against the right edge.
        /// </summary>
        public static Label GetLabelRight(string text = "", NamedSize fontSize = NamedSize.Medium, int height = 0, Color? textColor = null, Color? backgroundColor = null)
        {
            var label = GetLabel(text, fontSize, height, textColor, backgroundColor);
            label.HorizontalTextAlignment = TextAlignment.End;
            label.HorizontalOptions = LayoutOptions.FillAndExpand;
            return label;
        }

        /// <summary>
        /// The small one-line heading above a section of a page.
        /// </summary>
        public static Label GetHeaderLabel(string text = "")
        {
            return new Label
            {
                Text = text,
                FontSize = SharedStyles.GetFontSize(NamedSize.Small, typeof(Label)),
                TextColor = SharedStyles.PrimaryTextColor,
                BackgroundColor = Color.Transparent,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                Padding = new Thickness(16, 16, 16, 8)
            };
        }

        #endregion

        #region Layouts

        /// <summary>
        /// The top layout of a page: a vertical stack on the page's gray background.
        /// </summary>
        public static StackLayout GetMainLayout()
        {
            return new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Padding = SharedStyles.GetThicknessNone(),
                BackgroundColor = SharedStyles.BackgroundGrayColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
        }

        /// <summary>
        /// A vertical stack without spacing or padding on a transparent background.
        /// </summary>
        public static StackLayout GetStackLayout()
        {
            return new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Padding = SharedStyles.GetThicknessNone(),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
        }

        /// <summary>
        /// The top grid of a page or popup content, on the background colour.
        /// </summary>
        public static Grid GetMainGrid()
        {
            return new Grid
            {
                RowSpacing = 8,
                ColumnSpacing = 0,
                Padding = SharedStyles.GetThicknessNone(),
                BackgroundColor = SharedStyles.BackgroundColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
        }

        /// <summary>
        /// A grid without spacing, padded by the small margin, on the background colour.
        /// </summary>
        public static Grid GetGrid()
        {
            return new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = SharedStyles.GetThickness08(),
                BackgroundColor = SharedStyles.BackgroundColor,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
        }

        /// <summary>
        /// A rounded card without shadow around the content.
        /// </summary>
        public static Frame GetFrame(View content = null)
        {
            return new Frame
            {
                Content = content,
                CornerRadius = 8,
                HasShadow = false,
                IsClippedToBounds = true,
                Padding = SharedStyles.GetThicknessNone(),
                BackgroundColor = SharedStyles.BackgroundColor
            };
        }

        #endregion

        #region Lines and spacers

        /// <summary>
        /// A full-width divider, height units high; without a colour it takes the spacing gray.
        /// </summary>
        public static BoxView GetLineHorizontal(Color? color = null, int height = 1)
        {
            return new BoxView
            {
                Color = color ?? SharedStyles.SpacingGrayColor,
                HeightRequest = height,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
        }

        /// <summary>
        /// A full-height divider, width units wide; without a colour it takes the spacing gray.
        /// </summary>
        public static BoxView GetLineVertical(Color? color = null, int width = 1)
        {
            return new BoxView
            {
                Color = color ?? SharedStyles.SpacingGrayColor,
                WidthRequest = width,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
        }

        /// <summary>
        /// Empty full-width space, height units high; transparent unless a colour is given.
        /// </summary>
        public static StackLayout GetSpacer(Color? color = null, int height = 24)
        {
            return new StackLayout
            {
                HeightRequest = height,
                Spacing = 0,
                Padding = SharedStyles.GetThicknessNone(),
                BackgroundColor = color ?? Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
        }

        public static StackLayout GetSpacerMicro(Color? color = null)
        {
            return GetSpacer(color, 1);
        }

        public static StackLayout GetSpacerSmall(Color? color = null)
        {
            return GetSpacer(color, 8);
        }

        public static StackLayout GetSpacerMedium(Color? color = null)
        {
            return GetSpacer(color, 16);
        }

        public static StackLayout GetSpacerLarge(Color? color = null)
        {
            return GetSpacer(color, 32);
        }

        #endregion

        private static void SetImageSize(Image image, int imageWidth, int imageHeight)
        {
            if (imageWidth > 0)
            {
                image.WidthRequest = imageWidth;
            }

            if (imageHeight > 0)
            {
                image.HeightRequest = imageHeight;
            }
        }
    }
}
