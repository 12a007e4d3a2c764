using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SharedAddin.Entity;
using SharedAddin.Log;
using SharedAddin.Services;
using System.IO;
using SharedAddin.Util;
using Microsoft.Office.Interop.Outlook;
using SharedAddin.Settings;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Exception = System.Exception;

namespace SharedAddin.Upload
{
    /// <summary>
    /// Runs one package at a time from the shared package queue, feeding file segments to two
    /// worker threads through a fixed pool of reusable segment buffers. Disposing ends both segment
    /// queues and joins the workers.
    /// </summary>
    internal sealed class PackageTransfer : IDisposable
    {
        private readonly int EMAIL_SEARCH_TIMER_INTERVAL = 10000; // 10 seconds in milliseconds

        //Worker threads, and producer/consumer queues where producer is the upload service, and consumers are segment workers
        private readonly int MAX_SEGMENT_WORKER_THREADS = 2;
        private readonly int SEGMENT_QUEUE_SIZE = 4;
        /// <summary>
        /// Segments cycle between the waiting queue (free buffers) and the ready queue (filled,
        /// awaiting upload); with four buffers in total, at most four segments are in flight and
        /// file reading blocks until a worker hands one back.
        /// </summary>
        private readonly ThreadSafeQueue<PackageSegment> _segmentWaitingQueue;
        private readonly ThreadSafeQueue<PackageSegment> _segmentReadyQueue;
        private readonly ThreadSafeQueue<Package> _packageQueue;
        private readonly Thread[] _segmentWorkers;
        private readonly PackageTransferManager _packageTransferManager;
        private readonly EventWaitHandle _fileUploadCompleteThreadEvent;
        private readonly EventWaitHandle _fileUploadErrorThreadEvent;
        private readonly ServiceMethodInvoker _serviceMethodInvoker;
        /// <summary>
        /// The order fixes the WaitAny indices that UploadFile switches on: 0 is application exit,
        /// 1 is file complete and 2 is upload error.
        /// </summary>
        private readonly WaitHandle[] _uploadThreadEvents;
        private readonly PackageBytesTally _packageTally;
        private readonly object _padlock = new object();
        private readonly WaitableTimer _emailSearchTimer;

        /// <summary>
        /// Both workers update these counters, but only while holding the lock on the segment's
        /// file object.
        /// </summary>
        private decimal _fileBytesTransferred;
        private decimal _totalFileBytes;
        private int _segmentSize;
        private bool _searchForEmail;
        private bool _digestFile;
        private Package _package;

        /// <summary>
        /// A number of steps have to occur before starting the file upload. These steps help with presenting,
        /// the relevant information to the the ui while the package is transferring.
        /// </summary>
        private void PackageUploadPreprocessing()
        {
            // Queued is cleared before Serialize so the saved package no longer shows as queued.
            _package.Queued = false;
            _package.Serialize();
            _package.State = PACKAGE_STATE.TRANSFERRING_PACKAGE;
            _package.UploadAttempts++;
            _packageTally.TotalBytes = _package.Size;
            _packageTally.BytesTransferred = 0;
            _package.View.ProgressMeter.BytesTally = _packageTally;
            _package.View.ProgressMeter.Reset();
            _package.View.ProgressMeter.StartTimer();
            _package.View.UpdateView();

            // The wait handle object keeps its signaled state until it's reset
            _fileUploadCompleteThreadEvent.Reset();
            _fileUploadErrorThreadEvent.Reset();

            //If the client policy is set to ignore digest validation, both the client and the server will skip it
            _digestFile = ShouldPerformDigestValidation();

            // Create a timer to use to check for the respective email being in the outbox, as soon as the upload initiates.
            lock (_padlock)
            {
                _searchForEmail = true;
            }

            // setup timer to check for deleted emails
            _emailSearchTimer.Start();
        }

        private void PackageUploadPostProcessing()
        {
            //Stop the timer to avoid any search for the outlook email associated with the package.
            _package.View.ProgressMeter.StopTimer();
            _package.View.ProgressMeter.Update();
            _package.Serialize();

            // Stop looking for the email in the outbox
            lock (_padlock)
            {
                _searchForEmail = false;
            }
            _emailSearchTimer.Stop();
        }

