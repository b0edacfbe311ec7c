// Stand-in for Branelor.Mapping (the maker's library, not served): MapCreatorProperty, the settings of a map
// (grid, value range and its auto scaling, scale, markers, time stamp), kept in its own XML element "Map".
using System;
using System.Xml;

namespace Branelor.Mapping
{
    public class MapCreatorProperty
    {
        public class ResetEventArgs : EventArgs
        {
            public ResetEventArgs(MapCreatorProperty property)
            {
                Property = property;
            }

            public MapCreatorProperty Property { get; }
        }

        private const int writeVersion = 1;
        private readonly enMapParameter mapParameter;
        private int scaleFactor = 10;

        /// <summary>Raised when ScaleFactor changes while Notify is on.</summary>
        public event Action<ResetEventArgs> EvtScaleFactor;

        public bool Notify { get; set; } = true;

        /// <summary>Pixels a grid cell of the map.</summary>
        public int ScaleFactor
        {
            get { return scaleFactor; }
            set
            {
                scaleFactor = value;
                if (Notify)
                    EvtScaleFactor?.Invoke(new ResetEventArgs(this));
            }
        }

        public enSizeMode SizeMode { get; set; }
        public long Min { get; set; }
        public long Max { get; set; }
        public enShowTimeStamp ShowTimeStamp { get; set; }
        public bool DrawBorder { get; set; }
        public enAutoScaleMode MaxAutoScaleMode { get; set; }
        public enAutoScaleMode MinAutoScaleMode { get; set; }
        public bool ShowMinMaxMarkers { get; set; }
        public bool DisplayMinMaxMarkerOptionInSettingsDialog { get; set; }
        public bool DrawOuterRegion { get; set; }
        public bool MaskMissingData { get; set; }
        public enMapContour Contour { get; set; }
        public en2DResample MapInterpolation { get; set; }
        public MapParameter MapParameter { get; set; }
        public enMapColor ColorMap { get; set; }
        public bool ColorMapInvert { get; set; }
        public bool ShowElectrodes { get; set; }
        public int ElectrodeDiameter { get; set; }
        public bool MaxAuto { get; set; }
        public bool MinAuto { get; set; }
        public int Columns { get; private set; }
        public int Rows { get; private set; }

        private const string Name = "Map";

        public MapCreatorProperty(enMapParameter parameter)
        {
            mapParameter = parameter;
        }

        /// <summary>Sets the grid of the map and hides the min/max markers and their option.</summary>
        public void Reset(int columns, int rows)
        {
            Columns = columns;
            Rows = rows;
            ShowMinMaxMarkers = false;
            DisplayMinMaxMarkerOptionInSettingsDialog = false;
        }

        public MapCreatorProperty DeepCopy()
        {
            var copy = new MapCreatorProperty(mapParameter);
            copy.DeepCopy(this, false);
            return copy;
        }

        public void DeepCopy(MapCreatorProperty property, bool notify)
        {
            Columns = property.Columns;
            Rows = property.Rows;
            MaxAutoScaleMode = property.MaxAutoScaleMode;
            MinAutoScaleMode = property.MinAutoScaleMode;
            ShowMinMaxMarkers = property.ShowMinMaxMarkers;
            DisplayMinMaxMarkerOptionInSettingsDialog = property.DisplayMinMaxMarkerOptionInSettingsDialog;
            SizeMode = property.SizeMode;
            Min = property.Min;
            Max = property.Max;
            ShowTimeStamp = property.ShowTimeStamp;
            DrawBorder = property.DrawBorder;
            scaleFactor = property.ScaleFactor;
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(Name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            writer.WriteElementString("SizeMode", SizeMode.ToString());
            writer.WriteElementString("Min", Min.ToString());
            writer.WriteElementString("Max", Max.ToString());
            writer.WriteElementString("ShowTimeStamp", ShowTimeStamp.ToString());
            writer.WriteElementString("MaxAutoScaleMode", MaxAutoScaleMode.ToString());
            writer.WriteElementString("MinAutoScaleMode", MinAutoScaleMode.ToString());
            writer.WriteElementString("ShowMinMaxMarkers", ShowMinMaxMarkers.ToString());
            writer.WriteEndElement();
        }

        /// <summary>Moves on to this map's element and reads it up to its end tag.</summary>
        public void Read(XmlReader reader)
        {
            reader.Read();
            reader.IsStartElement();
            if (reader.Name != Name)
                throw new FieldAccessException("Cannot read mapping info from settings file.");

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == Name)
                    break;

                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("SizeMode" == reader.Name)
                        SizeMode = (enSizeMode)Enum.Parse(typeof(enSizeMode), reader.ReadString());
                    if ("Min" == reader.Name)
                        Min = long.Parse(reader.ReadString());
                    if ("Max" == reader.Name)
                        Max = long.Parse(reader.ReadString());
                    if ("ShowTimeStamp" == reader.Name)
                        ShowTimeStamp = (enShowTimeStamp)Enum.Parse(typeof(enShowTimeStamp), reader.ReadString());
                    if ("MaxAutoScaleMode" == reader.Name)
                        MaxAutoScaleMode = (enAutoScaleMode)Enum.Parse(typeof(enAutoScaleMode), reader.ReadString());
                    if ("MinAutoScaleMode" == reader.Name)
                        MinAutoScaleMode = (enAutoScaleMode)Enum.Parse(typeof(enAutoScaleMode), reader.ReadString());
                    if ("ShowMinMaxMarkers" == reader.Name)
                        ShowMinMaxMarkers = bool.Parse(reader.ReadString());
                }
            }
        }
    }
}
