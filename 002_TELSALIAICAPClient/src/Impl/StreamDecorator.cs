/*
 * Abstract Stream that forwards each member it overrides to whatever a subclass returns from
 * BaseStream, so subclasses override only what they change. Dispose is not overridden, so
 * disposing a decorator leaves BaseStream open. Closing the underlying stream stays with whoever
 * created it.
 */
using System.IO;
namespace TELSALIA.ICAP.Client.Impl
{
    abstract class StreamDecorator : Stream
    {
        /// <summary>
        /// Read on every forwarded call, so a subclass must return the same non-null stream each
        /// time.
        /// </summary>
        protected abstract Stream BaseStream { get; }

        public override bool CanSeek
        {
            get { return BaseStream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return BaseStream.CanWrite; }
        }

        public override long Position
        {
            get { return BaseStream.Position; }
            set { BaseStream.Position = value; }
        }

        public override long Length
        {
            get { return BaseStream.Length; }
        }

        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            return BaseStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            BaseStream.SetLength(value);
        }

        public override void Flush()
        {
            BaseStream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return BaseStream.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            BaseStream.Write(buffer, offset, count);
        }

        public override bool CanRead
        {
            get { return BaseStream.CanRead; }
        }
    }
}
