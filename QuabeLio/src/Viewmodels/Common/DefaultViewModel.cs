/*
 * A view model that adds nothing to HomeCareViewModel and lets coreToken be omitted.
 */
using SharedUI.Navigation;
using TellaRen;

namespace QuabeLio.Viewmodels.Common
{
    public class DefaultViewModel : HomeCareViewModel
    {
        public DefaultViewModel(INavigationService navigation, RenritoPhoneCoreApi core, string coreToken = "") : base(navigation, core, coreToken)
        {

        }
    }
}
