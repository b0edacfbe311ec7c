// Stand-in for Branelor.WebUpdate (the maker's update service, not served): FileDownloadFinishedEventArgs, the downloaded installer.
using System;

namespace Branelor.WebUpdate
{
    public class FileDownloadFinishedEventArgs : EventArgs
    {
        public FileDownloadFinishedEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }
    }
}
