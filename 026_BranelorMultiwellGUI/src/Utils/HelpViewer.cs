using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;

namespace Branelor.Multiwell.GUI.Utils
{
	/// <summary>
	/// Show corresponding manual
	/// </summary>
    public static class HelpViewer
    {
        /// <summary>
        /// Shows the user manual
        /// </summary>
        public static async Task ShowMultiwellManual()
        {
            // The names are tried in this order, both online and locally, and the first one that
            // opens wins.
            var helpFileNames = new[]
                          {
                              "BRANELOR_Incub8-MEA-System_Manual.pdf",
                              "Incub8-MEA-System_Manual.pdf"
                          };
            await ShowManual(helpFileNames);
        }

        /// <summary>
        /// Shows the user manual
        /// </summary>
        public static async Task ShowMeaXpressManual()
        {
            // The name goes into the URL unchanged, so the space is already encoded; the local
            // lookup uses the same name, so that file must carry "%20" literally.
            var helpFileNames = new[]
                          {
                              "BRANELOR_MEA%20Xpress_Manual.pdf"
                          };
            await ShowManual(helpFileNames);
        }

        /// <summary>
        /// Online copies are tried first and local copies under "Manual" beside the executable
        /// second. The user sees one error box if all online tries fail, and another if all local
        /// tries fail.
        /// </summary>
        private static async Task ShowManual(params string[] fileNames)
        {
            string lastError = string.Empty;
            foreach (var fileName in fileNames)
            {
                var helpFileUrl = $"http://www.manuals.example/sites/manuals.example/files/documents/manuals/{fileName}";

                // The existence check runs on the thread pool so the UI thread stays responsive
                // while it waits.
                var doesExist = await Task.Run(() => UrlHelper.CheckUrlExists(helpFileUrl));

                lastError = doesExist.Message;

                if (doesExist.IsOK())
                {
                    // help file does exist online
                    try
                    {
                        UrlHelper.OpenUrlInBrowser(helpFileUrl);
                    }
                    catch (Exception ex)
                    {
                        // this catch is theoretically unnecessary because we already checked if the URL exists
                        lastError = ex.Message;
                        continue;
                    }

                    return; // we are finished, because help file has been shown
                }
            }

            // if we get here, the URL to the help file does not exist, try to open a local manual
            MessageBox.Show("Error opening online manual! " + Environment.NewLine + lastError, "Error showing help",
                MessageBoxButtons.OK);
            foreach (var fileName in fileNames)
            {
                var helpFilePath = Path.GetDirectoryName(Application.ExecutablePath) + "\\Manual\\" + fileName;
                if (File.Exists(helpFilePath))
                {
                    try
                    {
                        // The local path is turned into a file URI because the browser helper
                        // takes a URL.
                        var uri = new Uri(helpFilePath);
                        UrlHelper.OpenUrlInBrowser(uri.AbsoluteUri);
                    }
                    catch (Exception)
                    {
                        lastError = "Error opening local manual!";
                        continue;
                    }

                    return; // we are finished
                }
                // Only the last missing file is named in the final error box.
                lastError = "Help file at location " + helpFilePath + " not found!";
            }
            MessageBox.Show(lastError, "Error showing help", MessageBoxButtons.OK);
        }
    }
}
