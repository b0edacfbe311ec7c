using System;
using System.Collections.Generic;
using System.Xml;
using Branelor.Tools;
using System.Linq;

namespace Branelor.CardioFileIO
{

  /// <summary>
  /// Storage for all possible triggers for ECG
  /// </summary>
  public class PropertyExternalTriggerConfig : Property<PropertyExternalTriggerConfig>
  {
    private const string name = "ExternalTriggerConfig";
    private const int writeVersion = 1;
    private const string labelStartExperiment = "Start Experiment";
    private const string labelEndExperiment = "End Experiment";
    private const string labelStartApply = "Start Apply Phase";
    private const string labelStartMeasurement = "Start Measurement Phase";
    BiDirectionalDictionary<int, string> availableExternalTrigger = new BiDirectionalDictionary<int, string>();


    public enum enValue { All, StartExperiment, EndExperiment, StartApplyPhase, StartMeasurementPhase }
    /// <summary>
    /// Trigger events for each possible property
    /// </summary>
    public enum enTrigger { Any, None, StartExperiment, EndExperiment, StartApplyPhase, StartMeasurementPhase }


    /// <summary>
    /// Storage for trigger assign to starting an experiment
    /// </summary>
    public PropertyDigitalTrigger StartExperiment { get; private set; }
    /// <summary>
    /// Storage for trigger assign to ending an experiment
    /// </summary>
    public PropertyDigitalTrigger EndExperiment { get; private set; }
    /// <summary>
    /// Storage for trigger assign to enter SynStim mode
    /// </summary>
    public PropertyDigitalTrigger StartApplyPhase { get; private set; }
    /// <summary>
    /// Storage for trigger assign to enter Measurement mode
    /// </summary>
    public PropertyDigitalTrigger StartMeasurementPhase { get; private set; }



    /// <summary>
    /// Constructor
    /// </summary>
    public PropertyExternalTriggerConfig()
    {
      StartExperiment = new PropertyDigitalTrigger();
      // The "- 2" skips enTrigger.Any and enTrigger.None, so the four triggers get IDs 0 to 3 in
      // the order of enTrigger.
      StartExperiment.ID = (int)enTrigger.StartExperiment - 2;
      StartExperiment.Label = labelStartExperiment;
      StartExperiment.Source = PropertyDigitalTrigger.enSource.DigitalIn;

      EndExperiment = new PropertyDigitalTrigger();
      EndExperiment.Label = labelEndExperiment;
      EndExperiment.ID = (int)enTrigger.EndExperiment - 2;
      EndExperiment.Source = PropertyDigitalTrigger.enSource.DigitalIn;

      StartApplyPhase = new PropertyDigitalTrigger();
      StartApplyPhase.Label = labelStartApply;
      StartApplyPhase.ID = (int)enTrigger.StartApplyPhase - 2;
      StartApplyPhase.Source = PropertyDigitalTrigger.enSource.DigitalIn;

      StartMeasurementPhase = new PropertyDigitalTrigger();
      StartMeasurementPhase.Label = labelStartMeasurement;
      StartMeasurementPhase.ID = (int)enTrigger.StartMeasurementPhase - 2;
      StartMeasurementPhase.Source = PropertyDigitalTrigger.enSource.DigitalIn;
    }

