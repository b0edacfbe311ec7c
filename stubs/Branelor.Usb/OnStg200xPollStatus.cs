// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): OnStg200xPollStatus, the handler of a stimulator status poll.
namespace Branelor.Usb
{
    public delegate void OnStg200xPollStatus(uint status, StgStatusNet stgStatus, int[] indexList);
}
