using Branelor.CardioTools;
using System;
using System.Xml;

namespace Branelor.Multiwell.Cardio
{
    /// <summary>
    /// Class encapsulates the <see cref="NaPeak2D"/> and the <see cref="PropagationPath"/> and is additionally added the velocity.
    /// </summary>
    public class NaPeak2DWithVelocity
    {
        private const int writeVersion = 1;
        private const string name = "NaPeak2DWithVelocity";

        /// <summary>
        /// Gets the native peak.
        /// </summary>
        public NaPeak2D Peak2D { get; }

        /// <summary>
        /// Gets the path of the opagation of this peak.
        /// </summary>
        public PropagationPath PropagationPath { get; private set; }

        /// <summary>
        /// Gets the conduction velocity in cm/s if existent, <see langword="NaN"/> otherwise.
        /// </summary>
        public double ConductionVelocityInCmPerSec => PropagationPath?.Complete?.Velocity * 100 ?? double.NaN;

        /// <summary>
        /// Gets the time stamp of this peak.
        /// </summary>
        public long TimeStamp => Peak2D.TimeStamp;

        /// <summary>
        /// Gets the ID of this peak which is equal to the <see cref="NaPeak2D.ClusterID"/> as this is a key.
        /// </summary>
        public int ID => Peak2D.ClusterID;

        /// <summary>
        /// Default ctor.
        /// </summary>
        public NaPeak2DWithVelocity()
        {
            Peak2D = new NaPeak2D();
            PropagationPath = new PropagationPath();
        }

        /// <summary>
        /// Initializing ctor.
        /// </summary>
        /// <param name="peak">The native peak.</param>
        /// <param name="path">The propagation velocity <see cref="PropagationPath"/> of the peak.</param>
        /// <exception cref="ArgumentException">S if the <see cref="NaPeak2D.ClusterID"/>, <see cref="NaPeak2D.TimeStamp"/>
        /// or the <see cref="NaPeak2D.PaceMakerID"/> of the peak is not equal to  the corresponding <see cref="PropagationPath"/>.</exception>
        public NaPeak2DWithVelocity(NaPeak2D peak, PropagationPath path)
        {
            // A null path is allowed and makes the velocity NaN; a given path must belong to the
            // same cluster, timestamp and pacemaker as the peak.
            if (path != null)
            {
                if (peak.ClusterID != path.ClusterID || peak.TimeStamp != path.TimeStamp || peak.PaceMakerID != path.PaceMakerID)
                {
                    throw new ArgumentException("IDs do not match!");
                }
            }

            Peak2D = peak;
            PropagationPath = path;
        }

        /// <summary>
        /// Write method for native peak plus propagation velocity.
        /// </summary>
        /// <param name="writer">The <see cref="XmlWriter"/> instance.</param>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);

            writer.WriteAttributeString("Version", writeVersion.ToString());
            // Read uses this flag to decide whether a path element follows, so it must agree with
            // what is written after the peak.
            writer.WriteAttributeString("HasVelocity", (PropagationPath != null).ToString());

            Peak2D.Write(writer);

            // With no path nothing is written here, and HasVelocity is then False.
            PropagationPath?.Write(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Read method for a native peak plus propagation velocity.
        /// </summary>
        /// <param name="reader">The <see cref="XmlReader"/> instance to read from.</param>
        /// <exception cref="FieldAccessException">If there is no data to read.</exception>
        public void Read(XmlReader reader)
        {
            // Moves onto the next node; the name check below then requires that node to be this
            // class's element.
            reader.Read();
            reader.IsStartElement();

            if (reader.Name != name)
            {
                throw new FieldAccessException("Cannot read NaPeak2DWithVelocity!");
            }

            bool hasVelocity = bool.Parse(reader.GetAttribute("HasVelocity"));

            Peak2D.Read(reader);

            if (hasVelocity)
            {
                // This fills the path made by the default constructor; if PropagationPath was set
                // to null by an earlier Read, this throws.
                PropagationPath.Read(reader);
            }
            else
            {
                PropagationPath = null;
            }

            // Skips the remaining content up to this element's end tag, so the reader ends after
            // the whole record.
            while (reader.Read())
            {
                if (reader.Name == name && reader.NodeType == XmlNodeType.EndElement)
                {
                    break;
                }
            }
        }
    }
}
