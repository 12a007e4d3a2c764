using System.Net.Sockets;
namespace TELSALIA.ICAP.Client.Impl
{
    /// <summary>
    /// Both wrappers share one NetworkStream; neither closes it, the pair does when disposed.
    /// </summary>
    class NetworkStreamPair : IStreamPair
    {
        readonly NetworkStream networkStream;

        public NetworkStreamPair(NetworkStream networkStream)
        {
            this.networkStream = networkStream;
            this.ReadStream = new ReadStreamNetwork(networkStream);
            this.WriteStream = new WriteStreamNetwork(networkStream);
        }

        public ReadStream ReadStream { get; private set; }

        public WriteStream WriteStream { get; private set; }

        public void Dispose()
        {
            this.networkStream.Close();
        }
    }
}
