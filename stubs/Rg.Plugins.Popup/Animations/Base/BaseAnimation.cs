// Stands in for Rg.Plugins.Popup.Animations.Base.BaseAnimation (Rg.Plugins.Popup 2.x): durations, easings and offsets shared by popup animations.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations.Base
{
    public abstract class BaseAnimation : IPopupAnimation
    {
        private const uint DefaultDuration = 200;

        public uint DurationIn { get; set; } = DefaultDuration;

        public uint DurationOut { get; set; } = DefaultDuration;

        public Easing EasingIn { get; set; } = Easing.Linear;

        public Easing EasingOut { get; set; } = Easing.Linear;

        public abstract void Preparing(View content, PopupPage page);

        public abstract void Disposing(View content, PopupPage page);

        public abstract Task Appearing(View content, PopupPage page);

        public abstract Task Disappearing(View content, PopupPage page);

        /// <summary>The distance that puts the content just above the top edge of the page.</summary>
        protected virtual int GetTopOffset(View content, Page page)
        {
            return (int)(content.Height + page.Height) / 2;
        }
    }
}
