using SharedCore;
using SharedUI.Navigation;

namespace SharedUI.ViewModels
{
    /// <summary>
    /// View model of the software update page; the page itself runs the update through the core.
    /// </summary>
    public class SoftwareUpdateViewModel : AbstractRenritoViewModel<ISharedCore>
    {
        public SoftwareUpdateViewModel(INavigationService navigation, ISharedCore core) : base(navigation, core, string.Empty)
        {
        }
    }
}
