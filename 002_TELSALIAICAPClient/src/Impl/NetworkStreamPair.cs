using System.Net.Sockets;
namespace TELSALIA.ICAP.Client.Impl
{
    /// <summary>
    /// Both wrappers share one NetworkStream; neither closes it.
    /// </summary>
    class NetworkStreamPair : IStreamPair
    {
        public NetworkStreamPair(NetworkStream networkStream)
        {
            this.ReadStream = new ReadStreamNetwork(networkStream);
            this.WriteStream = new WriteStreamNetwork(networkStream);
        }

        public ReadStream ReadStream { get; private set; }

        public WriteStream WriteStream { get; private set; }
    }
}
