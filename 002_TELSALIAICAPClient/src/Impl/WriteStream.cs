/*
 * Base for write-only stream wrappers: reading, seeking, length and position all throw
 * NotSupportedException, while CanRead and CanSeek report false so callers can check before
 * trying.
 */
using System;
using System.IO;

namespace TELSALIA.ICAP.Client.Impl {
    internal abstract class WriteStream : StreamDecorator {
        public override bool CanRead => false;
        public override bool CanSeek => false;

        /// <summary>
        /// Length throws instead of returning a value, matching CanSeek being false.
        /// </summary>
        public override long Length => throw new NotSupportedException();

        public override long Position {
            get {
                throw new NotSupportedException();
            }
            set {
                throw new NotSupportedException();
            }
        }

        public override long Seek(long offset, SeekOrigin origin) {
            throw new NotSupportedException();
        }

        public override void SetLength(long value) {
            throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count) {
            throw new NotSupportedException();
        }
    }
}
