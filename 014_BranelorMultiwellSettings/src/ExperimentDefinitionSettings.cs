/*
 * Holds the choices that define a MultiWell experiment (experiment type, stimulation, dosing
 * protocol, pipetting, recording, reporting and application) and saves and loads them as XML.
 * WriteToFile wraps Write in an outer "MultiwellPipetSettings" root element, and ReadFromFile
 * positions the reader so that Read can step into that root and find this class's own element. The
 * two availability flags are never written or read; Copy transfers them only on request, and
 * Equals and GetHashCode ignore them. Values that are missing or cannot be parsed keep whatever
 * the object already held, which for a new object means the constructor defaults.
 */
using Branelor.Multiwell.Utilities;
using System;
using System.Xml;

namespace Branelor.Multiwell.Settings
{
    /// <summary>
    /// Settings for the wizards and experiments in MultiWell recorder modes,
    /// such as experiment type, dose-response/drug screening, pipetting, dosing, etc. .
    /// </summary>
    public class ExperimentDefinitionSettings
    {
        /// <summary>
        /// Type of the experiment (e.g. compound testing, cell testing).
        /// </summary>
        public enum enExperiment
        {
            /// <summary>
            /// Members are saved by name with ToString and read back with Enum.TryParse, so
            /// renaming a member makes older files fall back to the current value for that field.
            /// </summary>
            CompoundTesting,
            CellTesting,
            TimeEffectTesting,
            Custom,
            //the following are only temporarily added and only supported in review mode: 
            SimpleRecording,
            LedOnly,
            PipetOnly
        }

        /// <summary>
        /// Type of the stimulation (No-, electrical, and/or Led stimulation).
        /// </summary>
        public enum enStimulation
        {
            None,
            Electrical,
            LED,
            Both
        }

        /// <summary>
        /// Enum.TryParse also accepts numeric text, so "2" in a file reads as None here.
        /// </summary>
        public enum enDosingProtocol
        {
            Cumulative,
            NonCumulative,
            None
        }

        public enum enPipetting
        {
            Manual,
            Robot
        }

        public enum enRecording
        {
            SingleFile,
            MultiFile
        }

        public enum enReporting
        {
            None,
            Pdf
        }

        /// <summary>
        /// Type of the experiment (data analysis is specific to the experiment type).
        /// </summary>
        public enExperiment Experiment { get; set; }

        /// <summary>
        ///  Type of the stimulation (No-, electrical, and/or Led stimulation).
        /// </summary>
        public enStimulation Stimulation { get; set; }

        public enDosingProtocol DosingProtocol { get; set; }

        public enPipetting Pipetting { get; set; }

        public enRecording Recording { get; set; }

        public enReporting Reporting { get; set; }


        public MultiwellSettings.enApplication Application { get; set; }

        /// <summary>
        /// Should be copied from HardwareSettings !
        /// </summary>
        public bool LedStimulationAvailable { get; set; }

        /// <summary>
        /// Should be copied from HardwareSettings !
        /// </summary>
        public bool LiquidHandlerAvailable { get; set; }

        /// <summary>
        /// The same string is the element Write emits and the element Read requires, so changing it
        /// makes existing files throw on read.
        /// </summary>
        const string name = "ExperimentDefinitionSettings";
        /// <summary>
        /// Written as the Version attribute; Read parses it but does not branch on it.
        /// </summary>
        const int writeVersion = 1;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ExperimentDefinitionSettings()
        {
            // These defaults remain in effect for any element a loaded file lacks, leaves empty or
            // holds in an unparsable form.
            Experiment = enExperiment.Custom;
            Stimulation = enStimulation.Both;
            DosingProtocol = enDosingProtocol.Cumulative;
            Pipetting = enPipetting.Manual;
            Recording = enRecording.SingleFile;
            Reporting = enReporting.Pdf;
            Application = MultiwellSettings.enApplication.Undefined;
        }

        /// <summary>
        /// Saves the settings to the default experiment file.
        /// </summary>
        public void WriteToDefaultExperimentFile()
        {
            // The file name is appended by plain string concatenation, so the folder path is used
            // exactly as returned.
            var fileName = DefinedPaths.RoamingFolder();
            fileName += "Experiment.xml";
            WriteToFile(fileName);
        }

        /// <summary>
        /// Save the settings to file.
        /// </summary>
        /// <param name="fileName">Destination path and file name.</param>
        public void WriteToFile(string fileName)
        {
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings()
            {
                Indent = true
            };

            using (XmlWriter xmlWriter = XmlWriter.Create(fileName, xmlWriterSettings))
            {
                xmlWriter.WriteStartDocument();
                // The root name differs from the element written by Write; Read relies on stepping
                // off this root to reach the ExperimentDefinitionSettings element.
                xmlWriter.WriteStartElement("MultiwellPipetSettings");
                Write(xmlWriter);
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
            }
        }

        /// <summary>
        /// Saves the settings to Xml.
        /// </summary>
        /// <param name="writer">Xml output.</param>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            // Version is an attribute on the settings element, so Read can check it before walking
            // the child elements.
            writer.WriteAttributeString("Version", writeVersion.ToString());

            // Enums are stored by name, for example "CellTesting", which Read turns back into the
            // value with Enum.TryParse.
            writer.WriteElementString("Application", Application.ToString());
            writer.WriteElementString("Experiment", Experiment.ToString());
            writer.WriteElementString("Stimulation", Stimulation.ToString());
            writer.WriteElementString("DosingProtocol", DosingProtocol.ToString());
            writer.WriteElementString("Pipetting", Pipetting.ToString());
            writer.WriteElementString("Recording", Recording.ToString());
            writer.WriteElementString("Reporting", Reporting.ToString());

