/*
 * Checks that ThreadManager.AbortAllThreads finishes without throwing when a thread it manages
 * ends partway through its shutdown loop. The test holds the debug log lock to pause the shutdown
 * at that point.
 */
using System;
using System.Reflection;
using System.Threading;
using ChartSellaVik.Helper;
using Xunit;

namespace ChartSellaVik.Tests
{
    // with the others: Program.ShutDown aborts all threads
    [Collection("Database")]
    public class HelperTests
    {
        [Fact]
        public void ShutDownWhileAThreadFinishes()
        {
            // holding the debug log stops AbortAllThreads inside its loop until the thread has ended
            object log = typeof(Debug).GetField("outputLock", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // The worker thread keeps running until this event is set.
            var finish = new ManualResetEvent(false);
            Thread thread = ThreadManager.RunThread(() => finish.WaitOne());
            Exception error = null;
            // The exception is kept, because one thrown on the shutdown thread would not fail the
            // test by itself.
            var shutDown = new Thread(() => { try { ThreadManager.AbortAllThreads(); } catch (Exception e) { error = e; } });
            Monitor.Enter(log);
            try
            {
                shutDown.Start();
                // Waits until the shutdown thread blocks. The held lock makes it block inside its
                // loop.
                while ((shutDown.ThreadState & ThreadState.WaitSleepJoin) == 0)
                    Thread.Sleep(10);
                // The worker thread ends while the shutdown is paused mid-loop.
                finish.Set();
                thread.Join();
            }
            finally
            {
                // Releasing the lock lets AbortAllThreads go on, and it now meets a thread that
                // has already ended.
                Monitor.Exit(log);
            }
            shutDown.Join();
            Assert.Null(error);
        }
    }
}
