using System;
using System.IO;
using System.Security.Cryptography;
using Xamarin.Forms;

namespace SharedUI.Controls.ViewCells
{
    /// <summary>
    /// A picked picture held in memory: its bytes, an image source showing it, and an id made from
    /// its content, so the same picture picked twice has the same id.
    /// </summary>
    public class ImageHolder
    {
        public ImageHolder(byte[] data)
        {
            this.Data = data ?? Array.Empty<byte>();
            this.Id = Convert.ToHexString(SHA256.HashData(this.Data));
            this.Source = ImageSource.FromStream(() => new MemoryStream(this.Data));
        }

        public string Id { get; }

        public byte[] Data { get; }

        public ImageSource Source { get; }
    }
}
