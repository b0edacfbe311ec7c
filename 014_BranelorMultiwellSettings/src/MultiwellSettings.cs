/*
 * Holds the settings of one multiwell experiment and serializes them as one MultiwellSettings XML
 * element. Write emits the root attributes, an optional experiment log, the experiment definition,
 * the ExperimentSetup block and the application block. Read consumes them in that order, with a
 * LoadConfiguration deciding which sections replace current values and which are skipped. Virtual
 * section hooks let subclasses change single parts, and static helpers open a file on their own
 * reader to peek at single values.
 */
using System;
using System.Xml;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Tools;
using GalmeNex;


namespace Branelor.Multiwell.Settings {
	public class MultiwellSettings {
		/// <summary>
		/// Written as the Version attribute, and Read branches on the stored value: 1 uses short
		/// plate names, 3 and up carry PlateRegion, 4 and up an ExperimentDefinition, and 5 and up
		/// liquid handling.
		/// </summary>
		private const Int32 writeVersion = 6;
		private const string name     = "MultiwellSettings";

		public readonly enApplication Application;

		public enum enApplication {
			Undefined,
			Cardio,
			Neuro
		};

		/// <summary>
		/// Last layout that was not Undefined, taken when a plate is assigned or raises its reset,
		/// so Write can still put out a defined layout while the current plate is undefined.
		/// </summary>
		private InfoPlate.enPlateLayout lastKnownPlateLayout;
		private InfoPlate plate;
		public InfoPlate Plate {
			get { return plate; }
			// The value is dereferenced, so it must not be null; the handler moves from the old
			// plate to the new one so only the current plate updates lastKnownPlateLayout.
			set {
				if (plate != null) {
					plate.EvtReset -= OnPlateReset;
				}

				plate = value;
				plate.EvtReset += OnPlateReset;

				if (plate.PlateLayout != InfoPlate.enPlateLayout.Undefined) {
					lastKnownPlateLayout = plate.PlateLayout;
				}
			}
		}

		public PlateSupportInfo         PlateSupportInfo        { get; set; }
		public ExperimentSettings		ExperimentSettings		{ get; set; }
		public LabBook					LabBook					{ get; set; }
		public RecorderSettings         RecorderSettings		{ get; set; }
		public ApplicationSettings      ApplicationSettings		{ get; set; }

		public DataSourceSettings       DataSourceSettings       { get; set; }
		public Displays.TemperatureControlDisplaySettings TemperatureControlDisplaySettings { get; set; }

		public ExperimentLog			ExperimentLog			{ get; set; }
		public ExperimentDefinitionSettings ExperimentDefinition { get; set; }

		public PipetAutomationSettings	PipetAutomation			{ get; set; }

		public class PlateInfo {
			public PlateInfo(InfoPlate.enPlateLayout plateLayout, int plateRegion) {
				PlateLayout = plateLayout;
				PlateRegion = plateRegion;
			}

			public Int32 PlateRegion { get; set; }
			public InfoPlate.enPlateLayout PlateLayout { get; set; }
		};

		/// <summary>
		/// Only Cardio and Neuro create ApplicationSettings; with Undefined it stays null, although
		/// the application write and read hooks dereference it. PlateSupportInfo and
		/// PipetAutomation stay null until assigned.
		/// </summary>
		public MultiwellSettings(enApplication application, bool isAnalyzer) {
			Application = application;

			// Select application.
			switch (Application) {
				case enApplication.Cardio:	ApplicationSettings = new CardioSettings(isAnalyzer);	break;
				case enApplication.Neuro:	ApplicationSettings = new NeuroSettings(isAnalyzer);	break;
			}
			Plate = new InfoPlate();
			ExperimentSettings = new ExperimentSettings();
			LabBook = new LabBook();
			RecorderSettings = new RecorderSettings();
			DataSourceSettings = new DataSourceSettings();
			TemperatureControlDisplaySettings = new Displays.TemperatureControlDisplaySettings();
			ExperimentLog = new ExperimentLog();
			ExperimentDefinition = new ExperimentDefinitionSettings { Application = application };
		}

		private void OnPlateReset(object sender, EventArgs e) {
			if (plate.PlateLayout != InfoPlate.enPlateLayout.Undefined) {
				lastKnownPlateLayout = plate.PlateLayout;
			}
		}

