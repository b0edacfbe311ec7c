using System;
using System.Drawing;
using System.Windows.Forms;
using Branelor.FormsTools;
using Branelor.Multiwell.Settings.Displays;
using Convert = Branelor.Tools.Convert;

namespace Branelor.Multiwell.GUI
{
    /// <summary>
    /// Display for live activity maps of all corresponding configurations enabled for that purpose.
    /// </summary>
    public class MapDisplay : UserControl
    {
        private System.ComponentModel.IContainer components = null;
        private PictureBox pictureBox;
        private ToolStripButton toolStripButtonSettings;
        private ToolStripLabel labelWidth;
        private ToolStripNumericUpDown toolStripNudWidth;
        private ToolStripLabel labelWidthUnit;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripLabel labelUpdateInterval;
        private ToolStripNumericUpDown toolStripNudUpdate;
        private ToolStripLabel labelUpdateIntervalUnit;
        private ToolStripSeparator toolStripSeparator2;
        protected ToolStrip toolStrip;

        /// <summary>
        /// This delegate is used to set new map bitmaps.
        /// </summary>
        private delegate void DelegateNewMap(int wellID, Bitmap bm);

        /// <summary>
        /// This delegate is used to react on settings changes.
        /// </summary>
        private delegate void DelegateSettingsReset(object sender, MapDisplaySettings.ResetEventArgs e);

        /// <summary>
        /// This delegate is used to update the picture box to the current settings.
        /// </summary>
        private delegate void DelegateUpdatePictureBox();

        /// <summary>
        /// Gets or sets the ID of the corresponding well.
        /// </summary>
        public int WellID { get; set; }

        /// <summary>
        /// Gets or sets the map creator settings.
        /// </summary>
        public Mapping.MapCreatorProperty MapCreatorSettings { get; set; }

        /// <summary>
        /// This event gets fired if the settings of the map creator have changed.
        /// </summary>
        public event EventHandler<System.EventArgs> EvtMapCreatorSettingChanged;

        /// <summary>
        /// Gets the display settings object.
        /// </summary>
        public MapDisplaySettings Settings { get; } = new MapDisplaySettings();

        /// <summary>
        /// Constructor.
        /// </summary>
        public MapDisplay()
        {
            InitializeComponent();
            Name = "MapDisplay";
            // A minimum of 1 keeps update interval and window width above zero seconds.
            toolStripNudUpdate.NumericUpDownControl.Minimum = 1;
            toolStripNudWidth.NumericUpDownControl.Minimum = 1;
            toolStripNudUpdate.NumericUpDownControl.ValueChanged += OnToolStripNudUpdateClick;
            toolStripNudWidth.NumericUpDownControl.ValueChanged += OnToolStripNudWidthClick;
            Settings.EvtShowControlsChanged += OnShowControlsChanged;
        }

        /// <summary>
        /// Clears the map display.
        /// </summary>
        public void Clear()
        {
            // A transparent placeholder is used instead of null so that OnSizeChanged still
            // recentres the picture box.
            Bitmap transBitmap = new Bitmap( 5, 5 );
            transBitmap.MakeTransparent();
            pictureBox.Image = transBitmap;
        }

        /// <summary>
        /// Called when there is a new map bitmap for the corresponding well.
        /// </summary>
        public void OnNewMap( int wellID, Bitmap bm )
        {
            // execute in UI thread
            if( InvokeRequired )
            {
                // Not waited on: the caller continues before the image is shown, and the bitmap
                // must remain valid until then.
                BeginInvoke( new DelegateNewMap( OnNewMap ), wellID, bm );
                return;
            }

            // Every display may receive maps for all wells; only the one whose WellID matches
            // shows the map.
            if( WellID == wellID )
            {
                // The picture box keeps this bitmap as shown, without copying it.
                pictureBox.Image = bm;
                UpdatePictureBoxCoordinates();
            }
        }
        
