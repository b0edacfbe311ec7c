/*
 * Holds the HB2D algorithm settings for one selection, together with a map that says which fields
 * have a consensus value. Populate swaps both objects and signals HB2D with userAction cleared,
 * then sets userAction back. The Process methods send edits by field name, and the Get methods
 * read values back the same way.
 */
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using System.Collections.Generic;

namespace Branelor.Multiwell.GUI.ViewModels
{
	public class HB2DRunnerSettingsViewModel : BaseRunnerSettingsViewModel
	{
		#region Constructors
		public HB2DRunnerSettingsViewModel() 
		{ 
			// Gives the field-name helpers an object to work on before Populate runs.
			settings = new HB2DAlgorithmSettings(-1, 1);
		}
		#endregion

		#region Methods Public

		public void Populate(HB2DAlgorithmSettings settings, Dictionary<string, bool> hasValue)
		{
			this.userAction = false;
			this.settings = settings;
			this.hasValue = hasValue;

			SignalPopulate(enAnalysisInstrument.HB2D);

			this.userAction = true;
		}

		public void Process2DPropagationTime(long? newValue)
		{
			ProcessLongResult(enAnalysisInstrument.HB2D, newValue, "PropagationTime");
		}

		public void Process2DMinClusterChannels(int? newValue)
		{
			ProcessIntResult(enAnalysisInstrument.HB2D, newValue, "MinimumClusterChannels");
		}

		public long? GetPropagationTime()
		{
			return GetLongResult("PropagationTime");
		}

		public int? GetMinimumClusterChannels()
		{
			return GetIntResult("MinimumClusterChannels");
		}
		#endregion
	}
}
