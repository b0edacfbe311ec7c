/*
 * SettingsMEA gathers every per-MEA settings section and stores them under one "Cardio2D-Settings"
 * element in a fixed order. The sections are environment, lab book, data source, experiment,
 * stimulation, MEA, analysis, and two map and two movie settings. Each section reader moves the
 * XmlReader forward, so reading must follow the same order as writing. Each private section setter
 * records which section was replaced in LastChangedValue and calls NotifyParameterChange, except
 * the StimulationTool setter, which does not call it. SettingsMEAs keeps these objects in a
 * dictionary keyed by MEA ID. It builds new entries from generic Settings, sharing the data
 * source, experiment and stimulation objects by reference, and writes or reads a counted template
 * list under "MEAs".
 */
using System;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using Branelor.Mapping;
using Branelor.StimulationTool;

namespace Branelor.CardioFileIO
{
    /// <summary>
    /// Settings relevant per MEA.
    /// </summary>
    public class SettingsMEA : Property<SettingsMEA> // notify: yes, 0.06.15
    {
        /// <summary>
        /// Raised at the end of both full-file readers, not by Reset.
        /// </summary>
        public delegate void ResetEventHandler(object sender);

        public event ResetEventHandler EvtReset;

        /// <summary>
        /// Identifies which section a setter last replaced. Reset and DeepCopy report All.
        /// </summary>
        public enum enValue
        {
            All,
            Environment,
            Labbook,
            DataSource,
            Experiment,
            MEA,
            Stimulate,
            Stimulate2100,
            StimulationTool,
            Analyze,
            MapFieldPotential,
            MapPropagation,
            MovieFieldPotential,
            MoviePropagation,
            LayoutPath,
        }

        private PropertyEnvironment environment = new PropertyEnvironment();
        private PropertyLabBook labBook = new PropertyLabBook();
        private PropertyDataSource dataSource = new PropertyDataSource();
        private PropertyExperiment experiment = new PropertyExperiment();
        private PropertyStimulateExtSTG stimulateExtStg = new PropertyStimulateExtSTG();
        private PropertyStimulate2100 stimulate2100 = new PropertyStimulate2100();
        private SettingsStimulationTool stimulationTool = new SettingsStimulationTool();
        private PropertyMEA mea = new PropertyMEA();
        private PropertyAnalyze analyze = new PropertyAnalyze();
        /// <summary>
        /// Each map and movie setting gets its parameter here, which keeps their XML element names
        /// distinct.
        /// </summary>
        private MapCreatorProperty mapFieldPotential = new MapCreatorProperty(enMapParameter.FieldPotential);
        private MapCreatorProperty mapPropagation = new MapCreatorProperty(enMapParameter.Propagation);
        private Movie.PropertyMovieRecorder movieFieldPotential = new Movie.PropertyMovieRecorder(enMapParameter.FieldPotential);
        private Movie.PropertyMovieRecorder moviePropagation = new Movie.PropertyMovieRecorder(enMapParameter.Propagation);

        public SettingsMEA()
        {
            // Initialize field potential map settings
            this.MapFieldPotential.MaxAutoScaleMode = enAutoScaleMode.SafeCloud;
            // These assignments go through the getters, so no change is recorded or notified
            // during construction.
            this.MapFieldPotential.MinAutoScaleMode = enAutoScaleMode.SafeCloud;
            this.MapFieldPotential.ShowMinMaxMarkers = false;
            this.MapFieldPotential.DisplayMinMaxMarkerOptionInSettingsDialog = false;

            // Initialize propagation map settings
            this.MapPropagation.MaxAutoScaleMode = enAutoScaleMode.None;
            this.MapPropagation.MinAutoScaleMode = enAutoScaleMode.None;
            this.MapPropagation.ShowMinMaxMarkers = false;
            // The marker option is shown only for propagation maps. Reset and SetMEA set it again
            // after each propagation map Reset.
            this.MapPropagation.DisplayMinMaxMarkerOptionInSettingsDialog = true;

            // Initialize movie settings
            this.MovieFieldPotential.FrameRate = 30;
            // PropertyMovieRecorder.Reset sets 30 fps, so a later SettingsMEA.Reset brings the
            // propagation movie back to 30.
            this.MoviePropagation.FrameRate = 2;
        }