        /// <summary>
        /// A number of steps have to occur before starting the segment upload for a given file in order to
        /// keep track of how far the transfer has gotten, if there were any errors ensuring that it doesn't
        /// have to restart from scratch, and to keep the file from being uploaded twice if it was already uploaded.
        /// </summary>
        /// <returns></returns>
        private void FileUploadPreprocessing(PackageFile pPackageFile, out long pStartingSegmentID)
        {
            pStartingSegmentID = 0;

            // A file already marked uploaded skips segment upload. Starting at the total segment
            // count makes its progress start at roughly the full size and sends it straight to the
            // digest check.
            if (pPackageFile.Uploaded)
            {
                //Initiate a digest check for a file that's been marked as complete, maybe the server crashed on package complete,
                //and needs to be restarted
                pStartingSegmentID = CalculateTotalFileSegments(pPackageFile);
            }
            else if (!pPackageFile.TransferResult.IsInvalidDigest())
            {
                // In case of a file digest error, the client will invoke the service to provide a restart segment ID.
                pStartingSegmentID = CheckFileStatus(pPackageFile);
            }

            _totalFileBytes = (decimal)pPackageFile.Size;
            // The resume offset counts whole segments, so progress starts at the server's restart
            // point. For example, segment 3 with 1 MB segments gives 3 MB.
            _fileBytesTransferred = pStartingSegmentID * _segmentSize; // set initial file and package upload progress if server reports non-zero segment ID to start at
            _packageTally.BytesTransferred += _fileBytesTransferred;
            _packageTransferManager.BytesTally.BytesTransferred += _fileBytesTransferred; 

            pPackageFile.TransferResult.Initialize();

            // Allow a new upload to occur by turning this off
            pPackageFile.AbortUpload = false;

            pPackageFile.UploadAttempts++;
        }

        private long CalculateTotalFileSegments(PackageFile pPackageFile)
        {
            //Cast is intentional as we only need to round up to the next segment to get the total number of segements
            var totalFileSegments = (long)Math.Ceiling((double)pPackageFile.Size / (double)_segmentSize);
            return totalFileSegments;
        }

        // This is meant to be called after a connection break an during a restart upload
        private long CheckFileStatus(PackageFile pPackageFile)
        {
            ServiceResult result;
            long startingSegmentID = 0;
            pPackageFile.StartingSegmentID = 0;

            // The service returns the restart segment through the last argument, which is read
            // back out of the array after the call.
            object[] args = { pPackageFile.ID, startingSegmentID };
            result = _serviceMethodInvoker.InvokeMethod(_serviceMethodInvoker.UploadFileStatusDelegate, args);
            startingSegmentID = (long)args[args.Length - 1];

            Logger.Log.Info(string.Format("CheckFileStatus called with result {0}, starting segment ID {1}",
                result.GetDisplayStatus(), startingSegmentID));

            return startingSegmentID;
        }

        /// <summary>
        /// Calculate a custom timeout value in minutes for the DigestSHA1() service call based on the upload file size.
        /// The service is still bound by the user service call timeout value.
        /// </summary>
        /// <param name="pPackageFile"></param>
        /// <returns></returns>
        private TimeSpan CalculateDigestTimeout(PackageFile pPackageFile)
        {
            // calculate and round up the GB into minutes, if the file is less than 1 GB, base the timeout on that file size rounded up to 1 GB.
            int timeout = (int)Math.Ceiling(pPackageFile.Size / (1024.0 * 1024.0 * 1024.0));
            timeout = Math.Max(1, timeout);

            TimeSpan customTimeout;

            try
            {
                customTimeout = new TimeSpan(0, timeout, 0);
            }
            catch (Exception e)
            {
                Logger.Log.Warn("Instantiating digest timeout object", e);
                customTimeout = new TimeSpan(0, 1, 0);  // default to one minute if the overriding failed
            }

            Logger.Log.Info(string.Format("Digest timeout set to {0}", customTimeout.ToString()));
            return customTimeout;
        }

