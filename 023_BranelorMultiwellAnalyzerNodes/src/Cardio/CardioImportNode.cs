/*
 * Imports per-dose segment averages from a cutout file into the shared results store, keyed by
 * experiment GUID, well and channel. ImportCutoutFile always runs the plain average import through
 * averageReader. When a second provider was given, it then reads triggered averages from the same
 * file and attaches them to the min/max entry already stored at each address. Both imports open
 * the file, set the recording ID from the experiment settings, and return early with the file
 * closed if initialization fails. The plain import also copies conversion factor, signal exponent,
 * tick and per-segment electrode data into the data source settings. ImportTemplate reads a Cardio
 * template off the calling thread and raises EvtTemplateImported on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.DataStream;
using Branelor.Multiwell.GUI;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.FileIO;
using Branelor.Tools;

namespace Branelor.Multiwell.AnalyzerNodes.Cardio
{
    /// <summary>
    /// This class is designed to import segment results stored in MCD_Common cutout files.
    /// The cut-outs can hold amplitude averages as well as interval averages.
    /// All available information is imported.
    /// The imported information is directly put into the result handler with the given
    /// experiment GUID as a grouping key.
    /// </summary>
    public class CardioImportNode : BaseMultiwellImportNode
    {
        /// <summary>
        /// The object responsible for reading the averages.
        /// Is set with the function SetAverageReader
        /// </summary>
        IAverageProvider averageReader;

        /// <summary>
        /// Optional second reader for triggered averages; when it is null, ImportCutoutFile skips
        /// the triggered import entirely.
        /// </summary>
        readonly IAverageProvider triggeredAvgProvider;

        /// <summary>
        /// Triggered when template import is finished
        /// </summary>
        public event EventHandler<TemplateImportEventArgs> EvtTemplateImported;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="results">Results handler</param>
        /// <param name="settings">Settings collection</param>
        /// <param name="avgProvider">object responsible for reading the averages</param>
        public CardioImportNode(ResultsCompound results, AnalyzerSettingsCollection settings, IAverageProvider avgProvider, IAverageProvider triggeredAvgProvider) 
            : base(results, settings)
        {
            // Stored in the base class field so the base node knows it serves the Cardio
            // application.
            application = MultiwellSettings.enApplication.Cardio;
            averageReader = avgProvider;
            this.triggeredAvgProvider = triggeredAvgProvider;

        }

        /// <summary>
        /// A segment counts only if it has at least one source channel, because the electrode copy
        /// below takes the first one with First(), which throws on an empty collection.
        /// </summary>
        static bool IsValidSegmentEntity(InfoSegment entity)
        {
            return entity.SourceChannels.Count > 0;
        }

        /// <summary>
        /// The analysis (experiment) identified by ID is being prepared and the given CutoutFile is being imported
        /// </summary>
        /// <param name="fileName">full path of the file to import</param>
        /// <param name="compID">experiment identifier</param>
        /// <param name="readDilutionSeries">look up the dilution series to use (default=true). Set to false 
        /// if calling one time per cutout file because they could have different dilution series but same recording names</param>
        protected override void ImportCutoutFile(string fileName, ExperimentIdentifier compID, bool readDilutionSeries = true)
        {
            // Plain averages are imported before triggered ones; the triggered pass reads back the
            // min/max stored for each address and only swaps in its own average.
            ImportAverages(fileName, compID, readDilutionSeries);
            if (triggeredAvgProvider != null)
            {
                ImportTriggeredAverages(fileName, compID, readDilutionSeries);
            }
        }

        private void ImportAverages(string fileName, ExperimentIdentifier ID, bool readDilutionSeries = true)
        {
            // The reader holds the open file as state between calls; both the early return and the
            // normal end of this method close it.
            averageReader.FileOpen(fileName);

            // The recording to read is picked by the experiment's cutout recording ID and must be
            // set before initialization.
            averageReader.RecordingID = settings[ID].CutoutRecordingID;
            // When initialization returns false, the file is closed and nothing is imported; the
            // data source settings below stay untouched.
            if (!averageReader.InitializeAndReadDilutionSeries(settings[ID].ExperimentSettings, readDilutionSeries)) {
                averageReader.FileClose();
                return;
            }
            // Scaling, exponent and sampling tick come from the file, so later analysis of this
            // experiment interprets sample values in the file's units.
            settings[ID].DataSourceSettings.SetConversionFactor(averageReader.GetConversionFactor());
            settings[ID].DataSourceSettings.SignalExponent = averageReader.GetSignalExponent();
            settings[ID].DataSourceSettings.SetTick(averageReader.GetTick());



            // create a local copy of the online output stream element data stream
            // it was created here because all electrodes were used; in Cardio
            // only electrodes of newly created segment stream entities are used
            foreach (var entity in ((AverageReader)averageReader).SegmentStream.Entities.GetItems())
            {
                // The cast in the loop header requires averageReader to be an AverageReader at run
                // time. Electrodes are looked up by segment ID. Unknown ones are added from the
                // segment's first source channel, and known ones are overwritten in place with
                // Copy, so importing again does not duplicate entries.
                if (IsValidSegmentEntity(entity.Value))
                {
                    if (!(settings[ID].DataSourceSettings.OutputStreamElectrodeData.Entities
                        .Contains(entity.Value.ID)))
                    {
                        settings[ID].DataSourceSettings.OutputStreamElectrodeData.Entities
                          .Add(entity.Value.SourceChannels.Values.First());
                    }
                    else
                    {
                        settings[ID].DataSourceSettings.OutputStreamElectrodeData.Entities
                          .GetItem(entity.Value.ID).Copy(entity.Value.SourceChannels.Values.First());
                    }
                }
            }

            try
            {
                // Cumulative series: all wells share the first compound's single dilution series,
                // so each dose label is used as it is for every channel.
                if (settings[ID].ExperimentSettings.CumulativeDilutionSeries)
                {
                    foreach (InfoDose infoDose in (settings[ID].ExperimentSettings.Compounds[0]).DilutionSeries)
                    {
                        // Averages come keyed by channel ID for this dose; null means the file has
                        // none for the dose, and the dose is skipped.
                        Dictionary<int, Average> averages = averageReader.GetAverages(infoDose);
                      
                        if (averages != null)
                        {
                            foreach (var chID in averages.Keys)
                            {
                                // The channel is mapped to its well through the plate layout, and
                                // the result address combines the dose label, the experiment GUID
                                // with the well ID, and the channel.
                                int wellID = settings[ID].Plate.GetWell(chID).ID;
                                WellIdentifier wellIdentifier = new WellIdentifier(ID.ExperimentGuid, wellID);
                                ChannelResultAddress channelResultAddress = new ChannelResultAddress(infoDose.Label, wellIdentifier, 0, chID);
                                results.SetAverage(channelResultAddress, averages[chID]);
                            }
                        }
                    }
                }
                else
                {
                    // Non-cumulative: each well has its own series, and the first well's series
                    // drives the loop. An empty well list makes the wellIDs[0] lookup throw.
                    List<int> wellIDs = (settings[ID].ExperimentSettings.Compounds[0]).WellIDs;
                    DilutionSeries wellSeries = (settings[ID].ExperimentSettings.Compounds[0]).WellSeries(wellIDs[0]);

                    foreach (InfoDose infoDose in wellSeries)
                    {
                        // Doses are matched by position. If the first well's series is A, B, C and
                        // another well's is D, E, F, averages read for B (index 1) on that well's
                        // channels are stored under label E.
                        var doseIndex = wellSeries.IndexOf(infoDose);
                        Dictionary<int, Average> averages = averageReader.GetAverages(infoDose);
                        if (averages != null)
                        {
                            foreach (int chID in averages.Keys)
                            {
                                int wellID = settings[ID].Plate.GetWell(chID).ID;
                                InfoDose correspondingDose =
                                    (settings[ID].ExperimentSettings.Compounds[0]).WellSeries(wellID).DoseAtIndex(doseIndex);
                                WellIdentifier wellIdentifier = new WellIdentifier(ID.ExperimentGuid, wellID);
                                ChannelResultAddress channelResultAddress =
                                    new ChannelResultAddress(correspondingDose.Label, wellIdentifier, 0, chID);
                                results.SetAverage(channelResultAddress, averages[chID]);
                            }
                        }
                    }
                }
            }
            catch (FormatException)
            {
                // A FormatException ends both loops; averages stored before it remain in the
                // results, and the file is still closed below.
                SignalBadFileFormat(fileName);
            }
            averageReader.FileClose();
        }

        /// <summary>
        /// Follows the same open, initialize, dose-walk and close steps as ImportAverages, but does
        /// not touch the data source settings and writes into min/max entries instead of averages.
        /// </summary>
        private void ImportTriggeredAverages(string fileName, ExperimentIdentifier ID, bool readDilutionSeries = true)
        {
            triggeredAvgProvider.FileOpen(fileName);
            triggeredAvgProvider.RecordingID = settings[ID].CutoutRecordingID;
            if (!triggeredAvgProvider.InitializeAndReadDilutionSeries(settings[ID].ExperimentSettings, readDilutionSeries)) {
                triggeredAvgProvider.FileClose();
                return;
            }

            try {
                if (settings[ID].ExperimentSettings.CumulativeDilutionSeries) {
                    foreach (InfoDose infoDose in (settings[ID].ExperimentSettings.Compounds[0]).DilutionSeries) {
                        Dictionary<int, Average> averages = triggeredAvgProvider.GetAverages(infoDose);
                      
                        if (averages != null) {
                            foreach (var chID in averages.Keys) {
                                int wellID = settings[ID].Plate.GetWell(chID).ID;
                                WellIdentifier wellIdentifier = new WellIdentifier(ID.ExperimentGuid, wellID);
                                ChannelResultAddress channelResultAddress = new ChannelResultAddress(infoDose.Label, wellIdentifier, 0, chID);

                                //add averages found in triggered averages to the existing MinMax Value
                                (MinMax segmentMinMaxItem, Average _) = results.GetMinMax(channelResultAddress);
                                // GetMinMax returns the stored min/max together with its average.
                                // The old average is discarded, and the stored min/max is written
                                // back paired with the triggered average.
                                results.SetMinMax(channelResultAddress, segmentMinMaxItem, averages[chID]);
                            }
                        }
                    }
                }
                else {
                    List<int> wellIDs = (settings[ID].ExperimentSettings.Compounds[0]).WellIDs;
                    DilutionSeries wellSeries = (settings[ID].ExperimentSettings.Compounds[0]).WellSeries(wellIDs[0]);

                    foreach (InfoDose infoDose in wellSeries) {
                        var doseIndex = wellSeries.IndexOf(infoDose);
                        Dictionary<int, Average> averages = triggeredAvgProvider.GetAverages(infoDose);
                        if (averages != null) {
                            foreach (int chID in averages.Keys) {
                                int wellID = settings[ID].Plate.GetWell(chID).ID;
                                // Same positional dose matching as in the plain import: the index
                                // in the first well's series selects the dose of the channel's own
                                // well.
                                InfoDose correspondingDose = (settings[ID].ExperimentSettings.Compounds[0])
                                                                            .WellSeries(wellID).DoseAtIndex(doseIndex);
                                WellIdentifier wellIdentifier = new WellIdentifier(ID.ExperimentGuid, wellID);
                                ChannelResultAddress channelResultAddress = new ChannelResultAddress(correspondingDose.Label, wellIdentifier, 0, chID);

                                //add averages found in triggered averages to the existing MinMax Value
                                (MinMax segmentMinMaxItem, Average _) = results.GetMinMax(channelResultAddress);
                                results.SetMinMax(channelResultAddress, segmentMinMaxItem, averages[chID]);
                            }
                        }
                    }
                }
            }
            catch (FormatException) {
                SignalBadFileFormat(fileName);
            }

            
            triggeredAvgProvider.FileClose();
        }

        /// <summary>
        /// Reading runs on a thread-pool task. Any exception is turned into a failure tuple
        /// carrying its message. On success the event carries the analysis settings, raw-data
        /// settings and series, and is raised before the OK tuple is returned.
        /// </summary>
        public override async Task<ResultTuple> ImportTemplate(string fileName)
        {
            // Captured by the lambda and read after the await, so a failure's text reaches the
            // fail tuple.
            string message = string.Empty;
            var result = await Task.Run(() =>
            {
                try
                {
                    return AnalyzerTemplateIO.ReadCardioTemplate(fileName);
                }
                catch (Exception e)
                {
                    message = e.Message;
                    return null;
                }
            });
            if (result != null)
            {
                EvtTemplateImported?.Invoke(this, new TemplateImportEventArgs(result.TemplateAnalysis, result.TemplateRaw, result.Series));
                return ResultTuple.CreateOkTuple();
            }
            else
            {
                return ResultTuple.CreateFailTuple(message);
            }
        }
        

        /// <summary>
        /// Carries the three parts of a read template to EvtTemplateImported subscribers.
        /// </summary>
        public class TemplateImportEventArgs : EventArgs
        {
            public TemplateImportEventArgs(CardioAnalyzerSettings template, Multiwell.Settings.RawData.RawDataSettings templateRaw, DilutionSeries series)
            {
                Template = template;
                TemplateRaw = templateRaw;
                Series = series;
            }

            public CardioAnalyzerSettings Template { get; }
            public Multiwell.Settings.RawData.RawDataSettings TemplateRaw { get; }
            public DilutionSeries Series { get; }
        }
    }
}
