using System;
using System.Collections.Generic;
using System.IO;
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
        [Fact]
        public void HeartbeatExportToExcelWritesOneRowPerBeatWithItsWellDoseAmplitudeAndRRInterval()
        {
            // One well (A1) whose electrodes 11 and 12 carry channels 0 and 1.
            InfoPlate plate = TestPlates.OneWell();

            // Channel 1 of well 0 beats at 0.1 s and 0.9 s under 1 µM of compound C-1; amplitudes in pV.
            const string dose = "1 µM";
            var well = new WellIdentifier(Guid.NewGuid(), 0);
            var results = new Results();
            results.AddCompound(1, -12);
            ResultsCompound resultsCompound = results.Compounds[1];
            resultsCompound.AddDose(dose);
            resultsCompound.Doses[dose].AddCardioWell(well.ExperimentGuid, well.ID, null);
            resultsCompound.Doses[dose].Wells[well].AddDefaultSegment();
            resultsCompound.Doses[dose].Wells[well].AddChannel(1);
            foreach ((long t, long amplitude) in new[] { (100000L, 5000000L), (900000L, 7000000L) })
                resultsCompound.AddNaPeak(new ChannelResultAddress(dose, well, 0, 1), new NaPeak(-12) { MaximumTimeStamp = t, MaximumAmplitude = amplitude }, enHBTimeStampType.Maximum);
            var compound = new Compound(1) { CompoundID = "C-1", CompoundName = "Nifedipine" };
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
            Assert.True(exporter.Write().IsOK());

            file.Position = 0;
            ISheet sheet = new XSSFWorkbook(file).GetSheetAt(0);
            string[] Row(int r) { var cells = new List<string>(); foreach (ICell c in sheet.GetRow(r)) cells.Add(c.ToString()); return cells.ToArray(); }
            Assert.Equal(new[] { "Channel ID", "Channel Label", "Well ID", "Well Label", "Compound ID", "Compound Name", "Dose [pM]", "Dose Label",
                "Maximum Timestamp [µs]", "Maximum Amplitude [nV]", "RR Interval [µs]" }, Row(0));
            // Amplitudes go from pV to nV; the first beat has no RR interval, the second is 0.8 s after it.
            Assert.Equal(new[] { "1", plate.GetElectrode(1).Label, "0", "A1", "C-1", "Nifedipine", "1000000", dose, "100000", "5000", "" }, Row(1));
            Assert.Equal(new[] { "1", plate.GetElectrode(1).Label, "0", "A1", "C-1", "Nifedipine", "1000000", dose, "900000", "7000", "800000" }, Row(2));
            Assert.Null(sheet.GetRow(3));
        }
    }
}
