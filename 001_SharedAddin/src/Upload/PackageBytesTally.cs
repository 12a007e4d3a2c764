using System;
using System.Runtime.Remoting.Contexts;

namespace SharedAddin.Upload
{
    /// <summary>
    /// Keeps track of the file bytes transferred in a package, where a package is a collection
    /// of one or more attachments, email, and metadata. Guarenteed to be thread safe via the
    /// [Synchronization] atttribute.
    /// </summary>
    [Synchronization]
    public sealed class PackageBytesTally : ContextBoundObject
    {
        /// <summary>
        /// How many bytes in the entire package have been uploaded successfuly
        /// </summary>
        public decimal BytesTransferred { get; set; }

        /// <summary>
        /// The number of total bytes in the entire package
        /// </summary>
        public decimal TotalBytes { get; set; }

        /// <summary>
        /// Initializer values
        /// </summary>
        private void Initialize()
        {
            // Both counters return to zero. A new instance already starts at zero because that is
            // decimal's default.
            BytesTransferred = new decimal(0);
            TotalBytes = new decimal(0);
        }

        /// <summary>
        /// Sets all of the variables back to their initialization state
        /// </summary>
        public void Reset()
        {
            // Each property access is its own synchronized call, so a read followed by a write
            // such as BytesTransferred += n is not atomic as a whole.
            Initialize();
        }
    }
}
