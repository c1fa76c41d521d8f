using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SharedCore;
using SharedCore.ApplicationConfiguration;
using SharedCore.Helpers;
using SharedCore.NFC;
using SharedUI.Navigation;

namespace SharedUI.ViewModels
{
    /// <summary>
    /// Base of the app's view models: the navigation service, the core and the token to pass with
    /// core requests, a busy flag that commands follow, a title, and change notification for the
    /// bound views.
    /// </summary>
    public abstract class AbstractRenritoViewModel<C> : INotifyPropertyChanged, IRenritoViewModel<C>
        where C : ISharedCore
    {
        protected readonly INavigationService navigation;

        protected readonly C core;

        protected readonly string coreToken;

        private bool isBusy;

        private string title = string.Empty;

        protected AbstractRenritoViewModel(INavigationService navigation, C core, string coreToken)
        {
            this.navigation = navigation;
            this.core = core;
            this.coreToken = coreToken;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Title
        {
            get => this.title;
            set => this.SetProperty(ref this.title, value);
        }

        /// <summary>
        /// Set while the view model works; each change calls OnIsBusyChanged, where commands
        /// re-query whether they can run.
        /// </summary>
        public bool IsBusy
        {
            get => this.isBusy;
            set
            {
                if (this.SetProperty(ref this.isBusy, value))
                {
                    this.OnIsBusyChanged().ForgetOrThrow(nameof(this.IsBusy));
                }
            }
        }

        public NfcManager NfcManager => this.core.NfcManager;

        /// <summary>
        /// Whether the page shows the NFC icon in its navigation bar (while background scanning is
        /// on).
        /// </summary>
        public virtual bool ShowNfc => true;

        /// <summary>
        /// The core's special features, for bindings that follow them.
        /// </summary>
        public ISpecialFeatures SpecialFeaturesContext => this.core.SpecialFeatures;

        public bool SpecialFeaturesEnabled => this.SpecialFeaturesContext.SpecialFeaturesEnabled;

        public bool SpecialFeaturesElevated => this.SpecialFeaturesContext.SpecialFeaturesElevated;

        /// <summary>
        /// Loads what the view model shows; the page awaits it before it is displayed. Subclasses
        /// that load anything override it and call this first.
        /// </summary>
        public virtual Task Init()
        {
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Drops the views' change subscriptions; subclasses release their own subscriptions too.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.PropertyChanged = null;
            }
        }

        /// <summary>
        /// Called after IsBusy changed; subclasses re-query their commands here.
        /// </summary>
        protected virtual Task OnIsBusyChanged()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Stores the value and notifies the views; returns false, and notifies nothing, when the
        /// value is unchanged.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            this.OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
