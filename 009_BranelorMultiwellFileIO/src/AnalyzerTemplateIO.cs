/*
 * Saves and loads analyzer templates as XML. A template is a root element carrying Version,
 * Application and PlateLayout attributes, a Series element of labelled Phase time ranges, then the
 * application's algorithm settings and finally the raw data filter settings. Writing reduces the
 * full settings to those of a single well and that well's experiment guid, so a template captures
 * one well's configuration. Reading walks one forward-only XmlReader through the same sections in
 * the same order, so the read and write sequences must stay aligned. Cardio and Neuro each have a
 * read and write pair that differ mainly in the settings types and the Application value.
 */
using System;
using System.Xml;

using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Utilities;
using GalmeNex;
using Branelor.Tools;

namespace Branelor.Multiwell.FileIO
{
    /// <summary>
    /// Template holding analysis settings, raw data settings and the dilution series
    /// </summary>
    public class AnalyzerTemplate<T>
    {
        /// <summary>
        /// T is the application's analyzer settings type; this file builds it as
        /// CardioAnalyzerSettings or NeuroAnalyzerSettings.
        /// </summary>
        public T TemplateAnalysis { get; }
        public RawDataSettings TemplateRaw { get; }
        public DilutionSeries Series { get; }

        public AnalyzerTemplate(T template, RawDataSettings templateRaw, DilutionSeries series)
        {
            TemplateAnalysis = template;
            TemplateRaw = templateRaw;
            Series = series;
        }
    }

    /// <summary>
    /// Helper class for reading and writing analyzer template files
    /// </summary>
    public static class AnalyzerTemplateIO
    {
        /// <summary>
        /// Root element name: WriteTemplate writes it, and both readers reject any file whose root
        /// has another name.
        /// </summary>
        private const string name = "MultiwellAnalyzerTemplate";
        /// <summary>
        /// Written as the Version attribute; the readers parse Version but do not act on its value.
        /// </summary>
        private const int writeVersion = 1;

        public static AnalyzerTemplate<CardioAnalyzerSettings> ReadCardioTemplate(string fileName)
        {
            using (XmlReader reader = XmlReader.Create(fileName))
            {
                // The first Read lands on the XML declaration that WriteTemplate emits.
                // IsStartElement is called for its side effect of moving to content, onto the root
                // element, and its result is ignored.
                reader.Read();
                reader.IsStartElement();

                var layout = InfoPlate.enPlateLayout.Undefined;
                if (name == reader.Name)
                {
                    // Parsing throws when the Version attribute is missing or not an integer, even
                    // though the value is never used.
                    int version = int.Parse(reader.GetAttribute("Version"));
                    var application = reader.GetAttribute("Application");
                    // Application must equal the enum name exactly, so a Neuro template is refused
                    // here with a plain Exception.
                    if (application != MultiwellSettings.enApplication.Cardio.ToString())
                    {
                        throw new Exception("This is not a Cardio analysis template.");
                    }

                    // Enum.Parse is case-sensitive here and throws for a missing or unknown
                    // PlateLayout name; the parsed layout is handed to the settings reader.
                    layout = (InfoPlate.enPlateLayout)Enum.Parse(typeof(InfoPlate.enPlateLayout),
                                                                    reader.GetAttribute("PlateLayout"));
                }
                else
                {
                    // Any other root element name ends reading with this exception before any
                    // section is read.
                    throw new FieldAccessException("Cannot read Analyzer settings from settings file.");
                }

                // read series
                DilutionSeries series = ReadSeries(reader);

                // cardio settings
                var cardioSettings = new CardioAnalyzerSettings(true);
                // Reading continues from where ReadSeries stopped, at the end of Series. The
                // analyzer settings must come next and the raw data settings after them, matching
                // the write order.
                cardioSettings.Read(reader, layout);

                // raw data settings
                RawDataSettings rawSettings = new RawDataSettings();
                rawSettings.Read(reader);

                return new
                    AnalyzerTemplate<CardioAnalyzerSettings>(cardioSettings, rawSettings, series);
            }
        }

        /// <summary>
        /// Mirrors ReadCardioTemplate but requires Application to be Neuro and fills
        /// NeuroAnalyzerSettings instead.
        /// </summary>
        public static AnalyzerTemplate<NeuroAnalyzerSettings> ReadNeuroTemplate(string fileName)
        {
            using (XmlReader reader = XmlReader.Create(fileName))
            {
                reader.Read();
                reader.IsStartElement();

                var layout = InfoPlate.enPlateLayout.Undefined;
                if (name == reader.Name)
                {
                    int version = int.Parse(reader.GetAttribute("Version"));
                    var application = reader.GetAttribute("Application");
                    if (application != MultiwellSettings.enApplication.Neuro.ToString())
                    {
                        throw new Exception("This is not a Neuro analysis template.");
                    }

                    layout = (InfoPlate.enPlateLayout)Enum.Parse(typeof(InfoPlate.enPlateLayout),
                                                                    reader.GetAttribute("PlateLayout"));
                }
                else
                {
                    throw new FieldAccessException("Cannot read Analyzer settings from settings file.");
                }

                // read series
                DilutionSeries series = ReadSeries(reader);

                // neuro settings
                var neuroSettings = new NeuroAnalyzerSettings(true);
                neuroSettings.Read(reader, layout);

                // raw data settings
                RawDataSettings rawSettings = new RawDataSettings();
                rawSettings.Read(reader);

                return new
                    AnalyzerTemplate<NeuroAnalyzerSettings>(neuroSettings, rawSettings, series);
            }
        }

