/*
 * Maps each experiment identifier to its AnalyzerSettings and writes them all inside one
 * "SettingsCollection" element. Read builds settings for each "Experiment" element whose
 * identifier is not yet present and returns the identifiers it added. The indexer, Add, Remove,
 * Clear, GetAll and GetSettingsForWell share one lock; because they hide the Dictionary members
 * with new, calls made through a base Dictionary reference bypass it. Remove and Clear raise their
 * events after the lock is released, while the added event fires only when SignalExperimentAdded
 * is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Branelor.Multiwell.Utilities;
using System.Runtime.Serialization;

namespace Branelor.Multiwell.Settings
{
    [Serializable]
    public class AnalyzerSettingsCollection: Dictionary<ExperimentIdentifier, AnalyzerSettings>
	{
		private const int writeVersion = 2;

		private const string name = "SettingsCollection";

        private readonly object accessLock = new object();

        public MultiwellSettings.enApplication Application { get; set; }

        public class ExperimentAddEventArgs : EventArgs
        {
            public ExperimentIdentifier Experiment { get; }
        
            public ExperimentAddEventArgs(ExperimentIdentifier experiment)
            {
                Experiment = experiment;
            }
        }
        public event EventHandler<ExperimentAddEventArgs> EvtExperimentAdded;
        
        public class ExperimentRemovedEventArgs : EventArgs
        {
            public ExperimentIdentifier Experiment { get; }
        
            public ExperimentRemovedEventArgs(ExperimentIdentifier experiment)
            {
                Experiment = experiment;
            }
        }
        public event EventHandler<ExperimentRemovedEventArgs> EvtExperimentRemoved;

        public event EventHandler<EventArgs> EvtReset;

        public ReportSheetSettings ReportSheetSettings { get; }

        public string LastExportFileName { get; set; }

		public AnalyzerSettingsCollection()
        {
			Application = MultiwellSettings.enApplication.Cardio;
			ReportSheetSettings = new ReportSheetSettings
			{
				Enabled = false
			};
		}

        /// <summary>
        /// Dictionary entries come from the serialized data; Application and ReportSheetSettings
        /// are reset to the same defaults as the parameterless constructor.
        /// </summary>
        protected AnalyzerSettingsCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
			Application = MultiwellSettings.enApplication.Cardio;
			ReportSheetSettings = new ReportSheetSettings
			{
				Enabled = false
			};
        }

        public void Write(XmlWriter writer, bool writeDisplaySettings)
		{
			writer.WriteStartElement(name);
			writer.WriteAttributeString("Version", writeVersion.ToString());
			writer.WriteAttributeString("Application", Application.ToString());

			foreach (AnalyzerSettings experimentSetting in Values)
			{
				experimentSetting.Write(writer, writeDisplaySettings);
			}

			writer.WriteEndElement();
		}
		/// <summary>
		/// The application argument is used to create each experiment's settings, even when the
		/// collection element carries a different Application attribute; that attribute only sets
		/// the Application property.
		/// </summary>
		public List<ExperimentIdentifier> Read(XmlReader reader, MultiwellSettings.enApplication application)
		{
            List<ExperimentIdentifier> retVal = new List<ExperimentIdentifier>();

			Application = application;

			reader.IsStartElement();
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
				{
					break;
				}
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == name)
					{
						string application_string = reader.GetAttribute("Application");
						if (application_string != null)
						{
							Application = (MultiwellSettings.enApplication)Enum.Parse(typeof(MultiwellSettings.enApplication), application_string);
						}

					}
					else if (reader.Name == "Experiment")
					{
                        // Guid and ID must be present and parseable, or parsing throws;
                        // PlateRegion defaults to 0 when absent.
                        Guid guid = Guid.Parse(reader.GetAttribute("Guid"));
						int id = int.Parse(reader.GetAttribute("ID"));

						int plateRegion = 0;
						if (reader.GetAttribute("PlateRegion") != null)
						{
							plateRegion = int.Parse(reader.GetAttribute("PlateRegion"));
						}

						ExperimentIdentifier experimentIdentifier = new ExperimentIdentifier(guid, id, plateRegion);
						// An identifier already in the collection is skipped rather than replaced,
						// so it is not returned either.
						if (!ContainsKey(experimentIdentifier))
						{
							var experimentSettings = ReadAnalyzerSettings(experimentIdentifier, reader, application);
							Add(experimentIdentifier, experimentSettings);
							retVal.Add(experimentIdentifier);
						}
					}
				}
			}

            return retVal;
		}

		/// <summary>
		/// Returns the Application attribute of the first "SettingsCollection" element. A missing
		/// element or attribute leaves Undefined, which throws.
		/// </summary>
		public static MultiwellSettings.enApplication ReadApplicationFromFile(string fileName)
		{
			MultiwellSettings.enApplication retValue = MultiwellSettings.enApplication.Undefined;
			using (XmlReader reader = XmlReader.Create(fileName))
			{
				while (reader.Read())
				{
					reader.IsStartElement();
					if (name == reader.Name)
					{
						string version_string = reader.GetAttribute("Version");
						string application_string = reader.GetAttribute("Application");
						if (application_string == null)
						{
							break;
						}
						retValue = (MultiwellSettings.enApplication) Enum.Parse(typeof (MultiwellSettings.enApplication), application_string);
						break;
					}
				}
				// Throws when no stored application was found in the file.
				if (retValue == MultiwellSettings.enApplication.Undefined)
				{
					throw new FieldAccessException("Cannot read SettingsCollection from settings file.");
				}
			}
			return retValue;
		}
		/// <summary>
		/// Loads an experiment with every section flag set except Recorder and Displays. The wells
		/// are those in the stored plate region whose IDs belong to the first compound, so at least
		/// one compound is required.
		/// </summary>
		private AnalyzerSettings ReadAnalyzerSettings(ExperimentIdentifier expID, XmlReader reader, MultiwellSettings.enApplication application)
		{
			AnalyzerSettings settings = new AnalyzerSettings(application);
			settings.ExperimentID = expID;
			LoadConfiguration loadEverythingConfig = LoadConfiguration.Nothing;
			loadEverythingConfig.Plate = true;
			loadEverythingConfig.Analyzer = true;
			loadEverythingConfig.Experiment = true;
			loadEverythingConfig.Stimulator = true;
			loadEverythingConfig.DataSource = true;
			loadEverythingConfig.RawData = true;
			loadEverythingConfig.LabBook = true;
            loadEverythingConfig.DeviceInfo = true;
            MultiwellSettings.PlateInfo plateInfo = settings.Read(reader, loadEverythingConfig);
			settings.Plate.Initialize(plateInfo.PlateLayout);
			settings.Wells = settings.Plate
				.GetWellsInPlateRegion(plateInfo.PlateRegion).Select(x => x.ID)
				.Where(settings.ExperimentSettings.Compounds.First().WellIDs.Contains)
				.Select(x => new WellIdentifier(settings.ExperimentID.ExperimentGuid, x)).ToList();

			return settings;
		}

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Get returns null for an unknown identifier instead of throwing; set goes through Add, so
        /// assigning to an existing identifier throws.
        /// </summary>
        public new AnalyzerSettings this[ExperimentIdentifier id]
        {
            get
            {
                lock (accessLock)
                {
                    AnalyzerSettings retVal;
					return (TryGetValue(id, out retVal)) ? retVal : null;
                }
            }
            set { lock(accessLock) { Add(id, value); } }
        }

        public new void Add(ExperimentIdentifier id, AnalyzerSettings set)
        {
            lock (accessLock)
            {
                base.Add(id, set);
            }
        }
        public void SignalExperimentAdded(ExperimentIdentifier id)
        {
            EvtExperimentAdded?.Invoke(this, new ExperimentAddEventArgs(id));
        }

        public new void Remove(ExperimentIdentifier id)
        {
            lock (accessLock)
            {
                base.Remove(id);
            }
            EvtExperimentRemoved?.Invoke(this, new ExperimentRemovedEventArgs(id));
        }
        
        public new void Clear()
        {
            lock (accessLock)
            {
                base.Clear();
            }
            EvtReset?.Invoke(this, new EventArgs());
        }

        public List<AnalyzerSettings> GetAll()
        {
            lock (accessLock)
            {
                return Values.ToList();
            }
        }

        /// <summary>
        /// Returns the first experiment, in enumeration order, whose wells contain the given well.
        /// </summary>
        public AnalyzerSettings GetSettingsForWell(WellIdentifier well)
        {
            lock (accessLock)
            {
                foreach (AnalyzerSettings setting in Values)
                {
                    if (setting.Wells.Contains(well)) return setting;
                }
            }
            throw new KeyNotFoundException("Well not found in settings collection!");
        }

        /// <summary>
        /// Returns the trigger shared by all experiments. An empty collection or any disagreement
        /// gives Disabled; for example, one experiment on Led0 and another on Led1 gives Disabled.
        /// This read does not take the lock.
        /// </summary>
        public enAnalysisTriggerSource GetTriggeredAnalysis()
		{
			if (Count == 0) return enAnalysisTriggerSource.Disabled;
			List<enAnalysisTriggerSource> list = Values.Select(x => x.TriggeredAnalysis).Distinct().ToList();
			if (list.Count > 1) return enAnalysisTriggerSource.Disabled;
			return list[0];
		}

       
    }
}
