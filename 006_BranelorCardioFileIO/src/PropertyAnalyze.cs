using System;
using System.Collections.Generic;
using System.Xml;

using Branelor.CardioTools;

namespace Branelor.CardioFileIO
{
	//------------------------------------------------------------------------------------------
	/// <summary>
	/// This class stores the general settings for the GUI analyze tasks
	/// for all recordings
	/// </summary>
	//------------------------------------------------------------------------------------------
	public class PropertyAnalyze : Property<PropertyAnalyze>
	{
		//----------------------------------------------------------------------------------------------------------------------
		//----------------------------------------------------------------------------------------------------------------------
		#region Constructors

		//----------------------------------------------------------------------------------------------------------------------
		/// <summary>
		/// Constructor
		/// </summary>
		//----------------------------------------------------------------------------------------------------------------------
		public PropertyAnalyze()
		{
			Initialize();
		}
		#endregion

		//----------------------------------------------------------------------------------------------------------------------
		//----------------------------------------------------------------------------------------------------------------------
		#region Contant defines
		// increment this value if you append members (reading and writing supports versioning) 
		private const int writeVersion = 2;
		private const string name = "Analyze";
		#endregion

		//------------------------------------------------------------------------------------------------------------		
		//-------------------------------------------------------------------------------------------
		#region Definition values
		public enum enValue
		{
			All,
			AveragerOn,
			QTAnalyzerOn,
			PropagationPath,
			PropagationPathElectrodeIDs   // only if PP is set to manual
		}
		#endregion

		//-------------------------------------------------------------------------------------------		
		//-------------------------------------------------------------------------------------------
		#region Members
		private Dictionary<int, PropertyAnalyzeRecording> recordings = null;

		//-------------------------------------------------------------------------------------------
		// only to handle property based on one recording
		private PropertyAnalyzeRecording monitoringProperty = null;

		//-------------------------------------------------------------------------------------------
		private bool averagerOn = false;
		#endregion

		#region Events	

		/// <summary>
		/// Event handler for changes in a recording property
		/// </summary>
		public delegate void PropertyAnalyzeRecordingChangedEventHandler(object sender, PropertyAnalyzeRecordingChangedEventArgs e);
		public event PropertyAnalyzeRecordingChangedEventHandler EvtPropertyAnalyzeRecordingChanged;

		//------------------------------------------------------------------------------------------------------------
		/// <summary>
		/// Event args to transport the data when a recording property has changed.
		/// </summary>
		//------------------------------------------------------------------------------------------------------------
		public class PropertyAnalyzeRecordingChangedEventArgs : EventArgs
		{
			/// <summary>
			/// Analyze ID if property (if negative it belongs to raw data)
			/// </summary>
			public int RecordingID
			{
				get;
				private set;
			}

			/// <summary>
			/// Property in which is changed (has to be the same than in sender)
			/// </summary>
			public PropertyAnalyzeRecording PropertyAnalyzeRecording
			{
				get;
				private set;
			}

			/// <summary>
			/// enum whose value is changed in change event.
			/// </summary>
			public PropertyAnalyzeRecording.enValue ChangedValue
			{
				get;
				private set;
			}

			public PropertyAnalyzeRecordingChangedEventArgs(int recordingID, PropertyAnalyzeRecording property, PropertyAnalyzeRecording.enValue changedValue)
			{
				this.RecordingID = recordingID;
				this.PropertyAnalyzeRecording = property;
				this.ChangedValue = changedValue;
			}
		}

		#endregion

		//-------------------------------------------------------------------------------------------
		#region Properties

		//------------------------------------------------------------------------------------------
		/// <summary>
		/// of enValue, is set after change notification gets active.
		/// </summary>
		//------------------------------------------------------------------------------------------
		public enValue LastChangedValue
		{
			get;
			private set;
		} = enValue.All;

		//----------------------------------------------------------------------------------------------------------------------
		/// <summary>
		/// True if averager algorithm shall be calculated
		/// </summary>
		//----------------------------------------------------------------------------------------------------------------------
		public bool AveragerOn
		{
			get { return averagerOn; }
			set
			{
				// LastChangedValue is set before notifying, so handlers can read which value
				// changed.
				averagerOn = value;
				LastChangedValue = enValue.AveragerOn;
				NotifyParameterChange();
			}
		}

