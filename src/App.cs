/*
 * Starts the program only when no other instance holds the single-instance key. It shows the
 * splash screen and runs the application with a main window that receives that splash screen. Any
 * exception escaping startup or the run loop is reported through Message.Error. Cleanup releases
 * the single-instance registration after Run returns or fails.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using ChartSellaVik.Data;
using ChartSellaVik.GUI;
using ChartSellaVik.Helper;
using System.Collections.Generic;
using ChartSellaVik.Data.Indicator;
using Microsoft.Shell;

namespace ChartSellaVik
{
    public class App : Application, ISingleInstanceApp
    {
        private const string Unique = "SellaVik_76587654";

        [STAThread]
        public static void Main()
        {
            if (SingleInstance<App>.InitializeAsFirstInstance(Unique))
            {
                try
                {
                    GUI.SplashScreen SplashScreen = new GUI.SplashScreen();
                    SplashScreen.Show();

                    App app = new App();
                    app.Run(new MainWindow(SplashScreen));
                }
                catch (Exception ex)
                {
                    string message = "Something awful just happened. Please accept our appology and we suggest you try again.\n\n";
                    Message.Error(message);
                }

                SingleInstance<App>.Cleanup();
            }

        }

        /// <summary>
        /// Returns true without acting on the arguments passed in.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            return true;
        }
    }
}