    /// <summary>
    /// Add a dictionary of available triggers A digital trigger is an input bit (int) and an return edge (rising or falling)
    /// </summary>
    /// <param name="availableBits"></param>
    public void InitializeAvailableDigInBits(List<int> availableBits)
    {
      // Clearing first lets a repeat call replace the list rather than extend it. A duplicate bit
      // in availableBits would add the same ID twice.
      availableExternalTrigger.Clear();
      for (int i = 0; i < availableBits.Count; i++)
      {
        availableExternalTrigger.Add(GetTriggerID(availableBits[i], PropertyDigitalTrigger.enEdge.Rising), GetTriggerAS(availableBits[i], PropertyDigitalTrigger.enEdge.Rising));
        availableExternalTrigger.Add(GetTriggerID(availableBits[i], PropertyDigitalTrigger.enEdge.Falling), GetTriggerAS(availableBits[i], PropertyDigitalTrigger.enEdge.Falling));
      }
      // Defaults are only assigned when there are at least five entries, which means three or more
      // input bits. With fewer bits the existing Bit and Edge values are kept.
      if (availableExternalTrigger.Count > (int)enValue.StartMeasurementPhase)
      {
        // The default picks the Nth entry of the dictionary's value list, using the same offset of
        // 2 as the constructor. This assumes the values come back in the order they were added:
        // bit0 Rising, bit0 Falling, bit1 Rising, and so on.
        AssignTriggerToProperty(StartExperiment, availableExternalTrigger.Values.ToList()[(int)enTrigger.StartExperiment - 2]);
        AssignTriggerToProperty(EndExperiment, availableExternalTrigger.Values.ToList()[(int)enTrigger.EndExperiment - 2]);
        AssignTriggerToProperty(StartApplyPhase, availableExternalTrigger.Values.ToList()[(int)enTrigger.StartApplyPhase - 2]);
        AssignTriggerToProperty(StartMeasurementPhase, availableExternalTrigger.Values.ToList()[(int)enTrigger.StartMeasurementPhase - 2]);
      }
    }
    public void AssignTriggerToProperty(PropertyDigitalTrigger property, string trigger)
    {
      // Unknown trigger strings are ignored and leave the property unchanged.
      if (availableExternalTrigger.Values.Contains(trigger))
      {
        property.Bit = GetTriggerBit(trigger);
        property.Edge = GetTriggerEdge(trigger);
      }
    }

    public List<string> GetAvailableTrigger(PropertyDigitalTrigger triggerProperty)
    {
      List<string> availableTriggerAS = new List<string>();
      
      foreach (int triggerID in availableExternalTrigger.Keys)
      {
        int triggerBit = GetTriggerBit(triggerID);
        PropertyDigitalTrigger.enEdge triggerEdge = GetTriggerEdge(triggerID);

        // A trigger is offered if this property already uses it, or if no property uses it. This
        // keeps each bit and edge pair assigned to at most one of the four triggers.
        if ((triggerProperty.Bit == triggerBit && triggerProperty.Edge == triggerEdge) // include existing bit
          || !((StartExperiment.Bit == triggerBit && StartExperiment.Edge == triggerEdge) || // exclude other bits
               (EndExperiment.Bit == triggerBit && EndExperiment.Edge == triggerEdge) ||
               (StartApplyPhase.Bit == triggerBit && StartApplyPhase.Edge == triggerEdge) ||
               (StartMeasurementPhase.Bit == triggerBit && StartMeasurementPhase.Edge == triggerEdge)))
          availableTriggerAS.Add(availableExternalTrigger[triggerID]);
      }

      return availableTriggerAS;
    }


    public int GetTriggerBit(string trigger)
    {
      if (availableExternalTrigger.ContainsValue(trigger))
        return GetTriggerBit(availableExternalTrigger[trigger]);

      // -1 matches the unassigned bit value used by Reset.
      return -1;
    }

    public PropertyDigitalTrigger.enEdge GetTriggerEdge(string trigger)
    {
      if (availableExternalTrigger.ContainsValue(trigger))
        return GetTriggerEdge(availableExternalTrigger[trigger]);

      // Unknown labels fall back to Rising, the same edge Reset uses.
      return PropertyDigitalTrigger.enEdge.Rising;
    }

    private int GetTriggerID(int bit, PropertyDigitalTrigger.enEdge edge)
    {
      // Packs bit and edge into one ID: bit 3 with edge value 1 gives 2*3+1 = 7. This relies on
      // the edge enum holding only the values 0 and 1.
      return 2 * bit + (int)edge;
    }

    private int GetTriggerBit(int triggerID)
    {
      // Integer division drops the edge half, so ID 7 gives bit 3. This is the inverse of
      // GetTriggerID for non-negative IDs.
      return triggerID/2;
    }

    private PropertyDigitalTrigger.enEdge GetTriggerEdge(int triggerID)
    {
      // The remainder recovers the edge, so ID 7 gives edge value 1. A negative ID would give a
      // negative remainder that is not an enum member.
      return (PropertyDigitalTrigger.enEdge)(triggerID % 2);
    }

    private string GetTriggerAS(int bit, PropertyDigitalTrigger.enEdge edge)
    {
      // Labels show the bit one-based, so bit 0 appears as "Digital In 1 - Rising".
      return "Digital In " + (bit + 1) + " - " + edge;
    }

