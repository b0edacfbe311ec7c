// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): CStimulusFunctionNet, builds the data a stimulator stores (works without a device).
using System;
using System.Collections.Generic;

namespace Branelor.Usb
{
    public class CStimulusFunctionNet : IDisposable
    {
        /// <summary>Bytes one entry (value and duration) takes in the stimulator memory.</summary>
        public const int BytesPerEntry = 12;

        public class SidebandData
        {
            public SidebandData(int[] sideband, ulong[] duration)
            {
                Sideband = sideband;
                Duration = duration;
            }

            public int[] Sideband { get; }
            public ulong[] Duration { get; }
        }

        public class StimulusDeviceDataAndUnrolledData : IDisposable
        {
            public StimulusDeviceDataAndUnrolledData(int deviceDataLength)
            {
                DeviceDataLength = deviceDataLength;
            }

            /// <summary>Bytes the data takes in the stimulator memory.</summary>
            public int DeviceDataLength { get; }

            public void Dispose()
            {
            }
        }

        public CStimulusFunctionNet(CBranelorUsbNet device)
        {
        }

        /// <summary>Encodes value/duration entries (loop markers included) for the stimulator memory.</summary>
        public StimulusDeviceDataAndUnrolledData PrepareData(int stimulator, int[] data, ulong[] durations, STG_DestinationEnumNet destination)
        {
            return new StimulusDeviceDataAndUnrolledData(Math.Min(data.Length, durations.Length) * BytesPerEntry);
        }

        /// <summary>
        /// One sideband word per step: the sync bits as given and blanking on bit 0. After a bit falls,
        /// bits 0, 3 and 4 stay high for their extension (microseconds) so the relays can switch.
        /// </summary>
        public SidebandData CreateSideband(int[] blanking, int[] sync, ulong[] durations, uint bit0Extension, uint bit3Extension, uint bit4Extension)
        {
            var values = new List<int>();
            var times = new List<ulong>();
            for (int i = 0; i < durations.Length; i++)
            {
                values.Add(sync[i] | (blanking[i] & 1));
                times.Add(durations[i]);
            }
            Prolong(values, times, 1 << 0, bit0Extension);
            Prolong(values, times, 1 << 3, bit3Extension);
            Prolong(values, times, 1 << 4, bit4Extension);
            return new SidebandData(values.ToArray(), times.ToArray());
        }

        private static void Prolong(List<int> values, List<ulong> times, int bit, ulong extension)
        {
            if (extension == 0)
                return;
            for (int i = 1; i < values.Count; i++)
            {
                if ((values[i - 1] & bit) == 0 || (values[i] & bit) != 0)
                    continue;
                ulong remaining = extension;
                int j = i;
                while (remaining > 0 && j < values.Count && (values[j] & bit) == 0)
                {
                    if (times[j] > remaining)
                    {
                        values.Insert(j, values[j] | bit);
                        times.Insert(j, remaining);
                        times[j + 1] -= remaining;
                        remaining = 0;
                    }
                    else
                    {
                        values[j] |= bit;
                        remaining -= times[j];
                    }
                    j++;
                }
                i = j;
            }
        }

        public void Dispose()
        {
        }
    }
}