		/// <summary>
		/// The experiment log precedes ExperimentDefinition; Read copes with that because
		/// ReadExperimentDefinition scans forward to that element.
		/// </summary>
		public void Write(XmlWriter writer, bool writeExperimentLog, int plateRegion, bool writeDisplaySettings = true) {
			writer.WriteStartElement(name);
			writer.WriteAttributeString("Version", writeVersion.ToString());
			writer.WriteAttributeString("Application", Application.ToString());
			// Example: a plate reset to Undefined after holding Plate_96W700_100GMA still writes
			// Plate_96W700_100GMA here.
			if (Plate.PlateLayout != InfoPlate.enPlateLayout.Undefined) {
				writer.WriteAttributeString("Plate", Plate.PlateLayout.ToString());
			} else {
				writer.WriteAttributeString("Plate", lastKnownPlateLayout.ToString());
			}

			if(PlateSupportInfo != null)
			{
				if(PlateSupportInfo?.PlateType != -1)
				{
					writer.WriteAttributeString("Adapter", PlateSupportInfo.Incub8Adapter.ToString());
					writer.WriteAttributeString("PlateCode", PlateSupportInfo.PlateType.ToString());
				}
			}

			writer.WriteAttributeString("PlateRegion", plateRegion.ToString());
			if (writeExperimentLog) {
				ExperimentLog.Write(writer);
			}
			writer.WriteStartElement("ExperimentDefinition");
			ExperimentDefinition.Write(writer);
			writer.WriteEndElement();

			WriteFileIOSettings(writer);

			WriteRawDataSettings(writer);
			WriteApplicationSettings(writer, writeDisplaySettings);

			writer.WriteEndElement();
		}