		//----------------------------------------------------------------------------------------------------------------------
		/// <summary>
		/// True if QT analyzer algorithm shall be calculated
		/// </summary>
		//----------------------------------------------------------------------------------------------------------------------
		private bool qtAnalyzerOn = false;
		public bool QTAnalyzerOn
		{
			get { return qtAnalyzerOn; }
			set
			{
				qtAnalyzerOn = value;
				LastChangedValue = enValue.QTAnalyzerOn;
				NotifyParameterChange();
			}
		}

		//-------------------------------------------------------------------------
		/// <summary>
		/// Path to get the activation time, if someone cannot be calculated it is interpolated in this path.
		/// </summary>
		//-------------------------------------------------------------------------
		public enPropagationPath PropagationPath
		{
			set
			{
				// The new path is pushed into the monitoring property and every recording. Each of
				// those may raise its own change event before this instance notifies.
				monitoringProperty.PropagationPath = value;
				foreach (KeyValuePair<int, PropertyAnalyzeRecording> kv in recordings)
				{
					kv.Value.PropagationPath = value;

				}
				LastChangedValue = enValue.PropagationPath;
				NotifyParameterChange();
			}
		}

		//------------------------------------------------------------------------------------------
		/// <summary>
		/// List of electrode IDs which are used as propagation path (only filled if propagation path is set to manual).
		/// </summary>
		//------------------------------------------------------------------------------------------
		public List<int> PropagationPathElectrodeIDs
		{
			set
			{
				// The same list instance is handed to every recording; this code does not copy it.
				monitoringProperty.PropagationPathElectrodeIDs = value;
				foreach (KeyValuePair<int, PropertyAnalyzeRecording> kv in recordings)
				{
					kv.Value.PropagationPathElectrodeIDs = value;

				}
				LastChangedValue = enValue.PropagationPathElectrodeIDs;
				NotifyParameterChange();
			}
		}
		#endregion

		//----------------------------------------------------------------------------------------------------------------------
		//----------------------------------------------------------------------------------------------------------------------
		#region Class Implementation

		//----------------------------------------------------------------------------------------------------------------------
		private void Initialize()
		{
			recordings = new Dictionary<int, PropertyAnalyzeRecording>();

			averagerOn = false;
			qtAnalyzerOn = false;

			monitoringProperty = new PropertyAnalyzeRecording();
			monitoringProperty.RecordingID = Define.MonitoringRecordingID;
			// The monitoring property is wired like a recording, so its changes also raise
			// EvtPropertyAnalyzeRecordingChanged.
			SubscribePropertyEvents(monitoringProperty);
		}

		//------------------------------------------------------------------------------------------
		/// <summary>
		/// Add a new Recording to the object without raw data (so no default settings)
		/// </summary>
		/// <param name="recordingID">ID of the recording which shall be added</param>
		//------------------------------------------------------------------------------------------
		public void AddRecording(int recordingID)
		{
			PropertyAnalyzeRecording toAdd = new PropertyAnalyzeRecording();
			// fill with monitoring settings
			toAdd.DeepCopy(monitoringProperty, false);
			toAdd.RecordingID = recordingID;

			AddRecording(recordingID, toAdd);
		}

		//------------------------------------------------------------------------------------------
		/// <summary>
		/// Adds the recording and the analyze recording property to the analyze class.
		/// This means that you can start analyzing a recording now
		/// </summary>
		/// <param name="recordingID">ID of the recording which shall be added.</param>
		/// <param name="propertyAnalyzeRecording">related property of the recording</param>
		//------------------------------------------------------------------------------------------
		public void AddRecording(int recordingID, PropertyAnalyzeRecording propertyAnalyzeRecording)
		{
			// A second add for an existing ID is ignored, and the passed property is neither
			// renumbered nor subscribed.
			if (!recordings.ContainsKey(recordingID))
			{
				// The given ID wins over any ID already stored in the property.
				propertyAnalyzeRecording.RecordingID = recordingID;

				// wire global changed event
				SubscribePropertyEvents(propertyAnalyzeRecording);

				recordings.Add(recordingID, propertyAnalyzeRecording);
			}
		}

		//----------------------------------------------------------------------------------------------------------------------
		/// <summary>
		/// Subscribes events in the given instance
		/// </summary>
		//----------------------------------------------------------------------------------------------------------------------
		private void SubscribePropertyEvents(PropertyAnalyzeRecording property)
		{
			property.EvtPropertyChanged += new PropertyAnalyzeRecording.PropertyChangedEventHandler(OnPropertyAnalyzeRecordingEvtPropertyChanged);
		}

