namespace Branelor.CardioFileIO
{
	//-------------------------------------------------------------------------------------------------
	/// <summary>
	///   Type of data acquisition system in use. Please note that this can be different to
	///   what is configured for the current MCRack hardware in case a simulator is used for offline analysis.
	/// </summary>
	//-------------------------------------------------------------------------------------------------
	public enum enDataAcquisitionSystem // type of data acquisition system in use (please note that this can be different to what is configured for the current MCRack hardware in case a simulator is used for offline analysis)
	{
		/// <summary>
		/// Values are fixed numeric codes rather than a sequence, so new members must take their
		/// exact code and existing ones must never be renumbered; zero is the default of any unset
		/// field of this type.
		/// </summary>
		UndefinedOrNotSupported = 0, // need this enumerator because it is used as default as well as for not yet supported systems
		MC_Card = 33000, // any system that utilizes the BRANELOR PCI-6259 interface card
		/// <summary>
		/// Codes are not in numeric order here, so adding a member needs a check that its value is
		/// not already taken.
		/// </summary>
		USB_MEA64 = 50433,
		USB_MEA256 = 50496,
		USB_ME256 = 50436,
		USB_ME128 = 50437,
		USB_ME64 = 50438,
		USB_ME32 = 50439,
		MEA2100 = 50497, // MEA2100 system
		MEA2100_Lite = 50499,
		MEA2100_256 = 50501,
		ME2100 = 50502,
		MEA2100_Mini = 50504
	};
}
