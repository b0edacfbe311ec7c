namespace Branelor.CardioFileIO
{
	using System;
	using System.Xml;
	using System.Globalization;

	/// <summary>
	/// Device property for filter settings.
	/// </summary>
	public class PropertyDeviceFilter
	{
		#region Variables

		private const int writeVersion = 1;
		private const string name = "DeviceFilterSettings";

		#endregion Variables

		#region Properties

		/// <summary>
		/// Gets and sets device serial.
		/// </summary>
		public string Serial { get; set; }

		/// <summary>
		/// Gets and sets high pass filter type.
		/// </summary>
		public string HighPassFilterType { get; set; }

		/// <summary>
		/// Gets the order of the high pass filter.
		/// </summary>
		public int HighPassFilterOrder { get; set; }

		/// <summary>
		/// Gets and sets the high pass filter cut-off frequency.
		/// </summary>
		public decimal HighPassFilterCutOffFrequency { get; set; }

		/// <summary>
		/// Gets and sets low pass filter type.
		/// </summary>
		public string LowPassFilterType { get; set; }

		/// <summary>
		/// Gets the order of the low pass filter.
		/// </summary>
		public int LowPassFilterOrder { get; set; }

		/// <summary>
		/// Gets and sets the low pass filter cut-off frequency.
		/// </summary>
		public decimal LowPassFilterCutOffFrequency { get; set; }

		#endregion Properties

		#region Methods

		/// <summary>
		/// Constructor
		/// </summary>
		public PropertyDeviceFilter()
		{
			this.Reset();
		}

		/// <summary>
		/// Resets the filter settings.
		/// </summary>
		public void Reset()
		{
			// Empty strings and -1 mark values that have not been set; -1 can never be a real
			// filter order or cut-off frequency.
			this.Serial = "";
			this.HighPassFilterType = "";
			this.HighPassFilterOrder = -1;
			this.HighPassFilterCutOffFrequency = -1;
			this.LowPassFilterType = "";
			this.LowPassFilterOrder = -1;
			this.LowPassFilterCutOffFrequency = -1;
		}

		/// <summary>
		/// Applies filter settings.
		/// </summary>
		/// <param name="filterSettings">Filter settings</param>
		public void DeepCopy(PropertyDeviceFilter filterSettings)
		{
			// A null source resets this instance rather than throwing, so copying from null leaves
			// the defaults.
			if (filterSettings != null)
			{
				this.Serial = filterSettings.Serial;
				this.HighPassFilterType = filterSettings.HighPassFilterType;
				this.HighPassFilterOrder = filterSettings.HighPassFilterOrder;
				this.HighPassFilterCutOffFrequency = filterSettings.HighPassFilterCutOffFrequency;
				this.LowPassFilterType = filterSettings.LowPassFilterType;
				this.LowPassFilterOrder = filterSettings.LowPassFilterOrder;
				this.LowPassFilterCutOffFrequency = filterSettings.LowPassFilterCutOffFrequency;
			}
			else
			{
				this.Reset();
			}
		}

		/// <summary>
		/// Formats a cut-off frequency for the settings file. Whole numbers keep their own digits,
		/// so 50 becomes "50 Hz"; others are rounded to three decimals, so 0.25 becomes "0.250 Hz".
		/// Invariant culture keeps the decimal point a dot on every system locale.
		/// </summary>
		private string FilterFrequencyAS(decimal f)
		{
			if (f % 1 == 0)
			{
				return f.ToString(CultureInfo.InvariantCulture) + " Hz";
			}
			else
			{
				return f.ToString("0.000", CultureInfo.InvariantCulture) + " Hz";
			}
		}

		/// <summary>
		/// Inverse of FilterFrequencyAS: removes the "Hz" unit and parses the rest with invariant
		/// culture. Text that cannot be parsed gives 0 rather than an exception, so a damaged value
		/// reads back as 0 Hz.
		/// </summary>
		private decimal FilterFrequencyFromString(string filterAS)
		{
			decimal frequency = 0;
			decimal.TryParse(filterAS.Replace("Hz", "").Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out frequency);
			return frequency;
		}

		/// <summary>
		/// Writes device settings info to the xml file.
		/// </summary>
		/// <param name="writer">XmlTextWriter to write to.</param>
		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement(name);
			writer.WriteAttributeString("Version", writeVersion.ToString());
			writer.WriteElementString("Device", this.Serial);
			writer.WriteElementString("HighPassFilterType", this.HighPassFilterType);
			// Order values are written with the invariant integer format; the reader
			// expects plain digits.
			writer.WriteElementString("HighPassFilterOrder", this.HighPassFilterOrder.ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString("HighPassFilterCutOffFrequency", this.FilterFrequencyAS(this.HighPassFilterCutOffFrequency));
			writer.WriteElementString("LowPassFilterType", this.LowPassFilterType);
			writer.WriteElementString("LowPassFilterOrder", this.LowPassFilterOrder.ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString("LowPassFilterCutOffFrequency", this.FilterFrequencyAS(this.LowPassFilterCutOffFrequency));
			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads device settings info from the xml file.
		/// </summary>
		/// <param name="reader">Xml reader to read from.</param>
		public void Read(XmlReader reader)
		{
			// Reset first so that any element missing from the file keeps its default and no value
			// from an earlier read is left behind.
			Reset();

			// Moves onto the root element of this block; the reader is expected to sit just before
			// it.
			reader.Read();
			reader.IsStartElement();

			// The Version attribute is read but not used, because only one layout of this block
			// has been written.
			if (PropertyDeviceFilter.name == reader.Name)
				reader.GetAttribute("Version");
			else
				throw new System.FieldAccessException("Cannot read data source info from settings file.");

			while (reader.Read())
			{
				// Stops at this block's own end tag so the caller's reader is left right after it.
				if (XmlNodeType.EndElement == reader.NodeType && reader.Name == PropertyDeviceFilter.name)
					break;

				// Empty elements are skipped, so a value written as an empty string reads back as
				// the Reset default.
				if (XmlNodeType.Element == reader.NodeType)
					if (!reader.IsEmptyElement)
					{
						if ("Device" == reader.Name)
							this.Serial = reader.ReadString();
						else if ("HighPassFilterType" == reader.Name)
							this.HighPassFilterType = reader.ReadString();
						else if ("HighPassFilterOrder" == reader.Name)
							this.HighPassFilterOrder = XmlConvert.ToInt32(reader.ReadString());
						else if ("HighPassFilterCutOffFrequency" == reader.Name)
							this.HighPassFilterCutOffFrequency = this.FilterFrequencyFromString(reader.ReadString());
						else if ("LowPassFilterType" == reader.Name)
							this.LowPassFilterType = reader.ReadString();
						else if ("LowPassFilterOrder" == reader.Name)
							this.LowPassFilterOrder = XmlConvert.ToInt32(reader.ReadString());
						else if ("LowPassFilterCutOffFrequency" == reader.Name)
							this.LowPassFilterCutOffFrequency = this.FilterFrequencyFromString(reader.ReadString());
					}
			}
		}

		#endregion Methods
	}
}
