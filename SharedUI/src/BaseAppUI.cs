using SharedCore;
using Xamarin.Forms;

namespace SharedUI
{
    /// <summary>
    /// Root of the app's Forms Application: it holds the core the UI talks to. The core is kept
    /// statically, so pages and view models reach it without a reference to the application.
    /// </summary>
    public abstract class BaseAppUI : Application
    {
        /// <summary>
        /// The core handed to the running application; set once the application is built.
        /// </summary>
        public static ISharedCore Core { get; private set; }

        protected BaseAppUI(ISharedCore core)
        {
            BaseAppUI.Core = core;
        }
    }
}
