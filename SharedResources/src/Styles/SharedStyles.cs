using System;
using Xamarin.Forms;

namespace SharedResources.Styles
{
    /// <summary>
    /// The app's colours, sizes and spacings. Colours that follow the theme are read on every get,
    /// so a value cached before a theme switch keeps the old theme's colour.
    /// </summary>
    public static class SharedStyles
    {
        /// <summary>
        /// Named font sizes, mapped onto the platform's named sizes.
        /// </summary>
        public enum FontSize
        {
            Small
        }

        #region Theme

        /// <summary>
        /// True while the app shows the dark theme: the theme the user chose in the app, or else
        /// the one the device asks for. False before the application exists.
        /// </summary>
        public static bool IsDarkMode
        {
            get
            {
                Application application = Application.Current;
                return application != null && application.RequestedTheme == OSAppTheme.Dark;
            }
        }

        #endregion

        #region Colours that stay the same in both themes

        public static Color RenritoBlue => Color.FromHex("#0A5EA8");

        public static Color BlueMonday => Color.FromHex("#283A6E");

        /// <summary>
        /// BlueMonday at 12 % opacity.
        /// </summary>
        public static Color BlueMonday12 => BlueMonday.MultiplyAlpha(0.12);

        public static Color MrBlueSky => Color.FromHex("#DCEBF8");

        public static Color PidgeonGray => Color.FromHex("#8A939C");

        public static Color SilverTsunami => Color.FromHex("#C3C8CE");

        public static Color ClayGrey => Color.FromHex("#A59E96");

        public static Color PayDayGreen => Color.FromHex("#2B9A57");

        public static Color TomatoRed => Color.FromHex("#E0483A");

        public static Color RoadConeOrange => Color.FromHex("#F08A24");

        /// <summary>
        /// RoadConeOrange at 12 % opacity.
        /// </summary>
        public static Color RoadConeOrange12 => RoadConeOrange.MultiplyAlpha(0.12);

        public static Color PurpleHaze => Color.FromHex("#7B55C0");

        /// <summary>
        /// PurpleHaze at 38 % opacity.
        /// </summary>
        public static Color PurpleHaze38 => PurpleHaze.MultiplyAlpha(0.38);

        public static Color SnowWhite => Color.FromHex("#FFFFFF");

        public static Color DirtyWhite => Color.FromHex("#F2F2F2");

        public static Color JackBlack => Color.FromHex("#000000");

        /// <summary>
        /// Black at 12 % opacity (dividers and outlines).
        /// </summary>
        public static Color JackBlack12 => JackBlack.MultiplyAlpha(0.12);

        /// <summary>
        /// Black at 38 % opacity (disabled content).
        /// </summary>
        public static Color JackBlack38 => JackBlack.MultiplyAlpha(0.38);

        /// <summary>
        /// Black at 60 % opacity (secondary content).
        /// </summary>
        public static Color JackBlack60 => JackBlack.MultiplyAlpha(0.60);

        /// <summary>
        /// Black at 87 % opacity (primary content).
        /// </summary>
        public static Color JackBlack87 => JackBlack.MultiplyAlpha(0.87);

        /// <summary>
        /// The app's accent colour; the app sets it at start, before bars and indicators are
        /// coloured from it.
        /// </summary>
        public static Color AppThemeColor { get; set; } = RenritoBlue;

        /// <summary>
        /// The light text colour in both themes, for text on images and coloured areas that stay
        /// dark.
        /// </summary>
        public static Color PrimaryTextColorLightPermanent => SnowWhite;

        #endregion

        #region Colours that follow the theme

        public static Color BackgroundColor => IsDarkMode ? Color.FromHex("#121212") : SnowWhite;

        public static Color BackgroundGrayColor => IsDarkMode ? Color.FromHex("#1E1E1E") : Color.FromHex("#F5F5F5");

        public static Color BackgroundLayer3 => IsDarkMode ? Color.FromHex("#2C2C2C") : Color.FromHex("#EBEDEF");

        public static Color SpacingGrayColor => IsDarkMode ? Color.FromHex("#3A3A3A") : Color.FromHex("#E0E0E0");

