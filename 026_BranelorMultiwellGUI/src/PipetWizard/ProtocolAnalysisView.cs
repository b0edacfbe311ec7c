/*
 * Shows a progress view while a pipetting protocol is analyzed, swaps it for an error panel when
 * analysis fails, and lets the user export a zip of diagnostic data. Populate stores the settings
 * and protocol name and resets the view. SetProgress and ShowUploadError may be called from any
 * thread and reroute themselves onto the UI thread. The save button handler reads the stored
 * settings and name together with the error text, so Populate must run before a save is attempted.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Branelor.Multiwell.Settings.Pipetting;
using Syncfusion.Compression.Zip;

namespace Branelor.Multiwell.GUI.PipetWizard
{
    public partial class ProtocolAnalysisView : UserControl
    {
        //--------------------------------------------------------------------------
        #region Delegates and types
        delegate void DelegateSetProgress(int progress, int total);
        /// <summary>
        /// Delegate types that SetProgress and ShowUploadError use to queue a call to themselves on
        /// the UI thread.
        /// </summary>
        delegate void DelegateUploadError(string errorMessage);
        #endregion

        //--------------------------------------------------------------------------
        #region Private member variables

        private PipetAutomationSettings settings = null;
        /// <summary>
        /// Both fields are set only by Populate and stay null until then; a save without Populate
        /// fails on the first settings access, and the catch block reports it in a message box.
        /// </summary>
        private string name = null;

        #endregion

        //--------------------------------------------------------------------------
        #region Construction and Destruction

        public ProtocolAnalysisView()
        {
            // Builds both panels; the error panel starts hidden, so the control opens in the
            // progress state.
            InitializeComponent();
        }

        #endregion

        //--------------------------------------------------------------------------
        #region Public methods

        public void Populate(PipetAutomationSettings set, string protocolName)
        {
            // Resets the control to the progress state, so one instance can be reused for another
            // protocol.
            settings = set;
            name = protocolName;
            labelUploading.Text = "Analyzing " + protocolName + " Protocol...";
            // Zero is valid under any Maximum left over from an earlier run, because Minimum keeps
            // its default of 0.
            progressBarProgress.Value = 0;
            // Only the visible panel is docked to Fill; ShowUploadError swaps the docking and
            // visibility the other way.
            tableLayoutPanelUploading.Dock = DockStyle.Fill;
            tableLayoutPanelUploading.Visible = true;
            tableLayoutPanelError.Visible = false;
            tableLayoutPanelError.Dock = DockStyle.None;
        }

        public void SetProgress(int progress, int total)
        {
            // From a worker thread, BeginInvoke posts the same call to the UI thread and returns
            // without waiting; the queued call then finds InvokeRequired false and updates the
            // bar.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateSetProgress(this.SetProgress), new object[] { progress, total });
                return;
            }

            // Maximum is adjusted before Value so a value above the old limit is accepted.
            // Example: with Maximum 10, a call with (15, 20) first raises Maximum to 20 and then
            // sets Value to 15. A progress greater than total makes ProgressBar.Value throw
            // ArgumentOutOfRangeException.
            if (total != progressBarProgress.Maximum)
            {
                progressBarProgress.Maximum = total;
            }

            progressBarProgress.Value = progress;
        }

        /// <summary>
        /// Uses the same thread rerouting as SetProgress, then switches the control to the error
        /// state.
        /// </summary>
        public void ShowUploadError(string errorMessage)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateUploadError(this.ShowUploadError), new object[] { errorMessage });
                return;
            }

            tableLayoutPanelUploading.Visible = false;
            tableLayoutPanelError.Visible = true;
            tableLayoutPanelError.Dock = DockStyle.Fill;
            // Each '\n' starts a new line, so "a\nb" gives two lines, and an empty message gives
            // one empty line. A null message throws here.
            richTextBoxErrors.Lines = errorMessage.Split('\n');
        }

        #endregion

        //--------------------------------------------------------------------------
        #region Private methods

        private void OnButtonSaveErrorClick(object sender, EventArgs e)
        {
            // Builds a zip holding the report text, both scripts and the settings XML, and writes
            // it to the file the user picks.
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Title = "Save Diagnostic Information to File";
                dialog.Filter = "Zip File (*.zip)|*.zip";

                // If the dialog is cancelled, nothing is written.
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // Any exception raised while building or saving the archive is caught below
                    // and shown to the user instead of propagating.
                    try
                    {
                        // Create the zip archive
                        using (Syncfusion.Compression.Zip.ZipArchive archive = new Syncfusion.Compression.Zip.ZipArchive())
                        {
                            archive.DefaultCompressionLevel = Syncfusion.Compression.CompressionLevel.Normal;

                            // Zip in the error information
                            using (MemoryStream stream1 = new MemoryStream())
                            {
                                // Zip in the preparation script
                                using (MemoryStream stream2 = new MemoryStream())
                                {
                                    // Zip in the application script
                                    using (MemoryStream stream3 = new MemoryStream())
                                    {
                                        // Zip in the settings file
                                        using (MemoryStream stream = new MemoryStream())
                                        {
                                            // The four memory streams hold, in order, the error
                                            // report, the preparation script, the application
                                            // script and the settings XML. All of them stay open
                                            // until after archive.Save, because Save runs inside
                                            // the innermost block.
                                            XmlWriterSettings xmlSettings = new XmlWriterSettings();
                                            xmlSettings.Indent = true;

                                            // Each writer is bound to one stream: sw to stream1,
                                            // sw2 to stream2 and sw3 to stream3.
                                            using (StreamWriter sw = new StreamWriter(stream1))
                                            {
                                                using (StreamWriter sw2 = new StreamWriter(stream2))
                                                {
                                                    using (StreamWriter sw3 = new StreamWriter(stream3))
                                                    {
                                                        // Write XML to memory stream
                                                        using (XmlWriter programDataWriter = XmlWriter.Create(stream, xmlSettings))
                                                        {
                                                            // The report is a header of plate, dosing and
                                                            // labware values read from settings, followed by the
                                                            // text currently in the error box.
                                                            StringBuilder builder = new StringBuilder();
                                                            builder.AppendLine("MEA Xpress: Error Information");
                                                            builder.AppendLine("--------------------------------------------");
                                                            builder.AppendLine(string.Empty);
                                                            builder.AppendLine("Date:\t" + DateTime.Now.ToShortDateString() + ", " + DateTime.Now.ToLongTimeString());
                                                            builder.AppendLine("Version:\t" + 1);
                                                            builder.AppendLine("MEA Plate:\t" + settings.MeaPlateWellCount + " Wells");
                                                            builder.AppendLine("Dosing:\t " + (settings.CumulativeDilutionSeries ? "Cumulative" : "Non-Cumulative"));
                                                            builder.AppendLine("Reservoir:\t" + settings.Reservoir.OpentronsID);
                                                            builder.AppendLine("Mix Plate:\t" + settings.MixingPlate.OpentronsID);
                                                            builder.AppendLine("Compound Holder:\t" + settings.CompoundHolder.OpentronsID);
                                                            builder.AppendLine("Tip Rack:\t" + settings.TipRack.OpentronsID);
                                                            builder.AppendLine("Protocol:\t" + name);
                                                            builder.AppendLine(string.Empty);
                                                            builder.AppendLine("--------------------------------------------");
                                                            builder.AppendLine(string.Empty);
                                                            builder.Append(richTextBoxErrors.Text);
                                                            // Flushing moves the writer's buffered characters
                                                            // into stream1 before it is handed to the archive;
                                                            // without it the entry could be empty or truncated.
                                                            sw.Write(builder.ToString());
                                                            sw.Flush();
                                                            stream1.Flush();
                                                            archive.AddItem("ErrorInformation.txt", stream1, false, FileAttributes.Normal);

                                                            // Add the preparation script
                                                            sw2.Write(settings.PreparationScript);
                                                            // The same flush rule holds for the preparation
                                                            // script.
                                                            sw2.Flush();
                                                            stream2.Flush();
                                                            archive.AddItem("preparation.py", stream2, false, FileAttributes.Normal);

                                                            // Add the application script
                                                            sw3.Write(settings.ApplicationScript);
                                                            // The same flush rule holds for the application
                                                            // script.
                                                            sw3.Flush();
                                                            stream3.Flush();
                                                            archive.AddItem("application.py", stream3, false, FileAttributes.Normal);

                                                            // Write document start (optional).
                                                            programDataWriter.WriteStartDocument();
                                                            // Write root element.
                                                            programDataWriter.WriteStartElement("MultiwellPipetSettings");
                                                            // Write settings
                                                            settings.Write(programDataWriter);
                                                            // Closes the MultiwellPipetSettings root element
                                                            // opened above, which wraps everything
                                                            // settings.Write emitted.
                                                            programDataWriter.WriteEndElement();
                                                            programDataWriter.WriteEndDocument();
                                                            // Pushes the XmlWriter's buffered output into the
                                                            // stream before the stream is added as settings.xml.
                                                            programDataWriter.Flush();
                                                            stream.Flush();
                                                            archive.AddItem("settings.xml", stream, false, FileAttributes.Normal);

                                                            // Save archive to file
                                                            archive.Save(dialog.FileName);

                                                            // Close file
                                                            archive.Close();
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // Only the exception message is shown; the archive is not retried.
                        MessageBox.Show("Error creating zip file: " + exception.Message);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Disposes the components container, which owns toolTip1, then lets the base class dispose
        /// the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
