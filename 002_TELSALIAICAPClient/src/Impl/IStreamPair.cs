namespace TELSALIA.ICAP.Client.Impl {
    /// <summary>
    /// Pairs the read and write sides of one connection; disposing it closes the connection.
    /// </summary>
    interface IStreamPair : System.IDisposable {
        ReadStream ReadStream { get; }

        WriteStream WriteStream { get; }
    }
}
