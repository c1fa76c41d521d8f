// Stands in for the app's side of a classic Bluetooth (RFCOMM) socket to a device the host simulates.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AndroidHost
{
    /// <summary>
    /// A serial link as the app's socket sees it: the app reads what the device delivers, in the
    /// packets it was delivered; what the app writes goes to the device (Write).
    /// </summary>
    public abstract class SerialLink : Stream
    {
        private readonly BlockingCollection<byte[]> toApp = new BlockingCollection<byte[]>();
        private byte[] pending = new byte[0];

        public void Deliver(params byte[] data) => this.toApp.Add(data);

        /// <summary>The device drops the link once the app has what it was sent.</summary>
        public void CloseAfterSent() => this.toApp.CompleteAdding();

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (this.pending.Length == 0)
            {
                try
                {
                    this.pending = this.toApp.Take();
                }
                catch (InvalidOperationException)
                {
                    // As Android's socket does once the other end has closed the link.
                    throw new Java.IO.IOException("bt socket closed, read return: -1");
                }
            }
            int n = Math.Min(count, this.pending.Length);
            Buffer.BlockCopy(this.pending, 0, buffer, offset, n);
            this.pending = this.pending.Skip(n).ToArray();
            return n;
        }

        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            return Task.Run(() => this.Read(buffer, offset, count), cancellationToken);
        }

        public override void Close()
        {
            if (!this.toApp.IsAddingCompleted)
                this.toApp.CompleteAdding();
            this.OnClosed();
            base.Close();
        }

        /// <summary>The app closed the link.</summary>
        protected virtual void OnClosed()
        {
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
