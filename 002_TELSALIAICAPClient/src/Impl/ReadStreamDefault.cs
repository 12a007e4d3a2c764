/*
 * Wraps a plain stream as a ReadStream whose ReadLine and Read share one ReadLineSupport buffer,
 * so bytes read ahead while looking for a line come back first.
 */
using System.IO;

namespace TELSALIA.ICAP.Client.Impl {
    class ReadStreamDefault : ReadStream {
    readonly Stream stream;
    readonly ReadLineSupport readLineSupport;

        public ReadStreamDefault(Stream stream) {
            this.stream = stream;
            this.readLineSupport = new ReadLineSupport(stream);
        }

        protected override Stream BaseStream => this.stream;
        /// <summary>
        /// Uses Position and Length, so the wrapped stream must support seeking.
        /// </summary>
        public override bool DataAvailable => readLineSupport.DataAvailable || stream.Position < stream.Length;

        public override string ReadLine() {
            return this.readLineSupport.ReadLine();
        }

        public override int Read(byte[] buffer, int offset, int count) {
            var len = this.readLineSupport.Read(buffer, offset, count);
            if (len > 0) {
                return len;
            }
            return base.Read(buffer, offset, count);
        }
    }
}
