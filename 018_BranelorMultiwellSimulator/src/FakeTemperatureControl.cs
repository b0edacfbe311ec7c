/*
 * Stands in for the temperature controller, keeping connection and enable flags and a set point in
 * memory while the measured temperature stays fixed at 37. Connect, Disconnect and
 * DisableController raise EvtState with the current states, the set point and 37. EnableController
 * and SetSetPointTemperature change state without an event, so listeners see those changes only
 * when one of the other three methods runs.
 */
using VelvaVia;
using System;

namespace Branelor.Multiwell.Simulator
{
    internal class FakeTemperatureControl : ITemperatureControl
    {
        private bool enabled;
        private bool connected;
        private double setPoint;

        /// <summary>
        /// Both state properties are derived from the flags on each read, so events carry the state
        /// after the flag change.
        /// </summary>
        public TemperatureControl.enConnectionState ConnectionState => connected ? TemperatureControl.enConnectionState.Connected : TemperatureControl.enConnectionState.Disconnected;

        public TemperatureControl.enControllerState ControllerState => enabled ? TemperatureControl.enControllerState.Enabled : TemperatureControl.enControllerState.Disabled;

        public event EventHandler<TemperatureControl.StateEventArgs> EvtState;

        public void Connect()
        {
            connected = true;
            EvtState?.Invoke(this, new TemperatureControl.StateEventArgs(ConnectionState, ControllerState, setPoint, 37));
        }

        public void Disconnect()
        {
            connected = false;
            EvtState?.Invoke(this, new TemperatureControl.StateEventArgs(ConnectionState, ControllerState, setPoint, 37));
        }

        public void DisableController()
        {
            enabled = false;
            EvtState?.Invoke(this, new TemperatureControl.StateEventArgs(ConnectionState, ControllerState, setPoint, 37));
        }

        public void EnableController()
        {
            // Unlike DisableController, no event is raised here.
            enabled = true;
        }

        public double GetMeasuredTemperature()
        {
            // Independent of the set point and of whether the controller is enabled.
            return 37;
        }

        public double GetSetPointTemperature()
        {
            return setPoint;
        }

        public bool Initialize()
        {
            return true;
        }

        public void SetSetPointTemperature(double temperature)
        {
            // Any value is accepted; it appears in events only from the next Connect, Disconnect
            // or DisableController.
            setPoint = temperature;
        }
    }
}
