namespace TELSALIA.ICAP.Client.Impl {
    /// <summary>
    /// Pairs the read and write sides of one connection.
    /// </summary>
    interface IStreamPair {
        ReadStream ReadStream { get; }

        WriteStream WriteStream { get; }
    }
}
