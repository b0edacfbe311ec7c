// Stand-in for Branelor.WebUpdate (the maker's update service, not served and not reached from here): WebUpdate.
// The service publishes no version here, so every check finds no update and nothing is downloaded.
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Branelor.WebUpdate
{
    public class WebUpdate
    {
        private readonly WebUpdateSettings settings;
        private readonly Version currentVersion;

        public WebUpdate(WebUpdateSettings settings, string currentVersion, bool showDialog)
        {
            this.settings = settings;
            this.currentVersion = Version.Parse(currentVersion);
        }

        public event EventHandler<FileDownloadFinishedEventArgs> EvtDownloadFinished;

        public Task<UpdateInfo> CheckForUpdate()
        {
            return Task.FromResult(new UpdateInfo(currentVersion, new VersionInfo[0]));
        }

        /// <summary>Checks and tells the result; true when the user took an offered update.</summary>
        public bool ShowDialogAndCheck(IWin32Window owner)
        {
            return ShowDialogWithCheckResult(CheckForUpdate().Result, false, owner);
        }

        public bool ShowDialogWithCheckResult(UpdateInfo info, bool showOnlyWhenNewer, IWin32Window owner)
        {
            if (!info.HasNewerVersion())
            {
                if (!showOnlyWhenNewer)
                    MessageBox.Show(owner, settings.ProductName + " " + currentVersion + " is up to date.", "Check for Updates", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            MessageBox.Show(owner, "Version " + info.NewestVersion.Version + " of " + settings.ProductName + " is available.", "Check for Updates", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return false;
        }
    }
}
