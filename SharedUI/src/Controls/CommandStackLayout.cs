/*
 * Makes a StackLayout act as a button. A tap, or TapObject, starts a transition that disables the
 * layout, shows OnCommandColor, executes the bound Command with CommandParameter, waits
 * OnCommandColorDelay and then restores the background and IsEnabled. Toggling IsEnabled notifies
 * the bound command of a can-execute change when it is a Command or an AsyncCommand.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Forms;

using SharedCore.Helpers;
using SharedResources.Styles;

using SharedUI.Interfaces;

namespace SharedUI.Controls
{
	public class CommandStackLayout : StackLayout, ICommandLayout
	{
		private readonly Command transitionCommand;

		public static readonly BindableProperty CommandProperty =
			BindableProperty.Create("Command", typeof(ICommand), typeof(CommandStackLayout));

		public static readonly BindableProperty CommandParameterProperty =
			BindableProperty.Create("CommandParameter", typeof(object), typeof(CommandStackLayout));

		/// <summary>
		/// This field is declared with default true, but the IsEnabled read and written in this
		/// class is the one inherited from VisualElement.
		/// </summary>
		public static readonly BindableProperty IsEnabledProperty =
			BindableProperty.Create("IsEnabled", typeof(bool), typeof(CommandStackLayout), true, BindingMode.Default);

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

		public CommandStackLayout()
		{
			// Transition is started without being awaited and its task is handed to ForgetOrThrow,
			// so the tap command returns at once.
			transitionCommand = new Command(() => Transition().ForgetOrThrow(), () => CanExecute());
			TapGestureRecognizer = new TapGestureRecognizer
			{
				Command = transitionCommand
			};
			GestureRecognizers.Add(TapGestureRecognizer);
			PropertyChanged += CommandGridLayout_PropertyChanged;
		}

		private void CommandGridLayout_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Transition's own IsEnabled writes also arrive here, so each tap raises can-execute
			// twice on the bound command.
			if (e.PropertyName == nameof(IsEnabled))
			{
				if (Command is Command command)
				{
					command?.ChangeCanExecute();
				}
				else if (Command is Xamarin.CommunityToolkit.ObjectModel.AsyncCommand asyncCommand)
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
			// Both a null Command and a Command that refuses the current parameter end the
			// transition before any visual change.
			if (Command == null || !Command.CanExecute(CommandParameter))
			{
				return;
			}

			// Disabling first turns CanExecute false, so taps within the delay (150 ms by default)
			// are ignored.
			IsEnabled = false;
			Color initialBackgroundColor = BackgroundColor;
			BackgroundColor = OnCommandColor;

			// The bound command runs synchronously here; the wait that follows only times the
			// colour flash.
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