        /// <summary>
        /// Called when the usercontrols size has changed.
        /// </summary>
        protected override void OnSizeChanged( EventArgs e )
        {
            // UpdatePictureBoxCoordinates reads Image.Width, so it must not run while no image is
            // set.
            if( pictureBox.Image != null )
                UpdatePictureBoxCoordinates();
            
            base.OnSizeChanged( e );
        }

        /// <summary>
        /// Updates the picture box.
        /// </summary>
        private void UpdatePictureBoxCoordinates()
        {
            if( InvokeRequired )
            {
                BeginInvoke( new DelegateUpdatePictureBox( UpdatePictureBoxCoordinates ) );
                return;
            }

            int newWidth = pictureBox.Image.Width;
            int newHeight = pictureBox.Image.Height;
            // Centres the image without scaling it, in the area above the bottom tool strip.
            // Example: control 315×299, strip 26, image 200×200 gives location (57, 36).
            int newX = ( Width - newWidth ) / 2;
            int newY = ( Height - toolStrip.Height - newHeight ) / 2;

            // An image larger than the free area is pinned to the top-left and clipped.
            if( newX < 0 )
                newX = 0;
            if( newY < 0 )
                newY = 0;

            pictureBox.Size = new Size( newWidth, newHeight );
            pictureBox.Location = new Point( newX, newY );
        }

        /// <summary>
        /// Called when the user clicked the settings button.
        /// </summary>
        private void OnToolStripButtonSettingsClick( object sender, EventArgs e )
        {
            // The dialog is modeless, so this display stays usable while it is open.
            Mapping.MapCreatorDlg dlg = new Mapping.MapCreatorDlg( "", MapCreatorSettings ) { StartPosition = FormStartPosition.CenterParent };
            dlg.FormClosed += OnMapCreatorSettingsDlgClosed;
            dlg.Show();
        }

        /// <summary>
        /// Called when the map creator dialog has been closed.
        /// </summary>
        private void OnMapCreatorSettingsDlgClosed( object sender, EventArgs e )
        {
            // FormClosed fires however the dialog was closed, so listeners are notified even when
            // nothing was changed.
            EvtMapCreatorSettingChanged?.Invoke( this, new EventArgs() );
        }

        /// <summary>
        /// Called when the Settings object has been changed.
        /// </summary>
        private void OnShowControlsChanged( object sender, MapDisplaySettings.ResetEventArgs e )
        {
            // execute in UI thread
            if( InvokeRequired )
            {
                // Unlike the other handlers, this uses Invoke, so the thread raising the event
                // waits until the tool strip is updated.
                Invoke( new DelegateSettingsReset( OnShowControlsChanged ), sender, e );
                return;
            }

            // The eight width and interval items are toggled together; the settings button always
            // stays visible.
            labelUpdateInterval.Visible = Settings.ShowUpdateAndWidthControls;
            labelUpdateIntervalUnit.Visible = Settings.ShowUpdateAndWidthControls;
            labelWidth.Visible = Settings.ShowUpdateAndWidthControls;
            labelWidthUnit.Visible = Settings.ShowUpdateAndWidthControls;
            toolStripNudUpdate.Visible = Settings.ShowUpdateAndWidthControls;
            toolStripNudWidth.Visible = Settings.ShowUpdateAndWidthControls;
            toolStripSeparator1.Visible = Settings.ShowUpdateAndWidthControls;
            toolStripSeparator2.Visible = Settings.ShowUpdateAndWidthControls;
        }

        /// <summary>
        /// Called if the numeric up down control for update values has been clicked.
        /// </summary>
        private void OnToolStripNudUpdateClick(object sender, EventArgs e)
        {
            // Wired to Click and ValueChanged, so the setting updates whenever the value
            // changes. The value is passed to Convert.Time as text in seconds, for
            // example "5 s".
            Settings.UpdateInterval = Convert.Time( toolStripNudUpdate.Value + " s" );
        }

