/*
 * Base for reading dilution series from an event file. The constructor finds the dose and phase
 * streams by label prefix. Both public methods run the abstract steps in the same fixed order:
 * read, prune, then update wells. They differ only in whether pruning is restricted to the
 * recording phase.
 */
using Branelor.DataStream;
using Branelor.Multiwell.Settings;
using System;
using System.Collections.Generic;

namespace Branelor.Multiwell.FileIO
{
    public abstract class DilutionSeriesReader
    {
        protected readonly IEventReader fileReader;
        protected readonly ExperimentSettings settings;

        /// <summary>
        /// Guid.Empty when no stream label matches; if several labels match, the last one found
        /// wins.
        /// </summary>
        protected Guid doseStream;
        protected Guid phaseStream;


        protected DilutionSeriesReader(IEventReader fileReader, ExperimentSettings settings)
        {
            this.fileReader = fileReader;
            this.settings = settings;

            foreach (KeyValuePair<Guid, InfoStreamEvent> eventStream in fileReader.GetEventStreams())
            {
                if (eventStream.Value.Label.StartsWith("Applied Dilution Series"))
                {
                    doseStream = eventStream.Key;
                }
                else if (eventStream.Value.Label.StartsWith("Experiment State Changes"))
                {
                    phaseStream = eventStream.Key;
                }
            }
        }


        public void ReadDilutionSeries()
        {
            ReadDoses();
            RemoveMissingDoses(false);
            UpdateWellSeries();
        }


        public void ReadRecordingSeries()
        {
            ReadDoses();
            RemoveMissingDoses(true);
            UpdateWellSeries();
        }


        protected abstract void ReadDoses();


        protected abstract void RemoveMissingDoses(bool restrictToRecordingPhase);


        protected abstract void UpdateWellSeries();


        /// <summary>
        /// Accepts exactly one event, or exactly two events where the second is marked Last. An
        /// empty list and any longer list are rejected.
        /// </summary>
        protected bool IsValidEventList(List<DataEvent<long>> eventList)
        {
            if (eventList.Count == 0)
            {
                return false;
            }

            if (eventList.Count > 1)
            {
                if ((eventList.Count != 2) || !eventList[1].Last)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
