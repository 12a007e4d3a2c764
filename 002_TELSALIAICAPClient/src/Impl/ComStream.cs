/*
 * Adapts a .NET Stream to COM's IStream by passing each call on to the stream, so COM code can
 * read a response body in place. Read and CopyTo loop because Stream.Read may return fewer bytes
 * than asked before the end. Both stop early only when Read gives 0. Counts go back through the
 * caller's pointers, and only where a pointer is not null. Commit flushes and SetSize sets the
 * length. Cloning, reverting and region locks throw NotSupportedException.
 */
using System;
using System.IO;
using Marshal = System.Runtime.InteropServices.Marshal;
using System.Runtime.InteropServices.ComTypes;

namespace TELSALIA.ICAP.Client.Impl
{
    /// <summary>
    /// COM IStream view of a .NET stream, so COM callers can read ICAPResponse.ResponseBody. Reads,
    /// writes and seeks go straight to the wrapped stream and share its position.
    /// </summary>
    class ComStream : IStream
    {
        private readonly Stream stream;

        public ComStream(Stream stream)
        {
            this.stream = stream;
        }

        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            int total = 0, nread;
            // For example, with cb 100 and a stream that returns 60 and then 40, this takes two
            // reads and total ends at 100. At end of stream Read returns 0 and total stays short
            // of cb.
            while (total < cb && (nread = stream.Read(pv, total, cb - total)) > 0)
            {
                total += nread;
            }
            if (pcbRead != IntPtr.Zero)
                Marshal.WriteInt32(pcbRead, total);
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            // Reports all cb bytes as written, since Stream.Write either writes the whole count or
            // throws.
            stream.Write(pv, 0, cb);
            if (pcbWritten != IntPtr.Zero)
                Marshal.WriteInt32(pcbWritten, cb);
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            // STREAM_SEEK_SET, _CUR and _END have the values of SeekOrigin.
            long position = stream.Seek(dlibMove, (SeekOrigin)dwOrigin);
            if (plibNewPosition != IntPtr.Zero)
                Marshal.WriteInt64(plibNewPosition, position);
        }

        public void SetSize(long libNewSize)
        {
            stream.SetLength(libNewSize);
        }

        public void Stat(out STATSTG pstatstg, int grfStatFlag)
        {
            pstatstg = new STATSTG { type = 2 /* STGTY_STREAM */, cbSize = stream.Length };
        }

        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
        {
            var buffer = new byte[(int)Math.Min(cb, 65536)];
            long copied = 0;
            int nread;
            // Each read asks for at most what is left, so cb 70000 takes 65536 bytes and then
            // 4464.
            while (copied < cb && (nread = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, cb - copied))) > 0)
            {
                pstm.Write(buffer, nread, IntPtr.Zero);
                copied += nread;
            }
            if (pcbRead != IntPtr.Zero)
                Marshal.WriteInt64(pcbRead, copied);
            // The written count repeats the bytes read, because the target's Write is given no
            // count pointer.
            if (pcbWritten != IntPtr.Zero)
                Marshal.WriteInt64(pcbWritten, copied);
        }

        public void Commit(int grfCommitFlags)
        {
            stream.Flush();
        }

        public void Clone(out IStream ppstm)
        {
            throw new NotSupportedException();
        }

        public void Revert()
        {
            throw new NotSupportedException();
        }

        public void LockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new NotSupportedException();
        }

        public void UnlockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new NotSupportedException();
        }
    }
}
