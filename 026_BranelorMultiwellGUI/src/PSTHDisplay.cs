/*
 * Shows one peri-stimulus time histogram (PSTH) plot for each electrode of the selected well, laid
 * out on the well's electrode grid, and offers CSV or image export of the whole grid. A
 * PSTHDisplaySettings object raises change events that the handlers here copy into every plot's
 * own settings. Data calls (timestamps, histograms, trigger times, trace starts) are passed to the
 * plot for that channel and are ignored for channels without a plot. The plot dictionary is
 * guarded by one lock. Calls that change controls are marshalled to the UI thread first. The
 * toolbar spinners show seconds or milliseconds, while the settings hold values that are scaled by
 * 1,000,000 or 1,000 on the way in and out.
 */
namespace Branelor.Multiwell.GUI
{
   using System;
   using System.Collections.Generic;
   using System.ComponentModel;
   using System.Drawing;
   using System.IO;
   using System.Linq;
   using System.Text;
   using System.Windows.Forms;
   using Branelor.Multiwell.GUI.Utils;
   using Branelor.Multiwell.Settings.Displays;
   using Branelor.NeuroTools;
   using GalmeNex;

   public class PSTHDisplay : UserControl
   {
      /// <summary>
      /// Guards psthPlots, because data calls can come from threads other than the UI thread that
      /// adds and removes plots.
      /// </summary>
      private readonly object psthLock = new object( );
      /// <summary>
      /// Plots keyed by channel ID. A channel has an entry only if it belongs to the well selected
      /// in Settings.WellID.
      /// </summary>
      private readonly Dictionary<int, PSTHPlot> psthPlots = new Dictionary<int, PSTHPlot>( );

      /// <summary>
      /// Wires every settings change event to its handler. It then raises the spinner minimums
      /// above the designer's zero, so the duration can't go below 1 s and pre/post trigger can't
      /// go below 10 ms.
      /// </summary>
      public PSTHDisplay( )
      {
         this.InitializeComponent( );

         this.Name = nameof( PSTHDisplay );

         this.Settings = new PSTHDisplaySettings( );
         this.Settings.EvtColorChanged += this.OnColorChanged;
         this.Settings.EvtPlateChanged += this.OnPlateChanged;
         this.Settings.EvtReset += this.OnSettingsReset;
         this.Settings.EvtBinWidthChanged += this.OnBinWidthChanged;
         this.Settings.EvtXAxisChanged += this.OnXAxisChanged;
         this.Settings.EvtDisplayModeChanged += this.OnDisplayModeChanged;
         this.Settings.EvtMaxBarsChanged += this.OnMaxBarsChanged;
         this.Settings.EvtIntervalChanged += this.OnIntervalChanged;
         this.Settings.EvtDurationChanged += this.OnDurationChanged;
         this.Settings.EvtMaxNumberTracesChanged += this.OnMaxNumberTracesChanged;

         this.toolStripNudDuration.NumericUpDownControl.Minimum = 1;
         this.toolStripNudPre.NumericUpDownControl.Minimum = 10;
         this.toolStripNudPost.NumericUpDownControl.Minimum = 10;
      }

      public PSTHDisplaySettings Settings { get; }

      /// <summary>
      /// Largest X-axis maximum among the plots. With no plots it falls back to Settings.Duration,
      /// so callers still get a usable span before any channel is added.
      /// </summary>
      public long XAxisMaximum
      {
         get
         {
            lock ( this.psthLock )
            {
               if ( this.psthPlots.Count == 0 )
                  return this.Settings.Duration;
               return this.psthPlots.Values.Select( psth => psth.XAxisMaximum ).Max( );
            }
         }
      }


      public void Initialize( )
      {
         lock ( this.psthLock )
         {
            foreach ( var plot in this.psthPlots.Values )
               plot.Initialize( );
         }
      }


      /// <summary>
      /// Creates the plot for a channel, but only when the channel's well is the selected well.
      /// Other channels return without any change. The new plot gets a copy of the current display
      /// settings and is placed in the table cell given by the electrode's grid location. A second
      /// call for the same ID replaces the dictionary entry.
      /// </summary>
      public void AddPSTHPlot( int chID )
      {
         if ( this.InvokeRequired )
         {
            this.Invoke( new DelegatePlot( this.AddPSTHPlot ), new object[] { chID } );
            return;
         }

         lock ( this.psthLock )
         {
            if ( this.Settings.Plate.GetWell( chID ).ID != this.Settings.WellID )
               return;

            var plot = new PSTHPlot( chID );
            plot.Settings.SelectedChannel = chID;
            plot.Settings.HistogramBinWidth = this.Settings.HistogramBinWidth;
            plot.Settings.HistogramBorderColor = this.Settings.HistogramBorderColor;
            plot.Settings.HistogramFaceColor = this.Settings.HistogramFaceColor;
            plot.Settings.RasterColor = this.Settings.RasterColor;
            plot.Settings.PreTrigger = this.Settings.PreTrigger;
            plot.Settings.PostTrigger = this.Settings.PostTrigger;
            plot.Settings.ColorLineColor = this.Settings.ColorLineColor;
            plot.Settings.ValidLineColor = this.Settings.ValidLineColor;
            plot.Settings.MaxNumberOfTraces = this.Settings.MaxNumberOfTraces;

            plot.Initialize( );

            this.psthPlots[chID] = plot;
            var electrodeInfo = this.Settings.Plate.GetElectrode( chID );
            this.tableLayoutPanel.Controls.Add( plot, electrodeInfo.GridLocation.X, electrodeInfo.GridLocation.Y );
         }
      }


