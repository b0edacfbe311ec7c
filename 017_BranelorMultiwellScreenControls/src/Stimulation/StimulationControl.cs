/*
 * Drives an electrical stimulator handler and an LED stimulator handler through a single set of
 * lifecycle calls. Most experiment, check and region steps are forwarded to both, the electrical
 * handler first and then the LED handler. Connect, disconnect, download and start/stop are
 * separate for each device, and the plate insert and eject checks go only to the electrical
 * handler. Initialize passes the settings and the shared plate-region, experiment and task state
 * handlers to each handler.
 */
using Branelor.Multiwell.Settings.Stimulator;
using VelvaVia;
using System;
using System.Threading.Tasks;

namespace Branelor.Multiwell.ScreenControls.Stimulation
{
    internal class StimulationControl
    {
        private ElectricalStimulatorHandler stimulationHandler;
        private LedStimulatorHandler ledHandler;

        /// <summary>
        /// Re-raised with the sender and args that the LED handler supplied.
        /// </summary>
        public event EventHandler EvtLedStimulatorDisconnected;

        /// <summary>
        /// Both handlers receive the same data source. The LED disconnect forwarding is attached in
        /// the constructor, so it is in place before any connect call.
        /// </summary>
        public StimulationControl(IStimulator stimulator, ILedStimulator ledStimulator, IDataSource dataSource)
        {

            this.ledHandler = new LedStimulatorHandler(ledStimulator, dataSource);

            this.ledHandler.EvtLedStimulatorDisconnected += (s,e) => this.EvtLedStimulatorDisconnected?.Invoke(s,e);
            this.stimulationHandler = new ElectricalStimulatorHandler(stimulator, dataSource);
        }

        public void Initialize(StimulatorSettings stimulatorSettings, 
            LedStimulatorSettings ledSettings,
            PlateRegionHandler plateRegionHandler, 
            ExperimentStateHandler experimentStateHandler, 
            TaskStateHandler taskHandler)
        {
            // Each handler gets its own settings but the same region, experiment and task state
            // handlers.
            this.stimulationHandler.Initialize(stimulatorSettings, plateRegionHandler, experimentStateHandler, taskHandler);
            this.ledHandler.Initialize(ledSettings, plateRegionHandler, experimentStateHandler, taskHandler);
        }

        public void ConnectStimulator()
        {            
            this.stimulationHandler.Connect();
        }

        public void DisconnectStimulator()
        {            
            this.stimulationHandler.Disconnect();
        }

        /// <summary>
        /// Finishes the electrical handler, then the LED handler.
        /// </summary>
        public void Finish()
        {
            this.stimulationHandler.Finish();
            this.ledHandler.Finish();
        }

        public void ConnectLedStimulator()
        {
            this.ledHandler.Connect();
        }

        public void DisconnectLedStimulator()
        {            
            this.ledHandler.Disconnect();
        }

       

       

        /// <summary>
        /// Each start or stop check runs on both devices, electrical first.
        /// </summary>
        public void CheckStimulatorStart()
        {
            this.stimulationHandler.CheckStart();
            this.ledHandler.CheckStart();
        }

        public void CheckStimulatorStop()
        {
            this.stimulationHandler.CheckStop();
            this.ledHandler.CheckStop();
        }

        /// <summary>
        /// The prepare and start/stop experiment steps keep the same electrical-then-LED order.
        /// </summary>
        public void PrepareStopExperiment()
        {
            this.stimulationHandler.PrepareStopExperiment();
            this.ledHandler.PrepareStopExperiment();
        }
        public void StopExperiment()
        {
            this.stimulationHandler.StopExperiment();
            this.ledHandler.StopExperiment();
        }

        public void StartExperiment()
        {
            this.stimulationHandler.StartExperiment();
            this.ledHandler.StartExperiment();
        }

        public void PrepareStartExperiment()
        {
            this.stimulationHandler.PrepareStartExperiment();
            this.ledHandler.PrepareStartExperiment();
        }

        /// <summary>
        /// Plate insert and eject checks reach only the electrical handler.
        /// </summary>
        public void CheckPlateInserted()
        {
            this.stimulationHandler.CheckPlateInsert();
        }

        public void CheckPlateEjected()
        {
            this.stimulationHandler.CheckPlateEject();
        }

        /// <summary>
        /// Both devices advance to the next plate region together.
        /// </summary>
        public void SwitchToNextRegion()
        {
            this.stimulationHandler.SwitchToNextRegion();
            this.ledHandler.SwitchToNextRegion();
        }

        /// <summary>
        /// Awaits only the electrical handler; LedStimulationStartStop covers the LED device.
        /// </summary>
        public async Task StimulationStartStop()
        {
            await this.stimulationHandler.StimulationStartStop();            
        }

        public void DownloadStimulus()
        {
            this.stimulationHandler.DownloadStimulus();
        }

        public void DownloadLedStimulus()
        {
            this.ledHandler.DownloadStimulus();
        }

        public async Task LedStimulationStartStop()
        {            
            await this.ledHandler.StimulationStartStop();
        }

        /// <summary>
        /// Applies settings to both handlers, electrical first.
        /// </summary>
        public void ApplySettings()
        {            
            this.stimulationHandler.ApplySettings();
            this.ledHandler.ApplySettings();
        }
    }
}
