/*
 * Writes the averaged results of an experiment to an average file through the raw-data Writer,
 * taking headers and channel metadata from SettingsMEA. The call order is OpenFile, then
 * SaveRecording once per recording, then CloseFile; OpenFile creates the writer the other two use.
 * Each SaveRecording builds a recording header with one average segment stream holding one entity
 * per channel. It writes that header, writes the averages and finishes the recording. Every
 * recording from one instance uses the same segment stream GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.RawDataFileIO;
using Branelor.DataStream;

namespace Branelor.CardioFileIO
{
    public class AverageWriter
    {
        private Writer rdwriter;
        private SettingsMEA settings;
        /// <summary>
        /// Fixed for the instance. AverageReader finds the stream by its Average subtype, not by
        /// this value.
        /// </summary>
        private Guid segmentStreamGuid = Guid.NewGuid();

        public AverageWriter(SettingsMEA settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// Marks the file with AverageFile.Magic before opening it, then writes the file header.
        /// Returns true whenever nothing throws.
        /// </summary>
        public bool OpenFile(string fileName)
        {
            rdwriter = new Writer();

            rdwriter.Magic = AverageFile.Magic;
            rdwriter.Open(fileName);

            // write File header
            FileHeader fileHdr = new FileHeader();

            fileHdr.MeaName = settings.MEA.Layout.ToString();
            fileHdr.DateTicks = DateTime.Now.Ticks;
            fileHdr.ProgramName = settings.Environment.ProgramName;
            fileHdr.ProgramVersion = settings.Environment.ProgramVersion;
            fileHdr.Guid = settings.Environment.Guid;
            fileHdr.Comment = "";
            fileHdr.CheckSum = -1; // calculation of checksum is not yet supported :(

            rdwriter.WriteFileHdr(fileHdr);

            return true;
        }

        /// <summary>
        /// The averages argument maps channel IDs to that channel's averages. recordingID must be
        /// valid for settings.Experiment.InfoRecordings and for settings.Analyze.GetRecording.
        /// </summary>
        public void SaveRecording(int recordingID, Dictionary<int, List<Results.Average>> averages)
        {
            // check if there are actually some averages to write
            bool saveFile = false;
            // Channels with an empty list are dropped, and only averages with Samples > 0 are
            // kept. For example, {3: [a (5 samples), b (0)], 7: []} gives {3: [a]}. A channel
            // whose averages all have 0 samples keeps an empty entry and still gets a segment
            // entity below.
            Dictionary<int, List<Results.Average>> averagesToSave = new Dictionary<int, List<Results.Average>>();
            foreach (KeyValuePair<int, List<Results.Average>> channelAverages in averages)
            {
                if (channelAverages.Value.Count > 0)
                {
                    List<Results.Average> averageToSave = new List<Results.Average>();

                    foreach (Results.Average a in channelAverages.Value)
                    {
                        if (a.Samples > 0)
                        {
                            averageToSave.Add(a);
                            saveFile = true;
                        }
                    }

                    averagesToSave.Add(channelAverages.Key, averageToSave);
                }
            }

            // Unless at least one average has samples, no recording is written at all.
            if (!saveFile)
                return;

            // write Recording header
            RecordingHeader recHdr = new RecordingHeader();

            recHdr.RecordingID = recordingID;
            recHdr.RecordingType = settings.Experiment.InfoRecordings[recordingID].RecordingType.ToString();
            recHdr.TimeStamp = settings.Experiment.InfoRecordings[recordingID].TimeStamp;
            // The header duration is the sum of the pre and post intervals, so 100 and 400 give
            // 500, in whatever units the analysis settings use.
            recHdr.Duration = settings.Analyze.GetRecording(recordingID).AveragePreHBInterval + settings.Analyze.GetRecording(recordingID).AveragePostHBInterval;
            recHdr.Label = "";
            recHdr.Comment = "";

            // insert segment stream
            recHdr.AddSegmentStream(segmentStreamGuid, Guid.Empty, enSegmentSubType.Average, "");

            // add segment entities
            foreach (KeyValuePair<int, List<Results.Average>> averageEntry in averagesToSave)
            {
                int chID = averageEntry.Key;

                InfoSegment infoSegment = new InfoSegment();

                infoSegment.ID = chID;
                infoSegment.Label = "";
                infoSegment.PreInterval = settings.Analyze.GetRecording(recordingID).AveragePreHBInterval;
                infoSegment.PostInterval = settings.Analyze.GetRecording(recordingID).AveragePostHBInterval;
                infoSegment.SegmentType = enSegmentType.Burst;

                // write source channel info
                recHdr.AddSegmentStreamEntity(segmentStreamGuid, infoSegment);

                // add a dummy info channel
                InfoChannel srcInfoChannel = new InfoChannel();

                // The source channel carries the channel's name, AD scaling, tick, raw data type
                // and filter settings from the settings, which lets a reader interpret the values.
                // chID must exist in settings.MEA.Channels.
                srcInfoChannel.ID = chID;
                srcInfoChannel.Label = settings.MEA.Channels[chID].Name;

                // add scale factors and unit
                srcInfoChannel.ADZero = settings.DataSource.ADZero;
                srcInfoChannel.ConversionFactor = settings.DataSource.ConversionFactor;
                srcInfoChannel.Tick = settings.DataSource.Tick;
                srcInfoChannel.RawDataType = settings.DataSource.RawDataType;

                // add filter settings
                PropertyDeviceFilter filterSettings = settings.DataSource.GetFilterSettings(settings.MEA.MEAID, chID);
                srcInfoChannel.HighPassFilterType = filterSettings.HighPassFilterType;
                srcInfoChannel.HighPassFilterOrder = filterSettings.HighPassFilterOrder;
                srcInfoChannel.HighPassFilterCutOffFrequency = filterSettings.HighPassFilterCutOffFrequency;
                srcInfoChannel.LowPassFilterType = filterSettings.LowPassFilterType;
                srcInfoChannel.LowPassFilterOrder = filterSettings.LowPassFilterOrder;
                srcInfoChannel.LowPassFilterCutOffFrequency = filterSettings.LowPassFilterCutOffFrequency;

                // unit of the average values is Volt with exponent -9
                srcInfoChannel.Unit = new Unit(enUnit.Volt, -9);

                infoSegment.SourceChannels.Add(srcInfoChannel.ID, srcInfoChannel);
            }

            // write recording header
            rdwriter.WriteRecordingHdr(recHdr);

            // write all averages
            foreach (var averageEntry in averages)
            {
                if (averageEntry.Value.Count > 0)
                {
                    foreach (Results.Average a in averageEntry.Value)
                    {
                        // Each average is written with the channel ID as its entity and 8-byte
                        // values, the same size AverageReader reads back.
                        rdwriter.WriteAverage<long>(segmentStreamGuid, averageEntry.Key, a.From, a.To, a.Mean, a.StdDev, a.Samples, sizeof(long));
                    }
                }
            }

            // The recording is finished with the duration from the experiment's recording info,
            // not with the header duration set above.
            rdwriter.FinishRecording(settings.Experiment.InfoRecordings[recordingID].Duration);
        }

        /// <summary>
        /// Requires OpenFile first, because rdwriter is created there.
        /// </summary>
        public void CloseFile()
        {
            rdwriter.Close();
        }
    }
}
