using GalmeNex;
using System;


namespace VelvaVia
{
    /// <summary>
    /// Acquisition source. LockObject is exposed so callers can synchronise with the source's own
    /// locking.
    /// </summary>
    public interface IDataSource
    {
        object LockObject { get; }
        /// <summary>
        /// These two calls move acquisition between passing data through and waiting for the
        /// experiment start trigger.
        /// </summary>
        void SwitchFromPassThroughToWaitingForStartTrigger();
        void ResumeWaitingForStartTrigger();

        bool IsConnected { get; }

        bool Discard { get; set; }

        DataSourceSettings Settings { get; }

        /// <summary>
        /// contains information about the current test state, if BRANELOR software disconnects while recording or running experiment
        /// BRANELOR Express can detect if USB BIOS is powered; Usb BIOS is also powered down from the software when disconnecting 
        /// from a connected headstage.
        /// </summary>
        /// <remarks>
        /// This property has no impact on the behaviour of BRANELOR software. It supports BRANELOR Express to determine the state of the connected headstage.
        /// </remarks>
        bool PowerStateAtStartup { get; set; }

        #region Events

        /// <summary>
        /// Electrode, digital and auxiliary data arrive as separate events, each with its own
        /// DataEventArgs.
        /// </summary>
        event EventHandler<DataEventArgs> EvtElectrodeData;

        event EventHandler<DataEventArgs> EvtDigitalData;

        event EventHandler<DataEventArgs> EvtAuxiliaryData;

        event EventHandler<DataSource.AcquisitionStateEventArgs> EvtAcquisitionState;

        /// <summary>
        /// The trigger events carry no data. They only signal that the matching trigger was
        /// detected.
        /// </summary>
        event EventHandler EvtExperimentStartTriggerFound;

        event EventHandler EvtExperimentStopTriggerFound;

        event EventHandler EvtRecordingStartTriggerFound;

        event EventHandler EvtRecordingStopTriggerFound;

        #endregion

        #region Public METHODS
        /// <summary>
        /// startup routine for the device
        /// </summary>
        /// <returns>true if successful</returns>
        bool Initialize();

        void Start();

        void DownloadDigitalOut(int bit, long duration);

        void StartStopDigitalOut(int bit, bool start);

        void StartManual();

        void Stop();

        void Pause();

        void Resume();

        void Finish();

        void ReadOutFilterSettings();

        #endregion
    }
}
