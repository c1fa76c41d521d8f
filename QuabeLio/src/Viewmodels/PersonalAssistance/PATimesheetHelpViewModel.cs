/*
 * Timesheet-help view model; its constructor only forwards navigation, core API and the optional
 * token to HomeCareViewModel.
 */
using SharedUI.Navigation;
using SharedUI;
using SharedUI.ViewModels;
using TellaRen;
using DalviDex.AssistedLiving.PersonalAssistance.Model;
using VelriVex;

namespace QuabeLio.Viewmodels.PersonalAssistance
{
	public class PATimesheetHelpViewModel : HomeCareViewModel
	{
		public PATimesheetHelpViewModel(INavigationService navigation, RenritoPhoneCoreApi core, string coreToken = "") : base(navigation, core, coreToken) {
		}
	}
}
