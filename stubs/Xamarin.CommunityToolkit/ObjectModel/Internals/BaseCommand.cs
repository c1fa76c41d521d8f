// Stands in for Xamarin.CommunityToolkit.ObjectModel.Internals.BaseCommand<T> (Xamarin.CommunityToolkit 1.x): can-execute state shared by the async commands.
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.ObjectModel.Internals
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract class BaseCommand<TCanExecute>
    {
        private readonly Func<TCanExecute, bool> canExecute;

        private readonly WeakEventManager weakEventManager = new WeakEventManager();

        private int executionCount;

        protected BaseCommand(Func<TCanExecute, bool> canExecute, bool allowsMultipleExecutions)
        {
            this.canExecute = canExecute ?? (_ => true);
            this.AllowsMultipleExecutions = allowsMultipleExecutions;
        }

        public event EventHandler CanExecuteChanged
        {
            add => this.weakEventManager.AddEventHandler(value);
            remove => this.weakEventManager.RemoveEventHandler(value);
        }

        /// <summary>True while an execution runs.</summary>
        public bool IsExecuting => this.ExecutionCount > 0;

        /// <summary>False when the command may not start again while it runs.</summary>
        public bool AllowsMultipleExecutions { get; }

        /// <summary>
        /// The running executions. For a command that may run only once at a time, starting and ending raise
        /// CanExecuteChanged, since CanExecute changes with them.
        /// </summary>
        protected int ExecutionCount
        {
            get => this.executionCount;
            set
            {
                bool shouldRaiseCanExecuteChanged = !this.AllowsMultipleExecutions
                    && ((this.executionCount == 0 && value > 0) || (this.executionCount > 0 && value == 0));

                this.executionCount = value;

                if (shouldRaiseCanExecuteChanged)
                {
                    this.RaiseCanExecuteChanged();
                }
            }
        }

        public bool CanExecute(TCanExecute parameter)
        {
            if (!this.AllowsMultipleExecutions && this.IsExecuting)
            {
                return false;
            }
            return this.canExecute(parameter);
        }

        /// <summary>Raises CanExecuteChanged on the main thread, where Forms handles binding events.</summary>
        public void RaiseCanExecuteChanged()
        {
            if (!Device.IsInvokeRequired)
            {
                this.weakEventManager.HandleEvent(this, EventArgs.Empty, nameof(CanExecuteChanged));
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => this.weakEventManager.HandleEvent(this, EventArgs.Empty, nameof(CanExecuteChanged)));
            }
        }

        /// <summary>The Xamarin.Forms.Command name of RaiseCanExecuteChanged.</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ChangeCanExecute() => this.RaiseCanExecuteChanged();
    }
}
