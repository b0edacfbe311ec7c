/*
 * Runs the Windows Forms main window and routes any failure to one error dialog. Exceptions that
 * escape the message loop are caught around Application.Run, and those that reach the AppDomain's
 * unhandled-exception event take the same path. Both show the innermost exception's message, with
 * the full exception text as details.
 */
using System;
using System.Security.Permissions;
using System.Windows.Forms;
using Branelor.Multiwell.GUI;

namespace Branelor.MultiwellAnalyzer
{
  /// <summary>
  /// This is the main entry point of the application.
  /// </summary>
  internal static class Program
  {
    /// <summary>
    /// This is the main entry point of the application.
    /// </summary>
    [STAThread, SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.ControlAppDomain)]
    private static void Main()
    {
      // Both visual-style calls must run before the first form is created, so they come before the
      // handler setup and Application.Run.
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);

      AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;

      try
      {
        Application.Run(new MainForm()); // the main GUI
      }
      catch (Exception ex)
      {
        ShowError(UnrollExceptionMessage(ex), ex.ToString());
      }
    }

    private static string UnrollExceptionMessage(Exception ex)
    {
      Exception innerEx = ex;
      // Follows the InnerException chain to its end, so a wrapper around an IOException yields the
      // IOException's message.
      while( innerEx.InnerException != null)
      {
        innerEx = innerEx.InnerException;
      }

      return innerEx.Message;
    }

    private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
    {
      var exception = (Exception) args.ExceptionObject;
      ShowError(UnrollExceptionMessage(exception), exception.ToString());
    }

    private static void ShowError(string message, string details)
    {
      const string caption = "Error in Multiwell-Analyzer";

      var errorMsg = "Multiwell-Analyzer has to be closed due to an error: " + message;
      DlgError.Show(caption, errorMsg, details);
    }
  }
}
