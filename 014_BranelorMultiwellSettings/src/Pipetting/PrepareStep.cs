/*
 * Models one step of a dilution series within a linked chain of steps, with XML persistence and
 * deep copy. A step built on a Previous becomes that step's Next and takes its source plate, well
 * and concentration from the previous step's target and result. An InitialPrepareStep stores these
 * values itself. Setting TargetConcentration or TargetVolume recomputes TransferVolume and raises
 * EvtResultConcentrationChanged. Each following step then refreshes its SourceConcentration and
 * raises the event itself, so a change ripples down the chain. A step may own a sub-chain of
 * IntermediateSteps, and the last one's result becomes the step's own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Instrumentation;
using System.Xml;

namespace Branelor.Multiwell.Settings.Pipetting
{
    public class PrepareStep
    {
        /// <summary>
        /// Element name that Write emits and Read checks before reading anything.
        /// </summary>
        private const string name = nameof(PrepareStep);
        /// <summary>
        /// Version attribute for written data; Read adjusts the target volume when it loads version
        /// 1 data.
        /// </summary>
        private const int writeVersion = 2;

        private long targetConcentration;
        private long targetVolume;
        private long transferVolume;

        public event EventHandler EvtResultConcentrationChanged;

        public PrepareStep Previous { get; }
        public PrepareStep Next { get; private set; }

        /// <summary>
        /// A base step reads these source values from the previous step's target, and setting them
        /// throws. Only InitialPrepareStep overrides them as plain properties, so a step built with
        /// no previous step must be an InitialPrepareStep for these getters to work.
        /// </summary>
        public virtual int SourcePlateID
        {
            get => Previous.TargetPlateID;
            set => throw new NotSupportedException();
        }
        public int TargetPlateID { get; set; }

        public virtual (int, int) SourcePlateWellPosition
        {
            get => Previous.TargetPlateWellPosition;
            set => throw new NotSupportedException();
        }
        /// <summary>
        /// Row-major index: row * Columns + column. For example, position (2, 3) on an 8 by 12
        /// plate gives 2*12+3 = 27. Returns 0 when no plate is set.
        /// </summary>
        public int SourcePlateWellBranelorID
        {
            get
            {
                if (SourcePlate == null) return 0;
                return SourcePlateWellPosition.Item1 * SourcePlate.Columns + SourcePlateWellPosition.Item2;
            }
        }
        /// <summary>
        /// Column-major index, the order in which Opentrons lists wells: column * Rows + row. The
        /// same position (2, 3) on an 8 by 12 plate gives 3*8+2 = 26. The target-well IDs below use
        /// the same two formulas.
        /// </summary>
        public int SourcePlateWellOpentronsID
        {
            get
            {
                if (SourcePlate == null) return 0;
                return SourcePlateWellPosition.Item2 * SourcePlate.Rows + SourcePlateWellPosition.Item1;
            }
        }

        public (int, int) TargetPlateWellPosition { get; set; }
        public int TargetPlateWellBranelorID
        {
            get
            {
                if (TargetPlate == null) return 0;
                return TargetPlateWellPosition.Item1 * TargetPlate.Columns + TargetPlateWellPosition.Item2;
            }
        }
        public int TargetPlateWellOpentronsID
        {
            get
            {
                if (TargetPlate == null) return 0;
                return TargetPlateWellPosition.Item2 * TargetPlate.Rows + TargetPlateWellPosition.Item1;
            }
        }

        public virtual InfoLabware SourcePlate
        {
            get => Previous.TargetPlate;
            set => throw new NotSupportedException();
        }
        public InfoLabware TargetPlate { get; set; }

        public virtual long SourceConcentration { get; protected set; }
        /// <summary>
        /// Every set recomputes TransferVolume through its setter, which raises the change event;
        /// TargetVolume works the same way.
        /// </summary>
        public long TargetConcentration
        {
            get => this.targetConcentration;
            set
            {
                this.targetConcentration = value;
                TransferVolume = ComputeRoundedTransferVolume();
            }
        }
        public long TargetVolume
        {
            get => this.targetVolume;
            set
            {
                this.targetVolume = value;
                TransferVolume = ComputeRoundedTransferVolume();
            }
        }
        /// <summary>
        /// Total liquid in the target well after the step.
        /// </summary>
        public long IntermediateVolume => DiluentVolume + TransferVolume;

        /// <summary>
        /// Every assignment notifies listeners, including the next step in the chain, even when the
        /// value does not change.
        /// </summary>
        public long TransferVolume
        {
            get => this.transferVolume;
            private set
            {
                this.transferVolume = value;
                EvtResultConcentrationChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Liquid to add so that transfer plus diluent reach TargetVolume; when target and source
        /// concentration are equal, the stock is used neat. Example: source 1000, target 100 and
        /// volume 200 give transfer 20 and diluent 180.
        /// </summary>
        public long DiluentVolume
        {
            get
            {
                if (TargetConcentration != SourceConcentration)
                    return TargetVolume - TransferVolume;
                return 0;
            }
        }

        /// <summary>
        /// When this list is non-empty it stands in for the step's own transfer. Its first member
        /// is an InitialPrepareStep and each later member links to the one before it.
        /// </summary>
        public List<PrepareStep> IntermediateSteps { get; }
        public bool HasIntermediateSteps => IntermediateSteps.Count > 0;

        public double DilutionFactor => ComputeDilutionFactor(SourceConcentration, TargetConcentration);
        /// <summary>
        /// With intermediate steps, the result is the last one's. Otherwise it is
        /// source*transfer/(diluent+transfer) in integer arithmetic, e.g. 1000*20/200 = 100, and 0
        /// when the well would hold no liquid. Equal concentrations give zero diluent, so the
        /// result is the source itself.
        /// </summary>
        public long ResultConcentration
        {
            get
            {
                if (HasIntermediateSteps)
                    return IntermediateSteps.Last().ResultConcentration;
                if (DiluentVolume + TransferVolume == 0)
                    return 0;
                return (SourceConcentration * TransferVolume) / (DiluentVolume + TransferVolume);
            }
        }

        public string AssociatedWellSetID { get; set; }

        /// <summary>
        /// Subscribing to the previous step's event keeps SourceConcentration current.
        /// Previous.Next is overwritten, so only the most recent step built on a given step is its
        /// Next.
        /// </summary>
        public PrepareStep(PrepareStep previous)
        {
            this.IntermediateSteps = new List<PrepareStep>();

            this.Previous = previous;
            if (this.Previous != null)
            {
                this.Previous.Next = this;
                this.SourceConcentration = Previous.ResultConcentration;
                this.Previous.EvtResultConcentrationChanged += OnPreviousResultConcentrationChanged;
            }
        }

        /// <summary>
        /// Only the source concentration is refreshed here; TransferVolume keeps its value until
        /// TargetConcentration or TargetVolume is set again. Re-raising the event passes the change
        /// on to this step's own Next.
        /// </summary>
        private void OnPreviousResultConcentrationChanged(object sender, EventArgs e)
        {
            this.SourceConcentration = Previous.ResultConcentration;
            EvtResultConcentrationChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Start of a new intermediate sub-chain. The base version builds on Previous, which also
        /// makes the new step Previous's Next and subscribes it to Previous's event.
        /// </summary>
        public virtual PrepareStep CreateInitialIntermediateStep()
        {
            return new PrepareStep(Previous);
        }

        /// <summary>
        /// Ratio of target to source as doubles, e.g. 100/1000 = 0.1. Double division does not
        /// throw when the source is 0.
        /// </summary>
        private static double ComputeDilutionFactor(long sourceConcentration, long targetConcentration)
        {
            return ((double)targetConcentration) / ((double)sourceConcentration);
        }

        /// <summary>
        /// Amount of source that, once topped up to targetVolume, yields targetConcentration: the
        /// factor times the volume, or the whole volume when no dilution is needed.
        /// </summary>
        public static double ComputeTransferVolume(long sourceConcentration, long targetConcentration, double targetVolume)
        {
            double factor = ComputeDilutionFactor(sourceConcentration, targetConcentration);
            if (targetConcentration != sourceConcentration)
                return factor * targetVolume;
            else
                return targetVolume;
        }

        /// <summary>
        /// Rounds with Math.Round's default to-even rule, so 22.5 becomes 22, and clamps negative
        /// results to 0.
        /// </summary>
        private long ComputeRoundedTransferVolume()
        {
            return Math.Max(0, (long)Math.Round(ComputeTransferVolume(SourceConcentration, TargetConcentration, TargetVolume)));
        }

        /// <summary>
        /// Raises the event without changing any value, so the steps after this one re-read its
        /// result; Read calls it after loading intermediate steps.
        /// </summary>
        public void SignalIntermediateSteps()
        {
            EvtResultConcentrationChanged?.Invoke(this, EventArgs.Empty);
        }

        #region XML-IO
        /// <summary>
        /// Element order matters to Read. SourceConcentration comes before IntermediateSteps, whose
        /// first member is seeded from it. TransferVolume follows TargetConcentration and
        /// TargetVolume, so the stored value replaces the one their setters compute.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            writer.WriteElementString("SourcePlate", SourcePlate?.ToString() ?? "");
            writer.WriteElementString("SourcePlateID", SourcePlateID.ToString());
            writer.WriteElementString("SourcePlateWellRow", SourcePlateWellPosition.Item1.ToString());
            writer.WriteElementString("SourcePlateWellColumn", SourcePlateWellPosition.Item2.ToString());
            writer.WriteElementString("TargetPlate", TargetPlate?.ToString() ?? "");
            writer.WriteElementString("TargetPlateID", TargetPlateID.ToString());
            writer.WriteElementString("TargetPlateWellRow", TargetPlateWellPosition.Item1.ToString());
            writer.WriteElementString("TargetPlateWellColumn", TargetPlateWellPosition.Item2.ToString());

            writer.WriteElementString("SourceConcentration", SourceConcentration.ToString());
            writer.WriteElementString("TargetConcentration", TargetConcentration.ToString());
            writer.WriteElementString("TargetVolume", TargetVolume.ToString());
            writer.WriteElementString("TransferVolume", TransferVolume.ToString());

            writer.WriteStartElement("IntermediateSteps");
            writer.WriteAttributeString("Count", IntermediateSteps.Count.ToString());
            foreach (var step in IntermediateSteps)
                step.Write(writer);
            writer.WriteEndElement();

            // Written for reference only; Read has no branch for it and derives it again from the
            // other values.
            writer.WriteElementString("ResultConcentration", ResultConcentration.ToString());
            writer.WriteElementString("AssociatedWellSetID", AssociatedWellSetID);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Expects the reader just before a PrepareStep start element. It reads the Version
        /// attribute, then handles child elements by name until the matching end element. Unknown
        /// or empty elements are ignored, so a property whose element is empty keeps its current
        /// value.
        /// </summary>
        public void Read(XmlReader reader, Func<string, InfoLabware> labwareCreator)
        {
            // Read followed by IsStartElement moves onto the step's start element, skipping
            // whitespace; the name check that follows decides the outcome.
            reader.Read();
            reader.IsStartElement();
            int readVersion;
            if (name == reader.Name)
                readVersion = int.Parse(reader.GetAttribute("Version"));
            else
                throw new FieldAccessException("Cannot read " + nameof(PrepareStep) + " from settings file.");
            while(reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    break;
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("SourcePlate" == reader.Name)
                    {
                        var sourcePlate = reader.ReadString();
                        // Source fields are applied only to an InitialPrepareStep; for other steps
                        // the setters would throw, and the values come from Previous anyway.
                        if(this is InitialPrepareStep)
                            SourcePlate = string.IsNullOrEmpty(sourcePlate) ? null : labwareCreator(sourcePlate);
                    }
                    else if ("SourcePlateID" == reader.Name)
                    {
                        if (this is InitialPrepareStep)
                            SourcePlateID = int.Parse(reader.ReadString());
                    }
                    else if ("SourcePlateWellRow" == reader.Name)
                    {
                        if (this is InitialPrepareStep)
                        {
                            var sourcePlateWellRow = int.Parse(reader.ReadString());
                            SourcePlateWellPosition = (sourcePlateWellRow, SourcePlateWellPosition.Item2);
                        }
                    }
                    else if ("SourcePlateWellColumn" == reader.Name)
                    {
                        if (this is InitialPrepareStep)
                        {
                            var sourcePlateWellColumn = int.Parse(reader.ReadString());
                            SourcePlateWellPosition = (SourcePlateWellPosition.Item1, sourcePlateWellColumn);
                        }
                    }
                    else if ("TargetPlate" == reader.Name)
                    {
                        var targetPlate = reader.ReadString();
                        TargetPlate = string.IsNullOrEmpty(targetPlate) ? null : labwareCreator(targetPlate);
                    }
                    else if ("TargetPlateID" == reader.Name)
                    {
                        TargetPlateID = int.Parse(reader.ReadString());
                    }
                    else if ("TargetPlateWellRow" == reader.Name)
                    {
                        var targetPlateWellRow = int.Parse(reader.ReadString());
                        TargetPlateWellPosition = (targetPlateWellRow, TargetPlateWellPosition.Item2);
                    }
                    else if ("TargetPlateWellColumn" == reader.Name)
                    {
                        var targetPlateWellColumn = int.Parse(reader.ReadString());
                        TargetPlateWellPosition = (TargetPlateWellPosition.Item1, targetPlateWellColumn);
                    }
                    else if ("SourceConcentration" == reader.Name)
                    {
                        // A chained step takes its source concentration from Previous, which must
                        // already be fully read.
                        if (this is InitialPrepareStep)
                            SourceConcentration = long.Parse(reader.ReadString());
                        else
                            SourceConcentration = Previous.ResultConcentration;
                    }
                    else if ("TargetConcentration" == reader.Name)
                        TargetConcentration = long.Parse(reader.ReadString());
                    else if ("TargetVolume" == reader.Name)
                        TargetVolume = long.Parse(reader.ReadString());
                    else if ("TransferVolume" == reader.Name)
                    {
                        // For version 1 data the transfer volume is also added to the field behind
                        // TargetVolume. Writing the field directly bypasses the setter, so no
                        // recompute runs. This leaves TargetVolume including the transfer, as
                        // version 2 expects.
                        TransferVolume = long.Parse(reader.ReadString());
                        if (readVersion == 1)
                            targetVolume += TransferVolume;
                    }
                    else if ("IntermediateSteps" == reader.Name)
                    {
                        // Each intermediate step is read by a recursive Read that consumes its
                        // whole element. A count of zero is written as an empty element, which is
                        // skipped above, so any existing intermediate steps stay.
                        IntermediateSteps.Clear();
                        var numberOfIntermediates = int.Parse(reader.GetAttribute("Count"));
                        for (int i = 0; i < numberOfIntermediates; i++)
                        {
                            // The first intermediate step starts from this step's
                            // SourceConcentration, which has already been read because it comes
                            // earlier in the element order.
                            var newStep = i == 0 ? new InitialPrepareStep(SourceConcentration) : new PrepareStep(IntermediateSteps[i - 1]);
                            newStep.Read(reader, labwareCreator);
                            IntermediateSteps.Add(newStep);
                        }
                        SignalIntermediateSteps();
                    }
                    else if ("AssociatedWellSetID" == reader.Name)
                    {
                        AssociatedWellSetID = reader.ReadString();
                    }
                }
            }
        }

        /// <summary>
        /// Deep-copies other into this step, resolving plates by ID through labware, which must
        /// hold every referenced ID. Source fields are copied only when both steps are
        /// InitialPrepareSteps. Intermediate steps are rebuilt as a fresh chain. The final event
        /// lets the following steps pick up the new result.
        /// </summary>
        public void Copy(PrepareStep other, Dictionary<int, InfoLabware> labware)
        {
            if(this is InitialPrepareStep && other is InitialPrepareStep)
            {
                SourcePlateID = other.SourcePlateID;
                SourcePlate = labware[SourcePlateID];
                SourcePlateWellPosition = (other.SourcePlateWellPosition.Item1, other.SourcePlateWellPosition.Item2);
                SourceConcentration = other.SourceConcentration;
            }
            
            TargetPlateID = other.TargetPlateID;
            TargetPlate = labware[TargetPlateID];
            TargetPlateWellPosition = (other.TargetPlateWellPosition.Item1, other.TargetPlateWellPosition.Item2);
            TargetConcentration = other.TargetConcentration;
            TargetVolume = other.TargetVolume;
            // Replaces the value that the two setters above just computed, as Read does.
            TransferVolume = other.TransferVolume;

            IntermediateSteps.Clear();
            for (int i = 0; i < other.IntermediateSteps.Count; i++)
            {
                var newStep = i == 0 ? new InitialPrepareStep(SourceConcentration) : new PrepareStep(IntermediateSteps[i - 1]);
                newStep.Copy(other.IntermediateSteps[i], labware);
                IntermediateSteps.Add(newStep);
            }

            AssociatedWellSetID = other.AssociatedWellSetID;
            EvtResultConcentrationChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
