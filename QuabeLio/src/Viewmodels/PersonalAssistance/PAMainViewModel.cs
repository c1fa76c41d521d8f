/*
 * Main personal-assistance view model that adds nothing of its own. Its constructor only forwards
 * the navigation service, core API and optional core token to HomeCareViewModel, so all behaviour
 * comes from that base.
 */
using SharedUI.Navigation;
using SharedUI;
using SharedUI.ViewModels;
using TellaRen;
using Xamarin.Forms;
using SharedResources.Resources;
using DalviDex.AssistedLiving.Request;
using DalviDex.AssistedLiving.Response;
using SharedCore.Request;
using Xamarin.Essentials;
using DalviDex.AssistedLiving.Communication;
using DalviDex.AssistedLiving.Model;
using SharedCore.Logging;
using VelriVex;

namespace QuabeLio.Viewmodels.PersonalAssistance {
    public class PAMainViewModel : HomeCareViewModel {
        public PAMainViewModel(INavigationService navigation, RenritoPhoneCoreApi core, string coreToken = "") : base(navigation, core, coreToken) {
        }
    }
}