      /// <summary>
      /// Detaches the plot from the table, disposes it and drops it from the dictionary. An unknown
      /// channel ID does nothing.
      /// </summary>
      private void RemovePSTHPlot( int chID )
      {
         if ( this.InvokeRequired )
         {
            this.Invoke( new DelegatePlot( this.RemovePSTHPlot ), new object[] { chID } );
            return;
         }

         lock ( this.psthLock )
         {
            if ( this.psthPlots.ContainsKey( chID ) )
            {
               this.tableLayoutPanel.Controls.Remove( this.psthPlots[chID] );
               this.psthPlots[chID].Dispose( );
               this.psthPlots.Remove( chID );
            }
         }
      }

      /// <summary>
      /// Copies the keys under the lock and removes the plots afterwards, so the dictionary is
      /// never changed while it is being enumerated. Each removal takes the lock again by itself.
      /// </summary>
      private void RemoveAllPSTHPlots( )
      {
         List<int> keysToRemove;
         lock ( this.psthLock )
         {
            keysToRemove = this.psthPlots.Keys.ToList( );
         }
         foreach ( var chID in keysToRemove )
         {
            this.RemovePSTHPlot( chID );
         }
      }

      /// <summary>
      /// Starts a new trace at the same start time on every plot.
      /// </summary>
      public void StartNewTrace( long startTime )
      {
         lock ( this.psthLock )
         {
            foreach ( var plot in this.psthPlots.Values )
               plot.StartNewTrace( startTime );
         }
      }


      /// <summary>
      /// Starts a new trace for a single channel. It is ignored if that channel has no plot.
      /// </summary>
      public void StartNewTrace( int chID, long startTime )
      {
         lock ( this.psthLock )
         {
            if ( this.psthPlots.ContainsKey( chID ) )
               this.psthPlots[chID].StartNewTrace( startTime );
         }
      }


      /// <summary>
      /// Clears every plot's data on the UI thread. The plots themselves are kept.
      /// </summary>
      public void ClearAllData( )
      {
         if ( this.InvokeRequired )
         {
            this.Invoke( new ClearAllDataDelegate( this.ClearAllData ) );
            return;
         }
         lock ( this.psthLock )
         {
            foreach ( var plot in this.psthPlots.Values )
               plot.Clear( );
         }
      }


      /// <summary>
      /// Switches the display mode back to Continuous, then clears all plot data.
      /// </summary>
      public void Reset( )
      {
         this.Settings.DisplayMode = PSTHPlotSettings.enDisplayMode.Continuous;
         this.ClearAllData( );
      }


      public void AddTimeStamps( int chID, List<long> timeStamps )
      {
         lock ( this.psthLock )
         {
            if ( this.psthPlots.ContainsKey( chID ) )
               this.psthPlots[chID].AddTimeStamps( timeStamps );
         }
      }


      /// <summary>
      /// After the channel's histogram is replaced, the Y-axis maximum of all plots is recomputed,
      /// so every electrode is drawn on the same vertical scale.
      /// </summary>
      public void SetHistogram( int chID, PSTH histogram )
      {
         lock ( this.psthLock )
         {
            if ( this.psthPlots.ContainsKey( chID ) )
            {
               this.psthPlots[chID].SetHistogram( histogram );
               this.SetYAxisMaximum( );
            }
         }
      }


      /// <summary>
      /// Continuous bins are accepted only in Continuous mode. In Triggered mode they are dropped,
      /// so they can't overwrite the triggered histogram.
      /// </summary>
      public void SetContinuousHistogram( int chID, List<PSTHBin> bins )
      {
         lock ( this.psthLock )
         {
            if ( this.psthPlots.ContainsKey( chID ) && this.Settings.DisplayMode == PSTHPlotSettings.enDisplayMode.Continuous )
               this.psthPlots[chID].SetContinuousBins( bins );
         }
      }


      /// <summary>
      /// Off the UI thread this only posts itself with BeginInvoke and returns at once, so the
      /// caller's lock is not held while it runs. The shared maximum is the largest histogram value
      /// of any plot, or 0 when there are no plots. For example, maxima of 12, 30 and 7 give every
      /// plot a Y maximum of 30.
      /// </summary>
      private void SetYAxisMaximum( )
      {
         if ( this.InvokeRequired )
         {
            this.BeginInvoke( new DelegateSetYAxisMaximum( this.SetYAxisMaximum ) );
            return;
         }

         var yAxisMaximum = this.psthPlots.Select( x => x.Value.GetHistogramMaxValue( ) ).DefaultIfEmpty( 0 ).Max( );
         foreach ( var psth in this.psthPlots.Values )
            psth.YAxisMaximum = yAxisMaximum;
      }