        /// <summary>
        /// Reads only enough of a settings file to return its environment GUID, using throwaway
        /// section objects so this instance is not changed. A missing file gives the all-zero GUID
        /// instead of an exception.
        /// </summary>
        public System.Guid FileGUID(string fileName)
        {
            if (File.Exists(fileName))
            {
                XmlReaderSettings readerSettings = new XmlReaderSettings();

                using (XmlReader reader = XmlReader.Create(fileName, readerSettings))
                {
                    reader.Read(); // read until next node
                    reader.IsStartElement();
                    if (name != reader.Name)
                        throw new FieldAccessException("Cannot read info from settings file.");

                    PropertyLabBook LabBook = new PropertyLabBook();
                    PropertyEnvironment Environment = new PropertyEnvironment();

                    // Lab book is written before environment, so it has to be read first to move
                    // the reader onto the environment section.
                    LabBook.Read(reader);
                    Environment.Read(reader);

                    return Environment.Guid;
                }
            }
            else
                return new Guid("00000000000000000000000000000000");
        }

        /// <summary>
        /// Resets every section in place except StimulationTool. Because the objects are not
        /// replaced, no setter records a change and no notification is raised.
        /// </summary>
        public override void Reset() // notify: no
        {
            Analyze.Reset();
            DataSource.Reset();
            Environment.Reset();
            Experiment.Reset();
            LabBook.Reset();
            MEA.Reset();
            // The maps are sized from the MEA grid, so MEA.Reset has to run before these calls.
            MapFieldPotential.Reset(MEA.GridColumns, MEA.GridRows);
            MapPropagation.Reset(MEA.GridColumns, MEA.GridRows);
            MapPropagation.DisplayMinMaxMarkerOptionInSettingsDialog = true;
            MovieFieldPotential.Reset();
            MoviePropagation.Reset();
            StimulateExtStg.Reset();
            Stimulate2100.Reset();
            LastChangedValue = SettingsMEA.enValue.All;
        }

        /// <summary>
        /// Replaces twelve sections with deep copies through the setters, with Notify switched off.
        /// Notify is then set to the caller's choice for one combined NotifyParameterChange
        /// reporting All, and finally restored. StimulationTool is not copied.
        /// </summary>
        public override void DeepCopy(SettingsMEA property, bool notify) // notify: yes
        {
            bool oldValue = Notify;
            Notify = false;

            Analyze = property.Analyze.DeepCopy();
            DataSource = property.DataSource.DeepCopy();
            Environment = property.Environment.DeepCopy();
            Experiment = property.Experiment.DeepCopy();
            LabBook = property.LabBook.DeepCopy();
            MapFieldPotential = property.MapFieldPotential.DeepCopy();
            MapPropagation = property.MapPropagation.DeepCopy();
            MEA = property.MEA.DeepCopy();
            MovieFieldPotential = property.MovieFieldPotential.DeepCopy();
            MoviePropagation = property.MoviePropagation.DeepCopy();
            StimulateExtStg = property.StimulateExtStg.DeepCopy();
            Stimulate2100 = property.Stimulate2100.DeepCopy();
            LastChangedValue = SettingsMEA.enValue.All;
            Notify = notify;
            NotifyParameterChange();
            Notify = oldValue;
        }

        public override SettingsMEA DeepCopy()
        {
            SettingsMEA copy = new SettingsMEA();
            // notify false gives the copy its values without the request for notification.
            copy.DeepCopy(this, false);

            return copy;
        }

        /// <summary>
        /// An empty name returns false and writes nothing. Otherwise the file is created or
        /// overwritten, indented by four spaces.
        /// </summary>
        public bool Write(string fileName) // notify: no
        {
            if (fileName.Length == 0)
                return false;

            XmlWriterSettings writerSettings = new XmlWriterSettings();
            writerSettings.Indent = true;
            writerSettings.IndentChars = "    ";

            using (XmlWriter writer = XmlWriter.Create(fileName, writerSettings))
            {
                Write(writer);

                writer.Flush();
                writer.Close();
            }

            return true;
        }