		protected virtual void WriteFileIOSettings(XmlWriter writer) {
			writer.WriteStartElement("ExperimentSetup");
			ExperimentSettings.Write(writer);
			LabBook.Write(writer);
			RecorderSettings.Write(writer);
			DataSourceSettings.Write(writer);
			TemperatureControlDisplaySettings.Write(writer);

			// Without pipetting settings an empty PipetAutomationSettings element is still
			// written, so the section keeps the child sequence that ReadFileIOSettings walks
			// through.
			if (PipetAutomation != null) {
				PipetAutomation.Write(writer);
			} else {
				writer.WriteStartElement("PipetAutomationSettings");
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		protected virtual void WriteRawDataSettings(XmlWriter writer) { }
		protected virtual void WriteApplicationSettings(XmlWriter writer, bool writeDisplaySettings) {
			ApplicationSettings.Write(writer, writeDisplaySettings);
		}
		protected virtual void WriteCodeScannerSettings(XmlWriter writer) { }

		public static Int32 ReadWellCountFromFile(string fileName) {
			InfoPlate dummyPlate = new InfoPlate();
			dummyPlate.Initialize(ReadPlateLayoutFromFile(fileName));
			return dummyPlate.WellCount;
		}

		/// <summary>
		/// Stops at the first element named MultiwellSettings and decodes its Plate attribute the
		/// same way Read does; version 1 stores short names such as Plate24, later versions the
		/// enum name, which Enum.Parse rejects with an exception when unknown.
		/// </summary>
		public static InfoPlate.enPlateLayout ReadPlateLayoutFromFile(string fileName) {
			InfoPlate.enPlateLayout retVal = InfoPlate.enPlateLayout.Undefined;
			using (XmlReader xmlReader = XmlReader.Create(fileName)) {
				while (xmlReader.Read()) {
					// IsStartElement moves the reader past whitespace and other non-content nodes
					// before the name check; its result is not needed.
					xmlReader.IsStartElement();

					if (name == xmlReader.Name) {
						int version = int.Parse(xmlReader.GetAttribute("Version"));
						string plateAttribute = xmlReader.GetAttribute("Plate");
						if (version == 1) {
							switch (plateAttribute) {
								case "Plate24": retVal = InfoPlate.enPlateLayout.Plate_24W300_30GMA; break;
								case "Plate72": retVal = InfoPlate.enPlateLayout.Plate_72W500_100FMA; break;
								case "Plate96": retVal = InfoPlate.enPlateLayout.Plate_96W700_100GMA; break;
								default: retVal = InfoPlate.enPlateLayout.Undefined; break;
							}
						} else {
							retVal = (InfoPlate.enPlateLayout)Enum.Parse(typeof(InfoPlate.enPlateLayout), plateAttribute);
						}

						break;
					}
				}

				if (retVal == InfoPlate.enPlateLayout.Undefined) {
					throw new NotSupportedException("Cannot read MultiwellSettings from settings file.");
				}
			}

			return retVal;
		}

		public static enApplication ReadApplicationFromFile(string fileName) {
			enApplication retVal = enApplication.Undefined;
			using (XmlReader xmlReader = XmlReader.Create(fileName)) {
				while (xmlReader.Read()) {

					xmlReader.IsStartElement();
					if (name == xmlReader.Name) {
						retVal = (enApplication)Enum.Parse(typeof(enApplication), xmlReader.GetAttribute("Application"));

						break;
					}
				}

				if (retVal == enApplication.Undefined) {
					throw new System.FieldAccessException("Cannot read MultiwellSettings from settings file.");
				}
			}

			return retVal;
		}

		/// <summary>
		/// Takes the first DataSourceSettings start element anywhere in the file and parses the
		/// text of its SelectedDataSource descendant; a parsed Undefined, or no such element,
		/// raises FieldAccessException.
		/// </summary>
		public static DataSourceSettings.enDataSource ReadSelectedDataSourceFromFile(string fileName) {
			DataSourceSettings.enDataSource retVal = DataSourceSettings.enDataSource.Undefined;
			using (XmlReader xmlReader = XmlReader.Create(fileName)) {
				while (xmlReader.Read()) {
					xmlReader.IsStartElement();
					if ((xmlReader.IsStartElement() == true) && (xmlReader.Name == "DataSourceSettings")) {
						xmlReader.ReadToDescendant("SelectedDataSource");
						string selectedDataSource = xmlReader.ReadElementContentAsString();
						retVal = (DataSourceSettings.enDataSource)Enum.Parse(typeof(DataSourceSettings.enDataSource), selectedDataSource);
						break;
					}
				}

				if (retVal == DataSourceSettings.enDataSource.Undefined) {
					throw new System.FieldAccessException("Cannot read MultiwellSettings from settings file.");
				}
			}

			return retVal;
		}

		/// <summary>
		/// The reader must sit just before the MultiwellSettings element; Read moves onto it and
		/// throws when another element is found. The section readers then run in file order, each
		/// leaving the reader where the next one starts.
		/// </summary>
		public PlateInfo Read(XmlReader reader, LoadConfiguration config, bool overwriteLabbookSerialNumbers = true) {
			reader.Read();
			reader.IsStartElement();
			Int32 version;
			InfoPlate.enPlateLayout plate;
			Int32 plateRegion = 0;

			if (name == reader.Name) {
				version = int.Parse(reader.GetAttribute("Version"));
				string plateAttr = reader.GetAttribute("Plate");

				if (config.Plate == false) {
					plate = this.Plate.PlateLayout;
				} else {
					if (version == 1) {
						switch (plateAttr) {
							case "Plate24": plate = InfoPlate.enPlateLayout.Plate_24W300_30GMA; break;
							case "Plate72": plate = InfoPlate.enPlateLayout.Plate_72W500_100FMA; break;
							case "Plate96": plate = InfoPlate.enPlateLayout.Plate_96W700_100GMA; break;
							default: plate = InfoPlate.enPlateLayout.Undefined; break;
						}
					} else {
						plate = (InfoPlate.enPlateLayout)Enum.Parse(typeof(InfoPlate.enPlateLayout), plateAttr);
					}
				}

				if (version > 2) {
					plateRegion = int.Parse(reader.GetAttribute("PlateRegion"));
				}

				// Files older than version 5 carry no pipetting settings, so liquid handling is
				// turned off in config before ReadFileIOSettings sees it.
				if (version < 5) {
					config.LiquidHandling = false;
				}
			} else {
				throw new FieldAccessException("Cannot read MultiwellSettings from settings file.");
			}

			ReadExperimentDefinition(reader, config, version);
			ReadFileIOSettings(reader, config, plate, version, overwriteLabbookSerialNumbers);
			ReadRawDataSettings(reader, config);
			ReadApplicationSettings(reader, config, plate);

			return new PlateInfo(plate, plateRegion);
		}

		/// <summary>
		/// Handles the children in the order WriteFileIOSettings writes them. Each is read when
		/// config asks for it and otherwise skipped only if it is the next element, so files
		/// lacking a section still load.
		/// </summary>
		protected virtual void ReadFileIOSettings(XmlReader reader, LoadConfiguration config, InfoPlate.enPlateLayout layout, Int32 version, bool overwriteLabbookSerialNumbers = true) {
			// Search until we arrive at the correct file section.
			while (reader.Read()) {
				if (reader.IsStartElement("ExperimentSetup")) break;
			}

			if (config.Experiment == true) {
				ExperimentSettings.Read(reader);

				// After reading ensure existance of Unassigned compound collection
				InfoPlate dummy = new InfoPlate();
				dummy.Initialize(layout);
				CompoundCollectionConfigurator businessLogic = new CompoundCollectionConfigurator(ExperimentSettings);
				businessLogic.AddUnassignedCompoundIfNecessary(dummy, "No Compound", "Dose");
			} else {
				reader.ReadToFollowing("ExperimentSettings");
				reader.Skip();
			}

			if (config.LabBook == true) {
				LabBook.Read(reader, overwriteLabbookSerialNumbers);
			} else if (IsNextField(LabBook.Name, reader)) {
				reader.Skip();
			}

			if (config.Recorder == true) {
				RecorderSettings.Read(reader);
			} else if (IsNextField(RecorderSettings.Name, reader)) {
				reader.Skip();
			}

			if (config.DataSource == true) {
				DataSourceSettings.Read(reader, config.DeviceInfo);
			} else if (IsNextField("DataSourceSettings", reader)) {
				reader.Skip();
			}

			if (config.Displays == true) {
				TemperatureControlDisplaySettings.Read(reader);
			} else if (IsNextField("TemperatureControlDisplaySettings", reader)) {
				reader.Skip();
			}

			if (config.LiquidHandling == true) {
				// Pipetting settings are read only for robot pipetting; otherwise PipetAutomation
				// is cleared and the element is left to the skip loop below.
				if (ExperimentDefinition.Pipetting == ExperimentDefinitionSettings.enPipetting.Robot) {
					PipetAutomation = new PipetAutomationSettings();
					PipetAutomation.Read(reader);
				} else {
					// If chip added in robotic config and then restart in manual mode exclude robotic sevtings.
					PipetAutomation = null;
				}
			} else if (IsNextField("PipetAutomationSettings", reader)) {
				reader.Skip();
			}

			//skip all remaining elements until the end
			if (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == "ExperimentSetup")) {
				while (reader.Read()) {
					if (reader.Name == "ExperimentSetup") {
						reader.ReadEndElement();
						return;
					}
				}
			}
		}

		protected virtual void ReadRawDataSettings(XmlReader reader, LoadConfiguration config) { }
		protected virtual void ReadApplicationSettings(XmlReader reader, LoadConfiguration config, InfoPlate.enPlateLayout layout) {
			ApplicationSettings.Read(reader, config, layout);
		}
		protected virtual void ReadCodeScannerSettings(XmlReader reader, LoadConfiguration config) { }
		/// <summary>
		/// Files before version 4 have no definition, so a new one for this application replaces
		/// the current one. With loading on, the reader moves to the next node named
		/// ExperimentDefinition, passing any experiment log. With loading off, that element is
		/// skipped whole.
		/// </summary>
		private void ReadExperimentDefinition(XmlReader reader, LoadConfiguration config, int version) {
			if (version < 4) {
				ExperimentDefinition = new ExperimentDefinitionSettings { Application = this.Application };
			} else if (config.ExperimentDefinition == true) {
				while (reader.Read()) {
					if (reader.Name == "ExperimentDefinition") {
						ExperimentDefinition.Read(reader);
						return;
					}
				}
			} else {
				reader.ReadToFollowing("ExperimentDefinition");
				reader.Skip();
			}
		}

		// We need to be able to check for presence of element/field of a version lower than this one.
		protected bool IsNextField(string fieldName, XmlReader reader) {
			// Already on the element, it returns true without moving; otherwise it consumes a node
			// and moves to content, so a false result still leaves the reader advanced.
			if (reader.NodeType == XmlNodeType.Element && reader.Name == fieldName) {
				return true;
			} else {
				reader.Read();
				reader.IsStartElement();    // skip whitespace
				return (reader.Name == fieldName);
			}
		}

		/// <summary>
		/// Returns the enum's default value until a defined layout has been seen.
		/// </summary>
		public InfoPlate.enPlateLayout GetLastKnownPlateLayout() {
			return lastKnownPlateLayout;
		}
	}
}
