// Stand-in for Branelor.UsbUpdateNetDll (the maker's firmware-update library, not served): CheckForFirmwareUpdate, compares a device's firmware with the files of a firmware folder and flashes it; no device is attached here.
using System;
using Branelor.Usb;

namespace Branelor.UsbUpdateNetDll
{
    public class CheckForFirmwareUpdate : IDisposable
    {
        private readonly CBranelorUsbNet device;
        private string firmwarePath;

        public CheckForFirmwareUpdate(CBranelorUsbNet device)
        {
            this.device = device;
        }

        public void SetFirmwarePath(string path)
        {
            firmwarePath = path;
        }

        public void GetNewFirmwareFromIniFile() => RequireDevice();

        public bool CheckFirmwareUpdateNeeded()
        {
            RequireDevice();
            return false;
        }

        public void DoFirmwareUpdate(bool restart) => RequireDevice();

        private void RequireDevice()
        {
            if (!device.IsConnected())
                throw new CUsbExceptionNet("Device is not connected");
        }

        public void Dispose()
        {
        }
    }
}
