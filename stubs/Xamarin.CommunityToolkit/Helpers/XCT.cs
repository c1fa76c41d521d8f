// Stands in for Xamarin.CommunityToolkit.Helpers.XCT (Xamarin.CommunityToolkit 1.x): the toolkit's start-up call.
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        /// <summary>
        /// Called at start-up so the toolkit's assembly is kept and loaded; the toolkit has no platform
        /// renderers to register here.
        /// </summary>
        public static void Init()
        {
        }
    }
}