		//------------------------------------------------------------------------------------------
		/// <summary>
		/// Removes the recording from the property
		/// </summary>
		/// <param name="recordingID">ID of the recording which shall be removed</param>
		//------------------------------------------------------------------------------------------
		public void RemoveRecording(int recordingID)
		{
			// The indexer throws if the ID is not present. Unsubscribing first stops a removed
			// recording from still raising this instance's event.
			UnsubscribePropertyEvents(recordings[recordingID]);
			recordings.Remove(recordingID);
		}

		//----------------------------------------------------------------------------------------------------------------------
		/// <summary>
		/// Unsubscribes events in the given instance
		/// </summary>
		//----------------------------------------------------------------------------------------------------------------------
		private void UnsubscribePropertyEvents(PropertyAnalyzeRecording property)
		{
			property.EvtPropertyChanged -= OnPropertyAnalyzeRecordingEvtPropertyChanged;
		}

		//------------------------------------------------------------------------------------------
		public void Clear()
		{
			// create array of keys to iterate through, since read out of list and
			// adding or removing element in list in iteration is not possible 
			int[] keys = new int[recordings.Count];
			// The keys are copied because RemoveRecording changes the dictionary, and the
			// dictionary must not change while it is being enumerated.
			recordings.Keys.CopyTo(keys, 0);
			foreach (int key in keys)
			{
				RemoveRecording(key);
			}
		}

		//------------------------------------------------------------------------------------------
		///<summary>
		/// Resets to constructor setting
		///</summary>
		//------------------------------------------------------------------------------------------
		public override void Reset()
		{
			Clear();
		}

		//------------------------------------------------------------------------------------------
		public void CopySettingsForMonitoring()
		{
			// Only the first key the dictionary enumerates is used; this is not the lowest ID,
			// because GetRecordingIDs sorts and Keys does not. With no recordings, the monitoring
			// settings stay unchanged. The recording IDs are removed afterwards either way.
			foreach (int recordingID in recordings.Keys)
			{
				monitoringProperty.DeepCopy(recordings[recordingID], false);
				// DeepCopy also copies the source recording's ID, so the monitoring ID has to be
				// set back here; otherwise GetRecording would no longer tell the two apart.
				monitoringProperty.RecordingID = Define.MonitoringRecordingID;
				break;
			}

			Clear();
		}

		//------------------------------------------------------------------------------------------
		/// <summary>
		/// Deep copy
		/// </summary>
		/// <param name="property">Class to make a deep copy of.</param>
		//------------------------------------------------------------------------------------------
		public override void DeepCopy(PropertyAnalyze property, bool notify)
		{
			// to avoid Notification for each changed property we deactivate the notification in the settings
			bool currentNotify = Notify;
			Notify = false;

			Reset();

			AveragerOn = property.AveragerOn;
			foreach (int recordingID in property.GetRecordingIDs())
			{
				AddRecording(recordingID);
				recordings[recordingID].DeepCopy(property.GetRecording(recordingID), notify);
			}
			monitoringProperty.DeepCopy(property.monitoringProperty, notify);

			QTAnalyzerOn = property.QTAnalyzerOn;
			Version = property.Version;

			LastChangedValue = enValue.All;

			// Exactly one notification goes out for the whole copy, and only if the caller asked
			// for it. The previous Notify state is then restored, so a caller that had muted
			// notifications stays muted.
			Notify = notify;
			NotifyParameterChange();
			Notify = currentNotify;
		}

		//-------------------------------------------------------------------------------------------
		/// <summary>
		/// Method to make a new deep copy of an instance.
		/// </summary>
		//-------------------------------------------------------------------------------------------
		public override PropertyAnalyze DeepCopy()
		{
			PropertyAnalyze retVal = new PropertyAnalyze();
			// stop all notification
			retVal.Notify = false;

			retVal.AveragerOn = this.AveragerOn;

			retVal.monitoringProperty = monitoringProperty.DeepCopy();
			retVal.SubscribePropertyEvents(retVal.monitoringProperty);
			// deep copy of each recording
			foreach (int recordingID in GetRecordingIDs())
			{
				// AddRecording subscribes each copied recording, so changes to the copies reach
				// retVal's event rather than this instance's.
				retVal.AddRecording(recordingID, recordings[recordingID].DeepCopy());
			}

			retVal.QTAnalyzerOn = this.QTAnalyzerOn;
			retVal.Version = this.Version;

			retVal.Notify = true;

			return retVal;
		}