        /// <summary>
        /// This method handles tieing up all the ends after a file upload. For example, there might be further
        /// upload file end processing in the future.
        /// </summary>
        /// <returns></returns>
        private ServiceResult CheckFileComplete(PackageFile pPackageFile)
        {
            ServiceMethodInvoker serviceMethodInvoker;
            TimeSpan digestTimeout;
            ServiceResult fileCompleteResult;

            if (_digestFile)
            {
                Logger.Log.Info(string.Format("Validating digest for file {0}", pPackageFile.Name));

                // Let the user know we need to alter our message while we perform the digest validation
                // for files over 100 MB
                bool digestMessageFlag = pPackageFile.Size >= 100 * 1024 * 1024;
                if (digestMessageFlag) {
                    _package.State = PACKAGE_STATE.VERIFYING_FILE_DIGEST;
                    _package.View.UpdateView();
                }

                digestTimeout = CalculateDigestTimeout(pPackageFile);

                lock (_padlock)
                {
                    serviceMethodInvoker = new ServiceMethodInvoker(digestTimeout, true);
                }

                fileCompleteResult = serviceMethodInvoker.InvokeMethod(serviceMethodInvoker.UploadFileCompleteDelegate,
                    new object[] { pPackageFile.ID, pPackageFile.Digest });
                if (ServiceResult.WebServiceResultOk(fileCompleteResult))
                {
                    pPackageFile.UploadComplete = true;
                    Logger.Log.Info(string.Format("Digest valid {0} for file {1}", pPackageFile.Digest, pPackageFile.Name));
                }
                else if (fileCompleteResult.IsInvalidDigest())
                {
                    // Clearing Uploaded makes the next attempt send the file again, and the
                    // invalid-digest result stops it from asking the server where to resume.
                    pPackageFile.Uploaded = false; // force a new upload
                    Logger.Log.Info(string.Format("Digest invalid {0} for file {1}", pPackageFile.Digest, pPackageFile.Name));
                }
                else
                {
                    Logger.Log.Warn(string.Format("Performing digest check, digest {0}, file {1}, err {2}",
                        pPackageFile.Digest, pPackageFile.Name, fileCompleteResult.GetDisplayStatus()));
                }
                
                if (digestMessageFlag) {
                    _package.State = PACKAGE_STATE.TRANSFERRING_PACKAGE;
                    _package.View.UpdateView();
                }
            }
            else
            {
                Logger.Log.Info(string.Format("Not validating digest for file {0}", pPackageFile.Name));
                // With digest checking turned off, a finished upload always counts as complete.
                fileCompleteResult = new ServiceResult();
                fileCompleteResult.SetWebServiceResultOk();
            }

            return fileCompleteResult;
        }

        /// <summary>
        ///  Once all the files in the package have been send, this method sends the complete
        ///  package service message.
        /// </summary>
        /// <returns></returns>
        private ServiceResult CheckPackageComplete()
        {
            ServiceResult result = _serviceMethodInvoker.InvokeMethod(
                _serviceMethodInvoker.UploadPackageCompleteDelegate, new object[] { _package });
            return result;
        }
        
        /// <summary>
        /// The upload chunk size is read from the add-in settings
        /// </summary>
        /// <returns></returns>
        private void GetSegmentSize()
        {
            lock (AddinSettings.Instance)
            {
                _segmentSize = AddinSettings.Instance.UploadChunkSize;
            }
        }

        private bool ShouldPerformDigestValidation()
        {
            bool digestFile;

            lock (ClientPolicy.Instance)
            {
                digestFile = !(bool)ClientPolicy.Instance.Settings.IgnoreDigestValidation;
            }

            return digestFile;
        }

        private void ProvisionWorkerThreads()
        {
            for (int id = 0; id < MAX_SEGMENT_WORKER_THREADS; ++id)
            {
                _segmentWorkers[id] = new Thread(UploadSegment)
                {
                    Name = "Segment Worker Thread"
                };
                _segmentWorkers[id].Start();
            }
        }

        private void PreallocateSegments()
        {
            for (int id = 0; id < SEGMENT_QUEUE_SIZE; ++id)
            {
                _segmentWaitingQueue.Enqueue(new PackageSegment(_segmentSize));
            }
        }

        private void EmailSearchTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            var searchForEmail = false;
            lock (_padlock)
            {
                searchForEmail = _searchForEmail;
            }

