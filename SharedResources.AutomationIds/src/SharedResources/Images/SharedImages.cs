/*
 * Supplies image file names as static members of a class that cannot be instantiated. Some names
 * are fixed, while the theme-dependent getters read SharedStyles.IsDarkMode on every get and
 * return the dark or the light file name.
 */
using SharedResources.Styles;
using Xamarin.Essentials;

namespace SharedResources.Images
{
    public abstract class SharedImages
    {
        public static string Icon => "icon.png";
        public static string IconRounded => "IconRounded.png";

        /// <summary>
        /// These two are const, so their values are compiled into the code that uses them, and a
        /// change here reaches that code only after it is rebuilt.
        /// </summary>
        public const string TooOldApp = "TooOldApp.png";
        public const string StopTooOldApp = "StopTooOldApp.png";

        /// <summary>
        /// Because the getter re-reads IsDarkMode on each call, a caller that stores the result
        /// keeps the name chosen at that moment and does not follow a later theme change.
        /// </summary>
        public static string RenritoRenvetecLogo
        {
            get
            {
                return SharedStyles.IsDarkMode ?
                "RenritoAALogotypeWhite.png" :
                "RenritoRenvetecBelderia_BlueBlack.png";
            }
        }

        public static string SuccessIcon => "ic_success_56.png";

        public static string BackgroundImage
        {
            get
            {
                    return SharedStyles.IsDarkMode ?
                    "LoginDark.png" :
                    "LoginWave.png";
            }
        }

        public static string Phlarp => "Phlarp.png";

        public static string DefaultMapIconPin => "LocationPinClient.png";

        public static string PaperLeaves
        {
            get
            {
                return SharedStyles.IsDarkMode ?
                    "ScenePaperLeavesDark.png" :
                    "ScenePaperLeaves.png";
            }
        }

        public static string PaperbinHamster
        {
            get
            {
                return SharedStyles.IsDarkMode ?
                    "PaperbinHamsterDark.png" :
                    "PaperbinHamster.png";
            }
        }

        public static string Paperplane
        {
            get
            {
                return SharedStyles.IsDarkMode ?
                    "PaperplaneDark.png" :
                    "Paperplane.png";
            }
        }
    }
}
