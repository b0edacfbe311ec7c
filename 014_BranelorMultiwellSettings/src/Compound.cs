using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.Settings
{
    /// <summary>
    /// Settings for one compound. Its wells are kept in groups, one group per distinct dilution
    /// series. Well changes, Copy and Read raise EvtModified; plain property setters do not.
    /// </summary>
    public class Compound
    {
        public const int UnassignedCompoundID = -1;
        public readonly string Name = "Compound";

        private WellGroupCollection wellGroups;

        public Compound(int internalCompoundID)
        {
            InternalCompoundID = internalCompoundID;

            CompoundID = "";
            CompoundName = "";
            Medium = "";
            Notes = "";
            wellGroups = new WellGroupCollection();

            UseDefaultSeries = true;
            Color = Color.White;
            StockConcentration = 1;
            // -1 means no volume limit; see HasUnrestrictedVolume.
            MaxVolume = -1;
            IsControl = false;
        }

        /// <summary>
        /// The internal ID for the compound, used for indexing lists
        /// </summary>
        public int InternalCompoundID { get; set; }

        /// <summary>
        /// Display name 1
        /// </summary>
        public string CompoundID { get; set; }

        /// <summary>
        /// Display name 2
        /// </summary>
        public string CompoundName { get; set; }

        /// <summary>
        /// Medium/vehicle that the compound is in
        /// </summary>
        public string Medium { get; set; }

        /// <summary>
        /// Free text field to record notes about the compound
        /// </summary>
        public string Notes { get; set; }

        /// <summary>
        /// Wells that are assigned to this compound
        /// </summary>
        public List<int> WellIDs => wellGroups.GetWellIDs();

        /// <summary>
        /// Display color
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// Dilution series for all assigned wells
        /// </summary>
        public DilutionSeries DilutionSeries => wellGroups.GetCumulativeSeries();

        /// <summary>
        /// The doses are the same in all wells, so there is no individual step series per well
        /// </summary>
        public bool UseDefaultSeries { get; set; }

        /// <summary>
        /// Concentration of compound stock solution used for dilution
        /// </summary>
        public long StockConcentration { get; set; }

        /// <summary>
        /// Record the maximum amount of substance that is available (cell type specific compound)
        /// </summary>
        public long MaxVolume { get; set; }

        /// <summary>
        /// Normally, a certain amount of substance is available (assume pipetting allowing that amount), but sometimes unrestricted
        /// </summary>
        public bool HasUnrestrictedVolume => MaxVolume == -1;

        /// <summary>
        /// Whether this compound is a control. Can be wells with positive or negative controls or wells with only vehicle, but no compound.
        /// </summary>
        public bool IsControl { get; set; }

        /// <summary>
        /// Raised once per well operation, Copy or Read, not once per well.
        /// CopyFromDatabaseCompound does not raise it.
        /// </summary>
        public event EventHandler EvtModified;

        #region Dilution series per well

        /// <summary>
        /// The dilutions series in a single well
        /// </summary>
        public DilutionSeries WellSeries(int wellID)
        {
            // Null when the well is not assigned to this compound.
            return wellGroups.GetWellSeries(wellID);
        }

        private void SignalModified()
        {
            EvtModified?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Add a well and set the dilution series for this well
        /// </summary>
        public void AddWell(int wellID, DilutionSeries series)
        {
            // A well already held under another series is moved to the group matching the new one.
            // Groups left empty are not pruned here.
            wellGroups.AddWell(wellID, series);
            SignalModified();
        }

        /// <summary>
        /// The event fires once for the whole batch, also when wellIDs is empty.
        /// </summary>
        public void AddWells(IEnumerable<int> wellIDs, DilutionSeries series)
        {
            foreach (var id in wellIDs)
                wellGroups.AddWell(id, series);

            SignalModified();
        }

        public void ClearWells()
        {
            wellGroups.Clear();
            SignalModified();
        }

        public void RemoveWell(int wellID)
        {
            // An unknown well returns without raising EvtModified.
            if (!WellIDs.Contains(wellID))
                return;

            foreach (var wg in wellGroups)
            {
                if (wg.IDs.Contains(wellID))
                    wg.IDs.Remove(wellID);
            }

            // Drops groups emptied above. The collection's RemoveAll also rebuilds the cached well
            // list and cumulative series; removing from IDs directly does neither.
            wellGroups.RemoveAll(x => x.IDs.Count == 0);
            SignalModified();
        }

        /// <summary>
        /// Change the dilution series for one well (move the well to the correct well group)
        /// </summary>
        public void SetDilutionSeriesForWell(int id, DilutionSeries series)
        {
            wellGroups.SetDilutionSeriesForWell(id, series);
            SignalModified();
        }

        public void SetDilutionSeriesForWells(IEnumerable<int> ids, DilutionSeries series)
        {
            foreach (var id in ids)
                wellGroups.SetDilutionSeriesForWell(id, series);

            SignalModified();
        }

        #endregion

        /// <summary>
        /// Determine the maximum number of doses for any well (to give the same amount of doses for analysis)
        /// </summary>
        public int GetDosePerWellCount()
        {
            // No groups gives 0. All groups must hold the same number of doses; groups with 3 and
            // 4 doses throw.
            if (wellGroups.Count == 0) return 0;
            if (wellGroups.Select(x => x.DilutionSeries.Count).Distinct().Count() > 1)
                throw new Exception("Unequal dilution series count in well groups");
            return wellGroups[0].DilutionSeries.Count;
        }

        #region copy

        public void Copy(Compound source)
        {
            InternalCompoundID = source.InternalCompoundID;

            CompoundID = source.CompoundID;
            CompoundName = source.CompoundName;
            Medium = source.Medium;
            Notes = source.Notes;
            // A fresh collection keeps this compound from sharing group objects with the source.
            // Adding wells one by one puts wells with equal series into one group again.
            wellGroups = new WellGroupCollection();
            foreach (var wellID in source.WellIDs)
            {
                var series = source.WellSeries(wellID);
                wellGroups.AddWell(wellID, series);
            }

            Color = source.Color;
            UseDefaultSeries = source.UseDefaultSeries;
            StockConcentration = source.StockConcentration;
            MaxVolume = source.MaxVolume;
            IsControl = source.IsControl;

            SignalModified();
        }

        /// <summary>
        /// Copy compound details read from databse (doesn't cover layout and internal ID)
        /// </summary>
        public void CopyFromDatabaseCompound(CompoundMeta source)
        {
            CompoundID = source.CompoundID;
            CompoundName = source.CompoundName;
            Medium = source.Medium;
            Notes = source.Notes;
            StockConcentration = source.StockConcentration;
            IsControl = source.IsControl;
        }

        #endregion

        public List<int> GetWellsWithSeries(DilutionSeries series)
        {
            return wellGroups.GetWellsWithSeries(series);
        }

        public List<List<int>> GetGroupedWells()
        {
            return wellGroups.Select(x => x.IDs).ToList();
        }

        /// <summary>
        /// SerialIDs at specific dose index for NEX. HashSet removes duplicates and allows fast comparison to identify duplicate values over wells
        /// </summary>
        public HashSet<string> GetDoseLabelsAtIndex(int doseIndex)
        {
            // Groups with no dose at doseIndex are skipped. With groups of 2 and 4 doses, index 3
            // yields only the second group's label.
            HashSet<string> result = new HashSet<string>();
            foreach (var group in wellGroups)
            {
                if (group.DilutionSeries.Count > doseIndex)
                    result.Add(group.DilutionSeries.DoseAtIndex(doseIndex).Label);
            }

            return result;
        }

        #region read/write

        /// <summary>
        /// Written as an attribute; Read does not check it.
        /// </summary>
        private const int writeVersion = 5;

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(Name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            writer.WriteElementString("InternalCompoundID", InternalCompoundID.ToString());
            writer.WriteElementString("CompoundID", CompoundID);
            writer.WriteElementString("CompoundName", CompoundName);
            writer.WriteElementString("Medium", Medium);
            writer.WriteElementString("StockConcentration", StockConcentration.ToString());
            writer.WriteElementString("MaxVolume", MaxVolume.ToString());
            writer.WriteElementString("Notes", Notes);
            writer.WriteElementString("UseDefaultSeries", UseDefaultSeries.ToString());
            writer.WriteElementString("IsControl", IsControl.ToString());

            // Color is not written, so Read keeps the current color.
            wellGroups.Write(writer);

            writer.WriteEndElement();
        }

        public void Read(XmlReader reader)
        {
            // Expects the reader just before the Compound start tag; this Read moves onto it. Any
            // other element name throws FieldAccessException.
            reader.Read();
            reader.IsStartElement();
            if (this.Name != reader.Name)
                throw new FieldAccessException("Cannot read Compound from settings file.");
            while (reader.Read())
            {
                // Stops at the Compound end tag. Empty elements are skipped, so those fields keep
                // their current values.
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.Name == Name)
                        break;
                }
                else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    // Malformed numbers or booleans throw FormatException from Parse and leave the
                    // compound partly read.
                    if ("InternalCompoundID" == reader.Name)
                        InternalCompoundID = int.Parse(reader.ReadString());
                    else if ("CompoundID" == reader.Name)
                        CompoundID = reader.ReadString();
                    else if ("CompoundName" == reader.Name)
                        CompoundName = reader.ReadString();
                    else if ("Medium" == reader.Name)
                        Medium = reader.ReadString();
                    else if ("StockConcentration" == reader.Name)
                        StockConcentration = long.Parse(reader.ReadString());
                    else if ("MaxVolume" == reader.Name)
                        MaxVolume = long.Parse(reader.ReadString());
                    else if ("Notes" == reader.Name)
                        Notes = reader.ReadString();
                    else if ("Wells" == reader.Name)
                    {
                        // legacy
                        wellGroups.Clear();
                        // Older flat well list. Each well gets an empty numeric series, so all
                        // of them end up in one group.
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.EndElement)
                            {
                                if (reader.Name == "Wells")
                                    break;
                            }
                            else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                            {
                                if ("WellID" == reader.Name)
                                    wellGroups.AddWell(int.Parse(reader.ReadString()), new DilutionSeries(DilutionSeries.enSeriesType.Numeric));
                            }
                        }
                    }
                    else if (WellGroupCollection.Name == reader.Name)
                    {
                        wellGroups.Read(reader);
                    }
                    else if ("UseDefaultSeries" == reader.Name)
                        UseDefaultSeries = bool.Parse(reader.ReadString());
                    else if ("IsControl" == reader.Name)
                        IsControl = bool.Parse(reader.ReadString());
                }
            }

            // One event after the whole read, not per field.
            SignalModified();
        }

        #endregion
    }
}
