/*
 * Collects diagnostic lines in one static string, each tagged with the thread ID and the calling
 * method's type and name, and shows that text in a read-only window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace ChartSellaVik.Helper
{
    public class Debug
    {
        public static string output = "";
        static object outputLock = new object();

        public static void WriteLine(object text)
        {
            int threadid = Thread.CurrentThread.ManagedThreadId;
            // Frame 1 is the method that called WriteLine.
            MethodBase method = new StackTrace().GetFrame(1).GetMethod();
            string line = String.Format("DEBUG ({0}) {1}.{2}:\t{3}", threadid, method.DeclaringType.Name, method.Name, text.ToString());

            lock (outputLock)
                output += line + "\n";
        }

        public class DebugWindow : Window
        {
            public DebugWindow()
            {
                var text = new TextBox();

                text.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
                text.IsReadOnly = true;

                Content = text;

                // Copies the log once, at construction; lines written later do not appear in the
                // window.
                text.Text = Debug.output;
            }
        }
    }
}
