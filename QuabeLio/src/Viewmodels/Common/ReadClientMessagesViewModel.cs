/*
 * Adds nothing to HomeCareViewModel; it passes navigation, core and an optional token, empty by
 * default, to the base.
 */
using SharedUI.Navigation;
using TellaRen;

namespace QuabeLio.Viewmodels.Common
{
    public class ReadClientMessagesViewModel : HomeCareViewModel
    {
        public ReadClientMessagesViewModel(INavigationService navigation, RenritoPhoneCoreApi core, string coreToken = "") : base(navigation, core, coreToken)
        {
        }
    }
}
