using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Branelor.CardioTools;
using Branelor.Multiwell.Report;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using GalmeNex;
using iTextSharp.text.pdf;
using Xunit;

namespace Multiwell.Tests
{
    public class BranelorMultiwellReportTests
    {
        [Fact]
        public void ReportHasTitleContentsAndCompoundPagesWithTheWellsResults()
        {
            // The chapters take the generator's fonts, so it comes first.
            var generator = new ReportGenerator { TitlePage = new TitlePage { Title = "Report", SubTitle = "Made-up experiment" } };
            // A made-up cardio experiment: one compound in well A1, control and 1 nM, beats 800 and 900 ms apart.
            var plate = new InfoPlate(InfoPlate.enPlateLayout.Plate_24W300_30GBA);
            var well = new WellIdentifier(Guid.NewGuid(), 0);
            int channel = plate.Wells[0].RecordingElectrodes.First().ChannelID;
            var compound = new Compound(1) { CompoundID = "CPD-1", CompoundName = "Made-up compound" };
            compound.AddWell(0, new DilutionSeries(new long[] { 1000 }, true, false));
            var results = new ResultsCompound(1, -9);
            long from = 0;
            foreach (InfoDose dose in compound.WellSeries(0))
            {
                results.AddDose(dose.Label);
                results.Doses[dose.Label].AddCardioWell(well.ExperimentGuid, 0, null);
                results.Doses[dose.Label].Wells[well].AddDefaultSegment();
                results.Doses[dose.Label].Wells[well].AddChannel(channel);
                results.Doses[dose.Label].Wells[well].DoseTimeRange = new Branelor.Tools.TimeRange(from, from + 60000000);
                foreach (long t in new long[] { 0, 800000, 1700000 })
                    results.AddNaPeak(new ChannelResultAddress(dose.Label, well, 0, channel), new NaPeak { MaximumTimeStamp = from + t }, enHBTimeStampType.Maximum);
                from += 60000000;
            }
            results.SetResultChannelsForWell(well, new[] { channel });
            var chapter = new CompoundChapterCardio(compound, new Dictionary<WellIdentifier, InfoWell> { { well, plate.Wells[0] } }, results,
                new ExperimentSettings(), new List<string> { "Dose-Response-Curves", "Well A1" });
            chapter.TDetectionStart[well] = 100000;
            chapter.TDetectionStop[well] = 500000;

            string file = Path.Combine(Path.GetTempPath(), "BranelorMultiwellReportTest.pdf");
            generator.Chapters.Add(chapter);
            generator.GenerateReport(file);

            var reader = new PdfReader(file);
            string Text(int page) => Encoding.GetEncoding(1252).GetString(reader.GetPageContent(page));
            // Title page, table of contents, the compound's info table and dose-response plots, then its well page.
            Assert.Equal(6, reader.NumberOfPages);
            Assert.Contains("(Made-up experiment)", Text(1));
            Assert.Contains("(Well A1)", Text(2));
            Assert.Contains("(Made-up compound)", Text(3));
            // The well's RR interval, mean of 800 and 900 ms, on its row of each dose.
            string wellPage = Text(reader.NumberOfPages);
            Assert.Contains("(Well A1)", wellPage);
            Assert.Equal(2, wellPage.Split(new[] { "(850)" }, StringSplitOptions.None).Length - 1);
            File.Delete(file);
        }

        // A well's trace plots, one per dose and four to a row: five doses take two rows of 140 pixels.
        [Fact]
        public void TracePlotsOfFiveDosesTakeTwoRows()
        {
            var tool = new ReportTraceTool();
            var well = new WellIdentifier(Guid.NewGuid(), 0);
            tool.AddTracesForChannel(well, 1, 140, 140, 4, new DilutionSeries(new long[] { 10, 100, 1000 }, true, true));
            using (var bitmap = tool.Export(well, 420))
                Assert.Equal(280, bitmap.Height);
        }
    }
}
