/*
 * View model for the page pushed after a timesheet is signed successfully; it only passes its
 * constructor arguments to HomeCareViewModel.
 */
using SharedUI.Navigation;
using SharedUI;
using TellaRen;
using DalviDex.AssistedLiving.PersonalAssistance.Model;
using SharedCore.Logging;
using VelriVex;

namespace QuabeLio.Viewmodels.PersonalAssistance
{
	public class PATimesheetSigningDoneViewModel : HomeCareViewModel
	{
		public PATimesheetSigningDoneViewModel(INavigationService navigation, RenritoPhoneCoreApi core, string coreToken = "") : base(navigation, core, coreToken) {
		}
	}
}
