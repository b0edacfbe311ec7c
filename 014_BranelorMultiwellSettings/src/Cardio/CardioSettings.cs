/*
 * Top-level Cardio settings: analyzer, display, report sheet, stimulator and LED stimulator
 * sections inside one versioned element. Read follows the written order. Depending on the load
 * configuration, it either reads each section or skips it when IsNextField finds that section's
 * name, so sections can be loaded selectively. Only the analyzer settings take part in experiment
 * tagging and in AlgorithmSettingsEquals.
 */
using System;
using System.Xml;
using Branelor.Multiwell.Settings.Stimulator;

namespace Branelor.Multiwell.Settings.Cardio
{
  public class CardioSettings : ApplicationSettings
  {
    public readonly String Name = "CardioSettings";
    /// <summary>
    /// Read expects LED stimulator settings only in files whose version is above 2.
    /// </summary>
    private const int writeVersion = 3;

    public CardioAnalyzerSettings AnalyzerSettings { get; set; }
    public CardioDisplaySettings DisplaySettings { get; set; }
    public sealed override StimulatorSettings StimulatorSettings { get; set; }
    public sealed override LedStimulatorSettings LedStimulatorSettings { get; set; }
		public sealed override ReportSheetSettings ReportSheetSettings { get; set; }

		public CardioSettings(Boolean isAnalyzer)
    {
      this.AnalyzerSettings = new CardioAnalyzerSettings(isAnalyzer);
      this.DisplaySettings = new CardioDisplaySettings();
      this.StimulatorSettings = new StimulatorSettings(MultiwellSettings.enApplication.Cardio);
      this.ReportSheetSettings = new ReportSheetSettings();
      this.LedStimulatorSettings = new LedStimulatorSettings();
    }

    /// <summary>
    /// Display settings can be left out. The other sections are always written, in the order Read
    /// expects.
    /// </summary>
    public override void Write(XmlWriter writer, bool writeDisplaySettings = true)
    {
      writer.WriteStartElement(Name);
      writer.WriteAttributeString("Version", writeVersion.ToString());

      this.AnalyzerSettings.Write(writer);

      if (writeDisplaySettings)
        DisplaySettings.Write(writer);

      this.ReportSheetSettings.Write(writer);

      this.StimulatorSettings.Write(writer);

      this.LedStimulatorSettings.Write(writer);

      writer.WriteEndElement();
    }

    public override void Read(XmlReader reader, LoadConfiguration config, GalmeNex.InfoPlate.enPlateLayout layout)
    {
      reader.Read();
      reader.IsStartElement();
      int version = 0;
      if (Name == reader.Name)
        version = int.Parse(reader.GetAttribute("Version"));
      else
        throw new FieldAccessException("Cannot read " + Name + " from settings file.");

      if (config.Analyzer)
        AnalyzerSettings.Read(reader, layout);
      else
      {
        // Skip moves past the whole element, which keeps the reader aligned for the next section.
        if (IsNextField(AnalyzerSettings.Name, reader))
          reader.Skip();
      }

      if (config.Displays)
        DisplaySettings.Read(reader);
      else
      {
        if (IsNextField(DisplaySettings.Name, reader))
          reader.Skip();
      }

      if (config.Report)
        ReportSheetSettings.Read(reader);
      else
      {
        if (IsNextField(ReportSheetSettings.Name, reader))
          reader.Skip();
      }

      if (config.Stimulator)
      {
        // The isAnalyzer flag given at construction is passed on to the stimulator reader.
        StimulatorSettings.Read(reader, AnalyzerSettings.IsAnalyzer);
        if (version >2)
        {
          // Any exception while reading the LED section is caught and replaced with fresh
          // defaults, so the rest of the load goes on.
          try
          {
            LedStimulatorSettings.Read(reader);
          }
          catch (System.Exception)
          {
            LedStimulatorSettings = new Multiwell.Settings.Stimulator.LedStimulatorSettings();
          }

        }
      }
      else
      {
        // In version 1 files the stimulator section may be named CardioStimulatorSettings; the
        // element is skipped under either name.
        if ((version == 1 && IsNextField("CardioStimulatorSettings", reader)) ||
          IsNextField("StimulatorSettings", reader))
          reader.Skip();
      }
    }

    public override void SetExperimentGuid(Guid experiment)
    {
      AnalyzerSettings.SetExperimentGuid(experiment);
    }

    /// <summary>
    /// Returns false for null or non-Cardio settings. Differences in the display, report or
    /// stimulator settings do not count.
    /// </summary>
    public override bool AlgorithmSettingsEquals(ApplicationSettings other)
    {
      CardioSettings otherSettings = other as CardioSettings;

      if (otherSettings == null)
        return false;

      return AnalyzerSettings.Equals(otherSettings.AnalyzerSettings);
    }

  }
}
