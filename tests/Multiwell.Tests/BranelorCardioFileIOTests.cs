using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Branelor.CardioFileIO;
using Xunit;

namespace Multiwell.Tests
{
    public class BranelorCardioFileIOTests
    {
        /// <summary>
        /// A results file saved with the averager on takes its averages into the average file beside
        /// it; reading the results file brings them back, because both files carry the settings' GUID.
        /// A name without the results extension gets the average extension appended.
        /// </summary>
        [Theory]
        [InlineData("run.c2r")]
        [InlineData("run")]
        public void SavedResultsBringBackTheirAverages(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            new PropertyMEA(new Dictionary<int, PropertyChannel> { { 5, new PropertyChannel { ID = 5, Name = "A5" } } })
                .CreateLayoutFile(dir + enLayout.Custom + ".xml");

            var settings = new SettingsMEA { LayoutPath = dir };
            settings.MEA.SetLayout(enLayout.Custom, true);
            settings.Environment.Guid = Guid.NewGuid();
            settings.Experiment.InfoRecordings.Add(new PropertyExperiment.InfoRecording { RecordingID = 0, Duration = 60000000 });
            settings.Analyze.AddRecording(0);
            settings.Analyze.AveragerOn = true;

            var results = new ResultsIO(settings);
            results.AddRecording(0, new[] { 5 });
            int index = results.AddAverage(0, 5);
            results.SetAverage(0, 5, index, 1000, 551000, new long[] { 10, -20, 30 }, new long[] { 1, 2, 3 }, 7);
            results.Save(dir + name);

            var read = new ResultsIO(new SettingsMEA { LayoutPath = dir });
            read.Read(dir + name);
            Results.Average average = read.GetAverage(0, 5);

            Assert.True(File.Exists(dir + "run." + AverageFile.Extension));
            Assert.Equal(new[] { 1000L, 551000L, 7L }, new[] { average.From, average.To, average.Samples });
            Assert.Equal(new long[] { 10, -20, 30 }, average.Mean);
            Assert.Equal(new long[] { 1, 2, 3 }, average.StdDev);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The lists of recorded and processed channels follow a channel that is left out of recording.
        /// </summary>
        [Fact]
        public void ChannelLeftOutOfRecordingIsNoLongerProcessed()
        {
            var mea = new PropertyMEA(new Dictionary<int, PropertyChannel> { { 5, new PropertyChannel { ID = 5, RecordData = true, ProcessData = true } } });
            Assert.Equal(new[] { 5 }, mea.ProcessDataChIDs);
            mea.Channels[5].RecordData = false;
            Assert.Empty(mea.RecordDataChIDs);
            Assert.Empty(mea.ProcessDataChIDs);
        }

        /// <summary>
        /// Filter settings written with the XmlWriter defaults (no indentation) read back whole.
        /// </summary>
        [Fact]
        public void FilterSettingsWrittenWithoutIndentationReadBack()
        {
            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text))
                new PropertyDeviceFilter { HighPassFilterOrder = 2, HighPassFilterCutOffFrequency = 1, LowPassFilterOrder = 4, LowPassFilterCutOffFrequency = 3500 }.Write(writer);
            var read = new PropertyDeviceFilter();
            read.Read(XmlReader.Create(new StringReader(text.ToString())));
            Assert.Equal(new[] { 2m, 1m, 4m, 3500m }, new decimal[] { read.HighPassFilterOrder, read.HighPassFilterCutOffFrequency, read.LowPassFilterOrder, read.LowPassFilterCutOffFrequency });
        }
    }
}
