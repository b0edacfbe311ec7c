using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Branelor.DataStream;
using Branelor.Multiwell.Cardio;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;
using GalmeNex;
using Xunit;

namespace Multiwell.Tests
{
    public class BranelorMultiwellCardioTests
    {
        [Fact]
        public void AWellWithASilentChannelWaitsPacketsToWaitThenSendsWindowsThatJoin()
        {
            // One well (A1) whose electrodes 11 and 12 carry channels 0 and 1, in that order.
            InfoPlate plate = TestPlates.OneWell();

            const long tick = 100; // µs
            var detector = new HBDetector(1, "HB", false);
            detector.Settings.Plate = plate;
            detector.Settings.PacketsToWait = 2;
            for (int ch = 0; ch < 2; ch++)
            {
                detector.Settings.InputAnalogStream.Entities.Add(new InfoChannel { ID = ch, GroupID = 0, Tick = tick, ConversionFactor = 1000 });
                detector.AddDetector(ch);
            }
            detector.Reset();
            var sent = new List<(int packet, HBDetector.HBDetectEventArgs e)>();
            int p = 0;
            detector.EvtHBDetect += (s, e) => sent.Add((p, e));

            // Channel 0 is noise only; channel 1 beats at 1.0 s and 1.5 s (fast fall, slow recovery).
            var random = new Random(1);
            var signal = new int[2][] { new int[20000], new int[20000] };
            for (int k = 0; k < 20000; k++) { signal[0][k] = random.Next(-2, 3); signal[1][k] = random.Next(-2, 3); }
            foreach (int k0 in new[] { 10000, 15000 })
            {
                for (int j = 1; j <= 3; j++) signal[1][k0 + j] += -500 * j / 3;
                for (int j = 1; j <= 50; j++) signal[1][k0 + 3 + j] += -500 + 10 * j;
            }
            for (p = 0; p < 20; p++)
            {
                var data = new Dictionary<int, DataChunk<int>>();
                for (int ch = 0; ch < 2; ch++)
                    data[ch] = new DataChunk<int>(ch, p * 100000, false, signal[ch].Skip(p * 1000).Take(1000).ToArray());
                detector.DoWork(new Dictionary<int, RawDataPacket<int>> { { 0, new RawDataPacket<int>(p * 100000, (p + 1) * 100000, data) } });
            }

            // The beat at 1.0 s is found in packet 10; the silent channel holds the well two more packets.
            Assert.Equal(new[] { 12, 17 }, sent.ConvertAll(x => x.packet));
            Assert.Equal(new[] { 1000300L }, sent[0].e.TimeStamps[1].GetTimeStampsForAllTags());
            Assert.Empty(sent[0].e.TimeStamps[0].TimeStamps);
            Assert.Equal(new[] { 1500300L }, sent[1].e.TimeStamps[1].GetTimeStampsForAllTags());
            Assert.Equal(sent[0].e.TimeStamps[1].To, sent[1].e.TimeStamps[1].From);
        }

        /// <summary>
        /// Heartbeats that arrive after all min-max detectors were removed are ignored.
        /// </summary>
        [Fact]
        public void MinMaxDetectorIgnoresHeartbeatsAfterAllDetectorsAreRemoved()
        {
            var detector = new AverageMinMaxDetector(1, "MinMax", false);
            detector.Settings.Plate = TestPlates.OneWell();
            detector.Settings.InputAnalogStream.Entities.Add(new InfoChannel { ID = 0, GroupID = 0, Tick = 100, ConversionFactor = 1000 });
            detector.AddDetector(new WellIdentifier(Guid.Empty, 0));
            detector.RemoveAllDetectors();

            detector.AddTimeStamps(AverageMinMaxAlgorithmSettings.enTriggerSource.Heartbeat,
                new Dictionary<int, DataTimeStamp> { { 0, new DataTimeStamp(0, 0, 100000, false, new[] { 50000L }) } });
        }

        /// <summary>
        /// A well with min-max settings but no detector, switched to stimulus triggers, lets the
        /// stimuli pass without a detector to take them.
        /// </summary>
        [Fact]
        public void MinMaxDetectorSkipsStimuliForAWellWithSettingsButNoDetector()
        {
            var detector = new AverageMinMaxDetector(1, "MinMax", false);
            detector.Settings.Plate = TestPlates.OneWell();
            var settings = new AverageMinMaxAlgorithmSettings(0, 100, 1000, -12, detector.Settings.Plate);
            detector.Settings.Add(new WellIdentifier(Guid.Empty, 0), settings);
            settings.TriggerSourceType = AverageMinMaxAlgorithmSettings.enTriggerSource.Stimulator;

            detector.AddTimeStamps(AverageMinMaxAlgorithmSettings.enTriggerSource.Stimulator,
                new Dictionary<int, DataTimeStamp> { { 0, new DataTimeStamp(0, 0, 100000, false, new[] { 50000L }) } });
        }

        /// <summary>
        /// A beat that reached all channels at once has a propagation path without a velocity
        /// (latency 0): the path is kept through a save and a load of the results.
        /// </summary>
        [Fact]
        public void APathWithoutVelocityIsKeptThroughSaveAndLoad()
        {
            var path = new Branelor.CardioTools.PropagationPath { ClusterID = 1, PaceMakerID = 2, TimeStamp = 1000 };
            path.Complete.Latency = 0;
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
                new NaPeak2DWithVelocity(new Branelor.CardioTools.NaPeak2D { ClusterID = 1, PaceMakerID = 2, TimeStamp = 1000 }, path).Write(writer);

            var read = new NaPeak2DWithVelocity();
            using (var reader = XmlReader.Create(new StringReader(text.ToString())))
                read.Read(reader);
            Assert.Equal(1000, read.PropagationPath?.TimeStamp);
            Assert.Equal(0, read.PropagationPath.Complete.Latency);
        }
    }
}
