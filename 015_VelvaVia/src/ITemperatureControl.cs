/*
 * Declares the temperature controller contract: connection and controller state, a state-change
 * event, initialization, reading measured and set-point temperatures, writing the set point, and
 * switching the controller on or off.
 */
using System;

namespace VelvaVia
{
    public interface ITemperatureControl
    {
        TemperatureControl.enConnectionState ConnectionState { get; }

        TemperatureControl.enControllerState ControllerState { get; }

        event EventHandler<TemperatureControl.StateEventArgs> EvtState;

        bool Initialize();

        double GetMeasuredTemperature();

        double GetSetPointTemperature();

        void SetSetPointTemperature(double temperature);

        void EnableController();

        void DisableController();
    }
}
