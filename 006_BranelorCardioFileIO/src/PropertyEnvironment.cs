namespace Branelor.CardioFileIO
{
	using System;
	using System.Xml;

	/// <summary>
	/// Property for environment.
	/// </summary>
	public class PropertyEnvironment : Property<PropertyEnvironment>
	{
		#region Enumerations

		/// <summary>
		/// Reason for PropertyEnvironment changed event.
		/// </summary>
		public enum enValue
		{
			/// <summary>
			/// All parameters changed.
			/// </summary>
			All,

			/// <summary>
			/// Program name has been changed.
			/// </summary>
			ProgramName,

			/// <summary>
			/// Program version has been changed.
			/// </summary>
			ProgramVersion,

			/// <summary>
			/// File Identifier has been changed.
			/// </summary>
			Guid,

			/// <summary>
			/// Path to raw data has changed.
			/// </summary>
			PathToRawData
		}

		#endregion Enumerations

		#region Variables

		/// <summary>
		/// Element name and layout version written for this block.
		/// </summary>
		private const int writeVersion = 1;
		private const string name = "Environment";

		private string programName = "";
		private string programVersion = "";
		private int fileVersion = writeVersion;
		private Guid guid = Guid.Empty;
		private string pathToRawData = "";

		#endregion Variables

		#region Properties

		/// <summary>
		/// Gets and sets the reason for the last change.
		/// </summary>
		public PropertyEnvironment.enValue LastChangedValue { get; private set; }

		/// <summary>
		/// Gets and sets program name.
		/// </summary>
		public string ProgramName
		{
			get { return this.programName; }
			set
			{
				this.programName = value;
				this.LastChangedValue = PropertyEnvironment.enValue.ProgramName;
				this.NotifyParameterChange();
			}
		}

		/// <summary>
		/// Gets and sets program version.
		/// </summary>
		public string ProgramVersion
		{
			get { return this.programVersion; }
			set
			{
				this.programVersion = value;
				this.LastChangedValue = PropertyEnvironment.enValue.ProgramVersion;
				this.NotifyParameterChange();
			}
		}

		/// <summary>
		/// Gets the file version.
		/// </summary>
		public int FileVersion
		{
			get { return this.fileVersion; }

			private set { this.fileVersion = value; }
		}

		/// <summary>
		/// Gets and sets unique file identifier.
		/// </summary>
		public Guid Guid
		{
			get { return this.guid; }

			set
			{
				this.guid = value;
				this.LastChangedValue = PropertyEnvironment.enValue.Guid;
				this.NotifyParameterChange();
			}
		}

		/// <summary>
		/// Gets and sets path to raw data.
		/// </summary>
		public string PathToRawData
		{
			get { return this.pathToRawData; }
			set
			{
				this.pathToRawData = value;
				this.LastChangedValue = PropertyEnvironment.enValue.PathToRawData;
				this.NotifyParameterChange();
			}
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// Constructor
		/// </summary>
		public PropertyEnvironment()
		{ }

		/// <summary>
		/// Apply environment properties
		/// </summary>
		/// <param name="property">Source of environment properties</param>
		/// <param name="notify">Notify parameter changed.</param>
		public override void DeepCopy(PropertyEnvironment property, bool notify)
		{
			bool notifyOld = this.Notify;
			this.Notify = false;

			// The backing field is set directly because the FileVersion setter is private and does
			// not notify.
			this.fileVersion = property.FileVersion;
			// The Guid is rebuilt from its bytes and the strings are copied, so this instance
			// shares no objects with the source.
			this.Guid = new Guid(property.Guid.ToByteArray());
			this.PathToRawData = string.Copy(property.PathToRawData);
			this.ProgramName = string.Copy(property.ProgramName);
			this.ProgramVersion = string.Copy(property.ProgramVersion);
			this.Version = property.Version;

			// With notification off, each setter above raises nothing, and a single "All" event is
			// sent instead if notify is true.
			this.LastChangedValue = PropertyEnvironment.enValue.All;
			this.Notify = notify;
			this.NotifyParameterChange();

			this.Notify = notifyOld;
		}

		/// <summary>
		/// Apply environment properties
		/// </summary>
		/// <returns>Deep copy of environment.</returns>
		public override PropertyEnvironment DeepCopy()
		{
			PropertyEnvironment propertyCopy = new PropertyEnvironment();
			propertyCopy.DeepCopy(this, false);
			return propertyCopy;
		}

		/// <summary>
		/// Clear all members.
		/// </summary>
		public override void Reset()
		{
			// Reset goes through the setters, so each cleared field raises its own change event
			// while Notify is on. FileVersion is not reset.
			this.ProgramName = "";
			this.ProgramVersion = "";
			this.Guid = System.Guid.Empty;
			this.PathToRawData = "";
		}

		/// <summary>
		/// Writes environment settings info to the xml file.
		/// </summary>
		/// <param name="writer">XmlTextWriter to write to.</param>
		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement(name);
			writer.WriteAttributeString("Version", writeVersion.ToString());

			writer.WriteElementString("ProgramName", this.ProgramName);
			writer.WriteElementString("ProgramVersion", this.ProgramVersion);
			// FileVersion is the value that was read, or the current write version for a new
			// object; the Version attribute above is always the current write version.
			writer.WriteElementString("FileVersion", this.FileVersion.ToString());
			writer.WriteElementString("Guid", this.Guid.ToString());
			writer.WriteElementString("PathToRawData", this.PathToRawData);

			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads environment settings info to the xml file.
		/// </summary>
		/// <param name="reader">Xml reader to read from.</param>
		public void Read(XmlReader reader)
		{
			// Notification is suppressed while the file is read and is always turned back on at
			// the end.
			this.Notify = false;
			reader.Read();
			reader.IsStartElement();

			if (PropertyEnvironment.name == reader.Name)
			{
				String versionAttribute;
				// Files without a Version attribute are treated as version 1.
				this.Version = (versionAttribute = reader.GetAttribute("Version")) != null ? int.Parse(versionAttribute) : 1;
			}
			else
				throw new System.FieldAccessException("Cannot read Environment info from settings file.");

			while (reader.Read())
			{
				if (XmlNodeType.EndElement == reader.NodeType && reader.Name == PropertyEnvironment.name)
					break;

				if (XmlNodeType.Element == reader.NodeType)
					if (!reader.IsEmptyElement)
					{
						// These are separate if statements so that, after ReadString moves the
						// reader, a following sibling element can still be matched.
						if ("ProgramName" == reader.Name)
							this.ProgramName = reader.ReadString();
						if ("ProgramVersion" == reader.Name)
							this.ProgramVersion = reader.ReadString();
						if ("FileVersion" == reader.Name)
							this.FileVersion = int.Parse(reader.ReadString());
						// The Guid constructor throws if the text is not in a valid Guid format.
						if ("Guid" == reader.Name)
							this.Guid = new Guid(reader.ReadString());
						if ("PathToRawData" == reader.Name)
							this.PathToRawData = reader.ReadString();
					}
			}
			this.Notify = true;
		}

		#endregion Methods
	}
}
