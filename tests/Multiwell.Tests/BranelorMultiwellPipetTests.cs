using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.Multiwell.GUI;
using Branelor.Multiwell.GUI.PipetWizard;
using Branelor.Multiwell.Pipet.Commands;
using Branelor.Multiwell.Pipet.ProtocolGeneration;
using Branelor.Multiwell.Remote.Opentrons;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Multiwell.Utilities;
using GalmeNex;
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

        /// <summary>
        /// Three compounds of one series are prepared with the multi-pipette only, which takes its diluent per
        /// mix-plate column from well_infos_multi: the protocol dispenses each planned well's diluent.
        /// </summary>
        [Fact]
        public void MultiPipettePreparationDispensesThePlannedDiluent()
        {
            var settings = new PipetAutomationSettings();
            settings.Pipettor.SetPipette(InfoPipette.enPipetteModel.P300_Single_Gen2, InfoPipettor.enMount.Left);
            settings.Pipettor.SetPipette(InfoPipette.enPipetteModel.P300_Multi_Gen2, InfoPipettor.enMount.Right);
            var plate = new InfoPlate(InfoPlate.enPlateLayout.Plate_24W300_30GBA);
            settings.MeaPlateWellCount = plate.WellCount;
            for (int i = 0; i < 3; i++)
            {
                var compound = new Compound(i) { CompoundID = "C" + i, StockConcentration = 10000000000 };   // 10 mM
                compound.AddWells(new[] { i }, ExperimentSettings.GetDilutionSeriesDefault1To10(false));
                settings.Compounds.Add(compound);
            }
            settings.WellAllocation = PipetMeaWellAllocator.AllocateWells(settings, new List<int> { 0, 1, 2 }, Enumerable.Range(0, 6).ToList(), 1, plate);
            new PipetScriptGenerator(settings, new PipetScriptSnippetHandler()).GeneratePreparationScript(plate);

            Assert.Contains("well_infos_multi.values()", settings.PreparationScript);
            foreach (var step in settings.PrepareSteps.SelectMany(x => x.Item2))
            {
                var column = $"'{step.TargetPlateID}', {step.TargetPlateWellPosition.Item2}";
                Assert.Contains($"({column}): WellInfo({step.DiluentVolume}, {column})", settings.PreparationScript);
            }
        }

        /// <summary>
        /// The preparation plan draws the mix plates that the generated preparation allocates and
        /// describes every well its steps fill.
        /// </summary>
        [Fact]
        public void PreparationPlanShowsTheAllocatedMixPlates()
        {
            var settings = new PipetAutomationSettings();
            settings.Pipettor.SetPipette(InfoPipette.enPipetteModel.P300_Single_Gen2, InfoPipettor.enMount.Left);
            foreach (var (id, series) in new[] { ("C1", "Control, 1 µM, 10 µM, 100 µM"), ("C2", "Control, 1 µM, 3 µM, 9 µM") })
            {
                var compound = new Compound(settings.Compounds.Count) { CompoundID = id, StockConcentration = 1000000000 };
                compound.AddWells(new[] { settings.Compounds.Count }, new DilutionSeries(series));
                settings.Compounds.Add(compound);
            }
            var layout = InfoPlate.enPlateLayout.Plate_96W700_100GMA;
            settings.WellAllocation = PipetMeaWellAllocator.AllocateWells(settings, new List<int> { 0, 1 }, new List<int> { 0, 1 }, 2, new InfoPlate(layout));
            new PipetScriptGenerator(settings, new PipetScriptSnippetHandler()).GeneratePreparationScript(new InfoPlate(layout));
            Assert.Contains(settings.PreparationLabwareAllocation.Values, x => x.Type == InfoLabware.enLabwareType.MixPlate);

            using (var form = new Form())
            {
                var plan = new PipetWizardPrepAllocation { Dock = DockStyle.Fill };
                form.Controls.Add(plan);
                plan.Populate(settings, layout);
                form.Show();
                Application.DoEvents();

                // Each step's target well on its mix plate tells what it is filled with.
                IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => All(x).Prepend(x));
                var details = All(form).OfType<RichTextBox>().Single();
                foreach (var step in settings.PrepareSteps.SelectMany(x => x.Item2))
                {
                    details.Clear();
                    var mixPlate = All(form).OfType<BitmapMultiwellSelection>().Single(x => (string)x.Tag == step.TargetPlateID.ToString());
                    mixPlate.SetFocusedWell(step.TargetPlateWellBranelorID, true);
                    Assert.Contains("Target Concentration", details.Text);
                }
            }
        }

        /// <summary>
        /// The robot's API reports an empty mount with a null model and name: that mount has no
        /// pipette, and the pipette on the other mount is read.
        /// </summary>
        [Fact]
        public async Task AnEmptyMountReadsAsNoPipette()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var robot = new RobotCommunicationInfo { Address = "127.0.0.1", Port = ((IPEndPoint)probe.LocalEndpoint).Port };
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{robot.Port}/");
            listener.Start();
            using (var communicator = new OpentronsCommunicator(robot))
            {
                var info = new PipetteCommand().GetInfo(communicator);
                HttpListenerContext context = await listener.GetContextAsync();
                byte[] body = Encoding.UTF8.GetBytes("{\"left\": {\"model\": null, \"name\": null}, \"right\": {\"model\": \"p300_multi_v2.0\", \"name\": \"p300_multi_gen2\"}}");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
                var (left, right) = await info;
                listener.Close();
                Assert.Null(left);
                Assert.Equal(InfoPipette.enPipetteModel.P300_Multi_Gen2, right.Model);
            }
        }
        /// <summary>
        /// Preparation takes 11 of a rack's 12 tip columns, and application needs more than the one
        /// left: application gets that shared rack and a rack of its own.
        /// </summary>
        [Fact]
        public void ApplicationGetsAnotherTipRackWhenTheSharedOneRunsShort()
        {
            var settings = new PipetAutomationSettings();
            settings.Pipettor.SetPipette(InfoPipette.enPipetteModel.P300_Single_Gen2, InfoPipettor.enMount.Left);
            var plate = new InfoPlate(InfoPlate.enPlateLayout.Plate_96W700_100GMA);
            var compound = new Compound(0) { CompoundID = "C1", StockConcentration = 1000000000 };
            compound.AddWells(new[] { 0 }, new DilutionSeries("Control, 1 µM, 10 µM, 100 µM"));
            settings.Compounds.Add(compound);
            settings.WellAllocation = PipetMeaWellAllocator.AllocateWells(settings, new List<int> { 0 }, new List<int> { 0, 1 }, 2, plate);
            var steps = new List<(Compound, List<PrepareStep>)> { (compound, new PipetDilutionSeriesPreparator(settings).ComputePreparationSeries(compound)) };

            new Branelor.Multiwell.Pipet.ProtocolGeneration.Mea96Well.PipetMea96DilutionSeriesWellAllocator(settings, plate).AllocateLabWare(steps, 88, false);
            Assert.Equal(2, settings.ApplicationLabwareAllocation.Values.Count(x => x.Type == InfoLabware.enLabwareType.TipRack));
            Assert.Equal(1, settings.PreparationLabwareAllocation.Values.Count(x => x.Type == InfoLabware.enLabwareType.TipRack));
        }
    }
}
