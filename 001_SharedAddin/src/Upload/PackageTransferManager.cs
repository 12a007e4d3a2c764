using System;
using System.Collections.Generic;
using System.Threading;
using SharedAddin.Entity;
using SharedAddin.GUI;
using SharedAddin.Processors;
using SharedAddin.Util;

namespace SharedAddin.Upload
{
    /// <summary>
    /// Owns the upload pipeline: the package queue, the PackageTransfer that empties it on its own
    /// thread, the Postprocessor that finishes each uploaded package, the byte tally shown by the
    /// global progress meter, and the count of packages in transmission error.
    /// </summary>
    public sealed class PackageTransferManager : IDisposable
    {
        #region Members

        /// <summary>
        /// Packages are queued from the UI thread, which the transfer thread needs to finish each
        /// package, so the queue is sized never to fill up and block it.
        /// </summary>
        private const int PACKAGE_QUEUE_SIZE = 1000;

        private readonly ThreadSafeQueue<Package> _packageQueue;
        private readonly PackageTransfer _packageTransfer;
        private readonly Postprocessor _postprocessor;
        private readonly Thread _transferThread;
        private readonly AbstractGlobalProgressMeter _globalProgressMeter;
        private readonly HashSet<string> _packagesInError = new HashSet<string>();
        private readonly object _padlock = new object();
        private int _packagesInTransfer;

        /// <summary>
        /// Bytes of every package queued since the global meter last emptied, and how many of
        /// them have been uploaded.
        /// </summary>
        public PackageBytesTally BytesTally { get; private set; }

        /// <summary>
        /// Raised on the UI thread with TransmissionErrorEventArgs when the number of packages in
        /// error changes.
        /// </summary>
        public event EventHandler TransmissionErrorCountUpdated;

        #endregion

        #region Constructor

        public PackageTransferManager()
        {
            BytesTally = new PackageBytesTally();
            _globalProgressMeter = EntityFactory.GlobalProgressMeter(BytesTally);
            _packageQueue = new ThreadSafeQueue<Package>(PACKAGE_QUEUE_SIZE);
            _packageTransfer = new PackageTransfer(this, _packageQueue);
            _postprocessor = new Postprocessor(this);

            _transferThread = new Thread(_packageTransfer.DequeuePackage) { Name = "Package Transfer Thread" };
            _transferThread.Start();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Queues a package created on the server for upload. Queued is saved with the package so
        /// that recovery does not queue it a second time.
        /// </summary>
        public void TransferPackage(Package pPackage)
        {
            pPackage.Queued = true;
            pPackage.Serialize();

            lock (_padlock)
            {
                _packagesInTransfer++;
                BytesTally.TotalBytes += pPackage.Size;
                _globalProgressMeter.Display(true);
                _globalProgressMeter.StartTimer();
            }

            _packageQueue.Enqueue(pPackage);
        }

        /// <summary>
        /// PackageTransfer calls this on the UI thread (through Addin.SyncContext) when a package
        /// upload has ended, well or not, and the Postprocessor sends or resets its email. Once no
        /// package is left in transfer, the global meter is hidden and its tally starts over.
        /// </summary>
        public void UploadFinished(bool pUploadSuccessful, Package pPackage)
        {
            _postprocessor.UploadFinished(pUploadSuccessful, pPackage);

            lock (_padlock)
            {
                if (--_packagesInTransfer > 0)
                {
                    return;
                }

                BytesTally.Reset();
                _globalProgressMeter.StopTimer();
                _globalProgressMeter.Reset();
                _globalProgressMeter.Display(false);
            }
        }

        /// <summary>
        /// Counts a package at most once while it is in error. Packages are told apart by GUID,
        /// because recovery reports them from instances read back from disk.
        /// </summary>
        public void UpdateTransmissionErrorCount(Package pPackage, bool pTransmissionError)
        {
            int errorCount;

            lock (_padlock)
            {
                bool changed = pTransmissionError
                    ? _packagesInError.Add(pPackage.GUID)
                    : _packagesInError.Remove(pPackage.GUID);
                pPackage.TransmissionError = pTransmissionError;

                if (!changed)
                {
                    return;
                }
                errorCount = _packagesInError.Count;
            }

            OnTransmissionErrorCountUpdated(new TransmissionErrorEventArgs(errorCount));
        }

        /// <summary>
        /// Runs at shutdown, after ApplicationExiting is set: ending the package queue and then the
        /// segment queues (the workers are ended and joined) releases the transfer thread, also
        /// when it waits on a segment part-way through a file.
        /// </summary>
        public void Dispose()
        {
            _packageQueue.End();
            _packageTransfer.Dispose();
            _transferThread.Join();
            _globalProgressMeter.Dispose();
        }

        #endregion

        #region Private Methods

        private void OnTransmissionErrorCountUpdated(TransmissionErrorEventArgs e)
        {
            var handler = TransmissionErrorCountUpdated;

            // The handlers change the command bar or the ribbon, so they run on the UI thread.
            if (handler != null)
            {
                Addin.SyncContext.Send(delegate { handler(this, e); }, null);
            }
        }

        #endregion
    }
}
