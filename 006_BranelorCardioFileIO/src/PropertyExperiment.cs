namespace Branelor.CardioFileIO
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml;

	using Branelor.Tools;

	/// <summary>
	/// Experiment settings: the experiment type, how recording is switched, per-recording
	/// information, the compound dose series, the timer and the external trigger configuration.
	/// </summary>
	public class PropertyExperiment : Property<PropertyExperiment>
	{
		#region Enumerations

		/// <summary>
		/// Reason for PropertyExperiment changed event.
		/// </summary>
		public enum enValue
		{
			/// <summary>
			/// All parameters changed.
			/// </summary>
			All,

			/// <summary>
			/// Set recording count as maximum of recordings.
			/// </summary>
			SetRecordingCount,

			/// <summary>
			/// Maximum of recordings has been changed.
			/// </summary>
			RecordingCount,

			/// <summary>
			/// Recordings switching trigger has been changed.
			/// </summary>
			SwitchRecordingTrigger,

			/// <summary>
			/// Record apply phase has been changed.
			/// </summary>
			RecordApplyPhase,

			/// <summary>
			/// Compound experiment has apply phases.
			/// </summary>
			ExperimentWithApplyPhase,

			/// <summary>
			/// Recording information has been changed.
			/// </summary>
			InfoRecordings,

			/// <summary>
			/// Compound series has been changed.
			/// </summary>
			Series,

			/// <summary>
			/// Timer duration has been changed.
			/// </summary>
			TimerDuration,

			/// <summary>
			/// Experiment type has been changed.
			/// </summary>
			Experiment,

			/// <summary>
			/// Recording identifiers have been changed.
			/// </summary>
			RecordingIDs,

			/// <summary>
			/// External trigger configuration has been changed.
			/// </summary>
			ExternalTriggerConfig
		}

		#endregion Enumerations

		#region Variables

		/// <summary>
		/// Version 2 added the ExternalTrigger block. Read resets that configuration for files
		/// older than version 2.
		/// </summary>
		private const int writeVersion = 2;
		private const string name = "Experiment";

		private enExperiment experiment;
		private bool setRecordingCount = false;
		private int recordingCount;
		private enSwitchRecordingTrigger switchRecordingTrigger;
		private bool recordApplyPhase = false;
		private bool experimentWithApplyPhase = false;
		private List<PropertyExperiment.InfoRecording> infoRecordings = null;
		private long[] series;
		private long timerDuration;
		private PropertyExternalTriggerConfig externalTriggerConfig;
		/// <summary>
		/// DigitalIn bits offered to the external trigger configuration after every Reset, and
		/// after reading a file older than version 2.
		/// </summary>
		private readonly IReadOnlyList<int> availableDigInBits = new List<int> { 0, 1, 2, 3 };

		#endregion Variables

		#region Event

		/// <summary>
		/// Experiment handler.
		/// </summary>
		/// <param name="sender">Object sending this event.</param>
		/// <param name="e">Event arguments.</param>
		public delegate void ExperimentEventHandler(object sender, PropertyExperiment.ExperimentEventArgs e);

		/// <summary>
		/// Experiment event.
		/// </summary>
		public event PropertyExperiment.ExperimentEventHandler EvtExperiment;

		#endregion Event

		#region Properties

		/// <summary>
		/// Gets and sets the reason for the last change.
		/// </summary>
		public PropertyExperiment.enValue LastChangedValue { get; private set; }

		/// <summary>
		/// Gets and sets a value that indicates if the number of recordings has been set as maximal number of recordings.
		/// </summary>
		public bool SetRecordingCount
		{
			get { return this.setRecordingCount; }
			set
			{
				this.setRecordingCount = value;
				this.LastChangedValue = PropertyExperiment.enValue.SetRecordingCount;
				this.NotifyParameterChange();
			}
		}

		/// <summary>
		/// Gets and sets the maximal number of recordings.
		/// </summary>
		public int RecordingCount
		{
			get { return this.recordingCount; }
			set
			{
				this.recordingCount = value;
				this.LastChangedValue = PropertyExperiment.enValue.RecordingCount;
				this.NotifyParameterChange();
			}
		}

		/// <summary>
		/// Gets and sets whether recording is started and stopped by clicking on record button or toggling the recording switch on box.
		/// </summary>
		public enSwitchRecordingTrigger SwitchRecordingTrigger
		{
			get { return this.switchRecordingTrigger; }
			set
			{
				this.switchRecordingTrigger = value;
				this.LastChangedValue = PropertyExperiment.enValue.SwitchRecordingTrigger;
				this.NotifyParameterChange();
			}
		}

		/// <summary>
		/// Gets and sets whether the recording should contain the self-response of the device.
		/// </summary>
		public bool RecordApplyPhase
		{
			get { return this.recordApplyPhase; }
			set
			{
				this.recordApplyPhase = value;
				this.LastChangedValue = PropertyExperiment.enValue.RecordApplyPhase;
				this.NotifyParameterChange();
			}
		}

		/// <summary>
		/// Gets and sets a value that indicates whether experiment has apply phases.
		/// </summary>
		public bool ExperimentWithApplyPhase
		{
			get { return this.experimentWithApplyPhase; }
			set
			{
				this.experimentWithApplyPhase = value;
				this.LastChangedValue = PropertyExperiment.enValue.ExperimentWithApplyPhase;
				this.NotifyParameterChange();
			}
		}

		/// <summary>
		/// Gets and sets infos for all recordings.
		/// </summary>
		public List<PropertyExperiment.InfoRecording> InfoRecordings
		{
			get { return infoRecordings; }
			// The setter sends two events, RecordingIDs and then InfoRecordings, because the ID
			// list is derived from the recordings. Changing the list through Add or Clear sends
			// neither event.
			private set
			{
				infoRecordings = value;
				this.LastChangedValue = PropertyExperiment.enValue.RecordingIDs;
				this.NotifyParameterChange();

				this.LastChangedValue = PropertyExperiment.enValue.InfoRecordings;
				this.NotifyParameterChange();
			}
		}

		/// <summary>
		/// Gets and sets compound series in molar. Last value is reference.
		/// </summary>
		public long[] Series
		{
			get { return this.series; }

			set
			{
				this.series = value;
				this.LastChangedValue = PropertyExperiment.enValue.Series;
				this.NotifyParameterChange();
			}
		}

		/// <summary>
		/// Gets and sets compound series in molar. Last value is reference.
		/// </summary>
		public string SeriesAS
		{
			get
			{
				string text = "";
				// Each dose is followed by ", " and the trailing separator is trimmed. Example:
				// series {a, b} gives "a, b". An empty array gives "".
				for (int i = 0; i < this.Series.Length; i++)
				{
					text += Branelor.Tools.Convert.Dose(this.Series[i]) + ", ";
				}
				text = text.TrimEnd(new char[] { ' ', ',' });
				return text;
			}
			set
			{
				// Splits on commas and trims each entry, so "1 nM,10 nM" and "1 nM, 10 nM" parse
				// the same. Each entry is converted by Convert.Dose.
				string[] doses = value.Split(',');
				long[] newSeries = new long[doses.Length];
				for (int i = 0; i < doses.Length; i++)
				{
					doses[i] = doses[i].Trim();
					newSeries[i] = Branelor.Tools.Convert.Dose(doses[i]);
				}
				this.Series = newSeries;
			}
		}

		/// <summary>
		/// Gets and sets time span for timer event.
		/// </summary>
		public long TimerDuration
		{
			get { return timerDuration; }
			set
			{
				timerDuration = value;
				LastChangedValue = PropertyExperiment.enValue.TimerDuration;
				NotifyParameterChange();
			}
		}

		/// <summary>
		/// Gets and sets time span for timer event.
		/// </summary>
		public string TimerDurationAS
		{
			get
			{
				return Branelor.Tools.Convert.Time(this.TimerDuration);
			}
			set
			{
				this.TimerDuration = Branelor.Tools.Convert.Time(value);
			}
		}

		/// <summary>
		/// Gets and sets experiment type.
		/// </summary>
		public enExperiment Experiment
		{
			get { return this.experiment; }
			set
			{
				this.experiment = value;

				// Setting the experiment type also changes the dependent flags. Basic turns off
				// both apply-phase flags. Compound turns on ExperimentWithApplyPhase but leaves
				// RecordApplyPhase unchanged.
				if (value == enExperiment.Basic)
				{
					this.ExperimentWithApplyPhase = false;
					this.RecordApplyPhase = false;
				}
				else if (value == enExperiment.Compound)
				{
					this.ExperimentWithApplyPhase = true;
				}

				this.LastChangedValue = PropertyExperiment.enValue.Experiment;
				this.NotifyParameterChange();

				// EvtExperiment is raised only while Notify is on, so DeepCopy and Read never
				// raise it.
				if (this.Notify)
					this.EvtExperiment?.Invoke(this, new ExperimentEventArgs(this.experiment));
			}
		}

		/// <summary>
		/// Gets all recording IDs.
		/// </summary>
		public List<int> RecordingIDs
		{
			get
			{
				List<int> ids = new List<int>();
				for (int i = 0; i < this.InfoRecordings.Count; i++)
				{
					ids.Add(this.InfoRecordings[i].RecordingID);
				}
				return ids;
			}
		}

		/// <summary>
		/// Gets and sets the external trigger configuration.
		/// </summary>
		public PropertyExternalTriggerConfig ExternalTriggerConfig
		{
			get { return this.externalTriggerConfig; }
			set
			{
				this.externalTriggerConfig = value;
				this.LastChangedValue = PropertyExperiment.enValue.ExternalTriggerConfig;
				this.NotifyParameterChange();
			}
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// Constructor
		/// </summary>
		public PropertyExperiment()
		{
			// The list and trigger config must be created before Reset, which clears and resets
			// them.
			this.InfoRecordings = new List<InfoRecording>();
			this.ExternalTriggerConfig = new PropertyExternalTriggerConfig();
			this.Reset();
			// The series and timer are set after Reset because Reset does not touch them. These
			// are the defaults for a new experiment.
			this.SeriesAS = "0 pM, 100 pM, 1 nM, 10 nM, 100 nM, 1 µM, 10 µM, 100 µM";
			this.TimerDurationAS = "60 s";
		}

		/// <summary>
		/// Gets the recording type.
		/// </summary>
		/// <param name="recordingID">Unique identifier of recording.</param>
		/// <returns>Type of recording for compound experiment.</returns>
		public enRecordingType GetRecordingType(int recordingID)
		{
			enRecordingType type = enRecordingType.Undefined;
			// Negative IDs stay Undefined. When apply phases are in use, even IDs are Apply and
			// odd IDs are Test, so 0 is Apply, 1 is Test and 2 is Apply. Otherwise every recording
			// is Test.
			if (recordingID >= 0)
				if ((this.Experiment == enExperiment.Basic && this.ExperimentWithApplyPhase) || this.Experiment == enExperiment.Compound)
				{
					if (recordingID % 2 == 0)
						type = enRecordingType.Apply;
					else
						type = enRecordingType.Test;
				}
				else
				{
					type = enRecordingType.Test;
				}

			return type;
		}

		/// <summary>
		/// Get dose of chemical stimulation.
		/// </summary>
		/// <param name="recordingID">Unique identifier of recording.</param>
		/// <returns>Dose in molar -1 means no chemical is stimulated.</returns>
		public long GetDose(int recordingID)
		{
			int index = 0;

			// When apply phases are recorded, each dose covers two recordings: IDs 4 and 5 both
			// map to index 2. When they are not, the ID is the index.
			if (this.RecordApplyPhase)
				index = (int)System.Math.Floor(recordingID / 2.0);
			else
				index = recordingID;

			// An index outside the series, including a negative recording ID, returns -1, meaning
			// no dose.
			if (index >= Series.Length || index < 0)
				return -1;

			return this.Series[index];
		}

		/// <summary>
		/// Resets all to default.
		/// </summary>
		public override void Reset()
		{
			// Experiment is set first because its setter changes the apply-phase flags. The lines
			// that follow then force both flags to false either way.
			this.Experiment = enExperiment.Basic;
			this.SwitchRecordingTrigger = enSwitchRecordingTrigger.ClickIcon;
			this.InfoRecordings.Clear();
			this.ExperimentWithApplyPhase = false;
			this.RecordApplyPhase = false;
			this.SetRecordingCount = false;
			this.RecordingCount = 1;
			this.ExternalTriggerConfig.Reset();
			this.ExternalTriggerConfig.InitializeAvailableDigInBits(this.availableDigInBits.ToList());
		}

		/// <summary>
		/// Apply experiment properties
		/// </summary>
		/// <param name="property">Source of experiment properties</param>
		/// <param name="notify">Notify parameter changed.</param>
		public override void DeepCopy(PropertyExperiment property, bool notify)
		{
			bool notifyOld = this.Notify;
			this.Notify = false;

			// Experiment is copied before ExperimentWithApplyPhase and RecordApplyPhase, so the
			// source's flags overwrite the values the Experiment setter derived.
			this.Experiment = property.Experiment;
			this.ExperimentWithApplyPhase = property.ExperimentWithApplyPhase;
			// The trigger config receives the caller's notify flag directly, so it may raise
			// events even though notification is off here.
			this.ExternalTriggerConfig.DeepCopy(property.ExternalTriggerConfig, notify);
			this.InfoRecordings.Clear();
			foreach (PropertyExperiment.InfoRecording recInfo in property.InfoRecordings)
			{
				PropertyExperiment.InfoRecording infoRecording = new PropertyExperiment.InfoRecording();
				// Each recording is cloned without notification, so the lists share no objects.
				infoRecording.DeepCopy(recInfo, false);
				this.InfoRecordings.Add(infoRecording);
			}
			this.RecordApplyPhase = property.RecordApplyPhase;
			this.RecordingCount = property.RecordingCount;
			this.SeriesAS = String.Copy(property.SeriesAS);
			this.SetRecordingCount = property.SetRecordingCount;
			this.SwitchRecordingTrigger = property.SwitchRecordingTrigger;
			this.TimerDuration = property.TimerDuration;
			this.Version = property.Version;

			this.LastChangedValue = PropertyExperiment.enValue.All;
			this.Notify = notify;
			this.NotifyParameterChange();

			this.Notify = notifyOld;
		}

		/// <summary>
		/// Apply experiment properties
		/// </summary>
		/// <returns>Deep copy of experiment.</returns>
		public override PropertyExperiment DeepCopy()
		{
			PropertyExperiment propertyCopy = new PropertyExperiment();
			propertyCopy.DeepCopy(this, false);
			return propertyCopy;
		}

		/// <summary>
		/// Writes experiment settings info to the xml file.
		/// </summary>
		/// <param name="writer">XmlTextWriter to write to.</param>
		/// <param name="saveRecordings">True if recording infos shall be included, false otherwise.</param>
		public void Write(XmlWriter writer, bool saveRecordings)
		{
			writer.WriteStartElement(name);
			writer.WriteAttributeString("Version", writeVersion.ToString());

			writer.WriteElementString(name, this.experiment.ToString());
			writer.WriteElementString("SwitchRecordingTrigger", this.SwitchRecordingTrigger.ToString());
			writer.WriteElementString("SetRecordingCount", this.SetRecordingCount.ToString());
			writer.WriteElementString("RecordingCount", this.RecordingCount.ToString());
			writer.WriteElementString("TimerDuration", this.TimerDurationAS);
			writer.WriteElementString("ExperimentWithApplyPhase", this.ExperimentWithApplyPhase.ToString());
			writer.WriteElementString("RecordApplyPhase", this.RecordApplyPhase.ToString());
			// The series is written only for Compound experiments. When a Basic file is read, the
			// series keeps whatever value the object already held.
			if (this.experiment == enExperiment.Compound)
				writer.WriteElementString("Series", this.SeriesAS);

			if (saveRecordings)
			{
				writer.WriteStartElement("Recordings");
				writer.WriteAttributeString("Count", this.InfoRecordings.Count.ToString());
				foreach (InfoRecording info in this.InfoRecordings)
				{
					info.Write(writer);
				}
				writer.WriteEndElement();
			}
			else
			{
				// An empty Recordings element with Count 0 is still written, so Read always finds
				// the element.
				writer.WriteStartElement("Recordings");
				writer.WriteAttributeString("Count", "0");
				writer.WriteEndElement();
			}

			writer.WriteStartElement("ExternalTrigger");
			this.ExternalTriggerConfig.Write(writer);
			writer.WriteEndElement();

			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads experiment settings info to the xml file.
		/// </summary>
		/// <param name="reader">Xml reader to read from.</param>
		public void Read(XmlReader reader)
		{
			this.Notify = false;
			reader.Read();
			reader.IsStartElement();

			if (PropertyExperiment.name == reader.Name)
			{
				String versionAttribute;
				this.Version = ((versionAttribute = reader.GetAttribute("Version")) != null ? int.Parse(versionAttribute) : 1);
			}
			else
				throw new FieldAccessException("Cannot read experiment info from settings file.");

			while (reader.Read())
			{
				if (XmlNodeType.EndElement == reader.NodeType && reader.Name == PropertyExperiment.name)
					break;

				if (XmlNodeType.Element == reader.NodeType)
					if (!reader.IsEmptyElement)
					{
						// The experiment-type element has the same name as the enclosing block;
						// the end-tag check above only matches the closing tag, so the two do not
						// clash.
						if (PropertyExperiment.name == reader.Name)
							this.Experiment = (enExperiment)Enum.Parse(typeof(enExperiment), reader.ReadString());
						if ("SwitchRecordingTrigger" == reader.Name)
							this.SwitchRecordingTrigger = (enSwitchRecordingTrigger)Enum.Parse(typeof(enSwitchRecordingTrigger), reader.ReadString());
						if ("SetRecordingCount" == reader.Name)
							this.SetRecordingCount = Boolean.Parse(reader.ReadString());
						if ("RecordingCount" == reader.Name)
							this.RecordingCount = int.Parse(reader.ReadString());
						if ("TimerDuration" == reader.Name)
							this.TimerDurationAS = reader.ReadString();
						if ("ExperimentWithApplyPhase" == reader.Name)
							this.ExperimentWithApplyPhase = Boolean.Parse(reader.ReadString());
						if ("RecordApplyPhase" == reader.Name)
							this.RecordApplyPhase = Boolean.Parse(reader.ReadString());
						if ("Series" == reader.Name)
							this.SeriesAS = reader.ReadString();
						// The element holding recordings may be self-closing when Count is 0;
						// an empty one is handled after this block and clears the list.
						if ("Recordings" == reader.Name)
						{
							this.InfoRecordings.Clear();
							// Exactly Count recordings are read, and each InfoRecording.Read
							// consumes one child element. A Count larger than the number of
							// children makes the reads run past the element.
							int count = int.Parse(reader.GetAttribute("Count"));
							for (int i = 0; i < count; i++)
							{
								PropertyExperiment.InfoRecording recInfo = new PropertyExperiment.InfoRecording();
								recInfo.Read(reader);
								this.InfoRecordings.Add(recInfo);
							}
						}
						if ("ExternalTrigger" == reader.Name)
						{
							this.ExternalTriggerConfig.Read(reader);
						}
					}
					else if ("Recordings" == reader.Name)
						this.InfoRecordings.Clear();
			}

			// Version 1 files have no ExternalTrigger block, so the trigger configuration goes
			// back to its defaults.
			if (this.Version < 2)
			{
				this.ExternalTriggerConfig.Reset();
				this.ExternalTriggerConfig.InitializeAvailableDigInBits(this.availableDigInBits.ToList());
			}
			this.Notify = true;
		}
		#endregion Methods

		#region InfoRecording

		/// <summary>
		/// Information about one recording. Read fills the fields directly, bypassing the setters,
		/// so reading raises no change events.
		/// </summary>
		public class InfoRecording : Property<PropertyExperiment.InfoRecording>
		{
			#region Enumerations

			/// <summary>
			/// Reason for InfoRecording changed event.
			/// </summary>
			public enum enValue
			{
				/// <summary>
				/// All parameters changed.
				/// </summary>
				All,

				/// <summary>
				/// Recording identifier has been changed.
				/// </summary>
				RecordingID,

				/// <summary>
				/// Recording type has been changed.
				/// </summary>
				RecordingType,

				/// <summary>
				/// Recording time stamp has been changed.
				/// </summary>
				TimeStamp,

				/// <summary>
				/// Recording duration has been changed.
				/// </summary>
				Duration,

				/// <summary>
				/// Used compound for compound experiment has been changed.
				/// </summary>
				Compound,

				/// <summary>
				/// Dose for compound experiment has changed.
				/// </summary>
				Dose,

				/// <summary>
				/// Comment has been changed.
				/// </summary>
				Comment
			}

			#endregion Enumerations

			#region Variables

			private const string name = "InfoRecording";

			/// <summary>
			/// -1 marks a recording ID, time stamp or duration that has not been set.
			/// </summary>
			private int recordingID = -1;
			private enRecordingType recordingType;
			private long timeStamp = -1;
			private long duration = -1;
			private string compound = "";
			private long dose = 0;
			private string comment = "";

			#endregion Variables

			#region Properties

			/// <summary>
			/// Gets and sets the reason for the last change.
			/// </summary>
			public PropertyExperiment.InfoRecording.enValue LastChangedValue { get; private set; }

			/// <summary>
			/// Gets and sets index of recording starting with 0.
			/// </summary>
			public int RecordingID
			{
				get { return this.recordingID; }
				set
				{
					this.recordingID = value;
					this.LastChangedValue = PropertyExperiment.InfoRecording.enValue.RecordingID;
					this.NotifyParameterChange();
				}
			}

			/// <summary>
			/// Gets and sets type of recording from compound experiment.
			/// </summary>
			public enRecordingType RecordingType
			{
				get { return this.recordingType; }
				set
				{
					this.recordingType = value;
					this.LastChangedValue = PropertyExperiment.InfoRecording.enValue.RecordingType;
					this.NotifyParameterChange();
				}
			}

			/// <summary>
			/// Gets and sets time stamp.
			/// </summary>
			public long TimeStamp
			{
				get { return this.timeStamp; }
				set
				{
					this.timeStamp = value;
					this.LastChangedValue = PropertyExperiment.InfoRecording.enValue.TimeStamp;
					this.NotifyParameterChange();
				}
			}

			/// <summary>
			/// Gets and sets recording duration.
			/// </summary>
			public long Duration
			{
				get { return this.duration; }
				set
				{
					this.duration = value;
					this.LastChangedValue = PropertyExperiment.InfoRecording.enValue.Duration;
					this.NotifyParameterChange();
				}
			}

			/// <summary>
			/// Gets and sets compound name.
			/// </summary>
			public string Compound
			{
				get { return this.compound; }
				set
				{
					this.compound = value;
					this.LastChangedValue = PropertyExperiment.InfoRecording.enValue.Compound;
					this.NotifyParameterChange();
				}
			}

			/// <summary>
			/// Gets and sets concentration of compound.
			/// </summary>
			public long Dose
			{
				get { return this.dose; }
				set
				{
					this.dose = value;
					this.LastChangedValue = PropertyExperiment.InfoRecording.enValue.Dose;
					this.NotifyParameterChange();
				}
			}

			/// <summary>
			/// Gets and sets comment.
			/// </summary>
			public string Comment
			{
				get { return this.comment; }
				set
				{
					this.comment = value;
					this.LastChangedValue = PropertyExperiment.InfoRecording.enValue.Comment;
					this.NotifyParameterChange();
				}
			}

			#endregion Properties

			#region Methods

			/// <summary>
			/// Apply recording properties
			/// </summary>
			/// <param name="property">Source of recording properties</param>
			/// <param name="notify">Notify parameter changed.</param>
			public override void DeepCopy(PropertyExperiment.InfoRecording property, bool notify)
			{
				bool notifyOld = this.Notify;
				this.Notify = false;

				this.Comment = String.Copy(property.Comment);
				this.Compound = String.Copy(property.Compound);
				this.Dose = property.Dose;
				this.Duration = property.Duration;
				this.RecordingID = property.RecordingID;
				this.RecordingType = property.RecordingType;
				this.TimeStamp = property.TimeStamp;

				this.LastChangedValue = PropertyExperiment.InfoRecording.enValue.All;
				this.Notify = notify;
				this.NotifyParameterChange();

				this.Notify = notifyOld;
			}

			/// <summary>
			/// Apply recording properties
			/// </summary>
			/// <returns>Deep copy of recording.</returns>
			public override PropertyExperiment.InfoRecording DeepCopy()
			{
				PropertyExperiment.InfoRecording propertyCopy = new PropertyExperiment.InfoRecording();
				propertyCopy.DeepCopy(this, false);
				return propertyCopy;
			}

			public override void Reset()
			{
				this.RecordingID = -1;
				this.RecordingType = enRecordingType.Test;
				this.TimeStamp = -1;
				this.Duration = -1;
				this.Compound = "";
				this.Dose = 0;
				this.Comment = "";
			}

			/// <summary>
			/// Writes recordings info to the xml file.
			/// </summary>
			/// <param name="writer">XmlTextWriter to write to.</param>
			public void Write(XmlWriter writer)
			{
				writer.WriteStartElement(name);
				writer.WriteElementString("RecordingID", recordingID.ToString());
				writer.WriteElementString("RecordingType", recordingType.ToString());
				// Times and doses are written with the Convert helpers, and Read parses them back
				// with the matching overloads.
				writer.WriteElementString("TimeStamp", Branelor.Tools.Convert.Time(timeStamp));
				writer.WriteElementString("Duration", Branelor.Tools.Convert.Time(duration));
				writer.WriteElementString("Compound", compound);
				writer.WriteElementString("Dose", Branelor.Tools.Convert.Dose(dose));
				writer.WriteElementString("Comment", comment);
				writer.WriteEndElement();
			}

			/// <summary>
			/// Reads recordings info to the xml file.
			/// </summary>
			/// <param name="reader">Xml reader to read from.</param>
			public void Read(XmlReader reader)
			{
				// This reads one InfoRecording element and stops at its end tag, leaving the
				// reader positioned for the next recording.
				reader.Read();
				reader.IsStartElement();

				if (PropertyExperiment.InfoRecording.name != reader.Name)
					throw new FieldAccessException("Cannot read recording info from settings file.");

				while (reader.Read())
				{
					if (XmlNodeType.EndElement == reader.NodeType && reader.Name == PropertyExperiment.InfoRecording.name)
						break;

					if (XmlNodeType.Element == reader.NodeType)
						if (!reader.IsEmptyElement)
						{
							if ("RecordingID" == reader.Name)
								this.recordingID = int.Parse(reader.ReadString());
							if ("RecordingType" == reader.Name)
								this.recordingType = (enRecordingType)Enum.Parse(typeof(enRecordingType), reader.ReadString());
							if ("TimeStamp" == reader.Name)
								this.timeStamp = Branelor.Tools.Convert.Time(reader.ReadString());
							if ("Duration" == reader.Name)
								this.duration = Branelor.Tools.Convert.Time(reader.ReadString());
							if ("Compound" == reader.Name)
								this.compound = reader.ReadString();
							if ("Dose" == reader.Name)
								this.dose = Branelor.Tools.Convert.Dose(reader.ReadString());
							if ("Comment" == reader.Name)
								this.comment = reader.ReadString();
						}
				}
			}

			#endregion Methods
		}

		#endregion InfoRecording

		#region ExperimentEventArgs

		/// <summary>
		/// Event arguments for the experiment event.
		/// </summary>
		public class ExperimentEventArgs : EventArgs
		{
			/// <summary>
			/// Gets experiment type.
			/// </summary>
			public enExperiment Experiment { get; }

			/// <summary>
			/// Constructor.
			/// </summary>
			public ExperimentEventArgs(enExperiment experiment)
			{
				this.Experiment = experiment;
			}
		}

		#endregion ExperimentEventArgs
	}
}
