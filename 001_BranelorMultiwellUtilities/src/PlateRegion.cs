/*
 * Describes a region of a plate by its wells, channels and label. A new region has empty lists and
 * ID -1, so IsValid stays false until an ID of 0 or more is set.
 */
using System.Collections.Generic;

namespace Branelor.Multiwell.Utilities
{
    public class PlateRegion
    {
        public int ID { get; set; }
        public string Label { get; set; }
        public int InternalPlateMux { get; set; }
        public List<int> Wells { get; set;  }
        public List<int> Channels { get; set; }
        public int ChannelOffset { get; set; }
        public bool Visited { get; set;  }

        public bool IsValid => ID >= 0;

        public PlateRegion()
        {
            Wells = new List<int>();
            Channels = new List<int>();
            ID = -1;
        }


    }
}
