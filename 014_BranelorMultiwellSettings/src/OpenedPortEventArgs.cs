/*
 * Event data for a port event: success flag, port name and an enDisOrConnect value, all set at
 * construction and settable afterwards.
 */
namespace Branelor.Multiwell.Settings
{
	using System;

	public class OpenedPortEventArgs : EventArgs
	{
		public bool Success { get; set; }
		public string PortName { get; set; }
		public enDisOrConnect DisOrConnect { get; set; }

		/// <summary>
		/// Stores each argument unchanged, with no null or validity checks.
		/// </summary>
		public OpenedPortEventArgs(bool success, string portName, enDisOrConnect disOrConnect)
		{
			Success = success;
			PortName = portName;
			DisOrConnect = disOrConnect;
		}
	}
}
