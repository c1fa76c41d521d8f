/*
 * Test page whose buttons each start a separate hardware or service check and report through the
 * logger, alerts, the progress dialog and two shared result controls. The logging button times two
 * styles of developer logging over the same random data. The one-shot button loads a FOTA firmware
 * image, or makes random bytes when none is downloaded, and writes it in a single Bluetooth write
 * to the device chosen in the devices picker. The lock-control button repeats unlock requests for
 * the first lock of a test client, as many times as the tries picker says, then passes the counts
 * to CheckResults, which fills the results list and the verdict label. The two long-running
 * handlers follow the same order: show progress, check Bluetooth permission, do the work, then
 * hide progress.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU;
using DFU = DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.DFU;
using DalviDex.AssistedLiving.DigitalKey.Model;
using DalviDex.AssistedLiving.DigitalKey.Request;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.Model;
using DalviDex.Bluetooth;
using DalviDex.Bluetooth.Interfaces;
using VelriVex;
using VelriVex.Helpers;
using SharedCore.Logging;
using SharedCore.Request;
using SharedResources.Resources;
using SharedResources.Styles;
using SharedCore.Device;
using SharedUI;
using SharedUI.Controls;
using SharedUI.Controls.Buttons;
using SharedUI.Popup;
using Xamarin.Forms;
using SharedCore.Helpers;
using SharedCore.Notifications;
using Logger = SharedCore.Logging.Logger;

namespace QuabeLio.Pages.Common
{
    /// <summary>
    /// TestPage
    /// </summary>
    internal class TestPage : ContentPage
    {
        /// <summary>
        /// Tag passed to every Logger call on this page; SpeedTest and DoWorkLockControl also join
        /// the serial number or lock id to it, so each device's or lock's entries can be told
        /// apart.
        /// </summary>
        private const string DEBUG_TAG = nameof(TestPage);

        /// <summary>
        /// successLabel
        /// </summary>
        private readonly Label successLabel;

        /// <summary>
        /// resultsLayout
        /// </summary>
        private readonly StackLayout resultsLayout;

        /// <summary>
        /// triesPicker
        /// </summary>
        private readonly CustomPicker triesPicker;

        /// <summary>
        /// devicesPicker
        /// </summary>
        private readonly CustomPicker devicesPicker;

        /// <summary>
        /// count
        /// </summary>
        private readonly int count;

        /// <summary>
        /// waitForData
        /// </summary>
        private readonly AutoResetEvent waitForData;

        /// <summary>
        ///   Initializes a new instance of the <see cref="TestPage"/> class.
        /// </summary>
        public TestPage()
        {
            this.waitForData = new AutoResetEvent(false);
            this.Title = "Atlantis";
            // Page icon is built from an icon-font glyph in the shared blue at 24 units.
            this.IconImageSource = SharedControls.LoadIconAsSource("\ue95d", SharedStyles.RenritoBlue, 24d);

            // All controls are stacked in this main layout, and the spacing of 32 separates each
            // button and picker.
            StackLayout layout = SharedControls.GetMainLayout();
            layout.Spacing = 32;

            RenritoButton logButton = new RenritoButton { Text = "Test Logging" };
            logButton.Clicked += this.ButtonTestLogging_Clicked;

            RenritoButton button = new RenritoButton { Text = "Connect" };
            button.Clicked += this.Button_Clicked;

            RenritoButton oneShotButton = new RenritoButton { Text = "One shot test" };
            oneShotButton.Clicked += this.ButtonOneShot_Clicked;

            RenritoButton lockControlButton = new RenritoButton { Text = "LockControl test" };
            lockControlButton.Clicked += this.ButtonLockControl_Clicked;


            // Placeholder text stays until a test run clears it or CheckResults writes the
            // verdict.
            this.successLabel = new Label
            {
                Padding = new Thickness(8, 8, 8, 8),
                HorizontalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Header, typeof(Label)),
                Text = ". . ."
            };

            // Hidden at start, so result rows take no space until the user asks to see them.
            this.resultsLayout = new StackLayout
            {
                IsVisible = false,
                BackgroundColor = SharedStyles.BackgroundColor,
                Padding = 8,
            };

            // Results are wrapped in their own scroll view because CheckResults adds a row per
            // result.
            ScrollView resultsScrollView = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                Content = this.resultsLayout
            };

            RenritoButton resultButton = new RenritoButton { Text = "Click to see results" };
            // Toggling rather than setting visibility lets the same button both show and hide the
            // results.
            resultButton.Clicked += (sender, e) =>
            {
                this.resultsLayout.IsVisible = !this.resultsLayout.IsVisible;
            };

            StackLayout labelButtonStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 16,
                HorizontalOptions = LayoutOptions.Center,
                Children =
                {
                    successLabel,
                    resultButton
                }
            };

            // Index 0 is set so that int.Parse always has a selected item to read.
            this.triesPicker = new CustomPicker { Items = { "10", "100", "1000" } };
            this.triesPicker.SelectedIndex = 0;

            List<DevicesStruct> devices = new List<DevicesStruct>
            {
                new DevicesStruct{User="Test User 002", DeviceName = "KE99990002", DeviceAddress = "CA16A6055DBB"},
                new DevicesStruct{User="Test User 003", DeviceName = "KE99990003", DeviceAddress = "E0799B976B17"},
                new DevicesStruct{User="Test User home", DeviceName = "KE17171422", DeviceAddress = "886B0F2F51DC"},
                new DevicesStruct{User="T4 klistermärke", DeviceName = "KE18120557", DeviceAddress = "886B0F64972D"},
            };

            // SelectedIndex 0 gives ButtonOneShot_Clicked a selected device to cast as soon as the
            // page opens.
            this.devicesPicker = new CustomPicker { ItemsSource = devices, SelectedIndex = 0 };

            var firmwareFiles = new CustomPicker
            {
                ItemsSource = new List<string>
                {
                    "app_update_9.9.3_new_challage.bin",
                    "app_update_9.9.1_2leds.bin",
                    "app_update_9.9.2_other_blink.bin",
                    "app_update_KE_20220906.bin",
                    "app_update_20220906.bin",
                },
                SelectedIndex = 0,
            };

            CustomPicker modePicker = new CustomPicker
            {
                ItemsSource = new List<DFU.Mode>
                {
                    DFU.Mode.TEST_ONLY, DFU.Mode.CONFIRM_ONLY, DFU.Mode.TEST_AND_CONFIRM
                },
                SelectedIndex = 0,
            };

            // One checkbox row is built for each entry in the same device list that feeds the
            // devices picker.
            var checkBoxLayouts = new List<CustomCheckBoxLayout>();
            foreach (var devicesStruct in devices)
            {
                checkBoxLayouts.Add(new CustomCheckBoxLayout(devicesStruct));
            }

            var testNotificationButton = new RenritoButton { Text = "Send notification" };
            testNotificationButton.Clicked += this.ButtonSendNotification_Clicked;

            // Controls appear on screen in the order they are added here.
            layout.Children.Add(logButton);
            layout.Children.Add(devicesPicker);
            layout.Children.Add(button);
            layout.Children.Add(oneShotButton);
            layout.Children.Add(lockControlButton);
            layout.Children.Add(firmwareFiles);
            layout.Children.Add(modePicker);
            layout.Children.Add(labelButtonStackLayout);
            layout.Children.Add(resultsScrollView);
            layout.Children.Add(triesPicker);

            var stackLayout = new StackLayout();
            foreach (var c in checkBoxLayouts)
            {
                stackLayout.Children.Add(c);
            }

            layout.Children.Add(stackLayout);
            layout.Children.Add(testNotificationButton);

            // The whole layout goes inside a ScrollView because the many buttons, pickers and
            // checkbox rows can be taller than the screen.
            this.Content = new ScrollView
            {
                Content = layout
            };
        }

        /// <summary>
        /// Measures the cost of two developer-logging styles on identical input: 100000 random
        /// arrays of 250 bytes each, about 25 MB, all logged once per style and timed with one
        /// stopwatch.
        /// </summary>
        private void ButtonTestLogging_Clicked(object sender, EventArgs e)
        {
            int numberOfLogs = 100000;
            int byteArrayLength = 250;

            // Logger is set up before any entry is written, so the setup timing and both benchmark
            // runs go through a configured logger.
            Logger.Setup();

            Stopwatch sw = Stopwatch.StartNew();
            Logger.Info(DEBUG_TAG, "Setting up test data....");
            Random rnd = new Random();
            List<byte[]> bytesToLogList = new List<byte[]>();
            // All test data is made before timing starts, so the two logging timings cover only
            // the logging and not the random generation.
            for (int i = 0; i < numberOfLogs; i ++)
            {
                byte[] bytesToLog = new byte[byteArrayLength];
                rnd.NextBytes(bytesToLog);
                bytesToLogList.Add(bytesToLog);
            }

            Logger.Info(DEBUG_TAG, $"Test data setup complete, time taken: {sw.Elapsed}");
            Logger.Info(DEBUG_TAG, $"Test data is {numberOfLogs} arrays, each with {byteArrayLength} bytes");

            Logger.Info(DEBUG_TAG, "Logging Old school style");
            // Restart sets the elapsed time back to zero, so each logged time covers only the loop
            // that follows it.
            sw.Restart();
            foreach (var bytesToLog in bytesToLogList)
            {
                // The interpolated string, including the hex conversion, is built on every call
                // before Logger.Developer runs, whatever Logger then does with it.
                Logger.Developer(DEBUG_TAG, $"This is the bytes: {ByteHelper.ByteArrayToString(bytesToLog)}");
            }

            Logger.Info(DEBUG_TAG, $"Logging Old school style complete, time taken: {sw.Elapsed}");

            Logger.Info(DEBUG_TAG, $"Logging New fancy style");
            sw.Restart();
            foreach (var bytesToLog in bytesToLogList)
            {
                // Passes a format string and a delegate instead, so the hex conversion runs only
                // if Logger invokes the delegate.
                Logger.Developer(DEBUG_TAG, "This is the bytes: {0}", () => new object[] { ByteHelper.ByteArrayToString(bytesToLog) });
            }
            Logger.Info(DEBUG_TAG, $"Logging New fancy style complete, time taken: {sw.Elapsed}");
            sw.Stop();
        }

        /// <summary>
        /// Runs one Bluetooth write test against the selected device. The payload is the FOTA
        /// firmware image when one is downloaded, or 2000 random bytes when none is. SpeedTest does
        /// the transfer with a requested MTU of 250, and the elapsed seconds are logged.
        /// </summary>
        private async void ButtonOneShot_Clicked(object sender, EventArgs e)
        {
            // Clears any earlier verdict so the label does not show a stale result during this
            // run.
            successLabel.Text = string.Empty;

            string serialnumber = ((DevicesStruct)devicesPicker.SelectedItem).DeviceName;
            string bluetoothAddress = ((DevicesStruct)devicesPicker.SelectedItem).DeviceAddress;

           await HomeCareUI.Current.NavigationService.ShowProgress("Testing...", false, true);

            // Bluetooth permission is checked before SpeedTest creates or connects a device.
            await DevicePermissions.CheckAndRequestBluetoothPermissionAsync(false);

            // Default payload size, kept only when no FOTA firmware is downloaded; otherwise it is
            // replaced by the firmware data.
            byte[] binTest = new byte[2000];

            // A FOTA firmware's content is loaded on first use only. If it is still missing after
            // loading, the error is shown as an alert, the progress dialog is hidden and the test
            // stops.
            if (AbstractVelriVex.Core.DigitalKeyManager.FirmwareManager.DownloadedFirmwares.Any(x => x.IsFota))
            {
                // Any has just found a match, so First cannot throw here.
                var firmware = AbstractVelriVex.Core.DigitalKeyManager.FirmwareManager.DownloadedFirmwares.First(x => x.IsFota);
                if (firmware.FileContent == null)
                {
                    try
                    {
                        await firmware.LoadContent(AbstractVelriVex.Core.DigitalKeyManager.Model);
                        if (firmware.FileContent == null)
                        {
                            throw new Exception("No firmware contentent found");
                        }
                    }
                    catch (Exception ex)
                    {
                        await HomeCareUI.Current.NavigationService.ShowAlert(ex.Message);
                        await HomeCareUI.Current.NavigationService.HideProgress();
                        return;
                    }
                }

                // Firmware content is parsed as an Intel hex file, and GetFileData gives the
                // binary bytes, so the payload length follows the firmware and not the 2000-byte
                // default.
                var newFile = new ArmIntelHexFile(firmware.FileContent.Content);
                binTest = newFile.GetFileData();
            }
            else
            {
            Logger.Info(DEBUG_TAG, $"================>>>>> Creating Test data");
            // Fills the 2000-byte default buffer with random bytes.
            var provider = new System.Security.Cryptography.RNGCryptoServiceProvider();
            provider.GetBytes(binTest);
            }


            Stopwatch sw = Stopwatch.StartNew();

            // Integer division rounds down, so the 2000-byte default is logged as 1kb.
            Logger.Info(DEBUG_TAG, $"================>>>>> B3Fota firmware Transfer START, {binTest.Length / 1024}kb");


            // 250 is the MTU that SpeedTest asks the device for before it writes.
            await this.SpeedTest(serialnumber, bluetoothAddress, binTest, 250);
            Logger.Info(DEBUG_TAG, $"================>>>>> B3Fota firmware Transfer END, time taken {sw.Elapsed.TotalSeconds}");
            // SpeedTest catches its own exceptions and shows them as alerts, so the progress
            // dialog is hidden here after both a good and a failed transfer.
            await HomeCareUI.Current.NavigationService.HideProgress();
        }

        private void ButtonSendNotification_Clicked(object sender, EventArgs e)
        {
            // Shows a local notification with fixed title and body text and the DownloadFota
            // content type.
            AbstractVelriVex.Core.AssistedLivingManager.NotificationManager.DisplayLocalNotification("Testnotfikation", "Detta är en test notifikation", NotificationContentType.DownloadFota, null);
        }

        /// <summary>
        /// Connects to one device, discovers services, requests the MTU, finds the service and
        /// characteristic by fixed UUIDs, listens for incoming data, enables notifications and
        /// writes the whole payload in one write with response. It then waits two seconds for
        /// replies. Any exception becomes an alert, and the finally block always detaches the
        /// handler and disconnects and destroys the device if one was created.
        /// </summary>
        private async Task SpeedTest(string serialnumber, string bluetoothAddress, byte[] data, int mtu)
        {
            // GlobalInstance gives the shared Bluetooth manager, the same one used later to
            // destroy the device.
            IBluetoothManager btManager = DependencyService.Get<IBluetoothManager>(DependencyFetchTarget.GlobalInstance);

            // Both are declared outside the try so the finally block can detach the handler and
            // release the device even when a later step throws or returns early.
            IBluetoothDevice device = null;
            ICharacteristic charateristic = null;
            try
            {
                 // The device is created with an empty identifier string.
                 device = await btManager.CreateBluetoothDevice(serialnumber, CancellationToken.None, bluetoothAddress, "");

                // When Connect gives any state but Connected, the body is skipped and only the
                // finally cleanup runs.
                if (await device.Connect() == ConnectionState.Connected)
                {
                    Logger.Info(DEBUG_TAG, $"================>>>>> Connected to device");

                    Logger.Info(DEBUG_TAG, $"================>>>>> Service Discovery");
                    await device.DiscoverServices(Guid.NewGuid());

                    // request mtu change
                    Logger.Info(DEBUG_TAG, $"================>>>>> Request MTU");
                    // The MTU is logged afterwards from device.Mtu, which shows the value actually
                    // in effect after the request.
                    await device.RequestMTU(mtu);

                    Logger.Info(DEBUG_TAG, $"New MTU: {device.Mtu}");

                    // When the device has no service with this UUID, an error is logged and the
                    // method returns; the finally block still disconnects and destroys the device.
                    var service = device.Services.FirstOrDefault(service => service.Uuid == new Guid("8d53dc1d-1db7-4cd3-868b-8a527460aa84"));

                    if (service == null)
                    {
                        Logger.Error(DEBUG_TAG, "No service found");
                        return;
                    }

                    Logger.Info(DEBUG_TAG, $" ================>>>>> Found Service");

                    // A missing characteristic ends the test the same way as a missing service.
                    charateristic = service.Characteristics.FirstOrDefault(c => c.Uuid == new Guid("da2e7828-fbce-4e01-ae9e-261174997c48"));

                    if (charateristic == null)
                    {
                        Logger.Error(DEBUG_TAG, "No characteristic found");
                        return;
                    }

                    // The handler is attached before notifications are enabled, so data that
                    // arrives right after enabling is already logged.
                    charateristic.CharacteristicDataRead += this.Charateristic_CharacteristicDataRead;

                    Logger.Info(DEBUG_TAG, $"================>>>>> Found Characteristic");

                    Logger.Info(DEBUG_TAG, $"================>>>>> Setting Notify and Indicate (?)");
                    await charateristic.SetNotificationEnabled(true, false);

                    Logger.Info(DEBUG_TAG, $"================>>>>> Writing Test packet");

                    // The whole payload is logged as hex before sending, which for a firmware
                    // image is a very long log line.
                    Logger.Info(DEBUG_TAG, "Snd Data: " + ByteHelper.ByteArrayToString(data));
                    // Whole payload is handed to Write in one call, with the write type set to
                    // WithResponse.
                    await charateristic.Write(data, CharacteristicWriteType.WithResponse);

                    Logger.Info(DEBUG_TAG, $"================>>>>> Writing Test packet COMPLETED");

                    // Keeps the connection open for two seconds so data notified back after the
                    // write is logged before the finally block disconnects.
                    await Task.Delay(2000);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are shown as an alert and not rethrown, so the caller goes on to hide
                // its progress dialog.
                await HomeCareUI.Current.NavigationService.ShowAlert(ex.Message);
            }
            finally
            {
                if (charateristic != null)
                {
                    // Detaching the handler stops this page from receiving data events once the
                    // test ends.
                    charateristic.CharacteristicDataRead -= this.Charateristic_CharacteristicDataRead;
                }

                // The device can exist even when Connect failed, so it is disconnected and
                // destroyed whenever it was created.
                if (device != null)
                {
                    Logger.Info(DEBUG_TAG, $"================>>>>> Disconnect");
                    await device.Disconnect();

                    Logger.Info($"{DEBUG_TAG}-{serialnumber}", $"================>>>>> Destroy device");
                    await btManager.DestroyBluetoothDevice(device);
                }
            }
        }

        private void Charateristic_CharacteristicDataRead(object sender, CharacteristicDataEventArgs e)
        {
            // Called for each data event from the subscribed characteristic; it logs the bytes as
            // hex.
            Logger.Info(DEBUG_TAG, "Got Data: " + ByteHelper.ByteArrayToString(e.Data));
        }

        /// <summary>
        /// Shows a question popup with the server-sync title. The two button texts are swapped on
        /// iOS, so "later" is the first button there and "now" is first on other platforms. The
        /// answer is awaited and not used.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {

           await HomeCareUI.Current.NavigationService.AskQuestion(SharedResource.TextServerSyncTitle,
                "Some description test",
                 Device.RuntimePlatform == "iOS" ? SharedResource.TextServerSyncLater : SharedResource.TextServerSyncNow,
                  Device.RuntimePlatform == "iOS" ? SharedResource.TextServerSyncNow : SharedResource.TextServerSyncLater, QuestionPopupPage.Buttons.Negative);
        }

        /// <summary>
        ///   Handles the lock control button click
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private async void ButtonLockControl_Clicked(object sender, EventArgs e)
        {
            successLabel.Text = string.Empty;
            // Result rows from an earlier run are removed so the list shows only this run.
            resultsLayout.Children.Clear();

            var cancellationTokenSource = new CancellationTokenSource();
            // Cancelling the progress dialog cancels the token, which DoWorkLockControl checks
            // before each try.
            HomeCareUI.Current.NavigationService.ProgressCanceled += () =>
            {
                cancellationTokenSource.Cancel();
                return Task.CompletedTask;
            };

            await HomeCareUI.Current.NavigationService.ShowProgress("Testing...", true, true);

            await DevicePermissions.CheckAndRequestBluetoothPermissionAsync(false);

            try
            {
                var clients = await AbstractVelriVex.Core.AssistedLivingManager.Model.GetAllClients();

                ClientCollection clientCollection = clients;

                // Takes the first client whose full name contains "Testclient"; if there is none,
                // testClient is null and reading its ObjectId throws, which the catch shows as an
                // alert.
                Client testClient = clientCollection.Find(c => c.Fullname.Contains("Testclient"));

                string appToken = await SharedAppUI.AppToken();
                // Locks are looked up for the test client using a fresh app token.
                var locks = await VelriVex.Helpers.Common.FindLocksByClientId(AbstractVelriVex.Core, appToken, testClient.ObjectId);
                LockCollection myLocks = locks;
                var results = new List<TestResult>();
                // Only the first lock is tested; an empty collection makes First throw, and the
                // catch shows that as an alert.
                var result = await this.DoWorkLockControl(myLocks.First().ObjectId, cancellationTokenSource.Token);
                results.Add(result);

                await this.CheckResults(results.ToArray());
            }
            catch (Exception ex)
            {
                await HomeCareUI.Current.NavigationService.ShowAlert(ex.Message);
            }
            finally
            {
                // The progress dialog is hidden in every case, after success, after an alert and
                // after cancellation.
                await HomeCareUI.Current.NavigationService.HideProgress();
            }
        }

        /// <summary>
        /// Adds one row per result to the results list, logs the counts and sums the failures. A
        /// zero total shows and speaks "GREAT SUCCESS!", and any other total shows "EPIC FAIL!".
        /// For example, results with 0 and 2 failures give 2, so the run fails. An empty array
        /// gives 0 and therefore counts as success.
        /// </summary>
        private async Task CheckResults(TestResult[] results)
        {
            int fails = 0;
            foreach (var r in results)
            {
                Logger.Info(DEBUG_TAG, $"Device {r.Name} repport {r.Success} Success, {r.Failure} Failures with {r.Gatt133} GATT133 errors");

                // Each row lists the name, counts and the four timing values exactly as the
                // TestResult holds them.
                this.resultsLayout.Children.Add(new Label() {
                    Text =$"Device name: {r.Name}, Success: {r.Success}, Failure: {r.Failure}, GATT133: {r.Gatt133}, Total success connection time: {r.TotalTime}, Mean connect: {r.MeanTime}, Longest connect: {r.LongestTime}, Shortest connect: {r.ShortestTime},"});
                fails += r.Failure;
            }

            if (fails == 0)
            {
                Logger.Info(DEBUG_TAG, "GREAT SUCCESS!");
                this.successLabel.Text = "GREAT SUCCESS!";

                // Success is also spoken aloud through text-to-speech after the label is set.
                await SharedEssentials.GetTextToSpeech.SpeakAsync("GREAT SUCCESS!");
            }
            else
            {
                Logger.Info(DEBUG_TAG, "EPIC FAIL!");
                this.successLabel.Text = "EPIC FAIL!";
            }
        }

        private async Task<TestResult> DoWork(string serialnumber, string bluetoothAddress, string identifier, CancellationToken cancellationToken, IBluetoothManager btManager)
        {
            long totalConnectTime = 0;
            long longestConnectTime = 0;
            long shortestConnectTime = long.MaxValue;
            int connectionSuccess = 0;
            int connectionFail = 0;
            int gatt133Count = 0;

            Stopwatch stopwatch = new Stopwatch();

            int tries = int.Parse(this.triesPicker.SelectedItem.ToString());

            stopwatch.Start();
            IBluetoothDevice device = null;
            for (int loop = 1; loop <= tries; loop++)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                Logger.Info($"{DEBUG_TAG}-{serialnumber}", $"================>>>>> Try: {loop}");

                stopwatch.Restart();

                device = await btManager.CreateBluetoothDevice(serialnumber, CancellationToken.None, bluetoothAddress, identifier);

                Logger.Info($"{DEBUG_TAG}-{serialnumber}-{serialnumber}", $"================>>>>> Created device in {stopwatch.ElapsedMilliseconds} ms");
                try
                {
                    stopwatch.Restart();
                    bool isConnected = false;
                    int retries = 0;
                    while (!isConnected && retries < 3)
                    {
                        var connectResult = await device.Connect();
                        if (connectResult == ConnectionState.Connected)
                        {
                            isConnected = true;
                        }
                        else
                        {
                            retries++;

                            if (connectResult == ConnectionState.ConnectionFailed)
                            {
                                gatt133Count++;
                            }
                        }
                    }

                    long elapsed = stopwatch.ElapsedMilliseconds;

                    if (isConnected)
                    {
                        if (elapsed > longestConnectTime)
                        {
                            longestConnectTime = elapsed;
                        }

                        if (elapsed < shortestConnectTime)
                        {
                            shortestConnectTime = elapsed;
                        }

                        connectionSuccess++;

                        totalConnectTime += elapsed;
                        Logger.Info($"{DEBUG_TAG}-{serialnumber}", $"================>>>>> Connected to device in {elapsed} ms, mean time {totalConnectTime / connectionSuccess} ms");

                        stopwatch.Restart();

                        await device.DiscoverServices(Guid.NewGuid());
                        Logger.Info($"{DEBUG_TAG}-{serialnumber}", $"================>>>>> Services discovered in {stopwatch.ElapsedMilliseconds} ms");

                        stopwatch.Restart();
                        await device.Disconnect();
                        Logger.Info($"{DEBUG_TAG}-{serialnumber}", $"================>>>>> Disconnected from device in {stopwatch.ElapsedMilliseconds} ms");
                    }
                    else
                    {
                        connectionFail++;
                    }
                }
                catch (Exception ex)
                {
                    connectionFail++;
                    Logger.Error($"{DEBUG_TAG}-{serialnumber}", $"Exception during loop. Exception: {ex}");
                    await device.Disconnect();
                    throw;
                }
                finally
                {
                    await Task.Delay(TimeSpan.FromSeconds(10));
                }
            }
            Logger.Info(DEBUG_TAG , $"Destroy device start");
            bool success = await btManager.DestroyBluetoothDevice(device);
            Logger.Info(DEBUG_TAG , $"Destroy device ended, success: {success}");
            stopwatch.Stop();

            return new TestResult(connectionSuccess, connectionFail, serialnumber, gatt133Count)
            {
                TotalTime = totalConnectTime,
                MeanTime = connectionSuccess == 0 ? 0 : totalConnectTime / connectionSuccess,
                LongestTime = longestConnectTime,
                ShortestTime = shortestConnectTime,
            };
        }

        /// <summary>
        /// Sends an unlock request for the lock as many times as the tries picker says. A try
        /// counts as a success when the request completes without an exception and as a failure
        /// when it throws; the response content is not checked. Cancellation is checked only before
        /// each try, and every try is followed by a 10-second wait, so 10 tries take at least 100
        /// seconds.
        /// </summary>
        private async Task<TestResult> DoWorkLockControl(string lockId, CancellationToken cancellationToken)
        {
            long totalConnectTime = 0;
            long longestConnectTime = 0;
            long shortestConnectTime = long.MaxValue;
            int connectionSuccess = 0;
            int connectionFail = 0;
            int gatt133Count = 0;

            Stopwatch stopwatch = new Stopwatch();

            // Picker items are all numeric strings, so int.Parse succeeds for any selection.
            int tries = int.Parse(this.triesPicker.SelectedItem.ToString());

            stopwatch.Start();
            for (int loop = 1; loop <= tries; loop++)
            {
                // A cancel made during the 10-second wait takes effect at the next check, after
                // the wait ends.
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                Logger.Info($"{DEBUG_TAG}-{lockId}", $"================>>>>> Try: {loop}");

                stopwatch.Restart();

                try
                {
                     // A token is fetched on every try rather than once, so each request carries
                     // the token current at that moment.
                     string token = await SharedAppUI.AppToken();
                     // Success means only that ProcessRequest returned; a thrown exception moves
                     // control to the catch and counts a failure.
                     await AbstractVelriVex.Core.ProcessRequest<ControlClientLockRequest, LockControlResponse>(new ControlClientLockRequest(lockId) { Token = token, Type = LockControlRequestType.Unlock });
                     connectionSuccess++;
                }
                catch (Exception ex)
                {
                    connectionFail++;
                    // Only the exception message is logged, and the loop moves on to the next try.
                    Logger.Error($"{DEBUG_TAG}-{lockId}", $"Exception during loop. Exception: {ex.Message}");
                }
                finally
                {
                    // The wait sits in finally, so it follows successful and failed tries alike,
                    // including the last one.
                    await Task.Delay(TimeSpan.FromSeconds(10));
                }
            }

            stopwatch.Stop();

            // No connect times are measured in this loop, so the timing fields keep their starting
            // values: TotalTime, MeanTime and LongestTime are 0, and ShortestTime is
            // long.MaxValue.
            return new TestResult(connectionSuccess, connectionFail, lockId, gatt133Count)
            {
                TotalTime = totalConnectTime,
                MeanTime = connectionSuccess == 0 ? 0 : totalConnectTime / connectionSuccess,
                LongestTime = longestConnectTime,
                ShortestTime = shortestConnectTime,
            };
        }

        private void ResultButton_Clicked(object sender, EventArgs e)
        {
            this.resultsLayout.IsVisible = !this.resultsLayout.IsVisible;
        }

        /// <summary>
        /// Horizontal row with a checkbox and a label showing the device's ToString text. It keeps
        /// the DevicesStruct it was built for and exposes the checkbox state as read-only, so the
        /// device and its checked state can be read from the row.
        /// </summary>
        private class CustomCheckBoxLayout : StackLayout
        {
            private readonly CheckBox checkBox = new CheckBox();

            public CustomCheckBoxLayout(DevicesStruct devicesStruct)
            {
                this.Orientation = StackOrientation.Horizontal;
                this.Children.Add(this.checkBox);
                this.Children.Add(new Label { Text = devicesStruct.ToString() });
                this.DevicesStruct = devicesStruct;
            }

            /// <summary>
            /// Set once in the constructor and never changed.
            /// </summary>
            public DevicesStruct DevicesStruct { get; }

            public bool IsChecked
            {
                // Reads the checkbox state each time it is called instead of keeping a copy, so it
                // always matches the screen.
                get { return this.checkBox.IsChecked; }
            }
        }
    }
}
