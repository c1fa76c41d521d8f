// Stands in for Xamarin.CommunityToolkit.ObjectModel.IAsyncCommand and IAsyncCommand<T> (Xamarin.CommunityToolkit 1.x): an ICommand whose work is a Task.
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.CommunityToolkit.ObjectModel
{
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync();

        void RaiseCanExecuteChanged();
    }

    public interface IAsyncCommand<T> : ICommand
    {
        Task ExecuteAsync(T parameter);

        void RaiseCanExecuteChanged();
    }
}