      /// <summary>
      /// Passes trigger timestamps to the channel's plot, if one exists.
      /// </summary>
      public void SetTriggerTimeStamps( int chID, List<long> triggerTimeStamps )
      {
         lock ( this.psthLock )
         {
            if ( this.psthPlots.ContainsKey( chID ) )
               this.psthPlots[chID].SetTriggerTimeStamps( triggerTimeStamps );
         }
      }


      /// <summary>
      /// A reset rebuilds the grid the same way a plate change does. It then shows the reset
      /// duration in seconds, for example 10,000,000 × 0.000001 = 10.
      /// </summary>
      private void OnSettingsReset( object sender, PSTHDisplaySettings.ResetEventArgs e )
      {
         if ( this.InvokeRequired )
         {
            this.Invoke( new DelegatePlateChanged( this.OnSettingsReset ), sender, e );
            return;
         }

         this.OnPlateChanged( sender, e );

         this.SetNudValueSafe( this.toolStripNudDuration, (decimal)( e.Settings.Duration * 0.000001 ) );
      }


      /// <summary>
      /// Removes all plots and, if the plate layout is defined and contains the selected well,
      /// resizes the table to the well's electrode grid. Plots are not recreated here; they return
      /// through later AddPSTHPlot calls. An undefined layout or an unknown well leaves the table
      /// empty.
      /// </summary>
      private void OnPlateChanged( object sender, PSTHDisplaySettings.ResetEventArgs e )
      {
         if ( this.InvokeRequired )
         {
            this.Invoke( new DelegatePlateChanged( this.OnPlateChanged ), sender, e );
            return;
         }

         this.RemoveAllPSTHPlots( );
         if ( this.Settings.Plate.PlateLayout != InfoPlate.enPlateLayout.Undefined &&
              this.Settings.Plate.Wells.ContainsKey( this.Settings.WellID ) )
         {
            var well = this.Settings.Plate.Wells[this.Settings.WellID];

            // Layout is suspended so that the column and row changes are applied in one pass.
            this.tableLayoutPanel.SuspendLayout( );
            this.tableLayoutPanel.ColumnCount = well.ElectrodeGridColumns;
            this.tableLayoutPanel.RowCount = well.ElectrodeGridRows;

            this.tableLayoutPanel.ColumnStyles.Clear( );
            for ( var i = 0; i < this.tableLayoutPanel.ColumnCount; ++i )
            {
               // Gives every column an equal percentage share. For example, 4 columns get 25%
               // each.
               var column = new ColumnStyle( SizeType.Percent, 100.0f / this.tableLayoutPanel.ColumnCount );
               this.tableLayoutPanel.ColumnStyles.Add( column );
            }


            this.tableLayoutPanel.RowStyles.Clear( );
            for ( var i = 0; i < this.tableLayoutPanel.RowCount; ++i )
            {
               var row = new RowStyle( SizeType.Percent, 100.0f / this.tableLayoutPanel.RowCount );
               this.tableLayoutPanel.RowStyles.Add( row );
            }

            this.tableLayoutPanel.ResumeLayout( );
         }
      }


      /// <summary>
      /// Copies the five colour settings into every existing plot.
      /// </summary>
      private void OnColorChanged( object sender, PSTHDisplaySettings.ResetEventArgs e )
      {
         lock ( this.psthLock )
         {
            foreach ( var plot in this.psthPlots.Values )
            {
               plot.Settings.HistogramBorderColor = this.Settings.HistogramBorderColor;
               plot.Settings.HistogramFaceColor = this.Settings.HistogramFaceColor;
               plot.Settings.RasterColor = this.Settings.RasterColor;
               plot.Settings.ColorLineColor = this.Settings.ColorLineColor;
               plot.Settings.ValidLineColor = this.Settings.ValidLineColor;
            }
         }
      }


      /// <summary>
      /// Bin width changes both the plots' histograms and the largest duration and trigger windows
      /// the spinners accept.
      /// </summary>
      private void OnBinWidthChanged( object sender, PSTHDisplaySettings.ResetEventArgs e )
      {
         lock ( this.psthLock )
         {
            foreach ( var plot in this.psthPlots.Values )
               plot.Settings.HistogramBinWidth = this.Settings.HistogramBinWidth;
         }

         this.AdjustNudToBinWidth( this.toolStripNudDuration, "s" );
         this.AdjustNudToBinWidth( this.toolStripNudPre, "ms" );
         this.AdjustNudToBinWidth( this.toolStripNudPost, "ms" );
      }

