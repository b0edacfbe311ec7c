/*
 * A dictionary of raw data packets keyed by integer that adds only a settable Last flag.
 */
using Branelor.DataStream;
using System.Collections.Generic;

namespace Branelor.Multiwell.Utilities
{
    public class FinishableDataPacket<T> : Dictionary<int, RawDataPacket<T>> where T : struct
    {
        public bool Last
        {
            get;
            set;
        }
    }
}
