// Stands in for Rg.Plugins.Popup.Animations.Base.FadeBackgroundAnimation (Rg.Plugins.Popup 2.x): fades the popup's background colour in and out.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations.Base
{
    public abstract class FadeBackgroundAnimation : BaseAnimation
    {
        private Color backgroundColor;

        /// <summary>Keeps the page's background colour and starts it fully transparent.</summary>
        public override void Preparing(View content, PopupPage page)
        {
            this.backgroundColor = page.BackgroundColor;
            page.BackgroundColor = this.GetColor(0);
        }

        /// <summary>Gives the page back the background colour it had.</summary>
        public override void Disposing(View content, PopupPage page)
        {
            page.BackgroundColor = this.backgroundColor;
        }

        public override Task Appearing(View content, PopupPage page)
        {
            // In this stub the fade always runs, whereas the library's FadeBackgroundAnimation
            // skips it and returns a finished task when HasBackgroundAnimation is false or the
            // page has a background image.
            return this.Fade(page, "backgroundFadeIn", 0, this.backgroundColor.A, this.DurationIn, this.EasingIn);
        }

        public override Task Disappearing(View content, PopupPage page)
        {
            this.backgroundColor = page.BackgroundColor;
            return this.Fade(page, "backgroundFadeOut", this.backgroundColor.A, 0, this.DurationOut, this.EasingOut);
        }

        private Task Fade(PopupPage page, string name, double fromAlpha, double toAlpha, uint duration, Easing easing)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            page.Animate(name, alpha => page.BackgroundColor = this.GetColor(alpha), fromAlpha, toAlpha, 16, duration, easing,
                (alpha, cancelled) => tcs.TrySetResult(!cancelled));
            return tcs.Task;
        }

        private Color GetColor(double alpha)
        {
            return new Color(this.backgroundColor.R, this.backgroundColor.G, this.backgroundColor.B, alpha);
        }
    }
}
