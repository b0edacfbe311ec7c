namespace Branelor.CardioFileIO
{
	//-------------------------------------------------------------------------------------------------
	/// <summary>
	///   Trigger to switch recording 
	/// </summary>
	//-------------------------------------------------------------------------------------------------
	public enum enSwitchRecordingTrigger //trigger for switching recording
	{
		/// <summary>
		/// Values are explicit; ClickIcon is the default of an unset field of this type.
		/// </summary>
		ClickIcon = 0, // Recording trigger by pressing the start / stop-recording-button
		Timer = 1, // Recording trigger by Timer
		ExternalTrigger = 2 // Recording trigger through TTL
	};
}
