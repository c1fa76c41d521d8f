// Stands in for Xamarin.CommunityToolkit.ObjectModel.AsyncCommand and AsyncCommand<T> (Xamarin.CommunityToolkit 1.x): commands that run a Task.
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel.Internals;

namespace Xamarin.CommunityToolkit.ObjectModel
{
    public class AsyncCommand<T> : BaseAsyncCommand<T, object>, IAsyncCommand<T>
    {
        public AsyncCommand(
            Func<T, Task> execute,
            Func<object, bool> canExecute = null,
            Action<Exception> onException = null,
            bool continueOnCapturedContext = false,
            bool allowsMultipleExecutions = true)
            : base(execute, canExecute, onException, continueOnCapturedContext, allowsMultipleExecutions)
        {
        }

        public AsyncCommand(
            Func<T, Task> execute,
            Func<bool> canExecute,
            Action<Exception> onException = null,
            bool continueOnCapturedContext = false,
            bool allowsMultipleExecutions = true)
            : this(execute, ConvertCanExecute(canExecute), onException, continueOnCapturedContext, allowsMultipleExecutions)
        {
        }

        public new Task ExecuteAsync(T parameter) => base.ExecuteAsync(parameter);
    }

    public class AsyncCommand : BaseAsyncCommand<object, object>, IAsyncCommand
    {
        public AsyncCommand(
            Func<Task> execute,
            Func<object, bool> canExecute = null,
            Action<Exception> onException = null,
            bool continueOnCapturedContext = false,
            bool allowsMultipleExecutions = true)
            : base(ConvertExecute(execute), canExecute, onException, continueOnCapturedContext, allowsMultipleExecutions)
        {
        }

        public AsyncCommand(
            Func<Task> execute,
            Func<bool> canExecute,
            Action<Exception> onException = null,
            bool continueOnCapturedContext = false,
            bool allowsMultipleExecutions = true)
            : this(execute, ConvertCanExecute(canExecute), onException, continueOnCapturedContext, allowsMultipleExecutions)
        {
        }

        public Task ExecuteAsync() => this.ExecuteAsync(null);
    }
}
