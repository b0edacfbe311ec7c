/*
 * Report sheet options: an enabled flag, the report file and logo, which plots and tables appear
 * and how the dose-response and slope plots are drawn, saved to and loaded from a versioned XML
 * element. Copy and Read both clear the inherited Notify flag while they assign properties, set it
 * back afterwards and then raise EvtReset once with this instance. Read sets version defaults
 * before the child elements, so values in the file override them.
 */
using System;
using System.Xml;
using Branelor.InstrumentBase;
using Branelor.Multiwell.Settings.Displays;


namespace Branelor.Multiwell.Settings
{
    public class ReportSheetSettings : Branelor.InstrumentBase.Settings
    {

        /// <summary>
        /// Carries the settings instance that raised EvtReset.
        /// </summary>
        public class ResetEventArgs : EventArgs
        {
            public ResetEventArgs( ReportSheetSettings settings )
            {
                this.Settings = settings;
            }
            public ReportSheetSettings Settings{ get; }
        }
        public event EventHandler< ResetEventArgs > EvtReset;

        public string FileName { get; set; }
        public bool Enabled { get; set; }

        public bool LogoEnabled { get; set; }

        public string LogoFileName { get; set; }

        public bool ShowTracePlots { get; set; }
        public bool ShowNaPeakPlots { get; set; }
        public bool ShowTDetectionPlots { get; set; }
        public bool ShowResultTables { get; set; }
        

        public readonly string Name = "ReportSheetSettings";
        /// <summary>
        /// Version written to the Version attribute; SetCompatibilitySettings compares the version
        /// read against fixed thresholds.
        /// </summary>
        private const int writeVersion = 5;

        public DoseResponsePlotSettings.enDisplayStyle DoseResponsePlotStyle { get; set; }
        public bool InvertSlopeYAxis { get; set; }

        public bool ShowMinMax { get; set; }

        public bool ShowPSTH { get; set; }

        /// <summary>
        /// Defaults: everything shown, the mean/SEM dose-response style and an inverted slope y
        /// axis. Files older than version 4 load with the axis not inverted.
        /// </summary>
        public ReportSheetSettings()
        {
            FileName = "";

            LogoFileName = "";

            Enabled = true;

            LogoEnabled = true;

            ShowTracePlots = true;
            ShowNaPeakPlots = true;
            ShowTDetectionPlots = true;
            ShowResultTables = true;

            DoseResponsePlotStyle = DoseResponsePlotSettings.enDisplayStyle.MeanSEM;
            InvertSlopeYAxis = true;
            ShowMinMax = true;
            ShowPSTH = true;

}


        /// <summary>
        /// Copies every property that Write saves. Only the properties declared in this class are
        /// copied.
        /// </summary>
        public void Copy(ReportSheetSettings source)
        {
            Notify = false;
            FileName = source.FileName;
            Enabled = source.Enabled;
            LogoEnabled = source.LogoEnabled;
            LogoFileName = source.LogoFileName;
            ShowTracePlots = source.ShowTracePlots;
            ShowNaPeakPlots = source.ShowNaPeakPlots;
            ShowTDetectionPlots = source.ShowTDetectionPlots;
            ShowResultTables = source.ShowResultTables;
            DoseResponsePlotStyle = source.DoseResponsePlotStyle;
            InvertSlopeYAxis = source.InvertSlopeYAxis;
            ShowMinMax = source.ShowMinMax;
            ShowPSTH = source.ShowPSTH;
            Notify = true;

            // Raised after Notify is set back to true, so handlers run with notification on.
            EvtReset?.Invoke( this, new ResetEventArgs( this ) );
        }

