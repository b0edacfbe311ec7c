/*
 * Maps each dose name to its (event ID, timestamp) pairs. SetStateEvent creates a dose's list on
 * first use and then appends, so pairs keep call order and duplicates are kept.
 */
using System;
using System.Collections.Generic;

namespace Branelor.Multiwell.FileIO
{
    /// <summary>
    /// Represents dose events by index as defined in EventStreamCreator
    /// </summary>
    public class EventStreamDoseEvents : Dictionary<String, List<(int id, long timeStamp)>>
    {
        void AddDose(string dose)
        {
            this.Add(dose, new List<(int id, long timeStamp)>());
        }
        public void SetStateEvent(string dose, int id, long timeStamp)
        {
            if(!this.ContainsKey(dose))
            {
                AddDose(dose);
            }
            this[dose].Add((id, timeStamp));
        }
    }
}
