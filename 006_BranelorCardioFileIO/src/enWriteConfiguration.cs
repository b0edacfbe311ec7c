namespace Branelor.CardioFileIO
{
	//-------------------------------------------------------------------------------------------------
	/// <summary>
	///   Command for writing the configuration.
	/// </summary>
	//-------------------------------------------------------------------------------------------------
	public enum enWriteConfiguration // Possible writing actions of the configuration.
	{
		/// <summary>
		/// Zero makes CreateLayout the default action for an unset field, so SaveSettings has to be
		/// chosen explicitly.
		/// </summary>
		CreateLayout = 0, // Save the layout source code file (C++, C#, VB) from the configuration file to a defined source code folder.
		SaveSettings = 1 // Save all parameters of the layout (crossconnects, chips etc) into a configuration file (XMC).
	};
}
