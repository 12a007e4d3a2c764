/*
 * Wraps a stream so it appears no longer than a set limit, letting ICAPClient send only the first
 * MaximumScanSizeInBytes bytes. All members except Length and Read pass through StreamDecorator to
 * the wrapped stream, including Position.
 */
using System.IO;
using System;
namespace TELSALIA.ICAP.Client.Impl
{
    class LimitedLengthStream : StreamDecorator
    {
        private readonly Stream stream;
        private readonly long limit;

        public LimitedLengthStream(Stream stream, long limit)
        {
            this.stream = stream;
            this.limit = limit;
        }

        public override long Length
        {
            get
            {
                return Math.Min(base.Length, limit);
            }
        }

        /// <summary>
        /// Clamps count to what is left before the limit: at Position 900 with a 1000-byte limit, a
        /// 65536-byte request reads at most 100.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            // just adjust the count to be within [0, this.Length]
            // check borders
            if (stream.Position >= this.Length)
                return 0;

            var remaining = this.Length - stream.Position;
            if (remaining < 0)
                throw new InvalidOperationException("Unexpected stream state: Length < Position");

            if (count > remaining)
                count = (int)remaining;

            return base.Read(buffer, offset, count);
        }

        protected override Stream BaseStream
        {
            get { return this.stream; }
        }
    }
}
