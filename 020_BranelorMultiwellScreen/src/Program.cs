/*
 * Starts the screen application: it registers the Syncfusion license, configures Windows Forms,
 * installs crash handlers and runs the main form on the thread named UI. Exceptions escaping the
 * message loop and unhandled exceptions from any thread both end in an error dialog that shows the
 * innermost message plus the full exception text.
 */
using System;
using System.Threading;
using System.Windows.Forms;

using Branelor.Multiwell.GUI;

using Microsoft.Win32;

using Syncfusion.Licensing;

namespace Branelor.MultiwellScreen
{
  static class Program
  {
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main()
    {
      string key =
        "YOUR-SYNCFUSION-LICENSE-KEY";
      // Registered before any form is created.
      SyncfusionLicenseProvider.RegisterLicense(key);

      Application.EnableVisualStyles();
      Thread.CurrentThread.Name = "UI";
      SystemEvents.UserPreferenceChanged += (s, e) =>
                                            {
                                              // Dummy to avoid crash if WM_WININICHANGE is received.
                                            };
      // Must be called before the first window is created, or Windows Forms throws.
      Application.SetCompatibleTextRenderingDefault(false);
      AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;

      try
      {
        Application.Run(new MainForm());
      }
      catch (Exception ex)
      {
        ShowError(UnrollExceptionMessage(ex), ex.ToString());
      }
    }

    private static string UnrollExceptionMessage(Exception ex)
    {
      // For example, a wrapper around an IOException yields the IOException's message; the details
      // text still holds the whole chain.
      var innerMostException = ex;
      while (null != innerMostException.InnerException)
        innerMostException = innerMostException.InnerException;
      return innerMostException.Message;
    }

    private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
    {
      var ex = (Exception)args.ExceptionObject;
      ShowError(UnrollExceptionMessage(ex), ex.ToString());
    }

    private static void ShowError(string message, string details)
    {
      DlgError.Show("Error in Multiwell-Screen", "Multiwell-Screen has to be closed due to an error: " + message, details);
    }
  }
}
