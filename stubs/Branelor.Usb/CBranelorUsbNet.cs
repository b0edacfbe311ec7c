// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): CBranelorUsbNet, a connection to one device. No device is attached here: Connect fails, and what needs the hardware raises CUsbExceptionNet.
using System;

namespace Branelor.Usb
{
    public class CBranelorUsbNet : IDisposable
    {
        /// <summary>Result of Connect when the device cannot be opened.</summary>
        private const int ErrorDeviceNotFound = 1;

        internal static CUsbExceptionNet NotConnected() => new CUsbExceptionNet("Device is not connected");

        /// <summary>Keeps the acquisition threads off the efficiency cores of the processor; nothing to do here.</summary>
        public static void ExcludeEfficiencyCores()
        {
        }

        /// <summary>0 when the device was opened; the entry names no attached device here, so it never is.</summary>
        public int Connect(CBranelorUsbListEntryNet entry, uint lockMask = 0) => ErrorDeviceNotFound;

        public void Disconnect()
        {
        }

        public bool IsConnected() => false;

        public string SerialNumber => throw NotConnected();

        public CVersionInfoNet GetVersion() => throw NotConnected();

        public void Dispose()
        {
        }
    }
}
