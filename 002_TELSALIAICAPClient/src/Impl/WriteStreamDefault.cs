/*
 * Write-only wrapper that exposes any given stream as the BaseStream of a WriteStream.
 */
using System.IO;

namespace TELSALIA.ICAP.Client.Impl {
    class WriteStreamDefault : WriteStream {
        readonly Stream stream;

        public WriteStreamDefault(Stream stream) {
            this.stream = stream;
        }

        protected override Stream BaseStream => this.stream;
    }
}
