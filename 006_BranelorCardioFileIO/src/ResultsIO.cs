/*
 * Persists the analysis results of a multi-electrode recording session as an XML results file with
 * an optional companion averages file, and exports selected per-beat, 2D propagation, average and
 * dose-response figures as comma-separated text. Save writes a versioned root element holding the
 * shared SettingsMEA and every recording, then writes averages through AverageWriter when the
 * averager is on. Read reverses this: it refills the same SettingsMEA and the inherited
 * recordings, then pulls averages from the companion file whose name GetAverageFileName derives
 * from the same path. Each export builds one header line from its boolean column flags, then
 * writes rows in the same column order, rounding computed doubles through DoubleToString. Data
 * must be loaded or analysed before exporting, and the settings object given to the constructor is
 * both written out and overwritten in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Globalization;
using System.IO;
using System.Text;
using Branelor.CardioTools;
using Branelor.MathTools;

namespace Branelor.CardioFileIO
{
    public class ResultsIO : Results
    {
        /// <summary>
        /// Save writes this into the Version attribute. On reading, any version above 1 goes to
        /// SettingsMEA.Read and a missing or 1 version goes to ReadPreV3, so a file saved here is
        /// always read back through Read.
        /// </summary>
        private const int writeVersion = 2;
        /// <summary>
        /// Root element name; Read and FileGUID throw when the first element of a file carries any
        /// other name.
        /// </summary>
        private const string name = "Cardio2D-Results";

        /// <summary>
        /// Settings object supplied by the caller: Save serialises it, Read overwrites it from the
        /// file, and the exports look up channels, the data-source tick, heartbeat timestamp types
        /// and doses in it. Save and Read return early when it is null; the exports do not check
        /// it.
        /// </summary>
        private SettingsMEA settingsMEA;

        /// <summary>
        /// Raised at the start of Read, after the null-settings check and before the current
        /// results are cleared.
        /// </summary>
        public event FileOpenStartEventHandler EvtFileOpenStart;
        public delegate void FileOpenStartEventHandler();

        /// <summary>
        /// Raised at the end of Read, so it only fires when parsing and averages loading finish
        /// without an exception.
        /// </summary>
        public event FileOpenFinishedEventHandler EvtFileOpenFinished;
        public delegate void FileOpenFinishedEventHandler();

        /// <summary>
        /// The settings object is kept by reference, so reading a results file also changes the
        /// caller's instance.
        /// </summary>
        public ResultsIO(SettingsMEA settings)
        {
            this.settingsMEA = settings;
        }

        /// <summary>
        /// Writes one block per recording, each mapping every channel ID of that recording to the
        /// channel's list of averages. When AverageWriter.OpenFile reports failure, the method
        /// returns without writing anything.
        /// </summary>
        public void SaveAverages(string fileName)
        {
            AverageWriter averageWriter = new AverageWriter(this.settingsMEA);
            if (averageWriter.OpenFile(fileName))
            {
                foreach (int recordingID in this.recordings.Keys)
                {
                    Dictionary<int, List<Average>> averages = new Dictionary<int, List<Average>>();
                    foreach (int channelID in this.recordings[recordingID].Channels.Keys)
                    {
                        averages.Add(channelID, this.recordings[recordingID].Channels[channelID].Averages);
                    }
                    averageWriter.SaveRecording(recordingID, averages);
                }
                averageWriter.CloseFile();
            }
        }

        /// <summary>
        /// Fills averages only for recordings and channels that are already loaded, so it must run
        /// after the recordings have been read. A file whose header Guid differs from the loaded
        /// settings' environment Guid is opened and closed without changing anything.
        /// </summary>
        private void LoadAverages(string fileName)
        {
            AverageReader averageReader = new AverageReader();
            if (averageReader.OpenFile(fileName))
            {
                if (averageReader.FileHdr.Guid == this.settingsMEA.Environment.Guid)
                {
                    foreach (int recordingID in this.recordings.Keys)
                    {
                        foreach (int channelID in this.recordings[recordingID].Channels.Keys)
                        {
                            // Clearing first means the averages are replaced rather than appended,
                            // so reading the same results twice does not duplicate them.
                            this.recordings[recordingID].Channels[channelID].Averages.Clear();
                            this.recordings[recordingID].Channels[channelID].Averages.AddRange(averageReader.GetAverages(recordingID, channelID));
                        }
                    }
                }
                averageReader.CloseFile();
            }
        }

        /// <summary>
        /// The average file name is derived by replacing the results extension; if the name lacks
        /// that extension the average extension is appended instead.
        /// </summary>
        private static string GetAverageFileName(string fileName)
        {
            // string.Replace swaps every occurrence of the results extension text anywhere in the
            // path, not only a trailing one.
            string averageFileName = fileName.Replace(ResultsFile.Extension, AverageFile.Extension);
            if (averageFileName == fileName)
                averageFileName += "." + AverageFile.Extension;
            return averageFileName;
        }

        /// <summary>
        /// Returns false without touching the disk when there are no settings or the name is empty.
        /// A null name throws at the Length check, and writer or I/O failures propagate as
        /// exceptions rather than as a false result.
        /// </summary>
        public bool Save(string fileName)
        {
            if (this.settingsMEA == null)
                return false;

            if (fileName.Length == 0)
                return false;

            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.Indent = true;
            xmlWriterSettings.IndentChars = "    ";

            // The using block closes the results file before the averages file is written.
            using (XmlWriter writer = XmlWriter.Create(fileName, xmlWriterSettings))
            {
                // Settings come right after the root start tag, which is where Read and FileGUID
                // parse them from.
                writer.WriteStartElement(name);
                writer.WriteAttributeString("Version", writeVersion.ToString());

                // create the result file with same guid as the config file
                this.settingsMEA.Write(writer);

                writer.WriteStartElement("Recordings");
                // Read loops exactly Count times calling Recording.Read, so this attribute must
                // equal the number of recordings written below.
                writer.WriteAttributeString("Count", this.recordings.Count.ToString());
                foreach (int id in this.recordings.Keys)
                {
                    this.recordings[id].Write(writer);
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.Flush();
                writer.Close();
            }

            // explicitly save averages
            if (this.settingsMEA.Analyze.AveragerOn)
            {
                // Averages go to a separate file next to the results. Read picks that file up only
                // if it exists and its Guid matches the settings written above.
                this.SaveAverages(GetAverageFileName(fileName));
            }

            return true;
        }

        /// <summary>
        /// Reads only the root element and the settings that follow it into a throwaway
        /// SettingsMEA, so this instance's settings and recordings stay untouched. A missing file
        /// is not an error here: the else branch returns a fixed Guid without reading anything.
        /// </summary>
        public Guid FileGUID(string fileName)
        {
            if (File.Exists(fileName))
            {
                XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
                using (XmlReader reader = XmlReader.Create(fileName, xmlReaderSettings))
                {
                    // Read moves to the first node, and IsStartElement calls MoveToContent, which
                    // skips an XML declaration, comments and whitespace and leaves the reader on
                    // the root element. Its boolean result is ignored because the name check below
                    // does the validation.
                    reader.Read();
                    reader.IsStartElement();

                    if (name != reader.Name)
                        throw new FieldAccessException("Wrong result file.");

                    // A file without a Version attribute is treated as version 1 and parsed with
                    // the older layout. A non-numeric value makes int.Parse throw FormatException.
                    int version = 1;
                    if (reader.GetAttribute("Version") != null)
                        version = int.Parse(reader.GetAttribute("Version"));

                    SettingsMEA settings = new SettingsMEA();
                    if (version > 1)
                        settings.Read(reader);
                    else
                        settings.ReadPreV3(reader);

                    return settings.Environment.Guid;
                }
            }
            else
            {
                return new Guid("00000000000000000000000000000000");
            }
        }

        /// <summary>
        /// The order of steps matters: settings are replaced first, then recordings are rebuilt,
        /// then averages are attached to those recordings, and only then does the finished event
        /// fire.
        /// </summary>
        public void Read(string fileName)
        {
            if (this.settingsMEA == null)
                return;

            if (this.EvtFileOpenStart != null)
                this.EvtFileOpenStart();

            // Clear runs before the file is opened, so an exception while opening or parsing
            // leaves whatever state Clear produced, and no finished event is raised.
            this.Clear();

            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
            using (XmlReader reader = XmlReader.Create(fileName, xmlReaderSettings))
            {
                // get result specific attributes
                reader.Read();
                // Positions the reader the same way as FileGUID: IsStartElement skips the
                // declaration, so the name check sees the root element.
                reader.IsStartElement();

                if (name != reader.Name)
                    throw new FieldAccessException("Wrong result file.");

                int version = 1;
                if (reader.GetAttribute("Version") != null)
                    version = int.Parse(reader.GetAttribute("Version"));

                if (version > 1)
                    this.settingsMEA.Read(reader);
                else
                    this.settingsMEA.ReadPreV3(reader);

                // Scans the remaining nodes up to the root's end tag and reacts only to a
                // non-empty Recordings element; other nodes are stepped over one at a time.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                        break;

                    if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                    {
                        if ("Recordings" == reader.Name)
                        {
                            // Count is required here: without the attribute, int.Parse receives
                            // null and throws ArgumentNullException. An empty Recordings element
                            // never reaches this line because of the IsEmptyElement test above.
                            int count = int.Parse(reader.GetAttribute("Count"));
                            for (int i = 0; i < count; i++)
                            {
                                Recording recording = new Recording();
                                recording.Read(reader);
                                // Recordings are keyed by their own RecordingID, the same IDs that
                                // the averages file and the exports use to find them.
                                this.recordings.Add(recording.RecordingID, recording);
                            }
                        }
                    }
                }
            }

            // load average files if available
            // Uses the same name as Save so the pair of files is found together.
            string averageFileName = GetAverageFileName(fileName);
            // A missing averages file is normal, for example after saving with the averager off,
            // and leaves the channels' averages as Clear left them.
            if (File.Exists(averageFileName))
            {
                this.LoadAverages(averageFileName);
            }

            if (this.EvtFileOpenFinished != null)
                this.EvtFileOpenFinished();
        }

        /// <summary>
        /// Writes one CSV row per NaPeak of the channel, in the order GetNaPeaks returns them, with
        /// the selected columns in a fixed order that the header repeats. Beat rate and inter-beat
        /// interval need the previous peak, measured at the timestamp that the recording's
        /// HBTimeStampType selects.
        /// </summary>
        public void ExportHeartBeats(string fileName, int recordingID, int channelID, bool max, bool min, bool amplitude, bool duration, bool slope, bool maxSlope, bool beatRate, bool interBeatIntervals)
        {
            FileInfo fileInfo;
            #region create file
            fileInfo = new FileInfo(fileName);
            // FileMode.Create truncates an existing file. Encoding.UTF8 writes a byte-order mark
            // first and stores the µ in the headers as UTF-8.
            FileStream fs = fileInfo.Open(FileMode.Create, FileAccess.ReadWrite);
            StreamWriter sr = new StreamWriter(fs, Encoding.UTF8);
            #endregion

            // header
            #region header
            string line = string.Empty;
            // first turns true as soon as any column block is written. Every later block checks it
            // to add its separating comma, so a line never starts with a comma.
            bool first = false;
            if (max)
            {
                if (first) line += ",";
                line += "Maximum Timestamp [µs]";
                line += ",Maximum Amplitude [nV]";
                first = true;
            }
            if (min)
            {
                if (first) line += ",";
                line += "Minimum Timestamp [µs]";
                line += ",Minimum Amplitude [nV]";
                first = true;
            }
            if (amplitude)
            {
                if (first) line += ",";
                line += "Peak-to-Peak Amplitude [nV]";
                first = true;
            }
            if (duration)
            {
                if (first) line += ",";
                line += "Peak-to-Peak Duration [µs]";
                first = true;
            }
            if (slope)
            {
                if (first) line += ",";
                line += "Peak-to-Peak Slope [V/s]";
                first = true;
            }
            if (maxSlope)
            {
                if (first) line += ",";
                line += "Max. Slope [V/s]";
                line += ",Max. Slope Timestamp [µs]";
                line += ",Max. Slope Amplitude [nV]";
                first = true;
            }
            if (beatRate)
            {
                if (first) line += ",";
                line += "Beat Rate [Hz]";
                first = true;
            }
            if (interBeatIntervals)
            {
                if (first) line += ",";
                line += "Inter-Beat-Interval [µs]";
                first = true;
            }
            sr.WriteLine(line);
            #endregion

            // content
            enHBTimeStampType tsType = this.settingsMEA.Analyze.GetRecording(recordingID).HBTimeStampType;
            // -1 marks that no earlier peak exists yet. After each peak it is replaced with the
            // timestamp that tsType chooses.
            long previousTimeStamp = -1;
            foreach (NaPeak naPeak in this.GetNaPeaks(recordingID, channelID))
            {
                line = string.Empty;
                // hasValue is reset for each peak, and a row is written only if at least one cell
                // received data.
                bool hasValue = false;
                first = false;
                if (max)
                {
                    if (first) line += ",";
                    line += naPeak.MaximumTimeStamp.ToString();
                    line += "," + naPeak.MaximumAmplitude.ToString();
                    hasValue = true;
                    first = true;
                }
                if (min)
                {
                    if (first) line += ",";
                    line += naPeak.MinimumTimeStamp.ToString();
                    line += "," + naPeak.MinimumAmplitude.ToString();
                    hasValue = true;
                    first = true;
                }
                if (amplitude)
                {
                    if (first) line += ",";
                    line += naPeak.AmplitudePeakToPeak.ToString();
                    hasValue = true;
                    first = true;
                }
                if (duration)
                {
                    if (first) line += ",";
                    line += naPeak.DurationPeakToPeak.ToString();
                    hasValue = true;
                    first = true;
                }
                if (slope)
                {
                    if (first) line += ",";
                    // Slopes are rounded to three places; timestamps and amplitudes in the other
                    // columns are written with their own ToString.
                    line += DoubleToString(naPeak.SlopePeakToPeak, 3);
                    hasValue = true;
                    first = true;
                }
                if (maxSlope)
                {
                    if (first) line += ",";
                    line += DoubleToString(naPeak.Slope, 3);
                    line += "," + naPeak.SlopeAtTimeStamp.ToString();
                    line += "," + naPeak.SlopeAtAmplitude.ToString();
                    hasValue = true;
                    first = true;
                }
                if (beatRate)
                {
                    if (first) line += ",";
                    // Nothing is written for the first peak, which leaves an empty cell when other
                    // columns follow.
                    if (previousTimeStamp != -1)
                    {
                        // Timestamps are in microseconds, so the rate in Hz is 1,000,000 divided
                        // by the interval. Peaks 800,000 µs apart give 1,000,000 / 800,000 = 1.25,
                        // written as 1.25 after rounding to three places.
                        double value = 0;
                        switch (tsType)
                        {
                            case enHBTimeStampType.Maximum: value = 1000000.0 / (naPeak.MaximumTimeStamp - previousTimeStamp); break;
                            case enHBTimeStampType.MaxSlope: value = 1000000.0 / (naPeak.SlopeAtTimeStamp - previousTimeStamp); break;
                            case enHBTimeStampType.Minimum: value = 1000000.0 / (naPeak.MinimumTimeStamp - previousTimeStamp); break;
                        }

                        line += this.DoubleToString(value, 3);
                        hasValue = true;
                    }
                    // first is set even when the cell stayed empty, so the next column still gets
                    // its comma and stays aligned with the header.
                    first = true;
                }
                if (interBeatIntervals)
                {
                    if (first) line += ",";
                    if (previousTimeStamp != -1)
                    {
                        switch (tsType)
                        {
                            // The interval is the plain difference of the two chosen timestamps;
                            // for example, 1,850,000 − 1,050,000 = 800,000 µs.
                            case enHBTimeStampType.Maximum: line += (naPeak.MaximumTimeStamp - previousTimeStamp).ToString(); break;
                            case enHBTimeStampType.MaxSlope: line += (naPeak.SlopeAtTimeStamp - previousTimeStamp).ToString(); break;
                            case enHBTimeStampType.Minimum: line += (naPeak.MinimumTimeStamp - previousTimeStamp).ToString(); break;
                        }

                        hasValue = true;
                    }
                    first = true;
                }

                // Updated only after both calculations, so they see the previous peak's timestamp
                // rather than this one's.
                switch (tsType)
                {
                    case enHBTimeStampType.Maximum: previousTimeStamp = naPeak.MaximumTimeStamp; break;
                    case enHBTimeStampType.MaxSlope: previousTimeStamp = naPeak.SlopeAtTimeStamp; break;
                    case enHBTimeStampType.Minimum: previousTimeStamp = naPeak.MinimumTimeStamp; break;
                }

                // A row can only be empty when beat rate and/or intervals are the sole selected
                // columns. That happens for the first peak, so such exports have one row fewer
                // than there are peaks.
                if (hasValue)
                    sr.WriteLine(line);
            }

            sr.Flush();
            sr.Close();
            fs.Close();
        }

        /// <summary>
        /// Writes one row per propagation path, keyed by the path's timestamp. Per-electrode values
        /// come from the NaPeak2D found for the same recording and timestamp.
        /// </summary>
        public void ExportHeartBeats2D(string fileName, int recordingID, bool latency, bool velocity, bool activeElectrodes, bool firstElectrode, bool lastElectrode, bool electrodeLatencies)
        {
            FileInfo fileInfo;
            #region create file
            fileInfo = new FileInfo(fileName);
            FileStream fs = fileInfo.Open(FileMode.Create, FileAccess.ReadWrite);
            StreamWriter sr = new StreamWriter(fs, Encoding.UTF8);
            #endregion

            // header
            #region header
            string line = "Heartbeat Timestamp [µs]";
            if (latency)
                line += ",Latency [µs]";
            if (velocity)
                line += ",Velocity [m/s]";
            if (activeElectrodes)
                line += ",Active Electrodes";
            if (firstElectrode)
                line += ",First Electrode";
            if (lastElectrode)
                line += ",Last Electrode";
            // Adds one latency column per MEA channel, named after the channel. The rows fill
            // these columns by iterating the keys of the same Channels collection, so each cell
            // lines up with its heading as long as both enumerations follow the same order.
            if (electrodeLatencies)
            {
                foreach (PropertyChannel channel in this.settingsMEA.MEA.Channels.Values)
                {
                    line += ",El." + channel.Name + " Latency [µs]";
                }
            }
            sr.WriteLine(line);
            #endregion

            // content
            foreach (PropagationPath propagationPath in this.GetPropagationPath(recordingID))
            {
                line = propagationPath.TimeStamp.ToString();
                // The active-electrode column counts the entries in this peak's Latencies map, one
                // per electrode that has a latency for this beat.
                NaPeak2D naPeak2d = this.GetNaPeak2D(recordingID, propagationPath.TimeStamp);
                if (latency)
                    line += "," + propagationPath.Complete.Latency.ToString();
                if (velocity)
                    line += "," + this.DoubleToString(propagationPath.Complete.Velocity, 3);
                if (activeElectrodes)
                    line += "," + naPeak2d.Latencies.Count.ToString();
                // First and last electrode names are looked up by the path's FromChID and ToChID
                // in the MEA channel table, so those IDs must exist there.
                if (firstElectrode)
                    line += "," + this.settingsMEA.MEA.Channels[propagationPath.Complete.FromChID].Name;
                if (lastElectrode)
                    line += "," + this.settingsMEA.MEA.Channels[propagationPath.Complete.ToChID].Name;
                if (electrodeLatencies)
                {
                    foreach (int chID in this.settingsMEA.MEA.Channels.Keys)
                    {
                        // A comma is added for every channel before its value. An electrode with
                        // no latency, or a negative one, therefore still yields an empty cell and
                        // keeps later columns in place.
                        line += ",";
                        if (naPeak2d.Latencies.ContainsKey(chID) && naPeak2d.Latencies[chID] >= 0)
                            line += naPeak2d.Latencies[chID].ToString();
                    }
                }

                sr.WriteLine(line);
            }

            sr.Flush();
            sr.Close();
            fs.Close();
        }

        /// <summary>
        /// Writes the stored average waveform of one channel, one row per sample.
        /// </summary>
        public void ExportAverage(string fileName, int recordingID, int channelID, bool mean, bool standardDeviation)
        {
            FileInfo fileInfo;
            #region create file
            fileInfo = new FileInfo(fileName);
            FileStream fs = fileInfo.Open(FileMode.Create, FileAccess.ReadWrite);
            StreamWriter sr = new StreamWriter(fs, Encoding.UTF8);
            #endregion

            Average average = this.GetAverage(recordingID, channelID);
            // n in both headers is the Samples count of the average, or 0 when there is no
            // average. Without an average, only the header line is written.
            int samples = 0;
            if (average != null)
                samples = average.Samples;

            // header
            #region header
            string line = "Timestamp [µs]";
            if (mean)
                line += ",Mean Amplitude [nV] (n=" + samples.ToString() + ")";
            if (standardDeviation)
                line += ",Standard Deviation [nV] (n=" + samples.ToString() + ")";
            sr.WriteLine(line);
            #endregion

            // content
            if (average != null)
            {
                // Row timestamps start at the average's From and step by the data-source tick for
                // each sample: From 1,000 with tick 100 gives 1,000, 1,100, 1,200 and so on.
                long ts = average.From;
                // The row count follows Mean.Length, and StdDev is read at the same index.
                for (int n = 0; n < average.Mean.Length; n++)
                {
                    line = ts.ToString();
                    if (mean)
                        line += "," + average.Mean[n].ToString();
                    if (standardDeviation)
                        line += "," + average.StdDev[n].ToString();

                    sr.WriteLine(line);
                    ts += this.settingsMEA.DataSource.Tick;
                }
            }

            sr.Flush();
            sr.Close();
            fs.Close();
        }

        /// <summary>
        /// Summarises one channel across every recording: each recording gets a row with its dose,
        /// beat count, and the mean and standard deviation from TBUtil.Ave for each selected
        /// measure.
        /// </summary>
        public void ExportDoseResponse(string fileName, int channelID, bool naPeakAmp, bool naPeakDuration, bool naPeakSlope, bool naPeakMaxSlope, bool hbInterval, bool heartRate, bool qt, bool qtAmp)
        {
            FileInfo fileInfo;
            #region create file
            fileInfo = new FileInfo(fileName);
            FileStream fs = fileInfo.Open(FileMode.Create, FileAccess.ReadWrite);
            StreamWriter sr = new StreamWriter(fs, Encoding.UTF8);
            #endregion

            string line;
            #region header
            line = "Recording ID,Dose [pM],Heartbeats";
            if (naPeakAmp)
                line += ",NaPeak Amplitude Mean [nV],NaPeak Amplitude StdDev [nV]";
            if (naPeakDuration)
                line += ",NaPeak Duration Mean [µs],NaPeak Duration StdDev [µs]";
            if (naPeakSlope)
                line += ",NaPeak Slope Mean [V/s],NaPeak Slope StdDev [V/s]";
            if (naPeakMaxSlope)
                line += ",NaPeak MaxSlope Mean [V/s],NaPeak MaxSlope StdDev [V/s]";
            if (hbInterval)
                line += ",Heartbeat Interval Mean [µs],Heartbeat Interval StdDev [µs]";
            if (heartRate)
                line += ",Heart Rate Mean [Hz],Heart Rate StdDev [Hz]";
            if (qt)
                line += ",FP End Marker Timestamp [µs]";
            if (qtAmp)
                line += ",FP End Marker Amplitude [nV]";
            sr.WriteLine(line);
            #endregion

            #region content
            foreach (Recording rec in this.recordings.Values)
            {
                line = rec.RecordingID.ToString();
                // The dose is taken from the experiment settings only for compound experiments;
                // any other experiment type writes 0.
                if (this.settingsMEA.Experiment.Experiment == enExperiment.Compound)
                    line += "," + this.settingsMEA.Experiment.GetDose(rec.RecordingID).ToString();
                else
                    line += "," + 0.ToString();

                int heartbeats = 0;
                List<long> naPeakAmps = new List<long>();
                List<long> naPeakDurations = new List<long>();
                List<double> naPeakSlopes = new List<double>();
                List<double> naPeakMaxSlopes = new List<double>();
                List<long> hbIntervals = new List<long>();
                List<double> heartRates = new List<double>();
                long fpEndMarkerTimestamp = 0;
                long fpEndMarkerAmplitude = 0;

                // A recording without this channel keeps heartbeats at 0 and all lists empty, so
                // each selected statistic pair is written as two empty cells.
                if (rec.Channels.ContainsKey(channelID))
                {
                    Channel channel = rec.Channels[channelID];
                    // Heartbeats counts peaks, while intervals and rates get one entry fewer
                    // because the first peak has no predecessor: 5 peaks give 4 intervals.
                    heartbeats = channel.NaPeaks.Count;
                    enHBTimeStampType tsType = this.settingsMEA.Analyze.GetRecording(rec.RecordingID).HBTimeStampType;
                    long previousTimeStamp = -1;
                    foreach (NaPeak naPeak in channel.NaPeaks)
                    {
                        naPeakAmps.Add(naPeak.AmplitudePeakToPeak);
                        naPeakDurations.Add(naPeak.DurationPeakToPeak);
                        naPeakSlopes.Add(naPeak.SlopePeakToPeak);
                        naPeakMaxSlopes.Add(naPeak.Slope);

                        if (previousTimeStamp != -1)
                        {
                            switch (tsType)
                            {
                                case enHBTimeStampType.Maximum:
                                    hbIntervals.Add(naPeak.MaximumTimeStamp - previousTimeStamp);
                                    // Each interval is turned into its own rate before averaging,
                                    // so the rate column is a statistic over per-beat rates. For
                                    // example, intervals of 800,000 and 1,000,000 µs enter as 1.25
                                    // and 1.0 Hz.
                                    heartRates.Add(1000000.0 / (naPeak.MaximumTimeStamp - previousTimeStamp));
                                    break;
                                case enHBTimeStampType.MaxSlope:
                                    hbIntervals.Add(naPeak.SlopeAtTimeStamp - previousTimeStamp);
                                    heartRates.Add(1000000.0 / (naPeak.SlopeAtTimeStamp - previousTimeStamp));
                                    break;
                                case enHBTimeStampType.Minimum:
                                    hbIntervals.Add(naPeak.MinimumTimeStamp - previousTimeStamp);
                                    heartRates.Add(1000000.0 / (naPeak.MinimumTimeStamp - previousTimeStamp));
                                    break;
                            }
                        }

                        switch (tsType)
                        {
                            case enHBTimeStampType.Maximum: previousTimeStamp = naPeak.MaximumTimeStamp; break;
                            case enHBTimeStampType.MaxSlope: previousTimeStamp = naPeak.SlopeAtTimeStamp; break;
                            case enHBTimeStampType.Minimum: previousTimeStamp = naPeak.MinimumTimeStamp; break;
                        }
                    }

                    // Only the first entry of QTIntervalsFromAverage is used, and only when its T
                    // timestamp is positive; otherwise both marker values stay 0.
                    if (channel.QTIntervalsFromAverage.Count > 0 && channel.QTIntervalsFromAverage.Values.First().TTimeStamp > 0)
                    {
                        fpEndMarkerTimestamp = channel.QTIntervalsFromAverage.Values.First().TTimeStamp;
                        fpEndMarkerAmplitude = channel.QTIntervalsFromAverage.Values.First().TAmplitude;
                    }
                }

                line += "," + heartbeats.ToString();

                if (naPeakAmp)
                {
                    if (naPeakAmps.Count > 0)
                    {
                        // Integer measures are converted to double for TBUtil.Ave and rounded to
                        // whole units; slopes and rates below keep three decimals.
                        AveResult result = TBUtil.Ave(Array.ConvertAll(naPeakAmps.ToArray(), x => (double)x));
                        line += "," + this.DoubleToString(result.mean, 0) + "," + this.DoubleToString(result.stdDev, 0);
                    }
                    else
                        line += ",,";
                }

                if (naPeakDuration)
                {
                    if (naPeakDurations.Count > 0)
                    {
                        AveResult result = TBUtil.Ave(Array.ConvertAll(naPeakDurations.ToArray(), x => (double)x));
                        line += "," + this.DoubleToString(result.mean, 0) + "," + this.DoubleToString(result.stdDev, 0);
                    }
                    else
                        line += ",,";
                }

                if (naPeakSlope)
                {
                    if (naPeakSlopes.Count > 0)
                    {
                        AveResult result = TBUtil.Ave(naPeakSlopes.ToArray());
                        line += "," + this.DoubleToString(result.mean, 3) + "," + this.DoubleToString(result.stdDev, 3);
                    }
                    else
                        line += ",,";
                }

                if (naPeakMaxSlope)
                {
                    if (naPeakMaxSlopes.Count > 0)
                    {
                        AveResult result = TBUtil.Ave(naPeakMaxSlopes.ToArray());
                        line += "," + this.DoubleToString(result.mean, 3) + "," + this.DoubleToString(result.stdDev, 3);
                    }
                    else
                        line += ",,";
                }

                if (hbInterval)
                {
                    if (hbIntervals.Count > 0)
                    {
                        AveResult result = TBUtil.Ave(Array.ConvertAll(hbIntervals.ToArray(), x => (double)x));
                        line += "," + this.DoubleToString(result.mean, 0) + "," + this.DoubleToString(result.stdDev, 0);
                    }
                    else
                        line += ",,";
                }

                if (heartRate)
                {
                    if (heartRates.Count > 0)
                    {
                        AveResult result = TBUtil.Ave(heartRates.ToArray());
                        line += "," + this.DoubleToString(result.mean, 3) + "," + this.DoubleToString(result.stdDev, 3);
                    }
                    else
                        line += ",,";
                }

                if (qt)
                {
                    line += ",";
                    // A timestamp of 0 means no marker was taken, which leaves the cell empty.
                    if (fpEndMarkerTimestamp > 0)
                        line += fpEndMarkerTimestamp.ToString();
                }
                if (qtAmp)
                {
                    line += ",";
                    // The amplitude cell is also gated on the timestamp, so a marker with a
                    // positive timestamp fills both cells and any other marker fills neither.
                    if (fpEndMarkerTimestamp > 0)
                        line += fpEndMarkerAmplitude.ToString();
                }

                sr.WriteLine(line);
            }
            #endregion

            sr.Flush();
            sr.Close();
            fs.Close();
        }

        /// <summary>
        /// Per recording, Heartbeats is the number of propagation paths, and the latency and
        /// velocity statistics come from each path's Complete segment.
        /// </summary>
        public void ExportDoseResponse2D(string fileName, bool latency, bool velocity, bool activeElectrodes)
        {
            FileInfo fileInfo;
            #region create file
            fileInfo = new FileInfo(fileName);
            FileStream fs = fileInfo.Open(FileMode.Create, FileAccess.ReadWrite);
            StreamWriter sr = new StreamWriter(fs, Encoding.UTF8);
            #endregion

            string line;
            #region header
            line = "Recording ID,Dose [pM],Heartbeats";
            if (latency)
                line += ",Latency Mean [µs],Latency StdDev [µs]";
            if (velocity)
                line += ",Velocity Mean [m/s],Velocity StdDev [m/s]";
            if (activeElectrodes)
                line += ",Active Electrodes Mean,Active Electrodes StdDev";
            sr.WriteLine(line);
            #endregion

            #region content
            foreach (Recording rec in this.recordings.Values)
            {
                line = rec.RecordingID.ToString();
                if (this.settingsMEA.Experiment.Experiment == enExperiment.Compound)
                    line += "," + this.settingsMEA.Experiment.GetDose(rec.RecordingID).ToString();
                else
                    line += "," + 0.ToString();

                List<long> latencies = new List<long>();
                List<double> velocities = new List<double>();
                foreach (PropagationPath propagationPath in rec.PropagationPaths)
                {
                    latencies.Add(propagationPath.Complete.Latency);
                    velocities.Add(propagationPath.Complete.Velocity);
                }

                List<int> activeElecs = new List<int>();
                // Active electrodes come from the recording's 2D peaks rather than from the
                // propagation paths, so their statistics are computed over that separate list.
                foreach (NaPeak2D naPeak2d in this.GetNaPeaks2D(rec.RecordingID))
                {
                    activeElecs.Add(naPeak2d.Latencies.Count);
                }

                line += "," + latencies.Count.ToString();

                if (latency)
                {
                    if (latencies.Count > 0)
                    {
                        AveResult result = TBUtil.Ave(Array.ConvertAll(latencies.ToArray(), x => (double)x));
                        line += "," + this.DoubleToString(result.mean, 0) + "," + this.DoubleToString(result.stdDev, 0);
                    }
                    else
                        line += ",,";
                }

                if (velocity)
                {
                    if (velocities.Count > 0)
                    {
                        AveResult result = TBUtil.Ave(velocities.ToArray());
                        line += "," + this.DoubleToString(result.mean, 3) + "," + this.DoubleToString(result.stdDev, 3);
                    }
                    else
                        line += ",,";
                }

                if (activeElectrodes)
                {
                    if (activeElecs.Count > 0)
                    {
                        AveResult result = TBUtil.Ave(Array.ConvertAll(activeElecs.ToArray(), x => (double)x));
                        // Counts are averaged as doubles and kept to three decimals, since the
                        // mean of whole counts can be fractional: 3 and 4 give 3.5.
                        line += "," + this.DoubleToString(result.mean, 3) + "," + this.DoubleToString(result.stdDev, 3);
                    }
                    else
                        line += ",,";
                }

                sr.WriteLine(line);
            }
            #endregion

            sr.Flush();
            sr.Close();
            fs.Close();
        }

        /// <summary>
        /// Rounds half away from zero and formats with the invariant culture, so the decimal
        /// separator is always a dot and never collides with the comma delimiter. For example, 2.5
        /// at zero places gives "3" and -2.5 gives "-3". Trailing zeros are not padded, so 1.5 at
        /// three places stays "1.5".
        /// </summary>
        private string DoubleToString(double originalDouble, int decimalPlaces)
        {
            return Math.Round(originalDouble, decimalPlaces, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture);
        }
    }
}
