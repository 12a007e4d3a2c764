namespace SharedAddin.Util
{
    internal static class Uri
    {
        /// <summary>
        /// Joins a host name and a port into the authority part of an address, for example
        /// "server.example:443", which the callers put after the scheme.
        /// </summary>
        public static string Combine(string pHost, int pPort)
        {
            return string.Format("{0}:{1}", pHost, pPort);
        }
    }
}
