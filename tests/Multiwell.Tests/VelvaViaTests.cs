/*
 * Tests VelvaVia's data source handling without hardware. Source pushes hand-made samples straight
 * into the base class's ProcessData, so the digital-in triggers can be checked packet by packet. A
 * stimulus configuration test checks value equality and hashing. The last test records simulator
 * packets with the Recorder and replays the file through FileReplayerDataSource, then compares the
 * samples. Each test connects with the ReplayFile data source, which the existing comments note
 * needs no device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Branelor.DataStream;
using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Simulator;
using Branelor.Multiwell.Utilities;
using GalmeNex;
using VelvaVia;
using Xunit;

namespace Multiwell.Tests
{
    public class VelvaViaTests
    {
        /// <summary>
        /// Initialize always succeeds here, so Start runs without a device.
        /// </summary>
        private class Source : DataSource
        {
            public Source(VelvaVia.VelvaVia xpress) : base(xpress) { }

            public override bool Initialize() => true;

            /// <summary>
            /// Each push forms one packet: electrode samples under channel 0, with the matching
            /// digital-in samples on the source's digital-in channel.
            /// </summary>
            public void Push(int[] electrode, int[] digitalIn)
            {
                var data = new Data();
                data.Electrode[0] = electrode;
                data.Digital[DigitalInChannelID] = digitalIn;
                ProcessData(data);
            }
        }

        [Fact]
        public void RecordingStopTriggerSplitsThePacketAndStreamsEachSampleOnce()
        {
            // The LED stimulator of VelvaVia loads its plate layouts, shipped in PlateLayouts, on construction.
            var xpress = new VelvaVia.VelvaVia();
            // A replayed file needs no device, so this connects without hardware.
            xpress.SetDataSource(DataSourceSettings.enDataSource.ReplayFile);
            xpress.Connect(new InfoHeadstage("replay"), false);

            var source = new Source(xpress);
            // The stop trigger only counts because recording is gated by digital in.
            source.Settings.DigitalInSettings.RecordingTriggerSource = DigitalInSettings.enRecordingTriggerSource.DigitalIn;
            var streamed = new List<RawDataPacket<int>>();
            int stops = 0;
            source.EvtElectrodeData += (s, e) => streamed.Add(e.DataPacket);
            source.EvtRecordingStopTriggerFound += (s, e) => stops++;
            source.Start();
            // The recording gate (bit 1 of digital in) falls on the last sample of the second packet;
            // the newest packet is held back, so the third one pushes the second out.
            source.Push(new[] { 0, 1, 2, 3 }, new[] { 2, 2, 2, 2 });
            // The value 2 keeps bit 1 high, so the gate falls only at sample 7.
            source.Push(new[] { 4, 5, 6, 7 }, new[] { 2, 2, 2, 0 });
            // This packet pushes the second one out. Its samples lie after the stop and do not
            // appear in the streamed data.
            source.Push(new[] { 8, 9, 10, 11 }, new[] { 0, 0, 0, 0 });
            source.Finish();

            Assert.Equal(1, stops);
            // Samples 0 to 7 each arrive exactly once, so the split repeats and drops nothing.
            Assert.Equal(Enumerable.Range(0, 8), streamed.SelectMany(p => p.Data[0].Data));
            // The second packet is split at the stop into samples 4 to 6 and sample 7, giving
            // start ticks 0, 4 and 7.
            Assert.Equal(new long[] { 0, 4, 7 }, streamed.Select(p => p.From / source.Settings.Tick));
        }

        /// <summary>An experiment trigger already high when acquisition starts is no start; the next rising edge is.</summary>
        [Fact]
        public void ExperimentTriggerHighAtStartIsNoStartEdge()
        {
            var xpress = new VelvaVia.VelvaVia();
            xpress.SetDataSource(DataSourceSettings.enDataSource.ReplayFile);
            xpress.Connect(new InfoHeadstage("replay"), false);

            var source = new Source(xpress);
            // Here the experiment start comes from digital in, bit 0.
            source.Settings.DigitalInSettings.ExperimentTriggerSource = DigitalInSettings.enExperimentTriggerSource.DigitalIn;
            int starts = 0;
            source.EvtExperimentStartTriggerFound += (s, e) => starts++;
            source.Start();
            // The trigger (bit 0 of digital in) is high from the first sample, then falls and rises again.
            source.Push(new[] { 0, 1, 2, 3 }, new[] { 1, 1, 1, 1 });
            // A level that is high from the first sample gives no start, because no rising edge
            // was seen.
            Assert.Equal(0, starts);
            source.Push(new[] { 4, 5, 6, 7 }, new[] { 0, 0, 1, 1 });
            // The trigger falls at sample 4 and rises at sample 6, which is the first and only
            // start edge.
            Assert.Equal(1, starts);
        }

        /// <summary>Two stimulus configurations with the same steps in their own lists hash alike, so a set keeps one.</summary>
        [Fact]
        public void EqualStimulusConfigurationsHashAlike()
        {
            // Each call builds new step lists, so equality must compare the steps' contents rather
            // than the list instances.
            StimulusConfiguration Make() => new StimulusConfiguration
            {
                Duration = 1000,
                Pattern = { new GalmeNex.StimulatorSettings.StimulusStep(100, 500) },
                SyncBlanking = { new GalmeNex.StimulatorSettings.SyncBlankingStep(true, false, 500) }
            };
            Assert.Equal(Make(), Make());
            // A set keeps one of the two only if their hash codes match as well as Equals.
            Assert.Single(new HashSet<StimulusConfiguration> { Make(), Make() });
        }

        [Fact]
        public void ReplayerDataSourceStreamsTheSamplesTheRecorderWroteFromTheSimulator()
        {
            // Five packets of the simulator's electrode, auxiliary and digital streams, as the Screen records them.
            var xpress = new FakeXpress();
            xpress.AddAvailableMultiwellHeadstage(new FakeHeadstageState(new DataSourceSettings { SerialNumber = "12345", SelectedDataSource = DataSourceSettings.enDataSource.MultiwellMEA },
                true, InfoPlate.enPlateLayout.Plate_24W700_100FMC, 24));
            xpress.Connect(new InfoHeadstage("12345"), false);
            DataSourceSettings live = xpress.DataSource.Settings;
            var packets = new List<(Guid Stream, RawDataPacket<int> Packet)>();
            // One handler collects all three streams and tags each packet with its stream ID so
            // the electrode packets can be picked out later.
            EventHandler<DataEventArgs> collect = (s, e) => { lock (packets) packets.Add((e.Stream, e.DataPacket)); };
            xpress.DataSource.EvtElectrodeData += collect;
            xpress.DataSource.EvtAuxiliaryData += collect;
            xpress.DataSource.EvtDigitalData += collect;
            xpress.DataSource.Start();
            // Fifteen packets are meant as five from each of the three streams.
            SpinWait.SpinUntil(() => { lock (packets) return packets.Count >= 15; }, 10000);
            xpress.DataSource.Stop();

            string path = Path.GetTempFileName();
            var recorder = new Recorder(Recorder.enFileType.RawData, Guid.NewGuid()) { LabBook = new LabBook() };
            var infos = new RecorderInfoCollection();
            infos.Add(new RecorderInfo { CompoundID = "C-1", WellIDs = live.OutputStreamElectrodeData.Entities.GetGroupIDs(),
                ChannelIDs = live.OutputStreamElectrodeData.Entities.GetIDs(), FileNames = new FileNameCreator.MultiwellFileName { RawDataFile = path } });
            recorder.UpdateFileWriter(infos, new InfoPlate(InfoPlate.enPlateLayout.Plate_24W700_100FMC), "12345", 0);
            InfoStreamEvent phases = EventStreamCreator.CreatePhaseEventStream();
            // An empty dilution series still yields a "Control" dose with start and stop IDs.
            var (doses, doseIDs) = EventStreamCreator.CreateDoseEventStream(new DilutionSeries(new long[0], true, false));
            int Phase(EventStreamCreator.enExperimentStateChange state) => EventStreamCreator.GetExperimentStateID(state);
            // The data streams are gated by the recording start and stop; the phase and dose
            // streams below are gated by the experiment start and stop.
            foreach (InfoStreamBase stream in new InfoStreamBase[] { live.OutputStreamElectrodeData, live.OutputStreamAuxiliaryData, live.OutputStreamDigitalData })
                recorder.AddStream(stream, phases, Phase(EventStreamCreator.enExperimentStateChange.RecordingStart), Phase(EventStreamCreator.enExperimentStateChange.RecordingStop));
            recorder.AddStream(phases, phases, Phase(EventStreamCreator.enExperimentStateChange.ExperimentStart), Phase(EventStreamCreator.enExperimentStateChange.ExperimentStop));
            recorder.AddStream(doses, phases, Phase(EventStreamCreator.enExperimentStateChange.ExperimentStart), Phase(EventStreamCreator.enExperimentStateChange.ExperimentStop));
            recorder.Start(Guid.NewGuid(), 0);
            // At time 0 the experiment, then the Control dose, then the recording are opened in
            // that order, so each gate is open before data arrives.
            foreach ((InfoStreamEvent stream, int id) in new[] { (phases, Phase(EventStreamCreator.enExperimentStateChange.ExperimentStart)), (doses, doseIDs["Control"].startId),
                (phases, Phase(EventStreamCreator.enExperimentStateChange.RecordingStart)) })
                recorder.EventStream(stream.Stream, id, 0, 0, new long[0]);
            foreach (var p in packets.Take(15))
                recorder.AnalogStream(p.Stream, p.Packet);
            // At 500,000 the same events close in reverse order: recording, dose, then experiment.
            foreach ((InfoStreamEvent stream, int id) in new[] { (phases, Phase(EventStreamCreator.enExperimentStateChange.RecordingStop)), (doses, doseIDs["Control"].stopId),
                (phases, Phase(EventStreamCreator.enExperimentStateChange.ExperimentStop)) })
                recorder.EventStream(stream.Stream, id, 500_000, 0, new long[0]);
            recorder.Stop();

            var player = new VelvaVia.VelvaVia();
            player.SetDataSource(DataSourceSettings.enDataSource.ReplayFile);
            player.Connect(new InfoHeadstage("replay"), false);
            var replayer = (FileReplayerDataSource)player.DataSource;
            replayer.Settings.ReplayFileName = path;
            // The replayer must accept the recorded file before its channels can be listed.
            Assert.True(replayer.Initialize());
            // Every channel found in the file is added to the output stream so that all channels
            // are replayed.
            foreach (InfoChannel ch in replayer.AvailableChannels.Values)
                replayer.Settings.OutputStreamElectrodeData.Entities.Add(ch);
            var replayed = new List<RawDataPacket<int>>();
            var finished = new ManualResetEventSlim();
            replayer.EvtElectrodeData += (s, e) => replayed.Add(e.DataPacket);
            // Only the FinishRecording state ends the wait below.
            replayer.EvtDispatcherState += (s, e) => { if (e.State == FileReplayerDataSource.enDispatcherState.FinishRecording) finished.Set(); };
            replayer.Start();
            Assert.True(finished.Wait(10000));
            replayer.Stop();
            File.Delete(path);

            // The newest packet is held back, so the replay streams the first four of the five packets, sample for sample.
            var recorded = packets.Take(15).Where(p => p.Stream == live.OutputStreamElectrodeData.Stream).Select(p => p.Packet).ToList();
            // For each channel, the replayed samples must equal the first four recorded packets in
            // order.
            foreach (int ch in live.OutputStreamElectrodeData.Entities.GetIDs())
                Assert.Equal(recorded.Take(4).SelectMany(p => p.Data[ch].Data), replayed.SelectMany(p => p.Data[ch].Data));
        }
    }
}
