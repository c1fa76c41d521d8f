/*
 * A view model for the flyout menu. It offers two commands: changing the log level through an
 * actionsheet and extracting the database. Both commands are enabled only while not busy, and
 * OnIsBusyChanged refreshes their enabled state whenever IsBusy flips.
 */
using NLog;
using SharedCore;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Settings;
using SharedCore.Settings.Model;
using SharedResources;
using SharedResources.AutomationIds;
using SharedResources.Images;
using SharedUI.Controls;
using SharedUI.Controls.InformationSegments;
using SharedUI.Navigation;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using SharedUI.Helpers;
using Logger = SharedCore.Logging.Logger;
using SharedResources.Resources;
using SharedUI.Popup;

namespace SharedUI.ViewModels
{
    public class SharedFlyoutMenuViewModel<C> : AbstractRenritoViewModel<C> where C : ISharedCore
    {
        public Command ChangeLogLevelCommand { get; }

        public Command ExtractDatabaseCommand { get; }

        public SharedFlyoutMenuViewModel(INavigationService navigation, C core, string coreToken) : base(navigation, core, coreToken)
        {
            ChangeLogLevelCommand = new Command(() => ChangeLogLevel().ForgetOrThrow(), () => !IsBusy);
            ExtractDatabaseCommand = new Command(() => ExtractDatabase().ForgetOrThrow(), () => !IsBusy);
        }

        /// <summary>
        /// The can-execute state is refreshed after the base handling, so bound buttons disable
        /// while an action runs.
        /// </summary>
        protected override async Task OnIsBusyChanged()
        {
            await base.OnIsBusyChanged();

            ChangeLogLevelCommand.ChangeCanExecute();
            ExtractDatabaseCommand.ChangeCanExecute();
        }

        /// <summary>
        /// Builds an actionsheet whose header shows the log level read from settings. Trace is left
        /// out. Each segment calls SetLogLevel with the level's string as its parameter. IsBusy is
        /// cleared before the sheet is pushed, so it covers only the building step.
        /// </summary>
        private Task ChangeLogLevel()
        {
            IsBusy = true;

            ActionsheetPopupPage actionsheet = new ActionsheetPopupPage(navigation, SharedResources.Resources.SharedResource.ChangeLogLevelHeader, $"{SharedResource.CurrentLogLevel}: {core.Settings.GetCoreSetting<string>(SharedSettingTypes.LogLevel)}");

            foreach (LogLevel logLevel in LogLevel.AllLoggingLevels)
            {
                if (logLevel == LogLevel.Trace)
                {
                    continue;
                }

                ActionsheetSegment actionsheetSegment = new ActionsheetSegment(logLevel.Name, SetLogLevel)
                {
                    CommandParameter = logLevel.ToString()
                };

                actionsheetSegment.SetAutomationId(string.Format(AutomationIds.Shared.SharedFlyoutMenuPage.LogLevelButton, logLevel.Name));
                actionsheet.AddSegment(actionsheetSegment);

                // Info and Debug are always shown. Every other level is visible only while
                // SpecialFeaturesEnabled is true.
                if (logLevel != LogLevel.Info && logLevel != LogLevel.Debug)
                {
                    actionsheetSegment.SetBinding(VisualElement.IsVisibleProperty, new Binding()
                    {
                        Source = SpecialFeaturesContext,
                        Path = nameof(SpecialFeaturesContext.SpecialFeaturesEnabled)
                    });
                }
            }

            IsBusy = false;

            return navigation.PushActionsheetAsync(actionsheet, true);
        }

        /// <summary>
        /// Any exception from the extraction is shown as an error alert. IsBusy is reset on both
        /// paths.
        /// </summary>
        private async Task ExtractDatabase()
        {
            IsBusy = true;

            try
            {
                await core.BaseStorage.ExtractDatabase();
                navigation.ShowAlert("Database extracted");
            }
            catch (Exception exc)
            {
                await navigation.ShowErrorAlert(exc);
            }

            IsBusy = false;
        }

        /// <summary>
        /// Ignores any parameter that is not a string. Otherwise it passes the level name and the
        /// core settings to the logger while busy.
        /// </summary>
        private async Task SetLogLevel(object parameter)
        {
            if (parameter is string logLevel)
            {
                IsBusy = true;

                await Logger.SetLogLevel(logLevel, core.Settings);

                IsBusy = false;
            }
        }
    }
}
