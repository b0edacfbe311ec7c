/*
 * Collects heartbeat trigger timestamps and raw sample chunks and forwards both to an HBAverager.
 * When the averager reports a mean beat, the beat is scaled by a power of ten derived from
 * SignalExponent. Its minimum and maximum are then found, with their times relative to the
 * trigger, and EvtMinMax is raised with those values and a scaled average. Settings reach the
 * averager only in Start, so they must be set before calling it.
 */
using System;
using Branelor.CardioTools;
using Branelor.DataStream;
using Branelor.Multiwell.Utilities;
using System.Linq;

namespace Branelor.Multiwell.Cardio
{
    public class AverageMinMaxAlgorithm
    {   
        private CardioTools.HBAverager averager;
        private bool hasBeenStarted;

        public long PreTriggerInterval { get; set; } 
        public long PostTriggerInterval { get; set; }
        public int RawDataSourceChannelID { get; set; }
        public long Tick { get; set; }
        public long ConversionFactor { get; set; }
        public int SignalExponent { get; set; }
        public int BufferSize { get; set; }
        public bool Running => averager.Running;

        public event EventHandler<MinMaxEventArgs> EvtMinMax;

        public class MinMaxEventArgs : EventArgs
        {
            public MinMaxEventArgs(int id, MinMax minMax, long tick, DataAverage<long> avg)
            {
                RawDataSourceChannelID = id;
                MinMax = minMax;
                Tick = tick;
                Average = avg;
            }

            public int RawDataSourceChannelID { get; }

            public MinMax MinMax { get; }

            public long Tick { get; set; }

            public DataAverage<long> Average { get; set; }
        }

        public AverageMinMaxAlgorithm()
        {
            ConversionFactor = 0;
            Tick = 1;
            SignalExponent = -12;
            BufferSize = 100;
            
            RawDataSourceChannelID = -1;

            // Built with -1 here; the real channel ID is assigned in Start.
            averager = new CardioTools.HBAverager(-1);
            averager.Tick = Tick;

            // Subscribed once, so every average the averager reports passes through OnAverage.
            averager.EvtAverageHB += OnAverage;
        }

        public void Start()
        {
            // Changes made after Start do not reach the averager until the next Start, though
            // OnAverage reads Tick, SignalExponent and PreTriggerInterval at event time.
            averager.Tick = Tick;
            averager.ConversionFactor = ConversionFactor;
            averager.BufferSize = BufferSize;
            averager.ChID = RawDataSourceChannelID;
            averager.Start(PreTriggerInterval, PostTriggerInterval);
            hasBeenStarted = true;
        }

        public void Stop()
        {
            averager.Stop();
        }

        public void Reset()
        {
            // Reset before any Start does nothing.
            if (hasBeenStarted)
            {
                averager.Reset();
                averager.ResetStartStopTimeStamps();
            }
        }

        public void AddTimeStamp(long timeStamp)
        {
            averager.AddHBTimeStamp(timeStamp);
        }

        public void AddRawData(DataChunk<int> chunk)
        {
            averager.AddRawData(chunk);
        }
        
        private void OnAverage(object sender, CardioTools.HBAverager.AverageHBEventArgs e)
        {
            // The default exponent of -12 gives 10^0 = 1, while -9 gives 10^3 = 1000, so a mean
            // value of 3 becomes 3000; the long cast truncates toward zero.
            double factor = Math.Pow(10, SignalExponent + 12);

            long[] t = e.MeanHB.Select(x => (long)(x * factor)).ToArray();

            var minMax = new MinMax();
            
            // Strict comparisons keep the first index on ties. With Tick 1 and PreTriggerInterval
            // 50, index 50 maps to time 0 and index 0 maps to -50.
            for (var i = 0; i < t.Length; i++)
            {
                if (t[i] < minMax.Min)
                {
                    minMax.Min = t[i];
                    minMax.MinTimeStamp = (i * Tick) - PreTriggerInterval;
                }
                if (t[i] > minMax.Max)
                {
                    minMax.Max = t[i];
                    minMax.MaxTimeStamp = (i * Tick) - PreTriggerInterval;
                }
            }
            
            DataAverage<long> avg = CreateAverage(e, factor);

            EvtMinMax?.Invoke(this, new MinMaxEventArgs(RawDataSourceChannelID, minMax, Tick, avg));
        }

        private DataAverage<long> CreateAverage(CardioTools.HBAverager.AverageHBEventArgs e, double factor)
        {
            // A factor of exactly 1 passes MeanHB and StdDev through unscaled; otherwise both are
            // multiplied and truncated like the min/max values.
            return factor == 1
                ? new DataAverage<long>(e.ChID, e.From, e.To, false, e.MeanHB, e.StdDev, e.Samples)
                : new DataAverage<long>(e.ChID, e.From, e.To, false, e.MeanHB.Select(x => (long)(x * factor)).ToArray(), e.StdDev.Select(x => (long)(x * factor)).ToArray(), e.Samples);
        }
    }
}
