/*
 * Builds lists of EventDefinition objects for a digital channel. Each definition matches one bit:
 * a Start event fires when the bit is set and a Stop event when it is clear. Three bit layouts are
 * covered: the current one, one marked as before CMOS V1.19.0, and one marked as before V1.31.0,
 * and the caller picks the set of methods to use. Every method takes a caller-owned event ID
 * counter by ref and pre-increments it once per definition, so IDs keep rising across successive
 * calls and depend on the order of those calls. Apart from that counter, the only shared state is
 * the readonly bit tables and constants.
 */
using System.Collections.Generic;
using System.Linq;
using Branelor.DigitalEventTool;
using Branelor.Multiwell.Utilities;


namespace Branelor.Multiwell.FileIO
{
  public static class DigitalEventConfigurator
  {
    #region Event Definitions (CMOS V1.19.0 and after)

    /// <summary>
    /// Input bits 0 to 15 of the 32-entry BitStates list. Labels number the bits from 1 by
    /// subtracting the first table entry, so bit 0 becomes "Digital In 1" and bit 15 becomes
    /// "Digital In 16".
    /// </summary>
    static private readonly int[] digitalInBits = Enumerable.Range(0,16).ToArray();
    /// <summary>
    /// Output bits use the same positions 0 to 15 and the same label numbering as the inputs, but
    /// on the digital output channel passed in.
    /// </summary>
    static private readonly int[] digitalOutBits = Enumerable.Range(0, 16).ToArray();

    /// <summary>
    /// Bit positions used by the stimulator and marker methods. Each constant produces one
    /// Start/Stop pair of definitions that tests only that bit.
    /// </summary>
    const int blankingSwitchBit = 0;
    const int activationSwitchBit = 3;
    const int selectionSwitchBit = 4;
    const int markerBit = 7;

