namespace Branelor.CardioFileIO
{
	//-------------------------------------------------------------------------------------------------
	/// <summary>
	///   Type of device bus.
	/// </summary>
	//-------------------------------------------------------------------------------------------------
	public enum enDeviceBus // type of device bus
	{
		/// <summary>
		/// Zero is the default of an unset field, so an uninitialised bus reads as Undefined rather
		/// than as a real bus.
		/// </summary>
		Undefined = 0, // undefined type of device bus
		Simulator = 1, // device bus is a simulator
		PCI = 2, // device bus is the PCI bus
		/// <summary>
		/// Values are explicit, so inserting a member in between does not shift the existing ones.
		/// </summary>
		USB = 3 // device bus is the USB bus
	};
}
