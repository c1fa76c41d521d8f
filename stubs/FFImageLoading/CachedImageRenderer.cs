// Stands in for FFImageLoading.Forms.Platform.CachedImageRenderer (Xamarin.FFImageLoading.Forms 2.4, Android part): registers the renderer of CachedImage.
namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        /// <summary>
        /// On Android this registers the renderer of CachedImage. Here CachedImage is a Forms Image and is
        /// rendered as one, so there is nothing to register.
        /// </summary>
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}
