/*
 * Low-level ICAP wire helpers for ICAPClient: parsing the status line, header block and
 * Encapsulated header from a ReadStream, and writing and reading HTTP chunked bodies. Outgoing
 * data is framed as a hex size line, the bytes and CRLF, and ends with a zero chunk. After a
 * preview that already holds the whole file, it ends with 0; ieof instead. Incoming bodies are
 * decoded the same way into a WriteStream.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.IO;
namespace TELSALIA.ICAP.Client.Impl
{
    static class ICAPUtils
    {
        // Reading

        internal static string ReadICAPResponseLine(ReadStream stream)
        {
            return stream.ReadLine();
        }

        /// <summary>
        /// Splits into at most three parts so a reason phrase with spaces stays whole: ICAP/1.0 204
        /// No Content gives 204, while ICAP/1.0 204 with no phrase throws.
        /// </summary>
        internal static string ParseICAPResponseCode(string responseLine)
        {
            var res = responseLine.Split(new char[] { ' ' }, 3);
            if (res.Length != 3)
            {
                throw new InvalidOperationException("Unexpected response line: " + responseLine);
            }

            return res[1];
        }

        /// <summary>
        /// Reads lines until an empty one and splits each at the first colon, trimming the value;
        /// keys are case-sensitive, a repeated name keeps its last value, and a line with no colon
        /// throws IndexOutOfRangeException.
        /// </summary>
        internal static IDictionary<string, string> ParseICAPResponseHeaders(ReadStream stream)
        {
            var ret = new Dictionary<string, string>();
            while (true)
            {
                var data = stream.ReadLine();

                // end of the headers
                // this line consists just of CRLF
                if (data.Length == 0)
                {
                    break;
                }

                var parts = data.Split(new char[] { ':' }, 2);
                ret[parts[0]] = parts[1].Trim();
            }

            return ret;
        }
        /// <summary>
        /// Turns res-hdr=0, res-body=137 into res-hdr 0 and res-body 137 by splitting on spaces and
        /// commas; an entry without an equals sign throws IndexOutOfRangeException and a
        /// non-numeric offset throws InvalidOperationException.
        /// </summary>
        internal static IDictionary<string, int> ParseEncapsulatedHeader(string icapEncapsulatedHeader)
        {
            var entries = icapEncapsulatedHeader.Split(new char[] { ' ', ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            var res = new Dictionary<string, int>();
            foreach (var e in entries)
            {
                var v = e.Split(new char[] { '=' }, 2);
                int offset;
                if (!int.TryParse(v[1], out offset))
                {
                    throw new InvalidOperationException("Couldn't parse offset of Encapsulated entry: " + e);
                }
                res[v[0]] = offset;
            }

            return res;
        }

        // Chunking

        internal static void SendStreamChunked(System.IO.Stream fileStream, IStreamPair stream, int maxChunkSize)
        {
            // Sends from the current Position, so after a preview only the unsent remainder goes
            // out.
            while (fileStream.Position < fileStream.Length)
            {
                SendStreamPortionInChunk(fileStream, stream.WriteStream, maxChunkSize);
            }

            // The zero chunk is always sent, even when the server has started to answer (an echo
            // service replies while it still receives), since the server waits for it.

            SendZeroChunk(stream.WriteStream);
        }

        internal static int SendStreamPortionInChunk(System.IO.Stream fileStream, WriteStream socketConnection, int maxChunkSize)
        {
            if (maxChunkSize <= 0)
                throw new ArgumentException("maxChunkSize should be positive");

            // A fresh buffer per chunk; one Read fills it as far as the stream gives, and the size
            // line states what was actually read, e.g. 300 bytes gives 12c.
            byte[] data = new byte[maxChunkSize];

            var bytesRead = fileStream.Read(data, 0, data.Length);

            byte[] chunkHeader = System.Text.Encoding.ASCII.GetBytes(string.Format("{0:x}", bytesRead) + "\r\n");
            socketConnection.Write(chunkHeader, 0, chunkHeader.Length);
            socketConnection.Write(data, 0, bytesRead);

            byte[] chunkTrailer = System.Text.Encoding.ASCII.GetBytes("\r\n");
            socketConnection.Write(chunkTrailer, 0, chunkTrailer.Length);
            return bytesRead;
        }

        internal static void SendZeroChunk(System.IO.Stream socketConnection)
        {
            byte[] zeroChunk = System.Text.Encoding.ASCII.GetBytes("0\r\n\r\n");
            socketConnection.Write(zeroChunk, 0, zeroChunk.Length);
        }

        internal static void SendZeroIeofChunk(System.IO.Stream socketConnection)
        {
            byte[] zeroIeofChunk = System.Text.Encoding.ASCII.GetBytes("0; ieof\r\n\r\n");
            socketConnection.Write(zeroIeofChunk, 0, zeroIeofChunk.Length);
        }

        internal static void SendPreviewChunk(Stream fileStream, WriteStream socketConnection, int maxPreviewSize, int maxChunkSize)
        {
            if (maxPreviewSize < 0)
                throw new ArgumentException("maxPreviewSize should not be negative");

            if (maxChunkSize <= 0)
                throw new ArgumentException("maxChunkSize should be positive");

            // The preview is the smaller of file length and preview size: 10000 bytes with 4096
            // sends 4096, and 3000 with 4096 sends 3000. Length is cast to int first.
            var bytesLeft = Math.Min((int)fileStream.Length, maxPreviewSize);
            while (bytesLeft > 0)
            {
                bytesLeft -= SendStreamPortionInChunk(fileStream, socketConnection, Math.Min(maxChunkSize, bytesLeft));
            }

            // A plain zero chunk tells the server more data may follow; 0; ieof tells it the
            // preview held the whole file.
            if (fileStream.Position < fileStream.Length)
            {
                SendZeroChunk(socketConnection);
            }
            else
            {
                SendZeroIeofChunk(socketConnection);
            }
        }

        /// <summary>
        /// True when the next line is empty, i.e. the bare CRLF that ends a chunk or header block.
        /// </summary>
        internal static bool ReadCRLF(ReadStream stream)
        {
            var data = stream.ReadLine();
            return data.Length == 0;
        }

        /// <summary>
        /// Used after a 200, where the body must end with a plain zero chunk.
        /// </summary>
        internal static void ReadChunkedBody(ReadStream stream, WriteStream streamDest)
        {
            bool ieof;
            ReadChunkedBodyExpectIeof(stream, streamDest, out ieof);
            if (ieof)
                throw new InvalidOperationException("Unexpected ieof chunk");
        }

        internal static void ReadChunkedBodyExpectIeof(ReadStream stream, WriteStream streamDest, out bool ieof)
        {
            ieof = false;
            while (true)
            {
                var chunkSizeLine = stream.ReadLine();
                int chunkSize;
                // HexNumber parsing maps 1a to 26; the ieof terminator is not a plain hex number,
                // so it is matched as an exact string, and any other extension after the size
                // throws.
                if (!int.TryParse(chunkSizeLine, System.Globalization.NumberStyles.HexNumber, null, out chunkSize))
                {
                    if (chunkSizeLine == "0; ieof")
                    {
                        chunkSize = 0;
                        ieof = true;
                    }
                    else
                    {
                        throw new InvalidOperationException("Can't parse chunk size: " + chunkSizeLine);
                    }
                }

                // Hex sizes of 80000000 and above parse to negative ints and are rejected here.
                if (chunkSize < 0)
                {
                    throw new InvalidOperationException("Can't parse chunk size: " + chunkSizeLine);
                }

                if (chunkSize == 0)
                {
                    break;
                }

                // Reads in blocks of at most 65536 bytes and writes each on at once, so a large
                // chunk is never held whole in memory.
                byte[] chunkData = new byte[Math.Min(chunkSize, 65536)];

                var offset = 0;
                while (offset < chunkSize)
                {
                    var nread = stream.Read(chunkData, 0, Math.Min(chunkData.Length, chunkSize - offset));
                    if (nread == 0)
                        break;  // don't need to check for infinite loop here...

                    streamDest.Write(chunkData, 0, nread);
                    offset += nread;
                }

                if (offset != chunkSize) // sometimes report got truncated
                {
                    throw new InvalidOperationException("Unexpected end of stream");
                }

                // Each chunk's data is followed by CRLF, checked before the next size line is
                // read.
                if (!ReadCRLF(stream))
                    throw new InvalidOperationException("Expected CRLF at the chunk ending");
            }

            // after last 0 chunk there have to be CRLF, 
            // in case of 0; ieof there was a CRLF after that ieof mark
            if (!ReadCRLF(stream))
                throw new InvalidOperationException("Expected CRLF at the chunk ending");

        }
    }
}
