/*
 * Builds the screen's controls on the simulator as the main form does. The tests cover device
 * selection, the MultiwellControl for Cardio, a redefined experiment and a replayer start.
 * IMultiwellScreen is answered by the Screen RealProxy. It returns a given headstage for the
 * preferred-device query and defaults for every other call. SimulatedHeadstage and Control share
 * the setup of a FakeXpress with headstage 12345 and a Cardio control that prefers it. The two
 * MultiwellControl tests bracket the building of their controls with InitInstanceIndex and
 * CloseDownInstance on a ProgramInstanceHandler. The replayer test works through a ReplayerControl
 * subclass, because it needs the control's protected members.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using Branelor.Multiwell.Remote.IPC;
using Branelor.Multiwell.ScreenControls;
using Branelor.Multiwell.ScreenControls.Interfaces;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Simulator;
using Branelor.Multiwell.Utilities;
using Branelor.MultiwellScreen;
using Branelor.MultiwellScreen.ViewModels;
using GalmeNex;
using VelvaVia;
using WelviNia;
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
            // No stimulation and manual pipetting, so after the headstage arrives nothing else
            // keeps the selection invalid.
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
            // Polls every 50 ms for up to 10 s; if the arrival never shows, the assertions below
            // fail instead of the test hanging.
            while (!viewModel.IsValid && watch.ElapsedMilliseconds < 10000)
                Thread.Sleep(50);

            Assert.True(viewModel.IsValid);
            Assert.Equal("12345", viewModel.SelectedHeadstage.Serial);
            Assert.Equal("Everything okay, you may return to the experiment", viewModel.ProblemDescription);
        }

        /// <summary>The main form's part for the control: it prefers the given headstage and answers the rest with defaults.</summary>
        private class Screen : RealProxy
        {
            /// <summary>
            /// Returned for GetPreferredMultiwellDevice; the replayer passes null here.
            /// </summary>
            private readonly InfoHeadstage headstage;
            public Screen(InfoHeadstage headstage) : base(typeof(IMultiwellScreen)) { this.headstage = headstage; }
            /// <summary>
            /// Every call on the transparent proxy lands here. The preferred-device query gets the
            /// stored headstage. Calls returning a value type get that type's default, such as 0 or
            /// false. Void and reference returns get null.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                Type type = ((MethodInfo)call.MethodBase).ReturnType;
                object result = call.MethodName == nameof(IMultiwellScreen.GetPreferredMultiwellDevice) ? headstage
                    : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                // No out arguments are returned; the call's logical context goes back with the
                // reply.
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void MultiwellControlBuildsACardioExperimentOnTheSimulatedHeadstage()
        {
            // As MainForm builds its control after the start with -simulate and one simulated headstage.
            var xpress = SimulatedHeadstage();
            // Four instance slots; the name gets a new GUID on each run, so no two tests pass the
            // same name.
            var instances = new ProgramInstanceHandler(4, "MultiwellControlTest" + Guid.NewGuid());
            int index = -1;
            Assert.True(instances.InitInstanceIndex(ref index).IsOK());
            // MainForm waits in its handler while it builds the control: the control's own change must not come back on this thread.
            int builder = Thread.CurrentThread.ManagedThreadId;
            bool raisedWhileBuilding = false;
            // Sets the flag only when EvtDeviceChanged is raised on the building thread; a raise
            // from any other thread leaves it false.
            instances.EvtDeviceChanged += (s, e) => raisedWhileBuilding |= Thread.CurrentThread.ManagedThreadId == builder;

            var control = Control(xpress, instances, ExperimentDefinitionSettings.enExperiment.Custom);
            instances.CloseDownInstance(index);

            Assert.IsType<CardioControl>(control.ApplicationControl);
            Assert.False(raisedWhileBuilding);
        }

        [Fact]
        public void ARedefinedExperimentLeavesTheStimulatorToItsNewControl()
        {
            // As MainForm defines the experiment again: it finishes the old control and builds a new one on the same device.
            var xpress = SimulatedHeadstage();
            var instances = new ProgramInstanceHandler(4, "MultiwellControlTest" + Guid.NewGuid());
            int index = -1;
            Assert.True(instances.InitInstanceIndex(ref index).IsOK());
            // The old control is finished before the new one is built on the same FakeXpress, as a
            // redefinition does.
            var old = Control(xpress, instances, ExperimentDefinitionSettings.enExperiment.Custom);
            old.Finish();
            var current = Control(xpress, instances, ExperimentDefinitionSettings.enExperiment.CompoundTesting);
            instances.CloseDownInstance(index);
            int oldStates = 0, currentStates = 0;
            // Handlers are attached only after both controls exist, so only the states caused by
            // the stimulator start below are counted.
            old.EvtState += (s, e) => oldStates++;
            current.EvtState += (s, e) => currentStates++;

            xpress.Stimulator.Start();

            Assert.Equal(0, oldStates);
            Assert.NotEqual(0, currentStates);
        }

        [Fact]
        public void ReplayOfALaterPhasesFileStartsOnTheFilesOwnDoseSegment()
        {
            var replayer = new Replayer();
            // Returns the dose index the replayer stands on right after its start.
            int doseIndex = replayer.OpenAndGo();
            replayer.Finish();

            Assert.Equal(0, doseIndex);
        }

        private class Replayer : ReplayerControl
        {
            /// <summary>
            /// Uses a screen proxy without a preferred headstage, replayer-mode panels and the
            /// Neuro application.
            /// </summary>
            public Replayer() : base((IMultiwellScreen)new Screen(null).GetTransparentProxy(), new PanelSettingsControls(new PanelControlItemFactory()),
                new PanelExperimentControls(PanelExperimentControls.enControlMode.Replayer, new PanelControlItemFactory()), MultiwellSettings.enApplication.Neuro) { }

            /// <summary>As LoadReplayerFile and Go! do with the 1 nM file of a Control, 1 nM, 10 nM series: its one dose segment has no control before it.</summary>
            public int OpenAndGo()
            {
                var file = new OpenedFile();
                // The fake file becomes the control's data source, as opening a replayer file sets
                // it.
                dataSource = file;
                // The file's only segment, named Dose 1, spans 30,000,000 to 50,000,000.
                file.DoseSegments.Add("Dose 1", new DispatcherBase.RegionOfInterest { From = 30_000_000, To = 50_000_000 });
                var compound = new Compound(1);
                // 1000 and 10000 read as 1 nM and 10 nM, just as 30000 reads 30nM in the settings
                // tests.
                compound.AddWells(new[] { 0, 1, 2 }, new DilutionSeries(new long[] { 1000, 10000 }, true, false));
                // The settings are reached through the type, so they are shared; compounds left by
                // other tests are cleared first.
                MultiwellSettings.ExperimentSettings.Compounds.Clear();
                MultiwellSettings.ExperimentSettings.Compounds.Add(compound);
                // Maps the file's dose segments onto the dilution series of the compound just
                // stored.
                configurator.MakeDilutionSeriesFromReplayerSegments(file.DoseSegments);
                // No plate is loaded, so there is no cutout file to write.
                rawDataFileRecorder.Settings.RecordCutouts = false;
                // Prepares the state machine in replayer mode before StartExperiment runs it.
                experimentStateHandler.PrepareExperimentFlow(new ExperimentStateHandler.ExperimentStateMachineConfig { IsReplayer = true });
                StartExperiment();
                return currentDoseIndex;
            }

            private class OpenedFile : FileReplayerDataSource
            {
                public OpenedFile() : base(new VelvaVia.VelvaVia()) { }
                /// <summary>
                /// Does nothing, because no real file lies behind this source to read filter
                /// settings from.
                /// </summary>
                public override void ReadOutFilterSettings() { }
            }
        }

        /// <summary>
        /// A fake device offering one 24-well headstage with serial 12345, the serial the Screen
        /// proxy prefers in Control.
        /// </summary>
        private static FakeXpress SimulatedHeadstage()
        {
            var xpress = new FakeXpress();
            var settings = new DataSourceSettings { SerialNumber = "12345", SelectedDataSource = DataSourceSettings.enDataSource.MultiwellMEA };
            xpress.AddAvailableMultiwellHeadstage(new FakeHeadstageState(settings, true, InfoPlate.enPlateLayout.Plate_24W700_100FMC, 24));
            return xpress;
        }

        /// <summary>
        /// Builds a Cardio MultiwellControl in measurement mode on the given device and instance
        /// handler; one panel factory serves both panel sets.
        /// </summary>
        private static MultiwellControl Control(FakeXpress xpress, ProgramInstanceHandler instances, ExperimentDefinitionSettings.enExperiment experiment)
        {
            var factory = new PanelControlItemFactory();
            return new MultiwellControl((IMultiwellScreen)new Screen(new InfoHeadstage("12345")).GetTransparentProxy(),
                new PanelSettingsControls(factory), new PanelExperimentControls(PanelExperimentControls.enControlMode.Measurement, factory),
                MultiwellSettings.enApplication.Cardio, new ExperimentDefinitionSettings { Application = MultiwellSettings.enApplication.Cardio, Experiment = experiment },
                new FakePipetControl(), instances, xpress);
        }
    }
}
