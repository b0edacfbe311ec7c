/*
 * Builds a phase event stream and, for each dose, six experiment-state events. Three events mark
 * the dose's From time: ControlStart or TestStart, then RecordingStart and RecordingAnalysisStart.
 * Three mark its To time: RecordingAnalysisStop, RecordingStop, then ControlStop or TestStop.
 * Event IDs come from EventStreamCreator.GetExperimentStateID, which is imported statically. Dose
 * names follow the same rule as DoseEventStreamWriter.
 */
using Branelor.DataStream;
using Branelor.Multiwell.Utilities;
using System;
using static Branelor.Multiwell.FileIO.EventStreamCreator;

namespace Branelor.Multiwell.FileIO
{
    public class PhaseEventStreamWriter : AnalyzerEventStreamWriter
    {
        public override InfoStreamEvent MakeNewStream(DilutionSeries series)
        {
            // The stream does not depend on the series argument.
            return EventStreamCreator.CreatePhaseEventStream();
        }

        public override EventStreamDoseEvents CreateDoseEvents(DilutionSeries series, RecordingInfo info)
        {
            var doseEvents = new EventStreamDoseEvents();
            foreach (var dose in series)
            {
                var doseName = dose.Label == DilutionSeries.ControlLabel ? DilutionSeries.ControlLabel : "Dose " + series.IndexOf(dose).ToString();
                // The control dose uses the Control start and stop states, and every other dose
                // uses the Test states. For example, a control with From 0 and To 600 gets, in
                // order: ControlStart, RecordingStart and RecordingAnalysisStart at 0, then
                // RecordingAnalysisStop, RecordingStop and ControlStop at 600.
                if (dose.Label == DilutionSeries.ControlLabel)
                {
                    var state = GetExperimentStateID(enExperimentStateChange.ControlStart);
                    doseEvents.SetStateEvent(doseName, state, dose.From);
                    state = GetExperimentStateID(enExperimentStateChange.RecordingStart);
                    doseEvents.SetStateEvent(doseName, state, dose.From);
                    state = GetExperimentStateID(enExperimentStateChange.RecordingAnalysisStart);
                    doseEvents.SetStateEvent(doseName, state, dose.From);
                    state = GetExperimentStateID(enExperimentStateChange.RecordingAnalysisStop);
                    doseEvents.SetStateEvent(doseName, state, dose.To);
                    state = GetExperimentStateID(enExperimentStateChange.RecordingStop);
                    doseEvents.SetStateEvent(doseName, state, dose.To);
                    state = GetExperimentStateID(enExperimentStateChange.ControlStop);
                    doseEvents.SetStateEvent(doseName, state, dose.To);
                }
                else
                {
                    // This branch repeats the control sequence with TestStart and TestStop in
                    // place of ControlStart and ControlStop.
                    var state = GetExperimentStateID(enExperimentStateChange.TestStart);
                    doseEvents.SetStateEvent(doseName, state, dose.From);
                    state = GetExperimentStateID(enExperimentStateChange.RecordingStart);
                    doseEvents.SetStateEvent(doseName, state, dose.From);
                    state = GetExperimentStateID(enExperimentStateChange.RecordingAnalysisStart);
                    doseEvents.SetStateEvent(doseName, state, dose.From);
                    state = GetExperimentStateID(enExperimentStateChange.RecordingAnalysisStop);
                    doseEvents.SetStateEvent(doseName, state, dose.To);
                    state = GetExperimentStateID(enExperimentStateChange.RecordingStop);
                    doseEvents.SetStateEvent(doseName, state, dose.To);
                    state = GetExperimentStateID(enExperimentStateChange.TestStop);
                    doseEvents.SetStateEvent(doseName, state, dose.To);
                }
            }
            return doseEvents;
        }
    }
}
