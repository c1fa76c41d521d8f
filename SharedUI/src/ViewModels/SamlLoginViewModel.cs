/*
 * A login view model that only passes navigation, core and token to its base class and adds no
 * members or behaviour of its own.
 */
using SharedCore;
using SharedCore.Exceptions;
using SharedUI.Controls;
using SharedUI.Controls.InformationSegments;
using SharedUI.Controls.Layouts;
using SharedUI.Controls.ViewCells;
using SharedUI.Navigation;
using SharedUI.Popup;
using Xamarin.Forms;

namespace SharedUI.ViewModels
{
    public class SamlLoginViewModel : AbstractRenritoViewModel<ISharedCore>
    {
        public SamlLoginViewModel(INavigationService navigation, ISharedCore core, string coreToken) : base(navigation, core, coreToken)
        {
        }
    }
}
