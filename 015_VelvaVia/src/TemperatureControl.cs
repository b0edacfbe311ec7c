/*
 * Wraps a USB temperature controller as a single channel, tracking connection and on/off state
 * locally and raising a state event that carries both states plus the set-point and measured
 * temperatures. Connect and Disconnect are internal, so the USB link is opened and closed by code
 * in the same assembly; the public methods then read or write temperatures and toggle the
 * controller. The device works in integer tenths of a degree, converted here to and from doubles.
 * Reads return -1 and writes are skipped while disconnected or disabled, and USB exceptions in
 * reads and writes are swallowed.
 */
using Branelor.Usb;
using System;

namespace VelvaVia
{
    public class TemperatureControl : IDisposable, ITemperatureControl
    {
        /// <summary>
        /// Snapshot passed with EvtState; SetPoint and Measured are -1 whenever it is built while
        /// disconnected or disabled, because SendConnectionState reads them through the public
        /// getters.
        /// </summary>
        public class StateEventArgs : EventArgs
        {
            public enConnectionState ConnectionState { get; }
            public enControllerState ControllerState { get; }
            public double SetPoint { get; }
            public double Measured { get; }
            public StateEventArgs(enConnectionState connectionState, enControllerState controllerState, double setPoint, double measured)
            {
                ConnectionState = connectionState;
                ControllerState = controllerState;
                SetPoint = setPoint;
                Measured = measured;
            }
        }

        public enum enConnectionState
        {
            Connected, Disconnected
        }

        public enum enControllerState
        {
            Enabled, Disabled
        }

        public event EventHandler<StateEventArgs> EvtState;

        /// <summary>
        /// Volatile so a state written on one thread is seen by readers on other threads without a
        /// lock; the private setter keeps all changes inside this class.
        /// </summary>
        private volatile enConnectionState connectionState = enConnectionState.Disconnected;
        public enConnectionState ConnectionState 
        { 
            get 
            {  
                return connectionState;  
            }
            private set 
            {
                connectionState = value;
            }
        }


        /// <summary>
        /// Starts Disabled and is forced back to Disabled whenever a connect fails or the link is
        /// dropped.
        /// </summary>
        private volatile enControllerState controllerState = enControllerState.Disabled;
        public enControllerState ControllerState 
        { 
            get 
            {
                return controllerState;
            }
            private set 
            {
                controllerState = value;
            }
        }

        public VelvaVia VelvaVia { get; private set; }
        
        /// <summary>
        /// When true, Connect switches the controller on; when false, Connect adopts whatever
        /// on/off state the device reports.
        /// </summary>
        public bool EnableOnConnect { get; set; }
       
        private CTcxDeviceNet tcxDevice;
        /// <summary>
        /// Every device call uses this channel, so only channel 0 of the controller is read or
        /// driven.
        /// </summary>
        private const uint channel = 0;

        public bool IsConnected
        {
            get
            {
                return ConnectionState == enConnectionState.Connected;
            }
        }

        /// <summary>
        /// The device object is created here but not connected; until Connect succeeds, the getters
        /// return -1 and the setters do nothing.
        /// </summary>
        public TemperatureControl(VelvaVia xpress, bool enableOnConnect = true)
        {  
            VelvaVia = xpress;
            EnableOnConnect = enableOnConnect;
            tcxDevice = new CTcxDeviceNet();
            ConnectionState = enConnectionState.Disconnected;
            ControllerState = enControllerState.Disabled;
        }

        /// <summary>
        /// Returns true only if an earlier Connect succeeded and the device still reports a link;
        /// it never connects by itself.
        /// </summary>
        public bool Initialize()
        {
            if(ConnectionState != enConnectionState.Connected)
            {
                return false;
            }
            return tcxDevice.IsConnected();
        }

        /// <summary>
        /// Resets to Disconnected first so a failed attempt cannot leave a stale Connected state,
        /// then raises EvtState and returns IsConnected whether or not the attempt worked.
        /// </summary>
        internal bool Connect(CBranelorUsbListEntryNet usbDevice)
        {        
            ConnectionState = enConnectionState.Disconnected;
            if (tcxDevice != null)
            {
                try
                {
                    // A zero return code is treated as success; any other code goes to the cleanup
                    // branch.
                    if (tcxDevice.Connect(usbDevice, 32u) == 0)
                    {
                        ConnectionState = enConnectionState.Connected;
                        if (EnableOnConnect)   
                        {
                            tcxDevice.SetOnOff(channel, true);
                            ControllerState = enControllerState.Enabled;
                        }
                        else
                        {
                            // Example: a device reporting 1 yields Enabled; 0 or any other value
                            // yields Disabled.
                            int onOffUm = tcxDevice.GetOnOff(channel);
                            ControllerState = onOffUm == 1 ? enControllerState.Enabled : enControllerState.Disabled;
                        }  
                    }
                    else
                    {
                        // Closes any partial link so the device object is not left open while the
                        // state says Disconnected.
                        if (tcxDevice.IsConnected()) //could be connected in proxy sharing mode
                        {
                            tcxDevice.Disconnect();
                        }
                        ConnectionState = enConnectionState.Disconnected;
                        ControllerState = enControllerState.Disabled;
                    }
                }
                catch (CUsbExceptionNet)
                {
                    // A USB failure while connecting or while switching or querying on/off resets
                    // both states, even if the connection had already been marked Connected.
                    ConnectionState = enConnectionState.Disconnected;
                    ControllerState = enControllerState.Disabled;

                }
            }
            // Raised on success and failure alike; since the states are set first, the event holds
            // real temperatures only when connected and enabled, otherwise -1.
            SendConnectionState();
            return IsConnected;
        }

