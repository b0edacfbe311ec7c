using System.Windows.Forms;
using Syncfusion.Windows.Forms.Tools;

namespace Branelor.MultiwellScreen
{
    /// <summary>
    /// Host of the docked data displays (raw data, averages or cutouts, overview, map, results, dose
    /// response) on the right of the main window; its DockingManager docks them into this control.
    /// </summary>
    public class DockData : UserControl
    {
        public DockingManager DockingManager { get; }

        public DockData()
        {
            Name = "DockData";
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
