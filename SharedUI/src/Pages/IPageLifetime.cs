/*
 * Page hooks for asynchronous initialisation and synchronous clean-up.
 */
using System.Threading.Tasks;

namespace SharedUI.Pages
{
    public interface IPageLifetime
    {
        Task InitializePage();

        void CleanUpPage();
    }
}
