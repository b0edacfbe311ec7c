/*
 * Holds the Cardio display settings (segment, raw data, dose response, two mapping tools,
 * parameter and overview displays) and persists them in one versioned XML element. Write and Read
 * walk the children in the same fixed order. The two mapping tool settings share a type, so each
 * is wrapped in its own named element, which Read searches for. The overview display is read only
 * from version 2 files onward.
 */
using System;
using System.Xml;
using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.Settings.Displays;

namespace Branelor.Multiwell.Settings.Cardio
{
  public class CardioDisplaySettings
  {
    /// <summary>
    /// Files below version 2 have no overview display element.
    /// </summary>
    private const int writeVersion = 2;

    // The Settings.
    public SegmentDisplaySettings SegmentDisplaySettings { get; set; }
    public RawDataDisplaySettings RawDataDisplaySettings { get; set; }
    public DoseResponseDisplaySettings DoseResponseDisplaySettings { get; set; }
    public MappingToolSettings MappingToolMultiwellSettings { get; set; }
    public MappingToolSettings MappingToolSelectedWellSettings { get; set; }
    public ParameterDisplaySettings ParameterDisplaySettings { get; set; }
    public RawDataOverviewDisplaySettings OverviewDisplaySettings { get; set; }


    // The Name.
    public readonly String Name = "CardioDisplaySettings";

    public CardioDisplaySettings()
    {
      this.SegmentDisplaySettings = new SegmentDisplaySettings();
      this.RawDataDisplaySettings = new RawDataDisplaySettings();
      this.DoseResponseDisplaySettings = new DoseResponseDisplaySettings();
      // Both mapping tools start on the field potential parameter.
      this.MappingToolMultiwellSettings = new MappingToolSettings(Mapping.enMapParameter.FieldPotential);
      this.MappingToolSelectedWellSettings = new MappingToolSettings(Mapping.enMapParameter.FieldPotential);
      this.ParameterDisplaySettings = new ParameterDisplaySettings();
      this.OverviewDisplaySettings = new RawDataOverviewDisplaySettings();
    }

    public void Write(XmlWriter writer)
    {
      writer.WriteStartElement(Name);
      writer.WriteAttributeString("Version", writeVersion.ToString());

      this.SegmentDisplaySettings.Write(writer);
      this.DoseResponseDisplaySettings.Write(writer);

      // Read uses these wrapper names to tell the multiwell and selected-well mapping settings
      // apart, since both have the same type.
      writer.WriteStartElement("MappingToolMultiwellSettings");
      this.MappingToolMultiwellSettings.Write(writer);
      writer.WriteEndElement();

      writer.WriteStartElement("MappingToolSelectedWellSettings");
      this.MappingToolSelectedWellSettings.Write(writer);
      writer.WriteEndElement();

      this.ParameterDisplaySettings.Write(writer);

      this.RawDataDisplaySettings.Write(writer);

      this.OverviewDisplaySettings.Write(writer);

      writer.WriteEndElement();
    }

    public void Read(XmlReader reader)
    {
      // IsStartElement moves to the first content node, so the name check sees this element.
      reader.Read();
      reader.IsStartElement();
      int fileVersion;
      if (Name == reader.Name)
        fileVersion = int.Parse(reader.GetAttribute("Version"));
      else
        throw new FieldAccessException("Cannot read Display settings from settings file.");

      this.SegmentDisplaySettings.Read(reader);
      this.DoseResponseDisplaySettings.Read(reader);

      // Scans forward to the multiwell wrapper and hands it to the mapping settings when it is
      // non-empty. The loop stops at the wrapper's end tag, and any other nodes met on the way are
      // passed over.
      while (reader.Read())
      {
        if (reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.Name == "MappingToolMultiwellSettings")
          break;

        if (reader.NodeType == System.Xml.XmlNodeType.Element && !reader.IsEmptyElement && "MappingToolMultiwellSettings" == reader.Name)
          this.MappingToolMultiwellSettings.Read(reader);
      }

      // Runs the same scan for the selected-well wrapper, which Write places directly after the
      // multiwell one.
      while (reader.Read())
      {
        if (reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.Name == "MappingToolSelectedWellSettings")
          break;

        if (reader.NodeType == System.Xml.XmlNodeType.Element && !reader.IsEmptyElement && "MappingToolSelectedWellSettings" == reader.Name)
          this.MappingToolSelectedWellSettings.Read(reader);
      }

      // Parameter display is read before raw data, matching the order in Write rather than the
      // property order.
      this.ParameterDisplaySettings.Read(reader);

      this.RawDataDisplaySettings.Read(reader);

      if (fileVersion >= 2)
        this.OverviewDisplaySettings.Read(reader);

      // Consumes what remains up to this element's end tag.
      while (reader.Read())
      {
        if (reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.Name == Name)
          break;
      }
    }
  }
}
