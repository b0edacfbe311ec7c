/*
 * Builds per-phase timing settings that line up one to one with the dose labels that
 * CompoundCollectionConfigurator returns for the experiment settings. The first phase may have no
 * pipet step and the last phase may have no pause, and every other phase allows both.
 */
using System;
using System.Collections.Generic;

namespace Branelor.Multiwell.Settings
{
    public static class PhaseTimingSettingsFactory
    {
        public static (List<PhaseTimingSettings> phaseTimings, List<string> doseLabels) CreateConsistentTiming(ExperimentSettings settings)
        {

            CompoundCollectionConfigurator cpConfigurator = new CompoundCollectionConfigurator(settings);
            List<string> doseLabels = cpConfigurator.GetDilutionSeriesLabels("Phase");

            List<PhaseTimingSettings> phaseTimings = new List<PhaseTimingSettings>();
            // Each existing timing is copied into a new object, so the returned list shares no
            // instance with settings.PhaseTimings.
            foreach (var timingPhase in settings.PhaseTimings)
            {
                PhaseTimingSettings newTimingSetting = new PhaseTimingSettings(timingPhase.ID, canHavePipet: true, canHavePause: true);
                newTimingSetting.Copy(timingPhase);
                phaseTimings.Add(newTimingSetting);
            }

            // Adds new timings until there is one per label, then sets the pipet and pause flags
            // again on every phase, overriding whatever Copy carried over. Example: 3 labels and 1
            // existing timing give phases 0 to 2 with pipet false/true/true and pause
            // true/true/false.
            for (int i = 0; i < doseLabels.Count; i++)
            {
                if (phaseTimings.Count <= i)
                {
                    bool isFirstPhase = i == 0;
                    bool isLastPhase = i == (doseLabels.Count - 1);

                    phaseTimings.Add(new PhaseTimingSettings(i, canHavePipet: !isFirstPhase, canHavePause: !isLastPhase));
                }

                phaseTimings[i].CanHavePipetPhase = i > 0;
                phaseTimings[i].CanHavePausePhase = i != (doseLabels.Count - 1);
            }

            // Timings beyond the label count are cut off, so with no labels the result is empty.
            if (phaseTimings.Count > doseLabels.Count)
            {
                phaseTimings.RemoveRange(doseLabels.Count, phaseTimings.Count - doseLabels.Count);
            }

            return (phaseTimings, doseLabels);
        }

        public static PhaseTimingSettings Create(ExperimentSettings settings, int doseIndex)
        {
            CompoundCollectionConfigurator cpConfigurator = new CompoundCollectionConfigurator(settings);
            List<string> doseLabels = cpConfigurator.GetDilutionSeriesLabels("Phase");

            // An index at or past the label count throws ArgumentException. Any other index gets
            // the same first/last flag rule.
            if (doseIndex >= doseLabels.Count)
            {
                throw new ArgumentException("Phase index not found!");
            }

            bool isFirstPhase = doseIndex == 0;
            bool isLastPhase = doseIndex == (doseLabels.Count - 1);

            return  new PhaseTimingSettings(doseIndex, canHavePipet: !isFirstPhase, canHavePause: !isLastPhase);
        }
    }
}
