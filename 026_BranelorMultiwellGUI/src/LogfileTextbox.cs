/*
 * Shows a read-only, multiline log that any thread may write to. Each method checks InvokeRequired
 * and, off the UI thread, posts itself again through BeginInvoke with a matching private delegate
 * and returns, so the text box is only touched on the UI thread. Entries become timestamped lines,
 * and the view scrolls to the end after each write.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI
{
    /// <summary>
    /// Logfile textbox.
    /// </summary>
    public class LogfileTextbox : UserControl
    {
        private System.ComponentModel.IContainer components = null;
        
        private TextBox textBoxLog;
        
        private delegate void DelegateAddBlank();
        private delegate void DelegateAddEntry(DateTime time, String entry);
        private delegate void DelegateClearLog();
        private delegate void DelegateInitializeTextBoxLog();

        /// <summary>
        /// Constructor.
        /// </summary>
        public LogfileTextbox()
        {
            this.InitializeComponent();
            this.Name = "LogfileTextbox";
            // Runs after InitializeComponent because it reconfigures the text box created there,
            // replacing the designer's fixed location and size with fill docking, read-only
            // multiline text and both scroll bars.
            this.InitializeTextBoxLog();
        }
        
        /// <summary>
        /// Initializes textbox control.
        /// </summary>
        private void InitializeTextBoxLog()
        {
            // execute in UI thread
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateInitializeTextBoxLog(this.InitializeTextBoxLog));
                return;
            }
            
            this.textBoxLog.Dock = DockStyle.Fill;
            this.textBoxLog.Margin = new Padding(10);
            this.textBoxLog.BackColor = Color.White;
            this.textBoxLog.BorderStyle = BorderStyle.FixedSingle;
            this.textBoxLog.Location = new Point(0, 0);
            this.textBoxLog.MaxLength = 1000000;
            this.textBoxLog.Multiline = true;
            this.textBoxLog.WordWrap = false;
            this.textBoxLog.Name = "TextBoxLog";
            this.textBoxLog.ReadOnly = true;
            this.textBoxLog.ScrollBars = ScrollBars.Both;
        }

        /// <summary>
        /// Clears the log.
        /// </summary>
        public void ClearLog()
        {
            // execute in UI thread
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateClearLog(this.ClearLog));
                return;
            }

            this.textBoxLog.Clear();        
        }

        /// <summary>
        /// Adds a blank line.
        /// </summary>
        public void AddBlank()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateAddBlank(AddBlank));
                return;
            }

            this.textBoxLog.AppendText("\r\n");
            this.textBoxLog.ScrollToCaret();
        }

        /// <summary>
        /// Adds an entry to the textbox.
        /// </summary>
        public void AddEntry(DateTime time, String entry)
        {
            if (this.InvokeRequired)
            {
                // The arguments go in an object array in the same order as the delegate's
                // parameters: time, then entry.
                this.BeginInvoke(new DelegateAddEntry(this.AddEntry), new object[]{ time, entry });
                return;
            }

            // Skips writing once the text box is disposed, which can happen when a call posted
            // from another thread runs after the control has closed.
            if (!this.textBoxLog.IsDisposed)
            {
                // Rebuilds the whole text on each call, adding a line like " < time >  entry" that
                // ends in CRLF, with the time in DateTime's default string form.
                this.textBoxLog.Text = this.textBoxLog.Text + " < " + time + " >  " + entry + "\r\n";
                // Moving the caret to the end lets ScrollToCaret bring the newest line into view.
                this.textBoxLog.SelectionStart = this.textBoxLog.Text.Length;
                this.textBoxLog.ScrollToCaret();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; child controls such as the text box
            // are released by base.Dispose.
            if (disposing)
            {
                if( this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.textBoxLog = new TextBox();
            this.SuspendLayout();
            // 
            // textBoxLog
            // 
            this.textBoxLog.Location = new System.Drawing.Point(31, 64);
            this.textBoxLog.Name = "textBoxLog";
            this.textBoxLog.Size = new System.Drawing.Size(100, 20);
            this.textBoxLog.TabIndex = 0;
            // 
            // LogfileTextbox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.textBoxLog);
            this.Name = "LogfileTextbox";
            this.ResumeLayout(false);
            this.PerformLayout();
        }	
		#endregion
    }
}