      /// <summary>
      /// Sets the spinner maximum to bin width × maximum bar count, converted to the spinner's unit
      /// and rounded down. "s" scales by 0.000001, "ms" by 0.001, and any other unit leaves the
      /// value unscaled. For example, a bin width of 100,000 with 100 bars gives 10 for seconds and
      /// 10,000 for milliseconds.
      /// </summary>
      private void AdjustNudToBinWidth( Branelor.FormsTools.ToolStripNumericUpDown nud, string unit )
      {
         var scaleFactor = 1.0M;
         if ( unit == "s" )
            scaleFactor = 0.000001M;
         else if ( unit == "ms" )
            scaleFactor = 0.001M;
         nud.NumericUpDownControl.Maximum =
            Math.Floor( ( (decimal)this.Settings.HistogramBinWidth * scaleFactor ) *
                        (decimal)this.Settings.MaxNumberOfBars );
      }

      /// <summary>
      /// Converts the spinner's seconds back to the settings scale. For example, 10 becomes
      /// 10,000,000.
      /// </summary>
      private void OnToolStripNudDurationValueChanged( object sender, EventArgs e )
      {
         this.Settings.Duration = (long)( this.toolStripNudDuration.Value * 1000000 );
      }


      /// <summary>
      /// Applies the settings' X-axis range to every plot.
      /// </summary>
      private void OnXAxisChanged( object sender, PSTHDisplaySettings.ResetEventArgs e )
      {
         lock ( this.psthLock )
         {
            foreach ( var plot in this.psthPlots.Values )
               plot.SetXAxis( this.Settings.XAxisMinimum, this.Settings.XAxisMaximum );
         }
      }


      /// <summary>
      /// Shows the toolbar items for the new mode and loads the pre/post spinners, rounded down to
      /// milliseconds. It then reconfigures every plot. Continuous mode uses a rolling span taken
      /// from the duration spinner and an automatic Y maximum. Triggered mode uses a fixed window
      /// from -PreTrigger to PostTrigger and a Y maximum set from outside through SetYAxisMaximum.
      /// </summary>
      private void OnDisplayModeChanged( object sender, PSTHDisplaySettings.ResetEventArgs e )
      {
         if ( this.InvokeRequired )
         {
            this.Invoke( new DelegateResetEvent( this.OnDisplayModeChanged ), sender, e );
            return;
         }

         this.ToggleToolStripVisibility( this.Settings.DisplayMode == PSTHPlotSettings.enDisplayMode.Continuous );
         this.SetNudValueSafe( this.toolStripNudPre, (decimal)Math.Floor( this.Settings.PreTrigger * 0.001 ) );
         this.SetNudValueSafe( this.toolStripNudPost, (decimal)Math.Floor( this.Settings.PostTrigger * 0.001 ) );

         lock ( this.psthLock )
         {
            foreach ( var plot in this.psthPlots.Values )
            {
               plot.Settings.DisplayMode = this.Settings.DisplayMode;
               if ( this.Settings.DisplayMode == PSTHPlotSettings.enDisplayMode.Continuous )
               {
                  plot.SetXAxisSpan( (long)( this.toolStripNudDuration.NumericUpDownControl.Value * 1000000 ) );
                  plot.EnableYAxisAutomaticMaximum( true );
               }
               else
               {
                  plot.SetXAxis( -this.Settings.PreTrigger, this.Settings.PostTrigger );
                  plot.EnableYAxisAutomaticMaximum( false );
               }
            }
         }
      }

      /// <summary>
      /// Shows the duration controls in Continuous mode, or the pre/post trigger controls
      /// otherwise. The two groups are never visible together.
      /// </summary>
      private void ToggleToolStripVisibility( bool continuousVisible )
      {
         if ( this.InvokeRequired )
         {
            this.BeginInvoke( new DelegateToggle( this.ToggleToolStripVisibility ), continuousVisible );
            return;
         }

         this.toolStripLabelDuration.Visible = continuousVisible;
         this.toolStripLabelDurationUnit.Visible = continuousVisible;
         this.toolStripNudDuration.Visible = continuousVisible;

         this.toolStripLabelPostTrigger.Visible = !continuousVisible;
         this.toolStripLabelPostUnit.Visible = !continuousVisible;
         this.toolStripLabelPreTrigger.Visible = !continuousVisible;
         this.toolStripLabelPreUnit.Visible = !continuousVisible;
         this.toolStripNudPost.Visible = !continuousVisible;
         this.toolStripNudPre.Visible = !continuousVisible;
      }

      /// <summary>
      /// Only in Triggered mode, stores the pre-trigger spinner as a negative X minimum. For
      /// example, 100 ms gives -100,000.
      /// </summary>
      private void OnToolStripNudPreValueChanged( object sender, EventArgs e )
      {
         if ( this.Settings.DisplayMode == PSTHPlotSettings.enDisplayMode.Triggered )
            this.Settings.XAxisMinimum = -1 * (long)this.toolStripNudPre.Value * 1000;
      }

      /// <summary>
      /// Only in Triggered mode, stores the post-trigger spinner as the X maximum. For example, 100
      /// ms gives 100,000.
      /// </summary>
      private void OnToolStripNudPostValueChanged( object sender, EventArgs e )
      {
         if ( this.Settings.DisplayMode == PSTHPlotSettings.enDisplayMode.Triggered )
            this.Settings.XAxisMaximum = (long)this.toolStripNudPost.Value * 1000;
      }

