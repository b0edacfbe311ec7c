/*
 * Runs two screen-control parts against the simulator fakes. One wires a DeviceControl to a
 * FakeXpress and a fake pipettor and waits for its state event to list a headstage added later.
 * The other starts an experiment through ExperimentStartHandler and records the experiment task
 * state at the moment the fake data source reports acquisition.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Branelor.Multiwell.ScreenControls;
using Branelor.Multiwell.Simulator;
using GalmeNex;
using Xunit;

namespace Multiwell.Tests
{
    public class BranelorMultiwellScreenControlsTests
    {
        [Fact]
        public void DeviceControlOnTheSimulatorReportsTheSimulatedHeadstageWhenItArrives()
        {
            // Set up as MultiwellControl.GetDeviceControl does with -simulate.
            var deviceControl = new DeviceControl("Static init", "");
            var xpress = new FakeXpress();
            deviceControl.SetVelvaVia(xpress);
            deviceControl.SetLiquidHandler(new FakePipetControl());

            // The handler can run on another thread, so the test waits on this event instead of
            // checking once.
            var reported = new ManualResetEventSlim();
            deviceControl.EvtDeviceControlState += (s, e) =>
            {
                // Only a state that lists serial 12345 sets the event; earlier state events
                // without it are ignored.
                if (e.States.MultiwellMeaHeadstages.Available.Any(h => h.Serial == "12345"))
                    reported.Set();
            };
            // Nothing is listed before the arrival, so a later match can only come from the added
            // headstage.
            Assert.Empty(deviceControl.GetState().MultiwellMeaHeadstages.Available);
            var settings = new DataSourceSettings { SerialNumber = "12345", SelectedDataSource = DataSourceSettings.enDataSource.MultiwellMEA };
            // The simulator's headstage arrives like a plugged-in device.
            xpress.AddAvailableMultiwellHeadstage(new FakeHeadstageState(settings, true, InfoPlate.enPlateLayout.Plate_24W700_100FMC, 24));

            // Gives up after 10000 ms, which fails the test if no matching state was raised.
            Assert.True(reported.Wait(10000));
        }

        [Fact]
        public async Task StartHandlerLeavesTheExperimentStartingUntilTheDataSourceReportsItsStart()
        {
            var states = new TaskStateHandler();
            states.SetState(enTask.Experiment, enTaskState.Idle);
            var dataSource = new FakeXpress().DataSource;
            // Disabled marks "not seen": if the acquisition event never fires, the assertion below
            // shows Disabled instead of Starting.
            var stateAtStart = enTaskState.Disabled;
            dataSource.EvtAcquisitionState += (s, e) => stateAtStart = states.GetState(enTask.Experiment);

            var result = await new ExperimentStartHandler(states, dataSource, false).StartExperiment(false);
            // Stops the data source after the start so that acquisition does not outlive the test.
            dataSource.Stop();

            Assert.True(result.IsOK());
            // The control starts the experiment (recorder, phases) from Starting only.
            Assert.Equal(enTaskState.Starting, stateAtStart);
        }
    }
}