		//------------------------------------------------------------------------------------------
		/// <summary>
		/// Returns the property of the given recording (monitoring property for the monitoring ID).
		/// </summary>
		/// <param name="recordingID">ID of the recording</param>
		/// <returns>property of the recording or null if not found</returns>
		//------------------------------------------------------------------------------------------
		public PropertyAnalyzeRecording GetRecording(int recordingID)
		{
			// The monitoring ID is checked first, because the monitoring property is never stored
			// in the recordings dictionary.
			if (recordingID == Define.MonitoringRecordingID)
				return monitoringProperty;

			if (recordings.ContainsKey(recordingID))
				return recordings[recordingID];
			else
				return null;
		}

		//------------------------------------------------------------------------------------------
		/// <summary>
		/// Returns the list of active recordingIDs.
		/// This includes analyzeIDs (>= 1) and rawdataIDs (<0).
		/// </summary>
		/// <returns>active recording IDs</returns>
		//------------------------------------------------------------------------------------------
		public List<int> GetRecordingIDs()
		{
			List<int> retVal = new List<int>();

			foreach (int key in recordings.Keys)
			{
				retVal.Add(key);
			}
			// The IDs are sorted ascending, so raw data IDs (negative) come before analyze IDs.
			retVal.Sort();
			return retVal;
		}

