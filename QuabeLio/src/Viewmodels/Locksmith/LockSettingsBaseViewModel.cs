/*
 * Backs a lock settings screen where each switch sends one setting of the selected lock to the
 * server and shows the result. Each toggle command runs a private handler that stops on
 * unsupported, null or unchanged input. Otherwise it sets IsBusy, shows progress and sends a
 * request through core with coreToken. On success it writes the new value to both the bindable
 * property and SelectedLock. On a rejected response or an exception it sets the bindable property
 * to the opposite of the requested value and shows an alert; the commands run only while IsBusy is
 * false, and OnIsBusyChanged re-evaluates them.
 */
using SharedCore;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Model;
using SharedResources.Resources;
using SharedUI.Navigation;
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using DalviDex.AssistedLiving.DigitalKey;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Request;
using DalviDex.AssistedLiving.DigitalKey.Response;
using TellaRen;
using TellaRen.Exceptions;

namespace QuabeLio.Viewmodels.Locksmith
{
    /// <summary>
    /// Subclasses must supply SupportsWritingSettings and WriteSettingsCommand; OnIsBusyChanged
    /// refreshes that command together with the three toggle commands.
    /// </summary>
    internal abstract class LockSettingsBaseViewModel : HomeCareViewModel
    {
        private bool liftDoorHandleBeforeLocking;
        /// <summary>
        /// Set once in the constructor. The handlers update its flags only after the server accepts
        /// a change, so the handlers compare each toggle against the last accepted value.
        /// </summary>
        public Lock SelectedLock { get; }

        public abstract bool SupportsWritingSettings { get; }
        /// <summary>
        /// Defaults to false and has a setter, so a subclass or caller must turn it on for locks
        /// with an adjustable range.
        /// </summary>
        public virtual bool SupportsAdjustableBLERange { get; set; } = false;
        /// <summary>
        /// This and the next two capabilities hold only for client locks unless a subclass
        /// overrides them. A handler whose capability is false returns without sending anything.
        /// </summary>
        public virtual bool SupportsLiftDoorHandleBeforeLocking => SelectedLock.Category == LockCategoryType.ClientLock;
        public virtual bool SupportsSluggishDoor => SelectedLock.Category == LockCategoryType.ClientLock;
        public virtual bool SupportsLatchbolt => SelectedLock.Category == LockCategoryType.ClientLock;

        public abstract AsyncCommand WriteSettingsCommand { get; }
        /// <summary>
        /// Bound to the switch. The handler sets it to the accepted value, or to the opposite of
        /// the requested value when the change fails.
        /// </summary>
        public bool LiftDoorHandleBeforeLocking
        {
            get => liftDoorHandleBeforeLocking;
            set => SetProperty(ref liftDoorHandleBeforeLocking, value);
        }
        private bool sluggishDoor;
        public bool SluggishDoor
        {
            get => sluggishDoor;
            set => SetProperty(ref sluggishDoor, value);
        }
        private bool latchbolt;
        public bool Latchbolt
        {
            get => latchbolt;
            set => SetProperty(ref latchbolt, value);
        }

        /// <summary>
        /// In this class this is a plain auto-property that raises no change notification; it is
        /// virtual so a subclass can add its own handling.
        /// </summary>
        public virtual short BLERange { get; set; }

        public AsyncCommand<ToggledEventArgs> SwitchLiftDoorHandleBeforeLockingCommand { get; }
        public AsyncCommand<ToggledEventArgs> SwitchSluggishDoorCommand { get; }
        public AsyncCommand<ToggledEventArgs> SwitchLatchboltCommand { get; }

