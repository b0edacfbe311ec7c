/*
 * Tests of file output: an Excel export of heartbeat results, and a recorder that writes one
 * packet of electrode data to a raw data file and an HDF5 file. The export test builds a results
 * tree of compound, dose, well, channel and two peaks, exports it into a memory stream and reads
 * the sheet back with NPOI. The recorder tests share two helpers: RecordChannels0And1OfWell0
 * records into a fresh temporary directory, and ReadHdf5ChannelsAndDeleteFiles reads the HDF5
 * channels and then deletes that directory. Any read of the raw data file must therefore come
 * before the HDF5 helper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Branelor.DataStream;
using Branelor.CardioTools;
using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using GalmeNex;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace Multiwell.Tests
{
    public class BranelorMultiwellFileIOTests
    {
        /// <summary>
        /// The dose label "1 µM" is expected as 1000000 in the pM column, since 1 µM is 10^6 pM.
        /// </summary>
        [Fact]
        public void HeartbeatExportToExcelWritesOneRowPerBeatWithItsWellDoseAmplitudeAndRRInterval()
        {
            // One well (A1) whose electrodes 11 and 12 carry channels 0 and 1.
            InfoPlate plate = TestPlates.OneWell();

            // Channel 1 of well 0 beats at 0.1 s and 0.9 s under 1 µM of compound C-1; amplitudes in pV.
            const string dose = "1 µM";
            var well = new WellIdentifier(Guid.NewGuid(), 0);
            var results = new Results();
            // Each step indexes the one before it, so the order matters: compound, then dose, then
            // well, then segment and channel.
            results.AddCompound(1, -12);
            ResultsCompound resultsCompound = results.Compounds[1];
            resultsCompound.AddDose(dose);
            resultsCompound.Doses[dose].AddCardioWell(well.ExperimentGuid, well.ID, null);
            resultsCompound.Doses[dose].Wells[well].AddDefaultSegment();
            resultsCompound.Doses[dose].Wells[well].AddChannel(1);
            // Both peaks go to segment 0 of channel 1 as maximum timestamps; their difference,
            // 900000 − 100000, is the expected RR interval.
            foreach ((long t, long amplitude) in new[] { (100000L, 5000000L), (900000L, 7000000L) })
                resultsCompound.AddNaPeak(new ChannelResultAddress(dose, well, 0, 1), new NaPeak(-12) { MaximumTimeStamp = t, MaximumAmplitude = amplitude }, enHBTimeStampType.Maximum);
            var compound = new Compound(1) { CompoundID = "C-1", CompoundName = "Nifedipine" };
            // Adding the well's ID to the compound is what lets the export fill in the compound's
            // ID and name for that well.
            compound.AddWell(well.ID, new DilutionSeries());

            var file = new MemoryStream();
            var exporter = new ResultsExporter
            {
                Results = results,
                Plate = plate,
                Compounds = new List<Compound> { compound },
                ExportConfig = new HeartbeatExportConfiguration { Maximum = true, RRInterval = true, ExportedChannels = new Dictionary<WellIdentifier, List<int>> { { well, new List<int> { 1 } } } },
                ExportEngine = new ExcelResultsExportEngine(file)
            };
            // The export must report success before its output is read.
            Assert.True(exporter.Write().IsOK());

            // The engine leaves the stream at its end; it is rewound so the workbook reads from
            // the start.
            file.Position = 0;
            ISheet sheet = new XSSFWorkbook(file).GetSheetAt(0);
            // Each row is turned into the text of its cells, so whole rows are compared at once.
            string[] Row(int r) { var cells = new List<string>(); foreach (ICell c in sheet.GetRow(r)) cells.Add(c.ToString()); return cells.ToArray(); }
            Assert.Equal(new[] { "Channel ID", "Channel Label", "Well ID", "Well Label", "Compound ID", "Compound Name", "Dose [pM]", "Dose Label",
                "Maximum Timestamp [µs]", "Maximum Amplitude [nV]", "RR Interval [µs]" }, Row(0));
            // Amplitudes go from pV to nV; the first beat has no RR interval, the second is 0.8 s after it.
            Assert.Equal(new[] { "1", plate.GetElectrode(1).Label, "0", "A1", "C-1", "Nifedipine", "1000000", dose, "100000", "5000", "" }, Row(1));
            Assert.Equal(new[] { "1", plate.GetElectrode(1).Label, "0", "A1", "C-1", "Nifedipine", "1000000", dose, "900000", "7000", "800000" }, Row(2));
            // Only a header and two beat rows are expected; there is no fourth row.
            Assert.Null(sheet.GetRow(3));
        }

        [Fact]
        public void RecorderWritesTheDataSourcesElectrodeChannelsOfItsWellToTheRawDataAndHdf5Files()
        {
            // The data source's electrode stream: channels 0 and 1 in well 0, channel 2 in well 1; the recorder takes well 0.
            var electrodes = new DataSourceSettings().OutputStreamElectrodeData;
            for (int ch = 0; ch < 3; ch++)
                electrodes.Entities.Add(new InfoChannel { ID = ch, GroupID = ch / 2, Tick = 100, RawDataType = enRawDataType.Int32, Unit = new Unit(enUnit.Volt, -12) });
            var chunks = new Dictionary<int, DataChunk<int>>();
            for (int ch = 0; ch < 3; ch++)
                chunks[ch] = new DataChunk<int>(ch, 0, false, new[] { ch, 10 + ch, 20 + ch });
            FileNameCreator.MultiwellFileName files = RecordChannels0And1OfWell0(electrodes, chunks);

            var raw = new Branelor.RawDataFileIO.Reader();
            raw.FileOpen(files.RawDataFile);
            // Channel 2 lies in well 1, so the header of the raw data file lists only the
            // recorder's channels 0 and 1.
            Assert.Equal(new[] { 0, 1 }, raw.RecordingHdr[0].AnalogStreams[electrodes.Stream].Entities.GetIDs());
            Assert.Equal(new[] { 1, 11, 21 }, raw.GetChannelData<int>(0, electrodes.Stream, 1, 0, 300)[0]);
            // The raw file is closed before the HDF5 helper deletes its directory.
            raw.FileClose();
            Dictionary<int, int[]> h5Data = ReadHdf5ChannelsAndDeleteFiles(files, electrodes.Stream);
            Assert.Equal(new[] { 0, 1 }, h5Data.Keys.OrderBy(k => k));
            Assert.Equal(new[] { 1, 11, 21 }, h5Data[1]);
        }

        [Fact]
        public void RecorderWritesTheHdf5FileWithoutTheChannelsMissingFromTheDataSourcesElectrodeStream()
        {
            // Channel 1 of well 0 is out of the electrode stream (its well deactivated), and so out of the data.
            var electrodes = new DataSourceSettings().OutputStreamElectrodeData;
            electrodes.Entities.Add(new InfoChannel { ID = 0, GroupID = 0, Tick = 100, RawDataType = enRawDataType.Int32, Unit = new Unit(enUnit.Volt, -12) });
            var chunks = new Dictionary<int, DataChunk<int>> { { 0, new DataChunk<int>(0, 0, false, new[] { 0, 10, 20 }) } };
            // The recorder asks for channels 0 and 1, but only channel 0 exists in the stream.
            Dictionary<int, int[]> h5Data = ReadHdf5ChannelsAndDeleteFiles(RecordChannels0And1OfWell0(electrodes, chunks), electrodes.Stream);
            Assert.Equal(new[] { 0 }, h5Data.Keys);
            Assert.Equal(new[] { 0, 10, 20 }, h5Data[0]);
        }

        /// <summary>Records one packet of the electrode stream with a recorder (raw data and HDF5 file) for channels 0 and 1 of well 0.</summary>
        private static FileNameCreator.MultiwellFileName RecordChannels0And1OfWell0(InfoStreamAnalog electrodes, Dictionary<int, DataChunk<int>> chunks)
        {
            // A new directory per call keeps runs apart; ReadHdf5ChannelsAndDeleteFiles removes
            // it.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            // Events 1 and 2 of this stream start and stop the recording.
            var states = new InfoStreamEvent { StreamType = enStreamType.Event, Stream = Guid.NewGuid(), Label = "States" };
            for (int id = 1; id <= 2; id++)
                states.Entities.Add(new InfoEvent { ID = id, RawDataType = enRawDataType.Int32 });
            var recorder = new Recorder(Recorder.enFileType.RawData, Guid.NewGuid()) { LabBook = new LabBook("LabBook", Guid.NewGuid()) };
            recorder.Settings.SaveHdf5File = true;
            var files = new FileNameCreator.MultiwellFileName { RawDataFile = Path.Combine(dir, "r.mwr"), RawDataFileH5 = Path.Combine(dir, "r.h5") };
            // One recorder entry for well 0 with channels 0 and 1, writing to both file names.
            var infos = new RecorderInfoCollection { new RecorderInfo { ID = 0, CompoundID = "C-1", WellIDs = new List<int> { 0 }, ChannelIDs = new List<int> { 0, 1 }, FileNames = files } };
            // The file writer is set up before the streams are added and the recorder started.
            recorder.UpdateFileWriter(infos, TestPlates.OneWell(), "P1", 0);
            // As the control does: the electrode data is recorded between the state events 1 and 2.
            recorder.AddStream(electrodes, states, 1, 2);
            recorder.AddStream(states, states, 1, 2);
            recorder.Start(Guid.NewGuid(), 0);
            // Event 1 at time 0 and event 2 at 300 bracket the packet from 0 to 300, so all three
            // samples are recorded.
            recorder.EventStream(states.Stream, 1, 0, 0, new long[0]);
            recorder.AnalogStream(electrodes.Stream, new RawDataPacket<int>(0, 300, chunks));
            recorder.EventStream(states.Stream, 2, 300, 0, new long[0]);
            // The recorder is stopped before the files are returned to be read.
            recorder.Stop();
            return files;
        }

        /// <summary>
        /// Reads every channel of the given stream from the HDF5 file, then deletes the directory
        /// holding both recorded files.
        /// </summary>
        private static Dictionary<int, int[]> ReadHdf5ChannelsAndDeleteFiles(FileNameCreator.MultiwellFileName files, Guid stream)
        {
            var h5 = new Branelor.Hdf5.FileIO.Reader();
            Assert.True(h5.Open(files.RawDataFileH5));
            // The asynchronous read is awaited by blocking on its result.
            var h5Data = h5.ReadChannelDataAsync<int>(stream, 0).Result;
            h5.Close();
            // The whole directory goes, raw data file included, so callers finish with it first.
            Directory.Delete(Path.GetDirectoryName(files.RawDataFile), true);
            return h5Data;
        }
    }
}