        /// <summary>
        /// This order defines the order that Read must follow: lab book, environment, experiment,
        /// external stimulation, 2100 stimulation, stimulation tool, data source, MEA, analysis,
        /// two maps, two movies.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", SettingsMEA.writeVersion.ToString());

            LabBook.Write(writer);
            Environment.Write(writer);
            Experiment.Write(writer, true);
            StimulateExtStg.Write(writer);
            Stimulate2100.Write(writer);
            StimulationTool.Write(writer);
            DataSource.Write(writer);
            MEA.Write(writer);
            Analyze.Write(writer);
            MapFieldPotential.Write(writer);
            MapPropagation.Write(writer);
            MovieFieldPotential.Write(writer);
            MoviePropagation.Write(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Template form: an "MEA" element holding only lab book, MEA, analysis template, maps and
        /// movies. ReadFromTemplate consumes them in this order.
        /// </summary>
        public void WriteToTemplate(XmlWriter writer)
        {
            writer.WriteStartElement("MEA");
            writer.WriteAttributeString("Version", SettingsMEA.writeVersion.ToString());

            LabBook.Write(writer);
            MEA.Write(writer);
            Analyze.WriteToTemplate(writer);
            MapFieldPotential.Write(writer);
            MapPropagation.Write(writer);
            MovieFieldPotential.Write(writer);
            MoviePropagation.Write(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Checks the root name, then picks the reader by Version. For example, Version="3" goes to
        /// Read, while a missing attribute (treated as 2) or "1" goes to ReadPreV3.
        /// </summary>
        public bool Read(string fileName)
        {
            XmlReaderSettings readerSettings = new XmlReaderSettings();

            using (XmlReader reader = XmlReader.Create(fileName, readerSettings))
            {
                reader.Read(); // read until next node
                reader.IsStartElement();
                if (name != reader.Name)
                    throw new FieldAccessException("Cannot read info from settings file.");
                else
                {
                    Version = 2;
                    if (reader.GetAttribute("Version") != null)
                        Version = int.Parse(reader.GetAttribute("Version"));

                    if (Version <= 2)   // V2 files does not have a version attribute
                        ReadPreV3(reader);
                    else
                        Read(reader);
                }
            }

            return true;
        }

        /// <summary>
        /// Reader for TTx.cardiosettings files.
        /// </summary>
        public void Read(XmlReader reader)
        {
            // When called from Read(string) the reader already sits on the root. Otherwise it
            // advances once to reach it.
            if (reader.Name != name)
            {
                reader.Read(); // read until next node
                reader.IsStartElement();
            }

            // Version stays 2 unless the reader is on the root and the attribute is present.
            Version = 2;
            if (reader.Name == name && reader.GetAttribute("Version") != null)
                Version = int.Parse(reader.GetAttribute("Version"));

            LabBook.Read(reader);
            Environment.Read(reader);
            Experiment.Read(reader);
            // Every recording's compound is overwritten with the lab book compound, which lab book
            // reads before experiment.
            foreach (PropertyExperiment.InfoRecording rec in Experiment.InfoRecordings)
            {
                rec.Compound = LabBook.Compound;
            }
            StimulateExtStg.Read(reader);
            // Only files above version 2 contain the 2100 stimulation and stimulation tool
            // sections, so older files must skip both reads.
            if (Version > 2)
            {
                Stimulate2100.Read(reader);
                StimulationTool.Read(reader);
            }
            DataSource.Read(reader);
            MEA.Read(reader);
            Analyze.Read(reader);
            // Experiment has already been read, so RecordingIDs is available here.
            if (Analyze.Version == 1)
            {
                // we have older data - add all recordings:
                foreach (int recordingID in Experiment.RecordingIDs)
                    Analyze.AddRecording(recordingID);
            }
            MapFieldPotential.Read(reader);
            MapPropagation.Read(reader);
            MovieFieldPotential.Read(reader);
            MoviePropagation.Read(reader);

            EvtReset?.Invoke(this);
        }

        /// <summary>
        /// Same sequence as Read, without the 2100 stimulation and stimulation tool sections. It
        /// does no root positioning or Version handling; Read(string) has already done both.
        /// </summary>
        public void ReadPreV3(XmlReader reader)
        {
            LabBook.Read(reader);
            Environment.Read(reader);
            Experiment.Read(reader);
            foreach (PropertyExperiment.InfoRecording rec in Experiment.InfoRecordings)
            {
                rec.Compound = LabBook.Compound;
            }
            StimulateExtStg.Read(reader);
            DataSource.Read(reader);
            MEA.Read(reader);
            Analyze.Read(reader);
            if (Analyze.Version == 1)
            {
                // we have older data - add all recordings:
                foreach (int recordingID in Experiment.RecordingIDs)
                    Analyze.AddRecording(recordingID);
            }
            MapFieldPotential.Read(reader);
            MapPropagation.Read(reader);
            MovieFieldPotential.Read(reader);
            MoviePropagation.Read(reader);

            EvtReset?.Invoke(this);
        }

        /// <summary>
        /// Template version 1 applies when the element has no attributes. Those templates also
        /// carry external stimulation and the full analysis section, while later templates use the
        /// analysis template form.
        /// </summary>
        public void ReadFromTemplate(XmlReader reader)
        {
            reader.Read(); // read until next node
            reader.IsStartElement();
            if ("MEA" != reader.Name)
                throw new FieldAccessException("Cannot read MEA info from template file.");

            int version = 1;
            if (reader.HasAttributes)
                version = int.Parse(reader.GetAttribute("Version"));

            LabBook.Read(reader);
            if (version == 1)
                StimulateExtStg.Read(reader);

            MEA.Read(reader);
            if (version == 1)
                Analyze.Read(reader);
            else
                Analyze.ReadFromTemplate(reader);
            Analyze.Clear();
            MapFieldPotential.Read(reader);
            MapPropagation.Read(reader);
            MovieFieldPotential.Read(reader);
            MoviePropagation.Read(reader);

            // Consumes everything up to and including the "MEA" end tag, so
            // SettingsMEAs.ReadFromTemplate can read the next MEA element straight after.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "MEA")
                    break;
            }
        }

        /// <summary>
        /// Assigns the generic Settings' own objects rather than copies, so all MEAs and the
        /// generic settings share them. Turning off stimulation here therefore changes the shared
        /// objects too. A null settings argument changes nothing.
        /// </summary>
        internal void SetReferencesFromGenericSettings(Settings settings)
        {
            if (settings != null)
            {
                this.DataSource = settings.DataSource;
                this.Experiment = settings.Experiment;
                this.StimulateExtStg = settings.StimulateExtStg;
                this.StimulateExtStg.Stimulate = false;
                this.StimulateExtStg.StimulateCompleteRecording = null;
                this.Stimulate2100 = settings.Stimulate2100;
                this.Stimulate2100.Stimulate = false;
                this.Stimulate2100.StimulateCompleteRecording.Clear();
                this.StimulationTool = settings.StimulationTool;
            }
        }


        /// <summary>
        /// Part of the .cardiosettings XML file that contains general stuff.
        /// </summary>
        private const int writeVersion = 3;
        /// <summary>
        /// Root element name checked by Read and FileGUID and written by Write.
        /// </summary>
        private const string name = "Cardio2D-Settings";
        public enValue LastChangedValue { get; private set; }
        public PropertyEnvironment Environment { get { return (environment); } private set { environment = value; LastChangedValue = enValue.Environment; NotifyParameterChange(); } }
        public PropertyLabBook LabBook { get { return (labBook); } private set { labBook = value; LastChangedValue = enValue.Labbook; NotifyParameterChange(); } }
        public PropertyDataSource DataSource { get { return (dataSource); } private set { dataSource = value; LastChangedValue = enValue.DataSource; NotifyParameterChange(); } }
        public PropertyExperiment Experiment { get { return experiment; } private set { experiment = value; LastChangedValue = enValue.Experiment; NotifyParameterChange(); } }
        public PropertyMEA MEA { get { return (mea); } private set { mea = value; LastChangedValue = enValue.MEA; NotifyParameterChange(); } }
        public PropertyStimulateExtSTG StimulateExtStg { get { return (stimulateExtStg); } private set { stimulateExtStg = value; LastChangedValue = enValue.Stimulate; NotifyParameterChange(); } }
        public PropertyStimulate2100 Stimulate2100 { get { return (stimulate2100); } private set { stimulate2100 = value; LastChangedValue = enValue.Stimulate2100; NotifyParameterChange(); } }
        /// <summary>
        /// Unlike the other section setters, this one records the change without calling
        /// NotifyParameterChange.
        /// </summary>
        public SettingsStimulationTool StimulationTool { get { return (stimulationTool); } private set { stimulationTool = value; LastChangedValue = enValue.StimulationTool; } }
        public PropertyAnalyze Analyze { get { return (analyze); } private set { analyze = value; LastChangedValue = enValue.Analyze; NotifyParameterChange(); } }
        public MapCreatorProperty MapFieldPotential { get { return (mapFieldPotential); } private set { mapFieldPotential = value; LastChangedValue = enValue.MapFieldPotential; NotifyParameterChange(); } }
        public MapCreatorProperty MapPropagation { get { return (mapPropagation); } private set { mapPropagation = value; LastChangedValue = enValue.MapPropagation; NotifyParameterChange(); } }
        public Movie.PropertyMovieRecorder MovieFieldPotential { get { return (movieFieldPotential); } private set { movieFieldPotential = value; LastChangedValue = enValue.MovieFieldPotential; NotifyParameterChange(); } }
        public Movie.PropertyMovieRecorder MoviePropagation { get { return (moviePropagation); } private set { moviePropagation = value; LastChangedValue = enValue.MoviePropagation; NotifyParameterChange(); } }
        /// <summary>
        /// Stored in the MEA section. Its setter is public, unlike the section setters.
        /// </summary>
        public string LayoutPath { get { return (MEA.LayoutPath); } set { MEA.LayoutPath = value; LastChangedValue = enValue.LayoutPath; NotifyParameterChange(); } }
    }

    /// <summary>
    /// Container for SettingsMEA.
    /// </summary>
    public class SettingsMEAs : IEnumerable<KeyValuePair<int, SettingsMEA>>
    {
        public delegate void RemoveMEAsEventHandler(object sender);
        public delegate void AddMEAEventHandler(object sender, AddMEAEventArgs e);
        public delegate void SelectionEventHandler(object sender, SelectionEventArgs e);

        public event RemoveMEAsEventHandler EvtRemoveMEAs;
        public event AddMEAEventHandler EvtAddMEA;
        public event SelectionEventHandler EvtSelection;

        /// <summary>
        /// Event args for MEA addition.
        /// </summary>
        public class AddMEAEventArgs : EventArgs
        {
            public int MEAID { get; }

            public AddMEAEventArgs(int meaID)
            {
                this.MEAID = meaID;
            }
        }

        /// <summary>
        /// Event args for MEA selection.
        /// </summary>
        public class SelectionEventArgs : EventArgs
        {
            public int MEAID { get; }
            public bool Selected { get; }

            public SelectionEventArgs(int meaID, bool selected)
            {
                this.MEAID = meaID;
                this.Selected = selected;
            }
        }

        // Part of the .cardiosettings XML file that contains that information.
        private const string name = "MEAs";

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public System.Collections.Generic.IEnumerator<KeyValuePair<int, SettingsMEA>> GetEnumerator()
        {
            // Enumerates the dictionary directly, so adding or removing MEAs during enumeration
            // throws.
            return ((System.Collections.Generic.IEnumerable<KeyValuePair<int, SettingsMEA>>)meas).GetEnumerator();
        }

        private Dictionary<int, SettingsMEA> meas = new Dictionary<int, SettingsMEA>();
        /// <summary>
        /// Copied into each MEA when SetMEA or ReadFromTemplate creates it. Later changes do not
        /// reach existing MEAs.
        /// </summary>
        public string LayoutPath { get; set; }
        /// <summary>
        /// Returns a copy of the keys in dictionary enumeration order, so changes to the array do
        /// not affect the container.
        /// </summary>
        public int[] MEAIDs
        {
            get
            {
                int[] ids = new int[meas.Count];
                meas.Keys.CopyTo(ids, 0);
                return ids;
            }
        }

        /// <summary>
        /// An unknown ID yields null. The setter adds or replaces an entry without raising
        /// EvtAddMEA.
        /// </summary>
        public SettingsMEA this[int meaID]
        {
            get
            {
                if (meas.ContainsKey(meaID))
                    return meas[meaID];
                else
                    return null;

            }
            set
            {
                meas[meaID] = value;
            }
        }

        public void RemoveMEAs()
        {
            // The event fires before clearing, so handlers can still see the MEAs being removed.
            EvtRemoveMEAs?.Invoke(this);

            meas.Clear();
        }

        /// <summary>
        /// For a known ID, this only reapplies the default layout and raises no event. A new ID
        /// gets a fresh SettingsMEA: global analysis and lab book are copied by value, the other
        /// generic sections are shared by reference, and EvtAddMEA is raised. settings must not be
        /// null for a new ID.
        /// </summary>
        public void SetMEA(int meaID, string meaName, enLayout defaultLayout, Settings settings)
        {
            if (meas.ContainsKey(meaID))
            {
                meas[meaID].MEA.SetLayout(defaultLayout, true);
                return;
            }

            meas.Add(meaID, new SettingsMEA());
            meas[meaID].MEA.MEAID = meaID;
            meas[meaID].MEA.Name = meaName;
            meas[meaID].MEA.LayoutPath = LayoutPath;
            meas[meaID].MEA.SetLayout(defaultLayout, true);
            meas[meaID].MEA.Selected = true;

            meas[meaID].Analyze.DeepCopy(settings.GlobalAnalyze, false);
            meas[meaID].LabBook.DeepCopy(settings.GlobalLabBook, false);
            meas[meaID].SetReferencesFromGenericSettings(settings);

            // The grid size is read after SetLayout, so the maps match the applied layout.
            int gridColumns = meas[meaID].MEA.GridColumns;
            int gridRows = meas[meaID].MEA.GridRows;

            meas[meaID].MapFieldPotential.Reset(gridColumns, gridRows);
            meas[meaID].MapPropagation.Reset(gridColumns, gridRows);
            meas[meaID].MapPropagation.DisplayMinMaxMarkerOptionInSettingsDialog = true;

            EvtAddMEA?.Invoke(this, new AddMEAEventArgs(meaID));
        }

        public void Select(int meaID, bool select)
        {
            // Unknown IDs are ignored and raise no event.
            if (Exist(meaID))
            {
                meas[meaID].MEA.Selected = select;
                EvtSelection?.Invoke(this, new SelectionEventArgs(meaID, select));
            }
        }

        public bool Exist(int meaID)
        {
            return meas.ContainsKey(meaID);
        }

        public void WriteToTemplate(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            // ReadFromTemplate reads exactly Count "MEA" elements back.
            writer.WriteAttributeString("Count", meas.Count.ToString());

            foreach (KeyValuePair<int, SettingsMEA> pair in meas)
            {
                pair.Value.WriteToTemplate(writer);
            }

            writer.WriteEndElement();
        }

        public void ReadFromTemplate(XmlReader reader, Settings genericSettings)
        {
            reader.Read(); // read until next node
            reader.IsStartElement();
            if (name != reader.Name)
                throw new FieldAccessException("Cannot read MEAs info from settings file.");

            // Existing MEAs are dropped and EvtRemoveMEAs is raised before the template is parsed.
            RemoveMEAs();
            // A missing Count attribute makes int.Parse throw.
            int count = int.Parse(reader.GetAttribute("Count"));
            for (int i = 0; i < count; i++)
            {
                SettingsMEA mea = new SettingsMEA();
                // The container's layout path is applied before the template is read.
                mea.LayoutPath = this.LayoutPath;
                mea.ReadFromTemplate(reader);
                mea.SetReferencesFromGenericSettings(genericSettings);
                // Keyed by the MEA ID read from the template. A duplicate ID makes Dictionary.Add
                // throw.
                meas.Add(mea.MEA.MEAID, mea);
                EvtAddMEA?.Invoke(this, new AddMEAEventArgs(mea.MEA.MEAID));
            }
        }
    }
}
