/*
 * Reads per-channel average results back from an average file through the raw-data Reader.
 * OpenFile replaces the reader with a fresh one and opens the file, after which the header
 * properties expose its contents; while no file is open they return null. GetAverages walks the
 * average segment streams of one recording and turns each stored average into a Results.Average.
 */
using System;
using System.Collections.Generic;
using Branelor.RawDataFileIO;
using Branelor.DataStream;

namespace Branelor.CardioFileIO
{
    public class AverageReader
    {
        public FileHeader FileHdr => rdReader.IsFileOpen ? rdReader.FileHdr : null;
        public Dictionary<int, RecordingHeader> RecordingHdr => rdReader.IsFileOpen ? rdReader.RecordingHdr : null;
        public List<int> RecordingIDs => rdReader.IsFileOpen ? rdReader.Recordings : null;
        public bool IsFileOpen => rdReader.IsFileOpen;

        private Reader rdReader = new Reader();

        public AverageReader()
        {
        }

        public bool OpenFile(string fileName)
        {
            // A new Reader per file means no state from a previously opened file carries over. The
            // method returns true whenever FileOpen does not throw.
            rdReader = new Reader();
            rdReader.FileOpen(fileName);
            return true;
        }
        public void CloseFile()
        {
            rdReader.FileClose();
        }

        /// <summary>
        /// Returns an empty list for an unknown recording ID or when no average stream holds the
        /// channel. Averages from several average streams are joined in the order the streams are
        /// enumerated.
        /// </summary>
        public List<Results.Average> GetAverages(int recordingID, int chID)
        {
            int iChannel = chID;

            List<Results.Average> averages = new List<Results.Average>();

            if (rdReader.RecordingHdr.ContainsKey(recordingID))
            {
                foreach (Guid guid in rdReader.RecordingHdr[recordingID].SegmentStreams.Keys)
                {
                    // we got to the right segment stream?
                    if (rdReader.RecordingHdr[recordingID].SegmentStreams[guid].DataSubType == enSegmentSubType.Average)
                    {
                        // set pointer to first average of the searched channel id
                        if (rdReader.SetReaderPosition(recordingID, guid, iChannel))
                        {
                            // read all averages that belong to the channel id
                            bool more = true;
                            // Reads until an average flagged Last, which is still added, or until
                            // the reader returns null.
                            do
                            {
                                // Values are read as long, matching the sizeof(long) that
                                // AverageWriter uses when writing.
                                DataAverage<long> average = rdReader.ReadNextAverage<long>(guid, iChannel, sizeof(long));
                                if (average == null)
                                    break;

                                if (average.Last)
                                    more = false;

                                Results.Average averageResult = new Results.Average();

                                averageResult.From = average.From;
                                averageResult.To = average.To;
                                averageResult.Mean = average.Mean;
                                averageResult.StdDev = average.StdDev;
                                averageResult.Samples = average.Samples;

                                averages.Add(averageResult);
                            }
                            while (more);
                        }
                    }
                }
            }

            return averages;
        }
    }
}
