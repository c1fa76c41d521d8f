/*
 * Makes a Grid act as a button. A tap, or a call to TapObject, runs an internal async command that
 * disables the grid, switches its background to OnCommandColor and executes the bound Command with
 * CommandParameter. It then waits OnCommandColorDelay and restores the old background and
 * IsEnabled. Changing IsEnabled re-raises can-execute on the bound command only when that command
 * is a Command or an AsyncCommand.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

using SharedResources.Styles;

using SharedUI.Interfaces;

namespace SharedUI.Controls
{
	public class CommandGridLayout : Grid, ITappable, ICommandLayout
	{
		private readonly IAsyncCommand transitionCommand;

		public static readonly BindableProperty CommandProperty =
			BindableProperty.Create("Command", typeof(ICommand), typeof(CommandGridLayout));

		public static readonly BindableProperty CommandParameterProperty =
			BindableProperty.Create("CommandParameter", typeof(object), typeof(CommandGridLayout));



		public ICommand Command
		{
			get { return (ICommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}

		public object CommandParameter
		{
			get { return GetValue(CommandParameterProperty); }
			set { SetValue(CommandParameterProperty, value); }
		}

		public Color OnCommandColor { get; set; } = SharedStyles.BackgroundGrayColor;

		public TimeSpan OnCommandColorDelay { get; set; } = TimeSpan.FromMilliseconds(150);

		public CommandGridLayout()
		{
			// The CanExecute gate makes a tap do nothing while the grid is disabled or has no
			// Command.
			transitionCommand = new AsyncCommand(() => Transition(), () => CanExecute());
			TapGestureRecognizer = new TapGestureRecognizer
			{
				Command = transitionCommand
			};
			GestureRecognizers.Add(TapGestureRecognizer);
			PropertyChanged += CommandGridLayout_PropertyChanged;
		}

		private void CommandGridLayout_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// The IsEnabled writes inside Transition also land here, so the bound command sees
			// can-execute change twice per tap.
			if (e.PropertyName == nameof(IsEnabled))
			{
				if (Command is Command command)
				{
					command?.ChangeCanExecute();
				}
				else if (Command is AsyncCommand asyncCommand)
				{
					asyncCommand?.RaiseCanExecuteChanged();
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void TapObject()
		{
			if (IsEnabled)
			{
				transitionCommand.Execute(default);
			}
		}

		protected TapGestureRecognizer TapGestureRecognizer { get; }

		private async Task Transition()
		{
			// The bound command's own can-execute with the current parameter also has to pass.
			if (Command == null || !Command.CanExecute(CommandParameter))
			{
				return;
			}

			// Disabling first makes CanExecute false, so repeated taps during the delay (150 ms by
			// default) are ignored.
			IsEnabled = false;
			Color initialBackgroundColor = BackgroundColor;
			BackgroundColor = OnCommandColor;

			// Execute is not awaited, so the delay times only the colour flash, not the command's
			// work.
			Command.Execute(CommandParameter);

			await Task.Delay(OnCommandColorDelay);

			BackgroundColor = initialBackgroundColor;
			IsEnabled = true;
		}

		private bool CanExecute()
		{
			return Command != null && IsEnabled;
		}
	}
}