        /// <summary>
        /// Does nothing unless both the device and the VelvaVia owner report a connection. The state
        /// event is raised before the USB link is closed.
        /// </summary>
        internal void Disconnect()
        {
            try
            {
                if ((tcxDevice != null) && tcxDevice.IsConnected() && VelvaVia.IsConnected)
                {
                    // Both states are cleared before SendConnectionState runs, so this event
                    // always carries -1 for both temperatures.
                    ConnectionState = enConnectionState.Disconnected;
                    ControllerState = enControllerState.Disabled;
                    SendConnectionState();
                    // A USB exception while closing is ignored; by then the states have already
                    // been cleared and announced.
                    tcxDevice.Disconnect();
                }
            }
            catch (CUsbExceptionNet)
            {

            }
        }

        /// <summary>
        /// Get current temperature. Value in centigree.
        /// </summary>
        public double GetMeasuredTemperature()
        {
            // The -1 value is returned without any device call while disconnected or disabled.
            if(ConnectionState == enConnectionState.Disconnected || ControllerState == enControllerState.Disabled)
            {
                return -1;
            }
            double temperature = -1.0;
            try
            {
                // Example: a raw value of 372 becomes 37.2; on a USB exception the initial -1.0 is
                // returned.
                temperature = tcxDevice.GetValue(channel) / 10.0; //value is 1/10 of centigree
            }
            catch (CUsbExceptionNet)
            {

            }
            return temperature;
        }

        /// <summary>
        /// Set target temperature
        /// </summary>
        /// <param name="setpoint">Target temperature. Value in centigree.</param>
        public void SetSetPointTemperature(double setpoint)
        {
            // Outside the connected-and-enabled state the call is silently ignored.
            if (ConnectionState == enConnectionState.Connected && ControllerState == enControllerState.Enabled)
            {
                try
                {
                    // Example: 37.25 becomes (int)372.5 = 372, so anything finer than a tenth of a
                    // degree is truncated toward zero.
                    tcxDevice.SetSetpoint(channel, (int)(setpoint * 10));
                }
                catch (CUsbExceptionNet)
                {
                }
            }
        }

        public double GetSetPointTemperature()
        {
            if (ConnectionState == enConnectionState.Disconnected || ControllerState == enControllerState.Disabled)
            {
                return -1;
            }
            double temperature = -1.0;
            try
            {
                // Same tenths conversion as the measured value, so a raw 370 reads back as 37.0.
                temperature = tcxDevice.GetSetpoint(channel) / 10.0; //value is 1/10 of centigree
            }
            catch (CUsbExceptionNet)
            {

            }
            return temperature;
        }

        internal void SetCurrentTemperature(int temperature)
        {
        }

        /// <summary>
        /// Acts only when connected and currently Disabled; the local state changes, and the event
        /// fires, only after the device reads back 1, so an ignored write leaves the state Disabled
        /// with no event.
        /// </summary>
        public void EnableController()
        {
            if (ConnectionState == enConnectionState.Connected && ControllerState == enControllerState.Disabled)
            {
                try
                {
                    tcxDevice.SetOnOff(channel, true);
                    if(tcxDevice.GetOnOff(channel) == 1)
                    {
                        ControllerState = enControllerState.Enabled;
                        SendConnectionState();
                    }
                }
                catch (CUsbExceptionNet)
                {
                }
            }

        }

        /// <summary>
        /// Mirror of EnableController: acts only when connected and Enabled, and switches to
        /// Disabled with an event only after the device reads back 0.
        /// </summary>
        public void DisableController()
        {
            if(ConnectionState == enConnectionState.Connected && ControllerState == enControllerState.Enabled)
            {
                try
                {
                    tcxDevice.SetOnOff(channel, false);
                    if (tcxDevice.GetOnOff(channel) == 0)
                    {
                        ControllerState = enControllerState.Disabled;
                        SendConnectionState();
                    }
                }
                catch(CUsbExceptionNet)
                {
                }
            }
        }

        /// <summary>
        /// Reads both temperatures through the public getters, which costs two device calls when
        /// connected and enabled, then raises EvtState synchronously on the calling thread.
        /// </summary>
        private void SendConnectionState()
        {    
            double setPoint = GetSetPointTemperature();
            double measured = GetMeasuredTemperature();
            StateEventArgs args = new StateEventArgs(ConnectionState, ControllerState, setPoint, measured);
            EvtState?.Invoke(this, args);
        }
        

        #region Dispose
        /// <summary>
        /// The disposed flag makes repeated calls harmless, and the device object is disposed only
        /// on the Dispose(true) path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    tcxDevice?.Dispose();
                }
                disposed = true;
            }
        }
        private bool disposed = false;

        /// <summary>
        /// Finalization is suppressed as in the standard pattern, so a derived class with a
        /// finalizer is not finalized again after disposal.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion


    }
}
