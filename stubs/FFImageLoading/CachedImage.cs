// Stands in for FFImageLoading.Forms.CachedImage (Xamarin.FFImageLoading.Forms 2.4): an image view that caches what it loads; here a plain Forms Image.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>
    /// Shows its Source with its Aspect like any Forms Image. The caching the real view adds lives in its
    /// platform renderer, which this host does not have.
    /// </summary>
    public class CachedImage : Image
    {
    }
}
