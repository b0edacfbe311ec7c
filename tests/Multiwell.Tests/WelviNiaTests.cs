/*
 * Writes a two-channel 32-bit recording to a temporary file and replays it through a Dispatcher
 * limited to one region of interest. It then checks that the samples gathered per channel from the
 * data event match, in time and value, exactly the samples inside that region.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using WelviNia;
using Xunit;

namespace Multiwell.Tests
{
    public class WelviNiaTests
    {
        // Started on a recorded file, the dispatcher hands the samples of each channel in the region of
        // interest, and only those, to the consumers of its data event, with their times.
        [Theory]
        [InlineData(0, 5000)]
        [InlineData(1500, 3500)]
        public void StartHandsTheChannelDataOfTheRegionToConsumers(long from, long to)
        {
            Guid stream = Guid.NewGuid();
            int[] channels = { 1, 2 };
            string path = Path.GetTempFileName();
            var writer = new Writer();
            writer.Open(path);
            writer.WriteFileHdr(new FileHeader());
            var header = new RecordingHeader();
            header.AnalogStreams.Add(stream, new InfoStreamAnalog { Stream = stream });
            foreach (int ch in channels)
                header.AnalogStreams[stream].Entities.Add(new InfoChannel { ID = ch, Tick = 100, RawDataType = enRawDataType.SInt32 });
            writer.WriteRecordingHdr(header);
            // five chunks of ten samples 100 µs apart: sample k of channel ch lies at k * 100 µs and is ch * 1000 + k
            for (int chunk = 0; chunk < 5; chunk++)
                foreach (int ch in channels)
                    writer.WriteAnalog(stream, ch, chunk * 1000, Enumerable.Range(chunk * 10, 10).Select(k => ch * 1000 + k).ToArray(), 4);
            writer.FinishRecording(5000);
            writer.Close();

            // Keyed by channel ID, so a chunk for any other channel would throw inside the
            // handler.
            var received = channels.ToDictionary(ch => ch, ch => new List<(long, int)>());
            var finished = new ManualResetEventSlim();
            var dispatcher = new Dispatcher();
            dispatcher.EvtRawDataInt32 += (s, packet) =>
            {
                foreach (DataChunk<int> chunk in packet.Data.Values)
                    received[chunk.ID].AddRange(chunk.Data.Select((value, i) => (chunk.TimeStamp + i * 100, value)));
            };
            dispatcher.EvtState += (sender, e) =>
            {
                if (e.State == DispatcherBase.enState.FinishRecording)
                    finished.Set();
            };
            dispatcher.FileOpen(path);
            dispatcher.Start(0, (stream, channels.ToList()), new List<DispatcherBase.RegionOfInterest> { new DispatcherBase.RegionOfInterest { From = from, To = to } }, false);
            // Waits for the finish state, which the state handler signals, so the checks run only
            // after replay ends; the test fails rather than hangs if that takes over ten seconds.
            Assert.True(finished.Wait(10000));
            dispatcher.FileClose();
            File.Delete(path);

            foreach (int ch in channels)
                Assert.Equal(Enumerable.Range((int)(from / 100), (int)((to - from) / 100)).Select(k => ((long)k * 100, ch * 1000 + k)), received[ch]);
        }
    }
}
