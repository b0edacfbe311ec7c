/*
 * Holds the settings of one channel: its ID and name, the record and process flags, a cluster ID,
 * the electrode position and diameter, its display grid cell, and the electrode record and
 * stimulate flags. Each property setter stores its value, records which value changed in
 * LastChangedValue, and then calls NotifyParameterChange from the Property<PropertyChannel> base.
 * Two XML formats are supported: Write/Read put every value in attributes of one "Channel"
 * element, while SaveInfo/LoadInfo use child elements and pass distances through
 * Branelor.Tools.Convert.Distance. DeepCopy copies every value with Notify turned off, then makes
 * a single NotifyParameterChange call with LastChangedValue set to All.
 */
#region Using directives

using System;
using System.Xml;

#endregion

namespace Branelor.CardioFileIO
{
    public class PropertyChannel : Branelor.CardioFileIO.Property<PropertyChannel>
    {
        /// <summary>
        /// Names the value that changed last. All, which is 0, marks a change to many values at
        /// once, as DeepCopy sets it.
        /// </summary>
        public enum enValue
        {
            All = 0, ID, Name, RecordData, ProcessData, ClusterID, ElectrodeX, ElectrodeY, ElectrodeZ, 
            ElectrodeDiameter, DisplayGridColumn, DisplayGridRow, ElectrodeRecord, ElectrodeStimulate
        }
        #region Properties
        /// <summary>
        /// Like every setter below, it assigns LastChangedValue before it calls
        /// NotifyParameterChange, so code run by that call already sees which value changed. The ID
        /// starts at -1 from its field.
        /// </summary>
        public int ID
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
                LastChangedValue = enValue.ID;
                NotifyParameterChange();
            }
        }
        /// <summary>
        /// Only the setters and DeepCopy assign this. Until then it holds the enum default, 0,
        /// which is All.
        /// </summary>
        public enValue LastChangedValue { get; private set; }
        public string Name
        {
            get
            {
                return chName;
            }
            set
            {
                chName = value;
                LastChangedValue = enValue.Name;
                NotifyParameterChange();
            }
        }
        public bool RecordData
        {
            get
            {
                return recordData;
            }
            set
            {
                recordData = value;
                LastChangedValue = enValue.RecordData;
                NotifyParameterChange();
            }
        }
        public bool ProcessData
        {
            get
            {
                return processData;
            }
            set
            {
                processData = value;
                LastChangedValue = enValue.ProcessData;
                NotifyParameterChange();
            }
        }

        /// <summary>
        /// Starts at 0, unlike the electrode and grid values, which start at -1.
        /// </summary>
        public int ClusterID
        {
            get { return clusterID; }
            set
            {
                clusterID = value;
                LastChangedValue = enValue.ClusterID;
                NotifyParameterChange();
            }
        }
        /// <summary>
        /// ElectrodeX, ElectrodeY, ElectrodeZ and ElectrodeDiameter start at -1. LoadInfo and
        /// SaveInfo read and write them through Convert.Distance, while Read and Write use plain
        /// integer text.
        /// </summary>
        public int ElectrodeX
        {
            get { return electrodeX; }
            set
            {
                electrodeX = value;
                LastChangedValue = enValue.ElectrodeX;
                NotifyParameterChange();
            }
        }
        public int ElectrodeY
        {
            get { return electrodeY; }
            set
            {
                electrodeY = value;
                LastChangedValue = enValue.ElectrodeY;
                NotifyParameterChange();
            }
        }
        public int ElectrodeZ
        {
            get { return electrodeZ; }
            set
            {
                electrodeZ = value;
                LastChangedValue = enValue.ElectrodeZ;
                NotifyParameterChange();
            }
        }
        public int ElectrodeDiameter
        {
            get { return electrodeDiameter; }
            set
            {
                electrodeDiameter = value;
                LastChangedValue = enValue.ElectrodeDiameter;
                NotifyParameterChange();
            }
        }
        public int DisplayGridColumn
        {
            get { return displayGridColumn; }
            set
            {
                displayGridColumn = value;
                LastChangedValue = enValue.DisplayGridColumn;
                NotifyParameterChange();
            }
        }
        public int DisplayGridRow
        {
            get { return displayGridRow; }
            set
            {
                displayGridRow = value;
                LastChangedValue = enValue.DisplayGridRow;
                NotifyParameterChange();
            }
        }
        /// <summary>
        /// Kept apart from RecordData. Write stores it as "Rec" and SaveInfo as "Record". Both
        /// flags start true.
        /// </summary>
        public bool ElectrodeRecord
        {
            get { return electrodeRecord; }
            set
            {
                electrodeRecord = value;
                LastChangedValue = enValue.ElectrodeRecord;
                NotifyParameterChange();
            }
        }
        public bool ElectrodeStimulate
        {
            get { return electrodeStimulate; }
            set
            {
                electrodeStimulate = value;
                LastChangedValue = enValue.ElectrodeStimulate;
                NotifyParameterChange();
            }
        }
        #endregion
        #region Public Constructor

        /// <summary>
        /// Adds nothing to the base constructor. Every default comes from the field initializers.
        /// </summary>
        public PropertyChannel() :
            base()
        {
        }

        #endregion
        #region public Functions

        /// <summary>
        /// Saves the current Notify and turns it off, so each setter's own NotifyParameterChange
        /// call runs with Notify false. It then sets Notify to the caller's flag for one final call
        /// and restores the saved value. For example, with notify = true on an object whose Notify
        /// was false, the final call runs with Notify true and Notify is false again afterward.
        /// </summary>
        public override void DeepCopy(PropertyChannel property, bool notify)
        {
            var oldNotify = this.Notify;
            this.Notify = false;

            ClusterID = property.ClusterID;
            DisplayGridColumn = property.DisplayGridColumn;
            DisplayGridRow = property.DisplayGridRow;
            ElectrodeDiameter = property.ElectrodeDiameter;
            ElectrodeRecord = property.ElectrodeRecord;
            ElectrodeStimulate = property.ElectrodeStimulate;
            ElectrodeX = property.ElectrodeX;
            ElectrodeY = property.ElectrodeY;
            ElectrodeZ = property.ElectrodeZ;
            ID = property.ID;
            // string.Copy throws ArgumentNullException when the source Name is null.
            Name = string.Copy(property.Name);
            ProcessData = property.ProcessData;
            RecordData = property.RecordData;
            // Version belongs to the base class and is assigned directly, so it does not touch
            // LastChangedValue.
            Version = property.Version;
            // This must come after the setters, because each of them has just overwritten
            // LastChangedValue, ending with RecordData.
            LastChangedValue = enValue.All;

            this.Notify = notify;
            this.NotifyParameterChange();
            this.Notify = oldNotify;
        }

        /// <summary>
        /// Copies into a new instance with notify false. The final NotifyParameterChange call is
        /// made on the new object with Notify off.
        /// </summary>
        public override PropertyChannel DeepCopy()
        {
            var tmpChannel = new PropertyChannel();
            tmpChannel.DeepCopy(this, false);
            return (tmpChannel);
        }

        /// <summary>
        /// Does nothing, so every value keeps its current setting.
        /// </summary>
        public override void Reset()
        { }

        /// <summary>
        /// Writes one "Channel" element that holds all values as attributes. The Version attribute
        /// is the writeVersion constant, not the Version property. Booleans are written with
        /// ToString as "True" or "False", which bool.Parse in Read accepts.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            //channel start elenemt
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            writer.WriteAttributeString("ID", ID.ToString());

            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("RecordData", RecordData.ToString());
            writer.WriteAttributeString("ProcessData", ProcessData.ToString());
            writer.WriteAttributeString("ClusterID", ClusterID.ToString());
            writer.WriteAttributeString("X", ElectrodeX.ToString());
            writer.WriteAttributeString("Y", ElectrodeY.ToString());
            writer.WriteAttributeString("Z", ElectrodeZ.ToString());
            writer.WriteAttributeString("D", ElectrodeDiameter.ToString());
            writer.WriteAttributeString("Row", DisplayGridRow.ToString());
            writer.WriteAttributeString("Col", DisplayGridColumn.ToString());
            writer.WriteAttributeString("Stim", ElectrodeStimulate.ToString());
            writer.WriteAttributeString("Rec", ElectrodeRecord.ToString());

            //channel end element
            writer.WriteEndElement();
        }
        /// <summary>
        /// Advances one node and expects to land on a "Channel" element. IsStartElement's result is
        /// ignored, but the call moves past whitespace and comments so the name check sees the
        /// element. Any other name throws FieldAccessException.
        /// </summary>
        public void Read(XmlReader reader)
        {
            Notify = false;

            reader.Read();
            reader.IsStartElement();
            if (name != reader.Name)
                throw new System.FieldAccessException("Cannot read MEA channel info from settings file.");

            // Every attribute is optional: a missing one leaves the current value. A malformed
            // number or boolean throws FormatException before Notify is set back.
            if (reader.GetAttribute("Version") != null)
                Version = int.Parse(reader.GetAttribute("Version"));

            if (reader.GetAttribute("ID") != null)
                this.ID = int.Parse(reader.GetAttribute("ID"));

            if (reader.GetAttribute("Name") != null)
                this.Name = reader.GetAttribute("Name");

            if (reader.GetAttribute("RecordData") != null)
                this.RecordData = bool.Parse(reader.GetAttribute("RecordData"));

            if (reader.GetAttribute("ProcessData") != null)
                this.ProcessData = bool.Parse(reader.GetAttribute("ProcessData"));

            if (reader.GetAttribute("ClusterID") != null)
                this.ClusterID = int.Parse(reader.GetAttribute("ClusterID"));

            if (reader.GetAttribute("X") != null)
                this.ElectrodeX = int.Parse(reader.GetAttribute("X"));

            if (reader.GetAttribute("Y") != null)
                this.ElectrodeY = int.Parse(reader.GetAttribute("Y"));

            if (reader.GetAttribute("Z") != null)
                this.ElectrodeZ = int.Parse(reader.GetAttribute("Z"));

            if (reader.GetAttribute("D") != null)
                this.ElectrodeDiameter = int.Parse(reader.GetAttribute("D"));

            if (reader.GetAttribute("Row") != null)
                this.DisplayGridRow = int.Parse(reader.GetAttribute("Row"));
            
            if (reader.GetAttribute("Col") != null)
                this.DisplayGridColumn = int.Parse(reader.GetAttribute("Col"));

            if (reader.GetAttribute("Stim") != null)
                this.ElectrodeStimulate = bool.Parse(reader.GetAttribute("Stim"));

            if (reader.GetAttribute("Rec") != null)
                this.ElectrodeRecord = bool.Parse(reader.GetAttribute("Rec"));

            // Sets Notify to true whatever it was before Read started.
            Notify = true;
        }

        /// <summary>
        /// Reads the child-element format that SaveInfo writes. ID and Name go through their
        /// setters. The distance, grid, record and stimulate values are assigned to fields
        /// directly, so they leave LastChangedValue and NotifyParameterChange untouched. Element
        /// names with no branch below, including Version, are skipped.
        /// </summary>
        public void LoadInfo(XmlReader reader)
        {
            // Loop until all settings are loaded
            reader.Read();
            reader.IsStartElement();
            if( name != reader.Name )
                throw new System.FieldAccessException("Cannot read MEA channel info from layout file.");
            
            // Stops at the "Channel" end tag or when the reader runs out of nodes.
            while (reader.Read())
            {
                // End channel
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    break;

                // Empty elements such as <Name/> are skipped, so those values keep their previous
                // settings. After a ReadString the reader sits on that child's end tag, so the
                // remaining name tests do not match again.
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("ID" == reader.Name)
                        ID = int.Parse(reader.ReadString());

                    if ("Name" == reader.Name)
                        Name = reader.ReadString();

                    // Distances are converted from their text form by
                    // Branelor.Tools.Convert.Distance rather than int.Parse. SaveInfo uses the
                    // matching overload to write them.
                    if ("ElectrodeX" == reader.Name)
                        electrodeX = Branelor.Tools.Convert.Distance(reader.ReadString());

                    if ("ElectrodeY" == reader.Name)
                        electrodeY = Branelor.Tools.Convert.Distance(reader.ReadString());

                    if ("ElectrodeZ" == reader.Name)
                        electrodeZ = Branelor.Tools.Convert.Distance(reader.ReadString());

                    if ("ElectrodeDiameter" == reader.Name)
                        electrodeDiameter = Branelor.Tools.Convert.Distance(reader.ReadString());

                    if ("DisplayGridColumn" == reader.Name)
                        displayGridColumn = int.Parse(reader.ReadString());

                    if ("DisplayGridRow" == reader.Name)
                        displayGridRow = int.Parse(reader.ReadString());

                    if ("Record" == reader.Name)
                        electrodeRecord = bool.Parse(reader.ReadString());

                    if ("Stimulate" == reader.Name)
                        electrodeStimulate = bool.Parse(reader.ReadString());
                }
            }
        }
        /// <summary>
        /// Writes ID, Name, the electrode geometry, the grid cell and the two electrode flags.
        /// RecordData, ProcessData and ClusterID are not written in this format, so LoadInfo leaves
        /// them unchanged.
        /// </summary>
        public void SaveInfo(XmlWriter writer)
        {
            //channel start elenemt
            writer.WriteStartElement(name);

            writer.WriteElementString("Version", writeVersion.ToString());

            writer.WriteElementString("ID", ID.ToString());
            writer.WriteElementString("Name", Name);

            writer.WriteElementString("ElectrodeX", Branelor.Tools.Convert.Distance(electrodeX));
            writer.WriteElementString("ElectrodeY", Branelor.Tools.Convert.Distance(electrodeY));
            writer.WriteElementString("ElectrodeZ", Branelor.Tools.Convert.Distance(electrodeZ));
            writer.WriteElementString("ElectrodeDiameter", Branelor.Tools.Convert.Distance(electrodeDiameter));

            writer.WriteElementString("DisplayGridColumn", displayGridColumn.ToString());
            writer.WriteElementString("DisplayGridRow", displayGridRow.ToString());

            writer.WriteElementString("Record", electrodeRecord.ToString());
            writer.WriteElementString("Stimulate", electrodeStimulate.ToString());

            //channel end element
            writer.WriteEndElement();
        }
        #endregion
        #region private Fields

        /// <summary>
        /// Both Write and SaveInfo write this constant. Read stores the file's value in Version,
        /// and LoadInfo ignores it.
        /// </summary>
        const int writeVersion = 1;
        /// <summary>
        /// The element name that the writers emit and that Read and LoadInfo require.
        /// </summary>
        const string name = "Channel";

        /// <summary>
        /// Set to -1 until it is assigned or loaded.
        /// </summary>
        int id = -1;

        string chName = "";

        bool recordData = true;
        bool processData = true;

        int clusterID;

        /// <summary>
        /// Set to -1 until loaded. Only LoadInfo and SaveInfo convert these values with
        /// Convert.Distance.
        /// </summary>
        int electrodeX = -1;
        int electrodeY = -1;
        int electrodeZ = -1;
        int electrodeDiameter = -1;

        /// <summary>
        /// Set to -1 until assigned or loaded. Write stores them as "Col" and "Row", and SaveInfo
        /// under their full names.
        /// </summary>
        int displayGridColumn = -1;
        int displayGridRow = -1;

        bool electrodeRecord = true;
        bool electrodeStimulate = true;
        #endregion
    }
}
