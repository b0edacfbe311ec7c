/*
 * Runs the application start-up: it registers the Syncfusion license and shows a splash form while
 * a background task reads the license instance. Then it runs the main form and turns any exception
 * that reaches this method into an error dialog.
 */
using Multiwell.License;
using Branelor.Multiwell.GUI;
using System;
using System.Windows.Forms;

namespace Branelor.MultiwellAnalyzer
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, Flags = System.Security.Permissions.SecurityPermissionFlag.ControlAppDomain)]
        private static void Main()
        {
            // Registration comes before any form is created.
            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            using (SplashForm splashForm = new SplashForm())
            {
                splashForm.Show();
                var t = System.Threading.Tasks.Task.Run(() =>
                {
                    // Only the read of the static Instance property matters here; its value is
                    // discarded.
                    var singleton = global::Multiwell.License.LocalPC.Instance;
                });
                // The loop polls every 125 ms and pumps messages so the splash stays responsive. A
                // faulted task also counts as completed, so its exception is not rethrown here.
                while (!t.IsCompleted)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(125);
                }
                splashForm.Close();
            }
            // The handler is attached only after the splash closes, so it does not cover the
            // start-up phase.
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
            try
            {
                Application.Run(new MainForm());
            }
            catch (LicenseException lex)
            {
                // A user abort closes the program with no dialog; otherwise the license result key
                // is shown as the details.
                if (!lex.IsUserAbort)
                    ShowLicenseError(lex.Message, lex.LicenseResult.Key);
            }
            catch (Exception ex)
            {
                ShowError(UnrollExceptionMessage(ex), ex.ToString());
            }

        }

        /// <summary>
        /// Returns the innermost exception's message. For example, a wrapper exception around an
        /// IOException yields the IOException text.
        /// </summary>
        private static string UnrollExceptionMessage(Exception ex)
        {
            Exception e = ex;
            while (e.InnerException != null)
            {
                e = e.InnerException;
            }

            return e.Message;
        }

        private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            var e = (Exception)args.ExceptionObject;
            ShowError(UnrollExceptionMessage(e), e.ToString());
        }

        private static void ShowError(string message, string details)
        {
            var caption = "Error in " + Application.ProductName;

            var text = Application.ProductName + " has to be closed due to an error: " + message;
            DlgError.Show(caption, text, details);
        }
        /// <summary>
        /// Differs from ShowError only in its caption.
        /// </summary>
        private static void ShowLicenseError(string message, string details)
        {
            var caption = "Error with License";

            var text = Application.ProductName + " has to be closed due to an error: " + message;
            DlgError.Show(caption, text, details);
        }
    }
}
