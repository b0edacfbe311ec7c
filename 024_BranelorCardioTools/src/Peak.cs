/*
 * Holds the measured features of one detected peak and orders peaks by start time alone, so
 * sorting a list of Peak objects arranges them in time order.
 */
using System;

namespace Branelor.CardioTools
{
    class Peak : IComparable
    {
        public long StartTimeStamp { get; set; }
        public long Duration { get; set; }
        public double Integral { get; set; }
        public long PeakTimeStamp { get; set; }
        public double PeakAmplitude { get; set; }
        /// <summary>
        /// Returns 1, 0 or -1 based on StartTimeStamp only. Peaks that start together compare equal
        /// whatever their other values, and a null or non-Peak argument throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!(obj is Peak))
            {
                throw new ArgumentException("Object is not of type \"Peak\"");
            }
            Peak pk = (Peak)obj;
            if (this.StartTimeStamp > pk.StartTimeStamp)
            {
                return 1;
            }
            if (this.StartTimeStamp == pk.StartTimeStamp)
            {
                return 0;
            }
            return -1;
        }
    }
}
