/*
 * Enables nullable annotations; CallInit forwards to XCT.Init.
 */
#nullable enable
namespace Xamarin.CommunityToolkit.Initializer
{
	using Helpers;

	internal sealed class XCTInitCaller
	{
		public void CallInit() => XCT.Init();
	}
}
