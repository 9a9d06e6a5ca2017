using System;
using System.Threading;
using System.Windows.Forms;

namespace ArkServerConfig
{
    static class Program
    {

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The named mutex is created owned; a second instance sees createdNew false and quits
            // before showing any form.
            Mutex mutex = new Mutex(true, "AccessFileServerConfig", out bool createdNew);
            if (!createdNew)
            {
                MessageBox.Show("Another instance is already running.");
                return;
            }

            // Handlers are attached before any form exists, so any unhandled error ends the
            // application instead of showing the default error dialog; an error on the UI
            // thread is shown first.
            Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // We should declare a synchronization context this way
            System.ComponentModel.AsyncOperationManager.SynchronizationContext = new System.Windows.Forms.WindowsFormsSynchronizationContext();

            Application.Run(new ArkServerConfigForm());
            // Keeps the mutex reachable until the message loop ends; without it the GC could
            // collect it early and let another instance start.
            GC.KeepAlive(mutex);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Application.Exit();
        }

        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            MessageBox.Show(e.Exception.Message);
            Application.Exit();
        }
    }
}
