// Stands in for Rg.Plugins.Popup.Services.PopupNavigationImpl (Rg.Plugins.Popup 2.x): keeps the stack of open popups and shows them over the app's page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    /// <summary>
    /// The popups open over the app, last pushed on top. A push adds the page to the stack at once, then on the
    /// main thread shows it (its parent becomes the app's main page and it appears) and runs its appearing
    /// animation; a removal runs the disappearing animation, hides the page and takes it off the stack.
    /// </summary>
    internal class PopupNavigationImpl : IPopupNavigation
    {
        private readonly object locker = new object();

        private readonly List<PopupPage> popupStack = new List<PopupPage>();

        public event EventHandler<PopupNavigationEventArgs> Pushed;

        public event EventHandler<PopupNavigationEventArgs> Popped;

        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (this.locker)
                {
                    return this.popupStack.ToList();
                }
            }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (this.locker)
            {
                if (this.popupStack.Contains(page))
                {
                    throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                }

                this.popupStack.Add(page);

                Task task = InvokeThreadSafe(async () =>
                {
                    animate = CanBeAnimated(animate);

                    if (animate)
                    {
                        page.PreparingAnimation();
                        Show(page);
                        await page.AppearingAnimation();
                    }
                    else
                    {
                        Show(page);
                    }

                    page.AppearingTransactionTask = null;

                    this.Pushed?.Invoke(this, new PopupNavigationEventArgs(page, animate));
                });

                page.AppearingTransactionTask = task;

                return task;
            }
        }

        public Task PopAsync(bool animate = true)
        {
            lock (this.locker)
            {
                if (this.popupStack.Count == 0)
                {
                    throw new InvalidOperationException("No Page in PopupStack");
                }

                return this.RemovePageAsync(this.popupStack.Last(), animate);
            }
        }

        public Task PopAllAsync(bool animate = true)
        {
            lock (this.locker)
            {
                if (this.popupStack.Count == 0)
                {
                    throw new InvalidOperationException("No Page in PopupStack");
                }

                return Task.WhenAll(this.popupStack.ToList().Select(page => this.RemovePageAsync(page, animate)));
            }
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            lock (this.locker)
            {
                if (page == null)
                {
                    throw new ArgumentNullException(nameof(page), "Page cannot be null");
                }

                if (!this.popupStack.Contains(page))
                {
                    throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
                }

                if (page.DisappearingTransactionTask != null)
                {
                    return page.DisappearingTransactionTask;
                }

                Task task = InvokeThreadSafe(async () =>
                {
                    if (page.AppearingTransactionTask != null)
                    {
                        await page.AppearingTransactionTask;
                    }

                    lock (this.locker)
                    {
                        if (!this.popupStack.Contains(page))
                        {
                            return;
                        }
                    }

                    animate = CanBeAnimated(animate);

                    if (animate)
                    {
                        await page.DisappearingAnimation();
                    }

                    Hide(page);

                    if (animate)
                    {
                        page.DisposingAnimation();
                    }

                    lock (this.locker)
                    {
                        this.popupStack.Remove(page);
                        page.DisappearingTransactionTask = null;
                    }

                    this.Popped?.Invoke(this, new PopupNavigationEventArgs(page, animate));
                });

                page.DisappearingTransactionTask = task;

                return task;
            }
        }

        /// <summary>Popup.Init on a new activity: popups left from an earlier one are closed.</summary>
        internal async void OnInitialized()
        {
            if (this.PopupStack.Count > 0)
            {
                await this.PopAllAsync(false);
            }
        }

        /// <summary>The popup is put over the app's page: it joins the app's tree and appears.</summary>
        private static void Show(PopupPage page)
        {
            page.Parent = Application.Current?.MainPage;
            page.SendAppearing();
        }

        /// <summary>The popup is taken off the screen: it disappears and leaves the app's tree.</summary>
        private static void Hide(PopupPage page)
        {
            page.SendDisappearing();
            page.Parent = null;
        }

        /// <summary>System animations are on on this device, so only the caller's wish counts.</summary>
        private static bool CanBeAnimated(bool animate)
        {
            return animate;
        }

        private static Task InvokeThreadSafe(Func<Task> action)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await action.Invoke();
                    tcs.SetResult(true);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });

            return tcs.Task;
        }
    }
}