    /// <summary>
    /// Make event definitions for digital input channel.
    /// </summary>
    /// <param name="eventID">incremented event ID</param>
    /// <returns>EventDefinitions created</returns>
    static public List<EventDefinition> MakeDigitalInEventDefinitions(ref int eventID, int channelID)
    {
      // Yields two definitions per input bit, Start then Stop, so the 16 bits give 32 definitions
      // and advance eventID by 32. For example, eventID 10 on entry produces IDs 11 to 42 and
      // leaves the caller's counter at 42.
      List<EventDefinition> definitions = new List<EventDefinition>();
      foreach (int bit in digitalInBits)
      {
        EventDefinition eventDefinition = new EventDefinition();
        // The pre-increment gives the first definition one more than the value passed in and
        // leaves the counter at the last ID used, so the next call continues without reusing an
        // ID.
        eventDefinition.EventID = ++eventID;
        eventDefinition.DigitalChannelID = channelID;
        // The label number is bit + 1 - digitalInBits[0]. For example, bit 5 gives "Digital In 6
        // Event Start".
        eventDefinition.Label = "Digital In " + (bit + 1 - digitalInBits[0]) + " Event Start";
        eventDefinition.CombineMode = enCombineMode.cmValue;
        // All 32 positions start as ignored so that only the single bit set below decides a match.
        // ToList builds a new list for each definition, so no two definitions share a BitStates
        // list.
        eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 32).ToList();
        // Start event: requires the bit to be set.
        eventDefinition.BitStates[bit] = enBitState.bsBitSet;
        definitions.Add(eventDefinition);

        eventDefinition = new EventDefinition();
        eventDefinition.EventID = ++eventID;
        eventDefinition.DigitalChannelID = channelID;
        eventDefinition.Label = "Digital In " + (bit + 1 - digitalInBits[0]) + " Event Stop";
        eventDefinition.CombineMode = enCombineMode.cmValue;
        // The Stop definition gets its own fresh list with the same single bit, now required to be
        // clear.
        eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 32).ToList();
        eventDefinition.BitStates[bit] = enBitState.bsBitNotSet;
        definitions.Add(eventDefinition);
      }
      return definitions;
    }

    /// <summary>
    /// Start-only variant of MakeDigitalInEventDefinitions: one definition per input bit, 16 in
    /// all, advancing eventID by 16. Its labels and bit states match the Start entries of the
    /// paired method, but its IDs come from wherever the counter stands.
    /// </summary>
    static public List<EventDefinition> MakeDigitalInStartEventDefinitions(ref int eventID, int channelID)
    {
      List<EventDefinition> definitions = new List<EventDefinition>();
      foreach (int bit in digitalInBits)
      {
        EventDefinition eventDefinition = new EventDefinition();
        eventDefinition.EventID = ++eventID;
        eventDefinition.DigitalChannelID = channelID;
        eventDefinition.Label = "Digital In " + (bit + 1 - digitalInBits[0]) + " Event Start";
        eventDefinition.CombineMode = enCombineMode.cmValue;
        eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 32).ToList();
        eventDefinition.BitStates[bit] = enBitState.bsBitSet;
        definitions.Add(eventDefinition);
      }
      return definitions;
    }

    /// <summary>
    /// Make event definitions for digital output channel.
    /// </summary>
    /// <param name="eventID">incremented event ID</param>
    /// <returns>EventDefinitions created</returns>
    static public List<EventDefinition> MakeDigitalOutEventDefinitions(ref int eventID, int channelID)
    {
      // Same Start/Stop pattern as the input method, run over digitalOutBits with "Digital Out"
      // labels. It produces 32 definitions and advances eventID by 32; for example, bit 2 gives
      // "Digital Out 3 Event Start" with bit 2 set.
      List<EventDefinition> definitions = new List<EventDefinition>();
      foreach (int bit in digitalOutBits)
      {
        EventDefinition eventDefinition = new EventDefinition();
        eventDefinition.EventID = ++eventID;
        eventDefinition.DigitalChannelID = channelID;
        eventDefinition.Label = "Digital Out " + (bit + 1 - digitalOutBits[0]) + " Event Start";
        eventDefinition.CombineMode = enCombineMode.cmValue;
        eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 32).ToList();
        eventDefinition.BitStates[bit] = enBitState.bsBitSet;
        definitions.Add(eventDefinition);

        eventDefinition = new EventDefinition();
        eventDefinition.EventID = ++eventID;
        eventDefinition.DigitalChannelID = channelID;
        eventDefinition.Label = "Digital Out " + (bit + 1 - digitalOutBits[0]) + " Event Stop";
        eventDefinition.CombineMode = enCombineMode.cmValue;
        eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 32).ToList();
        eventDefinition.BitStates[bit] = enBitState.bsBitNotSet;
        definitions.Add(eventDefinition);
      }
      return definitions;
    }

    /// <summary>
    /// Builds six definitions in a fixed order: blanking Start and Stop, activation Start and Stop,
    /// then selection Start and Stop. eventID advances by 6, so entering with 42 yields IDs 43 to
    /// 48.
    /// </summary>
    static public List<EventDefinition> MakeStgEventDefinitions(ref int eventID, int channelID)
    {
      List<EventDefinition> definitions = new List<EventDefinition>();

      EventDefinition eventDefinition = new EventDefinition();
      eventDefinition.EventID = ++eventID;
      eventDefinition.DigitalChannelID = channelID;
      eventDefinition.Label = "Stimulator Blanking Start";
      eventDefinition.CombineMode = enCombineMode.cmValue;
      eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 32).ToList();
      // Blanking tests bit 0, the same bit as "Digital In 1" in the current input layout, but on
      // whatever channel ID the caller passes.
      eventDefinition.BitStates[blankingSwitchBit] = enBitState.bsBitSet;
      definitions.Add(eventDefinition);
      eventDefinition = new EventDefinition();
      eventDefinition.EventID = ++eventID;
      eventDefinition.DigitalChannelID = channelID;
      eventDefinition.Label = "Stimulator Blanking Stop";
      eventDefinition.CombineMode = enCombineMode.cmValue;
      eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 32).ToList();
      eventDefinition.BitStates[blankingSwitchBit] = enBitState.bsBitNotSet;
      definitions.Add(eventDefinition);

      eventDefinition = new EventDefinition();
      eventDefinition.EventID = ++eventID;
      eventDefinition.DigitalChannelID = channelID;
      eventDefinition.Label = "Stimulator Activation Switch Start";
      eventDefinition.CombineMode = enCombineMode.cmValue;
      eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 32).ToList();
      // Activation tests bit 3 alone; all other positions are ignored.
      eventDefinition.BitStates[activationSwitchBit] = enBitState.bsBitSet;
      definitions.Add(eventDefinition);

      eventDefinition = new EventDefinition();
      eventDefinition.EventID = ++eventID;
      eventDefinition.DigitalChannelID = channelID;
      eventDefinition.Label = "Stimulator Activation Switch Stop";
      eventDefinition.CombineMode = enCombineMode.cmValue;
      eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 32).ToList();
      eventDefinition.BitStates[activationSwitchBit] = enBitState.bsBitNotSet;
      definitions.Add(eventDefinition);

      eventDefinition = new EventDefinition();
      eventDefinition.EventID = ++eventID;
      eventDefinition.DigitalChannelID = channelID;
      eventDefinition.Label = "Stimulator Selection Switch Start";
      eventDefinition.CombineMode = enCombineMode.cmValue;
      eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 32).ToList();
      // Selection tests bit 4.
      eventDefinition.BitStates[selectionSwitchBit] = enBitState.bsBitSet;
      definitions.Add(eventDefinition);

      eventDefinition = new EventDefinition();
      eventDefinition.EventID = ++eventID;
      eventDefinition.DigitalChannelID = channelID;
      eventDefinition.Label = "Stimulator Selection Switch Stop";
      eventDefinition.CombineMode = enCombineMode.cmValue;
      eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 32).ToList();
      eventDefinition.BitStates[selectionSwitchBit] = enBitState.bsBitNotSet;
      definitions.Add(eventDefinition);

      return definitions;
    }

    /// <summary>
    /// Two definitions on markerBit (7): Start when it is set and Stop when it is clear. eventID
    /// advances by 2.
    /// </summary>
    static public List<EventDefinition> MakeStgMarkerEventDefinitions(ref int eventID, int channelID)
    {
      List<EventDefinition> definitions = new List<EventDefinition>();
      EventDefinition eventDefinition = new EventDefinition();
      eventDefinition.EventID = ++eventID;
      eventDefinition.DigitalChannelID = channelID;
      eventDefinition.Label = "Stimulator Marker Signal Start";
      eventDefinition.CombineMode = enCombineMode.cmValue;
      eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 32).ToList();
      eventDefinition.BitStates[markerBit] = enBitState.bsBitSet;
      definitions.Add(eventDefinition);

      eventDefinition = new EventDefinition();
      eventDefinition.EventID = ++eventID;
      eventDefinition.DigitalChannelID = channelID;
      eventDefinition.Label = "Stimulator Marker Signal Stop";
      eventDefinition.CombineMode = enCombineMode.cmValue;
      eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 32).ToList();
      eventDefinition.BitStates[markerBit] = enBitState.bsBitNotSet;
      definitions.Add(eventDefinition);

      return definitions;
    }

    #endregion

    #region Event Definitions (CMOS before V1.19.0)

    /// <summary>
    /// In this older layout the 16 inputs occupy bits 16 to 31 of the 32-entry list. Subtracting
    /// the first entry (16) still labels bit 16 as "Digital In 1" and bit 31 as "Digital In 16".
    /// </summary>
    static private readonly int[] digitalInBitsPreV11190 = Enumerable.Range(16,16).ToArray();
    /// <summary>
    /// Outputs stay at bits 0 to 15, the same as in the current layout.
    /// </summary>
    static private readonly int[] digitalOutBitsPreV11190 = Enumerable.Range(0, 16).ToArray();

    /// <summary>
    /// Same values as the current stimulator and marker constants (0, 3, 4, 7), kept under separate
    /// names for this layout.
    /// </summary>
    const int blankingSwitchBitPreV11190 = 0;
    const int activationSwitchBitPreV11190 = 3;
    const int selectionSwitchBitPreV11190 = 4;
    const int markerBitPreV11190 = 7;

    /// <summary>
    /// Make event definitions for digital input channel.
    /// </summary>
    /// <param name="eventID">incremented event ID</param>
    /// <returns>EventDefinitions created</returns>
    static public List<EventDefinition> MakeDigitalInEventDefinitionsPreV11190(ref int eventID, int channelID)
    {
      // Same Start/Stop pairing as MakeDigitalInEventDefinitions, but over bits 16 to 31. For
      // example, bit 20 gives the label "Digital In 5" with index 20 set or clear. This yields 32
      // definitions and advances eventID by 32.
      List<EventDefinition> definitions = new List<EventDefinition>();
      foreach (int bit in digitalInBitsPreV11190)
      {
        EventDefinition eventDefinition = new EventDefinition();
        eventDefinition.EventID = ++eventID;
        eventDefinition.DigitalChannelID = channelID;
        eventDefinition.Label = "Digital In " + (bit + 1 - digitalInBitsPreV11190[0]) + " Event Start";
        eventDefinition.CombineMode = enCombineMode.cmValue;
        eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 32).ToList();
        // Indexes 16 to 31 are valid only because the list built above has 32 entries.
        eventDefinition.BitStates[bit] = enBitState.bsBitSet;
        definitions.Add(eventDefinition);

        eventDefinition = new EventDefinition();
        eventDefinition.EventID = ++eventID;
        eventDefinition.DigitalChannelID = channelID;
        eventDefinition.Label = "Digital In " + (bit + 1 - digitalInBitsPreV11190[0]) + " Event Stop";
        eventDefinition.CombineMode = enCombineMode.cmValue;
        eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 32).ToList();
        eventDefinition.BitStates[bit] = enBitState.bsBitNotSet;
        definitions.Add(eventDefinition);
      }
      return definitions;
    }

    /// <summary>
    /// Start-only variant for the older input layout: 16 definitions, one per bit from 16 to 31,
    /// advancing eventID by 16.
    /// </summary>
    static public List<EventDefinition> MakeDigitalInStartEventDefinitionsPreV11190(ref int eventID, int channelID)
    {
      List<EventDefinition> definitions = new List<EventDefinition>();
      foreach (int bit in digitalInBitsPreV11190)
      {
        EventDefinition eventDefinition = new EventDefinition();
        eventDefinition.EventID = ++eventID;
        eventDefinition.DigitalChannelID = channelID;
        eventDefinition.Label = "Digital In " + (bit + 1 - digitalInBitsPreV11190[0]) + " Event Start";
        eventDefinition.CombineMode = enCombineMode.cmValue;
        eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 32).ToList();
        eventDefinition.BitStates[bit] = enBitState.bsBitSet;
        definitions.Add(eventDefinition);
      }
      return definitions;
    }

    /// <summary>
    /// Make event definitions for digital output channel.
    /// </summary>
    /// <param name="eventID">incremented event ID</param>
    /// <returns>EventDefinitions created</returns>
    static public List<EventDefinition> MakeDigitalOutEventDefinitionsPreV11190(ref int eventID, int channelID)
    {
      // Output definitions for the older layout. Because digitalOutBitsPreV11190 matches
      // digitalOutBits, the bit states and labels equal those of MakeDigitalOutEventDefinitions;
      // only the IDs differ, according to the counter.
      List<EventDefinition> definitions = new List<EventDefinition>();
      foreach (int bit in digitalOutBitsPreV11190)
      {
        EventDefinition eventDefinition = new EventDefinition();
        eventDefinition.EventID = ++eventID;
        eventDefinition.DigitalChannelID = channelID;
        eventDefinition.Label = "Digital Out " + (bit + 1 - digitalOutBitsPreV11190[0]) + " Event Start";
        eventDefinition.CombineMode = enCombineMode.cmValue;
        eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 32).ToList();
        eventDefinition.BitStates[bit] = enBitState.bsBitSet;
        definitions.Add(eventDefinition);

        eventDefinition = new EventDefinition();
        eventDefinition.EventID = ++eventID;
        eventDefinition.DigitalChannelID = channelID;
        eventDefinition.Label = "Digital Out " + (bit + 1 - digitalOutBitsPreV11190[0]) + " Event Stop";
        eventDefinition.CombineMode = enCombineMode.cmValue;
        eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 32).ToList();
        eventDefinition.BitStates[bit] = enBitState.bsBitNotSet;
        definitions.Add(eventDefinition);
      }
      return definitions;
    }

    /// <summary>
    /// Six stimulator definitions in the same order and on the same bits as
    /// MakeStgEventDefinitions, advancing eventID by 6.
    /// </summary>
    static public List<EventDefinition> MakeStgEventDefinitionsPreV11190(ref int eventID, int channelID)
    {
      List<EventDefinition> definitions = new List<EventDefinition>();

      EventDefinition eventDefinition = new EventDefinition();
      eventDefinition.EventID = ++eventID;
      eventDefinition.DigitalChannelID = channelID;
      eventDefinition.Label = "Stimulator Blanking Start";
      eventDefinition.CombineMode = enCombineMode.cmValue;
      eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 32).ToList();
      eventDefinition.BitStates[blankingSwitchBitPreV11190] = enBitState.bsBitSet;
      definitions.Add(eventDefinition);
      eventDefinition = new EventDefinition();
      eventDefinition.EventID = ++eventID;
      eventDefinition.DigitalChannelID = channelID;
      eventDefinition.Label = "Stimulator Blanking Stop";
      eventDefinition.CombineMode = enCombineMode.cmValue;
      eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 32).ToList();
      eventDefinition.BitStates[blankingSwitchBitPreV11190] = enBitState.bsBitNotSet;
      definitions.Add(eventDefinition);

      eventDefinition = new EventDefinition();
      eventDefinition.EventID = ++eventID;
      eventDefinition.DigitalChannelID = channelID;
      eventDefinition.Label = "Stimulator Activation Switch Start";
      eventDefinition.CombineMode = enCombineMode.cmValue;
      eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 32).ToList();
      eventDefinition.BitStates[activationSwitchBitPreV11190] = enBitState.bsBitSet;
      definitions.Add(eventDefinition);

      eventDefinition = new EventDefinition();
      eventDefinition.EventID = ++eventID;
      eventDefinition.DigitalChannelID = channelID;
      eventDefinition.Label = "Stimulator Activation Switch Stop";
      eventDefinition.CombineMode = enCombineMode.cmValue;
      eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 32).ToList();
      eventDefinition.BitStates[activationSwitchBitPreV11190] = enBitState.bsBitNotSet;
      definitions.Add(eventDefinition);

      eventDefinition = new EventDefinition();
      eventDefinition.EventID = ++eventID;
      eventDefinition.DigitalChannelID = channelID;
      eventDefinition.Label = "Stimulator Selection Switch Start";
      eventDefinition.CombineMode = enCombineMode.cmValue;
      eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 32).ToList();
      eventDefinition.BitStates[selectionSwitchBitPreV11190] = enBitState.bsBitSet;
      definitions.Add(eventDefinition);

      eventDefinition = new EventDefinition();
      eventDefinition.EventID = ++eventID;
      eventDefinition.DigitalChannelID = channelID;
      eventDefinition.Label = "Stimulator Selection Switch Stop";
      eventDefinition.CombineMode = enCombineMode.cmValue;
      eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 32).ToList();
      eventDefinition.BitStates[selectionSwitchBitPreV11190] = enBitState.bsBitNotSet;
      definitions.Add(eventDefinition);

      return definitions;
    }

    /// <summary>
    /// Marker Start/Stop pair on bit 7 of a 32-entry list, advancing eventID by 2.
    /// </summary>
    static public List<EventDefinition> MakeStgMarkerEventDefinitionsPreV11190(ref int eventID, int channelID)
    {
      List<EventDefinition> definitions = new List<EventDefinition>();
      EventDefinition eventDefinition = new EventDefinition();
      eventDefinition.EventID = ++eventID;
      eventDefinition.DigitalChannelID = channelID;
      eventDefinition.Label = "Stimulator Marker Signal Start";
      eventDefinition.CombineMode = enCombineMode.cmValue;
      eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 32).ToList();
      eventDefinition.BitStates[markerBitPreV11190] = enBitState.bsBitSet;
      definitions.Add(eventDefinition);

      eventDefinition = new EventDefinition();
      eventDefinition.EventID = ++eventID;
      eventDefinition.DigitalChannelID = channelID;
      eventDefinition.Label = "Stimulator Marker Signal Stop";
      eventDefinition.CombineMode = enCombineMode.cmValue;
      eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 32).ToList();
      eventDefinition.BitStates[markerBitPreV11190] = enBitState.bsBitNotSet;
      definitions.Add(eventDefinition);

      return definitions;
    }


    #endregion

    #region Event Definitions (CMOS before V1.31.0; used for 256 and 120 channel array recordings)

    /// <summary>
    /// This layout has only four output bits, 4 to 7. Subtracting the first entry (4) labels bit 4
    /// as "Digital Out 1" and bit 7 as "Digital Out 4".
    /// </summary>
    static private readonly int[] digitalOutBitsPreV131 = { 4, 5, 6, 7 };

    /// <summary>
    /// Stimulator bits 8, 9 and 10 and marker bit 14 all lie within a 16-entry BitStates list.
    /// </summary>
    const int blankingSwitchBitPreV131 = 8;
    const int activationSwitchBitPreV131 = 9;
    const int selectionSwitchBitPreV131 = 10;
    const int markerBitPreV131 = 14;

    /// <summary>
    /// Make event definitions for digital output channel.
    /// </summary>
    /// <param name="eventID">incremented event ID</param>
    /// <returns>EventDefinitions created</returns>
    static public List<EventDefinition> MakeDigitalOutEventDefinitionsPreV131(ref int eventID, int channelID)
    {
      // Produces eight definitions, a Start/Stop pair for each of bits 4 to 7, and advances
      // eventID by 8. For example, eventID 0 on entry gives IDs 1 to 8.
      List<EventDefinition> definitions = new List<EventDefinition>();
      foreach (int bit in digitalOutBitsPreV131)
      {
        EventDefinition eventDefinition = new EventDefinition();
        eventDefinition.EventID = ++eventID;
        eventDefinition.DigitalChannelID = channelID;
        eventDefinition.Label = "Digital Out " + (bit + 1 - digitalOutBitsPreV131[0]) + " Event Start";
        eventDefinition.CombineMode = enCombineMode.cmValue;
        // This layout builds 16-entry lists, so any bit index used here must stay below 16.
        eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 16).ToList();
        eventDefinition.BitStates[bit] = enBitState.bsBitSet;
        definitions.Add(eventDefinition);

        eventDefinition = new EventDefinition();
        eventDefinition.EventID = ++eventID;
        eventDefinition.DigitalChannelID = channelID;
        eventDefinition.Label = "Digital Out " + (bit + 1 - digitalOutBitsPreV131[0]) + " Event Stop";
        eventDefinition.CombineMode = enCombineMode.cmValue;
        eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 16).ToList();
        eventDefinition.BitStates[bit] = enBitState.bsBitNotSet;
        definitions.Add(eventDefinition);
      }
      return definitions;
    }

    /// <summary>
    /// Six stimulator definitions in the same order as the other layouts, but on bits 8, 9 and 10
    /// of 16-entry lists. eventID advances by 6.
    /// </summary>
    static public List<EventDefinition> MakeStgEventDefinitionsPreV131(ref int eventID, int channelID)
    {
      List<EventDefinition> definitions = new List<EventDefinition>();

      EventDefinition eventDefinition = new EventDefinition();
      eventDefinition.EventID = ++eventID;
      eventDefinition.DigitalChannelID = channelID;
      eventDefinition.Label = "Stimulator Blanking Start";
      eventDefinition.CombineMode = enCombineMode.cmValue;
      eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 16).ToList();
      eventDefinition.BitStates[blankingSwitchBitPreV131] = enBitState.bsBitSet;
      definitions.Add(eventDefinition);
      eventDefinition = new EventDefinition();
      eventDefinition.EventID = ++eventID;
      eventDefinition.DigitalChannelID = channelID;
      eventDefinition.Label = "Stimulator Blanking Stop";
      eventDefinition.CombineMode = enCombineMode.cmValue;
      eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 16).ToList();
      eventDefinition.BitStates[blankingSwitchBitPreV131] = enBitState.bsBitNotSet;
      definitions.Add(eventDefinition);

      eventDefinition = new EventDefinition();
      eventDefinition.EventID = ++eventID;
      eventDefinition.DigitalChannelID = channelID;
      eventDefinition.Label = "Stimulator Activation Switch Start";
      eventDefinition.CombineMode = enCombineMode.cmValue;
      eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 16).ToList();
      eventDefinition.BitStates[activationSwitchBitPreV131] = enBitState.bsBitSet;
      definitions.Add(eventDefinition);

      eventDefinition = new EventDefinition();
      eventDefinition.EventID = ++eventID;
      eventDefinition.DigitalChannelID = channelID;
      eventDefinition.Label = "Stimulator Activation Switch Stop";
      eventDefinition.CombineMode = enCombineMode.cmValue;
      eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 16).ToList();
      eventDefinition.BitStates[activationSwitchBitPreV131] = enBitState.bsBitNotSet;
      definitions.Add(eventDefinition);

      eventDefinition = new EventDefinition();
      eventDefinition.EventID = ++eventID;
      eventDefinition.DigitalChannelID = channelID;
      eventDefinition.Label = "Stimulator Selection Switch Start";
      eventDefinition.CombineMode = enCombineMode.cmValue;
      eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 16).ToList();
      eventDefinition.BitStates[selectionSwitchBitPreV131] = enBitState.bsBitSet;
      definitions.Add(eventDefinition);

      eventDefinition = new EventDefinition();
      eventDefinition.EventID = ++eventID;
      eventDefinition.DigitalChannelID = channelID;
      eventDefinition.Label = "Stimulator Selection Switch Stop";
      eventDefinition.CombineMode = enCombineMode.cmValue;
      eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 16).ToList();
      eventDefinition.BitStates[selectionSwitchBitPreV131] = enBitState.bsBitNotSet;
      definitions.Add(eventDefinition);

      return definitions;
    }

    /// <summary>
    /// Marker Start/Stop pair on bit 14. It builds 32-entry BitStates lists, while the other
    /// PreV131 methods build 16-entry ones. eventID advances by 2.
    /// </summary>
    static public List<EventDefinition> MakeStgMarkerEventDefinitionsPreV131(ref int eventID, int channelID)
    {
      List<EventDefinition> definitions = new List<EventDefinition>();
      EventDefinition eventDefinition = new EventDefinition();
      eventDefinition.EventID = ++eventID;
      eventDefinition.DigitalChannelID = channelID;
      eventDefinition.Label = "Stimulator Marker Signal Start";
      eventDefinition.CombineMode = enCombineMode.cmValue;
      eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 32).ToList();
      eventDefinition.BitStates[markerBitPreV131] = enBitState.bsBitSet;
      definitions.Add(eventDefinition);

      eventDefinition = new EventDefinition();
      eventDefinition.EventID = ++eventID;
      eventDefinition.DigitalChannelID = channelID;
      eventDefinition.Label = "Stimulator Marker Signal Stop";
      eventDefinition.CombineMode = enCombineMode.cmValue;
      eventDefinition.BitStates = Enumerable.Repeat(enBitState.bsIgnoreBit, 32).ToList();
      eventDefinition.BitStates[markerBitPreV131] = enBitState.bsBitNotSet;
      definitions.Add(eventDefinition);

      return definitions;
    }

    #endregion
  }
}
