// Stand-in for Branelor.WebUpdate (the maker's update service, not served): IUpdateCheckDialog, the dialog that shows a check and its download.
using System;

namespace Branelor.WebUpdate.Dialog
{
    public interface IUpdateCheckDialog
    {
        event EventHandler<FileDownloadFinishedEventArgs> EvtFileDownloadFinished;

        void Close();
    }
}
