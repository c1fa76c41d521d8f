/*
 * Timesheet-details view model with no members beyond its constructor, which hands the navigation
 * service, core API and token (empty by default) to HomeCareViewModel unchanged.
 */
using SharedUI.Navigation;
using SharedUI;
using SharedUI.ViewModels;
using TellaRen;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.PersonalAssistance.Model;
using Xamarin.Forms;
using SharedResources.Resources;
using VelriVex;
using DalviDex.AssistedLiving.PersonalAssistance;
using SharedCore.Logging;
using SharedCore.Helpers;

namespace QuabeLio.Viewmodels.PersonalAssistance
{
	public class PATimesheetDetailsViewModel : HomeCareViewModel
	{
		public PATimesheetDetailsViewModel(INavigationService navigation, RenritoPhoneCoreApi core, string coreToken = "") : base(navigation, core, coreToken) {
		}
	}
}
