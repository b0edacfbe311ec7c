/*
 * Bins one channel's raw samples over a dose's time range, where each sample updates the minimum
 * and maximum of the bin its time falls in. Add walks a chunk sample by sample, starting at the
 * bin of the chunk timestamp. It moves to the next bin when the sample time reaches that bin's
 * end, and raises EvtBinningFinished once the chunk reaches the end of the range.
 */
using Branelor.DataStream;
using Branelor.Multiwell.Utilities;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Branelor.Multiwell.RawData
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class RawDataChannelBinning : BaseBinning
    {
        public RawDataChannelBinning(WellIdentifier well, int id, int binCount, long tick, InfoDose dose)
            : base(well, id, binCount, tick, dose)
        {
        }

        public event EventHandler<BinningFinishedEventArgs> EvtBinningFinished;

        public void Add(DataChunk<int> data)
        {
            lock (accessLock)
            {
                // Example: with From 0 and a bin width of 144, a chunk at 300 starts in bin 2.
                var binningIndex = (int)((data.TimeStamp - From) / singleBinDuration);
                var timeStamp = data.TimeStamp;
                // A chunk that starts before From or past the last bin is dropped whole, not
                // clipped.
                if (binningIndex < 0 || binningIndex >= binning.Count)
                {
                    return;
                }

                foreach (var t in data.Data)
                {
                    binning[binningIndex].Add(t);
                    timeStamp += tick;

                    if (timeStamp >= binning[binningIndex].To)
                    {
                        binningIndex++;
                        if (binningIndex >= binning.Count)
                        {
                            break;
                        }
                    }
                }

                // The event is raised while accessLock is held, so handlers run inside the lock;
                // ID is passed as the channel.
                if (timeStamp >= To)
                {
                    EvtBinningFinished?.Invoke(this, new BinningFinishedEventArgs(ID, well, dose.Label));
                }
            }
        }

        public class BinningFinishedEventArgs : EventArgs
        {
            public BinningFinishedEventArgs(int channel, WellIdentifier well, string dose)
            {
                Channel = channel;
                Well = well;
                Dose = dose;
            }

            public int Channel { get; }

            public string Dose { get; }

            public WellIdentifier Well { get; }
        }
    }
}
