// Stand-ins for the maker's KGIS framework host services, which can't be had here: the thread
// manager runs work on the thread pool; the progress bar is a plain stand-in that keeps the
// numbers; the job-registration service is a licence check and always refuses.
using System;
using System.Collections.Generic;
using System.Threading;
using KGIS.Framework.DBOperator;

namespace KGIS.Framework.ThreadManager
{
    public class ThreadManager
    {
        private int activeCount;

        public static ThreadManager Instance { get; } = new ThreadManager();

        /// <summary>The items queued and not finished.</summary>
        public int ActiveCount { get { return Volatile.Read(ref activeCount); } }

        /// <summary>
        /// Runs work(state) on a pool thread, then callback(state) when work returned. An exception
        /// is logged and still ends the item. The timeout is not used.
        /// </summary>
        public void QueueUserWorkItem(Action<object> work, object state, Action<object> callback, int timeout)
        {
            Interlocked.Increment(ref activeCount);
            ThreadPool.QueueUserWorkItem(unused =>
            {
                try
                {
                    work(state);
                    callback(state);
                }
                catch (Exception ex)
                {
                    LogAPI.Debug(ex.Message);
                }
                finally
                {
                    Interlocked.Decrement(ref activeCount);
                }
            });
        }
    }
}

namespace KGIS.Framework.Platform.Helper
{
    public static class ProgressHelper
    {
        public static int CountProgress { get; set; }
        public static int CurrentProgress { get; set; }

        public static void CloseProcessBar()
        {
            CountProgress = 0;
            CurrentProgress = 0;
        }
    }
}

namespace KGIS.Framework.Platform.ExternalServices
{
    /// <summary>
    /// The platform's job-registration service, which decides the counties this installation may
    /// analyse. No registration is available here, so it always refuses.
    /// </summary>
    public class RunIDService2
    {
        public static RunIDService2 Instance { get; } = new RunIDService2();

        public List<string> Codes
        {
            get { throw new InvalidOperationException("No job registration is available: the counties that may be analysed are unknown."); }
        }
    }
}