        /// <summary>
        /// Read series XML part from the reader
        /// </summary>
        /// <param name="reader">XML reader</param>
        /// <returns>dilution series</returns>
        private static DilutionSeries ReadSeries(XmlReader reader)
        {
            // Each Phase becomes an InfoDose built from its label with 0 as the second constructor
            // argument, then given the phase's time range.
            DilutionSeries series = new DilutionSeries(DilutionSeries.enSeriesType.Labelled);

            // Walks forward from the root until Series closes. Whitespace from the indented output
            // and any other nodes are passed over, because only Element and EndElement nodes are
            // acted on. If no Series element is found, the loop runs to the end of the document
            // and returns an empty series.
            while (reader.Read())
            {
                // A series with no phases is written as a self-closing <Series Count="0" /> with
                // no end tag, hence the IsEmptyElement test. An empty Phase element does not stop
                // the loop because of the name check.
                if ((reader.NodeType == XmlNodeType.EndElement || reader.IsEmptyElement) && reader.Name == "Series")
                    break;

                else if (reader.NodeType == XmlNodeType.Element && reader.Name == "Phase")
                {
                    string label = reader.GetAttribute("Label");
                    // From and To must be present and parse as long, or reading fails. Count is
                    // never read, so the series holds as many doses as there are Phase elements.
                    // Example: Label="Baseline" From="0" To="600" gives a dose Baseline spanning 0
                    // to 600.
                    long from = long.Parse(reader.GetAttribute("From"));
                    long to = long.Parse(reader.GetAttribute("To"));

                    InfoDose dose = new InfoDose(label, 0);
                    dose.SetTimeRange(new TimeRange(from, to));
                    series.Add(dose);
                }
            }

            return series;
        }

