/*
 * Splash view model that adds nothing to HomeCareViewModel; the token defaults to an empty string.
 */
using SharedUI.Navigation;
using SharedUI;
using TellaRen;

namespace QuabeLio.Viewmodels.Common
{
    public class SplashViewModel : HomeCareViewModel
    {
        public SplashViewModel(INavigationService navigation, RenritoPhoneCoreApi core, string coreToken="") : base(navigation, core, coreToken)
        {
        }
    }
}