        /// <summary>
        /// Elements are written by name and Read matches them by name, so their order in the file
        /// doesn't matter. Enum values are stored as member names.
        /// </summary>
        public void Write( XmlWriter writer )
        {
            writer.WriteStartElement( Name );
            writer.WriteAttributeString( "Version", writeVersion.ToString() );
            writer.WriteElementString( "Enabled", Enabled.ToString() );
            writer.WriteElementString( "FileName", FileName );
            writer.WriteElementString( "LogoEnabled", LogoEnabled.ToString() );
            writer.WriteElementString( "LogoFileName", LogoFileName );
            writer.WriteElementString( "ShowTracePlots", ShowTracePlots.ToString() );
            writer.WriteElementString( "ShowNaPeakPlots", ShowNaPeakPlots.ToString() );
            writer.WriteElementString( "ShowTDetectionPlots", ShowTDetectionPlots.ToString() );
            writer.WriteElementString( "ShowResultTables", ShowResultTables.ToString() );
            writer.WriteElementString( "DoseResponsePlotStyle", DoseResponsePlotStyle.ToString() );
            writer.WriteElementString("InvertSlopeYAxis", InvertSlopeYAxis.ToString() );
            writer.WriteElementString("ShowMinMax", ShowMinMax.ToString());
            writer.WriteElementString("ShowPSTH", ShowPSTH.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Unlike RecorderSettings.Read, this accepts a reader that already sits on the
        /// ReportSheetSettings element, and advances one step only when the reader is elsewhere,
        /// such as just before it.
        /// </summary>
        public void Read( XmlReader reader )
        {
            Notify = false;

            if(reader.Name != Name)
            {
                reader.Read();
                reader.IsStartElement();
            }

            int verOfSettingsRead = 0;

            // A reader that still isn't on the element after that one step throws
            // FieldAccessException, and a missing Version attribute makes int.Parse throw.
            if ( Name == reader.Name )
            {
                verOfSettingsRead = int.Parse( reader.GetAttribute( "Version" ) );
            }
            else
            {
                throw new System.FieldAccessException( "Cannot read ExperimentSettings from settings file." );
            }

            // Must run before the loop: it sets values for options that an older file lacks, and
            // any element present in the file then overwrites them.
            SetCompatibilitySettings(verOfSettingsRead);

            // Reads child elements up to this block's end tag; unknown and empty elements leave
            // properties unchanged.
            while( reader.Read() )
            {
                if( reader.NodeType == XmlNodeType.EndElement && reader.Name == Name )
                {
                  break;
                }
                else if(reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if( "Enabled" == reader.Name )
                    {
                        Enabled = Boolean.Parse( reader.ReadString() );
                    }
                    else if( "FileName" == reader.Name )
                    {
                        FileName = reader.ReadString();
                    }
                    else if( "LogoEnabled" == reader.Name )
                    {
                        LogoEnabled = Boolean.Parse( reader.ReadString() );
                    }
                    else if( "LogoFileName" == reader.Name )
                    {
                        LogoFileName = reader.ReadString();
                    }
                    else if( "ShowNaPeakPlots" == reader.Name )
                    {
                        ShowNaPeakPlots = Boolean.Parse( reader.ReadString() );
                    }
                    else if( "ShowTDetectionPlots" == reader.Name )
                    {
                        ShowTDetectionPlots = Boolean.Parse( reader.ReadString() );
                    }
                    else if( "ShowTracePlots" == reader.Name )
                    {
                        ShowTracePlots = Boolean.Parse( reader.ReadString() );
                    }
                    else if( "ShowResultTables" == reader.Name )
                    {
                        ShowResultTables = Boolean.Parse( reader.ReadString() );
                    }
                    else if( "DoseResponsePlotStyle" == reader.Name )
                    {
                        // Enum.Parse throws for a style name that isn't defined in
                        // DoseResponsePlotSettings.enDisplayStyle.
                        DoseResponsePlotStyle = (DoseResponsePlotSettings.enDisplayStyle)System.Enum.Parse( typeof( DoseResponsePlotSettings.enDisplayStyle ), reader.ReadString() );
                    }
                    else if( "InvertSlopeYAxis" == reader.Name )
                    {
                        InvertSlopeYAxis = Boolean.Parse(reader.ReadString() );
                    }
                    else if ("ShowMinMax" == reader.Name)
                    {
                        ShowMinMax = Boolean.Parse(reader.ReadString());
                    }
                    else if ("ShowPSTH" == reader.Name)
                    {
                        ShowPSTH = Boolean.Parse(reader.ReadString());
                    }
                }
            }

            Notify = true;

            // should be done at GUI level
            EvtReset?.Invoke( this, new ResetEventArgs( this ) );
        }

        /// <summary>
        /// Each test sets a fixed value for an option when the version read is below its threshold.
        /// Example: version 3 sets InvertSlopeYAxis, ShowMinMax and ShowPSTH to false and leaves
        /// the options of the version-2 test as they were. The version 6 test also holds for files
        /// of the current version 5, so ShowPSTH starts false and comes back only from its element.
        /// </summary>
        private void SetCompatibilitySettings(int version)
        {
            if (version < 2)
            {
                ShowNaPeakPlots = true;
                ShowTDetectionPlots = true;
                ShowTracePlots = true;
                ShowResultTables = true;
                DoseResponsePlotStyle = DoseResponsePlotSettings.enDisplayStyle.MeanSEM;
            }
            if (version < 4)
            {
                InvertSlopeYAxis = false;
            }

            if (version < 5)
            {
                ShowMinMax = false;
            }

            if (version < 6)
            {
                ShowPSTH = false;
            }
        }


        }
}
