/*
 * Holds the settings for recording one kind of movie: format, sample interval, frame rate, time
 * range and file name. The map parameter given at construction is appended to "Movie" to form the
 * XML element name, so the field potential and propagation copies persist side by side. Write and
 * Read store only MovieType, SampleInterval as text, and FrameRate. From, To and FileName are not
 * persisted. Reset restores defaults and raises EvtReset.
 */
using System.Xml;
using Branelor.Mapping;

namespace Branelor.CardioFileIO.Movie
{
    /// <summary>
    /// Holds the properties of movie recording.
    /// </summary>
    public class PropertyMovieRecorder
    {
        public delegate void ResetEventHandler(object sender, ResetEventArgs e);

        public event ResetEventHandler EvtReset;

        public class ResetEventArgs : System.EventArgs
        {
            public PropertyMovieRecorder Property { get; }

            public ResetEventArgs(PropertyMovieRecorder property)
            {
                this.Property = property;
            }
        }
        /// <summary>
        /// Set only by Read: 1 when the element has no Version attribute, otherwise the stored
        /// number. Write always emits writeVersion instead.
        /// </summary>
        public int Version { get; private set; }
        public int FrameRate { get; set; }
        /// <summary>
        /// Type of movie streamer.
        /// </summary>
        public enMovieType MovieType { get; set; }
        /// <summary>
        /// FieldPotential or propagation.
        /// </summary>
        public enMapParameter MapParameter
        {
            get { return mapParameter; }
            set
            {
                // Keeps the element name in step with the parameter by cutting off the old
                // parameter name and appending the new one. For example, "MovieFieldPotential"
                // becomes "Movie", then "MoviePropagation". This relies on the name ending with
                // the current parameter, which the constructor guarantees.
                name = name.Remove(name.Length - mapParameter.ToString().Length);
                mapParameter = value;
                name += mapParameter.ToString();
            }
        }
        /// <summary>
        /// Interval between data processing for one map to the next.
        /// Unit: Ticks
        /// </summary>
        public long SampleInterval { get; set; }
        /// <summary>
        /// Text form of SampleInterval, converted both ways by Convert.Time. Reset, Write and Read
        /// all go through this form.
        /// </summary>
        public string SampleIntervalAS
        {
            get { return Branelor.Tools.Convert.Time(SampleInterval); }
            set { SampleInterval = Branelor.Tools.Convert.Time(value); }
        }

        public bool Notify { get; set; }

        /// <summary>
        /// Default filename for saving.
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// The time stamp (in ticks) at which the export starts
        /// </summary>
        public long From { get; set; }
        /// <summary>
        /// The time stamp (in ticks) at which the export is finished
        /// </summary>
        public long To { get; set; }

        /// <summary>
        /// Emitted as the Version attribute. Files without that attribute are read as version 1.
        /// </summary>
        private const int writeVersion = 2;

        // Names for settings file
        private string name = "Movie";
        private enMapParameter mapParameter;

        public PropertyMovieRecorder(enMapParameter parameter)
        {
            // The name is built once here, for example "Movie" plus FieldPotential gives
            // "MovieFieldPotential".
            name += parameter.ToString();
            mapParameter = parameter;

            Reset();
        }

        public void Reset()
        {
            // Defaults are AVI, a 1 ms interval and 30 fps. From, To and FileName keep their
            // values. When Reset runs from the constructor, no handler can be attached yet, so no
            // event is raised then.
            Notify = false;
            MovieType = enMovieType.AVI;
            SampleIntervalAS = "1 ms";
            FrameRate = 30;

            Notify = true;
            EvtReset?.Invoke(this, new ResetEventArgs(this));
        }

        public void DeepCopy(PropertyMovieRecorder property, bool notify)
        {
            bool oldValue = Notify;
            Notify = false;

            // string.Copy yields a separate string instance, and a null file name stays null.
            this.FileName = property.FileName == null ? null : string.Copy(property.FileName);
            this.FrameRate = property.FrameRate;
            this.From = property.From;
            this.MovieType = property.MovieType;
            // Goes through the setter, so this instance also takes over the source's element name.
            this.MapParameter = property.MapParameter;
            this.SampleInterval = property.SampleInterval;
            this.To = property.To;
            this.Version = property.Version;

            Notify = notify;

            Notify = oldValue;
        }

        public PropertyMovieRecorder DeepCopy()
        {
            // The copy is built with the same parameter so its name starts out equal. Its
            // constructor defaults are then overwritten by the copy.
            PropertyMovieRecorder property = new PropertyMovieRecorder(mapParameter);
            property.DeepCopy(this, false);
            return property;
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            writer.WriteElementString("MovieType", MovieType.ToString());
            writer.WriteElementString("SampleInterval", SampleIntervalAS);
            writer.WriteElementString("FrameRate", FrameRate.ToString());

            writer.WriteEndElement();
        }

        public void Read(XmlReader reader)
        {
            Notify = false;

            // Advances one node and lets IsStartElement skip to content. The reader must sit just
            // before this instance's element, or a FieldAccessException is thrown.
            reader.Read(); // read until next node
            reader.IsStartElement();
            if (reader.Name != name)
                throw new System.FieldAccessException("Cannot read mapping info from settings file.");

            string s = reader.GetAttribute("Version");
            if (s == null)
                Version = 1;
            else
                Version = int.Parse(s);

            // Reads until this element's end tag. Unknown children are ignored, and empty elements
            // are skipped so the current values stay.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    break;

                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("MovieType" == reader.Name)
                        MovieType = (enMovieType)System.Enum.Parse(typeof(enMovieType), reader.ReadString());

                    if ("SampleInterval" == reader.Name)
                        SampleIntervalAS = reader.ReadString();

                    if ("FrameRate" == reader.Name)
                        FrameRate = int.Parse(reader.ReadString());
                }
            }

            // Notify ends as true whatever it was before, but only if reading completed without an
            // exception.
            Notify = true;
        }
    }
}
