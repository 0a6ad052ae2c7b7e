/*
 * Reads a file's tags, comments and rating on one long-lived worker thread in a single-threaded
 * apartment. ReadTags starts that thread on first use, clears the previous results and stores the
 * path. It then wakes the worker through _newDataEvent and blocks on _dataConsumedEvent until the
 * worker has copied the reader's results into the shared fields. StopService sets the stop flag
 * and wakes the worker in the same way, then waits for the signal the worker sends after it leaves
 * its loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace SolreVia.Shell
{
    public sealed class FileTagReaderService
    {
        private Thread _workerThread;
        /// <summary>
        /// Written by the caller's thread and read by the worker, so it is volatile to keep the
        /// worker from using a cached value.
        /// </summary>
        private volatile bool _shouldStop;
        private int _runCount;

        private string _filePath = string.Empty;

        private bool _hasData;
        private int _ratingNum;
        /// <summary>
        /// Each AutoResetEvent releases one waiter per Set and then resets, so each Set pairs with
        /// exactly one WaitOne on the other side.
        /// </summary>
        private AutoResetEvent _newDataEvent = new AutoResetEvent(false);
        private AutoResetEvent _dataConsumedEvent = new AutoResetEvent(false);
        /// <summary>
        /// Started and stopped around every ReadTags call but never reset, so RunTime adds up the
        /// time of all calls.
        /// </summary>
        private readonly Stopwatch _stopwatch = new Stopwatch();

        private List<string> _tags = new List<string>();
        private string _comments = string.Empty;
        private string _ratingString = string.Empty;

        public ILogger Logger { get; set; }
        /// <summary>
        /// In milliseconds; the worker gives its reader 90% of this value.
        /// </summary>
        public int MaxWaitTime { get; set; } = 10000; // 10 seconds

        private bool ThreadStarted
        {
            get { return _workerThread != null; }
        }

        public int RunCount
        {
            get { return _runCount; }
        }

        public long RunTime
        {
            get { return _stopwatch.ElapsedMilliseconds; }
        }

        public List<string> Tags
        {
            get { return _tags; }
        }

        public string Comments
        {
            get { return _comments; }
        }

        public bool HasData
        {
            get { return _hasData; }
        }
        
        public int RatingNum
        {
            get { return _ratingNum; }
        }

        public string RatingString
        {
            get { return _ratingString; }
        }

        public void StopService()
        {
            // Set before the worker is woken, so the worker sees it right after its WaitOne
            // returns and breaks out of the loop instead of reading.
            _shouldStop = true;
            try
            {
                if (ThreadStarted == true)
                {
                    _newDataEvent.Set();
                    _dataConsumedEvent.WaitOne();
                }
            }
            catch (Exception ex)
            {
                Logger?.WriteLine("[FileTagReaderService.StopService]: " + ex.Message);
            }
            // Clearing the reference makes ThreadStarted false, so the next ReadTags starts a new
            // worker.
            _workerThread = null;
        }

        private bool StartThread()
        {
            try
            {
                Thread tr = new Thread(ReadTagsInternal);
                // Must come before Start, because the apartment state of a thread that has already
                // started cannot be set.
                tr.SetApartmentState(ApartmentState.STA);
                // ReadTagsInternal is static, so the service passes itself as the thread
                // parameter.
                tr.Start(this);
                _workerThread = tr;
            }
            catch (Exception ex)
            {
                Logger?.WriteLine("Exception in FileTagReader: " + ex.Message);
                Logger?.WriteLine(ex);
            }

            if (_workerThread != null)
                Logger?.WriteLine("FileTagReader: Service started");

            // The worker reads this flag only after ReadTags wakes it, which happens after this
            // line, so a stop requested earlier does not halt the new thread.
            _shouldStop = false;

            return _workerThread != null;
        }

        public bool ReadTags(string filePath)
        {
            if (ThreadStarted == false && StartThread() == false)
                return false;

            _stopwatch.Start();
            _runCount++;
            // Results are cleared before the worker is woken, so a failed or empty read leaves
            // empty values and makes the call return false.
            _tags.Clear();
            _comments = string.Empty;
            _ratingNum = 0;
            _ratingString = string.Empty;
            _hasData = false;
            _filePath = filePath;

            try
            {
                _newDataEvent.Set();
                // The wait has no timeout; it ends only when the worker signals from its finally
                // block.
                _dataConsumedEvent.WaitOne();
            }
            catch (Exception ex) // may be an exception for ObjectDisposed We use the try catch the # of calls we make is minimal
            {
                Logger?.WriteLine("[FileTagReaderService.ReadTags]: " + ex.Message);
            }

            _stopwatch.Stop();

            return _hasData;
        }

        static private void ReadTagsInternal(object param)
        {
            FileTagReaderService self = param as FileTagReaderService;
            using (FileTagReader reader = new FileTagReader())
            {
                reader.Logger = self.Logger;
                // With the default 10000 ms, this gives the reader 9000 ms.
                reader.MaxWaitTime = (int)(self.MaxWaitTime * 0.9);
                while (true)
                {
                    // Outside the try, so that a stop leaves the loop without the finally's signal.
                    self._newDataEvent.WaitOne();
                    // The thread exits here once StopService has set the flag.
                    if (self._shouldStop)
                        break;
                    try
                    {
                        reader.ReadFileTags(self._filePath);
                        if (reader.HasData)
                        {
                            self._comments = reader.Comments;
                            self._ratingNum = reader.RatingNum;
                            self._ratingString = reader.RatingString;
                            self._tags = reader.Tags;
                            self._hasData = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        self.Logger?.WriteLine("[FileTagReaderService]: Exception in ReadTagsInternal: " + ex.Message);
                        self.Logger?.WriteLine(ex);
                    }
                    finally
                    {
                        // Runs after success or failure alike, so an exception during a read
                        // cannot leave ReadTags blocked.
                        try
                        {
                            self._dataConsumedEvent.Set();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            // Signals once the loop has ended and the reader is disposed, which releases StopService.
            try
            {
                self._dataConsumedEvent.Set();
            }
            catch (Exception)
            {
            }
        }
    }
}