      /// <summary>
      /// A new maximum bar count changes the largest duration and trigger windows, so all three
      /// spinner maxima are recomputed.
      /// </summary>
      private void OnMaxBarsChanged( object sender, PSTHDisplaySettings.ResetEventArgs e )
      {
         this.AdjustNudToBinWidth( this.toolStripNudDuration, "s" );
         this.AdjustNudToBinWidth( this.toolStripNudPre, "ms" );
         this.AdjustNudToBinWidth( this.toolStripNudPost, "ms" );
      }

      /// <summary>
      /// Copies the trace limit from the event's settings object into every plot.
      /// </summary>
      private void OnMaxNumberTracesChanged( object sender, PSTHDisplaySettings.ResetEventArgs e )
      {
         foreach ( var kv in this.psthPlots )
            kv.Value.Settings.MaxNumberOfTraces = e.Settings.MaxNumberOfTraces;
      }


      /// <summary>
      /// Copies the pre/post trigger values into every plot. The spinners are then loaded with
      /// those values in milliseconds, clamped into their current range. For example, a PreTrigger
      /// of 5,000 gives 5, which is raised to the minimum of 10.
      /// </summary>
      private void OnIntervalChanged( object sender, PSTHDisplaySettings.ResetEventArgs e )
      {
         if ( this.InvokeRequired )
         {
            this.BeginInvoke( new DelegateIntervalChanged( this.OnIntervalChanged ), sender, e );
            return;
         }

         lock ( this.psthLock )
         {
            foreach ( var plot in this.psthPlots.Values )
            {
               plot.Settings.PreTrigger = this.Settings.PreTrigger;
               plot.Settings.PostTrigger = this.Settings.PostTrigger;
            }
         }

         // The clamp keeps the value inside the spinner's Minimum and Maximum before it is
         // assigned.
         var nudPreValue = Math.Min( this.toolStripNudPre.NumericUpDownControl.Maximum, Math.Max( this.toolStripNudPre.NumericUpDownControl.Minimum, (decimal)Math.Floor( this.Settings.PreTrigger * 0.001 ) ) );
         this.SetNudValueSafe( this.toolStripNudPre, nudPreValue );

         var nudPostValue = Math.Min( this.toolStripNudPost.NumericUpDownControl.Maximum, Math.Max( this.toolStripNudPost.NumericUpDownControl.Minimum, (decimal)Math.Floor( this.Settings.PostTrigger * 0.001 ) ) );
         this.SetNudValueSafe( this.toolStripNudPost, nudPostValue );
      }

      /// <summary>
      /// Writes the value to both the inner NumericUpDown and the tool strip wrapper.
      /// </summary>
      private void SetNudValueSafe( Branelor.FormsTools.ToolStripNumericUpDown nud, decimal value )
      {
         nud.NumericUpDownControl.SafeSetValue( value );
         nud.Value = value;
      }

      /// <summary>
      /// Applies the new duration as the X-axis span of every plot.
      /// </summary>
      private void OnDurationChanged( object sender, PSTHDisplaySettings.ResetEventArgs e )
      {
         lock ( this.psthLock )
         {
            foreach ( var plot in this.psthPlots.Values )
               plot.SetXAxisSpan( this.Settings.Duration );
         }
      }


      /// <summary>
      /// Does nothing when no plot exists. Otherwise it asks for a file name and uses the 1-based
      /// filter index to choose between CSV and the three image formats. Any failure while writing
      /// shows a message box instead of propagating.
      /// </summary>
      private void OnToolStripButtonExportClick( object sender, EventArgs e )
      {
         if ( this.psthPlots.Count == 0 )
            return;

         using ( var sfd = new SaveFileDialog( ) )
         {
            var sFilter = "Data (*.csv)|*.csv";
            sFilter += "|Image (*.bmp)|*.bmp";
            sFilter += "|Image (*.jpg)|*.jpg";
            sFilter += "|Image (*.png)|*.png";
            sfd.Filter = sFilter;

            if ( sfd.ShowDialog( this ) != DialogResult.OK || String.IsNullOrEmpty( sfd.FileName ) )
               return;

            // A snapshot bitmap is created for every choice. For CSV (index 1) it stays blank and
            // is only disposed.
            using ( var bitmap = this.MakeSnapshot( sfd.FilterIndex ) )
            {
               try
               {
                  switch ( sfd.FilterIndex )
                  {
                     case 2:
                        bitmap.Save( sfd.FileName, System.Drawing.Imaging.ImageFormat.Bmp );
                        break;
                     case 3:
                        bitmap.Save( sfd.FileName, System.Drawing.Imaging.ImageFormat.Jpeg );
                        break;
                     case 4:
                        bitmap.Save( sfd.FileName, System.Drawing.Imaging.ImageFormat.Png );
                        break;
                     case 1:
                        this.ExportToCsvFile( sfd.FileName );
                        break;
                  }
               } catch ( Exception )
               {
                  MessageBox.Show( "An error occurred while writing the file. Please make sure that the file is accessible and not already open.", "Error writing file" );
               }
            }
         }
      }

