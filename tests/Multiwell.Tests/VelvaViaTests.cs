using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Branelor.DataStream;
using GalmeNex;
using VelvaVia;
using Xunit;

namespace Multiwell.Tests
{
    public class VelvaViaTests
    {
        private class Source : DataSource
        {
            public Source(VelvaVia.VelvaVia xpress) : base(xpress) { }

            public override bool Initialize() => true;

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
            source.Settings.DigitalInSettings.RecordingTriggerSource = DigitalInSettings.enRecordingTriggerSource.DigitalIn;
            var streamed = new List<RawDataPacket<int>>();
            int stops = 0;
            source.EvtElectrodeData += (s, e) => streamed.Add(e.DataPacket);
            source.EvtRecordingStopTriggerFound += (s, e) => stops++;
            source.Start();
            // The recording gate (bit 1 of digital in) falls on the last sample of the second packet;
            // the newest packet is held back, so the third one pushes the second out.
            source.Push(new[] { 0, 1, 2, 3 }, new[] { 2, 2, 2, 2 });
            source.Push(new[] { 4, 5, 6, 7 }, new[] { 2, 2, 2, 0 });
            source.Push(new[] { 8, 9, 10, 11 }, new[] { 0, 0, 0, 0 });
            source.Finish();

            Assert.Equal(1, stops);
            Assert.Equal(Enumerable.Range(0, 8), streamed.SelectMany(p => p.Data[0].Data));
            Assert.Equal(new long[] { 0, 4, 7 }, streamed.Select(p => p.From / source.Settings.Tick));
        }
    }
}
