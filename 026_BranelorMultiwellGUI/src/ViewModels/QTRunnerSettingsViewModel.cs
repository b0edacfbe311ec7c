/*
 * Holds the QT detector settings of one well along with the data tick and a stop-offset limit,
 * which the config view model pushes in through Populate. The Process* methods forward an edited
 * value under its setting field name, and the Get* methods read a value back by the same name.
 * These name strings must match the templates registered in QTRunnerConfigViewModel.
 */
using System.Collections.Generic;
using GalmeNex;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;

namespace Branelor.Multiwell.GUI.ViewModels
{
	public class QTRunnerSettingsViewModel : BaseRunnerSettingsViewModel
	{
		public QTRunnerSettingsViewModel() :
			base()
		{
			// Gives settings a non-null default so the object is usable before the first Populate
			// call.
			settings = new QTAnalysisSettings(0, 1L, 0L);
		}

		/// <summary>
		/// Copied from DataSourceSettings.Tick on each Populate call.
		/// </summary>
		public long Tick
		{
			get;
			private set;
		}

		/// <summary>
		/// The averager PostInterval supplied by the config view model. Only Populate changes it.
		/// </summary>
		public long OffsetMaximum
		{
			get;
			private set;
		}

		/// <summary>
		/// userAction is cleared while settings, hasValue, OffsetMaximum and Tick are replaced and
		/// SignalPopulate is raised. It is set back to true only afterwards, so changes during
		/// population are not marked as user actions.
		/// </summary>
		public void Populate(
			QTAnalysisSettings settings,
			DataSourceSettings dataSourceSettings,
			long offsetMaximum,
			Dictionary<string, bool> hasValue)
		{
			userAction = false;

			this.settings = settings;
			this.hasValue = hasValue;

			OffsetMaximum = offsetMaximum;

			Tick = dataSourceSettings.Tick;

			SignalPopulate(enAnalysisInstrument.QTDetector);

			userAction = true;
		}

		public void ProcessManualOverwrite(bool? newValue)
		{
			ProcessBoolResult(enAnalysisInstrument.QTDetector, newValue, "OverwriteManualQT");
		}

		public void ProcessQTStartOffset(long? newValue)
		{
			ProcessLongResult(enAnalysisInstrument.QTDetector, newValue, "SearchIntervalStartOffset");
		}

		public void ProcessQTStopOffset(long? newValue)
		{
			ProcessLongResult(enAnalysisInstrument.QTDetector, newValue, "SearchIntervalStopOffset");
		}

		public void ProcessQTNoiseSuppression(int? newValue)
		{
			ProcessIntResult(enAnalysisInstrument.QTDetector, newValue, "NoiseSuppression");
		}

		public void ProcessQTPeakFactor(int? newValue)
		{
			ProcessIntResult(enAnalysisInstrument.QTDetector, newValue, "PeakFactor");
		}

		public bool? GetOverwriteManualQT()
		{
			return GetBoolResult("OverwriteManualQT");
		}

		public long? GetSearchIntervalStartOffset()
		{
			return GetLongResult("SearchIntervalStartOffset");
		}

		public long? GetSearchIntervalStopOffset()
		{
			return GetLongResult("SearchIntervalStopOffset");
		}

		public int? GetNoiseSuppression()
		{
			return GetIntResult("NoiseSuppression");
		}

		public int? GetPeakFactor()
		{
			return GetIntResult("PeakFactor");
		}
	}
}
