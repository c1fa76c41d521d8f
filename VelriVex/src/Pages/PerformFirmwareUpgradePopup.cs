/*
 * Shows a confirmation popup for a lock's critical firmware upgrade. The constructor lays out the
 * popup with the OK button disabled. InitializePage then finds the lock by id, creates
 * FirmwareUpgradeHelpers for it and the holder id, and asks the helpers for the critical firmware.
 * OK is enabled only when such firmware is found. StartUpgrade relies on the three fields
 * InitializePage sets, and Cancel only closes the popup.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SharedCore.Logging;
using SharedResources.AutomationIds;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedUI;
using SharedUI.Helpers;
using SharedUI.Pages;
using Xamarin.Forms;
using DalviDex.AssistedLiving.DigitalKey.Model;
using VelriVex.Helpers;

namespace VelriVex.Pages
{
    /// <summary>
    /// Offers the critical firmware of a lock: InitializePage looks up the lock and its critical
    /// firmware; the start button closes the popup and runs the upgrade that fits the lock's
    /// protocol through FirmwareUpgradeHelpers, which shows its own progress and errors.
    /// </summary>
    public class PerformFirmwareUpgradePopup : AbstractPopupPage
    {
        private const string DEBUG_TAG = nameof(PerformFirmwareUpgradePopup);

        /// <summary>
        /// Both ids are read only in InitializePage, for the lock lookup and for the helpers.
        /// </summary>
        private readonly string lockId;
        private readonly string objectHolderId;
        private readonly Button completeButton;

        /// <summary>
        /// These are null until InitializePage runs, and they stay null when no lock matches
        /// lockId.
        /// </summary>
        private Lock lockDevice;
        private FirmwareFile criticalFirmware;
        private FirmwareUpgradeHelpers firmwareUpgradeHelpers;

        /// <summary>
        /// From a lock operation on behalf of clients; the first client is the lock's holder.
        /// </summary>
        public PerformFirmwareUpgradePopup(string lockId, List<string> clientIds) : this(lockId, clientIds?.FirstOrDefault() ?? string.Empty)
        {
        }

        /// <summary>
        /// The page automation id is handed to the base popup page.
        /// </summary>
        public PerformFirmwareUpgradePopup(string lockId, string objectHolderId) : base(AutomationIds.DalviDexShared.PerformFirmwareUpgradePopup.Page)
        {
            this.lockId = lockId;
            this.objectHolderId = objectHolderId;

            var title = SharedControls.GetLabelCenter(SharedResource.TextCriticalFirmwareUpgrade, NamedSize.Large);
            var question = SharedControls.GetLabelCenter(SharedResource.TextAskFirmwareUpgradeQuestion, NamedSize.Medium);

            completeButton = new Button
            {
                Text = SharedResource.ButtonOk,
                TextColor = SharedStyles.PrimaryTextColorLight,
                BackgroundColor = SharedStyles.PayDayGreen,
                // Enabled once InitializePage has found a critical firmware.
                IsEnabled = false,
                Command = new Command(async () => await StartUpgrade()),
            };
            completeButton.SetAutomationId(AutomationIds.DalviDexShared.PerformFirmwareUpgradePopup.CompleteButton);

            // Cancel only closes the popup and leaves every upgrade field untouched.
            var cancelButton = new Button
            {
                Text = SharedResource.ButtonCancel,
                TextColor = SharedStyles.PrimaryTextColor,
                BackgroundColor = SharedStyles.DirtyWhite,
                Command = new Command(async () => await SharedAppUI.Current.NavigationService.PopPopupAsync()),
            };
            cancelButton.SetAutomationId(AutomationIds.DalviDexShared.PerformFirmwareUpgradePopup.CancelButton);

            Content = new Frame
            {
                Margin = SharedStyles.GetThickness16(),
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = SharedStyles.BackgroundColor,
                Content = new StackLayout
                {
                    Children = { title, question, completeButton, cancelButton },
                },
            };
        }

        public override async Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, "Page is initializing");

            var core = AbstractVelriVex.Core;
            // This token serves the lock lookup and is also kept by the helpers for the upgrade
            // calls that follow.
            var coreToken = await SharedAppUI.AppToken();

            lockDevice = await VelriVex.Helpers.Common.FindLockByLockId(core, coreToken, lockId);
            if (lockDevice != null)
            {
                // Helpers exist only for a found lock; without one, criticalFirmware stays null.
                firmwareUpgradeHelpers = new FirmwareUpgradeHelpers(lockDevice, objectHolderId, SharedAppUI.Current.NavigationService, core, coreToken);
                criticalFirmware = await firmwareUpgradeHelpers.GetAvailableCriticalFirmware();
            }

            // If the lock is missing or has no critical firmware, OK stays disabled, so the button
            // cannot reach StartUpgrade while its fields are null.
            completeButton.IsEnabled = criticalFirmware != null;
        }

        /// <summary>
        /// The page makes no subscriptions of its own, so there is nothing to undo here.
        /// </summary>
        public override void CleanUpPage()
        {
        }

        /// <summary>
        /// The popup is closed first, so the helpers' progress and questions are not hidden behind
        /// it.
        /// </summary>
        private async Task StartUpgrade()
        {
            await SharedAppUI.Current.NavigationService.PopPopupAsync();

            // The log records the lock's serial number and the firmware name.
            Logger.Info(DEBUG_TAG, $"Starting critical firmware upgrade of lock {lockDevice.SerialNumber} with {criticalFirmware.Name}");

            // Only Gunhild-protocol locks take the Gunhild path; every other protocol value goes
            // to the legacy upgrade.
            if (lockDevice.Protocol == LockProtocolType.Gunhild)
            {
                await firmwareUpgradeHelpers.DoGunhildFirmwareUpgrade(criticalFirmware);
            }
            else
            {
                await firmwareUpgradeHelpers.DoLegacyFirmwareUpgrade(criticalFirmware);
            }
        }
    }
}
