/*
 * Loads each client's locks and sends alternating unlock and lock requests to the checked ones,
 * keeping a per-lock tally of successes and failures. Init fetches the clients, wraps their locks
 * in CheckableLock objects and groups them per client in ClientsAndLocks. ExerciseLock reads the
 * run count from EntryText and starts one DoWorkLockControl task per checked lock, all sharing one
 * cancellation token, then waits for them. Cancel signals that token and waits on the same task
 * list. IsBusy gates both commands through OnIsBusyChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SharedCore.Device;
using SharedCore.Logging;
using SharedUI.Navigation;
using DalviDex.AssistedLiving;
using DalviDex.AssistedLiving.DigitalKey.Extensions;
using DalviDex.AssistedLiving.DigitalKey.Model;
using Lock = DalviDex.AssistedLiving.DigitalKey.Model.Lock;
using DalviDex.AssistedLiving.DigitalKey.Request;
using SharedCore.Request;
using TellaRen;
using QuabeLio.Viewmodels;
using Xamarin.Forms;

namespace QuabeLio.Pages.Common {
	internal class LockTestinatorViewModel : HomeCareViewModel {
		private const string DEBUG_TAG = nameof(LockTestinatorViewModel);

		/// <summary>
		/// Every CheckableLock that Init creates, one per lock ObjectId. A lock listed under
		/// several clients therefore shares one instance and one checked state, and ExerciseLock
		/// picks the checked locks from this list.
		/// </summary>
		private readonly List<CheckableLock> checkableLocks;
		/// <summary>
		/// Holds the tasks of the latest run. It is replaced when a run starts, checked to block
		/// overlapping runs and awaited by Cancel.
		/// </summary>
		private List<Task> tasks;
		/// <summary>
		/// Replaced at the start of each run, so Dispose and Cancel always cancel the token given
		/// to the current run's loops.
		/// </summary>
		private CancellationTokenSource cancellationTokenSource;

		private string resultText;
		public string ResultText {
			get => this.resultText;
			set => this.SetProperty(ref this.resultText, value);
		}

		private string cancelText;
		public string CancelText {
			get => this.cancelText;
			set => this.SetProperty(ref this.cancelText, value);
		}

		private string entryText;
		public string EntryText {
			get => this.entryText;
			set => this.SetProperty(ref this.entryText, value);
		}

		private bool isTesting;
		public bool IsTesting {
			get => this.isTesting;
			set => this.SetProperty(ref this.isTesting, value);
		}

		public LockTestinatorViewModel(INavigationService navigation, RenritoPhoneCoreApi core, string coreToken = "") : base(navigation, core, coreToken) {
			this.resultText = "Enter amount of runs to perform on each lock, choose one or more locks and press \"Exercise lock\" to start testing.\nChoosing many locks may be unstable.\n";
			this.cancelText = "Cancel";
			this.entryText = string.Empty;

			this.ClientsAndLocks = new List<NamedList<CheckableLock>>();
			this.CheckedLocks = new ObservableCollection<CheckableLock>();

			this.checkableLocks = new List<CheckableLock>();

			this.tasks = new List<Task>();
			this.cancellationTokenSource = new CancellationTokenSource();

			this.ExerciseLockCommand = new Xamarin.Forms.Command(
				execute: () => this.ExerciseLock(),
				canExecute: () => !this.IsBusy
			);

			this.CancelCommand = new Xamarin.Forms.Command(
				execute: () => this.Cancel(),
				canExecute: () => !this.IsBusy
			);
		}

		public Xamarin.Forms.Command ExerciseLockCommand { get; private set; }
		public Xamarin.Forms.Command CancelCommand { get; private set; }

		public List<NamedList<CheckableLock>> ClientsAndLocks { get; private set; }
		public ObservableCollection<CheckableLock> CheckedLocks { get; private set; }

		public override async Task Init() {
			await base.Init();
			await this.navigation.ShowProgress("Setting up...", caller: nameof(this.Init));
			var request = new DalviDex.AssistedLiving.Request.GetClientsRequest() {
				Token = this.coreToken,
			};

			var response = await this.core.ProcessRequest<DalviDex.AssistedLiving.Request.GetClientsRequest, DalviDex.AssistedLiving.Response.GetClientsResponse>(request);

			var clients = response.Clients;

			foreach (var client in clients) {
				var locks = await client.GetLocks(this.core.DigitalKeyManager.Model);
				var tasks = new List<Task<LockCollection>>();

				var medicineCabinets = await client.ClientMedicineCabinets(this.core.DigitalKeyManager.Model);
				tasks.AddRange(medicineCabinets.Select(medicineCabinet => medicineCabinet.GetLocks(this.core.DigitalKeyManager.Model)));

				var keysafes = await client.ClientKeySafes(this.core.DigitalKeyManager.Model);
				tasks.AddRange(keysafes.Select(keysafe => keysafe.GetLocks(this.core.DigitalKeyManager.Model)));

				var locations = await client.ClientLocations(this.core.DigitalKeyManager.Model);
				tasks.AddRange(locations.Select(location => location.GetLocks(this.core.DigitalKeyManager.Model)));

				var resultLockCollection = locks;

				// Waits for the lock lookups of the medicine cabinets, key safes and locations to
				// finish before their locks are merged and the client's list is built.
				var lockCollections = await Task.WhenAll(tasks);
				resultLockCollection.AddRange(lockCollections.SelectMany(lockCollection => lockCollection));

				var listLock = new NamedList<CheckableLock>() {
					Name = client.Fullname,
				};
				foreach (var lockObject in locks) {
					// Reuses an existing wrapper for the same ObjectId, so checking a lock under
					// one client checks it everywhere it appears.
					var checkableLock = this.checkableLocks.FirstOrDefault(checkableLock => checkableLock.Lock.ObjectId == lockObject.ObjectId);
					if (checkableLock != null) {
						listLock.Add(checkableLock);
					} else {
						var newCheckableLock = new CheckableLock(lockObject);
						this.checkableLocks.Add(newCheckableLock);
						listLock.Add(newCheckableLock);
					}
				}

				this.ClientsAndLocks.Add(listLock);
            }
			await this.navigation.HideProgress(caller: nameof(this.Init));
		}

		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
			// Running loops see this only at the start of their next iteration.
			this.cancellationTokenSource.Cancel();
		}

		protected override async Task OnIsBusyChanged() {
			await base.OnIsBusyChanged();

			this.ExerciseLockCommand.ChangeCanExecute();
			this.CancelCommand.ChangeCanExecute();
        }

		private async Task Cancel() {
			this.IsBusy = true;

			// Loops check the token only before each attempt, so an attempt already in progress
			// and its 8-second delay still finish. The wait below can therefore last about one
			// request plus 8 seconds.
			this.cancellationTokenSource.Cancel();
			this.CancelText = "Canceling...";
			await Task.WhenAll(this.tasks);

			this.IsTesting = false;

			this.CancelText = "Cancel";

			this.IsBusy = false;
		}

		private async Task ExerciseLock() {
			// Ignores the command while any task of the previous run is still unfinished.
			if (this.tasks.Any(task => !task.IsCompleted)) {
				return;
			}

			try {
				this.IsBusy = true;

				// Negative numbers and zero still parse, but the loop then runs no attempts. In
				// that case each lock keeps "Waiting for results..." because the per-attempt
				// result update never runs.
				var proceed = int.TryParse(this.EntryText, out int tries);
				if (!proceed) {
					await this.navigation.ShowAlert("Enter valid amount of runs");
					return;
				}

				this.ResultText = "Waiting for results...";

				// A fresh source is needed because the previous one may already be cancelled,
				// which would stop the new loops at once.
				this.cancellationTokenSource = new CancellationTokenSource();

				await DevicePermissions.CheckAndRequestBluetoothPermissionAsync(false);

				this.CheckedLocks.Clear();
				var checkedLocks = this.checkableLocks.Where(checkLock => checkLock.IsChecked);
				this.tasks = new List<Task>();
				this.IsTesting = true;
				foreach (var l in checkedLocks) {
					l.ResultText = "Waiting for results...";
					this.tasks.Add(this.DoWorkLockControl(l, tries, cancellationTokenSource.Token));
					this.CheckedLocks.Add(l);
				}

				// Clears IsBusy before awaiting the tasks so the Cancel command is enabled while
				// the tests run.
				this.IsBusy = false;

				await Task.WhenAll(this.tasks);
			} catch (Exception ex) {
				await this.navigation.ShowAlert(ex.Message);
			} finally {
				// Also runs after an early return from invalid input, so CancelText reads "Done"
				// even when no test started.
				this.CancelText = "Done";
				this.IsBusy = false;
			}
		}

		private async Task DoWorkLockControl(CheckableLock checkedLock, int tries, CancellationToken cancellationToken) {
			var connectSuccessWithRetriesCount = 0;
			var connectFailureWithRetriesCount = 0;

			// Odd attempts unlock and even attempts lock. For example, tries = 3 sends unlock,
			// lock, unlock.
			for (var loop = 1; loop <= tries; loop++) {
				if (cancellationToken.IsCancellationRequested) {
					break;
				}

				Logger.Info($"{DEBUG_TAG}-{checkedLock.Lock.SerialNumber}", $"================>>>>> Try: {loop}");

				try {
					var request = new ControlClientLockRequest(checkedLock.Lock.ObjectId) {
						Token = this.coreToken,
						Type = loop % 2 == 1 ? LockControlRequestType.Unlock : LockControlRequestType.Lock,
					};

					await this.core.ProcessRequest<ControlClientLockRequest, DalviDex.AssistedLiving.DigitalKey.Response.LockControlResponse>(request);

					// An attempt counts as a success when ProcessRequest returns without throwing.
					// The response itself is not inspected.
					connectSuccessWithRetriesCount++;
				} catch (Exception e) {
					// Any exception counts as one failure and the loop moves on to the next
					// attempt.
					Logger.Error($"{DEBUG_TAG}-{checkedLock.Lock.SerialNumber}", $"Exception during loop. Exception: {e}");
					connectFailureWithRetriesCount++;
				} finally {
					// Updated after every attempt, whether it succeeded or failed. For example,
					// after attempt 2 of 5 with one failure it reads "(Success:1,
					// Failure:1)/Total:5".
					checkedLock.ResultText = $"(Success:{connectSuccessWithRetriesCount}, Failure:{connectFailureWithRetriesCount})/Total:{tries}";
					// The pause follows every attempt, including the last one, and does not
					// observe the cancellation token.
					await Task.Delay(TimeSpan.FromSeconds(8));
				}
			}

			// Logged both when all attempts finish and when the loop stops early on cancellation.
			// The totals always show the requested count, not the number of attempts made.
			Logger.Debug($"{DEBUG_TAG}-{checkedLock.Lock.SerialNumber}", $"Test done (Success:{connectSuccessWithRetriesCount}, Failure:{connectFailureWithRetriesCount})/Total:{tries}");
		}
	}
}
