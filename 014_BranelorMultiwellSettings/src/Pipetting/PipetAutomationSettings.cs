/*
 * Holds the settings for an automated pipetting run: volumes, compounds with their dilution
 * series, labware chosen from a pipettor's labware catalogue, slot allocations, per-compound
 * preparation steps, two script texts and pipetting parameters. The constructor fills defaults,
 * Read and Write move the whole state to and from an XML element named PipetAutomationSettings,
 * and ReadFromFile and WriteToFile wrap that element in a root element. Labware is stored by
 * OpentronsID and resolved again through GetLabware, so loaded or copied settings point at the
 * instances held by the current Pipettor. Compounds must be filled before the well allocation and
 * preparation steps, because both look compounds up in that collection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Branelor.Multiwell.Utilities;
using GalmeNex;
using static Branelor.Multiwell.Settings.ExperimentSettings;

namespace Branelor.Multiwell.Settings.Pipetting
{
    /// <summary>
    /// Plain settings object whose list and dictionary members are get-only, so Read and the Copy
    /// methods clear and refill them in place rather than replacing them.
    /// </summary>
    public class PipetAutomationSettings: ICompoundSettings
    {

        #region CONST

        /// <summary>
        /// Element name checked by Read and emitted by Write; Read's main loop also stops at the
        /// end tag with this name.
        /// </summary>
        private const string name = "PipetAutomationSettings";
        /// <summary>
        /// Written as the Version attribute; Read compares the stored version against 3 to decide
        /// whether the legacy LiquidTrash rule applies.
        /// </summary>
        private const int writeVersion = 5;
        public const string PreparationScriptName = "Preparation";
        public const string ApplicationScriptName = "Application";

        #endregion


        #region MEMBERS

        public long TransferVolumeToMeaWell { get; set; }  //µl

        public long TargetVolumePerMeaWell { get; set; }   //µl

        public int PrepareWellVolumeGraceFactorInPercent { get; set; }

        /// <summary>
        /// Get-only collection; Read, Copy and CopyCompoundDefinition clear it and add fresh
        /// Compound instances, so outside references to the collection stay valid.
        /// </summary>
        public  CompoundCollection Compounds { get; }
        
        public bool CumulativeDilutionSeries { get; set; }
     
        /// <summary>
        /// Get-only; SetDefaultDilutionSeries and CopyGlobalSettings copy values into this instance
        /// instead of swapping it, and Read clears and refills it.
        /// </summary>
        public DilutionSeries DefaultDilutionSeries { get; }

        public List<CompoundMeta> CompoundsInDatabase { get; }

        public InfoLabware CompoundHolder{get; set;}  //The labware on the pipettor deck where vials are located

        public InfoLabware MixingPlate{ get; set; } //The plate on which solutins are prepared


        public InfoLabware LiquidTrash { get; set; }
        public InfoLabware Reservoir { get; set; }

        public InfoLabware TipRack { get; set; }

        public WellAllocationInfo WellAllocation { get; set; }

        public string PreparationScript { get; set; }

        public string ApplicationScript { get; set; }

        public InfoPipettor Pipettor { get; set; }

        /// <summary>
        /// Maps a slot number to the labware placed there; Write emits the entries sorted by slot,
        /// and Read rebuilds them from the Count attribute.
        /// </summary>
        public Dictionary<int, InfoLabware> PreparationLabwareAllocation { get; }

        public Dictionary<int, InfoLabware> ApplicationLabwareAllocation { get; }

        public bool AdvancedMode { get; set; }

        /// <summary>
        /// One entry per compound, pairing it with an ordered chain of steps in which the first is
        /// an InitialPrepareStep and each later step is built from the one before it.
        /// </summary>
        public List<(Compound compound, List<PrepareStep> steps)> PrepareSteps { get; }

        public bool FirstConsolidateThenDispense { get; set; }

        /// <summary>
        /// Only settable inside the class; Write emits it, and the constructor's value is what a
        /// new instance starts with.
        /// </summary>
        public int ProtocolApiVersion { get; private set; }

        public int MeaPlateWellCount { get; set; }

        public double PipetteHeightIn96Well { get; set; }

        public double PipetteHeightIn24Well { get; set; }

        public double PipetteHeightInCompoundHolder { get; set; }

        public double PipetteMeaFlowRate { get; set; }

        public bool UseMultiPipetteFor24Well { get; set; }

        public int MixStepsMea { get; set; }

        public int MixStepsPrep { get; set; }

        public bool UsePipettingLid { get; set; }

        #endregion


        #region CONSTRUCTION

        /// <summary>
        /// Pipettor must be created before the labware lookups below, because each of them indexes
        /// its AvailableLabware catalogue.
        /// </summary>
        public PipetAutomationSettings()
        {
            TransferVolumeToMeaWell = 20;
            TargetVolumePerMeaWell = 200;
            MeaPlateWellCount = 96;
            ProtocolApiVersion = 2; //Default, since all versions up to 3 do not have this parameter at all.


            // Starts from the 1-to-10 default series with the false flag passed to
            // GetDilutionSeriesDefault1To10.
            DefaultDilutionSeries = GetDilutionSeriesDefault1To10(false);
            Compounds = new CompoundCollection();
            CompoundsInDatabase = new List<CompoundMeta>();
            Pipettor = new InfoPipettor();
            PreparationLabwareAllocation = new Dictionary<int, InfoLabware>();
            ApplicationLabwareAllocation = new Dictionary<int, InfoLabware>();

            // Indexing with [0] takes the first catalogue entry of each type and throws if that
            // type's list is empty.
            CompoundHolder = Pipettor.AvailableLabware[InfoLabware.enLabwareType.CompoundHolder][0];
            // Find returns null when no labware of that type has an OpentronsID containing both
            // substrings, leaving MixingPlate null.
            MixingPlate = Pipettor.AvailableLabware[InfoLabware.enLabwareType.MixPlate].Find(x => x.OpentronsID.Contains("axygen") && x.OpentronsID.Contains("deep"));
            // The tip rack is the first one whose MaxWellVolume equals 300, or null if none does.
            TipRack = Pipettor.AvailableLabware[InfoLabware.enLabwareType.TipRack].Find(x => x.MaxWellVolume == 300);
            LiquidTrash = Pipettor.AvailableLabware[InfoLabware.enLabwareType.Trash][0];
            Reservoir = Pipettor.AvailableLabware[InfoLabware.enLabwareType.Reservoir][0];
            WellAllocation = new WellAllocationInfo();
            AdvancedMode = false;
            PrepareWellVolumeGraceFactorInPercent = 15; //Always at least one x% more solution is prepared
            CumulativeDilutionSeries = true;
            PrepareSteps = new List<(Compound compound, List<PrepareStep> steps)>();
            FirstConsolidateThenDispense = false;
            PipetteHeightIn96Well = 6.5;
            PipetteHeightIn24Well = 7;
            PipetteHeightInCompoundHolder = 1;
            PipetteMeaFlowRate = 0.6;
            UseMultiPipetteFor24Well = true;
            MixStepsMea = 3;
            MixStepsPrep = 3;
            UsePipettingLid = true;
        }

        #endregion


        #region METHODS
        /// <summary>
        /// Copies the given series into the existing DefaultDilutionSeries object so the get-only
        /// reference never changes.
        /// </summary>
        public void SetDefaultDilutionSeries(DilutionSeries series)
        {
            DefaultDilutionSeries.Copy(series);
        }

        /// <summary>
        /// Returns 0 without compounds; in cumulative mode it returns the largest
        /// DilutionSeries.Count minus one across compounds, otherwise 1. Example: two compounds
        /// with series counts 5 and 7 in cumulative mode give max(4, 6) = 6.
        /// </summary>
        public int GetTotalNumberOfDilutions()
        {
            return Compounds.Count == 0 ? 0 :
                              CumulativeDilutionSeries ? Compounds.Max(x => x.DilutionSeries.Count - 1) : 1;
        }


        /// <summary>
        /// Counterpart of WriteToFile: IsStartElement positions the reader on the root element, and
        /// Read then steps into it to find the PipetAutomationSettings child.
        /// </summary>
        public void ReadFromFile(string fileName)
        {
            using (XmlReader reader = XmlReader.Create(fileName))
            {
                reader.IsStartElement();
                Read(reader);
            }
        }

        /// <summary>
        /// Expects the reader on the parent of the PipetAutomationSettings element; the Read call
        /// moves inside it and IsStartElement skips whitespace to reach the settings element.
        /// Elements that are absent or empty keep their current values, and unknown elements are
        /// passed over.
        /// </summary>
        public void Read(XmlReader reader)
        {
            reader.Read();
            reader.IsStartElement();
            int version;



            if (PipetAutomationSettings.name == reader.Name)
            {
                // An empty settings element carries no fields, so every member keeps its prior or
                // default value.
                if (reader.IsEmptyElement)
                {
                    return;
                }

                // A missing Version attribute makes Int32.Parse receive null and throw.
                version = Int32.Parse(reader.GetAttribute("Version"));
            }
            else
            {
                throw new FieldAccessException("Cannot read PipetAutomationSettings from settings file.");
            }

            // Each field branch reads its own text or children, and the next Read continues after
            // it until the settings end tag.
            while (reader.Read())
            {
                //Check to avoid infinite loop
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == PipetAutomationSettings.name)
                {
                    break;
                }

                // Empty elements are skipped entirely, so an empty field element leaves that
                // property unchanged.
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("TransferVolumeToMeaWell" == reader.Name)
                    {
                        // ReadString reads the element's text content; a value that is not an
                        // integer throws FormatException.
                        TransferVolumeToMeaWell = Int64.Parse(reader.ReadString());
                    }
                    else if ("TargetVolumePerMeaWell" == reader.Name)
                    {
                        TargetVolumePerMeaWell = Int64.Parse(reader.ReadString());
                    }
                    else if ("PrepareWellVolumeGraceFactorInPercent" == reader.Name)
                    {
                        PrepareWellVolumeGraceFactorInPercent = Int32.Parse(reader.ReadString());
                    }
                    else if ("Compounds" == reader.Name)
                    {
                        Compounds.Clear();

                        while (reader.Read())
                        {
                            //Check to avoid infinite loop
                            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Compounds")
                            {
                                break;
                            }

                            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && "Compound" == reader.Name)
                            {
                                // The Color attribute has to be taken before compound.Read moves
                                // the reader away from this element's attributes.
                                string color = reader.GetAttribute("Color");
                                // The compound is created with ID -1 and filled from the XML that
                                // follows.
                                Compound compound = new Compound(-1);
                                compound.Read(reader);
                                // Restores the colour from the signed ARGB integer written by
                                // Write through Color.ToArgb.
                                compound.Color = System.Drawing.Color.FromArgb(Int32.Parse(color));
                                Compounds.Add(compound);
                            }
                        }
                    }
                    else if ("CumulativeDilutionSeries" == reader.Name)
                    {
                        CumulativeDilutionSeries = Boolean.Parse(reader.ReadString());
                    }
                    else if ("DilutionSeries" == reader.Name)
                    {
                        DefaultDilutionSeries.Clear();
                        // Without a Type attribute the series type becomes Numeric rather
                        // than keeping its earlier value.
                        DilutionSeries.enSeriesType type = DilutionSeries.enSeriesType.Numeric;
                        // Read ignores the Count attribute that Write emits and collects Dilution
                        // elements until the DilutionSeries end tag.
                        string typeString = reader.GetAttribute("Type");
                        if (typeString != null)
                        {
                            // Enum.Parse throws if the text does not match a member name of
                            // enSeriesType.
                            type = (DilutionSeries.enSeriesType)Enum.Parse(typeof(DilutionSeries.enSeriesType), typeString);
                        }

                        DefaultDilutionSeries.SeriesType = type;
                        while (reader.Read())
                        {
                            //Check to avoid infinite loop
                            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "DilutionSeries")
                            {
                                break;
                            }

                            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                            {
                                if ("Dilution" == reader.Name)
                                {
                                    string dilutionString = reader.ReadString();
                                    // The control and wash-out labels are turned back into their
                                    // special entries; any other label is handed to Add as a
                                    // dilution string.
                                    if (dilutionString == DilutionSeries.ControlLabel)
                                    {
                                        DefaultDilutionSeries.AddControl();
                                    }
                                    else if (dilutionString == DilutionSeries.WashOutLabel)
                                    {
                                        DefaultDilutionSeries.AddWashOut();
                                    }
                                    else
                                    {
                                        DefaultDilutionSeries.Add(dilutionString);
                                    }
                                }
                            }
                        }
                    }
                    else if ("CompoundHolder" == reader.Name)
                    {
                        // The stored text is treated as an OpentronsID and resolved to the
                        // pipettor's instance through GetLabware.
                        CompoundHolder = GetLabware(reader.ReadString());
                    }
                    else if ("MixingPlate" == reader.Name)
                    {
                        MixingPlate = GetLabware(reader.ReadString());
                    }
                    else if ("LiquidTrash" == reader.Name)
                    {
                        LiquidTrash = GetLabware(reader.ReadString());
                        if (version < 3)
                        {
                            //Legacy settings file. We did not have other solutions to place liquid trash so we will just use one of them. The
                            //Legacy LiquidTrash was located in slot 3 in the derived class PipetSettings.
                            Reservoir = GetLabware(LiquidTrash.OpentronsID);
                        }
                    }
                    else if ("Reservoir" == reader.Name)
                    {
                        Reservoir = GetLabware(reader.ReadString());
                    }
                    else if ("TipRack" == reader.Name)
                    {
                        TipRack = GetLabware(reader.ReadString());
                    }
                    else if ("WellAllocation" == reader.Name)
                    {
                        // Steps from the WellAllocation element onto its content before handing
                        // over; Compounds is passed so allocations can refer to compounds read
                        // earlier, which holds because Write emits Compounds first.
                        reader.Read();
                        WellAllocation.Read(reader, Compounds);
                    }
                    else if ("PreparationScript" == reader.Name)
                    {
                        PreparationScript = reader.ReadString();
                    }
                    else if ("ApplicationScript" == reader.Name)
                    {
                        ApplicationScript = reader.ReadString();
                    }
                    else if ("PreparationLabwareAllocation" == reader.Name)
                    {
                        PreparationLabwareAllocation.Clear();
                        // The Count attribute drives the loop, and each ReadToFollowing advances
                        // to the next Labware element, which carries its slot number as an
                        // attribute.
                        int countLabware = Int32.Parse(reader.GetAttribute("Count"));
                        for (int i = 0; i < countLabware; i++)
                        {
                            reader.ReadToFollowing("Labware");
                            int slot = Int32.Parse(reader.GetAttribute("Slot"));

                            // The parsed labware is used only for its OpentronsID and is then
                            // replaced by the matching pipettor instance, or a new one if none
                            // matches.
                            InfoLabware labware = InfoLabware.Create(reader);
                            labware = GetLabware(labware.OpentronsID);

                            // Dictionary.Add throws ArgumentException if two Labware elements name
                            // the same slot.
                            PreparationLabwareAllocation.Add(slot, labware);
                        }
                    }
                    else if ("ApplicationLabwareAllocation" == reader.Name)
                    {
                        ApplicationLabwareAllocation.Clear();
                        // Same Count-driven pattern as the preparation allocation, filling the
                        // application slots.
                        int countLabware = Int32.Parse(reader.GetAttribute("Count"));
                        for (int i = 0; i < countLabware; i++)
                        {
                            reader.ReadToFollowing("Labware");
                            int slot = Int32.Parse(reader.GetAttribute("Slot"));

                            InfoLabware labware = InfoLabware.Create(reader);
                            labware = GetLabware(labware.OpentronsID);

                            ApplicationLabwareAllocation.Add(slot, labware);
                        }
                    }
                    else if ("AdvancedMode" == reader.Name)
                    {
                        AdvancedMode = Boolean.Parse(reader.ReadString());
                    }
                    else if ("PrepareSteps" == reader.Name)
                    {
                        PrepareSteps.Clear();
                        // The outer Count gives the number of compounds, and each
                        // CompoundPrepareSteps element has its own Count of steps and a
                        // CompoundID.
                        int countCompounds = Int32.Parse(reader.GetAttribute("Count"));
                        for (int c = 0; c < countCompounds; c++)
                        {
                            reader.ReadToFollowing("CompoundPrepareSteps");
                            int countSteps = Int32.Parse(reader.GetAttribute("Count"));
                            string compoundID = reader.GetAttribute("CompoundID");

                            // Matches the compound by CompoundID among the compounds read earlier;
                            // FirstOrDefault yields null when no compound has that ID.
                            Compound compound = Compounds.FirstOrDefault(x => x.CompoundID == compoundID);
                            List<PrepareStep> steps = new List<PrepareStep>();
                            for (int s = 0; s < countSteps; s++)
                            {
                                // Rebuilds the chain: the first step is an InitialPrepareStep for
                                // the compound, each later one is constructed from the step before
                                // it. Example: three steps give InitialPrepareStep, then
                                // PrepareStep(step 0), then PrepareStep(step 1).
                                PrepareStep newStep = s == 0 ? new InitialPrepareStep(compound) : new PrepareStep(steps[s - 1]);
                                // GetLabware is passed as a delegate so the step can resolve its
                                // labware IDs against the pipettor catalogue.
                                newStep.Read(reader, GetLabware);
                                steps.Add(newStep);
                            }

                            PrepareSteps.Add((compound, steps));
                        }
                    }
                    else if ("MeaPlateWellCount" == reader.Name)
                    {
                        MeaPlateWellCount = Int32.Parse(reader.ReadString());
                    }
                    else if ("PipetteHeightIn96Well" == reader.Name)
                    {
                        // Invariant culture matches Write, so the decimal point reads the same
                        // whatever the machine's locale.
                        PipetteHeightIn96Well = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    }
                    else if ("PipetteHeightIn24Well" == reader.Name)
                    {
                        PipetteHeightIn24Well = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    }
                    else if ("PipetteMeaFlowRate" == reader.Name)
                    {
                        PipetteMeaFlowRate = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    }
                    else if ("FirstConsolidateThenDispense" == reader.Name)
                    {
                        FirstConsolidateThenDispense = Boolean.Parse(reader.ReadString());
                    }
                    else if ("UseMultiPipetteFor24Well" == reader.Name)
                    {
                        UseMultiPipetteFor24Well = Boolean.Parse(reader.ReadString());
                    }
                    else if ("PipetteHeightInCompoundHolder" == reader.Name)
                    {
                        PipetteHeightInCompoundHolder = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    }
                    else if ("MixStepsMea" == reader.Name)
                    {
                        MixStepsMea = Int32.Parse(reader.ReadString());
                    }
                    else if ("MixStepsPrep" == reader.Name)
                    {
                        MixStepsPrep = Int32.Parse(reader.ReadString());
                    }
                    else if ("UsePipettingLid" == reader.Name)
                    {
                        UsePipettingLid = Boolean.Parse(reader.ReadString());
                    }
            
                }
            }
        }

        /// <summary>
        /// Searches the labware lists of every type and returns the first with the given
        /// OpentronsID; if Pipettor is null or nothing matches, a new labware is built from the ID
        /// with InfoLabware.Create.
        /// </summary>
        private InfoLabware GetLabware(string opentronsID)
        {
            //We always take the labware from the pipettor. We just need to ensure that we respect any property changes the user may
            //have already done (like Labware Well Geometry).
            return Pipettor?.AvailableLabware.SelectMany(x => x.Value).FirstOrDefault(x => x.OpentronsID == opentronsID) ?? InfoLabware.Create(opentronsID);
        }

        /// <summary>
        /// Wraps the settings element in a MultiwellPipetSettings root with indentation;
        /// ReadFromFile expects this layout.
        /// </summary>
        public void WriteToFile(string fileName)
        {
            XmlWriterSettings wrSettings = new XmlWriterSettings();
            wrSettings.Indent = true;

            using (XmlWriter writer = XmlWriter.Create(fileName, wrSettings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("MultiwellPipetSettings");
                Write(writer);
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        /// <summary>
        /// The order matters for Read: Compounds is emitted before WellAllocation and PrepareSteps,
        /// which look compounds up by the time they are read.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(PipetAutomationSettings.name);
            writer.WriteAttributeString("Version", PipetAutomationSettings.writeVersion.ToString());
            writer.WriteElementString("TransferVolumeToMeaWell", TransferVolumeToMeaWell.ToString());
            writer.WriteElementString("TargetVolumePerMeaWell", TargetVolumePerMeaWell.ToString());
            writer.WriteElementString("MeaPlateWellCount", MeaPlateWellCount.ToString());
            writer.WriteElementString("PrepareWellVolumeGraceFactorInPercent", PrepareWellVolumeGraceFactorInPercent.ToString());

            writer.WriteStartElement("Compounds");
            writer.WriteAttributeString("Count", Compounds.Count.ToString());
            foreach (Compound compound in Compounds)
            {
                writer.WriteStartElement("Compound");
                // The colour is an attribute on the Compound element so Read can pick it up before
                // the compound parses its own content.
                writer.WriteAttributeString("Color", compound.Color.ToArgb().ToString());
                compound.Write(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteElementString("CumulativeDilutionSeries", CumulativeDilutionSeries.ToString());
            writer.WriteStartElement("DilutionSeries");
            // The series type is stored as the enum member name, which Read turns back with
            // Enum.Parse.
            writer.WriteAttributeString("Type", DefaultDilutionSeries.SeriesType.ToString());
            writer.WriteAttributeString("Count", DefaultDilutionSeries.Count.ToString());

            foreach (InfoDose dilution in DefaultDilutionSeries)
            {
                writer.WriteElementString("Dilution", dilution.Label);
            }

            writer.WriteEndElement();
            // Labware is written as text that Read hands to GetLabware as an OpentronsID.
            writer.WriteElementString("CompoundHolder", CompoundHolder.ToString());
            writer.WriteElementString("MixingPlate", MixingPlate.ToString());
            writer.WriteElementString("LiquidTrash", LiquidTrash.ToString());
            writer.WriteElementString("Reservoir", Reservoir.ToString());
            writer.WriteElementString("TipRack", TipRack.ToString());
            // An empty Snippets element is written; Read skips empty elements, so it changes
            // nothing when loaded.
            writer.WriteStartElement("Snippets");
            writer.WriteEndElement();
            writer.WriteStartElement("WellAllocation");
            WellAllocation.Write(writer);
            writer.WriteEndElement();
            // The scripts go into CDATA sections so their multi-line text is kept as written.
            writer.WriteStartElement("PreparationScript"); //YAML files are quite multi-line centric.
            writer.WriteCData(PreparationScript);
            writer.WriteEndElement();
            writer.WriteStartElement("ApplicationScript"); //YAML files are quite multi-line centric.
            writer.WriteCData(ApplicationScript);
            writer.WriteEndElement();
            writer.WriteStartElement("PreparationLabwareAllocation");
            writer.WriteAttributeString("Count", PreparationLabwareAllocation.Count.ToString());
            // Slots are written in ascending order, which keeps the output stable regardless of
            // the dictionary's insertion order.
            foreach (int slot in PreparationLabwareAllocation.Keys.OrderBy(x => x))
            {
                writer.WriteStartElement("Labware");
                writer.WriteAttributeString("Slot", slot.ToString());
                PreparationLabwareAllocation[slot].Write(writer);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteStartElement("ApplicationLabwareAllocation");
            writer.WriteAttributeString("Count", ApplicationLabwareAllocation.Count.ToString());
            foreach (int slot in ApplicationLabwareAllocation.Keys.OrderBy(x => x))
            {
                writer.WriteStartElement("Labware");
                writer.WriteAttributeString("Slot", slot.ToString());
                ApplicationLabwareAllocation[slot].Write(writer);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteElementString("AdvancedMode", AdvancedMode.ToString());
            writer.WriteStartElement("PrepareSteps");
            writer.WriteAttributeString("Count", PrepareSteps.Count.ToString());
            foreach (var item in PrepareSteps)
            {
                writer.WriteStartElement("CompoundPrepareSteps");
                // Steps are tied to their compound by CompoundID, which Read uses to find the
                // compound again.
                writer.WriteAttributeString("CompoundID", item.compound.CompoundID);
                writer.WriteAttributeString("Count", item.steps.Count.ToString());
                foreach (PrepareStep step in item.steps)
                {
                    step.Write(writer);
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteElementString("FirstConsolidateThenDispense", FirstConsolidateThenDispense.ToString());
            // Invariant culture keeps the decimal separator a point, matching Double.Parse in
            // Read.
            writer.WriteElementString("PipetteHeightIn24Well", PipetteHeightIn24Well.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("PipetteHeightIn96Well", PipetteHeightIn96Well.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("PipetteHeightInCompoundHolder", PipetteHeightInCompoundHolder.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("PipetteMeaFlowRate", PipetteMeaFlowRate.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("UseMultiPipetteFor24Well", UseMultiPipetteFor24Well.ToString());
            writer.WriteElementString("MixStepsMea", MixStepsMea.ToString());
            writer.WriteElementString("MixStepsPrep", MixStepsPrep.ToString());
            writer.WriteElementString("UsePipettingLid", UsePipettingLid.ToString());
            writer.WriteElementString("ProtocolApiVersion", ProtocolApiVersion.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Order matters: the pipettor is replaced first so that every GetLabware call below
        /// resolves against it, and compounds are copied before the preparation steps so those
        /// steps can find them by CompoundID.
        /// </summary>
        public void Copy(PipetAutomationSettings other, bool copyPipettor=false)
        {
            if (copyPipettor)
            {
                // Assigns the same InfoPipettor reference, so both settings objects then share one
                // pipettor.
                Pipettor = other.Pipettor;
            }
            CopyGlobalSettings(other);
            CopyCompoundDefinition(other, true);
            CompoundsInDatabase.Clear();
            CompoundsInDatabase.AddRange(other.CompoundsInDatabase); //We can copy the references, since CompoundMeta is an immutable type
            PreparationScript = other.PreparationScript;
            ApplicationScript = other.ApplicationScript;



            PreparationLabwareAllocation.Clear();
            foreach (var item in other.PreparationLabwareAllocation)
            {
                // Each allocation is rebuilt from the other's OpentronsID, so the values are this
                // object's pipettor instances rather than the other's.
                PreparationLabwareAllocation.Add(item.Key, GetLabware(item.Value.OpentronsID));
            }
            ApplicationLabwareAllocation.Clear();
            foreach (var item in other.ApplicationLabwareAllocation)
            {
                ApplicationLabwareAllocation.Add(item.Key, GetLabware(item.Value.OpentronsID));
            }
            PrepareSteps.Clear();
            // Each compound's chain is rebuilt the same way Read builds it: an InitialPrepareStep
            // first, then each step constructed from the previous step of the source chain.
            foreach (var otherStep in other.PrepareSteps) //compound array
            {
                Compound newCompound = Compounds.FirstOrDefault(x => x.CompoundID == otherStep.compound.CompoundID); //It is possible, that the settings have been created on a different systems where the compound order differs.
                if (newCompound == null) //Should never happen, since we copied the compound definition
                {
                    // Fallback when no copied compound has the same CompoundID: a detached copy of
                    // the source compound is used instead.
                    newCompound = new Compound(-1); //ID does not matter when we do not have to write back the settings
                    newCompound.Copy(otherStep.compound);
                }
                var targetSteps = new List<PrepareStep>();
                for (int i = 0; i < otherStep.steps.Count; i++)
                {
                    var otherPrepareStep = otherStep.steps[i];
                    PrepareStep newStep = i==0?new InitialPrepareStep(newCompound):new PrepareStep(otherStep.steps[i-1]);
                    // The step receives this object's preparation allocation, which is why the
                    // allocations are filled before the steps.
                    newStep.Copy(otherPrepareStep, PreparationLabwareAllocation);

                    if (newStep is InitialPrepareStep ips)
                    {
                        // Source and target plates are re-resolved by OpentronsID so the copied
                        // steps refer to labware from this object's pipettor.
                        ips.SourcePlate = GetLabware(ips.SourcePlate.OpentronsID);
                    }

                    newStep.TargetPlate = GetLabware(newStep.TargetPlate.OpentronsID);
                    targetSteps.Add(newStep);
                }

                PrepareSteps.Add((newCompound, targetSteps));
            }
        }

        /// <summary>
        /// Copies the volumes, flags, pipetting parameters and the default dilution series; labware
        /// is matched by OpentronsID through GetLabware instead of sharing the other object's
        /// instances.
        /// </summary>
        public void CopyGlobalSettings(PipetAutomationSettings other)
        {
            TransferVolumeToMeaWell = other.TransferVolumeToMeaWell;
            TargetVolumePerMeaWell = other.TargetVolumePerMeaWell;
            MeaPlateWellCount = other.MeaPlateWellCount;
            PrepareWellVolumeGraceFactorInPercent = other.PrepareWellVolumeGraceFactorInPercent;
            CompoundHolder = GetLabware(other.CompoundHolder.OpentronsID);
            MixingPlate = GetLabware(other.MixingPlate.OpentronsID);
            LiquidTrash = GetLabware(other.LiquidTrash.OpentronsID);
            Reservoir = GetLabware(other.Reservoir.OpentronsID);
            TipRack = GetLabware(other.TipRack.OpentronsID);
            AdvancedMode = other.AdvancedMode;
            PipetteHeightIn24Well = other.PipetteHeightIn24Well;
            PipetteHeightIn96Well = other.PipetteHeightIn96Well;
            PipetteHeightInCompoundHolder = other.PipetteHeightInCompoundHolder;
            PipetteMeaFlowRate = other.PipetteMeaFlowRate;
            FirstConsolidateThenDispense = other.FirstConsolidateThenDispense;
            UseMultiPipetteFor24Well = other.UseMultiPipetteFor24Well;
            CumulativeDilutionSeries = other.CumulativeDilutionSeries;
            // Values are copied into the existing DefaultDilutionSeries object, keeping the
            // get-only reference.
            DefaultDilutionSeries.Copy(other.DefaultDilutionSeries);
            MixStepsMea = other.MixStepsMea;
            MixStepsPrep = other.MixStepsPrep;
            UsePipettingLid = other.UsePipettingLid;
        }

        /// <summary>
        /// Replaces the compounds with new copies, each created with ID -1 and then filled by
        /// Compound.Copy, so the two settings objects do not share Compound instances.
        /// </summary>
        public void CopyCompoundDefinition(PipetAutomationSettings other, bool copyWellAllocation)
        {
            Compounds.Clear();
            foreach (Compound otherCompound in other.Compounds)
            {
                Compound compound = new Compound(-1);
                compound.Copy(otherCompound);
                Compounds.Add(compound);
            }

            if (copyWellAllocation)
            {
                // The new Compounds collection is passed so the copied well allocation can refer
                // to this object's compound copies.
                WellAllocation.Copy(other.WellAllocation, Compounds);
            }
        }

        #endregion

        #region STATIC MEMBERS

        /// <summary>
        /// A 24-well plate gives 500 and any other well count gives 200; for example a 96-well
        /// plate returns 200, the same value the constructor sets.
        /// </summary>
        public static int GetDefaultTargetVolumePerMeaWell(InfoPlate meaPlate)
        {
            return meaPlate.WellCount == 24 ? 500 : 200;
        }

        /// <summary>
        /// A 24-well plate gives 2430 and any other well count gives 360; a 96-well plate therefore
        /// returns 360.
        /// </summary>
        public static int GetMaxVolumePerMeaWell(GalmeNex.InfoPlate meaPlate)
        {
            return meaPlate.WellCount == 24 ? 2430 : 360;
        }

        #endregion
    }
}
