// Stand-in for Microsoft.Shell's SingleInstance<TApplication> and ISingleInstanceApp, the single-instance
// helper for WPF applications (outside code that can't be had here), with only what App.Main calls.
// A named mutex does the work: the first instance holds it until Cleanup, a later one finds it taken.
using System.Threading;
using System.Windows;

namespace Microsoft.Shell
{
    public interface ISingleInstanceApp
    {
    }

    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex mutex;

        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            bool firstInstance;
            mutex = new Mutex(true, uniqueName, out firstInstance);
            return firstInstance;
        }

        public static void Cleanup()
        {
            mutex.ReleaseMutex();
            mutex.Close();
        }
    }
}
