namespace Branelor.CardioFileIO
{
	using System;
	using System.Xml;

	/// <summary>
	/// Property for digital trigger input.
	/// </summary>
	public class PropertyDigitalTrigger : Property<PropertyDigitalTrigger>
	{
		#region Enumerations

		/// <summary>
		/// Reason for PropertyDigitalTrigger changed event.
		/// </summary>
		public enum enValue
		{
			/// <summary>
			/// All parameters changed.
			/// </summary>
			All,

			/// <summary>
			/// Digital trigger label has changed.
			/// </summary>
			Label,

			/// <summary>
			/// Digital trigger bit has changed.
			/// </summary>
			Bit,

			/// <summary>
			/// Digital trigger edge has changed.
			/// </summary>
			Edge
		}

		/// <summary>
		/// Source for digital in trigger.
		/// </summary>
		public enum enSource
		{
			/// <summary>
			/// Trigger source is DigitalIn.
			/// </summary>
			DigitalIn
		}

		/// <summary>
		/// Edge of digital in signal that starts the trigger event.
		/// </summary>
		public enum enEdge
		{
			/// <summary>
			/// Trigger is stored on rising edge
			/// </summary>
			Rising,

			/// <summary>
			/// Trigger is stored on falling edge.
			/// </summary>
			Falling
		}

		#endregion Enumerations

		#region Variables

		/// <summary>
		/// Element name for this block; Read throws if the root element it finds has another name.
		/// </summary>
		private const string name = "DigitalTrigger";
		private const int writeVersion = 1;

		#endregion Variables

		#region Properties

		/// <summary>
		/// Gets and sets streaming id.
		/// </summary>
		public int ID { get; set; }

		/// <summary>
		/// Gets and sets trigger label.
		/// </summary>
		public string Label { get; set; }

		/// <summary>
		/// Gets and sets trigger source.
		/// </summary>
		public PropertyDigitalTrigger.enSource Source { get; set; }

		/// <summary>
		/// Gets and sets trigger bit in DigitalIn.
		/// </summary>
		public int Bit { get; set; }

		/// <summary>
		/// Gets and sets trigger edge in DigitalIn.
		/// </summary>
		public PropertyDigitalTrigger.enEdge Edge { get; set; }

		#endregion Properties

		#region Methods

		/// <summary>
		/// Constructor
		/// </summary>
		public PropertyDigitalTrigger()
		{
			// ID, Label and Source are set only here, so Reset keeps them and clears only the bit
			// and edge.
			this.ID = -1;
			this.Label = "";
			this.Source = PropertyDigitalTrigger.enSource.DigitalIn;
			this.Reset();
		}

		/// <summary>
		/// Reset trigger source info.
		/// </summary>
		public override void Reset()
		{
			// -1 means that no DigitalIn bit is assigned.
			this.Bit = -1;
			this.Edge = PropertyDigitalTrigger.enEdge.Rising;
		}

		/// <summary>
		/// Apply digital trigger properties.
		/// </summary>
		/// <param name="property">Trigger properties</param>
		/// <param name="notify">Notify parameter changed.</param>
		public override void DeepCopy(PropertyDigitalTrigger property, bool notify)
		{
			// Turns notification off during the copy so the setters raise no events, then sends
			// one "All" event only if notify is true. The caller's Notify setting is restored
			// afterwards.
			bool notifyOld = this.Notify;
			this.Notify = false;

			// ID and Source are not copied; the target keeps its own values.
			this.Label = property.Label;
			this.Bit = property.Bit;
			this.Edge = property.Edge;

			this.LastChangedValue = PropertyDigitalTrigger.enValue.All;
			this.Notify = notify;
			this.NotifyParameterChange();

			this.Notify = notifyOld;
		}

		/// <summary>
		/// Apply digital trigger properties.
		/// </summary>
		/// <returns>Deep copy of trigger settings.</returns>
		public override PropertyDigitalTrigger DeepCopy()
		{
			PropertyDigitalTrigger propertyCopy = new PropertyDigitalTrigger();
			// A fresh instance is built and filled with notify false, so making a copy raises no
			// event.
			propertyCopy.DeepCopy(this, false);
			return propertyCopy;
		}

		/// <summary>
		/// Writes stream trigger info to the settings file.
		/// </summary>
		/// <param name="writer">XmlTextWriter to write to.</param>
		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement(name);
			writer.WriteAttributeString("Version", writeVersion.ToString());

			writer.WriteElementString("ID", this.ID.ToString());
			writer.WriteElementString("Label", this.Label);
			// Enum values are written by name, so renaming an enum member makes older files fail
			// in Enum.Parse during Read.
			writer.WriteElementString("Source", this.Source.ToString());
			writer.WriteElementString("Bit", this.Bit.ToString());
			writer.WriteElementString("Edge", this.Edge.ToString());


			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads trigger info from the settings file.
		/// </summary>
		/// <param name="reader">Xml reader to read from.</param>
		public void Read(XmlReader reader)
		{
			// Notification stays off while fields are filled from the file; it is turned back on
			// at the end, whatever its value was before.
			this.Notify = false;
			reader.Read();
			reader.IsStartElement();

			// Here the Version attribute is required: int.Parse throws if it is missing.
			if (PropertyDigitalTrigger.name == reader.Name)
				this.Version = int.Parse(reader.GetAttribute("Version"));
			else
				throw new FieldAccessException("Cannot read trigger info from settings file.");

			while (reader.Read())
			{
				// Stops at this block's own end tag so the caller's reader is left just after it.
				if (XmlNodeType.EndElement == reader.NodeType && reader.Name == PropertyDigitalTrigger.name)
					break;

				if (XmlNodeType.Element == reader.NodeType)
					if (!reader.IsEmptyElement)
					{
						// These are separate if statements, not else-if. After ReadString the
						// reader may already be on the next sibling, which the next check can then
						// handle.
						if ("ID" == reader.Name)
							this.ID = int.Parse(reader.ReadString());
						if ("Label" == reader.Name)
							this.Label = reader.ReadString();
						if ("Source" == reader.Name)
							this.Source = (PropertyDigitalTrigger.enSource)Enum.Parse(typeof(PropertyDigitalTrigger.enSource), reader.ReadString());
						if ("Bit" == reader.Name)
							this.Bit = int.Parse(reader.ReadString());
						if ("Edge" == reader.Name)
							this.Edge = (PropertyDigitalTrigger.enEdge)Enum.Parse(typeof(PropertyDigitalTrigger.enEdge), reader.ReadString());
					}
			}

			// Notify is left true even if it was false before Read was called.
			this.Notify = true;
		}

		#endregion Methods
	}
}