        /// <summary>
        /// Called if the numeric up down control for window width values has been clicked.
        /// </summary>
        private void OnToolStripNudWidthClick( object sender, EventArgs e )
        {
            Settings.WindowWidth = Convert.Time( toolStripNudWidth.Value + " s" );
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.labelWidth = new System.Windows.Forms.ToolStripLabel();
            this.toolStripNudWidth = new Branelor.FormsTools.ToolStripNumericUpDown();
            this.labelWidthUnit = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.labelUpdateInterval = new System.Windows.Forms.ToolStripLabel();
            this.toolStripNudUpdate = new Branelor.FormsTools.ToolStripNumericUpDown();
            this.labelUpdateIntervalUnit = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonSettings = new System.Windows.Forms.ToolStripButton();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.toolStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip
            // 
            this.toolStrip.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.labelWidth,
            this.toolStripNudWidth,
            this.labelWidthUnit,
            this.toolStripSeparator1,
            this.labelUpdateInterval,
            this.toolStripNudUpdate,
            this.labelUpdateIntervalUnit,
            this.toolStripSeparator2,
            this.toolStripButtonSettings});
            this.toolStrip.Location = new System.Drawing.Point(0, 273);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(315, 26);
            this.toolStrip.TabIndex = 1;
            this.toolStrip.Text = "toolStrip";
            // 
            // labelWidth
            // 
            this.labelWidth.Name = "labelWidth";
            this.labelWidth.Size = new System.Drawing.Size(42, 23);
            this.labelWidth.Text = "Width:";
            // 
            // toolStripNudWidth
            // 
            this.toolStripNudWidth.Name = "toolStripNudWidth";
            this.toolStripNudWidth.Size = new System.Drawing.Size(41, 23);
            this.toolStripNudWidth.Text = "10";
            this.toolStripNudWidth.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.toolStripNudWidth.Click += new System.EventHandler(this.OnToolStripNudWidthClick);
            // 
            // labelWidthUnit
            // 
            this.labelWidthUnit.Name = "labelWidthUnit";
            this.labelWidthUnit.Size = new System.Drawing.Size(12, 23);
            this.labelWidthUnit.Text = "s";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 26);
            // 
            // labelUpdateInterval
            // 
            this.labelUpdateInterval.Name = "labelUpdateInterval";
            this.labelUpdateInterval.Size = new System.Drawing.Size(90, 23);
            this.labelUpdateInterval.Text = "Update Interval:";
            // 
            // toolStripNudUpdate
            // 
            this.toolStripNudUpdate.Name = "toolStripNudUpdate";
            this.toolStripNudUpdate.Size = new System.Drawing.Size(41, 23);
            this.toolStripNudUpdate.Text = "1";
            this.toolStripNudUpdate.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.toolStripNudUpdate.Click += new System.EventHandler(this.OnToolStripNudUpdateClick);
            // 
            // labelUpdateIntervalUnit
            // 
            this.labelUpdateIntervalUnit.Name = "labelUpdateIntervalUnit";
            this.labelUpdateIntervalUnit.Size = new System.Drawing.Size(12, 23);
            this.labelUpdateIntervalUnit.Text = "s";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 26);
            // 
            // toolStripButtonSettings
            // 
            this.toolStripButtonSettings.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSettings.Image = global::Branelor.Multiwell.GUI.Properties.Resources.gear;
            this.toolStripButtonSettings.ImageTransparentColor = System.Drawing.Color.White;
            this.toolStripButtonSettings.Name = "toolStripButtonSettings";
            this.toolStripButtonSettings.Size = new System.Drawing.Size(23, 23);
            this.toolStripButtonSettings.Text = "Settings";
            this.toolStripButtonSettings.ToolTipText = "Settings";
            this.toolStripButtonSettings.Click += new System.EventHandler(this.OnToolStripButtonSettingsClick);
            // 
            // pictureBox
            // 
            this.pictureBox.Location = new System.Drawing.Point(0, 0);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(312, 271);
            this.pictureBox.TabIndex = 0;
            this.pictureBox.TabStop = false;
            // 
            // MapDisplay
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.toolStrip);
            this.Controls.Add(this.pictureBox);
            this.Name = "MapDisplay";
            this.Size = new System.Drawing.Size(315, 299);
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
