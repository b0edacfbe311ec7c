// Stand-in for Steema TeeChart (not served): Error, a series of error bars: a value list of the errors
// beside x and y (ValuesLists[2]).
using Steema.TeeChart.Drawing;

namespace Steema.TeeChart.Styles
{
    public class Error : Series
    {
        private readonly ValueList errorValues = new ValueList();

        public Error()
        {
            ValuesLists.Add(errorValues);
        }

        public int BarWidthPercent { get; set; } = 100;

        public ChartPen ErrorPen { get; } = new ChartPen();

        /// <summary>Appends the point (x, y) with its error and returns its index.</summary>
        public int Add(double x, double y, double error)
        {
            errorValues.Add(error);
            return Add(x, y);
        }
    }
}