        /// <summary>
        /// Builds fresh settings holding just the given well's algorithm settings, tagged with that
        /// well's experiment guid, and writes them after the series. XmlWriter.Create replaces an
        /// existing file of the same name.
        /// </summary>
        public static void WriteTemplate(string fileName,
                                            CardioAnalyzerSettings settings,
                                            RawDataSettings raw,
                                            WellIdentifier well,
                                            DilutionSeries series)
        {
            // filter algorithm settings for the selected well and the selected compound (and use them as default for all settings)
            var cardio_settings = new CardioAnalyzerSettings(true);
            // All six cardio settings groups get the well's experiment guid before the well's
            // entry from the source settings is added.
            cardio_settings.HB2DSettings.SetExperimentGuid(well.ExperimentGuid);
            cardio_settings.ChannelSelectionSettings.SetExperimentGuid(well.ExperimentGuid);
            cardio_settings.HBAveragerSettings.SetExperimentGuid(well.ExperimentGuid);
            cardio_settings.HBDetectorSettings.SetExperimentGuid(well.ExperimentGuid);
            cardio_settings.MinMaxDetectorSettings.SetExperimentGuid(well.ExperimentGuid);
            cardio_settings.QTDetectorSettings.SetExperimentGuid(well.ExperimentGuid);

            cardio_settings.HB2DSettings.Add(well, settings.HB2DSettings.AlgorithmSettings[well]);
            cardio_settings.HBAveragerSettings.Add(well, settings.HBAveragerSettings.AlgorithmSettings[well]);
            cardio_settings.HBDetectorSettings.Add(well, settings.HBDetectorSettings.AlgorithmSettings[well]);
            cardio_settings.MinMaxDetectorSettings.Add(well, settings.MinMaxDetectorSettings.AlgorithmSettings[well]);
            cardio_settings.QTDetectorSettings.Add(well, settings.QTDetectorSettings.AlgorithmSettings[well]);
            cardio_settings.ChannelSelectionSettings.Add(well, settings.ChannelSelectionSettings.AlgorithmSettings[well]);

            // filter algorithm settings
            RawDataSettings raw_settings = new RawDataSettings();
            // Raw data settings are reduced the same way, to the spectral and time segment filter
            // entries of the same well.
            raw_settings.SpectralFilterSettings.SetExperimentGuid(well.ExperimentGuid);
            raw_settings.TimeSegmentFilterSettings.SetExperimentGuid(well.ExperimentGuid);

            raw_settings.SpectralFilterSettings.Add(well, raw.SpectralFilterSettings.AlgorithmSettings[well]);
            raw_settings.TimeSegmentFilterSettings.Add(well, raw.TimeSegmentFilterSettings.AlgorithmSettings[well]);

            XmlWriterSettings settingsWr = new XmlWriterSettings();
            settingsWr.Indent = true;

            using (XmlWriter writer = XmlWriter.Create(fileName, settingsWr))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement(name);
                writer.WriteAttributeString("Version", writeVersion.ToString());
                writer.WriteAttributeString("Application", MultiwellSettings.enApplication.Cardio.ToString());
                // PlateLayout is taken from the full settings' MinMaxDetectorSettings plate; the
                // readers parse it back with Enum.Parse.
                writer.WriteAttributeString("PlateLayout", settings.MinMaxDetectorSettings.Plate.PlateLayout.ToString());

                // series
                writer.WriteStartElement("Series");
                {
                    // Count is only informational; ReadSeries ignores it and counts Phase elements
                    // instead.
                    writer.WriteAttributeString("Count", series.Count.ToString());
                    foreach (var dose in series)
                    {
                        writer.WriteStartElement("Phase");
                        writer.WriteAttributeString("Label", dose.Label);
                        // From and To are written as plain numbers, which ReadSeries parses back
                        // with long.Parse.
                        writer.WriteAttributeString("From", dose.From.ToString());
                        writer.WriteAttributeString("To", dose.To.ToString());
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();

                // algorithm settings
                cardio_settings.Write(writer);
                // Analyzer settings first, then raw data settings: this is the order both readers
                // consume them in after the series.
                raw_settings.Write(writer);

                // Closes the root element opened with the template name.
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        
        /// <summary>
        /// Neuro counterpart of the Cardio writer: its five settings groups are reduced to the
        /// given well, and PlateLayout comes from NetworkBurstDetectorSettings.
        /// </summary>
        public static void WriteTemplate(string fileName,
                                            NeuroAnalyzerSettings settings,
                                            RawDataSettings raw,
                                            WellIdentifier well,
                                            DilutionSeries series)
        {
            NeuroAnalyzerSettings neuro_settings = new NeuroAnalyzerSettings(true);
            neuro_settings.BurstDetectorSettings.SetExperimentGuid(well.ExperimentGuid);
            neuro_settings.ChannelSelectionSettings.SetExperimentGuid(well.ExperimentGuid);
            neuro_settings.NetworkBurstDetectorSettings.SetExperimentGuid(well.ExperimentGuid);
            neuro_settings.SpikeAnalyzerSettings.SetExperimentGuid(well.ExperimentGuid);
            neuro_settings.SpikeDetectorSettings.SetExperimentGuid(well.ExperimentGuid);

            neuro_settings.BurstDetectorSettings.Add(well, settings.BurstDetectorSettings.AlgorithmSettings[well]);
            neuro_settings.ChannelSelectionSettings.Add(well, settings.ChannelSelectionSettings.AlgorithmSettings[well]);
            neuro_settings.NetworkBurstDetectorSettings.Add(well, settings.NetworkBurstDetectorSettings.AlgorithmSettings[well]);
            neuro_settings.SpikeAnalyzerSettings.Add(well, settings.SpikeAnalyzerSettings.AlgorithmSettings[well]);
            neuro_settings.SpikeDetectorSettings.Add(well, settings.SpikeDetectorSettings.AlgorithmSettings[well]);

            // filter algorithm settings
            RawDataSettings raw_settings = new RawDataSettings();
            raw_settings.SpectralFilterSettings.SetExperimentGuid(well.ExperimentGuid);
            raw_settings.TimeSegmentFilterSettings.SetExperimentGuid(well.ExperimentGuid);

            raw_settings.SpectralFilterSettings.Add(well, raw.SpectralFilterSettings.AlgorithmSettings[well]);
            raw_settings.TimeSegmentFilterSettings.Add(well, raw.TimeSegmentFilterSettings.AlgorithmSettings[well]);

            XmlWriterSettings settingsWr = new XmlWriterSettings();
            settingsWr.Indent = true;

            using (XmlWriter writer = XmlWriter.Create(fileName, settingsWr))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement(name);
                writer.WriteAttributeString("Version", writeVersion.ToString());
                writer.WriteAttributeString("Application", MultiwellSettings.enApplication.Neuro.ToString());
                writer.WriteAttributeString("PlateLayout", settings.NetworkBurstDetectorSettings.Plate.PlateLayout.ToString());

                // series
                writer.WriteStartElement("Series");
                {
                    writer.WriteAttributeString("Count", series.Count.ToString());
                    foreach (var dose in series)
                    {
                        writer.WriteStartElement("Phase");
                        writer.WriteAttributeString("Label", dose.Label);
                        writer.WriteAttributeString("From", dose.From.ToString());
                        writer.WriteAttributeString("To", dose.To.ToString());
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();

                // algorithm settings
                neuro_settings.Write(writer);
                // Same ordering rule as the Cardio writer, since ReadNeuroTemplate reads neuro
                // settings before raw data settings.
                raw_settings.Write(writer);

                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

    }
}
