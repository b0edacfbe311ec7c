/*
 * Bundles the neuro application's analyzer, display, report-sheet, stimulator and LED-stimulator
 * settings into one versioned XML element. Write emits the sections in a fixed order, and Read
 * walks them in that same order. Read loads a section when its LoadConfiguration flag is set, and
 * otherwise skips it if it is the next element. The version attribute decides which stimulator
 * sections the data can contain.
 */
using System;
using System.Xml;

using static GalmeNex.InfoPlate;
using Branelor.Multiwell.Settings.Stimulator;

namespace Branelor.Multiwell.Settings.Neuro
{
    public class NeuroSettings : ApplicationSettings
    {
        public NeuroAnalyzerSettings AnalyzerSettings { get; set; }
        public NeuroDisplaySettings DisplaySettings { get; set; }

        public sealed override StimulatorSettings StimulatorSettings { get; set; }

        public sealed override LedStimulatorSettings LedStimulatorSettings { get; set; }

        //26.06.2014: added ReportSheetSettings
        public sealed override ReportSheetSettings ReportSheetSettings { get; set; }

        public readonly string Name = "NeuroSettings";

        /// <summary>
        /// isAnalyzer is handed to the analyzer settings. Read later takes it back from there when
        /// it reads the stimulator section.
        /// </summary>
        public NeuroSettings(bool isAnalyzer)
        {
            AnalyzerSettings = new NeuroAnalyzerSettings(isAnalyzer);
            DisplaySettings = new NeuroDisplaySettings();
            StimulatorSettings = new StimulatorSettings(MultiwellSettings.enApplication.Neuro);
            ReportSheetSettings = new ReportSheetSettings();
            LedStimulatorSettings = new LedStimulatorSettings();
        }

        /// <summary>
        /// The order here is the order Read expects. Passing false leaves the display section out
        /// entirely.
        /// </summary>
        public override void Write(XmlWriter writer, bool writeDisplaySettings = true)
        {
            writer.WriteStartElement(Name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            AnalyzerSettings.Write(writer);
            if (writeDisplaySettings)
            {
                DisplaySettings.Write(writer);
            }
            ReportSheetSettings.Write(writer);

            StimulatorSettings.Write(writer);
            LedStimulatorSettings.Write(writer);

            writer.WriteEndElement();
        }

        public override void Read(XmlReader reader, LoadConfiguration config, enPlateLayout layout)
        {
            // Read advances to the first node, and IsStartElement moves to content, leaving the
            // reader on the root element so its name and Version can be checked. The bool result
            // is not used.
            reader.Read();
            reader.IsStartElement();

            int version;
            if (Name == reader.Name)
            {
                version = int.Parse(reader.GetAttribute("Version"));
            }
            else
            {
                // Any other root element stops the load with FieldAccessException before any
                // section is touched.
                throw new System.FieldAccessException("Cannot read " + Name + " from settings file.");
            }

            if (config.Analyzer)
            {
                AnalyzerSettings.Read(reader, layout);
            }
            else if (IsNextField(AnalyzerSettings.Name, reader))
            {
                // A disabled section is stepped over only when it is the next element, which keeps
                // the reader aligned for the sections after it.
                reader.Skip();
            }

            if (config.Displays)
            {
                DisplaySettings.Read(reader);
            }
            else if (IsNextField(DisplaySettings.Name, reader))
            {
                reader.Skip();
            }

            if (config.Report)
            {
                ReportSheetSettings.Read(reader);
            }
            else if (IsNextField(ReportSheetSettings.Name, reader))
            {
                reader.Skip();
            }

            if (config.Stimulator)
            {
                // Version 1 data is not read into StimulatorSettings. Version 3 and later also
                // carry LED stimulator settings, and a failure while reading those falls back to
                // fresh defaults instead of ending the load.
                if (version > 1)
                {
                    StimulatorSettings.Read(reader, this.AnalyzerSettings.IsAnalyzer);
                }
                if (version > 2)
                {
                    try { LedStimulatorSettings.Read(reader); }
                    catch (Exception) { LedStimulatorSettings = new LedStimulatorSettings(); }
                }
            }
            else if ((version == 1 && IsNextField("NeuroStimulatorSettings", reader))
                  || IsNextField("StimulatorSettings", reader)
                  )
            {
                // Version 1 data names this section NeuroStimulatorSettings. In any version, a
                // StimulatorSettings element is skipped.
                reader.Skip();
            }
        }

        public override void SetExperimentGuid(Guid experiment)
        {
            AnalyzerSettings.SetExperimentGuid(experiment);
        }

        public override bool AlgorithmSettingsEquals(ApplicationSettings other)
        {
            NeuroSettings casted = other as NeuroSettings;
            if (casted == null)
            {
                return false;
            }
            // Only the analyzer settings take part in the comparison. Any other type, or null,
            // compares unequal.
            return AnalyzerSettings.Equals(casted.AnalyzerSettings);
        }

        private const int writeVersion = 3; // version 3: LedStimulatorSettings
    }
}