            if (searchForEmail)
            {
                // Send blocks this timer thread until the search has run on the add-in's UI
                // synchronization context.
                Addin.SyncContext.Send((_) => { SearchForEmail(); }, null);
                // Restart the timer to search again as long as we are still supposed to
                _emailSearchTimer.Start();
            }
        }

        private void SearchForEmail()
        {
            MailItem mailItem = null;

            try
            {
                if (_package != null && !_package.GetCorrespondingEmailFromOutbox(ref mailItem))
                {
                    Logger.Log.Info(string.Format("Email not found in outbox, canceling transfer of package with ID {0}", _package.ID));

                    // set the error event and let the segment upload routine address it.
                    _fileUploadErrorThreadEvent.Set();
                }

                if (mailItem != null)
                    Extensions.ComCleanupExtensions.ReleaseComObject(mailItem);

            }
            catch (Exception e)
            {
                Logger.Log.Error("Checking for email in outbox", e);
            }

        }

        public PackageTransfer(PackageTransferManager pPackageTransferManager, ThreadSafeQueue<Package> pPackageQueue)
        {
            _segmentWaitingQueue = new ThreadSafeQueue<PackageSegment>(SEGMENT_QUEUE_SIZE);
            _segmentReadyQueue = new ThreadSafeQueue<PackageSegment>(SEGMENT_QUEUE_SIZE);
            _segmentWorkers = new Thread[MAX_SEGMENT_WORKER_THREADS];
            _fileUploadCompleteThreadEvent = new ManualResetEvent(false);
            _fileUploadErrorThreadEvent = new ManualResetEvent(false);
            _serviceMethodInvoker = new ServiceMethodInvoker();
            _uploadThreadEvents = new WaitHandle[] { Addin.ApplicationExiting, _fileUploadCompleteThreadEvent, _fileUploadErrorThreadEvent};
            _emailSearchTimer = new WaitableTimer()
            {
                Interval = EMAIL_SEARCH_TIMER_INTERVAL,
                AutoReset = false,
                Enabled = false
            };
            _emailSearchTimer.Elapsed += EmailSearchTimer_Elapsed;
            _packageTransferManager = pPackageTransferManager;
            _packageTally = new PackageBytesTally();
            _packageQueue = pPackageQueue;

            GetSegmentSize();
            PreallocateSegments();
            ProvisionWorkerThreads();
        }

        public void Dispose()
        {
            // stop the timer
            _emailSearchTimer.Dispose();

            _serviceMethodInvoker.Dispose();
            _segmentReadyQueue.End();
            _segmentWaitingQueue.End();
            foreach (Thread threadWorkers in _segmentWorkers)
            {
                threadWorkers.Join();
            }
        }

        // This method is responsible for carrying out all tasks of a package transfer. This method continues
        // to run whether it has a package to transfer or not.
        public void DequeuePackage()
        {
            // Dequeue may return false or a null package; the loop then just checks the exit event
            // again.
            while (!Addin.ApplicationExiting.WaitOne(0, false))
            {
                if (_packageQueue.Dequeue(out _package))
                {
                    if (_package != null)
                    {
                        DirectoryInfo packageFolder = Workspace.Instance.FindPackageFolder(_package.GUID);
                        if (packageFolder != null)
                        {
                            // If an invalid user ID change occurs in the middle of a transfer and a relogin is done,
                            // there is the small chance that the upload comes right before the 'New Encryption Option' 
                            // processing of the package directory and it's zap, so this lock is introduced to ignore 
                            // the stale upload.
                            lock (packageFolder)
                            {
                                InitiatePackageUpload();
                            }
                        }
                    }
                }
            }
        }

