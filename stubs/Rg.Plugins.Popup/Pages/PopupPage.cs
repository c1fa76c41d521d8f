// Stands in for Rg.Plugins.Popup.Pages.PopupPage (Rg.Plugins.Popup 2.x): a Forms content page shown over the app by PopupNavigation.
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage), null);

        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public PopupPage()
        {
            this.BackgroundColor = Color.FromHex("#80000000");
        }

        /// <summary>The animation run as the popup comes and goes; with none the popup just appears.</summary>
        public IPopupAnimation Animation
        {
            get { return (IPopupAnimation)this.GetValue(AnimationProperty); }
            set { this.SetValue(AnimationProperty, value); }
        }

        public bool CloseWhenBackgroundIsClicked
        {
            get { return (bool)this.GetValue(CloseWhenBackgroundIsClickedProperty); }
            set { this.SetValue(CloseWhenBackgroundIsClickedProperty, value); }
        }

        internal Task AppearingTransactionTask { get; set; }

        internal Task DisappearingTransactionTask { get; set; }

        /// <summary>
        /// A tap on the background around the popup's content (the platform's renderer calls this; here the
        /// host does): the popup is closed when OnBackgroundClicked says so.
        /// </summary>
        public async void SendBackgroundClick()
        {
            bool isClose = this.OnBackgroundClicked();
            if (isClose)
            {
                await PopupNavigation.Instance.RemovePageAsync(this);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            return false;
        }

        protected virtual Task OnAppearingAnimationEndAsync()
        {
            return Task.FromResult(0);
        }

        protected virtual bool OnBackgroundClicked()
        {
            return this.CloseWhenBackgroundIsClicked;
        }

        internal void PreparingAnimation()
        {
            this.Animation?.Preparing(this.Content, this);
        }

        internal void DisposingAnimation()
        {
            this.Animation?.Disposing(this.Content, this);
        }

        internal async Task AppearingAnimation()
        {
            if (this.Animation != null)
            {
                await this.Animation.Appearing(this.Content, this);
            }

            await this.OnAppearingAnimationEndAsync();
        }

        internal async Task DisappearingAnimation()
        {
            if (this.Animation != null)
            {
                await this.Animation.Disappearing(this.Content, this);
            }
        }
    }
}
