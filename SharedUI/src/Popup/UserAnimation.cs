/*
 * Popup animation that fades the background as its base class does and also slides the content in
 * from, and back out to, the offset returned by GetTopOffset. Each direction takes 300 ms with
 * cubic easing. The content's resting TranslationY is saved before each animation and restored on
 * disposal, so repeated showings return to the same position.
 */
using System.Collections.Generic;
#pragma warning disable CS4014
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations.Base;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace SharedUI.Popup
{
    public class UserAnimation : FadeBackgroundAnimation
    {
        public UserAnimation()
        {
            DurationIn = DurationOut = 300;
            EasingIn = Easing.CubicOut;
            EasingOut = Easing.CubicIn;
        }

        /// <summary>
        /// The page stays hidden until Appearing has moved the content to its start offset, so the
        /// content never flashes at its resting position.
        /// </summary>
        public override void Preparing(View content, PopupPage page)
        {
            base.Preparing(content, page);
            page.IsVisible = false;

            if (content == null)
                return;

            _defaultTranslationY = content.TranslationY;
        }

        public override void Disposing(View content, PopupPage page)
        {
            base.Disposing(content, page);
            // This undoes the hiding done in Preparing.
            page.IsVisible = true;

            if (content == null)
                return;

            content.TranslationY = _defaultTranslationY;
        }

        public override async Task Appearing(View content, PopupPage page)
        {
            var list = new List<Task>();

            list.Add(base.Appearing(content, page));

            if (content != null)
            {
                var topOffset = GetTopOffset(content, page);

                content.TranslationY = topOffset;
                // The content slides from the offset back to the saved resting Y, and its current
                // X is kept.
                list.Add(content.TranslateTo(content.TranslationX, _defaultTranslationY, DurationIn, EasingIn));
            }

            page.IsVisible = true;

            await Task.WhenAll(list);
        }

        public override async Task Disappearing(View content, PopupPage page)
        {
            var list = new List<Task>();

            list.Add(base.Disappearing(content, page));

            if (content != null)
            {
                _defaultTranslationY = content.TranslationY; // Spara ursprung för in-animation
                var topOffset = GetTopOffset(content, page);

                list.Add(content.TranslateTo(content.TranslationX, topOffset, DurationOut, EasingOut));
            }

            await Task.WhenAll(list);
        }

        private double _defaultTranslationY;
    }
}
