using System.Windows.Forms;
using Syncfusion.Windows.Forms.Tools;

namespace Branelor.MultiwellAnalyzer
{
    /// <summary>
    /// A user control whose DockingManager docks the displays into it.
    /// </summary>
    public class DockableUserControl : UserControl
    {
        public DockingManager DockingManager { get; }

        public DockableUserControl()
        {
            DockingManager = new DockingManager { HostControl = this };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                DockingManager.Dispose();
            base.Dispose(disposing);
        }
    }
}
