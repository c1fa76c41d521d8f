/*
 * Adds nothing to its base view model; the constructor only forwards navigation, core and token.
 */
using SharedUI.Navigation;
using SharedUI.ViewModels;
using TellaRen;

namespace VelriVex.ViewModels
{
    public class ManageLockViewModel : AbstractRenritoViewModel<RenritoPhoneCoreApi>
    {
        public ManageLockViewModel(INavigationService navigation, RenritoPhoneCoreApi core, string coreToken) : base(navigation, core, coreToken)
        {
        }
    }
}