    public string GetTriggerBitDisplayLabel(PropertyDigitalTrigger triggerProperty)
    {
      return GetTriggerAS(triggerProperty.Bit, triggerProperty.Edge);
    }



    /// <summary>
    /// Reset trigger config
    /// trigger ID is restored to default
    /// </summary>
    public override void Reset()
    {
      // -1 marks the trigger as unassigned. The IDs and labels from the constructor are kept.
      StartExperiment.Bit = -1;
      StartExperiment.Edge = PropertyDigitalTrigger.enEdge.Rising;

      EndExperiment.Bit = -1;
      EndExperiment.Edge = PropertyDigitalTrigger.enEdge.Rising;

      StartApplyPhase.Bit = -1;
      StartApplyPhase.Edge = PropertyDigitalTrigger.enEdge.Rising;

      StartMeasurementPhase.Bit = -1;
      StartMeasurementPhase.Edge = PropertyDigitalTrigger.enEdge.Rising;
    }

    /// <summary>
    /// Makes a deep copy of parameter property.
    /// </summary>
    /// <param name="property">Property from which the values are copied</param>
    /// <param name="notify">Flag whether to notify all attached views</param>
    public override void DeepCopy(PropertyExternalTriggerConfig property, bool notify)
    {
      var notifyForThis = Notify;
      // Own notifications are suppressed while the child triggers copy, so that exactly one change
      // notice with LastChangedValue All is sent, and only when notify is true.
      Notify = false;

      StartExperiment.DeepCopy(property.StartExperiment, notify);
      EndExperiment.DeepCopy(property.EndExperiment, notify);
      StartApplyPhase.DeepCopy(property.StartApplyPhase, notify);
      StartMeasurementPhase.DeepCopy(property.StartMeasurementPhase, notify);

      LastChangedValue = enValue.All;

      Notify = notify;
      
      NotifyParameterChange();

      // Restores the caller's notification state after the single notice.
      Notify = notifyForThis;
    }

    /// <summary>
    /// Deep copies a property, both instances have the same settings.
    /// </summary>
    /// <returns>Copy of current PropertyExternalTriggerConfig</returns>
    public override PropertyExternalTriggerConfig DeepCopy()
    {
      // The copy does not carry over the available-trigger dictionary, so it starts empty until
      // InitializeAvailableDigInBits is called on the copy.
      return new PropertyExternalTriggerConfig { Notify = false, StartExperiment = StartExperiment.DeepCopy(), EndExperiment = EndExperiment.DeepCopy(), StartApplyPhase = StartApplyPhase.DeepCopy(), StartMeasurementPhase = StartMeasurementPhase.DeepCopy() };
    }

    /// <summary>
    /// Stores the trigger configuration in the xml structure to the output device (writer).
    /// </summary>
    /// <param name="writer">XML output device</param>
    public void Write(XmlWriter writer)
    {
      writer.WriteStartElement(name);
      // Child triggers must be written in the same order Read expects them.
      writer.WriteAttributeString("Version", writeVersion.ToString());
      StartExperiment.Write(writer);
      EndExperiment.Write(writer);
      StartApplyPhase.Write(writer);
      StartMeasurementPhase.Write(writer);
      writer.WriteEndElement();
    }


    /// <summary>
    /// Reads the trigger configuration from the xml structure of the input device (reader).
    /// </summary>
    /// <param name="reader">XML input device</param>
    public void Read(XmlReader reader)
    {
      Notify = false;
      // Advances to the config element. The reader is expected to sit just before it.
      reader.Read();

      reader.IsStartElement();

      if (name == reader.Name)
      {
        // Throws if the Version attribute is missing or not an integer.
        Version = int.Parse(reader.GetAttribute("Version"));
      }
      else
        throw (new FieldAccessException("Cannot read trigger config info from settings file."));



      // The order must match Write, because each child reads its own element in sequence.
      StartExperiment.Read(reader);
      EndExperiment.Read(reader);
      StartApplyPhase.Read(reader);
      StartMeasurementPhase.Read(reader);

      // Notification is turned back on regardless of its state before Read.
      Notify = true;
    }
  }
}
