/*
 * Wraps a serial port so a caller can open it at a chosen baud rate, receive incoming text, and
 * close it. Connect first closes any earlier port, then opens the new one and ends by raising the
 * open-or-close event with the outcome. Disconnect detaches the data handler, closes the port, and
 * raises that event only when a port name was recorded. Received text is passed on as scanner data
 * of undefined type.
 */
using System;
using System.IO.Ports;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Settings;

namespace Branelor.Multiwell.ScreenControls
{
    public class SerialPortWrapper : ISerialPort
    {
        private SerialPort _port;
        public event EventHandler<ScannerDataEventArgs> EvtData;
        public event EventHandler<OpenedPortEventArgs> EvtTriedToOpenOrClosePort;
        public bool IsPortOpen { get; set; }
        public string PortName { get; set; }
        public void Disconnect()
        {
            if(_port != null)
            {  _port.DataReceived -= OnDataReceived; }
            _port?.Close();
            IsPortOpen = false;
            if(!string.IsNullOrEmpty(PortName))
            {
                EvtTriedToOpenOrClosePort?.Invoke(this, new OpenedPortEventArgs(true, PortName, enDisOrConnect.Disconnect));
            }
            PortName = null;
        }

        public void Connect(string portName, int baudRate)
        {
            var isSuccess = false;
            try
            {
                Disconnect();
                _port = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.One);
                _port.Handshake = Handshake.None;
                _port.Open();
                // The handler is attached only after Open succeeds, so a failed open leaves no
                // subscription behind.
                _port.DataReceived += OnDataReceived;
                IsPortOpen = true;
                PortName = portName;
                isSuccess = true;
            }
            catch (Exception)
            {
                // PortName was already cleared by the first Disconnect, so this call raises no
                // extra disconnect event.
                Disconnect();
                isSuccess = false;
                IsPortOpen = false;
            }

            EvtTriedToOpenOrClosePort?.Invoke(this, new OpenedPortEventArgs(isSuccess, portName, enDisOrConnect.Connect));
        }
        private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            var port = sender as SerialPort;
            if (port != null)
            {
                // ReadExisting returns only what is buffered now, so one scan may arrive split
                // across several events.
                var str = port.ReadExisting();
                EvtData?.Invoke(this, new ScannerDataEventArgs(str, enScannerDataType.Undefined, null));
            }
        }
    }
}
