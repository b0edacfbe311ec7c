namespace Branelor.CardioFileIO
{
	//---------------------------------------------------------------------------------------------------
	/// <summary>
	///   General type of file content.
	/// </summary>
	//---------------------------------------------------------------------------------------------------
	public enum enFileType // base type of file content
	{
		/// <summary>
		/// Values are explicit and zero-based; RawData is the default of an unset field of this
		/// type.
		/// </summary>
		RawData = 0, // raw data
		Results = 1, // results
		Settings = 2 // configuration settings
	};
}
