// Stands in for Xamarin.CommunityToolkit.ObjectModel.Internals.BaseAsyncCommand<TExecute, TCanExecute> (Xamarin.CommunityToolkit 1.x): an ICommand that runs a Task.
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.CommunityToolkit.ObjectModel.Internals
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class BaseAsyncCommand<TExecute, TCanExecute> : BaseCommand<TCanExecute>, ICommand
    {
        private readonly Func<TExecute, Task> execute;

        private readonly Action<Exception> onException;

        private readonly bool continueOnCapturedContext;

        private protected BaseAsyncCommand(
            Func<TExecute, Task> execute,
            Func<TCanExecute, bool> canExecute,
            Action<Exception> onException,
            bool continueOnCapturedContext,
            bool allowsMultipleExecutions)
            : base(canExecute, allowsMultipleExecutions)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute), $"{nameof(execute)} cannot be null");
            this.onException = onException;
            this.continueOnCapturedContext = continueOnCapturedContext;
        }

        private protected static Func<object, Task> ConvertExecute(Func<Task> execute)
        {
            if (execute == null)
            {
                return null;
            }
            return _ => execute();
        }

        private protected static Func<object, bool> ConvertCanExecute(Func<bool> canExecute)
        {
            if (canExecute == null)
            {
                return null;
            }
            return _ => canExecute();
        }

        /// <summary>
        /// Runs the task. It does not look at CanExecute. An exception goes to onException when there is one,
        /// else it is thrown to the caller.
        /// </summary>
        private protected async Task ExecuteAsync(TExecute parameter)
        {
            this.ExecutionCount++;

            try
            {
                await this.execute(parameter).ConfigureAwait(this.continueOnCapturedContext);
            }
            catch (Exception e) when (this.onException != null)
            {
                this.onException(e);
            }
            finally
            {
                if (--this.ExecutionCount <= 0)
                {
                    this.ExecutionCount = 0;
                }
            }
        }

        bool ICommand.CanExecute(object parameter)
        {
            switch (parameter)
            {
                case TCanExecute validParameter:
                    return this.CanExecute(validParameter);
                // In this stub a null parameter with a Nullable<T> TCanExecute throws, unlike
                // Execute below and unlike the toolkit, which passes default to CanExecute for
                // reference and Nullable types alike.
                case null when !typeof(TCanExecute).IsValueType:
                    return this.CanExecute(default);
                case null:
                    throw new InvalidOperationException($"Invalid type for parameter. Expected Type {typeof(TCanExecute)}");
                default:
                    throw new InvalidOperationException($"Invalid type for parameter. Expected Type {typeof(TCanExecute)}, but received Type {parameter.GetType()}");
            }
        }

        /// <summary>Starts the task and does not wait for it (a bound control's tap).</summary>
        void ICommand.Execute(object parameter)
        {
            switch (parameter)
            {
                case TExecute validParameter:
                    this.FireAndForget(this.ExecuteAsync(validParameter));
                    break;
                case null when !typeof(TExecute).IsValueType || Nullable.GetUnderlyingType(typeof(TExecute)) != null:
                    this.FireAndForget(this.ExecuteAsync(default));
                    break;
                case null:
                    throw new InvalidOperationException($"Invalid type for parameter. Expected Type {typeof(TExecute)}");
                default:
                    throw new InvalidOperationException($"Invalid type for parameter. Expected Type {typeof(TExecute)}, but received Type {parameter.GetType()}");
            }
        }

        /// <summary>An exception the task ends with goes to onException; with none it is rethrown, as an unhandled exception.</summary>
        private async void FireAndForget(Task task)
        {
            try
            {
                await task.ConfigureAwait(this.continueOnCapturedContext);
            }
            catch (Exception ex) when (this.onException != null)
            {
                this.onException(ex);
            }
        }
    }
}
