/*
 * Screen-lock view model that behaves like HomeCareViewModel except that NFC is hidden.
 */
using SharedUI.Navigation;
using TellaRen;

namespace QuabeLio.Viewmodels.Common
{
    public class ScreenLockViewModel : HomeCareViewModel
    {
        public ScreenLockViewModel(INavigationService navigation, RenritoPhoneCoreApi core, string coreToken) : base(navigation, core, coreToken)
        {
        }

        /// <summary>
        /// Always false here, whatever the base would return.
        /// </summary>
        public override bool ShowNfc => false;
    }
}
