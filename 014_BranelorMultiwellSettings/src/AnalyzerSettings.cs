/*
 * Holds one experiment's analyzer settings: experiment identity, wells, raw data source, per-dose
 * file names and trigger settings. It writes them as an "Experiment" XML element that wraps the
 * base class settings in a "Settings" child. Read picks a reader by the stored version: files
 * below version 6 go through ReadPreV6, which reads one name string per file kind, and newer files
 * go through ReadInternal, which reads one FileNameInfo entry per dose. Both readers pass the
 * "Settings" child to the base Read first and only then fill FileNameInfos, because the dose
 * labels come from ExperimentSettings compounds loaded by that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.Settings.RawData;

namespace Branelor.Multiwell.Settings
{
	public class AnalyzerSettings : MultiwellSettings
	{
		/// <summary>
		/// Written as the Version attribute; Read treats stored versions below 4 as having no raw
		/// data settings, below 5 as having no triggered analysis, and below 6 as using the older
		/// file-name layout.
		/// </summary>
		private const int writeVersion = 6;

		private const string name = "Experiment";

        private ExperimentIdentifier experimentID;

		public enum enDataSource
		{
			Multiwell,
			Cardio2D
		}


		#region Fields and Properties
		public AnalyzerSettingsFileInfo FileNameInfos { get; }
		public int CutoutRecordingID { get; set; }

        public List<WellIdentifier> Wells { get; set; }

        public ExperimentIdentifier ExperimentID
        {
            get
            {
                return experimentID;
            }
            // Each assignment pushes the new experiment Guid into RawDataSettings and
            // ApplicationSettings when they exist, so those stay tied to the current experiment;
            // Write dereferences ExperimentID, so it must be set before writing.
            set
            {
                experimentID = value;
                RawDataSettings?.SetExperimentGuid(experimentID.ExperimentGuid);
                ApplicationSettings?.SetExperimentGuid(experimentID.ExperimentGuid);
            }
        }
		public RawDataSettings RawDataSettings { get; set; }
		public enDataSource RawDataSource { get; set; }

		/// <summary>
		/// Filled by the constructor with one empty list for every trigger source except Disabled,
		/// so lookups for any real source find a key.
		/// </summary>
		public Dictionary<enAnalysisTriggerSource, List<long>> TriggerTimeStamps { get; }

		public enAnalysisTriggerSource TriggeredAnalysis { get; set; }


		#endregion Fields and Properties
		#region Methods

		public AnalyzerSettings(enApplication application)
			: base(application, true)
		{
			Wells = new List<WellIdentifier>();
			CutoutRecordingID = 0;
			RawDataSettings = new RawDataSettings();
			RawDataSource = enDataSource.Multiwell;
			TriggerTimeStamps = new Dictionary<enAnalysisTriggerSource, List<long>>();
			// Disabled is left out on purpose, so that TriggerTimeStamps never holds a key for it.
			foreach (enAnalysisTriggerSource source in Enum.GetValues(typeof (enAnalysisTriggerSource)))
			{
				if (source != enAnalysisTriggerSource.Disabled)
				{
                    TriggerTimeStamps.Add(source, new List<long>());
				}
			}
			TriggeredAnalysis = enAnalysisTriggerSource.Disabled;

            FileNameInfos = new AnalyzerSettingsFileInfo();
		}

		/// <summary>
		/// In SingleFile recording, only the first result, cutout and raw data names are written
		/// under one entry with Dose "All", so FileNameInfos must hold at least one of each.
		/// Otherwise one FileNameInfo is written per dose, and Count gives the number of entries
		/// that ReadInternal loops over.
		/// </summary>
		public void Write(XmlWriter writer, bool writeDisplaySettings = true)
		{
			writer.WriteStartElement(name);
			writer.WriteAttributeString("Version", writeVersion.ToString());
            writer.WriteAttributeString("Guid", ExperimentID.ExperimentGuid.ToString());
            writer.WriteAttributeString("ID", ExperimentID.ID.ToString());
			writer.WriteAttributeString("PlateRegion", ExperimentID.PlateRegion.ToString());
			writer.WriteAttributeString("Application", Application.ToString());
			writer.WriteStartElement("FileNames");
			writer.WriteAttributeString("RecordingType", ExperimentDefinition.Recording.ToString());
            if (ExperimentDefinition.Recording == ExperimentDefinitionSettings.enRecording.SingleFile)
            {
                writer.WriteAttributeString("Count", "1");
				writer.WriteStartElement("FileNameInfo");
				writer.WriteAttributeString("Dose", "All");
				writer.WriteElementString("ResultFileName", FileNameInfos.GetResultFileNames().First());
				writer.WriteElementString("CutoutFileName", FileNameInfos.GetCutoutFileNames().First());
				writer.WriteElementString("RawDataFileName", FileNameInfos.GetRawDataFileNames().First());
				writer.WriteEndElement();
			}
			else
			{
                writer.WriteAttributeString("Count", FileNameInfos.Doses.Count.ToString());
				foreach (string dose in FileNameInfos.Doses)
				{
					writer.WriteStartElement("FileNameInfo");
					writer.WriteAttributeString("Dose", dose);
					writer.WriteElementString("ResultFileName", FileNameInfos.GetResultFileName(dose));
					writer.WriteElementString("CutoutFileName", FileNameInfos.GetCutoutFileName(dose));
					writer.WriteElementString("RawDataFileName", FileNameInfos.GetRawDataFileName(dose));
					writer.WriteEndElement();
				}
			}
			writer.WriteEndElement();

			writer.WriteElementString("RawDataSource", RawDataSource.ToString());
			writer.WriteElementString("CutoutRecordingID", CutoutRecordingID.ToString());
			writer.WriteElementString("TriggeredAnalysis", TriggeredAnalysis.ToString());

			writer.WriteStartElement("Settings");
			// Writes the base settings for this experiment's plate region; writeDisplaySettings is
			// passed through unchanged.
			Write(writer, true, ExperimentID.PlateRegion, writeDisplaySettings);
			writer.WriteEndElement();

			writer.WriteEndElement();
		}

		protected override void WriteRawDataSettings(XmlWriter writer)
		{
			RawDataSettings.Write(writer);
		}

		/// <summary>
		/// Expects the reader to be on the "Experiment" element; otherwise it reads nothing and
		/// returns a PlateInfo with an Undefined layout and region 0.
		/// </summary>
		public PlateInfo Read(XmlReader reader, LoadConfiguration config)
		{
            PlateInfo plateInfo = new PlateInfo(GalmeNex.InfoPlate.enPlateLayout.Undefined, 0);
            if (name == reader.Name)
			{
				int version;
                // A missing or unparsable Version leaves version at 0, so such a file is read as
                // the oldest format: raw data is off, the trigger is Disabled, and the pre-6
                // reader runs.
                if (!int.TryParse(reader.GetAttribute("Version"), out version) || version < 4)
				{
					// Clearing RawData here makes ReadRawDataSettings skip the raw data section
					// during the base Read that follows.
					config.RawData = false;
				}

				if (version < 5)
				{
					TriggeredAnalysis = enAnalysisTriggerSource.Disabled;
				}

                if (version < 6)
                {
                    plateInfo = ReadPreV6(reader, config);
                }
                else
                {
                    plateInfo = ReadInternal(reader, config);
                }
            }

            return plateInfo;
		}

        /// <summary>
        /// Reads elements until the closing "Experiment" tag. In this layout the result name is
        /// stored under "FileName", and each file kind is a single string rather than a per-dose
        /// list.
        /// </summary>
        private PlateInfo ReadPreV6(XmlReader reader, LoadConfiguration config)
        {
            PlateInfo plateInfo = new PlateInfo(GalmeNex.InfoPlate.enPlateLayout.Undefined, 0);
            string resultFileNames = string.Empty;
            string rawDataFileNames = string.Empty;
            string cutoutFileNames = string.Empty;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("FileName" == reader.Name)
                    {
                        resultFileNames = reader.ReadString();
                    }
                    else if ("CutoutFileName" == reader.Name)
                    {
                        cutoutFileNames = reader.ReadString();
                    }
                    else if ("RawDataFileName" == reader.Name)
                    {
                        rawDataFileNames = reader.ReadString();
                    }
                    else if ("RawDataSource" == reader.Name)
                    {
                        RawDataSource = (enDataSource)Enum.Parse(typeof(enDataSource), reader.ReadString());
                    }
                    else if ("CutoutRecordingID" == reader.Name)
                    {
                        CutoutRecordingID = int.Parse(reader.ReadString());
                    }
                    else if ("TriggeredAnalysis" == reader.Name)
                    {
                        TriggeredAnalysis = (enAnalysisTriggerSource)Enum.Parse(typeof(enAnalysisTriggerSource), reader.ReadString());
                    }

                    else if ("Settings" == reader.Name)
                    {
                        plateInfo = Read(reader, config, true);
                    }
                }
            }
            // Needs at least one compound, which is loaded from the "Settings" child read above,
            // and uses its dilution labels as the doses.
            FileNameInfos.Initialize(resultFileNames, ExperimentSettings.Compounds[0].DilutionSeries.GetLabels());
            FileNameInfos.SetCutoutFileNames(cutoutFileNames);
            FileNameInfos.SetRawDataFileNames(rawDataFileNames);

            return plateInfo;
        }
        /// <summary>
        /// Reads the version 6 layout. File names are collected into dictionaries keyed by dose,
        /// and the dose order is kept in a list; FileNameInfos is built only after the loop, once
        /// the base settings and their compounds are loaded.
        /// </summary>
        private PlateInfo ReadInternal(XmlReader reader, LoadConfiguration config)
        {
            PlateInfo plateInfo = new PlateInfo(GalmeNex.InfoPlate.enPlateLayout.Undefined, 0);
            ExperimentDefinitionSettings.enRecording recordingType = ExperimentDefinitionSettings.enRecording.SingleFile;
            Dictionary<string, string> resultFileNames = new Dictionary<string, string>();
            Dictionary<string, string> rawDataFileNames = new Dictionary<string, string>();
            Dictionary<string, string> cutoutFileNames = new Dictionary<string, string>();
            List<string> doses = new List<string>();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("FileNames" == reader.Name)
                    {
                        recordingType = (ExperimentDefinitionSettings.enRecording)Enum.Parse(typeof(ExperimentDefinitionSettings.enRecording), reader.GetAttribute("RecordingType"));
                        // Count is the number of FileNameInfo entries written by Write; a missing
                        // Count attribute makes int.Parse throw.
                        int count = int.Parse(reader.GetAttribute("Count"));
                        for (int i = 0; i < count; i++)
                        {
                            // Each step moves to the next FileNameInfo element, past the end tags
                            // of the previous entry.
                            reader.ReadToFollowing("FileNameInfo");
                            // Moves the reader past whitespace to the element it stopped on, so
                            // the name check below sees the FileNameInfo tag.
                            reader.IsStartElement();
                            if (reader.Name != "FileNameInfo")
                            {
                                throw new System.FieldAccessException("Can't read FileNameInfo from file");
                            }
                            string dose = reader.GetAttribute("Dose");

                            // If a dose appears twice, the list keeps both copies but each
                            // dictionary keeps only the later name.
                            doses.Add(dose);
                            reader.ReadToFollowing("ResultFileName");
                            resultFileNames[dose] = reader.ReadString();
                            reader.ReadToFollowing("CutoutFileName");
                            cutoutFileNames[dose] = reader.ReadString();
                            reader.ReadToFollowing("RawDataFileName");
                            rawDataFileNames[dose] = reader.ReadString();
                        }
                    }
                    else if ("RawDataSource" == reader.Name)
                    {
                        RawDataSource = (enDataSource)Enum.Parse(typeof(enDataSource), reader.ReadString());
                    }
                    else if ("CutoutRecordingID" == reader.Name)
                    {
                        CutoutRecordingID = int.Parse(reader.ReadString());
                    }
                    else if ("TriggeredAnalysis" == reader.Name)
                    {
                        TriggeredAnalysis = (enAnalysisTriggerSource)Enum.Parse(typeof(enAnalysisTriggerSource), reader.ReadString());
                    }
                    else if ("Settings" == reader.Name)
                    {
                        plateInfo = Read(reader, config, true);
                    }
                }
            }
            // For SingleFile recordings the stored dose "All" is replaced by the first compound's
            // dilution labels, and the single set of names is spread over those doses. When no
            // entries were stored, only the doses are initialised.
            if (recordingType == ExperimentDefinitionSettings.enRecording.SingleFile)
            {
                if (ExperimentSettings.Compounds.Count > 0)
                {
                    doses.Clear();
                    doses.AddRange(ExperimentSettings.Compounds[0].DilutionSeries.GetLabels());
                }
                if (resultFileNames.Count == 0)
                {
                    FileNameInfos.Initialize(doses);
                }
                else
                {
                    FileNameInfos.Initialize(resultFileNames.Values.First(), doses);
                    FileNameInfos.SetCutoutFileNames(cutoutFileNames.Values.First());
                    FileNameInfos.SetRawDataFileNames(rawDataFileNames.Values.First());
                }
            }
            else
            {
                // For per-dose recordings the experiment name comes from the first dose's result
                // file. For example, "Exp1_10uM.h5" with dose "10uM" gives "Exp1_10uM"; it ends
                // with "_10uM", so 9 - 1 - 4 = 4 characters are kept, giving "Exp1". At least one
                // dose entry is required.
                FileNameInfos.Initialize(doses);
                string baseFileName = System.IO.Path.GetFileNameWithoutExtension(resultFileNames[doses[0]]);
                if (baseFileName.EndsWith("_" + doses[0]))
                {
                    baseFileName = baseFileName.Substring(0, baseFileName.Length - 1 - doses[0].Length);
                }
                FileNameInfos.ExperimentName = baseFileName;
                foreach (string dose in doses)
                {
                    FileNameInfos.SetResultFileName(resultFileNames[dose], dose);
                    FileNameInfos.SetRawDataFileName(rawDataFileNames[dose], dose);
                    FileNameInfos.SetCutoutFileName(cutoutFileNames[dose], dose);
                }
            }
            return plateInfo;
        }

        /// <summary>
        /// Advances to "ExperimentSetup", then handles its sections in a fixed order: experiment
        /// settings, lab book, code scanner (version 6 and later only), recorder, data source and
        /// temperature-control display settings. Each section is read when its config flag is set;
        /// otherwise it is skipped, but only if it is the next element.
        /// </summary>
        protected override void ReadFileIOSettings(XmlReader reader, LoadConfiguration config, GalmeNex.InfoPlate.enPlateLayout layout, int version, bool overwriteLabbookSerialNumbers = true)
		{
			while (reader.Read())
			{
				if (reader.IsStartElement("ExperimentSetup"))
				{
					break;
				}
			}
			if (config.Experiment)
			{
				ExperimentSettings.Read(reader);
			}
			else
			{
				reader.ReadToFollowing("ExperimentSettings");
				reader.Skip();
			}

			if (config.LabBook)
			{
				LabBook.Read(reader, overwriteLabbookSerialNumbers);
			}
			else
			{
                if (IsNextField(LabBook.Name, reader))
				{
					reader.Skip();
				}
            }

            if (version >= 6)
            {
                ReadCodeScannerSettings(reader, config);
            }

			if (config.Recorder)
			{
				RecorderSettings.Read(reader);
			}
			else
			{
                if (IsNextField(RecorderSettings.Name, reader))
				{
					reader.Skip();
				}
			}
			if (config.DataSource)
			{
				DataSourceSettings.Read(reader, false);
			}
			else
			{
                if (IsNextField("DataSourceSettings", reader))
				{
					reader.Skip();
				}
			}
			if (config.Displays)
			{
				TemperatureControlDisplaySettings.Read(reader);
			}
			else
			{
                if (IsNextField("TemperatureControlDisplaySettings", reader))
				{
					reader.Skip();
                }
            }

            // Reads ahead to the closing "ExperimentSetup" tag and consumes it, so the caller
            // continues after this section whatever was read or skipped.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != "ExperimentSetup")
            {
                if (!reader.Read())
                    break;

                if (reader.Name == "ExperimentSetup")
                {
                    reader.ReadEndElement();
                    break;
                }
            }
		}

		/// <summary>
		/// Only reads when config.RawData is set; Read clears that flag for files below version 4.
		/// </summary>
		protected override void ReadRawDataSettings(XmlReader reader, LoadConfiguration config)
		{
			if (config.RawData)
			{
				RawDataSettings.Read(reader);
			}
		}

        /// <summary>
        /// Multiwell IDs are returned unchanged. For Cardio2D, each ID is mapped through
        /// Plate.GetElectrode to that electrode's ID.
        /// </summary>
        public IEnumerable<int> ConvertToChannelIdsInFile(IEnumerable<int> chIDs)
        {
            if (RawDataSource == enDataSource.Multiwell)
            {
                return chIDs;
            }

            return chIDs.Select(x => Plate.GetElectrode(x).ID);
        }

		/// <summary>
		/// Both branches return channel IDs of the well's recording electrodes, kept only if they
		/// are in the output stream entities. For Multiwell the entities are matched by channel ID;
		/// for Cardio2D they are matched by electrode ID.
		/// </summary>
		public List<int> GetChannelsForWell(WellIdentifier well)
		{
			if (RawDataSource == enDataSource.Multiwell)
			{
				return Plate.Wells[well.ID].RecordingElectrodes.Select(x => x.ChannelID).Where(x => DataSourceSettings.OutputStreamElectrodeData.Entities.Contains(x)).ToList();
			}

            return Plate.Wells[well.ID].RecordingElectrodes
                        .Where(x => DataSourceSettings.OutputStreamElectrodeData.Entities.Contains(x.ID))
                        .Select(x => x.ChannelID).ToList();
        }

		public string GetTriggeredAnalysisLabel()
		{
			// Any exception while getting the LED info, and a missing stimulator, both fall back
			// to a label that shows only the index.
			string GetLedLabel(int id)
			{
				try
				{
					var stim = ApplicationSettings.LedStimulatorSettings?.LedStimulator;
					if (stim != null)
					{
						var info = stim.GetLedInfo(id);
						return $"LED {info.Name} ({info.Wavelength} nm)";
					}
				}
				catch { }
				return $"LED {id}";
			}

			switch (TriggeredAnalysis)
			{
				case enAnalysisTriggerSource.ElectricalStimulation:
					return "Electrical";
				case enAnalysisTriggerSource.LedStimulation:
					return "All LEDs";
				case enAnalysisTriggerSource.Led0:
					return GetLedLabel(0);
				case enAnalysisTriggerSource.Led1:
					return GetLedLabel(1);
				case enAnalysisTriggerSource.Led2:
					return GetLedLabel(2);
                case enAnalysisTriggerSource.Disabled:
                    return "Disabled";
				// Any trigger source not listed above throws.
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
		#endregion Methods
	}
}
