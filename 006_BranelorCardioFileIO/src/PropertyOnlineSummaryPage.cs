/*
 * Holds the online summary page settings: two flags and a latency map creator property, where each
 * setter records which value changed in LastChangedValue before calling NotifyParameterChange. The
 * constructor runs Reset, which sets defaults by writing fields directly. DeepCopy copies another
 * instance with Notify off, and Read and Write load and save an OnlineSummaryPage XML element
 * carrying a Version attribute. Read expects the reader to sit just before that element, and
 * MapCreatorLatency reads and writes its own nested content.
 */
using System.Xml;

using Branelor.Mapping;

namespace Branelor.CardioFileIO
{
    /// <summary>
    /// PropertyOnlineSummaryPage
    /// </summary>
    public class PropertyOnlineSummaryPage : Property<PropertyOnlineSummaryPage>
    {
        /// <summary>
        /// 
        /// </summary>
        public enum enValue
        {
            /// <summary>
            /// 
            /// </summary>
            All,

            /// <summary>
            /// 
            /// </summary>
            Enabled,

            /// <summary>
            /// 
            /// </summary>
            Running,

            /// <summary>
            /// 
            /// </summary>
            MapCreatorLatency,
        };

        const int writeVersion = 1;
        const string name = "OnlineSummaryPage";
        bool enabled = true;
        /// <summary>
        /// 
        /// </summary>
        public PropertyOnlineSummaryPage.enValue LastChangedValue;
        /// <summary>
        /// 
        /// </summary>
        public bool Enabled
        {
            get => enabled;
            set
            {
                enabled = value;
                LastChangedValue = PropertyOnlineSummaryPage.enValue.Enabled;
                NotifyParameterChange();
            }
        }

        bool running = true;
        /// <summary>
        /// 
        /// </summary>
        public bool Running
        {
            get => running;
            set
            {
                running = value;
                LastChangedValue = PropertyOnlineSummaryPage.enValue.Running;
                NotifyParameterChange();
            }
        }

        /// <summary>
        /// Created for the Latency parameter; the field initializer runs before the constructor's
        /// Reset, which then sets its size mode, range and time stamp.
        /// </summary>
        MapCreatorProperty mapCreatorLatency = new MapCreatorProperty(enMapParameter.Latency);
        /// <summary>
        /// 
        /// </summary>
        public MapCreatorProperty MapCreatorLatency
        {
            get => mapCreatorLatency;
            set
            {
                // The setter swaps in the given object, whereas DeepCopy copies into the existing
                // one.
                mapCreatorLatency = value;
                LastChangedValue = PropertyOnlineSummaryPage.enValue.MapCreatorLatency;
                NotifyParameterChange();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public PropertyOnlineSummaryPage() { Reset(); }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="property"></param>
        /// <param name="notify"></param>
        public override void DeepCopy(PropertyOnlineSummaryPage property, bool notify)
        {
            // Notify is cleared so the setters below run without it, then set to the caller's
            // notify for one NotifyParameterChange tagged All, and finally restored to its value
            // before the call.
            bool oldNotify = Notify;
            Notify = false;

            Enabled = property.Enabled;
            Running = property.Running;
            // The latency object is filled in place and receives the caller's notify flag directly
            // rather than the cleared one.
            MapCreatorLatency.DeepCopy(property.MapCreatorLatency, notify);
            LastChangedValue = PropertyOnlineSummaryPage.enValue.All;

            Notify = notify;
            NotifyParameterChange();
            Notify = oldNotify;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override PropertyOnlineSummaryPage DeepCopy()
        {
            PropertyOnlineSummaryPage copy = new PropertyOnlineSummaryPage();

            // The new instance already holds Reset defaults; every value is then overwritten, with
            // notify false for the final NotifyParameterChange.
            copy.DeepCopy(this, false);

            return copy;
        }
        /// <summary>
        /// 
        /// </summary>
        public override void Reset()
        {
            // Fields are assigned directly, so Reset leaves LastChangedValue unchanged and calls
            // no NotifyParameterChange; the latency range becomes 0 to 20000.
            enabled = true;
            running = true;
            mapCreatorLatency.SizeMode = enSizeMode.Milli;
            mapCreatorLatency.Min = 0;
            mapCreatorLatency.Max = 20000;
            mapCreatorLatency.ShowTimeStamp = enShowTimeStamp.end;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="reader"></param>
        public void Read(XmlReader reader)
        {
            // Notify stays off while values are assigned through their setters and is set to true
            // at the end, whatever it was before the call.
            Notify = false;
            // The reader must be on the node before OnlineSummaryPage: one Read plus
            // IsStartElement lands on the element, whose Version attribute must exist and be an
            // integer or int.Parse throws.
            reader.Read();
            reader.IsStartElement();
            if (name == reader.Name)
            {
                Version = int.Parse(reader.GetAttribute("Version"));
            }
            else
            {
                throw new System.FieldAccessException("Cannot read summary page info from settings file.");
            }

            // Loops until the matching end tag; empty elements and unknown names are skipped, so
            // those fields keep their current values.
            do
            {
                if (XmlNodeType.EndElement == reader.NodeType &&
                    reader.Name == name)
                {
                    break;
                }
                if (XmlNodeType.Element == reader.NodeType &&
                    false == reader.IsEmptyElement)
                {
                    // bool.Parse ignores case, so the "True"/"False" text Write produces reads
                    // back; other text throws FormatException.
                    if ("Enabled" == reader.Name) { Enabled = bool.Parse(reader.ReadString()); }
                    if ("Running" == reader.Name) { Running = bool.Parse(reader.ReadString()); }
                    if ("MapCreatorLatency" == reader.Name) { MapCreatorLatency.Read(reader); }
                }
            } while (reader.Read());

            Notify = true;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="writer"></param>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            writer.WriteElementString("Enabled", enabled.ToString());
            writer.WriteElementString("Running", running.ToString());

            // The latency settings sit inside a MapCreatorLatency wrapper element, which is the
            // name Read matches to hand the reader to MapCreatorLatency.Read.
            writer.WriteStartElement("MapCreatorLatency");
            mapCreatorLatency.Write(writer);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }
    }
}
