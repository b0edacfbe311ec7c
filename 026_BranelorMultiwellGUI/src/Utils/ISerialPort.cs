namespace Branelor.Multiwell.GUI.Utils
{
	using System;

	using Branelor.Multiwell.Settings;

	/// <summary>
	/// Serial port connection interface.
	/// </summary>
	public interface ISerialPort
	{
		/// <summary>
		/// Gets or sets port name.
		/// </summary>
		string PortName { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether Is port open or not.
		/// </summary>
		bool IsPortOpen { get; set; }

		/// <summary>
		/// Disconnects serial port.
		/// </summary>
		void Disconnect();

		/// <summary>
		/// Connects to the serial port.
		/// </summary>
		/// <param name="portName">Port name.</param>
		/// <param name="baudRate">Baud rate.</param>
		void Connect(string portName, int baudRate);
		
		/// <summary>
		/// Occurs when data is received.
		/// </summary>
		event EventHandler<ScannerDataEventArgs> EvtData;

		/// <summary>
		/// Raised for each attempt to open or close the port, whether it succeeded or not, so
		/// listeners should not treat it as proof that the port state changed.
		/// </summary>
		event EventHandler<OpenedPortEventArgs> EvtTriedToOpenOrClosePort;
	} 
}
