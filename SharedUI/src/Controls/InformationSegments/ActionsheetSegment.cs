/*
 * A centered, tappable action row. Each constructor stores a callback and wraps it in the grid's
 * Command. When tapped, the Command shows navigation progress if a service was given, awaits any
 * OnSegmentTapped handler, then runs the stored callback. Progress is hidden in a finally block
 * even if the callback throws. The generic subclass swaps the stored callback for one that awaits
 * a result and raises OnResult with that value and ShouldPopActionsheet. IsDestructive switches
 * the text between the normal and warning colors.
 */
using System;
using System.Threading.Tasks;
using SharedCore.Helpers;
using SharedResources.Styles;
using SharedUI.Navigation;
using Xamarin.Forms;

namespace SharedUI.Controls.InformationSegments
{
    public class ActionsheetSegment : InformationSegmentWithMultipleLines
    {
        public event AsyncEventHandlerHelper.SingleAsyncEventHandler OnSegmentTapped;

        public bool ShouldPopActionsheet { get; set; } = true;

        /// <summary>
        /// The Command lambdas read this field when tapped rather than the constructor argument.
        /// That lets a subclass replace it after the base constructor has run.
        /// </summary>
        protected Func<Task> command = () => Task.CompletedTask;
        protected Func<Object, Task> parameterCommand = (parameter) => Task.CompletedTask;

        public ActionsheetSegment(string information, Func<Task> command, INavigationService navigation = null) : base(information)
        {
            Information.HorizontalOptions = LayoutOptions.CenterAndExpand;
            Information.HorizontalTextAlignment = TextAlignment.Center;
            Information.VerticalTextAlignment = TextAlignment.Center;

            Information.TextColor = SharedStyles.BlueMonday;
            this.command = command;
            // The finally block hides progress even if the OnSegmentTapped handler or the callback
            // throws.
            Command = new Command(async () => { if (navigation != null) await navigation.ShowProgress(); try { if (OnSegmentTapped != null) await OnSegmentTapped(); await this.command(); } finally { if (navigation != null) await navigation.HideProgress(); } });
        }

        public ActionsheetSegment(string information, Func<Object, Task> command, INavigationService navigation = null) : base(information)
        {
            Information.HorizontalOptions = LayoutOptions.CenterAndExpand;
            Information.HorizontalTextAlignment = TextAlignment.Center;
            Information.VerticalTextAlignment = TextAlignment.Center;

            Information.TextColor = SharedStyles.BlueMonday;
            parameterCommand = command;
            // Same flow as the other constructor, except the Command's parameter is passed on to
            // the callback.
            Command = new Command(async (parameter) => { if (navigation != null) await navigation.ShowProgress(); try { if (OnSegmentTapped != null) await OnSegmentTapped(); await parameterCommand(parameter); } finally { if (navigation != null) await navigation.HideProgress(); } });
        }

        bool isDestructive;
        public bool IsDestructive
        {
            get
            {
                return isDestructive;
            }
            set
            {
                isDestructive = value;
                // Setting false restores the same blue the constructors apply.
                if (isDestructive)
                {
                    Information.TextColor = SharedStyles.TomatoRed;
                }
                else
                {
                    Information.TextColor = SharedStyles.BlueMonday;
                }
            }
        }
    }

    public class ActionsheetWithResultSegment<T> : ActionsheetSegment
    {
        public event EventHandler<ActionsheetSegmentResultEventArgs<T>> OnResult;

        public ActionsheetWithResultSegment(string information, Func<Task<T>> command, INavigationService navigation = null) : base(information, command, navigation)
        {
            // Replaces the field the base Command invokes. The base constructor stored this
            // command unwrapped as a Func<Task>, so without this its result would be discarded.
            this.command = async () =>
            {
                T result = await command();
                // ShouldPopActionsheet is read at tap time, so changing it after construction
                // still takes effect.
                OnResult?.Invoke(this, new ActionsheetSegmentResultEventArgs<T>(result, ShouldPopActionsheet));
            };
        }

        public ActionsheetWithResultSegment(string information, Func<Object, Task<T>> command, INavigationService navigation = null) : base(information, command, navigation)
        {
            parameterCommand = async (parameter) =>
            {
                T result = await command(parameter);
                OnResult?.Invoke(this, new ActionsheetSegmentResultEventArgs<T>(result, ShouldPopActionsheet));
            };
        }
    }

    public class ActionsheetSegmentResultEventArgs<T> : EventArgs
    {
        public ActionsheetSegmentResultEventArgs(T result, bool shouldPopOnResult)
        {
            Result = result;
            ShouldPopOnResult = shouldPopOnResult;
        }
        public T Result { get; }
        public bool ShouldPopOnResult { get; }
    }
}