      /// <summary>
      /// Writes a well label line and a header with four columns per electrode. It then writes one
      /// row per bin of whichever plot has the most bins. Each row starts with that plot's bin
      /// description, and the electrodes' data follows in the same dictionary order as the header.
      /// The well label comes from the first plot's channel, which is valid because every plot
      /// belongs to the selected well.
      /// </summary>
      private void ExportToCsvFile( string fileName )
      {
         using ( var sw = new StreamWriter( fileName, false, Encoding.UTF8 ) )
         {
            // Write well label in csv file
            sw.Write( "Well " + this.Settings.Plate.GetWell( this.psthPlots.Keys.First( ) ).Label + "\n" );

            // Write Header
            var csvString = "Bin Index, Bin Start [µs], Bin End [µs], Bin Width [µs]";

            foreach ( var kv in this.psthPlots )
            {
               csvString += ", ";
               var electrodeLabel = "El. " + this.Settings.Plate.GetElectrode( kv.Key ).Label + " ";
               csvString += electrodeLabel + "Trace Count, ";
               csvString += electrodeLabel + "Total Spike Count, ";
               csvString += electrodeLabel + "Mean Spike Count, ";
               csvString += electrodeLabel + "Spikes Per Second";
            }
            csvString += "\n";
            sw.Write( csvString );

            // Write data
            if ( this.psthPlots.Count > 0 )
            {
               // Starts from the first plot's bins and switches to any plot with more, so no bin
               // is lost when plots have different bin counts.
               var firstPlot = this.psthPlots.Values.First( );
               var longestBinDict = firstPlot.GetBinInfo( );
               var dataDict = new Dictionary<int, Dictionary<int, string>>( );

               foreach ( var plot in this.psthPlots.Values )
               {
                  var currentBinDict = plot.GetBinInfo( );
                  if ( currentBinDict.Count > longestBinDict.Count )
                     longestBinDict = currentBinDict;
                  dataDict[plot.ID] = plot.GetData( );
               }

               foreach ( var kv in longestBinDict )
               {
                  var rowData = kv.Value;
                  foreach ( var dataKv in dataDict )
                  {
                     // Each plot's data string for this bin index is appended to the row, or four
                     // empty columns if the plot has no bin at this index.
                     string binData;
                     // The ", " prefix and the ", , , " filler together make four empty fields,
                     // which keeps the columns aligned with the header.
                     rowData += ", " + ( dataKv.Value.TryGetValue( kv.Key, out binData ) ? binData : ", , , " );
                  }
                  rowData += "\n";
                  sw.Write( rowData );
               }
            }
            sw.Flush( );
            sw.Close( );
         }
      }


      /// <summary>
      /// Renders the whole table at its current size. For image formats it then paints each plot's
      /// histogram bitmap over it, at the plot's location plus the histogram's offset inside the
      /// plot. For index 1 the bitmap is returned unpainted.
      /// </summary>
      private Bitmap MakeSnapshot( int filterIndex )
      {
         var bitmap = new Bitmap( this.tableLayoutPanel.Width, this.tableLayoutPanel.Height );
         if ( filterIndex > 1 )
         {
            this.tableLayoutPanel.DrawToBitmap( bitmap, new Rectangle( 0, 0, bitmap.Width, bitmap.Height ) );

            using ( var bitmapGraphics = Graphics.FromImage( bitmap ) )
            {
               foreach ( var plot in this.psthPlots.Values )
               using ( var plotBmp = plot.GetHistogramBitmap( ) )
               {
                  var plotLocation = plot.Location;
                  plotLocation.X += plot.GetHistogramLocation( ).X;
                  plotLocation.Y += plot.GetHistogramLocation( ).Y;
                  bitmapGraphics.DrawImage( plotBmp,
                                            new Rectangle( plotLocation.X, plotLocation.Y, plotBmp.Width, plotBmp.Height ),
                                            new Rectangle( 0, 0, plotBmp.Width, plotBmp.Height ),
                                            GraphicsUnit.Pixel );
               }
            }
         }
         return bitmap;
      }


      /// <summary>
      /// Disposes the designer container when one exists, then lets the base control dispose its
      /// child controls.
      /// </summary>
      protected override void Dispose( bool disposing )
      {
         if ( disposing && this.components != null )
            this.components.Dispose( );
         base.Dispose( disposing );
      }


      /// <summary>
      /// Delegate types with the same signatures as the methods they wrap, so those methods can be
      /// passed to Invoke and BeginInvoke to run on the UI thread.
      /// </summary>
      private delegate void ClearAllDataDelegate( );
      private delegate void DelegateIntervalChanged( object sender, PSTHDisplaySettings.ResetEventArgs e );
      private delegate void DelegatePlateChanged( object sender, PSTHDisplaySettings.ResetEventArgs e );
      private delegate void DelegatePlot( int chID );
      private delegate void DelegateResetEvent( object sender, PSTHDisplaySettings.ResetEventArgs e );
      private delegate void DelegateSetYAxisMaximum( );
      private delegate void DelegateToggle( bool visible );

