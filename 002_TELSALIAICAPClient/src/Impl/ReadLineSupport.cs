/*
 * Buffers bytes from a stream so CRLF-terminated ASCII lines can be read, then hands out any bytes
 * read past the last line through Read, letting callers parse headers and then read the body from
 * one stream.
 */
using System;
using System.IO;
using System.Text;

namespace TELSALIA.ICAP.Client.Impl {
    internal class ReadLineSupport {
    readonly byte[] readLineBuf;
    int readLineBufSize;
    readonly Stream stream;

        public ReadLineSupport(Stream stream, int bufSize = 4096) {
            this.stream = stream;
            this.readLineBuf = new byte[bufSize];
        }

    /// <summary>
    /// Scans the buffered bytes for CRLF; on a match it returns the text before it and shifts the
    /// rest to the front, e.g. buffered "AB\r\nCD" yields "AB" and leaves 2 bytes; otherwise it
    /// fills the free space from the stream and scans again.
    /// </summary>
    public string ReadLine() {
      while (this.readLineBufSize <= this.readLineBuf.Length) {
        int i;
        for (i = 0; i < this.readLineBufSize - 1; i++) {
          if (this.readLineBuf[i] == '\r' && this.readLineBuf[i + 1] == '\n') {
            var result = Encoding.ASCII.GetString(this.readLineBuf, 0, i);
                        Array.Copy(this.readLineBuf, i + 2, this.readLineBuf, 0, 
                                        this.readLineBufSize - (i + 2));
                        this.readLineBufSize -= i + 2;
            return result;
          }
        }

        var readLen = this.stream.Read(this.readLineBuf, this.readLineBufSize, 
                                        this.readLineBuf.Length - this.readLineBufSize);
        this.readLineBufSize += readLen;
        // Zero means end of stream, or a full buffer that asked for zero bytes, so a line longer
        // than the buffer also ends in the exception.
        if (readLen == 0) {
          break;
        }
      }

      throw new InvalidOperationException($"Could not find CRLF in stream");
    }

        public int Read(byte[] buffer, int offset, int count) {
      // Returning 0 tells the wrapping streams that the buffer is empty, so they read the
      // underlying stream directly.
      if (this.readLineBufSize == 0) {
        return 0;
      }

      var doCopy = Math.Min(count, this.readLineBufSize);
            Array.Copy(this.readLineBuf, 0, buffer, offset, doCopy);
      if (this.readLineBufSize == doCopy) {
        this.readLineBufSize = 0;
      }
      else {
                Array.Copy(this.readLineBuf, doCopy, this.readLineBuf, 0, 
                            this.readLineBufSize - doCopy);
                this.readLineBufSize -= doCopy;
      }

      return doCopy;
    }
        
        public bool DataAvailable => this.readLineBufSize > 0;
    };
}
