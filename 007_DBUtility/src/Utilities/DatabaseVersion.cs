using System;

namespace DBUtility.Utilities
{
    /// <summary>
    /// The version of the schema a database is at.
    /// </summary>
    public class DatabaseVersion
    {
        public DatabaseVersion(Version pVersion)
        {
            Version = pVersion;
        }

        public Version Version { get; private set; }
    }
}
