/*
 * Keeps a set of Plots keyed by channel id in step with the controls of one panel. Add puts a
 * plot's continuous and overlay views on the panel. Remove and Clear take both views off the panel
 * and dispose them. SizePlots places every view from its relative position and the panel's current
 * client size.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.MeaTrace
{
    /// <summary>
    /// The plots of a PanelGrid by channel id; adding a plot puts both its views on the panel.
    /// </summary>
    public class PlotGrid : IEnumerable<KeyValuePair<int, Plots>>
    {
        /// <summary>
        /// Keys are unique: Dictionary.Add throws on a second plot for the same channel.
        /// </summary>
        private readonly Dictionary<int, Plots> plots = new Dictionary<int, Plots>();
        private readonly Control panel;

        public PlotGrid(Control panel)
        {
            this.panel = panel;
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown channel, where Get returns null.
        /// </summary>
        public Plots this[int chID]
        {
            get { return plots[chID]; }
        }

        public bool ContainsChannel(int chID)
        {
            return plots.ContainsKey(chID);
        }

        /// <summary>
        /// Null for an unknown channel.
        /// </summary>
        public Plots Get(int chID)
        {
            Plots plot;
            return plots.TryGetValue(chID, out plot) ? plot : null;
        }

        public void Add(int chID, Plots plot)
        {
            // Runs before the controls are added, so a duplicate id throws and leaves the panel
            // unchanged.
            plots.Add(chID, plot);
            panel.Controls.Add(plot.ContinuousPlot);
            panel.Controls.Add(plot.OverlayPlot);
        }

        public void Remove(int chID)
        {
            Plots plot = Get(chID);
            // An unknown channel is ignored.
            if (plot != null)
            {
                plots.Remove(chID);
                RemoveFromPanel(plot);
            }
        }

        public void Clear()
        {
            // RemoveFromPanel does not touch the dictionary, so this loop can enumerate Values and
            // clear them afterwards.
            foreach (Plots plot in plots.Values)
            {
                RemoveFromPanel(plot);
            }
            plots.Clear();
        }

        public void SetDisplayMode(enDisplayMode mode)
        {
            foreach (Plots plot in plots.Values)
            {
                plot.DisplayMode = mode;
            }
        }

        /// <summary>
        /// Turns each plot's relative place into pixels of the panel's client area.
        /// </summary>
        public void SizePlots()
        {
            // The size is read once per call, so the views keep their old pixels after a resize
            // until SizePlots runs again; for example, RelativeLeft 0.25 on a width of 801 gives x
            // = 200 after truncation.
            Size size = panel.ClientSize;
            foreach (Plots plot in plots.Values)
            {
                plot.SetPosition(new Rectangle(
                    (int)(plot.RelativeLeft * size.Width),
                    (int)(plot.RelativeTop * size.Height),
                    (int)(plot.RelativeWidth * size.Width),
                    (int)(plot.RelativeHeight * size.Height)));
            }
        }

        private void RemoveFromPanel(Plots plot)
        {
            panel.Controls.Remove(plot.ContinuousPlot);
            panel.Controls.Remove(plot.OverlayPlot);
            // The views are disposed, so a removed Plots cannot be shown again.
            plot.ContinuousPlot.Dispose();
            plot.OverlayPlot.Dispose();
        }

        public IEnumerator<KeyValuePair<int, Plots>> GetEnumerator()
        {
            return plots.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
