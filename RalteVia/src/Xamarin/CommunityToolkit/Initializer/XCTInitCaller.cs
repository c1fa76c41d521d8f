using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer
{
    /// <summary>
    /// Class to run the CTK init.
    /// </summary>
    internal sealed class XCTInitCaller
    {
        /// <summary>
        /// Runs the CTK init.
        /// </summary>
        public void CallInit()
        {
            // Runs the Community Toolkit init so its types are set up at start-up.
            XCT.Init();
        }
    }

}
