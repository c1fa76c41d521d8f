/*
 * View model for the timesheets main page that PAViewModel opens; it declares nothing beyond a
 * constructor forwarding navigation, core API and optional token to HomeCareViewModel.
 */
using SharedUI.Navigation;
using SharedUI;
using SharedUI.ViewModels;
using TellaRen;
using DalviDex.AssistedLiving.PersonalAssistance.Model;
using VelriVex;
using SharedResources.Resources;
using SharedCore.Logging;
using QuabeLio.Pages.PersonalAssistance;
using SharedCore.Helpers;

namespace QuabeLio.Viewmodels.PersonalAssistance
{
	public class PATimesheetsMainViewModel : HomeCareViewModel
	{
		public PATimesheetsMainViewModel(INavigationService navigation, RenritoPhoneCoreApi core, string coreToken = "") : base(navigation, core, coreToken) {
		}
	}
}
