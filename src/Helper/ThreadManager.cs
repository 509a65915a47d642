/*
 * Keeps static lists of the threads and background workers it starts, so AbortAllThreads can stop
 * them together. Threads started through RunThread remove themselves when their task returns, and
 * threadsLock guards the thread list.
 */
using System.Windows;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;


namespace ChartSellaVik.Helper
{
    public class ThreadManager
    {
        static List<Thread> threads = new List<Thread>();
        static List<System.ComponentModel.BackgroundWorker> workers = new List<System.ComponentModel.BackgroundWorker>();
        static object threadsLock = new object();

        public static int CountThreads { get { return threads.Count; } }


        public delegate void NoParam();
        public static Thread RunThread(NoParam task)
        {
            // The wrapper drops the thread from the list only after task returns normally; an
            // exception in task skips the removal.
            var t = new Thread(() => { task(); lock (threadsLock) threads.Remove(Thread.CurrentThread); });
            
            
            // The thread is added under the lock before Start, so its own removal cannot run ahead
            // of this add.
            lock (threadsLock)
                threads.Add(t);
            t.Start();
            
            return t;

        }
        public static System.ComponentModel.BackgroundWorker RunBackgroundWorker(System.ComponentModel.DoWorkEventHandler task,System.ComponentModel.RunWorkerCompletedEventHandler Finishtask,object argument=null)
        {
            var t = new System.ComponentModel.BackgroundWorker();
            t.WorkerSupportsCancellation = true;
            
            t.DoWork += task;
            t.RunWorkerCompleted += Finishtask;
            
            workers.Add(t);
            t.RunWorkerAsync(argument);

            return t;

        }
        public static void DeleteAbortedThreads()
        {
            lock (threadsLock)
                threads.RemoveAll(t => t.ThreadState == System.Threading.ThreadState.Aborted);
        }
        public static void Dispatch(System.Windows.Threading.DispatcherObject baseObject, NoParam task)
        {
            // Invoke runs task on the object's dispatcher thread and waits for it to finish.
            baseObject.Dispatcher.Invoke(task, null);
        }

        public static void AbortAllThreads()
        {
            Thread[] running;
            // A snapshot is taken under the lock and the threads are aborted outside it, so the
            // list may change while aborting goes on.
            lock (threadsLock)
                running = threads.ToArray();
            foreach (Thread t in running)
            {
                Debug.WriteLine("DEBUG ThreadManager.AbortAllThreads(): Aborting Thread " + t.Name);
                t.Abort();
            }
             foreach (System.ComponentModel.BackgroundWorker t in workers)
            {
                Debug.WriteLine("DEBUG ThreadManager.AbortAllThreads(): Aborting Worker ");
                // CancelAsync only sets CancellationPending; a worker stops early only if its
                // DoWork handler checks that flag.
                t.CancelAsync();
            }


        }

        

    }
}
