/*
 * Writes an HDF5 file with one acquisition holding an analog stream of two channels and an event
 * stream of two event IDs. It then reopens the file and reads back a time window of samples, the
 * events grouped by ID, and the file and acquisition metadata.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;
using Xunit;

namespace Multiwell.Tests
{
    public class BranelorHdf5FileIOTests
    {
        [Fact]
        public void RecordingWrittenToHdf5IsReadBackByTimeWindowAndEventID()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".h5");
            var analog = new InfoStreamAnalog { Stream = Guid.NewGuid(), Label = "Electrodes" };
            analog.Entities.Add(new InfoChannel { ID = 1, Tick = 100, RawDataType = enRawDataType.Int32 });
            analog.Entities.Add(new InfoChannel { ID = 2, Tick = 100, RawDataType = enRawDataType.Int32 });
            var events = new InfoStreamEvent { Stream = Guid.NewGuid(), Label = "Doses" };
            events.Entities.Add(new InfoEvent { ID = 1, RawDataType = enRawDataType.Int32 });
            events.Entities.Add(new InfoEvent { ID = 2, RawDataType = enRawDataType.Int32 });

            var writer = new Writer();
            writer.Open(path, new FileMeta { ProgramName = "Test" }, false);
            var acquisition = writer.AddAcquisition("Acquisition", new DataSourceMeta { From = 0, Version = 1 });
            // Only the analog stream gets datasets here; the event stream is only added.
            writer.AddStreamDatasets(writer.AddStream(acquisition, analog), analog);
            writer.AddStream(acquisition, events);
            for (int block = 0; block < 2; block++)
            {
                // 10 samples per channel and block, 100 ticks apart: channel 1 counts 0..19, channel 2 is negated
                var samples = Enumerable.Range(10 * block, 10).ToArray();
                // Block 0 starts at 0 µs and block 1 at 1000 µs, so sample i of the 20 lies at i ×
                // 100 µs.
                writer.WriteChannel(analog.Stream, block * 1000, new Dictionary<int, int[]> { { 1, samples }, { 2, samples.Select(x => -x).ToArray() } });
            }
            // Event ID 1 occurs at 100 and 300 with durations 10 and 20; ID 2 occurs once, at 150.
            writer.WriteEvent(events.Stream, 1, 100, 10, new int[0]);
            writer.WriteEvent(events.Stream, 2, 150, 0, new int[0]);
            writer.WriteEvent(events.Stream, 1, 300, 20, new int[0]);
            // The acquisition's end is set to 2000 µs, just past block 1's last sample at 1900,
            // and comes back as Meta.To.
            writer.UpdateAcquisitionDuration(2000);
            writer.Close();

            var reader = new Reader();
            Assert.True(reader.Open(path));
            // The window 500 to 1500 covers samples 5 to 14, ten values, so the sample at 1500 is
            // left out.
            var window = reader.ReadChannelDataAsync<int>(analog.Stream, 0, 500, 1500).Result;
            var read = reader.ReadEventsAsync<int>(events.Stream).Result;
            Assert.Equal("Test", reader.File.Meta.ProgramName);
            Assert.Equal(2000, reader.File.Acquisition.Meta.To);
            reader.Close();
            // The assertions below use only values read before Close.
            File.Delete(path);

            Assert.Equal(Enumerable.Range(5, 10), window[1]);
            Assert.Equal(Enumerable.Range(5, 10).Select(x => -x), window[2]);
            Assert.Equal(new long[] { 100, 300 }, read[1].Select(e => e.TimeStamp));
            Assert.Equal(new long[] { 10, 20 }, read[1].Select(e => e.Duration));
            Assert.Equal(150, Assert.Single(read[2]).TimeStamp);
        }
    }
}
