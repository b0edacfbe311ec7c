// Stand-in for Branelor.TChart.FastLine (the maker's library, not served): TChartWithMutex, a TeeChart
// chart whose painting and series changes are kept apart by a mutex.
using System.Threading;
using System.Windows.Forms;

namespace Branelor.TChart.FastLine
{
    public class TChartWithMutex : Steema.TeeChart.TChart
    {
        public Mutex PaintRemoveMutex { get; set; } = new Mutex();

        protected override void OnPaint(PaintEventArgs e)
        {
            // A chart whose mutex was set to null paints without one.
            Mutex mutex = PaintRemoveMutex;
            mutex?.WaitOne();
            try
            {
                base.OnPaint(e);
            }
            finally
            {
                mutex?.ReleaseMutex();
            }
        }
    }
}