        private void InitiatePackageUpload()
        {
            // This value will be true if either there were no queued files to upload
            // or all the queued files had been properly uploaded to the server
            bool uploadSucceeded = false;

            Logger.Log.Info(string.Format("Uploading package {0}, upload attempts {1}", _package.ID, _package.UploadAttempts));
            PackageUploadPreprocessing();  // Prepare for sending files

            // A package with no files goes straight to the package-complete call.
            if ((_package.Files == null) || (_package.Files.Length == 0) 
                || UploadFiles())  // Do the actual transfer
            {
                Logger.Log.Info(string.Format("Checking if package (ID {0}) is complete", _package.ID));
                _package.Result = CheckPackageComplete();
                Logger.Log.Info(string.Format("CheckPackageComplete for package (ID {0}) returned {1}", _package.ID, _package.Result.GetDisplayStatus()));
            }
            PackageUploadPostProcessing();  // clean up the data parity at this stage to be nice

            // certain ICAP errors don't require resending the package, only the client must respond
            uploadSucceeded = ServiceResult.WebServiceResultOk(_package.Result) || _package.Result.IsICAPViolation();
            //There was either a failure or a success, but either way the package is dequeued
            if (uploadSucceeded)
            {
                Logger.Log.Info(string.Format("Package {0} uploaded successfully", _package.ID));
            }
            else
            {
                Logger.Log.Info(string.Format("Package {0} not uploaded", _package.ID));
            }

            // The manager is notified on the synchronization context whether the upload succeeded
            // or failed.
            Addin.SyncContext.Send((_) => { _packageTransferManager.UploadFinished(uploadSucceeded, _package); }, null);
        }

