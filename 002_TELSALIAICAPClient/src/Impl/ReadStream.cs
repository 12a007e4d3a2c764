/*
 * Base for reading an ICAP reply, adding line reading and a data-available check to a
 * StreamDecorator. Seeking, Position, Length, SetLength, Flush and Write throw
 * NotImplementedException, so a ReadStream can only be read forward. Read and CanRead still pass
 * through to the underlying stream.
 */
using System.IO;
using System;
namespace TELSALIA.ICAP.Client.Impl
{
    abstract class ReadStream : StreamDecorator
    {
        public abstract bool DataAvailable { get; }
        /// <summary>
        /// ICAPUtils treats an empty returned line as the CRLF that ends a header block or chunk.
        /// </summary>
        public abstract string ReadLine();

        // PoC stubs
        public override bool CanSeek
        {
            get { throw new NotImplementedException(); }
        }

        public override bool CanWrite
        {
            get { throw new NotImplementedException(); }
        }

        public override long Position
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public override long Length
        {
            get { throw new NotImplementedException(); }
        }

        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            throw new NotImplementedException();
        }

        public override void SetLength(long value)
        {
            throw new NotImplementedException();
        }

        public override void Flush()
        {
            throw new NotImplementedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotImplementedException();
        }
    }
}
