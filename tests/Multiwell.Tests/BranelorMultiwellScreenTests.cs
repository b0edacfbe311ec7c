using System.Diagnostics;
using System.Threading;
using Branelor.Multiwell.ScreenControls;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Simulator;
using Branelor.MultiwellScreen.ViewModels;
using GalmeNex;
using Xunit;

namespace Multiwell.Tests
{
    public class BranelorMultiwellScreenTests
    {
        [Fact]
        public void DeviceSelectionBecomesValidWhenASimulatedHeadstageArrives()
        {
            var xpress = new FakeXpress();
            var deviceControl = new DeviceControl("test");
            deviceControl.SetVelvaVia(xpress);
            deviceControl.SetLiquidHandler(new FakePipetControl());
            deviceControl.Experiment = new ExperimentDefinitionSettings
            {
                Stimulation = ExperimentDefinitionSettings.enStimulation.None,
                Pipetting = ExperimentDefinitionSettings.enPipetting.Manual
            };
            var viewModel = new ExperimentDeviceSelectionViewModel();
            viewModel.Initialize(deviceControl);

            Assert.False(viewModel.IsValid);
            Assert.Equal("A Multiwell headstage is needed, please make sure that it is connected to the PC!", viewModel.ProblemDescription);

            var settings = new DataSourceSettings { SerialNumber = "12345", SelectedDataSource = DataSourceSettings.enDataSource.MultiwellMEA };
            xpress.AddAvailableMultiwellHeadstage(new FakeHeadstageState(settings, true, InfoPlate.enPlateLayout.Plate_24W700_100FMC, 24));
            // The arrival is announced on a pool thread, as a real device's would be.
            var watch = Stopwatch.StartNew();
            while (!viewModel.IsValid && watch.ElapsedMilliseconds < 10000)
                Thread.Sleep(50);

            Assert.True(viewModel.IsValid);
            Assert.Equal("12345", viewModel.SelectedHeadstage.Serial);
            Assert.Equal("Everything okay, you may return to the experiment", viewModel.ProblemDescription);
        }
    }
}
