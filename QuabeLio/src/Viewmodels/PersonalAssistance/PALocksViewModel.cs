/*
 * Binds one client to a personal-assistance view: the constructor stores the client and sets the
 * page title to its full name. Firstname reads straight through to that stored client on every
 * access.
 */
using SharedUI.Navigation;
using SharedUI;
using SharedUI.ViewModels;
using Xamarin.Forms;
using DalviDex.AssistedLiving.Model;
using TellaRen;
using SharedCore.Request;
using VelriVex;
using SharedCore.Logging;
using SharedCore.Helpers;

namespace QuabeLio.Viewmodels.PersonalAssistance {
    internal class PALocksViewModel : PAViewModel {
        readonly Client client;

        public PALocksViewModel(Client client, INavigationService navigation, RenritoPhoneCoreApi core, string coreToken = "") : base(navigation, core, coreToken) {
            this.client = client;
            Title = client.Fullname;
        }

        public string Firstname => client.Firstname;
    }
}
