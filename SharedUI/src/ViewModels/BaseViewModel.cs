using System.Threading.Tasks;
using SharedCore;
using SharedUI.Navigation;

namespace SharedUI.ViewModels
{
    /// <summary>
    /// View model base that also names the event handler view models raise asynchronously (the
    /// raiser awaits the handler).
    /// </summary>
    public abstract class BaseViewModel<C> : AbstractRenritoViewModel<C>
        where C : ISharedCore
    {
        public delegate Task AsyncEventHandler<T>(object sender, T e);

        protected BaseViewModel(INavigationService navigation, C core, string coreToken) : base(navigation, core, coreToken)
        {
        }
    }
}
