/*
 * Offers the user an app upgrade described by a SoftwareUpgradeInformation instance. The
 * constructor builds a grid with three rows: scrolling text about the version, an upgrade button
 * and a later button. The text shows a channel label only for test builds and release notes only
 * when there are some. "Later" disables itself, raises UpgradeDelayed and closes the modal.
 * "Upgrade" shows progress, sends an UpdateApplicationSoftwareRequest to the core and hides the
 * progress, then raises UpgradeFailed after an error alert or raises UpgradeStarted. CleanUpPage
 * drops the UpgradeDelayed subscribers.
 */
using SharedUI.Controls.Buttons;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.ViewModels;
using System;
using System.Threading.Tasks;
using SharedResources.AutomationIds;
using SharedResources.Images;
using SharedResources.Styles;
using SharedUI;
using Xamarin.Forms;
using SharedCore.Request;
using SharedCore.Logging;
using SharedCore.Device;
using SharedCore.Model;

namespace SharedUI.Pages
{
    public class SoftwareUpdatePage : AbstractRenritoModalPage
    {
        private const string DEBUG_TAG = nameof(SoftwareUpdatePage);

        /// <summary>
        /// Kept as a field so SkipButton_Clicked can disable it; the update button needs no such
        /// reference.
        /// </summary>
        private readonly Button skipButton;

        /// <summary>
        /// UpgradeDelayed and UpgradeStarted are always raised with true; UpgradeFailed carries the
        /// exception caught from the upgrade request.
        /// </summary>
        public event EventHandler<Boolean> UpgradeDelayed;
        public event EventHandler<Exception> UpgradeFailed;
        public event EventHandler<bool> UpgradeStarted;

        private readonly SoftwareUpgradeInformation softwareUpgradeInformation;

        public SoftwareUpdatePage(INavigationService navigation, SoftwareUpdateViewModel viewModel, SoftwareUpgradeInformation softwareUpgradeInformation) : base(navigation, viewModel, false, false)
        {
            PageTitle = SharedResources.Resources.SharedResource.ButtonUpgrade;
            this.SetAutomationId(AutomationIds.Shared.SoftwareUpdatePage.Page);

            BackgroundImageSource = SharedControls.LoadImageSource(SharedImages.BackgroundImage);

            this.softwareUpgradeInformation = softwareUpgradeInformation;

            var grid = new Grid();
            grid.Padding = SharedStyles.GetThickness16(true, false, true, true);
            // The first row takes all remaining height, and the two Auto rows size to their
            // content below it.
            grid.RowDefinitions.Add(new RowDefinition()
            {
                Height = GridLength.Star
            });
            grid.RowDefinitions.Add(new RowDefinition()
            {
                Height = GridLength.Auto
            });
            grid.RowDefinitions.Add(new RowDefinition()
            {
                Height = GridLength.Auto
            });

            var layout = SharedControls.GetMainLayout();
            layout.Spacing = 8;
            layout.BackgroundColor = Color.Transparent;
            layout.Orientation = StackOrientation.Vertical;

            var updateButton = new RenritoButton()
            {
                Text = SharedResources.Resources.SharedResource.ButtonUpgrade
            };
            updateButton.SetAutomationId(SharedResources.AutomationIds.AutomationIds.Shared.SoftwareUpdatePage.UpdateNowButton);
            updateButton.Clicked += UpdateButton_Clicked;
            skipButton = new RenritoButton()
            {
                Text = SharedResources.Resources.SharedResource.ButtonUpgradeLater
            };
            skipButton.SetAutomationId(SharedResources.AutomationIds.AutomationIds.Shared.SoftwareUpdatePage.UpdateLaterButton);
            skipButton.Clicked += SkipButton_Clicked;

            layout.Children.Add(SharedControls.GetSpacerLarge(Color.Transparent));
            layout.Children.Add(SharedControls.GetLabelCenter(SharedResources.Resources.SharedResource.TextNewAppVersionAvaible, NamedSize.Large));
            layout.Children.Add(SharedControls.GetLabelCenter($"{softwareUpgradeInformation.Version}", NamedSize.Medium));

            // A channel label is shown only for TestFlight and AlphaBeta sources; other sources
            // show none.
            if(softwareUpgradeInformation.UpdateType == InstallationSourceType.TestFlight || softwareUpgradeInformation.UpdateType == InstallationSourceType.AlphaBeta)
            {
                layout.Children.Add(SharedControls.GetLabelCenter($"{softwareUpgradeInformation.UpdateType}", NamedSize.Medium));
            }

            // Release notes are skipped when they are null, empty or whitespace.
            if (!string.IsNullOrWhiteSpace(softwareUpgradeInformation.AvailableVersionReleaseNotes))
            {
                layout.Children.Add(SharedControls.GetLabelCenter($"{softwareUpgradeInformation.AvailableVersionReleaseNotes}", NamedSize.Medium));
            }

            layout.Children.Add(SharedControls.GetLabelCenter(SharedResources.Resources.SharedResource.TextAppUpgradeInstructions, NamedSize.Medium));

            var scrollView = new ScrollView()
            {
                Content = layout
            };

            grid.AddChild(scrollView, 0, 0);
            grid.AddChild(updateButton, 1, 0);
            grid.AddChild(skipButton, 2, 0);

            Content = grid;
        }

        private async void SkipButton_Clicked(object sender, EventArgs e)
        {
            // Disabled before the event and the await, so a second tap while the modal is closing
            // does not raise UpgradeDelayed again.
            skipButton.IsEnabled = false;
            UpgradeDelayed?.Invoke(this, true);
            await navigation.PopModalAsync();
        }

        private async void UpdateButton_Clicked(object sender, EventArgs e)
        {
            await navigation.ShowProgress(SharedResources.Resources.SharedResource.TextUpgrading, false, true);
            // The exception is kept instead of handled inside catch, so HideProgress runs in both
            // outcomes before any alert or event.
            Exception upgradeException = null;
            try
            {
                //Application update trigger
                UpdateApplicationSoftwareRequest upgradeRequest = new UpdateApplicationSoftwareRequest()
                {
                    SoftwareUpgradeInformation = softwareUpgradeInformation
                };
                // Awaited, so an exception thrown by the request pipeline reaches the catch below.
                await SharedAppUI.Core.ProcessRequest<UpdateApplicationSoftwareRequest, SharedCore.Response.UpdateApplicationSoftwareResponse>(upgradeRequest);
            }
            catch (Exception ex)
            {
                upgradeException = ex;
                Logger.Error(DEBUG_TAG, $@"Unhandled Exception when triggering app upgrade. Exception: {upgradeException}", upgradeException);
            }
            await navigation.HideProgress();

            if (upgradeException != null)
            {
                // UpgradeFailed is raised only after the awaited error alert returns.
                await navigation.ShowErrorAlert(upgradeException);
                UpgradeFailed?.Invoke(this, upgradeException);
            }
            else
            {
                // On success the page stays open and does not pop itself; subscribers are only
                // told that the upgrade started.
                UpgradeStarted?.Invoke(this, true);
            }
        }

        /// <summary>
        /// Only logs; all content is built in the constructor.
        /// </summary>
        public override Task InitializePage()
        {
            Logger.Info(DEBUG_TAG, "Page is initializing", "InitializePage");

            return Task.CompletedTask;
        }

        /// <summary>
        /// Base cleanup runs first, then UpgradeDelayed subscribers are released; UpgradeFailed and
        /// UpgradeStarted keep theirs.
        /// </summary>
        public override void CleanUpPage()
        {
            base.CleanUpPage();
            UpgradeDelayed = null;
        }
    }
}
