// Stand-in for Branelor.Mapping (the maker's library, not served): MapCreator, builds the map of one time
// stamp from the values of the shown channels. Given a property and a channel layout, it also draws the
// map as a bitmap (one cell of ScaleFactor pixels a grid position, coloured from blue at Min to red at
// Max) and hands it on through EvtNewMap, at once when Synchron, else from a worker.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;

namespace Branelor.Mapping
{
    public class MapCreator
    {
        public class NewMapEventArgs : EventArgs
        {
            public NewMapEventArgs(int id, long timeStamp, Bitmap map)
            {
                ID = id;
                TimeStamp = timeStamp;
                Map = map;
            }

            public int ID { get; }
            public long TimeStamp { get; }
            public Bitmap Map { get; }
        }

        /// <summary>A channel of the layout: its grid position (zero based), ID and name.</summary>
        public class Channel
        {
            public int GridColumn { get; set; }
            public int GridRow { get; set; }
            public int ID { get; set; }
            public string Name { get; set; }
        }

        private readonly MapCreatorProperty property;
        private readonly int id;
        private readonly Dictionary<int, Channel> layout = new Dictionary<int, Channel>();
        private int columns;
        private int rows;
        private bool finished;

        public MapCreator()
        {
        }

        public MapCreator(MapCreatorProperty property, int id)
        {
            this.property = property;
            this.id = id;
        }

        public event EventHandler<NewMapEventArgs> EvtNewMap;

        public bool Synchron { get; set; } = true;

        /// <param name="showLabels">Whether the channel names are drawn into the cells.</param>
        public void SetChannelLayout(int columns, int rows, List<Channel> channels, bool showLabels)
        {
            lock (layout)
            {
                this.columns = columns;
                this.rows = rows;
                layout.Clear();
                foreach (Channel channel in channels)
                    layout[channel.ID] = channel;
                this.showLabels = showLabels;
            }
        }

        private bool showLabels;

        /// <summary>The largest cell size at which the layout fits into width x height, at least 1.</summary>
        public int GetOptimalScaleSize(int width, int height)
        {
            if (columns == 0 || rows == 0)
                return 1;
            return Math.Max(1, Math.Min(width / columns, height / rows));
        }

        /// <summary>No maps are handed on after this.</summary>
        public void Finish()
        {
            finished = true;
        }

        /// <summary>Time stamp of the last map.</summary>
        public long TimeStamp { get; private set; } = -1;

        /// <summary>Value of each shown channel in the last map; a channel under its threshold shows 0.</summary>
        public Dictionary<int, long> Map { get; private set; } = new Dictionary<int, long>();

        /// <summary>Starts over: the next map is the first.</summary>
        public void Update()
        {
            TimeStamp = -1;
            Map = new Dictionary<int, long>();
        }

        /// <summary>
        /// The fourth dictionary holds, for a channel with a value in data, its threshold, and for a
        /// channel without one, its interpolated value.
        /// </summary>
        public void Create(long ts, List<int> chIDs, Dictionary<int, long> data, Dictionary<int, long> thresholds)
        {
            var map = new Dictionary<int, long>();
            foreach (int chID in chIDs)
            {
                if (!data.ContainsKey(chID))
                {
                    if (thresholds.ContainsKey(chID))
                        map[chID] = thresholds[chID];
                    continue;
                }
                long value = data[chID];
                if (thresholds.ContainsKey(chID) && System.Math.Abs(value) < thresholds[chID])
                    value = 0;
                map[chID] = value;
            }
            TimeStamp = ts;
            Map = map;
            if (property == null || finished || EvtNewMap == null)
                return;
            if (Synchron)
                EvtNewMap?.Invoke(this, new NewMapEventArgs(id, ts, Draw(map)));
            else
                Task.Run(() => EvtNewMap?.Invoke(this, new NewMapEventArgs(id, ts, Draw(map))));
        }

        private Bitmap Draw(Dictionary<int, long> map)
        {
            lock (layout)
            {
                int cell = Math.Max(1, property.ScaleFactor);
                var bitmap = new Bitmap(Math.Max(1, columns * cell), Math.Max(1, rows * cell));
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.White);
                    foreach (Channel channel in layout.Values)
                    {
                        var rect = new Rectangle(channel.GridColumn * cell, channel.GridRow * cell, cell, cell);
                        Color color = Color.LightGray;
                        if (map.ContainsKey(channel.ID))
                        {
                            double span = property.Max - property.Min;
                            double f = span > 0 ? (map[channel.ID] - property.Min) / span : 0.5;
                            f = Math.Max(0, Math.Min(1, f));
                            color = Color.FromArgb((int)(255 * f), 0, (int)(255 * (1 - f)));
                        }
                        using (var brush = new SolidBrush(color))
                            g.FillRectangle(brush, rect);
                        if (property.DrawBorder)
                            g.DrawRectangle(Pens.Black, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
                        if (showLabels && channel.Name != null)
                            g.DrawString(channel.Name, SystemFonts.DefaultFont, Brushes.White, rect);
                    }
                }
                return bitmap;
            }
        }
    }
}