      /// <summary>
      /// Builds the default layout: a 2×2 table filling the control and a tool strip docked at the
      /// bottom. The duration controls start visible and the pre/post trigger controls start
      /// hidden, which matches the Continuous layout.
      /// </summary>
      private void InitializeComponent( )
      {
         this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
         this.toolStrip = new System.Windows.Forms.ToolStrip();
         this.toolStripLabelDuration = new System.Windows.Forms.ToolStripLabel();
         this.toolStripNudDuration = new Branelor.FormsTools.ToolStripNumericUpDown();
         this.toolStripLabelDurationUnit = new System.Windows.Forms.ToolStripLabel();
         this.toolStripLabelPreTrigger = new System.Windows.Forms.ToolStripLabel();
         this.toolStripNudPre = new Branelor.FormsTools.ToolStripNumericUpDown();
         this.toolStripLabelPreUnit = new System.Windows.Forms.ToolStripLabel();
         this.toolStripLabelPostTrigger = new System.Windows.Forms.ToolStripLabel();
         this.toolStripNudPost = new Branelor.FormsTools.ToolStripNumericUpDown();
         this.toolStripLabelPostUnit = new System.Windows.Forms.ToolStripLabel();
         this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
         this.toolStripButtonExport = new System.Windows.Forms.ToolStripButton();
         this.toolStrip.SuspendLayout();
         this.SuspendLayout();
         // 
         // tableLayoutPanel
         // 
         this.tableLayoutPanel.ColumnCount = 2;
         this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50.0F));
         this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50.0F));
         this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
         this.tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
         this.tableLayoutPanel.Name = "tableLayoutPanel";
         this.tableLayoutPanel.RowCount = 2;
         this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50.0F));
         this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50.0F));
         this.tableLayoutPanel.Size = new System.Drawing.Size(526, 258);
         this.tableLayoutPanel.TabIndex = 0;
         // 
         // toolStrip
         // 
         this.toolStrip.Dock = System.Windows.Forms.DockStyle.Bottom;
         this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabelDuration,
            this.toolStripNudDuration,
            this.toolStripLabelDurationUnit,
            this.toolStripLabelPreTrigger,
            this.toolStripNudPre,
            this.toolStripLabelPreUnit,
            this.toolStripLabelPostTrigger,
            this.toolStripNudPost,
            this.toolStripLabelPostUnit,
            this.toolStripSeparator1,
            this.toolStripButtonExport});
         this.toolStrip.Location = new System.Drawing.Point(0, 258);
         this.toolStrip.Name = "toolStrip";
         this.toolStrip.Size = new System.Drawing.Size(526, 31);
         this.toolStrip.TabIndex = 1;
         this.toolStrip.Text = "toolStrip";
         // 
         // toolStripLabelDuration
         // 
         this.toolStripLabelDuration.Name = "toolStripLabelDuration";
         this.toolStripLabelDuration.Size = new System.Drawing.Size(56, 28);
         this.toolStripLabelDuration.Text = "Duration:";
         // 
         // toolStripNudDuration
         // 
         this.toolStripNudDuration.AutoSize = false;
         this.toolStripNudDuration.DecimalPlaces = 0;
         this.toolStripNudDuration.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
         this.toolStripNudDuration.Margin = new System.Windows.Forms.Padding(5, 1, 0, 2);
         this.toolStripNudDuration.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
         this.toolStripNudDuration.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
         this.toolStripNudDuration.Name = "toolStripNudDuration";
         this.toolStripNudDuration.Size = new System.Drawing.Size(60, 20);
         this.toolStripNudDuration.Text = "10";
         this.toolStripNudDuration.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
         this.toolStripNudDuration.ValueChanged += new System.EventHandler(this.OnToolStripNudDurationValueChanged);
         // 
         // toolStripLabelDurationUnit
         // 
         this.toolStripLabelDurationUnit.Name = "toolStripLabelDurationUnit";
         this.toolStripLabelDurationUnit.Size = new System.Drawing.Size(12, 28);
         this.toolStripLabelDurationUnit.Text = "s";
         // 
         // toolStripLabelPreTrigger
         // 
         this.toolStripLabelPreTrigger.Name = "toolStripLabelPreTrigger";
         this.toolStripLabelPreTrigger.Size = new System.Drawing.Size(68, 28);
         this.toolStripLabelPreTrigger.Text = "Pre Trigger:";
         this.toolStripLabelPreTrigger.Visible = false;
         // 
         // toolStripNudPre
         // 
         this.toolStripNudPre.AutoSize = false;
         this.toolStripNudPre.DecimalPlaces = 0;
         this.toolStripNudPre.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
         this.toolStripNudPre.Margin = new System.Windows.Forms.Padding(5, 1, 0, 2);
         this.toolStripNudPre.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
         this.toolStripNudPre.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
         this.toolStripNudPre.Name = "toolStripNudPre";
         this.toolStripNudPre.Size = new System.Drawing.Size(60, 20);
         this.toolStripNudPre.Text = "100";
         this.toolStripNudPre.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
         this.toolStripNudPre.Visible = false;
         this.toolStripNudPre.ValueChanged += new System.EventHandler(this.OnToolStripNudPreValueChanged);
         // 
         // toolStripLabelPreUnit
         // 
         this.toolStripLabelPreUnit.Name = "toolStripLabelPreUnit";
         this.toolStripLabelPreUnit.Size = new System.Drawing.Size(23, 28);
         this.toolStripLabelPreUnit.Text = "ms";
         this.toolStripLabelPreUnit.Visible = false;
         // 
         // toolStripLabelPostTrigger
         // 
         this.toolStripLabelPostTrigger.Margin = new System.Windows.Forms.Padding(5, 1, 0, 2);
         this.toolStripLabelPostTrigger.Name = "toolStripLabelPostTrigger";
         this.toolStripLabelPostTrigger.Size = new System.Drawing.Size(74, 28);
         this.toolStripLabelPostTrigger.Text = "Post Trigger:";
         this.toolStripLabelPostTrigger.Visible = false;
         // 
         // toolStripNudPost
         // 
         this.toolStripNudPost.AutoSize = false;
         this.toolStripNudPost.DecimalPlaces = 0;
         this.toolStripNudPost.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
         this.toolStripNudPost.Margin = new System.Windows.Forms.Padding(5, 1, 0, 2);
         this.toolStripNudPost.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
         this.toolStripNudPost.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
         this.toolStripNudPost.Name = "toolStripNudPost";
         this.toolStripNudPost.Size = new System.Drawing.Size(60, 23);
         this.toolStripNudPost.Text = "100";
         this.toolStripNudPost.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
         this.toolStripNudPost.Visible = false;
         this.toolStripNudPost.ValueChanged += new System.EventHandler(this.OnToolStripNudPostValueChanged);
         // 
         // toolStripLabelPostUnit
         // 
         this.toolStripLabelPostUnit.Name = "toolStripLabelPostUnit";
         this.toolStripLabelPostUnit.Size = new System.Drawing.Size(23, 28);
         this.toolStripLabelPostUnit.Text = "ms";
         this.toolStripLabelPostUnit.Visible = false;
         // 
         // toolStripSeparator1
         // 
         this.toolStripSeparator1.Name = "toolStripSeparator1";
         this.toolStripSeparator1.Size = new System.Drawing.Size(6, 31);
         // 
         // toolStripButtonExport
         // 
         this.toolStripButtonExport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
         this.toolStripButtonExport.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Export;
         this.toolStripButtonExport.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
         this.toolStripButtonExport.ImageTransparentColor = System.Drawing.Color.Magenta;
         this.toolStripButtonExport.Name = "toolStripButtonExport";
         this.toolStripButtonExport.Size = new System.Drawing.Size(28, 28);
         this.toolStripButtonExport.Text = "Export";
         this.toolStripButtonExport.Click += new System.EventHandler(this.OnToolStripButtonExportClick);
         // 
         // PSTHDisplay
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.Controls.Add(this.tableLayoutPanel);
         this.Controls.Add(this.toolStrip);
         this.Name = "PSTHDisplay";
         this.Size = new System.Drawing.Size(526, 289);
         this.toolStrip.ResumeLayout(false);
         this.toolStrip.PerformLayout();
         this.ResumeLayout(false);
         this.PerformLayout();

      }

      private IContainer components;
      private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
      private System.Windows.Forms.ToolStrip toolStrip;
      private System.Windows.Forms.ToolStripLabel toolStripLabelDuration;
      /// <summary>
      /// Duration spinner, in whole seconds. Its maximum is set by AdjustNudToBinWidth.
      /// </summary>
      private Branelor.FormsTools.ToolStripNumericUpDown toolStripNudDuration;
      private System.Windows.Forms.ToolStripLabel toolStripLabelDurationUnit;
      private System.Windows.Forms.ToolStripLabel toolStripLabelPreTrigger;
      /// <summary>
      /// Pre-trigger spinner, in whole milliseconds. It is read only in Triggered mode.
      /// </summary>
      private Branelor.FormsTools.ToolStripNumericUpDown toolStripNudPre;
      private System.Windows.Forms.ToolStripLabel toolStripLabelPreUnit;
      private System.Windows.Forms.ToolStripLabel toolStripLabelPostTrigger;
      /// <summary>
      /// Post-trigger spinner, in whole milliseconds. It is read only in Triggered mode.
      /// </summary>
      private Branelor.FormsTools.ToolStripNumericUpDown toolStripNudPost;
      private System.Windows.Forms.ToolStripLabel toolStripLabelPostUnit;
      private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
      private System.Windows.Forms.ToolStripButton toolStripButtonExport;
   }
}
