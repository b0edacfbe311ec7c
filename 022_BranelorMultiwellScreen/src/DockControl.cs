using System.Windows.Forms;
using Syncfusion.Windows.Forms.Tools;

namespace Branelor.MultiwellScreen
{
    /// <summary>
    /// Host of the docked control panels (settings, experiment control, well selection, logfile) on
    /// the left of the main window; its DockingManager docks them into this control.
    /// </summary>
    public class DockControl : UserControl
    {
        public DockingManager DockingManager { get; }

        public DockControl()
        {
            Name = "DockControl";
            DockingManager = new DockingManager { HostControl = this };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DockingManager.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
