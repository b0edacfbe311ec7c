/*
 * Extends spike-detector algorithm settings with an EstimateThresholds flag for analysis use; the
 * two Copy overloads differ only in how they set that flag.
 */
namespace Branelor.Multiwell.Settings.Neuro
{
	public class SpikeDetectorAnalysisSettings : SpikeDetectorAlgorithmSettings, IAnalysisSettings
	{
		public bool EstimateThresholds { get; set; }

		public SpikeDetectorAnalysisSettings(int id, long tick, long conversionFactor)
			: base(id, tick, conversionFactor)
		{
		}

		/// <summary>
		/// The plain algorithm settings carry no flag, so this overload always turns
		/// EstimateThresholds on.
		/// </summary>
		public void Copy(SpikeDetectorAlgorithmSettings analysisSettings, bool copyID = true)
		{
			base.Copy(analysisSettings, copyID);
			EstimateThresholds = true;
		}

		/// <summary>
		/// Chosen when the argument's static type is SpikeDetectorAnalysisSettings, and carries
		/// that object's flag across.
		/// </summary>
		public void Copy(SpikeDetectorAnalysisSettings analysisSettings, bool copyID = true)
		{
			base.Copy(analysisSettings, copyID);
			EstimateThresholds = analysisSettings.EstimateThresholds;
		}
	}
}
