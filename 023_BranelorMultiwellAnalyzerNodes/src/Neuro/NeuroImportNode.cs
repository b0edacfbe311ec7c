/*
 * Imports a neuro cutout file into the settings and results. It reads the file's dilution series,
 * signal scaling and tick, and registers an electrode entity for each segment that has source
 * channels. It then distributes each channel's spikes into the result segments of the matching
 * well and dose. Spike lists are walked with forward-only cursors, so spikes and segments are
 * matched in one pass. A cumulative series reads one spike dictionary for the whole file, a
 * non-cumulative series one per dose. Templates are read on a worker task and announced through
 * EvtTemplateImported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Branelor.DataStream;
using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Utilities;
using Branelor.NeuroTools;
using Branelor.Tools;

namespace Branelor.Multiwell.AnalyzerNodes.Neuro
{
    public class NeuroImportNode : BaseMultiwellImportNode
    {
        /// <summary>
        /// Carries the three parts of an imported template to EvtTemplateImported subscribers.
        /// </summary>
        public class TemplateImportEventArgs : EventArgs
        {
            public NeuroAnalyzerSettings Template { get; }
            public RawDataSettings TemplateRaw { get; }
            public DilutionSeries Series { get; }

            public TemplateImportEventArgs(NeuroAnalyzerSettings template, RawDataSettings templateRaw, 
                DilutionSeries series)
            {
                Template = template;
                TemplateRaw = templateRaw;
                Series = series;
            }
        }

        private ICutoutProvider cutoutReader;

        public event EventHandler<TemplateImportEventArgs> EvtTemplateImported;

        public NeuroImportNode(ResultsCompound results, AnalyzerSettingsCollection settings, 
            ICutoutProvider cutReader) : base(results, settings)
        {
            application = MultiwellSettings.enApplication.Neuro;
            cutoutReader = cutReader;
        }

        private bool IsValidSegmentEntity(InfoSegment entity)
        {
            // Segments without a source channel are rejected, which also keeps the First() calls
            // in ImportCutoutFile from running on an empty collection.
            return entity.SourceChannels.Count > 0;
        }

        protected override void ImportCutoutFile(string fileName, ExperimentIdentifier compID, bool readDilutionSeries = true)
        {
            cutoutReader.FileOpen(fileName);
            cutoutReader.RecordingID = settings[compID].CutoutRecordingID;

            cutoutReader.InitializeAndReadDilutionSeries(settings[compID].ExperimentSettings, readDilutionSeries);
            // Scaling and tick values are taken from the reader and stored in the experiment's
            // data source settings before any spikes are imported.
            settings[compID].DataSourceSettings.SetConversionFactor(cutoutReader.GetConversionFactor());
            settings[compID].DataSourceSettings.SignalExponent = cutoutReader.GetSignalExponent();
            settings[compID].DataSourceSettings.SetTick(cutoutReader.GetTick());

            // The cast requires the provider to be a CutoutReader; any other ICutoutProvider
            // throws InvalidCastException here.
            foreach (KeyValuePair<int, InfoSegment> infoSegment in ((CutoutReader)cutoutReader).SegmentStream.Entities.GetItems())
            {
                if (IsValidSegmentEntity(infoSegment.Value))
                {
                    // Presence is checked by the segment ID; when absent, the segment's first
                    // source channel is added, otherwise the entry with that ID receives the
                    // channel through Copy.
                    if (!settings[compID].DataSourceSettings.OutputStreamElectrodeData.Entities.Contains(
                        infoSegment.Value.ID))
                    {
                        settings[compID].DataSourceSettings.OutputStreamElectrodeData.Entities.Add(
                            infoSegment.Value.SourceChannels.Values.First());
                    }
                    else
                    {
                        settings[compID].DataSourceSettings.OutputStreamElectrodeData.Entities.GetItem(
                            infoSegment.Value.ID).Copy(infoSegment.Value.SourceChannels.Values.First());
                    }
                }
            }

            try
            {
                // A FormatException from either import path is reported through
                // SignalBadFileFormat instead of propagating, and the file is then closed.
                if (settings[compID].ExperimentSettings.CumulativeDilutionSeries)
                {
                    ImportCumulative(compID);
                }
                else
                {
                    ImportNonCumulative(compID);
                }
            }
            catch (FormatException)
            {
                SignalBadFileFormat(fileName);
            }
            cutoutReader.FileClose();
        }

        private void ImportNonCumulative(ExperimentIdentifier compID)
        {
            // The dose list of the first well of the first compound drives the loop; every other
            // well takes the dose at the same position in its own series, so labels may differ per
            // well.
            var wellIDs = settings[compID].ExperimentSettings.Compounds[0].WellIDs;
            DilutionSeries doses = settings[compID].ExperimentSettings.Compounds[0].WellSeries(wellIDs[0]);

            foreach (InfoDose dose in doses)
            {
                // IndexOf gives the first matching position, which is then used as the position in
                // every well's series.
                int doseIndex = doses.IndexOf(dose);
                var data = cutoutReader.GetSpikeDict(dose);

                if (data != null)
                {
                    foreach (int i in data.Keys)
                    {
                        // Spike dictionary keys are channel numbers; the plate maps each one to
                        // the well it belongs to.
                        int ch = settings[compID].Plate.GetWell(i).ID;

                        InfoDose doseInWell = settings[compID].ExperimentSettings.Compounds[0].WellSeries(ch).DoseAtIndex(doseIndex);

                        var wellId = new WellIdentifier(compID.ExperimentGuid, ch);
                        // Cursor into this channel's spike list, shared by all segments of the
                        // well and restarted at 0 for each channel.
                        int dataProcIdx = 0;
                        // With a default segment, the dose's whole spike list for the channel goes
                        // to it unfiltered.
                        if (results.Doses[doseInWell.Label].Wells[wellId].HasDefaultSegment)
                        {
                            results.SetSpikeCutouts(results.Doses[doseInWell.Label].
                                Wells[wellId].DefaultSegment.Channels[i].GetResultAddress(), data[i]);
                        }
                        else
                        {
                            foreach (ResultsSegment segm in results.Doses[doseInWell.Label].Wells[wellId].Segments.Values)
                            {
                                // In this branch HasDefaultSegment is false, so the bounds come
                                // from the segment's own time range.
                                long from = results.Doses[doseInWell.Label].Wells[wellId].
                                    HasDefaultSegment ? doseInWell.From : segm.TimeRange.From;
                                long to = results.Doses[doseInWell.Label].Wells[wellId].
                                    HasDefaultSegment ? doseInWell.To : segm.TimeRange.To;

                                var spikesTmp = new List<Spike>();
                                // Spikes are kept when from <= timestamp < to. Earlier ones are
                                // skipped as the cursor passes them, and the first spike at or
                                // after to stops the loop without advancing, so the next segment
                                // starts from it. Example: timestamps 5, 12, 20, 31 with segments
                                // [10,20) and [20,30) give 12 to the first and 20 to the second,
                                // leaving 31. This needs spikes in ascending timestamp order and
                                // segments visited in ascending time.
                                while (dataProcIdx < data[i].Count)
                                {
                                    Spike currentSpike = data[i][dataProcIdx];
                                    if (currentSpike.Timestamp >= from && currentSpike.Timestamp < to)
                                    {
                                        spikesTmp.Add(currentSpike);
                                    }
                                    else if (currentSpike.Timestamp >= to)
                                    {
                                        break;
                                    }

                                    dataProcIdx++;
                                }

                                // The segment's channel slot is replaced with the filtered list,
                                // which is empty if no spike fell in range.
                                results.SetSpikeCutouts(segm.Channels[i].GetResultAddress(), spikesTmp);
                            }
                        }
                    }
                }
            }
        }

        private void ImportCumulative(ExperimentIdentifier compID)
        {
            // Without a dose argument the reader returns the spikes of the whole file; null leaves
            // the results untouched.
            Dictionary<int, List<Spike>> data = cutoutReader.GetSpikeDict();
            if (data != null)
            {
                // One cursor per channel, starting at 0 and never reset, so each channel's spikes
                // are walked once across all doses and segments, with the same half-open window
                // and stop rule as the non-cumulative import. Example: timestamps 5, 15, 25 with
                // doses [0,10) and [10,20) give 5 to the first dose and 15 to the second, leaving
                // 25.
                Dictionary<int, int> doseProcInd = data.Keys.ToDictionary(x => x, x => 0);

                foreach (InfoDose dose in settings[compID].ExperimentSettings.Compounds[0].DilutionSeries)
                {
                    // Doses or wells missing from the results are skipped and do not move the
                    // cursor.
                    if (!results.Doses.ContainsKey(dose.Label))
                    {
                        continue;
                    }

                    foreach (int i in data.Keys)
                    {
                        int well = settings[compID].Plate.GetWell(i).ID;
                        var wellId = new WellIdentifier(compID.ExperimentGuid, well);
                        if (!results.Doses[dose.Label].Wells.ContainsKey(wellId))
                        {
                            continue;
                        }

                        foreach (ResultsSegment segm in results.Doses[dose.Label].Wells[wellId].Segments.Values)
                        {
                            // For a default segment the dose range is the window, otherwise the
                            // segment's own range.
                            long from = results.Doses[dose.Label].Wells[wellId].HasDefaultSegment ? dose.From : segm.TimeRange.From;
                            long to = results.Doses[dose.Label].Wells[wellId].HasDefaultSegment ? dose.To : segm.TimeRange.To;

                            var spikesTmp = new List<Spike>();
                            while (doseProcInd[i] < data[i].Count)
                            {
                                Spike currentSpike = data[i][doseProcInd[i]];
                                if (currentSpike.Timestamp >= from && currentSpike.Timestamp < to)
                                {
                                    spikesTmp.Add(currentSpike);
                                }
                                else if (currentSpike.Timestamp >= to)
                                {
                                    break;
                                }

                                doseProcInd[i]++;
                            }

                            results.SetSpikeCutouts(segm.Channels[i].GetResultAddress(), spikesTmp);
                        }
                    }
                }
            }
        }

        public override async Task<ResultTuple> ImportTemplate(string fileName)
        {
            string message = string.Empty;
            // The template is read on a worker task, and any exception becomes a null result with
            // its message kept.
            var template = await Task.Run(() =>
            {
                try
                {
                    return AnalyzerTemplateIO.ReadNeuroTemplate(fileName);
                }
                catch (Exception e)
                {
                    message = e.Message;
                    return null;
                }
            });

            // The lambda's write to message has completed once the await returns; a null template
            // without an exception yields a fail tuple with an empty message.
            if (template != null)
            {
                // Without subscribers the import still reports success.
                EvtTemplateImported?.Invoke(this, new TemplateImportEventArgs(template.TemplateAnalysis, 
                    template.TemplateRaw, template.Series));
                return ResultTuple.CreateOkTuple();
            }
            else
            {
                return ResultTuple.CreateFailTuple(message);
            }
        }
    }
}
