/*
 * Write-only wrapper that exposes a NetworkStream, the write side of a connection, as the
 * BaseStream of a WriteStream.
 */
using System.IO;
using System.Net.Sockets;

namespace TELSALIA.ICAP.Client.Impl {
    class WriteStreamNetwork : WriteStream {
        readonly NetworkStream networkStream;

        public WriteStreamNetwork(NetworkStream networkStream) {
            this.networkStream = networkStream;
        }

        protected override Stream BaseStream {
            get { return this.networkStream; }
        }
    }
}
