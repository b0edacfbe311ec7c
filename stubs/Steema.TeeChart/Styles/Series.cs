// Stand-in for Steema TeeChart (not served): Series, the base of the chart's series: the points it is
// given (x and y, and further value lists in some styles), with its title, colour, visibility and marks.
// The stand-in draws no points, so none is ever clicked.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Steema.TeeChart.Styles
{
    public abstract class Series : Component
    {
        protected Series()
        {
            ValuesLists = new List<ValueList> { XValues, YValues };
        }

        public event MouseEventHandler Click;

        public string Title { get; set; } = "";

        public Color Color { get; set; }

        public bool Visible { get; set; } = true;

        public bool ShowInLegend { get; set; } = true;

        public bool ColorEach { get; set; }

        public bool UseExtendedNumRange { get; set; }

        public Cursor OriginalCursor { get; set; }

        public SeriesMarks Marks { get; } = new SeriesMarks();

        public ValueList XValues { get; } = new ValueList();

        public ValueList YValues { get; } = new ValueList();

        /// <summary>X, Y and the further value lists of the style, one entry a point each.</summary>
        public List<ValueList> ValuesLists { get; }

        /// <summary>The vertical axis the series is drawn against, when not the left or right one.</summary>
        public Axis CustomVertAxis { get; set; }

        /// <summary>The stand-in draws no points, so there is no repaint to hold back while points change.</summary>
        public void BeginUpdate()
        {
        }

        public void EndUpdate()
        {
        }

        public int Count => XValues.Count;

        /// <summary>Appends the point (x, y) and returns its index.</summary>
        public int Add(double x, double y)
        {
            XValues.Add(x);
            YValues.Add(y);
            return XValues.Count - 1;
        }

        /// <summary>Appends the point (x, y); the stand-in draws no points, so their colour is not kept.</summary>
        public int Add(double x, double y, Color color)
        {
            return Add(x, y);
        }

        /// <summary>Appends the points (x[i], y[i]).</summary>
        public void Add(double[] x, double[] y)
        {
            for (int i = 0; i < x.Length && i < y.Length; i++)
                Add(x[i], y[i]);
        }

        /// <summary>Removes the point at index.</summary>
        public void Delete(int index)
        {
            foreach (ValueList list in ValuesLists)
                list.RemoveAt(index);
        }

        /// <summary>Removes count points from start on.</summary>
        public void Delete(int start, int count)
        {
            for (int i = 0; i < count; i++)
                Delete(start);
        }

        public void Clear()
        {
            foreach (ValueList list in ValuesLists)
                list.Clear();
        }

        public double MaxYValue() => YValues.Maximum;

        /// <summary>The index of the point drawn at pixel (x, y), -1 for none.</summary>
        public int Clicked(int x, int y) => -1;
    }
}
