/*
 * Workshift-verification view model whose constructor simply forwards navigation, core API and the
 * optional token to HomeCareViewModel.
 */
using SharedUI.Navigation;
using SharedUI;
using SharedUI.ViewModels;
using TellaRen;
using DalviDex.AssistedLiving.PersonalAssistance.Model;

namespace QuabeLio.Viewmodels.PersonalAssistance
{
	public class PAVerifyWorkshiftViewModel : HomeCareViewModel
	{
		public PAVerifyWorkshiftViewModel(INavigationService navigation, RenritoPhoneCoreApi core, string coreToken = "") : base(navigation, core, coreToken) {
		}
	}
}
