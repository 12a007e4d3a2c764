/*
 * Wraps a NetworkStream as a ReadStream, reading lines through ReadLineSupport and serving its
 * buffered leftovers before falling back to base.Read.
 */
using System.IO;
using System.Net.Sockets;

namespace TELSALIA.ICAP.Client.Impl {
    internal class ReadStreamNetwork : ReadStream {
        readonly NetworkStream networkStream;
    readonly ReadLineSupport readLineSupport;

        public ReadStreamNetwork(NetworkStream networkStream) {
            this.networkStream = networkStream;
            this.readLineSupport = new ReadLineSupport(networkStream);
        }

        protected override Stream BaseStream {
            get { return this.networkStream; }
        }

        /// <summary>
        /// NetworkStream.DataAvailable only sees bytes not yet read from the socket, so bytes that
        /// ReadLine already pulled into the buffer must be counted as well.
        /// </summary>
        public override bool DataAvailable => this.readLineSupport.DataAvailable || this.networkStream.DataAvailable;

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
