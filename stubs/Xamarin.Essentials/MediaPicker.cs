// Stands in for Xamarin.Essentials.MediaPicker (Xamarin.Essentials 1.8.1): there is no photo gallery here, so no photo is picked.
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class MediaPickerOptions
    {
        public string Title { get; set; }
    }

    public class FileBase
    {
        internal FileBase(string fullPath)
        {
            this.FullPath = fullPath;
        }

        public string FullPath { get; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(this.FullPath));
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath)
            : base(fullPath)
        {
        }
    }

    public static class MediaPicker
    {
        /// <summary>The user leaves the picker without a photo: the result is null, as on a cancel.</summary>
        public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);
    }
}