        protected LockSettingsBaseViewModel(Lock selectedLock, INavigationService navigation, RenritoPhoneCoreApi core, string coreToken)
         : base(navigation, core, coreToken)
        {
            this.SelectedLock = selectedLock;

            Title = SharedResource.TextLocksmithSettings;

            // The starting switch states are copied from the lock, so they match the stored values
            // that the handlers compare against.
            LiftDoorHandleBeforeLocking = SelectedLock.RequiresLiftedDoorHandleBeforeLocking;
            SluggishDoor = SelectedLock.SluggishDoor;
            Latchbolt = SelectedLock.Latchbolt;

            // The !IsBusy check is re-read only when the command is told its state changed, which
            // OnIsBusyChanged does.
            SwitchLiftDoorHandleBeforeLockingCommand = new AsyncCommand<ToggledEventArgs>(SwitchLiftDoorHandleBeforeLocking, parameter => !IsBusy);
            SwitchSluggishDoorCommand = new AsyncCommand<ToggledEventArgs>(SwitchSluggishDoor, parameter => !IsBusy);
            SwitchLatchboltCommand = new AsyncCommand<ToggledEventArgs>(SwitchLatchbolt, parameter => !IsBusy);

        }


        /// <summary>
        /// Runs the base handling first, then re-evaluates every command so that all switches and
        /// the write command are disabled while a request is running.
        /// </summary>
        protected async override Task OnIsBusyChanged()
        {
            await base.OnIsBusyChanged();
            WriteSettingsCommand.ChangeCanExecute();
            SwitchLiftDoorHandleBeforeLockingCommand.ChangeCanExecute();
            SwitchSluggishDoorCommand.ChangeCanExecute();
            SwitchLatchboltCommand.RaiseCanExecuteChanged();

        }

        /// <summary>
        /// Tag passed to every Logger call in this class.
        /// </summary>
        const string DEBUG_TAG = nameof(LockSettingsBaseViewModel);

        /// <summary>
        /// Sends the lift-door-handle setting for the selected lock and keeps the switch, the lock
        /// and the server in agreement.
        /// </summary>
        private async Task SwitchLiftDoorHandleBeforeLocking(ToggledEventArgs parameter)
        {
            if (!SupportsLiftDoorHandleBeforeLocking)
                return;

            if (parameter == null)
                return;

            var eventArgs = parameter as ToggledEventArgs;

            // Compares against SelectedLock rather than the bound property. Example: if the stored
            // value is false and the switch reports false, nothing is sent; if it reports true, a
            // request follows.
            if (SelectedLock.RequiresLiftedDoorHandleBeforeLocking == eventArgs.Value)
                return;

            // Setting IsBusy triggers OnIsBusyChanged, which disables all toggle commands until
            // the finally block clears it.
            IsBusy = true;

            await navigation.ShowProgress();

            Exception innerException = null;
            try
            {
                SetRequiresLiftedDoorHandleBeforeLockingRequest request = new SetRequiresLiftedDoorHandleBeforeLockingRequest(SelectedLock.ObjectId, eventArgs.Value) { Token = coreToken };
                SetRequiresLiftedDoorHandleBeforeLockingResponse response = await core.ProcessRequest<SetRequiresLiftedDoorHandleBeforeLockingRequest, SetRequiresLiftedDoorHandleBeforeLockingResponse>(request);
                // If the server rejects the change, the switch is set back to the opposite of the
                // requested value. The return still runs the finally block, which hides progress
                // and clears IsBusy; innerException stays null, so no second alert is shown.
                if (response.Success == false)
                {
                    LiftDoorHandleBeforeLocking = !eventArgs.Value;
                    await navigation.ShowAlert(string.Format(SharedResource.TextUnableToChangeSetting, SharedResource.TextLiftDoorHandleBeforeLocking));
                    return;
                }
                // The lock object is updated only here, after success, so a later toggle is
                // compared with the value the server accepted.
                LiftDoorHandleBeforeLocking = eventArgs.Value;
                SelectedLock.RequiresLiftedDoorHandleBeforeLocking = LiftDoorHandleBeforeLocking;

            }
            catch (SharedCoreException ex) when (ex.GetEnumErrorCode() == SharedCoreErrorCode.ServerContactFailed)
            {
                // The when filter lets only ServerContactFailed reach this clause, where it is
                // logged at Info level. A SharedCoreException with any other code is not caught
                // here.
                innerException = ex;
                Logger.Info(DEBUG_TAG, $"ServerContactFailed when setting RequireLiftDoorHandleBeforeLocking, new value {eventArgs?.Value}.");
            }
            catch (TellaRenException ex)
            {
                innerException = ex;
                Logger.Error(DEBUG_TAG, $"{nameof(TellaRenException)} when setting RequireLiftDoorHandleBeforeLocking, new value {eventArgs?.Value}. Exception: {innerException}", ex);
            }
            catch (Exception ex)
            {
                innerException = ex;
                Logger.Error(DEBUG_TAG, $"UnhandledException when setting RequireLiftDoorHandleBeforeLocking, new value {eventArgs?.Value}. Exception: {innerException}", ex);
            }
            finally
            {
                // The finally block runs on success, on a rejected response and on every
                // exception, so progress is always hidden and IsBusy always cleared.
                await navigation.HideProgress();
                if (innerException != null)
                {
                    // A lost server connection gets an alert that joins the unable-to-change text
                    // for this setting, two blank lines and the reason text. Every other exception
                    // goes to ShowErrorAlert.
                    if (innerException is SharedCoreException sce && sce.GetEnumErrorCode() == SharedCoreErrorCode.ServerContactFailed)
                    {
                        string message = string.Format(SharedResource.TextUnableToChangeSetting, SharedResource.TextLiftDoorHandleBeforeLocking);
                        await navigation.ShowAlert($"{message}{Environment.NewLine}{Environment.NewLine}" +
                                              $"{SharedResource.TextReson} {SharedResource.ExceptionServerContactFailed}");
                    }
                    else
                    {
                        await navigation.ShowErrorAlert(innerException);
                    }
                    // After an exception the switch is set to the opposite of what was asked.
                    // Example: turning it on (Value true) and losing the connection leaves it off.
                    LiftDoorHandleBeforeLocking = !eventArgs.Value;
                }
                // IsBusy is cleared last, after the alerts have been awaited, so the switches stay
                // disabled while an alert is open.
                IsBusy = false;

            }
        }

