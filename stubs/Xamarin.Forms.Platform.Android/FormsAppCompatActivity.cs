// Stand-in for Xamarin.Forms.Platform.Android: FormsAppCompatActivity and the platform that shows the app's pages.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The activity that hosts a Forms application. As in Forms, the application is started when the
    /// activity first starts after OnCreate, put to sleep when it stops after a pause, and resumed
    /// when it restarts; its pages appear once the activity has resumed.
    /// </summary>
    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        private enum LifecycleState
        {
            Uninitialized,
            OnCreate,
            OnStart,
            OnResume,
            OnPause,
            OnStop,
            OnRestart,
            OnDestroy
        }

        private Xamarin.Forms.Application application;
        private PagePresenter presenter;
        private bool activityCreated;
        private LifecycleState previousState = LifecycleState.Uninitialized;
        private LifecycleState currentState = LifecycleState.Uninitialized;

        public static int ToolbarResource { get; set; }

        public static int TabLayoutResource { get; set; }

        /// <summary>Stand-in: the Forms application this activity loaded, for the host.</summary>
        public Xamarin.Forms.Application LoadedApplication => this.application;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.activityCreated = true;
            PlatformDialogs.Subscribe(this);
            this.SetState(LifecycleState.OnCreate);
        }

        /// <summary>Makes the application the current one and shows its main page.</summary>
        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            if (!this.activityCreated)
                throw new InvalidOperationException("Activity OnCreate was not called prior to loading the application. Did you forget a base.OnCreate call?");
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Xamarin.Forms.Application.SetCurrentApplication(application);
            this.CheckForAppLink(this.Intent);
            this.presenter?.Detach();
            this.presenter = new PagePresenter(application);
            if (this.currentState == LifecycleState.OnResume)
                this.presenter.Show();
        }

        protected override void OnStart()
        {
            base.OnStart();
            this.SetState(LifecycleState.OnStart);
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            this.SetState(LifecycleState.OnRestart);
        }

        protected override void OnResume()
        {
            base.OnResume();
            this.SetState(LifecycleState.OnResume);
            this.presenter?.Show();
        }

        protected override void OnPause()
        {
            base.OnPause();
            this.SetState(LifecycleState.OnPause);
        }

        protected override void OnStop()
        {
            base.OnStop();
            this.SetState(LifecycleState.OnStop);
        }

        protected override void OnDestroy()
        {
            this.presenter?.Detach();
            this.presenter = null;
            PlatformDialogs.Unsubscribe();
            base.OnDestroy();
            this.SetState(LifecycleState.OnDestroy);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            this.CheckForAppLink(intent);
        }

        /// <summary>The shown page takes the back press first (a pushed page pops); otherwise the activity handles it.</summary>
        public override void OnBackPressed()
        {
            if (this.presenter != null && this.presenter.SendBackButtonPressed())
                return;
            base.OnBackPressed();
        }

        private void CheckForAppLink(Intent intent)
        {
            string link = intent?.Data?.ToString();
            if (intent?.Action != Intent.ActionView || string.IsNullOrWhiteSpace(link))
                return;
            this.application?.SendOnAppLinkRequestReceived(new Uri(link));
        }

        private void SetState(LifecycleState state)
        {
            this.previousState = this.currentState;
            this.currentState = state;
            if (this.application == null)
                return;
            if (this.previousState == LifecycleState.OnCreate && this.currentState == LifecycleState.OnStart)
                this.application.SendStart();
            else if (this.previousState == LifecycleState.OnStop && this.currentState == LifecycleState.OnRestart)
                this.application.SendResume();
            else if (this.previousState == LifecycleState.OnPause && this.currentState == LifecycleState.OnStop)
                this.application.SendSleep();
        }
    }

    /// <summary>
    /// Plays the renderer's part in page events: the pages on screen are the top modal page (or the
    /// main page) and, inside it, a navigation or tabbed page's current page and a flyout page's
    /// detail (and its flyout while presented). When that set changes, the pages that left get
    /// Disappearing and the pages that came get Appearing, as Android's renderers send them.
    /// </summary>
    internal sealed class PagePresenter
    {
        private readonly Application application;
        private readonly List<Page> visible = new List<Page>();
        private readonly List<Page> watched = new List<Page>();
        private bool shown;

        public PagePresenter(Application application)
        {
            this.application = application;
            application.PropertyChanged += this.OnApplicationPropertyChanged;
            application.ModalPushed += this.OnModalChanged;
            application.ModalPopped += this.OnModalChanged;
        }

        public void Show()
        {
            this.shown = true;
            this.Update();
        }

        public void Detach()
        {
            this.application.PropertyChanged -= this.OnApplicationPropertyChanged;
            this.application.ModalPushed -= this.OnModalChanged;
            this.application.ModalPopped -= this.OnModalChanged;
            this.shown = false;
            this.Update();
        }

        /// <summary>The top page takes the back press; a navigation page pops its page when it has more than one.</summary>
        public bool SendBackButtonPressed()
        {
            Page top = this.TopPage();
            return top != null && top.SendBackButtonPressed();
        }

        private void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
                this.Update();
        }

        private void OnModalChanged(object sender, EventArgs e)
        {
            this.Update();
        }

        private void OnPagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(NavigationPage.CurrentPage) || e.PropertyName == nameof(FlyoutPage.Detail) || e.PropertyName == nameof(FlyoutPage.IsPresented))
                this.Update();
        }

        private Page TopPage()
        {
            IReadOnlyList<Page> modals = this.application.NavigationProxy.ModalStack;
            return modals.Count > 0 ? modals[modals.Count - 1] : this.application.MainPage;
        }

        private void Update()
        {
            if (Device.IsInvokeRequired)
            {
                Device.BeginInvokeOnMainThread(this.Update);
                return;
            }
            List<Page> now = new List<Page>();
            if (this.shown)
                Collect(this.TopPage(), now);
            foreach (Page page in this.watched)
                page.PropertyChanged -= this.OnPagePropertyChanged;
            this.watched.Clear();
            foreach (Page page in now)
            {
                page.PropertyChanged += this.OnPagePropertyChanged;
                this.watched.Add(page);
            }
            List<Page> left = this.visible.Where(p => !now.Contains(p)).Reverse().ToList();
            List<Page> came = now.Where(p => !this.visible.Contains(p)).ToList();
            this.visible.Clear();
            this.visible.AddRange(now);
            // A page that gets a renderer is platform enabled; its queued alerts are shown then.
            foreach (Page page in came)
                page.IsPlatformEnabled = true;
            foreach (Page page in left)
                page.SendDisappearing();
            foreach (Page page in came)
                page.SendAppearing();
        }

        private static void Collect(Page page, List<Page> pages)
        {
            if (page == null || pages.Contains(page))
                return;
            pages.Add(page);
            switch (page)
            {
                case NavigationPage navigation:
                    Collect(navigation.CurrentPage, pages);
                    break;
                case TabbedPage tabbed:
                    Collect(tabbed.CurrentPage, pages);
                    break;
                case FlyoutPage flyout:
                    Collect(flyout.Detail, pages);
                    if (flyout.IsPresented)
                        Collect(flyout.Flyout, pages);
                    break;
            }
        }
    }
}