            writer.WriteEndElement();
        }


        /// <summary>
        /// Loads the settings from file.
        /// </summary>
        /// <param name="fileName">Source path and file name.</param>
        public void ReadFromFile(string fileName)
        {
            using (XmlReader reader = XmlReader.Create(fileName))
            {
                // On a new reader this skips the XML declaration and stops on the root element,
                // the position Read expects to start from.
                reader.IsStartElement();
                Read(reader);
            }
        }

        /// <summary>
        /// Loads the settings from Xml.
        /// </summary>
        /// <param name="reader">Xml input.</param>
        public void Read(XmlReader reader)
        {
            // Moves off the parent element; IsStartElement then skips whitespace from the indented
            // output and lands on the next element, which must be this class's element.
            reader.Read();
            reader.IsStartElement();
            if (name == reader.Name)
            {
                // Throws if the Version attribute is missing or not an integer, so such a file is
                // rejected before any field is read.
                int.Parse(reader.GetAttribute("Version")); // read version information
            }
            else
            {
                // Reached when the element after the parent has another name, for example when the
                // reader was already on the settings element rather than on its parent.
                throw new FieldAccessException("Cannot read ExperimentDefinitionSettings from settings file.");
            }

            // Walks every following node until the matching end tag; elements with unknown names
            // are skipped, so extra elements in newer files do no harm.
            while (reader.Read())
            {
                // Stops at this class's own end tag so that a caller sharing the reader can go on
                // with the next sibling.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                {
                    break;
                }
                else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    // ReadString returns the element's text, for example "CellTesting", and moves
                    // the reader past it; empty elements are excluded by the check above.
                    if ("Application" == reader.Name)
                    {
                        MultiwellSettings.enApplication application;
                        // A failed parse leaves Application unchanged instead of throwing, so one
                        // bad value does not abort the rest of the read.
                        if (Enum.TryParse(reader.ReadString(), out application))
                            Application = application;
                    }
                    else if ("Experiment" == reader.Name)
                    {
                        enExperiment experiment;
                        if (Enum.TryParse(reader.ReadString(), out experiment))
                            Experiment = experiment;
                    }
                    else if ("Stimulation" == reader.Name)
                    {
                        enStimulation stimulation;
                        if (Enum.TryParse(reader.ReadString(), out stimulation))
                            Stimulation = stimulation;
                    }
                    else if ("DosingProtocol" == reader.Name)
                    {
                        enDosingProtocol dosingProtocol;
                        if (Enum.TryParse(reader.ReadString(), out dosingProtocol))
                            DosingProtocol = dosingProtocol;
                    }
                    else if ("Pipetting" == reader.Name)
                    {
                        enPipetting pipetting;
                        if (Enum.TryParse(reader.ReadString(), out pipetting))
                            Pipetting = pipetting;
                    }
                    else if ("Recording" == reader.Name)
                    {
                        enRecording recording;
                        if (Enum.TryParse(reader.ReadString(), out recording))
                            Recording = recording;
                    }
                    else if ("Reporting" == reader.Name)
                    {
                        enReporting reporting;
                        if (Enum.TryParse(reader.ReadString(), out reporting))
                            Reporting = reporting;
                    }
                }
            }
        }


        /// <summary>
        /// The availability flags mirror the hardware rather than the experiment, so by default
        /// they are not copied and this object's flags stay as they were.
        /// </summary>
        public void Copy(ExperimentDefinitionSettings source, bool copyAvailableState = false)
        {
            this.Application = source.Application;
            this.Experiment = source.Experiment;
            this.Stimulation = source.Stimulation;
            this.DosingProtocol = source.DosingProtocol;
            this.Pipetting = source.Pipetting;
            this.Recording = source.Recording;
            this.Reporting = source.Reporting;

            if (copyAvailableState)
            {
                LedStimulationAvailable = source.LedStimulationAvailable;
                LiquidHandlerAvailable = source.LiquidHandlerAvailable;
            }
        }

        /// <summary>
        /// Only the seven serialized enum properties take part, so two objects that differ only in
        /// their availability flags compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            ExperimentDefinitionSettings other = obj as ExperimentDefinitionSettings;
            if (other == null)
            {
                return false;
            }

            return (this.Application == other.Application && this.Experiment == other.Experiment
                && this.Stimulation == other.Stimulation && this.DosingProtocol == other.DosingProtocol
                && this.Pipetting == other.Pipetting && this.Recording == other.Recording
                && this.Reporting == other.Reporting);
        }

        /// <summary>
        /// Like Equals, the hash leaves out the two availability flags, so two equal objects whose
        /// flags differ get the same hash, as dictionary and set keys need.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 1523123440;
            // Each step multiplies the running value by the same constant and adds the next
            // property's hash; because the fields enter in sequence, the order of the lines
            // affects the result, though Equals does not depend on it.
            hashCode = hashCode * -1521134295 + Experiment.GetHashCode();
            hashCode = hashCode * -1521134295 + Stimulation.GetHashCode();
            hashCode = hashCode * -1521134295 + DosingProtocol.GetHashCode();
            hashCode = hashCode * -1521134295 + Pipetting.GetHashCode();
            hashCode = hashCode * -1521134295 + Recording.GetHashCode();
            hashCode = hashCode * -1521134295 + Reporting.GetHashCode();
            hashCode = hashCode * -1521134295 + Application.GetHashCode();
            return hashCode;
        }
    }
}