        public static Color PrimaryTextColor => IsDarkMode ? SnowWhite.MultiplyAlpha(0.87) : JackBlack87;

        /// <summary>
        /// Text on coloured buttons and bars: light in the light theme, dark in the dark theme.
        /// </summary>
        public static Color PrimaryTextColorLight => IsDarkMode ? JackBlack87 : SnowWhite;

        public static Color SecondaryTextColor => IsDarkMode ? SnowWhite.MultiplyAlpha(0.60) : JackBlack60;

        public static Color NavigationBarBackgroundColor => IsDarkMode ? Color.FromHex("#1E1E1E") : AppThemeColor;

        public static Color NavigationBarContentColor => SnowWhite;

        public static Color NavigationBarTextColor => SnowWhite;

        public static Color TabbarBackgroundColor => BackgroundColor;

        #endregion

        #region Sizes

        /// <summary>
        /// Medium icon size, in device-independent units.
        /// </summary>
        public static int ImageSizeMedium => 24;

        public static int LargeButtonSize => 64;

        public static double LargeElementHeight => 56;

        public static double MarginSmall => 8;

        public static double MarginWide => 16;

        /// <summary>
        /// The platform's size for a named font size; the element type defaults to Label.
        /// </summary>
        public static double GetFontSize(NamedSize namedSize = NamedSize.Default, Type elementType = null)
        {
            return Device.GetNamedSize(namedSize, elementType ?? typeof(Label));
        }

        public static double GetFontSize(FontSize fontSize)
        {
            switch (fontSize)
            {
                case FontSize.Small:
                    return GetFontSize(NamedSize.Small);
                default:
                    return GetFontSize(NamedSize.Default);
            }
        }

        public static double GetFontSize(RepoFontStyle fontStyle, Type elementType)
        {
            switch (fontStyle)
            {
                case RepoFontStyle.Body:
                    return GetFontSize(NamedSize.Body, elementType);
                default:
                    return GetFontSize(NamedSize.Default, elementType);
            }
        }

        #endregion

        #region Thickness

        /// <summary>
        /// Sides not named take the size only when no side is turned on, so GetThickness08() gives
        /// 8 on every side, (left: true, right: true) only the two sides and (top: false,
        /// bottom: false) the left and right side. sides stands for left and right together.
        /// </summary>
        public static Thickness GetThickness08(bool? left = null, bool? top = null, bool? right = null, bool? bottom = null, bool? sides = null)
        {
            return GetThickness(8, left, top, right, bottom, sides);
        }

        public static Thickness GetThickness16(bool? left = null, bool? top = null, bool? right = null, bool? bottom = null, bool? sides = null)
        {
            return GetThickness(16, left, top, right, bottom, sides);
        }

        public static Thickness GetThickness32(bool? left = null, bool? top = null, bool? right = null, bool? bottom = null, bool? sides = null)
        {
            return GetThickness(32, left, top, right, bottom, sides);
        }

        public static Thickness GetThickness48(bool? left = null, bool? top = null, bool? right = null, bool? bottom = null, bool? sides = null)
        {
            return GetThickness(48, left, top, right, bottom, sides);
        }

        public static Thickness GetThicknessNone()
        {
            return new Thickness(0);
        }

        /// <summary>
        /// Padding by kind; InnerPadding is the wide margin at the sides and the small one at top
        /// and bottom.
        /// </summary>
        public static Thickness GetPaddingWithSettings(TypePadding typePadding)
        {
            switch (typePadding)
            {
                case TypePadding.InnerPadding:
                    return new Thickness(MarginWide, MarginSmall);
                default:
                    return GetThicknessNone();
            }
        }

        private static Thickness GetThickness(double size, bool? left, bool? top, bool? right, bool? bottom, bool? sides)
        {
            left = left ?? sides;
            right = right ?? sides;

            bool anySideOn = left == true || top == true || right == true || bottom == true;
            bool unnamedSide = !anySideOn;

            return new Thickness(
                (left ?? unnamedSide) ? size : 0,
                (top ?? unnamedSide) ? size : 0,
                (right ?? unnamedSide) ? size : 0,
                (bottom ?? unnamedSide) ? size : 0);
        }

        #endregion
    }
}
