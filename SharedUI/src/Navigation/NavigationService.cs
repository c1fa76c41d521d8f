/*
 * Wraps Xamarin.Forms page navigation and Rg.Plugins.Popup popup navigation behind one service,
 * adding logging, disposal of removed pages and a single shared loading-progress popup. The
 * methods that replace the root, replace, pop or insert pages take navigationMutex so that these
 * edits run one at a time. Several of them then block a worker thread for up to five seconds on
 * the target page's OnPageAppearing handle and report a timeout to analytics. The progress popup
 * is counted through the ProgressCallers stack: ShowProgress adds a caller and shows or updates
 * the one dialog, and HideProgress removes one caller and hides the dialog only when none remain.
 * Alerts, questions and waiting popups pause the dialog, taking it off the popup stack while
 * keeping the reference, and resume it afterward.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Services;
using SharedCore.Device;
using SharedCore.Exceptions;
using SharedCore.Logging;
using SharedCore.Notifications;
using SharedResources.Resources;
using SharedUI.Pages;
using SharedUI.Popup;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SharedUI.Navigation
{
    public class NavigationService : INavigationService
    {
        private const string DEBUG_TAG = nameof(NavigationService);
        /// <summary>
        /// Starts with a count of 1, so it works as a lock around page-stack edits in SetRootPage,
        /// ReplacePage, PopPage, PopToPage and InsertPageAfter. SemaphoreSlim is not reentrant, so
        /// none of these may call another of them while holding it.
        /// </summary>
        private readonly SemaphoreSlim navigationMutex = new SemaphoreSlim(1);
        /// <summary>
        /// Only HideProgress takes this lock. ShowProgress, SetProgressMessage, PauseProgress and
        /// ResumeProgress touch the same progress state without it.
        /// </summary>
        private readonly SemaphoreSlim progressMutex = new SemaphoreSlim(1);
        /// <summary>
        /// Records whether the dialog currently has a cancel action. SetProgressMessage compares
        /// against it to skip redundant changes, and HideProgress resets it.
        /// </summary>
        private bool currentlyShowingProgressCancelButton;
        /// <summary>
        /// Set by ResumeProgress. HideProgress uses it to keep a just-resumed dialog on screen a
        /// little longer. It starts at DateTime.MinValue, so a hide that has no resume before it
        /// never takes the delay.
        /// </summary>
        private DateTime lastestResume;
        /// <summary>
        /// Holds one entry per ShowProgress call, and each HideProgress pops one entry. Example:
        /// three ShowProgress calls need three HideProgress calls, and only the third removes the
        /// dialog. ReInitializeRgPopups and the non-iOS root swap clear it outright.
        /// </summary>
        public Stack<string> ProgressCallers { get; } = new Stack<string>();

        /// <summary>
        /// The single progress popup, or null when there is none. While paused it stays set even
        /// though it is off the popup stack, which is how ResumeProgress knows what to push back.
        /// </summary>
        private LoadingProgressPopupPage OngoingProgressDialog { get; set; }

        public NavigationService()
        {
            // Subscribes to the popup service's Pushed and Popped events and starts with no
            // progress state.
            ReInitializeRgPopups();
        }

        Xamarin.Forms.INavigation customNavigation;
        /// <summary>
        /// Falls back to the navigation of FlyoutControls.Detail when no custom navigation was
        /// assigned. FlyoutControls must therefore be set before any stack member is read. After
        /// the iOS root swap replaces Detail, this property follows the new page.
        /// </summary>
        public Xamarin.Forms.INavigation Navigation
        {
            get
            {
                return customNavigation != null ? customNavigation : FlyoutControls.Detail.Navigation;
            }
            set
            {
                customNavigation = value;
            }
        }
        /// <summary>
        /// The plugin's shared singleton, so popups pushed from anywhere in the app appear in
        /// PopupStack.
        /// </summary>
        private IPopupNavigation PopupNavigation => Rg.Plugins.Popup.Services.PopupNavigation.Instance;
        public IReadOnlyList<Page> NavigationStack => Navigation.NavigationStack;
        public IReadOnlyList<Page> ModalStack => Navigation.ModalStack;
        public IReadOnlyList<Rg.Plugins.Popup.Pages.PopupPage> PopupStack => PopupNavigation.PopupStack;

        /// <summary>
        /// The top modal page if any modal is open, otherwise the top of the navigation stack, and
        /// null when both are empty. Popups are not considered.
        /// </summary>
        public Page CurrentPage => ModalStack.Any() ? ModalStack.LastOrDefault() : NavigationStack.LastOrDefault();
        /// <summary>
        /// Only the navigation stack is searched; modal pages and popups are ignored.
        /// </summary>
        public AbstractRenritoPage CurrentRenritoPage
        {
            get
            {
                if (NavigationStack.Any())
                {
                    // Searches from the top for the nearest page that either is a renrito page or
                    // is a tabbed page whose selected tab is one. Returns null when neither is
                    // found.
                    Page rootPage = NavigationStack.AsEnumerable().LastOrDefault(x => x is AbstractRenritoPage || (x is Xamarin.Forms.TabbedPage tabbedPage2 && tabbedPage2.CurrentPage is AbstractRenritoPage));
                    if (rootPage is AbstractRenritoPage realPage)
                    {
                        return realPage;
                    }
                    if (rootPage is Xamarin.Forms.TabbedPage tabbedPage && tabbedPage.CurrentPage is AbstractRenritoPage page)
                    {
                        return page;
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Called when the user taps the progress dialog's cancel button. HideProgress sets it to
        /// null, which drops every subscriber, so handlers must subscribe again for each progress
        /// session.
        /// </summary>
        public event INavigationService.ProgressCanceledDelegate ProgressCanceled;
        
        public IFlyoutControls FlyoutControls { get; internal set; }

        /// <summary>
        /// Subscriptions go to whichever Detail page exists at the time of subscribing. A handler
        /// added before Detail is replaced stays attached to the old page.
        /// </summary>
        public event EventHandler<NavigationEventArgs> PagePopped
        {
            add => FlyoutControls.Detail.Popped += value;
            remove => FlyoutControls.Detail.Popped -= value;
        }

        public event EventHandler<NavigationEventArgs> PagePushed
        {
            add => FlyoutControls.Detail.Pushed += value;
            remove => FlyoutControls.Detail.Pushed -= value;
        }

        /// <summary>
        /// Does not take navigationMutex, which lets InsertPageAfter call it while already holding
        /// the lock.
        /// </summary>
        public Task PushAsync(Page page)
        {
            Logger.Info(DEBUG_TAG, $"Pushing page: {page}");
            return Navigation.PushAsync(page);
        }

        public Task PopToRootAsync()
        {
            Logger.Info(DEBUG_TAG, "Popping to root");
            return Navigation.PopToRootAsync();
        }
        public Task PushModalAsync(Page page)
        {
            Logger.Info(DEBUG_TAG, $"Pushing modal page: {page}");
            // Closes the flyout menu so that it is not left open behind the modal page.
            FlyoutControls.IsPresented = false;
            return Navigation.PushModalAsync(page);
        }

        public Task PushModalAsync(Page page, bool animated)
        {
            Logger.Info(DEBUG_TAG, $"Pushing modal page: {page}");
            FlyoutControls.IsPresented = false;
            return Navigation.PushModalAsync(page, animated);
        }

        public Task<Page> PopModalAsync()
        {
            Logger.Info(DEBUG_TAG, "Popping modal");
            return Navigation.PopModalAsync();
        }

        /// <summary>
        /// Looks for the first, lowest RenritoCustomTabbedPage in the stack and swaps the tab
        /// there. Without one, newPage becomes the new root through SetRootPage, which disposes and
        /// discards the whole existing stack, and oldPage is not used.
        /// </summary>
        public Task ExchangeTabPage(AbstractRenritoPage oldPage, AbstractRenritoPage newPage)
        {
            if (Navigation.NavigationStack.FirstOrDefault(x => x is RenritoCustomTabbedPage) is RenritoCustomTabbedPage renritoCustomTabbedPage)
            {
                renritoCustomTabbedPage.ExchangePage(oldPage, newPage);
                return Task.CompletedTask;
            }
            else
            {
                return SetRootPage(newPage);
            }
        }

        /// <summary>
        /// Same as the overload above, but the tab to replace is chosen by its index.
        /// </summary>
        public Task ExchangeTabPage(int oldPageIndex, AbstractRenritoPage newPage)
        {
            if (Navigation.NavigationStack.FirstOrDefault(x => x is RenritoCustomTabbedPage) is RenritoCustomTabbedPage renritoCustomTabbedPage)
            {
                renritoCustomTabbedPage.ExchangePage(oldPageIndex, newPage);
                return Task.CompletedTask;
            }
            else
            {
                return SetRootPage(newPage);
            }
        }

        /// <summary>
        /// Serialized through navigationMutex. The appearing wait happens while the lock is held,
        /// so other locked navigation waits behind it.
        /// </summary>
        public async Task SetRootPage(AbstractRenritoPage newRootPage)
        {
            try
            {
                await navigationMutex.WaitAsync();
                await SetRootPageInternal(Navigation, newRootPage);
                // Task.Run keeps the blocking WaitOne off the UI thread. WaitOne returns false
                // after 5 seconds, which only logs and tracks an event; the method does not throw
                // for a timeout.
                bool timeoutOccured = !await Task.Run(() => newRootPage.OnPageAppearing.WaitOne(TimeSpan.FromSeconds(5)));
                if (timeoutOccured)
                {
                    Logger.Warn(DEBUG_TAG, $"SetRootPage with {newRootPage} timed out while waiting for OnAppearing!");
                    SharedAppUI.Core.Analytics.TrackEvent("OnAppearing navigation timed out!", new Dictionary<string, string> { { "Page", $"{newRootPage}" } });
                }
            }
            finally
            {
                navigationMutex.Release();
            }
        }
        public async Task SetRootPage(RenritoCustomTabbedPage newRootPage)
        {
            // Subscribes the tab-change analytics handler before taking the lock.
            // DisposeNavigationStack unsubscribes it when this page is later torn down by another
            // root change.
            newRootPage.CurrentPageChanged += NewRootPage_CurrentPageChanged;

            try
            {
                await navigationMutex.WaitAsync();
                await SetRootPageInternal(Navigation, newRootPage);

                bool timeoutOccured = !await Task.Run(() => newRootPage.OnPageAppearing.WaitOne(TimeSpan.FromSeconds(5)));
                if (timeoutOccured)
                {
                    Logger.Warn(DEBUG_TAG, $"SetRootPage with {newRootPage} timed out while waiting for OnAppearing!");
                    SharedAppUI.Core.Analytics.TrackEvent("OnAppearing navigation timed out!", new Dictionary<string, string> { { "Page", $"{newRootPage}" } });
                }
            }
            finally
            {
                navigationMutex.Release();
            }
        }

        /// <summary>
        /// Replaces oldPage in place when it is in the stack, otherwise pushes newPage with
        /// animation. Errors are logged and rethrown, and the lock is released in every case.
        /// </summary>
        public async Task ReplacePage(AbstractRenritoPage newPage, Page oldPage)
        {
            try
            {
                await navigationMutex.WaitAsync();

                Logger.Info(DEBUG_TAG, $"Trying to replace {oldPage} with {newPage}...");

                if (Navigation.NavigationStack.Contains(oldPage))
                {
                    // Inserting first puts newPage directly under oldPage. If oldPage is on top,
                    // popping it animates back to newPage; if it is deeper, PopPageInternal
                    // removes it without animation and newPage takes its place.
                    Navigation.InsertPageBefore(newPage, oldPage);
                    await PopPageInternal(Navigation, oldPage);

                    // The wait runs even when oldPage was not on top, in which case newPage may
                    // not appear on screen.
                    bool timeoutOccured = !await Task.Run(() => newPage.OnPageAppearing.WaitOne(TimeSpan.FromSeconds(5)));
                    if (timeoutOccured)
                    {
                        Logger.Warn(DEBUG_TAG, $"ReplacePage with new {newPage} and old {oldPage} timed out while waiting for OnAppearing!");
                        SharedAppUI.Core.Analytics.TrackEvent("OnAppearing navigation timed out!", new Dictionary<string, string> { { "Page", $"{newPage}" } });
                    }

                    Logger.Info(DEBUG_TAG, $"Successfully replaced {oldPage} with {newPage}!");
                }
                else
                {
                    Logger.Info(DEBUG_TAG, $"{oldPage} was not in stack, pushing {newPage} instead...");
                    await Navigation.PushAsync(newPage, true);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(DEBUG_TAG, $"Error when trying to replace page. Ex: {ex}", ex);
                throw;
            }
            finally
            {
                navigationMutex.Release();
            }
        }

        /// <summary>
        /// Removes the page whether it is on top of the stack or deeper, through PopPageInternal.
        /// </summary>
        public async System.Threading.Tasks.Task PopPage(AbstractRenritoPage pageToRemove)
        {
            try
            {
                await navigationMutex.WaitAsync();
                await PopPageInternal(Navigation, pageToRemove);
            }
            catch (Exception ex)
            {
                Logger.Error(DEBUG_TAG, $"Error when trying to pop. Ex: {ex}", ex);
                throw;
            }
            finally
            {
                navigationMutex.Release();
            }
        }

        public async System.Threading.Tasks.Task PopToPage(AbstractRenritoPage pageToPopTo)
        {
            try
            {
                await navigationMutex.WaitAsync();
                
                // Pops until pageToPopTo is on top. If that page is not in the stack, nothing is
                // popped.
                while (Navigation.NavigationStack.Contains(pageToPopTo) && Navigation.NavigationStack.LastOrDefault() != pageToPopTo)
                {
                    // Pops one page per pass, each with animation. Example: stack [A, B, C, D]
                    // with pageToPopTo B pops D, then C, and stops with B on top.
                    await PopPageInternal(Navigation, Navigation.NavigationStack.LastOrDefault());
                }

                // The appearing wait runs even when nothing was popped.
                bool timeoutOccured = !await Task.Run(() => pageToPopTo.OnPageAppearing.WaitOne(TimeSpan.FromSeconds(5)));
                if (timeoutOccured)
                {
                    Logger.Warn(DEBUG_TAG, $"PopToPage {pageToPopTo}timed out while waiting for OnAppearing!");
                    SharedAppUI.Core.Analytics.TrackEvent("OnAppearing navigation timed out!", new Dictionary<string, string> { { "Page", $"{pageToPopTo}" } });
                }
            }
            catch (Exception ex)
            {
                Logger.Error(DEBUG_TAG, $"Error when trying to pop. Ex: {ex}", ex);
                throw;
            }
            finally
            {
                navigationMutex.Release();
            }
        }

        /// <summary>
        /// Example: stack [A, B, C] with target B gives index 1; Count 3 is greater than 2, so X
        /// goes before C, giving [A, B, X, C]. With target C, index 2 gives Count 3 &lt;= 3, so X
        /// is pushed on top instead.
        /// </summary>
        public async Task InsertPageAfter(AbstractRenritoPage pageToInsert, Page targetPage)
        {
            try
            {
                await navigationMutex.WaitAsync();
                int index = Navigation.NavigationStack.IndexOf(targetPage);
                if (Navigation.NavigationStack.Count <= (index + 1))
                {
                    await PushAsync(pageToInsert);
                }
                else
                {
                    Navigation.InsertPageBefore(pageToInsert, Navigation.NavigationStack[index + 1]);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(DEBUG_TAG, $"Error when trying to pop. Ex: {ex}", ex);
                throw;
            }
            finally
            {
                navigationMutex.Release();
            }
        }

        /// <summary>
        /// caller is filled in by the compiler with the calling member's name, and HideProgress
        /// uses it only for logging. Every call, including one that only updates an open dialog,
        /// must be paired with one HideProgress.
        /// </summary>
        public async Task ShowProgress(string progressMessage = "", bool showCancel = false, bool updateWithCoreStatus = true, string cancelText = null, [CallerMemberName] string caller = "unknown")
        {
            if (ProgressCallers.Count > 0)
            {
                Logger.Info(DEBUG_TAG, $"New caller : {caller}  - Ongoing callers {string.Concat(ProgressCallers.AsEnumerable().Select(o => o + "; "))}");
            }
            // The caller is pushed before the check below, so a call that only updates the
            // existing dialog still counts toward the pairing.
            ProgressCallers.Push(caller);

            // A dialog that is paused is not on the popup stack, so this check fails for it and a
            // fresh dialog replaces the reference.
            if (OngoingProgressDialog != null && PopupNavigation.PopupStack.Contains(OngoingProgressDialog))
            {
                Logger.Info(DEBUG_TAG, $"Failed to show new ProgressBar due to already ongoing. Updating instead..");
                SetProgressMessage(progressMessage, showCancel, cancelText: cancelText);
                return;
            }

            if (updateWithCoreStatus)
            {
                // Core status events are routed into SetProgressMessage. HideProgress removes this
                // handler only when the last caller leaves.
                SharedAppUI.Core.CoreStatusUpdate += SetProgressMessage;
            }

            OngoingProgressDialog = new LoadingProgressPopupPage(progressMessage, null);
            if (showCancel)
            {
                currentlyShowingProgressCancelButton = true;
                OngoingProgressDialog.CancelText = cancelText ?? SharedResource.ButtonCancel;
                // ProgressCanceled is read when the button is tapped, not here, so handlers that
                // subscribe after ShowProgress are still called.
                OngoingProgressDialog.CancelAction = async () =>
                {
                    if (ProgressCanceled != null)
                    {
                        await ProgressCanceled();
                    }
                    else
                    {
                        Logger.Warn(DEBUG_TAG, "ProgressCancelled event was null when trying to cancel progress! Aborting...");
                    }
                };
            }


            await PushPopupAsync(OngoingProgressDialog);
            // hacky way of giving the android OS spinner time to fade in (before hiding it)
            await Task.Delay(150);
        }

        /// <summary>
        /// A null newMessage keeps the current text, and progress -1 keeps the current percentage.
        /// Omitting showCancel passes false, which removes a shown cancel button; for example,
        /// HideProgress's Finalizing message clears the cancel action.
        /// </summary>
        public void SetProgressMessage(string newMessage, bool showCancel = false, int progress = -1, string cancelText = null)
        {
            if (OngoingProgressDialog == null)
            {
                Logger.Info(DEBUG_TAG, "Failed to set new progress message, no ProgressBar active");
                return;
            }

            if (newMessage != null)
            {
                // Messages may arrive from core status events on other threads, and the dialog's
                // properties are UI state, so the update is marshalled to the main thread.
                if (!SharedEssentials.GetMainThread.IsMainThread)
                {
                    SharedEssentials.GetMainThread.BeginInvokeOnMainThread(() => UpdateProgressTitle(newMessage, progress));
                }
                else
                {
                    UpdateProgressTitle(newMessage, progress);
                }
            }

            // Cancel-button changes are applied only while the dialog is on screen; a paused
            // dialog keeps its current cancel state.
            if (!PopupStack.Contains(OngoingProgressDialog))
            {
                return;
            }

            if (showCancel == currentlyShowingProgressCancelButton)
            {
                return;
            }

            // A cancel button is offered only when something listens to ProgressCanceled.
            // Otherwise the request falls into the else branch and any existing cancel action is
            // removed.
            if (showCancel && ProgressCanceled != null)
            {
                currentlyShowingProgressCancelButton = true;
                OngoingProgressDialog.CancelText = cancelText ?? SharedResource.ButtonCancel;
                OngoingProgressDialog.CancelAction = async () =>
                {
                    if (ProgressCanceled != null)
                    {
                        await ProgressCanceled();
                    }
                    else
                    {
                        Logger.Warn(DEBUG_TAG, "ProgressCancelled event was null when trying to cancel progress! Aborting...");
                    }
                };
            }
            else
            {
                currentlyShowingProgressCancelButton = false;
                OngoingProgressDialog.CancelAction = null;
            }
        }

        /// <summary>
        /// Takes progressMutex for the counting and teardown. The optional success popup is shown
        /// after the lock is released, so a long wait on it does not block other hides.
        /// </summary>
        public async Task HideProgress(bool showSuccess = false, [CallerMemberName] string caller = "unknown")
        {
            try
            {
                await progressMutex.WaitAsync();

                // TryPop returns false on an empty stack; the count is then 0, so an unpaired hide
                // still tears the dialog down.
                if (ProgressCallers.TryPop(out string thisCaller))
                {
                    Logger.Debug(DEBUG_TAG, $"Popped ProgressCaller: {thisCaller}");
                }

                if (ProgressCallers.Count > 0)
                {
                    Logger.Info(DEBUG_TAG, $"{caller} Hiding progress not fulfilled during others wanting to show progress. Others: {string.Concat(ProgressCallers.AsEnumerable().Select(o => o + "; "))}");
                    return;
                }
                Logger.Info(DEBUG_TAG, $"{caller} Hiding progress");
                // Removing a handler that was never added leaves the event unchanged, so this line
                // holds even when ShowProgress ran with updateWithCoreStatus false.
                SharedAppUI.Core.CoreStatusUpdate -= SetProgressMessage;

                if (OngoingProgressDialog != null)
                {
                    // Example: a resume 0.3 s ago gives a duration under one second, so Finalizing
                    // is shown and the method waits a full second more. The delay is always one
                    // second, not the remainder.
                    var duration = DateTime.UtcNow - lastestResume;
                    if (duration < TimeSpan.FromSeconds(1))
                    {
                        SetProgressMessage(SharedResource.Finalizing);
                        await Task.Delay(TimeSpan.FromSeconds(1));
                    }

                    // A paused dialog is already off the popup stack. The reference is still
                    // cleared below, so a later ResumeProgress will not bring it back.
                    if (PopupStack.Contains(OngoingProgressDialog))
                    {
                        await PopupNavigation.RemovePageAsync(OngoingProgressDialog);
                    }

                    OngoingProgressDialog = null;
                }

                // Clears every cancel subscriber, so the next progress session starts with none.
                ProgressCanceled = null;
                currentlyShowingProgressCancelButton = false;
            }
            catch (Exception ex)
            {
                Logger.Error(DEBUG_TAG, $"Exception while hiding progress. Ex {ex}", ex);
                throw;
            }
            finally
            {
                progressMutex.Release();
            }

            if (showSuccess)
            {
                // The popup wait is capped at 10000 ms, after which paused progress is resumed
                // even if the popup is still open.
                var popup = new ShowStatusPopupPage(SharedResource.OperationSuccess, 1500, true);
                await PushPopupAndWaitForFinish(popup, 10000);
            }
        }

        /// <summary>
        /// Removes the dialog without animation but keeps OngoingProgressDialog, so ResumeProgress
        /// can push the same instance back.
        /// </summary>
        public Task PauseProgress()
        {
            if (OngoingProgressDialog==null || !PopupStack.Contains(OngoingProgressDialog))
            {
                Logger.Info(DEBUG_TAG, "Failed to pause progress, no ProgressBar active");
                return Task.CompletedTask;
            }

            return PopupNavigation.RemovePageAsync(OngoingProgressDialog, false);
        }

        /// <summary>
        /// Returns without action when there is no dialog or it is already shown. This makes pause
        /// and resume pairs around prompts harmless when no progress is active.
        /// </summary>
        public Task ResumeProgress()
        {
            if (OngoingProgressDialog==null || PopupStack.Contains(OngoingProgressDialog))
            {
                Logger.Info(DEBUG_TAG, "Failed to resume progress, no ProgressBar to resume or it is already resumed");
                return Task.CompletedTask;
            }

            // Recorded for HideProgress's one-second minimum display after a resume.
            lastestResume = DateTime.UtcNow;
            return PopupNavigation.PushAsync(OngoingProgressDialog, false);
        }

        /// <summary>
        /// Forgets the progress dialog and its callers but does not remove a shown dialog from the
        /// popup stack.
        /// </summary>
        public void ReInitializeRgPopups()
        {
            HandleRgSubscriptions();

            if (ProgressCallers.Any())
            {
                ProgressCallers.Clear();
            }
            OngoingProgressDialog = null;
        }

        public Task PushPopupAsync(AbstractPopupPage page, bool animate = true)
        {
            Logger.Info(DEBUG_TAG, $"Pushing popup: {page}");
            return PopupNavigation.PushAsync(page, animate);
        }

        public Task PushActionsheetAsync(ActionsheetPopupPage page, bool animate = true)
        {
            // An actionsheet with no options is replaced by an alert telling the user so.
            if (page.Count == 0)
            {
                Logger.Warn(DEBUG_TAG, "Tried pushing actionsheet with 0 options. No actionsheet for you, my friend!");
                return ShowAlert(SharedResource.TextNoExtraOptions);
            }

            Logger.Info(DEBUG_TAG, $"Pushing actionsheet with options: {page}");
            return PopupNavigation.PushAsync(page, animate);
        }

        /// <summary>
        /// Returns false without waiting when there are no options. Otherwise it pauses progress,
        /// waits with no timeout until the page raises OnResult, then resumes progress.
        /// </summary>
        public async Task<bool> PushActionsheetAsync(ActionsheetQuestionPopupPage page, bool animate = true)
        {
            if (page.Count == 0)
            {
                Logger.Warn(DEBUG_TAG, "Tried pushing actionsheet with 0 options. No actionsheet for you, my friend!");
                await ShowAlert(SharedResource.TextNoExtraOptions);
                return false;
            }
            await PauseProgress();

            Logger.Info(DEBUG_TAG, $"Pushing actionsheet with options: {page}, and waiting for result");

            AutoResetEvent resultAutoResetEvent = new AutoResetEvent(false);
            bool result = false;
            page.OnResult += (sender, e) =>
            {
                result = e;
                resultAutoResetEvent.Set();
            };

            await PopupNavigation.PushAsync(page, animate);
            // Task.Run keeps the blocking wait off the UI thread. If OnResult is never raised,
            // this await never completes and the progress dialog stays paused.
            await Task.Run(() => resultAutoResetEvent.WaitOne());

            await ResumeProgress();

            Logger.Info(DEBUG_TAG, $"User answered: {result}");

            return result;
        }

        public Task PopPopupAsync(bool animate = true)
        {
            if (PopupNavigation.PopupStack.Count > 0)
            {
                Logger.Info(DEBUG_TAG, $"Popping popup: {PopupNavigation.PopupStack.LastOrDefault()}");
                return PopupNavigation.PopAsync(animate);
            }

            Logger.Info(DEBUG_TAG, "No popup popped due to empty stack");
            return Task.CompletedTask;
        }

        public async Task PopAllPopupAsync()
        {
            if (PopupNavigation.PopupStack.Count > 0)
            {
                Logger.Info(DEBUG_TAG, $"Popping all popups");
                // The count is read once and that many unanimated pops are awaited one after
                // another. Example: a count of 3 gives three pops.
                for (var stackCount = PopupNavigation.PopupStack.Count; stackCount > 0; stackCount--)
                {
                    await PopupNavigation.PopAsync(false);
                }
            }
            else
            {
                Logger.Info(DEBUG_TAG, "No popups popped due to empty stack");
            }
        }

        public Task RemovePopupPageAsync(AbstractPopupPage page, bool animate = true)
        {
            if (PopupNavigation.PopupStack.Contains(page))
            {
                Logger.Info(DEBUG_TAG, $"Removing popup: {page}");
                return PopupNavigation.RemovePageAsync(page, animate);
            }

            Logger.Info(DEBUG_TAG, "Popup not removed due to not in stack");
            return Task.CompletedTask;
        }

        /// <summary>
        /// waitTime is in milliseconds, and the default of -1 makes WaitOne wait without limit. On
        /// timeout the popup is left open, but progress is resumed anyway.
        /// </summary>
        public async Task PushPopupAndWaitForFinish(AbstractPopupPage abstractPopupPage, int waitTime = -1)
        {
            Logger.Info(DEBUG_TAG, $"Pushing popup: {abstractPopupPage}");
            await PopupNavigation.PushAsync(abstractPopupPage);
            // The new popup is pushed first, then the progress dialog is taken off the popup stack
            // so that only the new popup remains visible.
            await PauseProgress();

            bool timeoutOccurred = await Task.Run(() =>
            {
                Logger.Debug(DEBUG_TAG, "Waiting for popup to close...");
                return !abstractPopupPage.WaitForPageToPop.WaitOne(waitTime);
            });

            if (timeoutOccurred)
            {
                Logger.Warn(DEBUG_TAG, "Waiting for popup timed out!");
            }

            await ResumeProgress();
        }

        /// <summary>
        /// Runs on the main thread and picks a host page: the top modal, else the current page,
        /// else the top popup. Popups are used only when both page stacks are empty, and with
        /// nothing at all no toast is shown.
        /// </summary>
        public Task ShowToast(string toastMessage)
        {
            return SharedEssentials.GetMainThread.InvokeOnMainThreadAsync(() =>
            {
                if (ModalStack.Any())
                {
                    return ModalStack.LastOrDefault().DisplayToastAsync(toastMessage);
                }
                else if (NavigationStack.Any())
                {
                    return CurrentPage.DisplayToastAsync(toastMessage);
                }
                else if (PopupStack.Any())
                {
                    return PopupStack.LastOrDefault().DisplayToastAsync(toastMessage);
                }
                return Task.CompletedTask;
            });
        }

        public async Task ShowAlert(string message, string customTitle = null, string customButton = null)
        {
            // Pausing first takes the progress dialog off the popup stack so that it is not chosen
            // as the alert's host below.
            await PauseProgress();

            Logger.Info(DEBUG_TAG, "Displaying alert to user...");

            // An alert raised from a popup page shows above that popup; otherwise it uses
            // CurrentPage. The await completes when the user closes the alert.
            if (PopupNavigation.PopupStack.Any())
            {
                await ShowAlertInternal(PopupNavigation.PopupStack.LastOrDefault(), customTitle ?? SharedResource.TextInfo, message, customButton ?? SharedResource.ButtonClose);
            }
            else
            {
                await ShowAlertInternal(CurrentPage, customTitle ?? SharedResource.TextInfo, message, customButton ?? SharedResource.ButtonClose);
            }

            Logger.Info(DEBUG_TAG, "User closed alert...");
            await ResumeProgress();
        }

        public Task ShowErrorAlert(string message, string customTitle = null)
        {
            return ShowAlert(message, customTitle ?? SharedResource.TextError, SharedResource.ButtonClose);
        }

        /// <summary>
        /// Uses the resolved message when the exception is an AbstractException, otherwise its
        /// Message.
        /// </summary>
        public Task ShowErrorAlert(Exception exception, string customTitle = null)
        {
            string errorMessageToShow = GetProperExceptionMessage(exception);
            return ShowAlert(errorMessageToShow, customTitle ?? SharedResource.TextError, SharedResource.ButtonClose);
        }

        /// <summary>
        /// Waits without a time limit for the popup to close. It returns string.Empty unless
        /// OnUserInputComplete fires before then.
        /// </summary>
        public async Task<string> GetUserInput(string title, string message, string placeholder, string yes, string no, bool isCancelable = true, bool isPassword = false)
        {
            string response = string.Empty;
            var userInputPopup = new UserInputPopupPage(title, message, placeholder, isCancelable, isPassword);
            userInputPopup.OnUserInputComplete += (sender, enteredText) =>
            {
                response = enteredText;
            };

            await PushPopupAndWaitForFinish(userInputPopup);
            return response;
        }

        public async Task<bool> AskQuestion(string title, string question, string customPositiveAwnser = null, string customNegativeAwnser = null, QuestionPopupPage.Buttons hightlightedButtons = QuestionPopupPage.Buttons.Positive, ImageSource image = null, bool animate = true, int maxWaitForAwnserMillisec = -1)
        {
            await PauseProgress();

            Logger.Info(DEBUG_TAG, "Asking user a question...");

            bool questionAnswer = false;

            var questionPopupPage = new QuestionPopupPage(title, question, customPositiveAwnser, customNegativeAwnser, hightlightedButtons, image);
            // The answer handler sets WaitForPageToPop itself, so the wait below ends on the
            // answer rather than on the popup closing.
            questionPopupPage.OnAwnser += (sender, e) =>
            {
                questionAnswer = e;
                questionPopupPage.WaitForPageToPop.Set();
            };
            await PopupNavigation.PushAsync(questionPopupPage, animate);

            // maxWaitForAwnserMillisec of -1 waits without limit. On timeout the answer stays
            // false.
            bool timeoutOccurred = await Task.Run(() =>
            {
                Logger.Debug(DEBUG_TAG, "Waiting for popup to close...");
                return !questionPopupPage.WaitForPageToPop.WaitOne(maxWaitForAwnserMillisec);
            });

            if (timeoutOccurred)
            {
                Logger.Warn(DEBUG_TAG, "Waiting for popup timed out!");
            }

            // Pops whichever popup is on top, assuming it is the question page, whether it was
            // answered or timed out.
            await PopPopupAsync(animate);

            Logger.Info(DEBUG_TAG, $"User answered: {questionAnswer}");

            await ResumeProgress();
            return questionAnswer;
        }

        /// <summary>
        /// Builds a readable dump of the stack from bottom to top, for diagnostics. Example: a
        /// tabbed root with two tabs gives its own line, then two lines beginning with " -&gt; "
        /// for its children. It returns an empty array when Navigation is null.
        /// </summary>
        public string[] CollectNavigationStack()
        {
            var stack = new List<string>();
            if (Navigation != null)
            {
                foreach (var item in Navigation.NavigationStack)
                {
                    if (item is TabbedPage t)
                    {
                        stack.Add($"{t.GetType().FullName}  ({t.Title})");
                        foreach (var page in t.Children)
                        {
                            stack.Add($" -> {page?.GetType().FullName}  ({page?.Title})");
                        }
                    }
                    else
                    {
                        stack.Add($"{item?.GetType().FullName}  ({item?.Title})");
                    }
                }
            }
            return stack.ToArray();
        }

        /// <summary>
        /// Disposes each modal renrito page before popping it without animation, repeating from the
        /// top until the modal stack is empty.
        /// </summary>
        private async Task ClearAndDisposeModalStack(Xamarin.Forms.INavigation navigation)
        {
            while (navigation.ModalStack.Count > 0)
            {
                var item = navigation.ModalStack.Last();
                if (item is AbstractRenritoPage renritoPage)
                {
                    renritoPage.Dispose();
                }
                await navigation.PopModalAsync(false);
            }
        }

        /// <summary>
        /// Walks from the top of the stack down and disposes pages, including every renrito child
        /// of a custom tabbed page, but does not remove them. SetRootPageInternal removes them
        /// afterward.
        /// </summary>
        private void DisposeNavigationStack(Xamarin.Forms.INavigation navigation)
        {
            for (int i = (navigation.NavigationStack.Count - 1); i >= 0; --i)
            {
                var item = navigation.NavigationStack[i];
                if (item is RenritoCustomTabbedPage customTabbedPage)
                {
                    foreach (Page page in customTabbedPage.Children)
                    {
                        if (page is AbstractRenritoPage renritoPage)
                        {
                            renritoPage.Dispose();
                        }
                    }
                    // Undoes the subscription made in SetRootPage for tabbed roots, so a discarded
                    // tabbed page no longer reports tab changes.
                    customTabbedPage.CurrentPageChanged -= NewRootPage_CurrentPageChanged;
                }
                else if (item is AbstractRenritoPage renritoPage)
                {
                    renritoPage.Dispose();
                }
                else
                {
                    Logger.Warn(DEBUG_TAG, $"Unknown page-type {item} during Page-cleanup before setting new MainPage");
                }
            }
        }

        private void HandleRgSubscriptions()
        {
            // Removing before adding leaves exactly one handler each, however often
            // ReInitializeRgPopups is called.
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.Pushed -= PopupPage_Pushed;
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.Popped -= PopupPage_Popped;

            Rg.Plugins.Popup.Services.PopupNavigation.Instance.Pushed += PopupPage_Pushed;
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.Popped += PopupPage_Popped;
        }

        /// <summary>
        /// Disposes the old pages first, then removes every modal page, then swaps the root.
        /// NavigationStack[0] requires at least one page in the stack.
        /// </summary>
        private async Task SetRootPageInternal(Xamarin.Forms.INavigation navigation, Xamarin.Forms.Page newRootPage)
        {
            DisposeNavigationStack(navigation);
            await ClearAndDisposeModalStack(navigation);

            var oldRootPage = navigation.NavigationStack[0];

            // On iOS the whole Detail navigation page is replaced and the old one disposed. This
            // branch leaves popups and progress state as they are.
            if (Device.RuntimePlatform == "iOS") // iOS memory problems workaround
            {
                var oldNavigationPage = FlyoutControls.Detail;
                FlyoutControls.Detail = new CustomNavigationPage(newRootPage);
                oldNavigationPage.Dispose();
            }
            else
            {
                // The new root goes under the old root, so PopToRootAsync then drops the old root
                // and everything above it in one step. Example: [R, A, B] becomes [N, R, A, B],
                // then [N].
                navigation.InsertPageBefore(newRootPage, oldRootPage);
                await PopAllPopupAsync();

                // The progress dialog was just removed with all other popups, so its callers and
                // reference are cleared to match.
                ProgressCallers.Clear();
                OngoingProgressDialog = null;
                await navigation.PopToRootAsync(false);
            }
        }

        private void PopupPage_Popped(object sender, PopupNavigationEventArgs e)
        {
            Logger.Info(DEBUG_TAG, $"PopupPage {e.Page.GetType()} has been popped, disposing...");

            // Each popped popup that implements IDisposable is disposed here, so the page owns no
            // resources after it leaves the popup stack.
            if (e.Page is IDisposable disposable)
            {
                disposable.Dispose();
            }
        }

        private void PopupPage_Pushed(object sender, PopupNavigationEventArgs e)
        {
            Logger.Info(DEBUG_TAG, $"PopupPage {e.Page.GetType()} has been pushed");
        }

        /// <summary>
        /// DisplayAlert must run on the main thread, so calls from other threads are marshalled
        /// there; the returned task completes when the alert is closed.
        /// </summary>
        private Task ShowAlertInternal(Page page, string title, string message, string cancelButton)
        {
            if (!SharedEssentials.GetMainThread.IsMainThread)
            {
                return SharedEssentials.GetMainThread.InvokeOnMainThreadAsync(() => page.DisplayAlert(title, message, cancelButton));
            }
            else
            {
                return page.DisplayAlert(title, message, cancelButton);
            }
        }

        private void UpdateProgressTitle(string newMessage, int progress = -1)
        {
            if (OngoingProgressDialog != null)
            {
                OngoingProgressDialog.LoadingMessage = newMessage;
                // -1 is the "no percentage" value and leaves the current percentage unchanged.
                if (progress != -1)
                {
                    OngoingProgressDialog.PercentComplete = progress;
                }
            }
            else
            {
                Logger.Warn(DEBUG_TAG, "No progress to update");
            }

        }

        private async Task PopPageInternal(Xamarin.Forms.INavigation navigation, Xamarin.Forms.Page pageToRemove)
        {
            Logger.Info(DEBUG_TAG, $"Trying to pop {pageToRemove}...");
            if (navigation.NavigationStack.Contains(pageToRemove))
            {
                // A top page is popped with animation. A page lower down cannot be popped, so it
                // is removed from the stack directly and disposed here.
                if (navigation.NavigationStack.Last() == pageToRemove)
                {
                    await navigation.PopAsync(true);
                }
                else
                {
                    navigation.RemovePage(pageToRemove);

                    if (pageToRemove is IDisposable d)
                    {
                        d.Dispose();
                    }

                    Logger.Info(DEBUG_TAG, $"{pageToRemove} was not on top of stack, removed it instead");
                }
            }
            else
            {
                Logger.Info(DEBUG_TAG, $"{pageToRemove} did not exist in stack, doing nothing...");
            }
        }

        private string GetProperExceptionMessage(Exception exception)
        {
            // AbstractException resolves its own user-facing message; any other exception falls
            // back to its Message.
            if (exception is AbstractException somException)
            {
                return somException.ResolveErrorMessage();
            }
            return exception.Message;
        }

        private void NewRootPage_CurrentPageChanged(object sender, EventArgs e)
        {
            // Logs the selected tab's type name to analytics whenever a tabbed root changes tab.
            if (sender is Xamarin.Forms.TabbedPage tabbedPage)
            {
                SharedAppUI.Core.Analytics.TrackEvent("Tab Changed", new Dictionary<string, string>
                {
                    { "Page",  tabbedPage.CurrentPage.GetType().Name}
                });
            }
        }
    }
}
