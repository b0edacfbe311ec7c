/*
 * Declares the common contract for stimulator devices: connection status, initialization, starting
 * and stopping, configuration and stimulus download, per-stimulus setup, plus state and error
 * events.
 */
using Branelor.Tools;
using System;

namespace VelvaVia
{
    public interface IBaseStimulator
    {
        bool IsConnected { get; }

        void Start();

        void Stop();

        bool Initialize();

        bool IsRunning();

        void DownloadConfiguration();

        ResultTuple DownloadStimuli();

        void SetStimulus(int stimulusID, StimulusConfiguration config);

        event EventHandler<StimulatorStateEventArgs> EvtState;

        event EventHandler<StimulatorErrorArgs> EvtError;
    }
}
