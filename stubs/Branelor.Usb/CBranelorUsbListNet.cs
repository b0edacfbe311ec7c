// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): CBranelorUsbListNet, the USB devices of a class; no device is attached here, so the list stays empty and nothing arrives.
using System;
using System.Collections.Generic;

namespace Branelor.Usb
{
    public class CBranelorUsbListNet : IDisposable
    {
        private readonly List<CBranelorUsbListEntryNet> entries = new List<CBranelorUsbListEntryNet>();

        public CBranelorUsbListNet(DeviceEnumNet deviceClass)
        {
        }

        public event OnDeviceArrivalRemoval DeviceArrival;
        public event OnDeviceArrivalRemoval DeviceRemoval;

        public uint Count => (uint)entries.Count;

        public CBranelorUsbListEntryNet GetUsbListEntry(uint index) => entries[(int)index];

        public List<CBranelorUsbListEntryNet> GetUsbListEntries() => new List<CBranelorUsbListEntryNet>(entries);

        public void Dispose()
        {
        }
    }
}
