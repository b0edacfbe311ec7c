/*
 * Builds CancelEventHandler closures that reject the file name chosen in a SaveFileDialog when it
 * lacks an expected extension. On rejection the handler shows a message box and sets Cancel, which
 * for a FileOk handler keeps the dialog open so the user can choose again. The extension or
 * extensions are captured when the handler is built. The sender must be a SaveFileDialog, or the
 * cast throws.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI.Utils
{
    public static class SaveFileDialogExtensionChecker
    {
        public static CancelEventHandler CheckForExtension(string extension)
        {
            return new CancelEventHandler((object sender1, CancelEventArgs e1) =>
                {
                    var fileName = ((SaveFileDialog)sender1).FileName;
                    // EndsWith with a string argument is case-sensitive, so with extension ".pdf"
                    // a name like "report.PDF" is rejected; an empty extension accepts every name.
                    if (!fileName.EndsWith(extension))
                    {
                        MessageBox.Show(
                            "The file name " + fileName +
                            " is invalid because it does not have the correct extension. Please select a filename with the '" + extension + "' extension");
                        e1.Cancel = true;
                    }
                }
            );
        }

        public static CancelEventHandler CheckForExtensions(List<string> extensions)
        {
            return new CancelEventHandler((sender1, e1) =>
            {
                var fileName = ((SaveFileDialog)sender1).FileName;
                bool accepted = false;
                // An empty list leaves accepted false, so every name is rejected and the message
                // lists no extensions.
                foreach (string extension in extensions)
                    if (fileName.EndsWith(extension))
                        accepted = true;

                if (!accepted)
                {
                    MessageBox.Show(
                        "The file name " + fileName +
                        " is invalid because it does not have the correct extension. Please select a filename with one of the extensions: " + string.Join(",", extensions));
                    e1.Cancel = true;
                }
            }
            );
        }

        /// <summary>
        /// Checks whether the chosen filter index and the corresponding extension match.
        /// Useful for save dialogs which offer different file options.
        /// </summary>
        /// <param name="extensions">Dictionary of FilterIndex and corresponding extension. FilterIndex = MS Office filter index, starts with 1</param>
        public static CancelEventHandler CheckForExtensions(Dictionary<int, string> extensions)
        {
            return new CancelEventHandler((sender1, e1) =>
            {
                var fileName = ((SaveFileDialog) sender1).FileName;
                // FilterIndex starts with 1
                var filterIndex = ((SaveFileDialog) sender1).FilterIndex;
                bool accepted = false;
                // A name is accepted only when the dialog's current filter index is a key and the
                // name ends with that key's extension. For example, with {1: ".pdf", 2: ".xlsx"},
                // filter 2 selected and name "a.pdf", the check fails.
                if (extensions.ContainsKey(filterIndex))
                    if (fileName.EndsWith(extensions[filterIndex]))
                        accepted = true;

                if (!accepted)
                {
                    // When the filter index is not a key, the message names no extension to use.
                    MessageBox.Show(
                        "The file name " + fileName +
                        " is invalid because it does not have the correct extension. " +
                        (extensions.ContainsKey(filterIndex)
                            ? "Please select a filename the extension: " + extensions[filterIndex]
                            : string.Empty));
                    e1.Cancel = true;
                }
            }
            );
        }

    }
}