        /// <summary>
        /// Same flow as SwitchLiftDoorHandleBeforeLocking, for the sluggish-door setting and
        /// SelectedLock.SluggishDoor.
        /// </summary>
        private async Task SwitchSluggishDoor(ToggledEventArgs parameter)
        {
            if (!SupportsSluggishDoor)
                return;

            if (parameter == null)
                return;

            var eventArgs = parameter as ToggledEventArgs;

            // A toggle that matches the stored lock value sends no request.
            if (SelectedLock.SluggishDoor == eventArgs.Value)
                return;

            IsBusy = true;

            await navigation.ShowProgress();

            Exception innerException = null;

            try
            {
                SetSluggishDoorRequest request = new SetSluggishDoorRequest(SelectedLock.ObjectId, eventArgs.Value) { Token = coreToken };
                SetSluggishDoorResponse response = await core.ProcessRequest<SetSluggishDoorRequest, SetSluggishDoorResponse>(request);
                if (response.Success == false)
                {
                    SluggishDoor = !eventArgs.Value;
                    await navigation.ShowAlert(string.Format(SharedResource.TextUnableToChangeSetting, SharedResource.TextSluggishDoor));
                    return;
                }
                SluggishDoor = eventArgs.Value;
                // Keeps the lock in step with the accepted value for the next comparison.
                SelectedLock.SluggishDoor = SluggishDoor;

            }
            catch (SharedCoreException ex) when (ex.GetEnumErrorCode() == SharedCoreErrorCode.ServerContactFailed)
            {
                innerException = ex;
                Logger.Info(DEBUG_TAG, $"ServerContactFailed when setting {nameof(SluggishDoor)}, new value {eventArgs?.Value}.");
            }
            catch (TellaRenException ex)
            {
                innerException = ex;
                Logger.Error(DEBUG_TAG, $"{nameof(TellaRenException)} when setting {nameof(SluggishDoor)}, new value {eventArgs?.Value}. Exception: {innerException}", ex);
            }
            catch (Exception ex)
            {
                innerException = ex;
                Logger.Error(DEBUG_TAG, $"UnhandledException when setting {nameof(SluggishDoor)}, new value {eventArgs?.Value}. Exception: {innerException}", ex);
            }
            finally
            {
                await navigation.HideProgress();
                if (innerException != null)
                {
                    if (innerException is SharedCoreException sce && sce.GetEnumErrorCode() == SharedCoreErrorCode.ServerContactFailed)
                    {
                        string message = string.Format(SharedResource.TextUnableToChangeSetting, SharedResource.TextSluggishDoor);
                        await navigation.ShowAlert($"{message}{Environment.NewLine}{Environment.NewLine}" +
                                              $"{SharedResource.TextReson} {SharedResource.ExceptionServerContactFailed}");
                    }
                    else
                    {
                        await navigation.ShowErrorAlert(innerException);
                    }
                    // Restores the switch to the opposite of the requested value after an
                    // exception.
                    SluggishDoor = !eventArgs.Value;
                }
                IsBusy = false;

            }
        }
        /// <summary>
        /// Same flow for the latchbolt setting. The guards are joined into one condition, which
        /// also checks IsBusy, so a call made while another request is running returns at once.
        /// </summary>
        private async Task SwitchLatchbolt(ToggledEventArgs parameter)
        {
            if (IsBusy || !SupportsLatchbolt || parameter == null || SelectedLock.Latchbolt == parameter.Value)
                return;

            IsBusy = true;

            await navigation.ShowProgress();

            Exception innerException = null;

            try
            {
                SetLatchboltRequest request = new SetLatchboltRequest(SelectedLock.ObjectId, parameter.Value) { Token = coreToken };
                SetLatchboltResponse response = await core.ProcessRequest<SetLatchboltRequest, SetLatchboltResponse>(request);
                // On rejection the switch is reverted; the finally block still hides progress and
                // clears IsBusy.
                if (response.Success == false)
                {
                    Latchbolt = !parameter.Value;
                    await navigation.ShowAlert(string.Format(SharedResource.TextUnableToChangeSetting, SharedResource.TextLatchbolt));
                    return;
                }
                Latchbolt = parameter.Value;
                SelectedLock.Latchbolt = Latchbolt;

            }
            catch (SharedCoreException ex) when (ex.GetEnumErrorCode() == SharedCoreErrorCode.ServerContactFailed)
            {
                innerException = ex;
                Logger.Info(DEBUG_TAG, $"ServerContactFailed when setting {nameof(Latchbolt)}, new value {parameter?.Value}.");
            }
            catch (TellaRenException ex)
            {
                innerException = ex;
                Logger.Error(DEBUG_TAG, $"{nameof(TellaRenException)} when setting {nameof(Latchbolt)}, new value {parameter?.Value}. Exception: {innerException}", ex);
            }
            catch (Exception ex)
            {
                innerException = ex;
                Logger.Error(DEBUG_TAG, $"UnhandledException when setting {nameof(Latchbolt)}, new value {parameter?.Value}. Exception: {innerException}", ex);
            }
            finally
            {
                await navigation.HideProgress();
                if (innerException != null)
                {
                    if (innerException is SharedCoreException sce && sce.GetEnumErrorCode() == SharedCoreErrorCode.ServerContactFailed)
                    {
                        string message = string.Format(SharedResource.TextUnableToChangeSetting, SharedResource.TextLatchbolt);
                        await navigation.ShowAlert($"{message}{Environment.NewLine}{Environment.NewLine}" +
                                              $"{SharedResource.TextReson} {SharedResource.ExceptionServerContactFailed}");
                    }
                    else
                    {
                        await navigation.ShowErrorAlert(innerException);
                    }
                    // Example: asking to turn the latchbolt off (Value false) and getting an
                    // exception sets Latchbolt back to true.
                    Latchbolt = !parameter.Value;
                }
                IsBusy = false;

            }
        }

    }
}
