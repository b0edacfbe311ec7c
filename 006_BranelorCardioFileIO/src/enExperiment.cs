namespace Branelor.CardioFileIO
{
	//-------------------------------------------------------------------------------------------------
	/// <summary>
	///  Type of experiment.
	/// </summary>
	//-------------------------------------------------------------------------------------------------
	public enum enExperiment // type of experiment
	{
		/// <summary>
		/// Zero makes Basic the default for an unset field, so only compound experiments need to be
		/// set explicitly.
		/// </summary>
		Basic = 0, // experiment is a basic experiment
		Compound = 1 // experiment is a subexperiment (compound experiment)
	};
}
