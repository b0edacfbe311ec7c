/*
 * Edits the averager, HB2D and QT detector settings of one selection together in a single view
 * model. Populate replaces all three objects and the consensus map, takes wellID and tick from the
 * averager settings, and sets MaxClusterChannels. It then signals each instrument with userAction
 * cleared. Each Process method sends an edit to its instrument's settings object by field name.
 * Each getter reads a field back from the matching object through the base helpers, and
 * GetTDetectionMode returns null itself when the map shows no consensus.
 */
using Branelor.CardioTools;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;
using System.Collections.Generic;

namespace Branelor.Multiwell.GUI.ViewModels
{
	public class HBProcessingSettingsViewModel : BaseRunnerSettingsViewModel
	{
		#region Constructors
		public HBProcessingSettingsViewModel()
		{
			// These placeholder objects let the getters and Process methods work before Populate
			// runs.
			this.settingsAverager = new HBAveragerAlgorithmSettings(-1, 1, 0);
			this.settings2D = new HB2DAlgorithmSettings(-1, 1);
			this.settingsQT = new QTDetectorAlgorithmSettings(-1, 1, 0);
		}
		#endregion

		#region Methods Public

		public void Populate(HBAveragerAlgorithmSettings settingsAvg, HB2DAlgorithmSettings settings2D, QTDetectorAlgorithmSettings settingsQT, int maxChannels, Dictionary<string, bool> hasValue)
		{
			// Cleared during population so the three SignalPopulate calls run with userAction
			// false, then restored at the end.
			this.userAction = false;

			// Only the averager supplies the well ID and tick, so the three objects are taken to
			// describe the same well.
			this.wellID = ((BaseAlgorithmSettings)settingsAvg).ID;
			this.tick = settingsAvg.Tick;

			this.settingsAverager = settingsAvg;
			this.settings2D = settings2D;
			this.settingsQT = settingsQT;

			this.hasValue = hasValue;

			// Set before signalling, so handlers reacting to the HB2D signal already see the new
			// channel limit.
			MaxClusterChannels = maxChannels;

			SignalPopulate(enAnalysisInstrument.Averager);
			SignalPopulate(enAnalysisInstrument.HB2D);
			SignalPopulate(enAnalysisInstrument.QTDetector);

			this.userAction = true;
		}

		public void ProcessAveragerPreResult(long? newValue)
		{
			this.ProcessLongResult(enAnalysisInstrument.Averager, newValue, "PreInterval", settingsAverager);
		}

		public void ProcessAveragerPostResult(long? newValue)
		{
			this.ProcessLongResult(enAnalysisInstrument.Averager, newValue, "PostInterval", settingsAverager);
		}

		public void Process2DPropagationTime(long? newValue)
		{
			this.ProcessLongResult(enAnalysisInstrument.HB2D, newValue, "PropagationTime", settings2D);
		}

		public void Process2DMinClusterChannels(int? newValue)
		{
			ProcessIntResult(enAnalysisInstrument.HB2D, newValue, "MinimumClusterChannels", settings2D);
		}

		public void ProcessQTStartOffset(long? newValue)
		{
			this.ProcessLongResult(enAnalysisInstrument.QTDetector, newValue, "SearchIntervalStartOffset", settingsQT);
		}

		public void ProcessQTStopOffset(long? newValue)
		{
			this.ProcessLongResult(enAnalysisInstrument.QTDetector, newValue, "SearchIntervalStopOffset", settingsQT);
		}

		public void ProcessQTNoiseSuppression(int? newValue)
		{
			ProcessIntResult(enAnalysisInstrument.QTDetector, newValue, "NoiseSuppression", settingsQT);
		}

		public void ProcessQTPeakFactor(int? newValue)
		{
			ProcessIntResult(enAnalysisInstrument.QTDetector, newValue, "PeakFactor", settingsQT);
		}

		public void ProcessTDetectionTargetResult(enTDetectionTarget? newValue)
		{
			// The field name is "TDetectionMode", although the value type is enTDetectionTarget.
			ProcessEnumResult<enTDetectionTarget?>(enAnalysisInstrument.QTDetector, newValue, "TDetectionMode", settingsQT);
		}

		public long? GetPreInterval()
		{
			return GetLongResult("PreInterval", settingsAverager);
		}

		public long? GetPostInterval()
		{
			return GetLongResult("PostInterval", settingsAverager);
		}

		public long? GetPropagationTime()
		{
			return GetLongResult("PropagationTime", settings2D);
		}

		public int? GetMinimumClusterChannels()
		{
			return GetIntResult("MinimumClusterChannels", settings2D);
		}

		public long? GetSearchIntervalStartOffset()
		{
			return GetLongResult("SearchIntervalStartOffset", settingsQT);
		}

		public long? GetSearchIntervalStopOffset()
		{
			return GetLongResult("SearchIntervalStopOffset", settingsQT);
		}

		/// <summary>
		/// Reads "Tick" from the QT settings, not the tick field that Populate copies from the
		/// averager.
		/// </summary>
		public long? GetTick()
		{
			return GetLongResult("Tick", settingsQT);
		}

		public int? GetNoiseSuppression()
		{
			return GetIntResult("NoiseSuppression", settingsQT);
		}

		public int? GetPeakFactor()
		{
			return GetIntResult("PeakFactor", settingsQT);
		}

		/// <summary>
		/// The Dictionary indexer throws KeyNotFoundException unless hasValue contains
		/// "TDetectionMode".
		/// </summary>
		public enTDetectionTarget? GetTDetectionMode()
		{
			if (!hasValue["TDetectionMode"])
				return null;

			return settingsQT.TDetectionMode;
		}

		#endregion

		#region Properties
		/// <summary>
		/// Set only by Populate, from its maxChannels argument.
		/// </summary>
		public int MaxClusterChannels { get; private set; }
		#endregion

		#region Fields
		HBAveragerAlgorithmSettings settingsAverager;
		HB2DAlgorithmSettings settings2D;
		QTDetectorAlgorithmSettings settingsQT;
		#endregion
	}
}
