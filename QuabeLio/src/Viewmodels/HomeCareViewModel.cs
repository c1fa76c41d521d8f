using TellaRen.Request;
using TellaRen.Response;
using TellaRen;
using SharedUI;
using SharedUI.Navigation;
using SharedUI.ViewModels;
using SharedUI.Helpers;
using SharedResources.Resources;
using SharedCore.Exceptions;
using SharedCore;

namespace QuabeLio.Viewmodels
{
	/// <summary>
	/// View model with no members of its own. All behavior comes from AbstractRenritoViewModel,
	/// typed to the phone core API.
	/// </summary>
	public class HomeCareViewModel : AbstractRenritoViewModel<RenritoPhoneCoreApi>
	{
		/// <summary>
		/// An empty coreToken is passed straight to the base constructor.
		/// </summary>
		public HomeCareViewModel(INavigationService navigation, RenritoPhoneCoreApi core, string coreToken = "") : base(navigation, core, coreToken)
		{
		}
	}
}
