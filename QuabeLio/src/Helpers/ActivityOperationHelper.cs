/*
 * Runs the user flow that starts, ends or declines a client activity. For Start and End it builds
 * a menu of the ways the visit can be confirmed: lock, key safe, NFC tag, Bluetooth tag, QR code
 * or no receipt. It then runs the matching scan or lock-choice step and sends the request to the
 * core API. The choices made in the popups are stored in shared fields (receipt type, receipt
 * identifier, selected lock, lock action), which the popup callbacks set and RunRequest reads
 * later, so both entry points clear them first. ProcessActivity pauses the core timer, and Reset
 * resumes it and detaches the Bluetooth handler, so most finishing or abandoning branches call
 * Reset. After a successful start, the code waits for the workspace event that loads the active
 * activity before it navigates to the activity's page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SharedCore;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Request;
using SharedCore.Response;
using SharedResources.AutomationIds;
using SharedUI.Controls.InformationSegments;
using SharedUI.Helpers;
using SharedUI.Navigation;
using SharedUI.Pages;
using SharedUI.Popup;
using Xamarin.Forms;
using DalviDex.AssistedLiving.DigitalKey;
using DalviDex.AssistedLiving.DigitalKey.Exceptions;
using DalviDex.AssistedLiving.DigitalKey.Extensions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using Lock = DalviDex.AssistedLiving.DigitalKey.Model.Lock;
using DalviDex.AssistedLiving.DigitalKey.Request;
using DalviDex.AssistedLiving.DigitalKey.Response;
using DalviDex.AssistedLiving.Exceptions;
using DalviDex.AssistedLiving.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Exceptions;
using DalviDex.AssistedLiving.TimeAndAttendance.Extensions;
using DalviDex.AssistedLiving.TimeAndAttendance.Model;
using DalviDex.AssistedLiving.TimeAndAttendance.Request;
using DalviDex.AssistedLiving.TimeAndAttendance.Response;
using TellaRen;
using TellaRen.Exceptions;
using TellaRen.Request;
using TellaRen.Response;
using VelriVex.Helpers;
using QuabeLio.Pages.TimeAndAttendance;
using QuabeLio.Viewmodels.TimeAndAttendance;

namespace QuabeLio.Helpers
{
	/// <summary>
	/// One instance serves one client and one operation, both fixed at construction. The receipt
	/// fields below are mutable and are reused each time a flow is run on the same instance.
	/// </summary>
	class ActivityOperationHelper
	{
		/// <summary>
		/// Tag passed to the Logger calls in this class.
		/// </summary>
		readonly string DEBUG_TAG = "ActivityOperationHelper";

		/// <summary>
		/// Client whose locks, key safes, NFC tag, Bluetooth tag and QR code decide which receipt
		/// options are offered. Its ObjectId goes into start requests and into the lock follow-up
		/// after start or end.
		/// </summary>
		readonly Client? client;
		readonly ActivityOperation activityOperation;
		/// <summary>
		/// Kind of proof the user chose, sent as RecieptType in start and end requests. None means
		/// no receipt.
		/// </summary>
		RenritoObjectType recieptType;
		/// <summary>
		/// Lock action chosen in the operation menu. It is copied into the request only when the
		/// receipt type is Lock, and together with selectedLock it makes
		/// FinishUpLockControlResponse run after a successful request.
		/// </summary>
		LockControlRequestType? lockControlType;
		/// <summary>
		/// Lock picked in SelectLock or SelectKeysafe. While it is set, lock-related exceptions
		/// during start or end go to HandleLockControlExceptionAndRetries, whose result decides
		/// whether the request is sent again.
		/// </summary>
		Lock? selectedLock = null;
		/// <summary>
		/// Page that was current when the helper was built. Decline pops it, a successful start
		/// replaces it with the new activity page, and its parent decides how that page is placed
		/// in the stack.
		/// </summary>
		AbstractRenritoPage targetPage;

		/// <summary>
		/// Planned activity the start is linked to. When it is empty the property is left unset on
		/// the request, so the start is sent without a planned activity.
		/// </summary>
		readonly string plannedClientActivityId = string.Empty;

		/// <summary>
		/// Signalled by ActiveWorkspace_ActiveClientActivityStarted. Because it is auto-reset, each
		/// signal releases one wait. It is reset before subscribing, so a signal left over from an
		/// earlier run cannot end the next wait early.
		/// </summary>
		readonly AutoResetEvent waitForActivityToBeActive = new AutoResetEvent(false);
		/// <summary>
		/// Manual-reset gate that the iOS QR scan waits on. The scanner callback sets it, and it is
		/// reset before each scan.
		/// </summary>
		readonly ManualResetEvent QRCodeFinished = new ManualResetEvent(false);

		readonly INavigationService navigation;
		readonly RenritoPhoneCoreApi core;
		/// <summary>
		/// Token copied into the start, end, decline and Bluetooth discovery requests.
		/// </summary>
		readonly string coreToken;

		/// <summary>
		/// Identifier of the object that proves presence: the lock's ObjectId, the NFC or Bluetooth
		/// tag's ObjectId, or the scanned QR text. It stays empty when no receipt is used.
		/// </summary>
		string recieptIdentifier = string.Empty;
		/// <summary>
		/// Bluetooth discovery in progress, kept here so that cancel and Reset can reach it. It is
		/// null when no discovery is running.
		/// </summary>
		DiscoverBluetoothTagsRequest? discoverBluetoothTagsRequest = null;
		/// <summary>
		/// Latest iOS QR result. It starts as "nothing scanned", so a wait that times out without a
		/// callback takes the no-code branch.
		/// </summary>
		QrScanResult? scannedQrCode = new QrScanResult { HasScannedCode = false, ScannedCode = string.Empty };
		/// <summary>
		/// Copied from the chosen lock. When it is true, the End operation menu leaves out the Lock
		/// option.
		/// </summary>
		bool isLockUnlockOnly;

		/// <summary>
		/// The current page is captured here and InvalidOperationException is thrown if navigation
		/// has none, so the helper must be created while an AbstractRenritoPage is shown.
		/// </summary>
		internal ActivityOperationHelper(INavigationService navigation, RenritoPhoneCoreApi core,
		string coreToken, Client selectedClient, ActivityOperation operation, string plannedActivityId = "")
		{
			this.navigation = navigation;
			this.core = core;
			this.coreToken = coreToken;
			targetPage = navigation.CurrentRenritoPage ?? throw new InvalidOperationException("No AbstractRenritoPage found");

			client = selectedClient;
			activityOperation = operation;
			plannedClientActivityId = plannedActivityId;
		}

		/// <summary>
		/// Entry point. It clears the receipt state, pauses the core timer and branches on the
		/// operation. For Start and End the request is sent later from a menu callback rather than
		/// from this method. Any other operation just resumes the timer.
		/// </summary>
		internal async Task ProcessActivity()
		{
			// Clears choices left over from an earlier run so the new selection starts empty.
			lockControlType = null;
			recieptIdentifier = string.Empty;
			// None is the enum's default value. The real receipt type is set later by the
			// option the user picks.
			recieptType = RenritoObjectType.None;
			scannedQrCode = new QrScanResult { HasScannedCode = false, ScannedCode = string.Empty };

			// Stays paused for the whole flow; Reset resumes it.
			core.RequestTimerPause();

			if (activityOperation == ActivityOperation.Start || activityOperation == ActivityOperation.End)
			{
				await RunReceiptQuestion();
			}
			else if (activityOperation == ActivityOperation.Decline)
			{
				await DoDeclineRequest();
			}
            else
            {
				Reset();
            }
		}

		/// <summary>
		/// Skips the receipt menu when the caller already knows the receipt, for example type NFC
		/// with the tag's ObjectId. lockControlType is cleared, so no lock action is sent and no
		/// lock follow-up runs, even for a Lock type.
		/// </summary>
		internal async Task ProcessActivityWithPreselectedReceipt(RenritoObjectType type, string identifier)
		{
			lockControlType = null;
			recieptIdentifier = string.Empty;
			recieptType = RenritoObjectType.None;
			scannedQrCode = new QrScanResult { HasScannedCode = false, ScannedCode = string.Empty };

			// Set after the clear above so these two values replace any left by a previous run.
			recieptType = type;
			recieptIdentifier = identifier;
			await RunRequest();
		}


		/// <summary>
		/// Attached to each action sheet's Canceling event, so dismissing a menu ends the flow and
		/// resumes the timer.
		/// </summary>
		private void OnCanceling(object? sender, EventArgs e)
		{
			Reset();
		}

		/// <summary>
		/// Closes a flow. It detaches the discovery handler, drops the request reference and
		/// resumes the core timer. Cancel handlers call it, and so do the final branches of the
		/// request and scan methods.
		/// </summary>
		private void Reset()
		{
			if(discoverBluetoothTagsRequest != null)
            {
				discoverBluetoothTagsRequest.DiscoveredObject -= DiscoverBluetoothTagsRequest_DiscoveredObject;
				discoverBluetoothTagsRequest = null;
			}
			
			core.RequestTimerResume();
		}

		/// <summary>
		/// Builds the receipt menu from what the client has and what the permissions allow, then
		/// shows it. Each segment's callback stores its receipt type and runs the matching step. If
		/// no segment qualifies, the flow ends with an alert saying a receipt is needed.
		/// </summary>
		private async Task RunReceiptQuestion()
		{
			bool lockAccessGranted = true; // was hardcodad until the whole core-refresh-part was ready

			string actionSheetTitleText = activityOperation == ActivityOperation.Start ? SharedResources.Resources.SharedResource.TextStartClientActivity : SharedResources.Resources.SharedResource.TextEndClientActivity;

			ActionsheetPopupPage actionsheet = new ActionsheetPopupPage(navigation, actionSheetTitleText);
			// Dismissing this menu resets the flow.
			actionsheet.Canceling += OnCanceling;

			// Client has Lock
			List<Lock> clientLocks = new List<Lock>();
			KeySafeCollection clientKeySafes = new KeySafeCollection();

			// Locks and key safes are fetched only when digital key management is enabled.
			// Otherwise both lists stay empty, which also leaves room for the QR option below.
			if (core.DigitalKeyManager.Authorization.Permissions.IsDigitalKeyManagementEnabled)
			{
				clientLocks = await client.GetLocks(core.DigitalKeyManager.Model);
				// Locks whose last known battery status is Discharged are dropped, so a client
				// whose locks are all discharged gets no lock option.
				clientLocks = clientLocks.FindAll(x => x.LastKnownBatteryStatus != BatteryStatus.Discharged);

				clientKeySafes = await client.ClientKeySafes(core.DigitalKeyManager.Model);

				// Lock and key safe options are added only when the schedule grants access. The
				// two denied states only show an alert, and only when the client has locks or key
				// safes.
				switch (await core.DigitalKeyManager.CurrentWorkspace.EvaluateLockAccessSchedule(core.DigitalKeyManager.CurrentWorkspace.ActiveLockAccessSchedules))
				{
					case LockAccessScheduleState.Granted:
						if (clientLocks.Any())
						{
							// The knock hint is added when any listed lock wakes up by knock.
							var wakeUpText = clientLocks.Any(clientLock => clientLock.WakeUp == LockWakeUpType.Knock) ? $"{SharedResources.Resources.SharedResource.TextWithLock} ({SharedResources.Resources.SharedResource.TextKnockToWakeupDevice})" : SharedResources.Resources.SharedResource.TextWithLock;
							var segment = new ActionsheetSegment(wakeUpText,
								async () =>
								{
									recieptType = RenritoObjectType.Lock;
									await SelectLock();
								}, navigation);
							segment.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.ActivityOperationHelper.WithLockOption);
							actionsheet.AddSegment(segment);
						}
						// The locks of all key safes are collected and battery-filtered in the
						// same way. The key safe option needs at least one lock left after
						// filtering.
						var clientKeySafeLocks = new List<Lock>();
						foreach (var clientKeySafe in clientKeySafes)
						{
							clientKeySafeLocks.AddRange(await clientKeySafe.GetLocks(core.DigitalKeyManager.Model));
						}
						clientKeySafeLocks = clientKeySafeLocks.FindAll(x => x.LastKnownBatteryStatus != BatteryStatus.Discharged);
						if (clientKeySafeLocks.Count > 0)
						{
							// The push hint appears only when exactly one key safe lock remains
							// and it needs manual wake-up. With two or more locks the plain text
							// is used.
							var manualWakeUpText = clientKeySafeLocks.Count == 1 && clientKeySafeLocks[0].ManualWakeUp ? $"{SharedResources.Resources.SharedResource.TextWithKeysafe} ({SharedResources.Resources.SharedResource.TextPushToWakeupDevice})" : SharedResources.Resources.SharedResource.TextWithKeysafe;
							var segment = new ActionsheetSegment(manualWakeUpText,
								async () =>
								{
									recieptType = RenritoObjectType.Lock;
									await SelectKeysafe();
								}, navigation);
							segment.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.ActivityOperationHelper.WithKeysafeOption);
							actionsheet.AddSegment(segment);
						}
						break;
					case LockAccessScheduleState.DeniedAccordningToSchedule:
						if ((clientLocks.Count > 0 || clientKeySafes.Count > 0))
						{
							// Only the schedule denial is reported to analytics; the time-check
							// denial is not.
							core.Analytics.TrackEvent("Lock Access Denied By Schedule");
							await navigation.ShowAlert(SharedResources.Resources.SharedResource.TextLockAccessDeniedByScheduleForActivities, SharedResources.Resources.SharedResource.TextGenericImportant, SharedResources.Resources.SharedResource.ButtonOk);
							break;
						}
						break;
					case LockAccessScheduleState.DeniedUnableToVerifyTime:
						if ((clientLocks.Count > 0 || clientKeySafes.Count > 0))
						{
							await navigation.ShowAlert(SharedResources.Resources.SharedResource.TextLockAccessDeniedByNoTimeCheckForActivities, SharedResources.Resources.SharedResource.TextGenericImportant, SharedResources.Resources.SharedResource.ButtonOk);
						}
						break;
					default:
						break;
				}
			}


			// Client has NFC
			NfcTag? clientNFC = null;

			// NFC is offered only when the device supports it, the permission for this operation
			// is set and the client has a tag. A null CoreInfo counts as unsupported.
			if (core.CoreInfo?.NfcSupported ?? false)
			{
				if ((core.TimeAndAttendance.Authorization.Permissions.AllowEndActivityWithNFC && activityOperation == ActivityOperation.End) ||
					(core.TimeAndAttendance.Authorization.Permissions.AllowStartActivityWithNFC && activityOperation == ActivityOperation.Start))
				{
					// clientNFC stays null when NFC is unsupported or not permitted, and the QR
					// rule below treats that the same as having no tag.
					clientNFC = await client.ClientNFC(core.TimeAndAttendance.Model);
					if (clientNFC != null)
					{
						var segment = new ActionsheetSegment(SharedResources.Resources.SharedResource.TextWithNFC,
							async () =>
							{
								recieptType = RenritoObjectType.NFC;
								await ScanNFCTag();
							}, navigation);
						segment.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.ActivityOperationHelper.WithNFCOption);
						actionsheet.AddSegment(segment);
					}
				}
			}

			// Client has Bluetooth Tag
			BluetoothTag? clientBluetoothTag = await client.ClientBluetoothTag(core.DigitalKeyManager.Model);
			// The Bluetooth tag option is added whenever the client has a tag, without a
			// permission check.
			if (clientBluetoothTag != null)
			{
				var segment = new ActionsheetSegment(SharedResources.Resources.SharedResource.TextWithBluetoothTag,
							async () =>
							{
								recieptType = RenritoObjectType.BluetoothTag;
								await FindBluetoothTag();
							}, navigation);
				segment.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.ActivityOperationHelper.WithBluetoothTagOption);
				actionsheet.AddSegment(segment);
			}

			// Client has QR
			if (!string.IsNullOrWhiteSpace(client.QRCode))
			{
				// QR is a fallback. It is shown only when the client has a QR code, the client has
				// no usable locks or access is not granted, and there is no NFC tag, no Bluetooth
				// tag and no key safe.
				if (clientLocks.Count == 0 || lockAccessGranted == false)
				{
					if (clientNFC == null && clientBluetoothTag == null && clientKeySafes.Count == 0)
					{
						var segment = new ActionsheetSegment(SharedResources.Resources.SharedResource.TextWithQR,
							async () =>
							{
								recieptType = RenritoObjectType.QRCode;
								await ScanQRCode();
							});
						segment.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.ActivityOperationHelper.WithQRCodeOption);
						actionsheet.AddSegment(segment);
					}
				}
			}

			// No receipt
			if ((activityOperation == ActivityOperation.Start && core.TimeAndAttendance.Authorization.Permissions.AllowStartClientActivityWithoutRecipt)
				|| (activityOperation == ActivityOperation.End && core.TimeAndAttendance.Authorization.Permissions.AllowEndClientActivityWithoutRecipt))
			{
				var noReceiptSegment = new ActionsheetSegment(SharedResources.Resources.SharedResource.TextNoReceipt,
					async () =>
					{
						recieptType = RenritoObjectType.None;
						await RunRequest();
					}, navigation);
				noReceiptSegment.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.ActivityOperationHelper.WithNoReceiptOption);
				actionsheet.AddSegment(noReceiptSegment);
			}

			// An empty menu ends the flow here: the timer is resumed and the user is told that a
			// receipt is required.
			if (actionsheet.Count > 0)
			{
				await navigation.PushActionsheetAsync(actionsheet);
			}
			else
			{
				Reset();
				await navigation.ShowAlert(SharedResources.Resources.SharedResource.TextClientActivityNeedsReceipt);
			}
		}

		/// <summary>
		/// Sends the request for the current operation. Each receipt path calls it once recieptType
		/// and recieptIdentifier are set. Decline is handled elsewhere and falls through to Reset.
		/// </summary>
		private async Task RunRequest()
		{
			switch (activityOperation)
			{
				case ActivityOperation.Start:
					await DoStartRequest();
					break;
				case ActivityOperation.End:
					await DoEndRequest();
					break;
				default:
					Reset();
					break;
			}
		}

		/// <summary>
		/// Starts the activity, repeating the request while the lock error handler asks for a
		/// retry. It then waits up to 10 seconds for the workspace to report the active activity
		/// before it builds and shows that activity's page. The lock follow-up, hiding the progress
		/// and Reset come last.
		/// </summary>
		private async Task DoStartRequest()
		{
			bool doRetry = false;
			StartClientActivityRequest? startActivityRequest = null;
			StartActivityResponse? startActivityResponse = null;

            // The cancel button on the progress dialog cancels the current request. The lambda
            // reads the captured variable, so it reaches the request of the latest attempt.
            navigation.ProgressCanceled += () => Task.Run(async () =>
            {
				startActivityRequest?.Cancel();
				navigation.ResumeProgress();
				navigation.SetProgressMessage(SharedResources.Resources.SharedResource.ButtonCancelling);
            });

			// Reset and subscribe before sending, so a start event raised while the request is in
			// flight is not missed.
			waitForActivityToBeActive.Reset();
			core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivityStarted += ActiveWorkspace_ActiveClientActivityStarted;

			await navigation.ShowProgress(SharedResources.Resources.SharedResource.StartingVisit);

			// Each attempt builds a fresh request. The loop ends when a response arrives or
			// doRetry is false. Only the lock catches can set doRetry to true, and they match only
			// when selectedLock is set.
			do
			{
				startActivityRequest = new StartClientActivityRequest
				{
					Token = coreToken,
					ClientId = client.ObjectId
				};

				if (!string.IsNullOrEmpty(plannedClientActivityId))
				{
					startActivityRequest.PlannedClientActivityId = plannedClientActivityId;
				}
				startActivityRequest.RecieptIdentifier = recieptIdentifier;
				startActivityRequest.RecieptType = recieptType;

				// The lock action is sent only for lock receipts; for other receipts the property
				// is left unset.
				if (recieptType == RenritoObjectType.Lock)
				{
					startActivityRequest.LockControlType = lockControlType;
				}

				try
				{
					startActivityResponse = await core.ProcessRequest<StartClientActivityRequest, StartActivityResponse>(startActivityRequest);
				}
				catch (DigitalKeyException e) when (e.GetEnumErrorCode() == DigitalKeyErrorCode.LockControlCancelled) // cancelled
				{
					doRetry = false;
					Logger.Info(DEBUG_TAG, "User aborted StartRequest");
				}
				catch (DigitalKeyException e) when (selectedLock != null) // locked
				{
					Logger.Error(DEBUG_TAG, $"RenritoException during start activity: {e}", e);
					doRetry = await Common.HandleLockControlExceptionAndRetries(navigation, core, e, selectedLock);
				}
				catch (AssistedLivingException e) when (selectedLock != null)// locked
				{
					Logger.Error(DEBUG_TAG, $"RenritoException during start activity: {e}", e);
					doRetry = await Common.HandleLockControlExceptionAndRetries(navigation, core, e, selectedLock);
				}
				catch (SharedCoreException e)  when (selectedLock != null)// locked
				{
					Logger.Error(DEBUG_TAG, $"Exception during start activity: {e}", e);
					doRetry = await Common.HandleLockControlExceptionAndRetries(navigation, core, e, selectedLock);
				}
				catch (Exception e)
				{
					Logger.Error(DEBUG_TAG, $"Exception during start activity: {e}", e);
					doRetry = false;
					await navigation.ShowErrorAlert(e);
				}
			}
			while (startActivityResponse == null && doRetry != false);

			// Show ClientActivityPage
			if (startActivityResponse != null)
			{
				// We've started the clientActivity, but now we need to wait for the Listeningloop to start loading the activity to prevent problems with user interaction while ActiveClientActivity is null.
				bool timedOut = await Task.Run(() => !waitForActivityToBeActive.WaitOne(TimeSpan.FromSeconds(10)));
				// WaitOne returns false when 10 seconds pass without the event, so timedOut is
				// true then. On a timeout no page is shown, but the lock follow-up below still
				// runs.
				if (timedOut)
				{
					core.Analytics.TrackEvent("Timedout when starting ClientActivity, unable to load ActiveClientActivity");
					// Wait is over, alert user that something is wrong.
					await navigation.ShowAlert("There was a problem starting the activity.");
				}
                else
                {
					// Success, move on with the process.
					var activeClientActivity = core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity ??
						throw new TimeAndAttendanceException(TimeAndAttendanceErrorCode.NoClientActivityStarted);

					// The view model and page are fully initialised before navigation, so the page
					// is ready when it appears.
					var viewModel = new ActiveClientActivityViewModel(activeClientActivity, navigation, core, coreToken);
					await viewModel.Init();
					var page = new ActiveClientActivityPage(navigation, viewModel);
					await page.InitializePage();
					await SharedUI.SharedAppUI.TestGurka();
					// Inside a TabbedPage, the stack is popped to root and the activity page is
					// pushed. Otherwise the page is inserted after the first page of the stack and
					// everything above it is popped, leaving the root followed by the activity
					// page.
					if (targetPage.Parent is not null && targetPage.Parent is TabbedPage)
					{
						Logger.Info(DEBUG_TAG, "PopToRoot since activity start has been processed");
						await navigation.PopToRootAsync();
						Logger.Info(DEBUG_TAG, "Pushing the client activity page");
						await navigation.PushAsync(page);
					}
					else
					{
						Logger.Info(DEBUG_TAG, "Inserting client activity page before current page");
						Logger.Info(DEBUG_TAG, "Popping current page");
						await navigation.InsertPageAfter(page, navigation.NavigationStack.First());
						await navigation.PopToPage(page);
					}

					// Later operations of this helper target the activity page.
					targetPage = page;
				}

				// Runs on both success and timeout. It needs a response, a chosen lock and a lock
				// action.
				if (lockControlType.HasValue && selectedLock != null)
				{
					await Common.FinishUpLockControlResponse(navigation, core, coreToken, selectedLock, new List<string> { client.ObjectId }, lockControlType.Value, startActivityResponse.LockControlResponse);
				}
			}

			await navigation.HideProgress(false);

			// Detaches again for the paths where the event never fired; removing a handler that is
			// not attached has no effect.
			core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivityStarted -= ActiveWorkspace_ActiveClientActivityStarted;
			Reset();
		}

		/// <summary>
		/// Fires once per subscription: it detaches itself and then releases the wait in
		/// DoStartRequest or DoDeclineRequest.
		/// </summary>
		private void ActiveWorkspace_ActiveClientActivityStarted(object sender, PerformedClientActivity e)
		{
			core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivityStarted -= ActiveWorkspace_ActiveClientActivityStarted;
			waitForActivityToBeActive.Set();
		}

		/// <summary>
		/// Ends the active activity using the same retry loop as start. On success it runs the lock
		/// follow-up, switches the tabbed page to the configured start tab and pops to root.
		/// </summary>
		private async Task DoEndRequest()
		{
			bool doRetry = false;
			EndClientActivityRequest? endActivityRequest = null;
			EndActivityResponse? endActivityResponse = null;

			navigation.ProgressCanceled += () => Task.Run(async () =>
			{
				endActivityRequest?.Cancel();
				navigation.ResumeProgress();
				navigation.SetProgressMessage(SharedResources.Resources.SharedResource.ButtonCancelling);
			});

			await navigation.ShowProgress(SharedResources.Resources.SharedResource.EndingVisit);

			do
			{
				// When no activity is active, the id is empty and the request is still sent.
				endActivityRequest = new EndClientActivityRequest
				{
					Token = coreToken,
					ClientActivityId = core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity?.ObjectId ?? string.Empty
				};

				endActivityRequest.RecieptIdentifier = recieptIdentifier;

				endActivityRequest.RecieptType = recieptType;

				if (recieptType == RenritoObjectType.Lock)
				{
					endActivityRequest.LockControlType = lockControlType;
				}

				try
				{
					endActivityResponse = await core.ProcessRequest<EndClientActivityRequest, EndActivityResponse>(endActivityRequest);
				}
				catch (DigitalKeyException e) when (e.GetEnumErrorCode() == DigitalKeyErrorCode.LockControlCancelled) // cancelled
				{
					doRetry = false;
					Logger.Info(DEBUG_TAG, "User aborted EndRequest");
				}
				catch (DigitalKeyException e) when (selectedLock != null) // locked
				{
					Logger.Error(DEBUG_TAG, $"RenritoException during end activity: {e}", e);
					doRetry = await Common.HandleLockControlExceptionAndRetries(navigation, core, e, selectedLock);
				}
				catch (AssistedLivingException e) when (selectedLock != null)// locked
				{
					Logger.Error(DEBUG_TAG, $"RenritoException during end activity: {e}", e);
					doRetry = await Common.HandleLockControlExceptionAndRetries(navigation, core, e, selectedLock);
				}
				catch (SharedCoreException e) when (selectedLock != null) // locked
				{
					Logger.Error(DEBUG_TAG, $"Exception during end activity: {e}", e);
					doRetry = await Common.HandleLockControlExceptionAndRetries(navigation, core, e, selectedLock);
				}
				catch (Exception e)
				{
					Logger.Error(DEBUG_TAG, $"Exception during end activity: {e}", e);
					doRetry = false;
					await navigation.ShowErrorAlert(e);
				}
			}
			while (endActivityResponse == null && doRetry != false);

			if (endActivityResponse != null)
			{
				if (lockControlType.HasValue && selectedLock != null)
				{
					await Common.FinishUpLockControlResponse(navigation, core, coreToken, selectedLock, new List<string> { client.ObjectId }, lockControlType.Value, endActivityResponse.LockControlResponse);
				}

				await SharedUI.SharedAppUI.TestGurka();
				// The tab is selected on the main thread. MainViewStartPage is used as an index
				// into the tab's Children; for example, 0 selects the first tab.
				if (navigation.NavigationStack.FirstOrDefault(x => x is RenritoCustomTabbedPage) is RenritoCustomTabbedPage tab && core.CoreInfo != null)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						Logger.Info(DEBUG_TAG, "Setting the correct tab in our main tabbed page, accoring to Care settings");
						tab.CurrentPage = (tab.Children[core.CoreInfo.MainViewStartPage] as AbstractRenritoPage)!;
					});
				}
				Logger.Info(DEBUG_TAG, "Popping to root since the activity is completed.");
				await navigation.PopToRootAsync();
			}

			await navigation.HideProgress(false);
			Reset();
		}

		/// <summary>
		/// Declines an activity. The decline request needs an active activity id, so when none is
		/// active the method first starts one without a receipt and waits up to 10 seconds for it
		/// to load. It then declines, switches to the start tab and pops the target page. Errors
		/// are shown, and the progress is hidden and Reset runs whether or not an error occurred.
		/// </summary>
		private async Task DoDeclineRequest()
		{
			await navigation.ShowProgress(string.Empty);

			try
			{
				if (core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity == null)
				{
					var startActivityRequest = new StartClientActivityRequest
					{
						Token = coreToken,
						ClientId = client.ObjectId
					};

					if (!string.IsNullOrEmpty(plannedClientActivityId))
					{
						startActivityRequest.PlannedClientActivityId = plannedClientActivityId;
					}

					waitForActivityToBeActive.Reset();
					core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivityStarted += ActiveWorkspace_ActiveClientActivityStarted;
					try
					{
						await core.ProcessRequest<StartClientActivityRequest, StartActivityResponse>(startActivityRequest);
						// The result of the wait is not checked, and the decline follows either
						// way.
						await Task.Run(() => waitForActivityToBeActive.WaitOne(TimeSpan.FromSeconds(10)));
					}
					finally
					{
						// The finally block detaches the handler even when the start request
						// throws.
						core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivityStarted -= ActiveWorkspace_ActiveClientActivityStarted;
					}
				}

				var declineActivityRequest = new DeclineClientActivityRequest
				{
					Token = coreToken,
					ClientActivityId = core.TimeAndAttendance.CurrentWorkspace.ActiveClientActivity?.ObjectId ?? string.Empty
				};
				await core.ProcessRequest<DeclineClientActivityRequest, DeclineActivityResponse>(declineActivityRequest);

				await SharedUI.SharedAppUI.TestGurka();
				if (navigation.NavigationStack.FirstOrDefault(x => x is RenritoCustomTabbedPage) is RenritoCustomTabbedPage tab && core.CoreInfo != null)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						tab.CurrentPage = (tab.Children[core.CoreInfo.MainViewStartPage] as AbstractRenritoPage)!;
					});
				}
				// Pops the page that was captured at construction.
				await navigation.PopPage(targetPage);

			}
			catch (AssistedLivingException e)
			{
				Logger.Error(DEBUG_TAG, $"RenritoException during decline activity: {e}", e);
				await navigation.ShowErrorAlert(e);
			}
			catch (Exception e)
			{
				Logger.Error(DEBUG_TAG, $"Exception during decline activity: {e}", e);
				await navigation.ShowErrorAlert(e);
			}
			finally
			{
				await navigation.HideProgress(false);
				Reset();
			}
		}

		/// <summary>
		/// Asks which lock to use when the client has more than one; a single lock is chosen
		/// without a menu. The lock option is offered only after a lock was found, and First()
		/// throws if the list is empty.
		/// </summary>
		private async Task SelectLock()
		{
			var locks = await client.GetLocks(core.DigitalKeyManager.Model);

			if (locks.Count > 1)
			{
				var actionsheet = new ActionsheetPopupPage(navigation, SharedResources.Resources.SharedResource.TextChooseLock);
				actionsheet.Canceling += OnCanceling;

				foreach (var lockDevice in locks)
				{
					// The knock hint is shown for any wake-up type other than None.
					string actionSheetText = lockDevice.WakeUp == LockWakeUpType.None ? lockDevice.SerialNumber : $"{lockDevice.SerialNumber} ({SharedResources.Resources.SharedResource.TextKnockToWakeupDevice})";

					var segment = new ActionsheetSegment(actionSheetText,
						async () =>
						{
							// Stores the lock, its ObjectId as the receipt and its unlock-only
							// flag, then asks for the action.
							selectedLock = lockDevice;
							recieptIdentifier = lockDevice.ObjectId;
							isLockUnlockOnly = lockDevice.UnlockOnly;
							await SelectLockOperation();
						}, navigation);
					segment.SetAutomationId(string.Format(AutomationIds.HomeCare.CommonHomeCare.ActivityOperationHelper.ChooseLockOption, lockDevice.SerialNumber));
					actionsheet.AddSegment(segment);
				}

				await navigation.PushActionsheetAsync(actionsheet);
			}
			else
			{
				recieptIdentifier = locks.First().ObjectId;
				selectedLock = locks.First();
				isLockUnlockOnly = locks.First().UnlockOnly;
				await SelectLockOperation();
			}
		}

		/// <summary>
		/// Like SelectLock, but for key safes. Each key safe is represented by its first lock, and
		/// key safes without a lock are left out of the menu. A single key safe without locks, or
		/// none at all, ends the flow.
		/// </summary>
		private async Task SelectKeysafe()
		{
			var keysafes = await client.ClientKeySafes(core.DigitalKeyManager.Model);

			if (keysafes.Count > 1)
			{
				var actionsheet = new ActionsheetPopupPage(navigation, SharedResources.Resources.SharedResource.TextChooseLock);
				actionsheet.Canceling += OnCanceling;

				foreach (var keysafe in keysafes)
				{
					// Only the first lock of each key safe is used.
					var lockDevice = (await keysafe.GetLocks(core.DigitalKeyManager.Model)).FirstOrDefault();
					if (lockDevice != null)
					{
						string actionSheetText = lockDevice.WakeUp == LockWakeUpType.None ? lockDevice.SerialNumber : $"{lockDevice.SerialNumber} ({SharedResources.Resources.SharedResource.TextPushToWakeupDevice})";

						var segment = new ActionsheetSegment(actionSheetText,
							async () =>
							{
								recieptIdentifier = lockDevice.ObjectId;
								isLockUnlockOnly = lockDevice.UnlockOnly;
								selectedLock = lockDevice;
								await SelectKeysafeLockOperation();
							}, navigation);
						segment.SetAutomationId(string.Format(AutomationIds.HomeCare.CommonHomeCare.ActivityOperationHelper.ChooseLockOption, lockDevice.SerialNumber));
						actionsheet.AddSegment(segment);
					}
				}

				await navigation.PushActionsheetAsync(actionsheet);
			}
			else if (keysafes.Count == 1)
			{
				var lockDevices = await keysafes.First().GetLocks(core.DigitalKeyManager.Model);
				var lockDevice = lockDevices.FirstOrDefault();
				if (lockDevice == null)
				{
					Reset();
					return;
				}
				selectedLock = lockDevice;
				recieptIdentifier = lockDevice.ObjectId;
				isLockUnlockOnly = lockDevice.UnlockOnly;
				await SelectKeysafeLockOperation();
			}
			else
			{
				// do nothing, if there is no keysafe, this is the first thing to be checked before the finding of the client keysafe this statement should not be able to hit.
				Reset();
			}
		}

		/// <summary>
		/// Checks that a scanned code equals the client's QR code with an ordinal, case-sensitive
		/// comparison, then sends the request with the code as the identifier. Android scans
		/// through a core request. iOS pushes a scanner page and waits up to 15 seconds for its
		/// callback.
		/// </summary>
		private async Task ScanQRCode()
		{
			try
			{
				if (Device.RuntimePlatform == Device.Android)
				{
					var request = new ScanQRCodeRequest();
					var response = await core.ProcessRequest<ScanQRCodeRequest, ScanQRCodeResponse>(request);

					if (response.QRCodeScanned == true && client.QRCode.Equals(response.QRCodeMessage))
					{
						recieptIdentifier = response.QRCodeMessage;
						await RunRequest();
					}
					else if (response.QRCodeScanned == true)
					{
						await navigation.ShowErrorAlert(SharedResources.Resources.SharedResource.TextWrongNFCTag);
						Reset();
					}
					else
					{
						Reset();
					}


				} // IOS BARCODE SCAN THINGY HERE
				else if (Device.RuntimePlatform == Device.iOS)
				{
					// The gate is reset before the scanner is pushed, so a signal from an earlier
					// scan cannot end the wait at once.
					QRCodeFinished.Reset();
					var scanner = new QRScannerPage();
					scanner.QRCodeScannedEvent += QRScannerPage_QRCodeScannedEvent;
					await navigation.PushAsync(scanner);

					// The blocking wait runs on a pool thread, so the UI thread stays free to show
					// the scanner and deliver the callback that opens the gate.
					bool timedOut = await Task.Run(() =>
					{
						Logger.Info(DEBUG_TAG, $"Waiting for somebody to Set QRCodeFinished...");
						return !QRCodeFinished.WaitOne(15000); // wait 15 seconds, if no QRCode is found, abandon this mission.
					});

					Logger.Info(DEBUG_TAG, $"QRCodeFinished passed, did we timeout? Answer: {timedOut}");

					// unsubscribe to event
					scanner.QRCodeScannedEvent -= QRScannerPage_QRCodeScannedEvent;

					// The scanner page is popped whether or not a code arrived.
					await navigation.Navigation.PopAsync();
					if (timedOut)
					{
						// Wait is over, alert user and close.
						Logger.Warn(DEBUG_TAG, "No QR-Code was scanned in the allowed time.");
						await navigation.ShowAlert(SharedResources.Resources.SharedResource.TextNoQRCodeFoundMessage, SharedResources.Resources.SharedResource.TextNoQRCodeFoundTitle);
						Reset();
					}

					// Holds the callback's result, or the initial "nothing scanned" value if no
					// callback came.
					if (scannedQrCode != null)
					{
						if (scannedQrCode.HasScannedCode && client.QRCode.Equals(scannedQrCode.ScannedCode, StringComparison.Ordinal))
						{
							Logger.Info(DEBUG_TAG, $"Correct QR-Code was scanned, Running Request...");
							recieptIdentifier = scannedQrCode.ScannedCode;
							await RunRequest();
						}
						else if (scannedQrCode.HasScannedCode)
						{
							Logger.Info(DEBUG_TAG, $"QR-Code was scanned but didnt match the clients");
							await navigation.ShowErrorAlert(SharedResources.Resources.SharedResource.TextWrongNFCTag);
							Reset();
						}
						else if (!scannedQrCode.HasScannedCode)
						{
							Logger.Info(DEBUG_TAG, $"No QR-Code was scanned");
							Reset();
						}
						else
						{
							// This should never happen
							Logger.Warn(DEBUG_TAG, $"Unforseen error during QR-Code scanning.");
							Reset();
						}
					}
					else
					{
						Logger.Warn(DEBUG_TAG, "QR-Code was null after scanning, not good!");
						Reset();
					}

				}
				else // not supported platform
				{
					await navigation.ShowAlert("QR-Code not supported on this device.", "Error");
					Reset();
				}
			}
			catch (TellaRenException e)
			{
				Logger.Error(DEBUG_TAG, $"RenritoException during QRCode scan: {e}", e);
				await navigation.ShowErrorAlert(e);
				Reset();
			}
			catch (Exception e)
			{
				Logger.Error(DEBUG_TAG, $"Exception during QRCode scan: {e}", e);
				await navigation.ShowErrorAlert(e);
				Reset();
			}

		}

		/// <summary>
		/// Stores the result and opens the gate on the main thread. ScanQRCode continues once its
		/// WaitOne returns.
		/// </summary>
		private void QRScannerPage_QRCodeScannedEvent(QrScanResult qrCode)
		{
			scannedQrCode = qrCode;

			// The scanned code is logged only in masked form.
			Logger.Info(DEBUG_TAG, $"QrScanResult Returned to ActivityOperation Status: {scannedQrCode?.HasScannedCode} ScannedCode: {scannedQrCode?.ScannedCode.MaskWithStars()}");

			Logger.Info(DEBUG_TAG, $"Prepearing to pop scanner page and continue activity process.");

			// Should not be necessary to go through the mainthread here, but it setting the QRCodeFinished.Set(); off the mainthread, then popping the page gives an error on iOS.
			Device.BeginInvokeOnMainThread(() =>
			{
				QRCodeFinished.Set();
			});

			Logger.Info(DEBUG_TAG, $"QrCodeScannedEvent complete, setting EventHandler...");
		}

		/// <summary>
		/// Runs a precision NFC scan under a progress dialog that can be cancelled, then compares
		/// the scanned tag id with the client's NFC device address, ignoring case. A match sends
		/// the request with the tag's ObjectId, a different tag shows the wrong-tag alert, and no
		/// tag just resets.
		/// </summary>
		private async Task ScanNFCTag()
		{
			var nfcRequest = new StartPrecisionNfcScanRequest();

			// Written as a local function so it can detach itself. It resets the flow before
			// cancelling the scan.
			async Task CancelNfcScan()
			{
				navigation.ProgressCanceled -= CancelNfcScan;
				Reset();
				await nfcRequest.CancelAsync();
			}

			try
			{
				navigation.ProgressCanceled += CancelNfcScan;

				await navigation.ShowProgress(SharedResources.Resources.SharedResource.TextScanNFCTag);
				var nfcResponse = await core.ProcessRequest<StartPrecisionNfcScanRequest, NfcScanResponse>(nfcRequest);
				// Detached once the scan returns, so a later cancel on another progress dialog
				// does not reach this scan.
				navigation.ProgressCanceled -= CancelNfcScan;

				if (nfcResponse.HasBeenCancelled)
				{
					Logger.Info(DEBUG_TAG, "NfcRequest was cancelled by user, aborting...");
				}

				// The client's tag is fetched again after the scan. Null means the client has no
				// tag stored.
				var clientNfc = await client.ClientNFC(core.TimeAndAttendance.Model);
				if (clientNfc == null)
				{
					Reset();
					Logger.Warn(DEBUG_TAG, "Unable to find Nfc in Db");
					await navigation.ShowErrorAlert(SharedResources.Resources.SharedResource.TextUnknownNFC);
				}
				else if (nfcResponse.NfcScannedTag != null && clientNfc.DeviceAddress.Equals(nfcResponse.NfcScannedTag.Id, StringComparison.OrdinalIgnoreCase))
				{
					recieptIdentifier = clientNfc.ObjectId;
					await RunRequest();
				}
				else if (nfcResponse.NfcScannedTag != null)
				{
					Reset();
					await navigation.ShowErrorAlert(SharedResources.Resources.SharedResource.TextWrongNFCTag);
				}
				else
				{
					Reset();
				}
			}
			catch (TellaRenException e)
			{
				Logger.Error(DEBUG_TAG, $"RenritoException during nfc scan: {e}", e);
				await navigation.ShowErrorAlert(e);
			}
			catch (Exception e)
			{
				Logger.Error(DEBUG_TAG, $"Exception during nfc scan: {e}", e);
				await navigation.ShowErrorAlert(e);
			}

			// Reached after every branch, including after RunRequest, which also hides the
			// progress itself.
			await navigation.HideProgress(false);
		}

		/// <summary>
		/// Starts Bluetooth discovery, which returns only when it ends or is cancelled. The
		/// DiscoveredObject handler cancels discovery when it sees the client's tag. The returned
		/// list is then searched for the client's address, ignoring case. A match sends the request
		/// with the tag's ObjectId; otherwise an error is shown.
		/// </summary>
		private async Task FindBluetoothTag()
		{
			discoverBluetoothTagsRequest = new DiscoverBluetoothTagsRequest
			{
				Token = coreToken
			};

			discoverBluetoothTagsRequest.DiscoveredObject += DiscoverBluetoothTagsRequest_DiscoveredObject;

			// Exceptions are kept here and shown only after the finally block has hidden the
			// progress.
			Exception? exception = null;

			try
			{
				navigation.ProgressCanceled += CancelBluetoothTagScan;
				await navigation.ShowProgress(SharedResources.Resources.SharedResource.TextSearchingForBluetoothTag);

				// NB this call does not return until something happens.
                DiscoverBluetoothTagsResponse discoverResponse = await core.ProcessRequest<DiscoverBluetoothTagsRequest, DiscoverBluetoothTagsResponse>(discoverBluetoothTagsRequest);

				// Reset clears this field during a cancel, so it may already be null.
				if (discoverBluetoothTagsRequest != null)
				{
					discoverBluetoothTagsRequest.DiscoveredObject -= DiscoverBluetoothTagsRequest_DiscoveredObject;
				}

				var clientTag = await client.ClientBluetoothTag(core.DigitalKeyManager.Model);

				if (clientTag == null)
				{
					Reset();
					Logger.Warn(DEBUG_TAG, "Unable to find Bt-tag in Db");
					await navigation.ShowErrorAlert(SharedResources.Resources.SharedResource.TextUnableToFindBluetoothTag);
				}
				else
				{
					// The first matching tag sends the request and returns; the finally block
					// still detaches the cancel handler and hides the progress.
					foreach(BluetoothTag bluetoothTag in discoverResponse.DiscoveredObjects)
					{
						if (bluetoothTag.DeviceAddress.Equals(clientTag.DeviceAddress, StringComparison.OrdinalIgnoreCase))
						{
							{
								recieptIdentifier = clientTag.ObjectId;
								await RunRequest();
                                return;
							}
						}
                    }

					// did not find the expected tag
					await navigation.ShowErrorAlert(SharedResources.Resources.SharedResource.TextUnableToFindBluetoothTag);
					Reset();
				}
			}
			catch (AssistedLivingException e)
			{
				exception = e;
				Logger.Error(DEBUG_TAG, $"RenritoException during Find BluetoothTag: {e}", e);
			}
			catch (Exception e)
			{
				exception = e;
				Logger.Error(DEBUG_TAG, $"Exception during Find BluetoothTag: {e}", e);
			}
			finally
			{
				navigation.ProgressCanceled -= CancelBluetoothTagScan;
				await navigation.HideProgress(false);

				if (exception != null)
				{
					await navigation.ShowErrorAlert(exception);
				}
			}
		}

		/// <summary>
		/// Cancelling the discovery lets the awaited request return; the flow is then reset.
		/// </summary>
		private async Task CancelBluetoothTagScan()
		{
			if (discoverBluetoothTagsRequest != null)
			{
				await discoverBluetoothTagsRequest.CancelAsync();
			}
			Reset();
		}

		/// <summary>
		/// Declared async void because it is an event handler. It only cancels discovery and leaves
		/// the matching to FindBluetoothTag, and it also cancels when the client has no tag. Colons
		/// are removed from the reported address before comparing, so AA:BB:CC:DD:EE:FF compares as
		/// AABBCCDDEEFF.
		/// </summary>
		private async void DiscoverBluetoothTagsRequest_DiscoveredObject(object sender, DiscoveredObjectEventArgs<BluetoothTag> e)
		{
			var clientTag = await client.ClientBluetoothTag(core.DigitalKeyManager.Model);

			if (clientTag == null)
			{
				Logger.Warn(DEBUG_TAG, "Bt-tag not found for client during bt search!");
				if (discoverBluetoothTagsRequest != null)
				{
					await discoverBluetoothTagsRequest.CancelAsync();
				}
			}
			else if (clientTag.DeviceAddress.Equals(e.Address.Replace(":", ""), StringComparison.OrdinalIgnoreCase))
			{
				Logger.Info(DEBUG_TAG, $"Found the expected Bluetooth tag: {clientTag.DeviceAddress}");
				if (discoverBluetoothTagsRequest != null)
				{
					await discoverBluetoothTagsRequest.CancelAsync();
				}
			}
		}

		/// <summary>
		/// Offers the action for the chosen lock. Start gives Unlock and Arrive. End gives Depart,
		/// plus Lock unless the lock is unlock-only. Each choice stores lockControlType and sends
		/// the request.
		/// </summary>
		private async Task SelectLockOperation()
		{
			var actionsheet = new ActionsheetPopupPage(navigation, SharedResources.Resources.SharedResource.TextChooseOperation);
			actionsheet.Canceling += OnCanceling;

			// current operation is Start, we offer two alternatives (unlock and arrival)
			if (activityOperation == ActivityOperation.Start)
			{
				var segment = new ActionsheetSegment(SharedResources.Resources.SharedResource.ButtonUnlock,
					async () =>
					{
						lockControlType = LockControlRequestType.Unlock;
						await RunRequest();
					}, navigation);
				segment.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.ActivityOperationHelper.UnlockOption);
				actionsheet.AddSegment(segment);

				var segment2 = new ActionsheetSegment(SharedResources.Resources.SharedResource.TextClientArriveOp,
					async () =>
					{
						lockControlType = LockControlRequestType.Arrive;
						await RunRequest();
					}, navigation);
				segment2.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.ActivityOperationHelper.ArrivalOption);
				actionsheet.AddSegment(segment2);
			}
			// current operation is End, we can only offer two alternatives (lock and departure)
			else
			{
				if (!isLockUnlockOnly)
				{
					// The lift-handle hint comes from the first lock returned for the client.
					var clientLock = (await client.GetLocks(core.DigitalKeyManager.Model)).First();

					var lockText = clientLock.RequiresLiftedDoorHandleBeforeLocking ? $"{SharedResources.Resources.SharedResource.ButtonLock} ({SharedResources.Resources.SharedResource.TextLiftDoorHandleBeforeLocking})" : SharedResources.Resources.SharedResource.ButtonLock;

					var segment = new ActionsheetSegment(lockText,
						async () =>
						{
							lockControlType = LockControlRequestType.Lock;
							await RunRequest();
						}, navigation);
					segment.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.ActivityOperationHelper.LockOption);
					actionsheet.AddSegment(segment);
				}

				var segment2 = new ActionsheetSegment(SharedResources.Resources.SharedResource.TextClientLeaveOp,
					async () =>
					{
						lockControlType = LockControlRequestType.Depart;
						await RunRequest();
					}, navigation);
				segment2.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.ActivityOperationHelper.DepartureOption);
				actionsheet.AddSegment(segment2);
			}

			await navigation.PushActionsheetAsync(actionsheet);
		}

		/// <summary>
		/// Key safe variant: Unlock is always offered, plus Arrive for Start or Depart for End.
		/// There is no Lock option.
		/// </summary>
		private async Task SelectKeysafeLockOperation()
		{
			// Keysafe has the possibility to unlock
			var actionsheet = new ActionsheetPopupPage(navigation, SharedResources.Resources.SharedResource.TextChooseOperation);
			actionsheet.Canceling += OnCanceling;

			// unlock
			var segment = new ActionsheetSegment(SharedResources.Resources.SharedResource.ButtonUnlock,
				async () =>
				{
					lockControlType = LockControlRequestType.Unlock;
					await RunRequest();
				}, navigation);
			segment.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.ActivityOperationHelper.UnlockOption);
			actionsheet.AddSegment(segment);

			if (activityOperation == ActivityOperation.Start)
			{
				var segment2 = new ActionsheetSegment(SharedResources.Resources.SharedResource.TextClientArriveOp,
					async () =>
					{
						lockControlType = LockControlRequestType.Arrive;
						await RunRequest();
					}, navigation);

				segment2.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.ActivityOperationHelper.ArrivalOption);
				actionsheet.AddSegment(segment2);
			}
			// current operation is End, we additionally offer one alternative (leave)
			else
			{                
				var segment2 = new ActionsheetSegment(SharedResources.Resources.SharedResource.TextClientLeaveOp,
					async () =>
					{
						lockControlType = LockControlRequestType.Depart;
						await RunRequest();
					}, navigation);
				segment2.SetAutomationId(AutomationIds.HomeCare.CommonHomeCare.ActivityOperationHelper.DepartureOption);
				actionsheet.AddSegment(segment2);
			}

			await navigation.PushActionsheetAsync(actionsheet);
		}
	}
}
