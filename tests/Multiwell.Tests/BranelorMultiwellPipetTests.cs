using Branelor.Multiwell.Pipet.ProtocolGeneration;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Multiwell.Utilities;
using Xunit;

namespace Multiwell.Tests
{
    public class BranelorMultiwellPipetTests
    {
        [Fact]
        public void CumulativeSeriesMixesBringEachWellToItsNextDose()
        {
            var settings = new PipetAutomationSettings();   // cumulative, 20 µl into 200 µl per MEA well
            settings.Pipettor.SetPipette(InfoPipette.enPipetteModel.P300_Single_Gen2, InfoPipettor.enMount.Left);
            var compound = new Compound(0) { CompoundID = "C1", StockConcentration = 1000000000 };   // 1 mM in pM
            compound.AddWells(new[] { 0, 1, 2, 3 }, new DilutionSeries("Control, 1 µM, 10 µM"));

            var steps = new PipetDilutionSeriesPreparator(settings).ComputePreparationSeries(compound);

            // Highest dose first, drawn from the stock in the compound holder; each next step dilutes the one before.
            Assert.Equal(2, steps.Count);
            Assert.Same(settings.CompoundHolder, steps[0].SourcePlate);
            Assert.Equal(compound.StockConcentration, steps[0].SourceConcentration);
            Assert.Equal(steps[0].TargetConcentration, steps[1].SourceConcentration);
            // Applied lowest first: 20 µl of each mix onto 200 µl at the previous dose gives the next dose.
            Assert.Equal(1000000L, (0L * 200 + steps[1].TargetConcentration * 20) / 220);
            Assert.Equal(10000000L, (1000000L * 200 + steps[0].TargetConcentration * 20) / 220);
        }
    }
}
