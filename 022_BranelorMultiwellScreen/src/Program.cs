/*
 * Starts the desktop application. A separate thread waits for full garbage collections and writes
 * their start, end and per-generation counts to Trace. On the UI thread, Main registers the
 * Syncfusion license and shows a splash screen while LocalPC.Instance is initialised on a worker
 * task. It then runs MainForm and turns any escaping exception into an error dialog, giving
 * license failures their own dialog. When the form closes, Main clears a shared flag and cancels
 * GC notification so the monitoring loop can end.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using Branelor.Multiwell.GUI;
using Microsoft.Win32;
using Multiwell.License;
using Syncfusion.Licensing;

namespace Branelor.MultiwellScreen
{
    static class Program
    {
        /// <summary>
        /// Loop flag shared with the notification thread; Main clears it once the main form has
        /// closed.
        /// </summary>
        private static bool fireGCEvent = true;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                // Both thresholds are 10, for generation 2 and the large object heap; registration
                // happens before the notification thread starts waiting.
                GC.RegisterForFullGCNotification(10, 10);
            }
            catch (NotImplementedException)
            {
                // Mono has no full GC notifications; the waits in WaitForFullGCProc then fail and
                // are retried until the end of Main.
            }
            // This is a foreground thread, so the process keeps running until its loop exits,
            // which depends on fireGCEvent being cleared.
            var notificationThread = new Thread(WaitForFullGCProc);
            notificationThread.Start();

            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");

            Application.EnableVisualStyles();

            Thread.CurrentThread.Name = "UI";

            SystemEvents.UserPreferenceChanged += (s, e) =>
                {
                };

            // Must run before the first window is created, which here is the splash form.
            Application.SetCompatibleTextRenderingDefault(false);

            using (var splash = new SplashForm())
            {
                splash.Show();

                // Touching LocalPC.Instance on a worker keeps its initialisation off the UI
                // thread. A faulted task also counts as completed, so the wait ends either way.
                var observeLocalPC = Task.Run(() =>
                {
                    var localPC = LocalPC.Instance;
                });
                while (!observeLocalPC.IsCompleted)
                {
                    // Pumps messages about every 125 ms so the splash keeps painting while the
                    // task runs.
                    Application.DoEvents();
                    Thread.Sleep(125);
                }

                splash.Close();
            }

            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
            try
            {
                Application.Run(new MainForm());
            }
            catch (LicenseException ex)
            {
                // A licensing exception caused by the user aborting closes the application without
                // a dialog.
                if (!ex.IsUserAbort)
                {
                    ShowLicenseError(ex.Message, ex.LicenseResult.Key);
                }
            }
            catch (Exception ex)
            {
                ShowError(UnrollExceptionMessage(ex), ex.ToString());
            }

            fireGCEvent = false;
            try
            {
                // Cancelling releases a pending wait on the notification thread, so it can see the
                // cleared flag and exit.
                GC.CancelFullGCNotification();
            }
            catch (NotImplementedException)
            {
            }
        }

        //----------------------------------------------------------------------------------
        // private methods

        public static void WaitForFullGCProc()
        {
            // Each pass waits for an approaching and then a completed full collection and logs
            // collection counts for generations 0 to 2. Any exception is only logged, so the
            // thread keeps running.
            while (fireGCEvent)
            {
                try
                {
                    //wait for a GC to start
                    GCNotificationStatus gcNotificationStatus = GC.WaitForFullGCApproach();
                    System.Diagnostics.Trace.WriteLine(string.Format("{0} GarbageCollector started with status: {1}", DateTime.Now.ToString(CultureInfo.CurrentCulture), gcNotificationStatus));

                    //wait for a GC to end
                    gcNotificationStatus = GC.WaitForFullGCComplete();
                    System.Diagnostics.Trace.WriteLine(string.Format("{0} GarbageCollector ended with status: {1}", DateTime.Now.ToString(CultureInfo.CurrentCulture), gcNotificationStatus));

                    // print out a GC report for each generation
                    for (int i = 0; i < 3; ++i)
                    {
                        int collectionCount = GC.CollectionCount(i);
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} GarbageCollector collection count for generation {1}: {2}", DateTime.Now.ToString(CultureInfo.CurrentCulture), i, collectionCount));
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error during GC notification processing: " + ex.Message);
                }

                //just in case they call this repeatedly
                System.Threading.Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Returns the innermost exception's message. Example: a wrapper whose InnerException is a
        /// file error yields the file error's message.
        /// </summary>
        private static string UnrollExceptionMessage(Exception ex)
        {
            Exception innerEx = ex;
            while (innerEx.InnerException != null)
            {
                innerEx = innerEx.InnerException;
            }
            return innerEx.Message;
        }

        private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            var ex = (Exception)args.ExceptionObject;

            ShowError(UnrollExceptionMessage(ex), ex.ToString());
        }

        private static void ShowError(string message, string details)
        {
            DlgError.Show("Error in " + Application.ProductName, Application.ProductName + " has to be closed due to an error: " + message, details);
        }

        private static void ShowLicenseError(string message, string details)
        {
            // The license result key becomes the dialog's details text.
            DlgError.Show("Error with License", Application.ProductName + " has to be closed due to an error: " + message, details);
        }
    }
}
