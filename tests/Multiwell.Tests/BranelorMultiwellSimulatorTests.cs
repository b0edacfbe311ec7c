/*
 * Tests a simulated multiwell headstage in three steps: it makes and connects the fake device,
 * streams its data, and checks what comes out. ConnectedSimulator gives each test its own
 * FakeXpress with a 24-well plate inserted. Acquire then runs the data source until enough
 * electrode packets have arrived. The tests check the packet timing and layout, feed the packets
 * to the spike and beat detectors, and record them with a Recorder. The recording is read back
 * through AnalogFileReader into a RawDataCache and must cover well A1 from time 0.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Branelor.DataStream;
using Branelor.Multiwell.Cardio;
using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.Neuro;
using Branelor.Multiwell.RawData;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Simulator;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using GalmeNex;
using VelvaVia;
using WelviNia;
using Xunit;

namespace Multiwell.Tests
{
    public class BranelorMultiwellSimulatorTests
    {
        [Fact]
        public void StartedDataSourceSendsConsecutiveChunksForEveryElectrodeOfTheInsertedPlate()
        {
            var xpress = ConnectedSimulator();
            // These IDs come from the plate that ConnectedSimulator's connect inserted; the sorted
            // packet keys below must equal them.
            var electrodes = xpress.DataSource.Settings.OutputStreamElectrodeData.Entities.GetIDs();

            var packets = Acquire(xpress, 3);

            Assert.NotEmpty(electrodes);
            // Acquire stops the source only after the count is reached, so more than three packets
            // may arrive.
            Assert.True(packets.Count >= 3);
            // 100 ms a packet, each starting where the last one ended, one chunk of 100 ms / tick samples per electrode.
            Assert.Equal(new long[] { 0, 100_000, 200_000 }, packets.Take(3).Select(p => p.From));
            Assert.All(packets, p => Assert.Equal(p.From + 100_000, p.To));
            Assert.All(packets, p => Assert.Equal(electrodes, p.Data.Keys.OrderBy(k => k)));
            // Each chunk holds one packet's span divided by the tick; for example, a tick of 50
            // would give 2000 samples.
            Assert.All(packets.SelectMany(p => p.Data.Values), c => Assert.Equal(100_000 / xpress.DataSource.Settings.Tick, c.Data.Length));
        }

        [Fact]
        public void SpikeAndBeatDetectorsFindThePeaksOfTheSimulatorsData()
        {
            var xpress = ConnectedSimulator();
            // Both detectors watch only this first electrode channel.
            var channel = xpress.DataSource.Settings.OutputStreamElectrodeData.Entities.GetItems().Values.First();

            // The Neuro spike detector at ±5 SD of the channel's own signal, the Cardio beat detector at its defaults (-10 SD).
            var spikeDetector = new SpikeDetector(1, "Spikes", false);
            spikeDetector.Settings.InputAnalogStream.Entities.Add(channel);
            spikeDetector.AddDetector(channel.ID);
            // This runs before any data is processed.
            spikeDetector.EstimateAbsoluteThresholdsFromStatistics();
            var beatDetector = new HBDetector(2, "HB", false);
            beatDetector.Settings.Plate = xpress.PlateHandler.Plate;
            beatDetector.Settings.InputAnalogStream.Entities.Add(channel);
            beatDetector.AddDetector(channel.ID);
            beatDetector.Reset();
            var spikes = new List<long>();
            var beats = new List<long>();
            spikeDetector.EvtSpikeTimeStamps += (s, e) => spikes.AddRange(e.TimeStamps);
            beatDetector.EvtHBParameters += (s, e) => beats.Add(e.HBTimeStamp);

            // Thirty-five 100 ms packets give about 3.5 s of signal, enough for several
            // one-a-second peaks after the threshold second.
            foreach (var p in Acquire(xpress, 35))
            {
                // Each packet is cut down to the watched channel's chunk and wrapped under key 0.
                // The same dictionary goes to both detectors.
                var work = new Dictionary<int, RawDataPacket<int>> { { 0, new RawDataPacket<int>(p.From, p.To, new Dictionary<int, DataChunk<int>> { { channel.ID, p.Data[channel.ID] } }) } };
                spikeDetector.DoWork(work);
                beatDetector.DoWork(work);
            }

            // A peak a second: after the first second (thresholds), spikes and beats are found.
            Assert.True(spikes.Count >= 2, spikes.Count + " spikes");
            Assert.True(beats.Count >= 2, beats.Count + " beats");
        }

        /// <summary>
        /// Recorded as the Screen records: on the data source's start the recorder starts and the recording
        /// starts at 0, and packets are written once the experiment runs, when that start is done (the
        /// Screen's takes longer than a chunk). Read back by the Analyzer's reader, the raw data cache holds
        /// well A1's channels from 0 on.
        /// </summary>
        [Fact]
        public void RecordingOfTheStartedDataSourceIsInTheRawDataCacheFromTime0()
        {
            var xpress = ConnectedSimulator();
            InfoStreamAnalog electrodes = xpress.DataSource.Settings.OutputStreamElectrodeData;
            // Only the channels of group 0 are recorded and later checked.
            List<int> channels = electrodes.Entities.GetItems(0).Select(ch => ch.ID).ToList();
            string path = Path.GetTempFileName();
            var recorder = new Recorder(Recorder.enFileType.RawData, Guid.NewGuid()) { LabBook = new LabBook() };
            // The writer is limited to well 0 and those channels, and the serial matches the
            // simulator's headstage.
            recorder.UpdateFileWriter(new RecorderInfoCollection { new RecorderInfo { CompoundID = "C-1", WellIDs = new List<int> { 0 }, ChannelIDs = channels,
                FileNames = new FileNameCreator.MultiwellFileName { RawDataFile = path } } }, xpress.PlateHandler.Plate, "12345", 0);
            InfoStreamEvent phases = EventStreamCreator.CreatePhaseEventStream();
            int recordingStart = EventStreamCreator.GetExperimentStateID(EventStreamCreator.enExperimentStateChange.RecordingStart);
            int recordingStop = EventStreamCreator.GetExperimentStateID(EventStreamCreator.enExperimentStateChange.RecordingStop);
            // The phase stream gates both the electrode stream and itself between the
            // RecordingStart and RecordingStop events.
            recorder.AddStream(electrodes, phases, recordingStart, recordingStop);
            recorder.AddStream(phases, phases, recordingStart, recordingStop);
            bool running = false;
            int written = 0;
            xpress.DataSource.EvtAcquisitionState += (s, e) =>
            {
                // Only the Start state starts the recorder; every other state change is ignored.
                if (e.State != DataSource.enAcquisitionState.Start)
                    return;
                recorder.Start(Guid.NewGuid(), 0);
                // RecordingStart is sent at time 0, which opens the gate, so the recording is
                // expected to begin at 0.
                recorder.EventStream(phases.Stream, recordingStart, 0, 0, new long[0]);
                Thread.Sleep(300); // the rest of the Screen's StartExperiment (settings files, phases)
                // Packets are let through only after the simulated start work, as the Screen does.
                running = true;
            };
            // The lock is shared with the wait and the stop. Exactly five packets (500 ms) are
            // written once running, matching the 0 to 500,000 range read back below.
            xpress.DataSource.EvtElectrodeData += (s, e) => { lock (recorder) if (running && written++ < 5) recorder.AnalogStream(e.Stream, e.DataPacket); };
            xpress.DataSource.Start();
            // The wait gives up after 10 s; if fewer than five packets came in, the cache check
            // below fails.
            SpinWait.SpinUntil(() => { lock (recorder) return written >= 5; }, 10000);
            xpress.DataSource.Stop();
            // Stopping under the lock keeps an in-flight AnalogStream call from overlapping the
            // recorder's stop.
            lock (recorder)
                recorder.Stop();

            var cache = new RawDataCache();
            var well = new WellIdentifier(Guid.NewGuid(), 0);
            var dose = new InfoDose("Control", 0);
            // The dose range matches the five written 100,000-long packets.
            dose.SetTimeRange(new TimeRange(0, 500_000));
            var reader = new AnalogFileReader();
            var finished = new ManualResetEventSlim();
            // Each chunk goes into the cache under its channel's own tick, looked up from the
            // electrode stream.
            reader.EvtRawData += (s, e) => { foreach (DataChunk<int> chunk in e.Data.Data.Values) cache.Add(chunk, well, dose, chunk.ID, electrodes.Entities.GetItem(chunk.ID).Tick); };
            // The reader's FinishRecording state is the only signal that reading is done.
            reader.EvtReaderState += (s, e) => { if (e.State == DispatcherBase.enState.FinishRecording) finished.Set(); };
            reader.FileOpen(path);
            reader.Start(electrodes.Stream, channels, new DispatcherBase.RegionOfInterest { From = 0, To = 500_000 });
            Assert.True(finished.Wait(10000));
            reader.FileClose();
            File.Delete(path);

            // On failure, the message shows where the cached data of that channel actually starts.
            Assert.All(channels, ch => Assert.True(cache.Contains(well, "Control", ch, 0, 500_000), "channel " + ch + " from " + cache[well]["Control"][ch].From));
        }

        private static FakeXpress ConnectedSimulator()
        {
            var xpress = new FakeXpress();
            var settings = new DataSourceSettings { SerialNumber = "12345", SelectedDataSource = DataSourceSettings.enDataSource.MultiwellMEA };
            // The serial number here must match the one passed to Connect for the headstage to be
            // found.
            xpress.AddAvailableMultiwellHeadstage(new FakeHeadstageState(settings, true, InfoPlate.enPlateLayout.Plate_24W700_100FMC, 24));
            // Connecting inserts the headstage's plate, which gives the data source its electrodes.
            xpress.Connect(new InfoHeadstage("12345"), false);
            return xpress;
        }

        /// <summary>The electrode packets of a run of the data source until it has sent count of them (or 20 s).</summary>
        private static List<RawDataPacket<int>> Acquire(FakeXpress xpress, int count)
        {
            var packets = new List<RawDataPacket<int>>();
            // The handler is added on each call and never removed, and it adds under the same lock
            // used for the final copy.
            xpress.DataSource.EvtElectrodeData += (s, e) => { lock (packets) packets.Add(e.DataPacket); };
            xpress.DataSource.Start();
            var watch = Stopwatch.StartNew();
            // The loop polls every 50 ms and ends at the count or after 20 s, whichever comes
            // first.
            while (packets.Count < count && watch.ElapsedMilliseconds < 20000)
                Thread.Sleep(50);
            xpress.DataSource.Stop();
            lock (packets)
                return packets.ToList();
        }
    }
}