        private bool UploadFiles()
        {
            long startingSegmentID;
            PackageFile[] files = _package.Files;

            // upload the files for this packageId, after zapping the stuff to do a new send
            foreach (PackageFile file in files) {
                // Files completed in an earlier attempt are skipped, so a retried package only
                // resends what is unfinished.
                if (!file.UploadComplete) 
                {
                    Logger.Log.Info(string.Format("Uploading file {0}, ID {1}, size in bytes {2}", file.Name, file.ID, file.Size));

                    FileUploadPreprocessing(file, out startingSegmentID);
                    _package.Result = UploadFile(file, startingSegmentID); // returned result is used to set package state below

                    // Segments may still be in flight after the wait ends, for example after an
                    // error. This drains them before the next file resets the progress counters.
                    _segmentReadyQueue.WaitEmpty(); // wait for segment senders to empty out the queue before proceeding with next file/package complete        
                    if (ServiceResult.WebServiceResultOk(_package.Result)) {
                        Logger.Log.Info(string.Format("File {0} uploaded successfully", file.Name));
                    }
                    else
                    {
                        Logger.Log.Info(string.Format("File {0} not uploaded, result {1}, upload attempts {2}",
                            file.Name, _package.Result.GetDisplayStatus(), file.UploadAttempts));
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// This is the main file upload method, it dequeues a segment, initializes it and fills it
        /// from a filestream, and enqueues it
        /// </summary>
        /// <returns></returns>
        private ServiceResult UploadFile(PackageFile pPackageFile, long pStartingSegmentID)
        {
            int totalFileSegmentsEnqueued = 0;

            // In the event the file being uploaded has already been uploaded
            // the file digest code will check to reconcile the file. Once the
            // digest has been reconciled, there is no need to open the file for
            // upload.
            try
            {
                if (!pPackageFile.Uploaded)
                {
                    using (FileStream stream = new FileStream(pPackageFile.Path, FileMode.Open,
                        FileAccess.Read, FileShare.Read, _segmentSize, false))
                    {
                        totalFileSegmentsEnqueued = EnqueueSegments(pPackageFile, stream, pStartingSegmentID);
                    }
                }

                // If the totalFileSegmentsEnqueued is 0 after EnqueueSegments(), the file
                // is already uploaded and this needs to be completed up and reported as
                // having been uploaded.
                if (totalFileSegmentsEnqueued == 0 && !_fileUploadErrorThreadEvent.WaitOne(0, false))
                {
                    _fileUploadCompleteThreadEvent.Set();
                    pPackageFile.Uploaded = true;
                }
            }
            catch (Exception exc)
            {
                Logger.Log.Error(string.Format("Enqueing segments for file {0}", pPackageFile.Name), exc);
                return new ServiceResult(SERVICE_RESULT.UPLOAD_EXCEPTION);
            }

            // WaitAny returns the lowest signalled index, so application exit wins over
            // completion, and completion wins over an error.
            switch (WaitHandle.WaitAny(_uploadThreadEvents))
            {
                // It's the responsibility of the code throwing the application exit event to check for the end of a transfers
                // when it's responsible
                case 0:  // Application exit thread event, regardless of the state the file is in, do nothing as the app is closing
                    pPackageFile.TransferResult.Result = SERVICE_RESULT.ABORTED_UPLOAD;
                    pPackageFile.AbortUpload = true;
                    break;
                case 1:  // upload/digest check complete thread event
                    pPackageFile.TransferResult = CheckFileComplete(pPackageFile);  //If the check file fails, and worked or not
                    _fileUploadCompleteThreadEvent.Reset();
                    break;
                case 2:  // unrecoverable error from the segment workers
                    _fileUploadErrorThreadEvent.Reset();
                    break;
            }
            return pPackageFile.TransferResult;
        }

        /// <summary>
        /// Initializes the hash object and hashes the file if the package IS going to
        /// require a digest check after upload, but it's necessary to hash from where
        /// the server already has up to in the case of a resume upload. The pStream object
        /// is the file stream that will be used to upload the remainder of the file if digesting
        /// the file is necessary.
        /// </summary>
        /// <param name="pPackageFile"></param>
        /// <param name="pStream"></param>
        /// <param name="pStartingSegmentID"></param>
        private int EnqueueSegments(PackageFile pPackageFile, FileStream pStream, long pStartingSegmentID)
        {
            long packageFileCount = CalculateTotalFileSegments(pPackageFile); // total segments
            int enqueuedSegments = 0;

            if (_digestFile)
            {
                // When resuming, the hash first covers the bytes the server already holds so the
                // final digest spans the whole file.
                HashUploadedFilePortion(pPackageFile, pStream, pStartingSegmentID);
            }
                
            // Do the enqueing, and since segment 0 based, segment n = count because count is equal to n + 1, but we want n - 1
            for (long segId = pStartingSegmentID; segId < packageFileCount; segId++)
            {
                PackageSegment segment;
                if (_segmentWaitingQueue.Dequeue(out segment))
                {
                    // Initialize to reuse the object
                    segment.Initialize();

                    // stop enqueing ASAP if there is a problem or user cancel
                    if (EnqueueSegment(segment, segId, packageFileCount, pPackageFile, pStream))
                    {
                        enqueuedSegments++;
                        // A non-blocking poll, so enqueuing stops as soon as completion, an error
                        // or exit is signalled.
                        if (WaitHandle.WaitAny(_uploadThreadEvents, 0) != WaitHandle.WaitTimeout)
                        {
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }

            return enqueuedSegments;
        }

        private void HashUploadedFilePortion(PackageFile pPackageFile, FileStream pStream, long pStartingSegmentID)
        {
            pPackageFile.InitializeHash();
            _package.State = PACKAGE_STATE.CALCULATING_FILE_DIGEST;
            _package.View.UpdateView();
            // The start offset is the resume position in bytes; hashing runs in blocks of one
            // segment size.
            pPackageFile.HashFileBlock(pPackageFile, pStream, pStartingSegmentID * _segmentSize, _segmentSize);
            _package.State = PACKAGE_STATE.TRANSFERRING_PACKAGE;
            _package.View.UpdateView();
        }

        private bool EnqueueSegment(PackageSegment pSegment, long pSegmentId, long pTotalSegments, 
            PackageFile pPackageFile, FileStream pStream)
        {
            int segmentSize = _segmentSize;
            long offset = (pSegmentId * _segmentSize);

            // the last segment to upload is likely less than the total segment size
            bool last = (pSegmentId == (pTotalSegments - 1));
            if (last)
            {
                // For example, a 2.5 MB file with 1 MB segments gives a last segment of 0.5 MB.
                segmentSize = (int)(pPackageFile.Size - offset);
            }
            
            // Read in the file bytes, or quit if there is an error
            if (ReadSegmentData(pStream, pPackageFile, pSegment, pSegmentId, segmentSize, offset)) 
            {
                // If the digest check variable is set, compute the hash incrementally
                if (_digestFile)
                {
                    // The last flag lets the hash finish on the final segment.
                    pPackageFile.ComputeIncrementalHash(pSegment.Data, segmentSize, last);
                }

                // fill out the final detail about the segment 
                pSegment.UpdateInfo(pSegmentId, segmentSize, pPackageFile);

                //Queue up for a upload
                _segmentReadyQueue.Enqueue(pSegment);
                return true;
            }
            return false;
        }

        private bool ReadSegmentData(FileStream pStream, PackageFile pPackageFile, 
            PackageSegment pSegment, long pSegmentId, int pSegmentSize, long pOffset)
        {
            //Copies bytes from the file stream to the segment
            try
            {
                pStream.Position = pOffset;
                // Read's return value is not checked; the segment is sized from the computed
                // length regardless.
                pStream.Read(pSegment.Data, 0, pSegmentSize);
            }
            catch (Exception exc)
            {
                Logger.Log.Error(string.Format("Reading file {0}, segment {1} during upload", pPackageFile.Name, pSegmentId), exc);
                pPackageFile.TransferResult.Result = SERVICE_RESULT.UPLOAD_EXCEPTION;
                // The buffer goes back to the pool so the fixed set of four is not drained by
                // failed reads.
                _segmentWaitingQueue.Enqueue(pSegment);

                // Let uploadFile() wakeup to process the error, this may result from a multithreaded 
                // situation where one thread sets the ErrorThreadEvent, and the other in this method handling
                // the reponse to the file event enqueued the waiting segment to be initialized
                _fileUploadErrorThreadEvent.Set();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Thread worker method that dequeues segments from the upload queue until the app exits,
        /// uploads them, and enqueues them back to the waiting queue.
        /// </summary>
        private void UploadSegment()
        {
            PackageSegment segmentToUpload;
            ServiceResult uploadSegmentReturn;

            // This way each worker thread gets it's own service object
            ServiceMethodInvoker serviceMethodInvoker = new ServiceMethodInvoker();

            // until the application closes
            while (!Addin.ApplicationExiting.WaitOne(0, false))
            {
                // Grab the packages' index of q'd segments to upload
                if (_segmentReadyQueue.Dequeue(out segmentToUpload))
                {
                    if (AbortedFile(segmentToUpload))
                    {
                        continue;
                    }

                    // Service call the segment, `return` the enqueued object for a new segment upload
                    uploadSegmentReturn = serviceMethodInvoker.InvokeMethod(
                        serviceMethodInvoker.UploadSegmentDelegate, new object[] { segmentToUpload });

                    // The file bytes increment and waking up the uploadfile() method must be done atomically
                    // to ensure the right value is available to the object at the right time
                    lock (segmentToUpload.File)
                    {
                        HandleUploadSegmentResult(segmentToUpload, uploadSegmentReturn);
                    }

                    // Returning the buffer is what lets EnqueueSegments continue past a full pool.
                    _segmentWaitingQueue.Enqueue(segmentToUpload);
                }
            }
            serviceMethodInvoker.Dispose();
        }

        private bool AbortedFile(PackageSegment pSegment)
        {
            // Synchronize end of transfer events since there are more than one segment worker thread
            // This encapsulates upload aborting due to an across the board service error and the active user abort
            //  as a result of not being logged in anymore
            lock (pSegment.File)
            {
                // Segments left in the ready queue after an abort go back to the pool without any
                // service call.
                if (pSegment.File.AbortUpload)
                {
                    // put back the unused segment, do not make a service call with the segment
                    _segmentWaitingQueue.Enqueue(pSegment);
                    return true;
                }
            }

            return false;
        }

        private void HandleUploadSegmentResult(PackageSegment pSegment, ServiceResult pResult)
        {
            // If the segment was uploaded successfully, increment the file bytes
            if (ServiceResult.WebServiceResultOk(pResult))
            {
                // Update the file progress
                _fileBytesTransferred += pSegment.Size;

                // Update the package progress
                _packageTally.BytesTransferred += pSegment.Size;
                _packageTransferManager.BytesTally.BytesTransferred += pSegment.Size;

                // Completion is exact equality of bytes counted against the file size, so each
                // segment's Size must be its true length.
                if (_fileBytesTransferred == _totalFileBytes)
                {
                    pSegment.File.Uploaded = true;
                    _fileUploadCompleteThreadEvent.Set();
                }
            }
            else if (!pSegment.File.AbortUpload)
            {
                // First upload error condition, so
                // Tell the upload in progress to stop ASAP, and tell the user about it
                pSegment.File.AbortUpload = true;
                pSegment.File.TransferResult = new ServiceResult(pResult);
                _fileUploadErrorThreadEvent.Set();
            }
        }
    }
}
