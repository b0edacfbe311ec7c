/*
 * Declares a provider that sends raw data for a well through EvtRawData. A request covers one
 * DoseRequest or a list of them and can be limited to channel IDs. Each request overload comes as
 * a plain and an Async-named pair. EvtRequestFinished reports completion, and requests can be
 * cancelled or the provider reset. Stimulation and LED stimulation timestamps are read using
 * AnalyzerSettings and then exposed as properties.
 */
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using System;
using System.Collections.Generic;

namespace Branelor.Multiwell.FileIO
{
	public interface IRawDataProvider
	{
		void RequestRawDataAsync(WellIdentifier well, DoseRequest doseRequest);
		void RequestRawData(WellIdentifier well, DoseRequest doseRequest);
		void RequestRawDataAsync(WellIdentifier well, List<int> channels, DoseRequest doseRequest);
		void RequestRawData(WellIdentifier well, List<int> channels, DoseRequest doseRequest);
		void RequestRawDataAsync(WellIdentifier well, List<int> channels, List<DoseRequest> doseRequests);
		void RequestRawData(WellIdentifier well, List<int> channels, List<DoseRequest> doseRequests);

		void Reset();

		void ReadDilutionSeries(AnalyzerSettings settings);
		void ReadStimulationTimestamps(AnalyzerSettings settings);

		void ReadLedStimulationTimestamps(AnalyzerSettings settings);
		List<long> StimulationTimestamps { get; }
		/// <summary>
		/// The (long, long) values match the (TimeStamp, Duration) pairs that
		/// StimulationEventReader.GetLedStimulationTimeStamps returns for one InfoLed.
		/// </summary>
		Dictionary<int, List<(long, long)>> LedStimulationTimestamps { get; }

		/// <summary>
		/// Takes the RequestNecessaryCallback delegate declared beside IAnalogReader.
		/// </summary>
		void SetCallback(RequestNecessaryCallback callback);

		void CancelRequests();

		event EventHandler<RawDataEventArgs> EvtRawData;
		event EventHandler<EventArgs> EvtRequestFinished;
	}

}