		//----------------------------------------------------------------------------------------------------------------------
		public void Read(XmlReader reader)
		{
			recordings.Clear();

			Notify = false;

			// The reader is expected to sit just before the Analyze element. Any other element
			// name aborts the read with an exception. A missing Version attribute means the file
			// is version 1.
			reader.Read();
			reader.IsStartElement();
			if (reader.Name == name)
			{   // check version
				string version = reader.GetAttribute("Version");
				if (version == null)
					Version = 1;
				else
					Version = int.Parse(version);
			}
			else
				throw new System.FieldAccessException("Cannot read analyze info from settings file.");

			// load version 1
			if (Version == 1)
			{
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
						break;

					if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
					{
						// Version 1 files hold a single flat block of detection settings. It is
						// loaded into the monitoring property only, and no recordings are created.
						if ("HBDetectMode" == reader.Name)
							monitoringProperty.HBDetectModeAS = reader.ReadString();
						if ("HBTimeStampType" == reader.Name)
							monitoringProperty.HBTimeStampTypeAS = reader.ReadString();
						if ("HBMinMaxMode" == reader.Name)
							monitoringProperty.HBMinMaxTypeAS = reader.ReadString();
						if ("DetectMinRiseTime" == reader.Name)
							monitoringProperty.DetectMinRiseTimeAS = reader.ReadString();
						if ("DetectMaxRiseTime" == reader.Name)
							monitoringProperty.DetectMaxRiseTimeAS = reader.ReadString();
						if ("DetectFixedThreshold" == reader.Name)
							monitoringProperty.DetectFixedThresholdAS = reader.ReadString();
						if ("DetectStdDevFactor" == reader.Name)
							monitoringProperty.DetectStdDevFactorAS = reader.ReadString();
						if ("DetectDeadTime" == reader.Name)
							monitoringProperty.DetectDeadTimeAS = reader.ReadString();
						if ("DetectSearchInterval" == reader.Name)
							monitoringProperty.DetectSearchIntervalAS = reader.ReadString();
						if ("PropagationPath" == reader.Name)
							monitoringProperty.PropagationPath = (enPropagationPath)(Enum.Parse(typeof(enPropagationPath), reader.ReadString()));
						if ("PropagationUnit" == reader.Name)
							monitoringProperty.PropagationUnitAS = reader.ReadString();
						if ("PropagationTimeMax" == reader.Name)
							monitoringProperty.PropagationTimeMaxAS = reader.ReadString();
						if ("MinimumClusterChannels" == reader.Name)
							monitoringProperty.MinimumClusterChannels = int.Parse(reader.ReadString());
						// list of channels
						if ("PropagationPathElectrodeIDs" == reader.Name)
						{
							monitoringProperty.PropagationPathElectrodeIDs.Clear();
							// This inner loop consumes the list up to its own end element, so the
							// outer loop does not see its ChID children.
							while (reader.Read())
							{
								if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "PropagationPathElectrodeIDs")
									break;

								if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
									if ("ChID" == reader.Name)
										monitoringProperty.PropagationPathElectrodeIDs.Add(int.Parse(reader.ReadString()));
							}
						}
					}
				}
				// The loop stops at the closing Analyze element. That keeps the reader in the
				// right place for whatever section comes next.
				monitoringProperty.RecordingID = Define.MonitoringRecordingID;
			}
			// load version 2
			if (Version == 2)
			{
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
						break;

					if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
					{
						if ("AveragerOn" == reader.Name)
							AveragerOn = bool.Parse(reader.ReadString());
						if ("QTAnalyzerOn" == reader.Name)
							QTAnalyzerOn = bool.Parse(reader.ReadString());

						if ("Recordings" == reader.Name)
						{
							recordings.Clear();
							// Count must be present and must match the number of recording blocks
							// that Write produced; a missing attribute makes int.Parse throw. Each
							// block is read with its own ID, and a duplicate ID makes Add throw.
							int n = int.Parse(reader.GetAttribute("Count"));
							for (int i = 0; i < n; i++)
							{
								PropertyAnalyzeRecording toRead = new PropertyAnalyzeRecording();
								toRead.Read(reader);
								recordings.Add(toRead.RecordingID, toRead);

								// subscribe to event
								SubscribePropertyEvents(toRead);
							}
						}
					}
				}
			}
			// Notify is set to true at the end, not restored to its earlier value.
			Notify = true;
		}

		//----------------------------------------------------------------------------------------------------------------------
		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement(name);
			writer.WriteAttributeString("Version", writeVersion.ToString());
			//[Version2]
			{
				writer.WriteElementString("AveragerOn", this.AveragerOn.ToString());
				writer.WriteElementString("QTAnalyzerOn", this.QTAnalyzerOn.ToString());

				writer.WriteStartElement("Recordings");
				// Read relies on this count to know how many recording blocks follow. Recordings
				// are written in dictionary order, not sorted.
				writer.WriteAttributeString("Count", this.recordings.Count.ToString());
				foreach (int recordingID in recordings.Keys)
				{
					recordings[recordingID].Write(writer);
				}
				writer.WriteEndElement();   //"Recordings"
			}
			writer.WriteEndElement();   //name
		}

		//----------------------------------------------------------------------------------------------------------------------
		public void ReadFromTemplate(XmlReader reader)
		{
			recordings.Clear();

			Notify = false;

			// The start check here is the same as in Read. Version 1 templates skip the loop, so
			// only the header is consumed.
			reader.Read();
			reader.IsStartElement();
			if (reader.Name == name)
			{   // check version
				string version = reader.GetAttribute("Version");
				if (version == null)
					Version = 1;
				else
					Version = int.Parse(version);
			}
			else
				throw new System.FieldAccessException("Cannot read analyze info from settings file.");

			// load version 2
			if (Version > 1)
			{
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
						break;

					if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
					{
						if ("AveragerOn" == reader.Name)
							AveragerOn = bool.Parse(reader.ReadString());
						if ("QTAnalyzerOn" == reader.Name)
						{
							QTAnalyzerOn = bool.Parse(reader.ReadString());

							// read detect info, is just one block for all recordings
							monitoringProperty.Read(reader);
						}
					}
				}
			}
			Notify = true;
		}

		//----------------------------------------------------------------------------------------------------------------------
		public void WriteToTemplate(XmlWriter writer)
		{
			writer.WriteStartElement(name);
			writer.WriteAttributeString("Version", writeVersion.ToString());
			//[Version2]
			{
				writer.WriteElementString("AveragerOn", this.AveragerOn.ToString());
				writer.WriteElementString("QTAnalyzerOn", this.QTAnalyzerOn.ToString());

				// use monitoring property always, it contains a copy of the last recordingID
				monitoringProperty.Write(writer);
			}
			writer.WriteEndElement();   //name
		}

		//------------------------------------------------------------------------------------------
		private void OnPropertyAnalyzeRecordingEvtPropertyChanged(object sender)
		{
			// While Notify is false, changes in the recordings are swallowed here instead of being
			// forwarded.
			if (Notify)
			{
				PropertyAnalyzeRecording propAnalyze = (PropertyAnalyzeRecording)sender;
				EvtPropertyAnalyzeRecordingChanged?.Invoke(this, new PropertyAnalyzeRecordingChangedEventArgs(
					propAnalyze.RecordingID, propAnalyze, propAnalyze.LastChangedValue));
			}
		}


		#endregion
	}
}
