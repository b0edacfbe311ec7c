namespace Branelor.CardioFileIO
{
	//---------------------------------------------------------------------------------------------------
	/// <summary>
	///   Recording type of current recording when set this switches to either Viability or Standby mode.
	/// </summary>
	//---------------------------------------------------------------------------------------------------
	public enum enRecordingType // type of current recording
	{
		/// <summary>
		/// Only Undefined is numbered explicitly; the rest follow as 1 to 4, so inserting a member
		/// shifts every value after it.
		/// </summary>
		Undefined = 0, //	undefined / automatic decision depending on current mode of data streaming
		Viability, // MCRack switches to viability, for safety reason only without config dialog
		Standby, // MCRack switches to standby, for safety reason only without config dialog
		Apply, // MCRack switches to apply for safety reason with config dialog
		/// <summary>
		/// Test is 4 and relies on declaration order, so it must stay last.
		/// </summary>
		Test // standby, however using Apply as the actual setting for the MCRack record dialog.
	};
}
