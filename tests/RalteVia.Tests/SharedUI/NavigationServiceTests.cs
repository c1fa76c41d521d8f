/*
 * Drives the app's navigation service through a small SharedAppUI whose flyout starts on one
 * detail page. One test pushes a page and nests two progress requests to check that they share one
 * popup dialog, counted by caller. The other checks that popping to a page that is not on the
 * stack returns and leaves the stack as it was. Both are in the AssistedLiving collection, so they
 * do not run in parallel with other tests in it.
 */
using System;
using System.Threading.Tasks;
using RalteVia.Tests.AssistedLiving;
using RalteVia.Tests.SharedCore;
using SharedCore;
using SharedCore.Analytics;
using SharedUI;
using SharedUI.Navigation;
using SharedUI.Pages;
using SharedUI.Popup;
using Xamarin.Forms;
using Xunit;

namespace RalteVia.Tests.SharedUI
{
    [Collection("AssistedLiving")]
    public class NavigationServiceTests
    {
        /// <summary>
        /// The app's navigation service keeps the detail page stack, and progress requests nest:
        /// the second ShowProgress reuses the dialog on the popup stack, and only the last
        /// HideProgress takes it down (and disposes it).
        /// </summary>
        [Fact]
        public async Task PagesStackAndNestedProgressSharesOneDialog()
        {
            // Xamarin.Forms has to be initialized before any page or view is built; here Init is
            // given an Android application object.
            Forms.Init(new global::Android.App.Application(), null);
            using var folder = new TempFolder();
            var app = new TestAppUI(new TestCore(folder.File("core.db"), true));
            INavigationService navigation = app.NavigationService;

            var second = new ContentPage { Title = "Second" };
            await navigation.PushAsync(second);
            // Two pages: the start detail page from TestAppUI and the one just pushed.
            Assert.Equal(2, navigation.NavigationStack.Count);
            Assert.Same(second, navigation.CurrentPage);

            await navigation.ShowProgress("Loading", updateWithCoreStatus: false, caller: "outer");
            await navigation.ShowProgress("Saving", updateWithCoreStatus: false, caller: "inner");
            // Two calls give one popup: the second call adds its caller to ProgressCallers instead
            // of pushing a new dialog.
            var dialog = Assert.IsType<LoadingProgressPopupPage>(Assert.Single(navigation.PopupStack));
            Assert.Equal(2, navigation.ProgressCallers.Count);

            await navigation.HideProgress(caller: "inner");
            // With the outer caller still registered, the same dialog stays on the popup stack.
            Assert.Same(dialog, Assert.Single(navigation.PopupStack));

            await navigation.HideProgress(caller: "outer");
            Assert.Empty(navigation.PopupStack);
            // The wait has a five-second limit, so a dialog that never signals fails the test
            // instead of hanging it.
            Assert.True(dialog.WaitForPageToPop.WaitOne(TimeSpan.FromSeconds(5)));
        }

        /// <summary>
        /// PopToPage with a page that is not in the stack pops nothing and returns (after the wait
        /// for the page to appear), so the navigation service is free for the next call.
        /// </summary>
        [Fact]
        public async Task PopToPageOfAPageNotInTheStackPopsNothing()
        {
            // The core below is built inside this scope, so its data goes to a folder of this
            // test's own, and the previous data folder is restored afterwards.
            using var folder = new TempDataDirectory();
            var app = new TestAppUI(new CoreWithAnalytics());
            INavigationService navigation = app.NavigationService;

            var second = new ContentPage { Title = "Second" };
            await navigation.PushAsync(second);

            // Run on the thread pool and raced against a 30-second delay: if PopToPage never
            // returns, WhenAny yields the delay and Assert.Same fails instead of the test hanging.
            Task popping = Task.Run(() => navigation.PopToPage(new TestPage(navigation)));
            Assert.Same(popping, await Task.WhenAny(popping, Task.Delay(TimeSpan.FromSeconds(30))));
            // Awaited again so that an exception thrown inside PopToPage fails the test.
            await popping;
            // The new page never joined the stack, so nothing was popped and the pushed page is
            // still current.
            Assert.Same(second, navigation.CurrentPage);
        }

        private sealed class TestAppUI : SharedAppUI
        {
            public TestAppUI(ISharedCore core) : base(core)
            {
                // The start page is the first entry of the navigation stack the tests count, which
                // is why a single push gives a count of two.
                FlyoutPage = new TestFlyoutPage(new ContentPage { Title = "Menu" }, new ContentPage { Title = "Start" });
                MainPage = FlyoutPage;
            }

            public override Task NfcIconTapped() => Task.CompletedTask;
        }

        private sealed class CoreWithAnalytics : AssistedLivingTestCore
        {
            public CoreWithAnalytics() : base(new LogAnalytics())
            {
            }

            /// <summary>
            /// Supplies only AppVersion; everything else comes from the analytics base class.
            /// </summary>
            private sealed class LogAnalytics : AbstractAppCenterAnalytics
            {
                public override string AppVersion => "1.0.0";
            }
        }

        private sealed class TestPage : AbstractRenritoPage
        {
            public TestPage(INavigationService navigation) : base(navigation, null, enableNavigationBar: false)
            {
            }

            public override Task InitializePage() => Task.CompletedTask;
        }

        private sealed class TestFlyoutPage : SharedFlyoutPage
        {
            public TestFlyoutPage(Page flyoutMenu, Page initialDetailPage) : base(flyoutMenu, initialDetailPage)
            {
            }
        }
    }
}
