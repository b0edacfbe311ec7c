/*
 * Holds one T-wave detection and orders detections by timestamp alone.
 */
using System;

namespace Branelor.CardioTools
{
 
    public class TDetection : IComparable
    {

        public long TimeStamp { get; set; }
        public long Amplitude { get; set; }

        public enTDetectionType Type { get; set; }

        /// <summary>
        /// A timestamp of -1 and the Undefined type mark a detection that has not been found yet.
        /// </summary>
        public TDetection()
        {
            this.Type = enTDetectionType.Undefined;
            this.TimeStamp = -1;
            this.Amplitude = 0;
        }

        /// <summary>
        /// Compares by TimeStamp only; a null or non-TDetection argument throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!(obj is TDetection))
            {
                throw new ArgumentException("Object is not of type \"TDetection\"");
            }
            TDetection td = (TDetection)obj;
            if (this.TimeStamp > td.TimeStamp)
            {
                return 1;
            }
            if (this.TimeStamp == td.TimeStamp)
            {
                return 0;
            }
            return -1;
        }
    }
}
