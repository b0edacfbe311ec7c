/*
 * Keeps an ordered series of doses, each an InfoDose carrying a label, a picomole amount and a
 * time range. The series holds an immutable list for order and a label dictionary for lookup, and
 * every add or remove reassigns both together. AddControl puts the control entry at index 0 and
 * AddWashOut puts the wash-out entry last, while later adds insert before the wash-out. Numeric
 * series insert doses in ascending order, labelled series keep insertion order, and series strings
 * are validated by Check before any entry is built.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Branelor.Tools;

namespace Branelor.Multiwell.Utilities
{
    /// <summary>
    /// A dose entry whose time range starts unset at -1 to -1. Label and dose are fixed, while the
    /// range and RecordingID are filled in later.
    /// </summary>
    public class InfoDose : TimeRange
    {
        public string Label { get; }
        public long DoseInPicoMole { get; }

        public int RecordingID { get; set; }

        public InfoDose(string label, long dose) : base(-1, -1)
        {
            Label = label;
            DoseInPicoMole = dose;
        }

        /// <summary>
        /// Copies only the bounds from another range, so this entry keeps its own identity in the
        /// series list and dictionary.
        /// </summary>
        public void SetTimeRange(TimeRange range)
        {
            From = range.From;
            To = range.To;
        }
    }

    public class DilutionSeries : IEnumerable<InfoDose>, IComparable<DilutionSeries> 
    {
        /// <summary>
        /// These labels are reserved: Add, Remove and Get route them to the control and wash-out
        /// handling instead of treating them as doses.
        /// </summary>
        public static readonly string ControlLabel = "Control";
        public static readonly string WashOutLabel = "Wash Out";
        public bool HasControlPhase { get; private set; }
        public bool HasWashOutPhase { get; private set; }

        public enum enSeriesType
        {
            Numeric,
            Labelled,
            None
        }

        public enSeriesType SeriesType { get; set; }

        /// <summary>
        /// Both collections are reassigned on every change. A repeated label overwrites the earlier
        /// dictionary mapping while both entries stay in the list.
        /// </summary>
        private ImmutableList<InfoDose> doseList = ImmutableList<InfoDose>.Empty;
        private ImmutableDictionary<string, InfoDose> dosesLabels = ImmutableDictionary<string, InfoDose>.Empty;
        public int Count => doseList.Count;

        public DilutionSeries(enSeriesType type = enSeriesType.Numeric)
        {
            SeriesType = type;
        }

        /// <summary>
        /// Splits on commas, trims each part and throws ArgumentException unless CheckInternal
        /// accepts the whole list for the type, so a partial series is never built.
        /// </summary>
        public DilutionSeries(string seriesString, enSeriesType type = enSeriesType.Numeric)
        {
            SeriesType = type;
            List<string> doseStrings = seriesString.Split(',').Select(x => x.Trim()).ToList();
            if (!CheckInternal(doseStrings, SeriesType))
            {
                throw new ArgumentException("Invalid series string");
            }
            else
            {
                foreach (string doseString in doseStrings)
                {
                    Add(doseString.Trim());
                }
            }
        }

        /// <summary>
        /// Adds control first, then the doses, then wash-out, so the two phases end up at the ends.
        /// Any dose of zero or less throws from Add(long).
        /// </summary>
        public DilutionSeries(IEnumerable<long> doses, bool hasControl, bool hasWashOut, enSeriesType type = enSeriesType.Numeric)
        {
            SeriesType = type;
            if (hasControl)
            {
                AddControl();
            }

            foreach (long dose in doses)
            {
                Add(dose);
            }

            if (hasWashOut)
            {
                AddWashOut();
            }
        }

        /// <summary>
        /// Unlike the string form, this adds each entry without validation, so order and the
        /// presence of a control come only from the Add rules.
        /// </summary>
        public DilutionSeries(IEnumerable<string> doses, enSeriesType type)
        {
            SeriesType = type;
            foreach (string dose in doses)
            {
                Add(dose);
            }
        }

        public DilutionSeries(DilutionSeries source)
        {
            Copy(source);
        }

        public void AddControl()
        {
            if(!HasControlPhase)
            {
                // Dose 0 keeps this entry from being picked as the insertion point for a positive
                // numeric dose, because the sorted insert looks for the first larger dose.
                InfoDose dose = new InfoDose(ControlLabel, 0);
                doseList = doseList.Insert(0, dose);
                dosesLabels =  dosesLabels.SetItem(dose.Label, dose);
                HasControlPhase = true;
            }
        }

        public void AddWashOut()
        {
            if (!HasWashOutPhase)
            {
                InfoDose dose = new InfoDose(WashOutLabel, 0);
                doseList = doseList.Add(dose);
                dosesLabels = dosesLabels.SetItem(dose.Label, dose);
                HasWashOutPhase = true;
            }
        }

        /// <summary>
        /// Converts the dose to a label with a unit suffix and throws if that fails. In a numeric
        /// series it inserts before the first larger dose, e.g. adding 50 to Control, 10, 100, Wash
        /// Out gives Control, 10, 50, 100, Wash Out. Otherwise it appends before any wash-out.
        /// Duplicate doses are not rejected.
        /// </summary>
        public void Add(long doseInPicoMole)
        {
            if(doseInPicoMole <= 0)
            {
                throw new ArgumentOutOfRangeException("doseInPicoMole", "Dose has to be larger than 0");
            }

            var success = Branelor.Tools.Convert.TryConvertDose(doseInPicoMole, out string doseWSuffix);
            if (!success.IsOK())
            {
                throw new ArgumentOutOfRangeException("doseInPicoMole", "Failed to convert dose");
            }

            InfoDose d = new InfoDose(doseWSuffix, doseInPicoMole);

            if (SeriesType == enSeriesType.Numeric)
            {
                for (int i = 0; i < doseList.Count; ++i)
                {
                    if (doseList[i].DoseInPicoMole > doseInPicoMole)
                    {
                        doseList = doseList.Insert(i, d);
                        dosesLabels = dosesLabels.SetItem(d.Label, d);
                        return;
                    }
                }
            }

            doseList = HasWashOutPhase ? doseList.Insert(doseList.Count - 1, d) : doseList.Add(d);
            dosesLabels = dosesLabels.SetItem(d.Label, d);
        }

        public void Add(string dose)
        {
            if (dose == ControlLabel)
            {
                AddControl();
                return;
            }

            if (dose == WashOutLabel)
            {
                AddWashOut();
                return;
            }

            // A string that converts to a dose goes through Add(long) whatever the series type.
            var success = Branelor.Tools.Convert.TryConvertDose(dose, out var numericDose);
            if (success.IsOK())
            {
                Add(numericDose);
                return;
            }

            // Any other label gets a dose one above the current maximum, or 1 in an empty series,
            // e.g. Control, 10 gives it 11, so it sorts after every existing dose.
            InfoDose d = doseList.Count == 0 ? new InfoDose(dose, 1) : new InfoDose(dose, doseList.Max(x => x.DoseInPicoMole) + 1);
            Add(d);
            dosesLabels = dosesLabels.SetItem(d.Label, d);
        }

        /// <summary>
        /// Control and wash-out entries are not inserted. The phase is created if it is missing,
        /// and the given entry's time range and RecordingID are copied onto the existing entry,
        /// which is how Copy carries them over. Other entries are placed as in Add(long), without
        /// the positive-dose check.
        /// </summary>
        public void Add(InfoDose dose)
        {
            if (dose.Label == ControlLabel)
            {
                if (!HasControlPhase)
                {
                    AddControl();
                }

                doseList[0].SetTimeRange(dose);
                doseList[0].RecordingID = dose.RecordingID;

                return;
            }

            if (dose.Label == WashOutLabel)
            {
                if (!HasWashOutPhase)
                {
                    AddWashOut();
                }

                doseList[doseList.Count - 1].SetTimeRange(dose);
                doseList[doseList.Count - 1].RecordingID = dose.RecordingID;

                return;
            }

            if (SeriesType == enSeriesType.Numeric)
            {
                for (int i = 0; i < doseList.Count; ++i)
                {
                    if (doseList[i].DoseInPicoMole > dose.DoseInPicoMole)
                    {
                        doseList = doseList.Insert(i, dose);
                        dosesLabels = dosesLabels.SetItem(dose.Label, dose);
                        return;
                    }
                }
            }

            doseList = HasWashOutPhase ? doseList.Insert(doseList.Count - 1, dose) : doseList.Add(dose);
            dosesLabels = dosesLabels.SetItem(dose.Label, dose);
        }

        /// <summary>
        /// Removes only the first entry with that dose and throws if none matches.
        /// </summary>
        public void Remove(long doseInPicoMole)
        {
            if (doseInPicoMole <= 0)
            {
                throw new ArgumentOutOfRangeException("doseInPicoMole", "Dose has to be larger than 0");
            }

            for (int i = 0; i < doseList.Count; ++i)
            {
                if (doseList[i].DoseInPicoMole == doseInPicoMole)
                {
                    dosesLabels = dosesLabels.Remove(doseList[i].Label);
                    doseList = doseList.RemoveAt(i);
                    return;
                }
            }
            throw new ArgumentException("Dose not found", "doseInPicoMole");
        }

        public void Remove(string dose)
        {
            if (dose == ControlLabel)
            {
                if (HasControlPhase)
                {
                    dosesLabels = dosesLabels.Remove(dose);
                    doseList = doseList.RemoveAt(0);
                    HasControlPhase = false;
                    return;
                }
                else
                {
                    throw new ArgumentException("No control phase in dilution series", "dose");
                }
            }

            if (dose == WashOutLabel)
            {
                if (HasWashOutPhase)
                {
                    dosesLabels = dosesLabels.Remove(dose);
                    doseList = doseList.RemoveAt(doseList.Count - 1);
                    HasWashOutPhase = false;
                    return;
                }
                else
                {
                    throw new ArgumentException("No wash out phase in dilution series", "dose");
                }
            }

            // Numeric parsing applies only in a numeric series; in a labelled series a dose-like
            // string is looked up by its label instead.
            var success = Branelor.Tools.Convert.TryConvertDose(dose, out var numericDose);
            if (SeriesType == enSeriesType.Numeric && success.IsOK())
            {
                Remove(numericDose);
                return;
            }

            if (dosesLabels.ContainsKey(dose))
            {
                InfoDose d = dosesLabels[dose];
                doseList = doseList.Remove(d);
                dosesLabels = dosesLabels.Remove(dose);
                return;
            }
            throw new ArgumentException("Dose not found", "dose");
        }

        /// <summary>
        /// Unlike Remove(string), a control or wash-out entry is ignored without error when that
        /// phase is absent. An entry the list doesn't contain under its default equality is removed
        /// by label, which throws if the label is unknown.
        /// </summary>
        public void Remove(InfoDose dose)
        {
            if (dose.Label == ControlLabel)
            {
                if (HasControlPhase)
                {
                    Remove(ControlLabel);
                    return;
                }
            }
            else if (dose.Label == WashOutLabel)
            {
                if (HasWashOutPhase)

                {
                    Remove(WashOutLabel);
                    return;
                }
            }
            else if (doseList.Contains(dose))
            {
                dosesLabels = dosesLabels.Remove(dose.Label);
                doseList = doseList.Remove(dose);
                return;
            }
            else
            {
                Remove(dose.Label);
            }
        }

        /// <summary>
        /// Returns the first entry with that dose, or null. Control and wash-out can't be reached
        /// this way because their dose 0 is rejected.
        /// </summary>
        public InfoDose Get(long doseInPicoMole)
        {
            if (doseInPicoMole <= 0)
            {
                throw new ArgumentOutOfRangeException("doseInPicoMole", "Dose has to be larger than 0");
            }

            foreach (InfoDose dose in doseList)
            {
                if (dose.DoseInPicoMole == doseInPicoMole)
                {
                    return dose;
                }
            }

            return null;
        }

        /// <summary>
        /// Control and wash-out throw when their phase is missing, whereas unknown or empty labels
        /// return null.
        /// </summary>
        public InfoDose Get(string dose)
        {
            if (dose == ControlLabel)
            {
                if (HasControlPhase)
                {
                    return doseList[0];
                }
                else
                {
                    throw new ArgumentException("No control phase in dilution series", "dose");
                }
            }

            if (dose == WashOutLabel)
            {
                if (HasWashOutPhase)
                {
                    return doseList[doseList.Count - 1];
                }
                else
                {
                    throw new ArgumentException("No wash out phase in dilution series", "dose");
                }
            }

            if (!string.IsNullOrEmpty(dose) && dosesLabels.ContainsKey(dose))
            {
                return dosesLabels[dose];
            }

            return null;
        }

        public void Clear()
        {
            doseList = doseList.Clear();
            dosesLabels = dosesLabels.Clear();
            HasControlPhase = false;
            HasWashOutPhase = false;
        }

        /// <summary>
        /// True for 0 whenever a control or wash-out entry exists, since both carry dose 0.
        /// </summary>
        public bool Contains(long doseInPicoMole)
        {
            return doseList.Any(x => x.DoseInPicoMole == doseInPicoMole);
        }

        public bool Contains(string dose)
        {
            if (string.IsNullOrEmpty(dose))
            {
                return false;
            }
            return dosesLabels.ContainsKey(dose);
        }

        public InfoDose this[string dose]
        {
             get
            {
                return Get(dose);
            }
        }
        public IEnumerator<InfoDose> GetEnumerator()
        {
            return doseList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)doseList).GetEnumerator();
        }

        public int IndexOf(InfoDose dose)
        {
            return doseList.IndexOf(dose);
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown label, whereas IndexOf(long) returns -1.
        /// </summary>
        public int IndexOf(string dose)
        {
            return doseList.IndexOf(dosesLabels[dose]);
        }

        public int IndexOf(long doseInPicoMole)
        {
            return doseList.FindIndex(x => x.DoseInPicoMole == doseInPicoMole);
        }

        public InfoDose DoseAtIndex(int index)
        {
            return doseList[index];
        }

        /// <summary>
        /// The separator test uses each entry's position in the full list, so no comma follows the
        /// last entry.
        /// </summary>
        public override string ToString()
        {
            string result = "";
            foreach (InfoDose dose in this)
            {
                result += dose.Label;
                if (IndexOf(dose) < Count - 1)
                {
                    result += ", ";
                }
            }
            return result;
        }

        /// <summary>
        /// Positions are still tested against the full list, so Control, A, B gives A, B.
        /// </summary>
        public string ToString(bool skipControl)
        {
            if (skipControl)
            {
                string result = "";
                foreach (InfoDose dose in this)
                {
                    if (dose.Label != ControlLabel)
                    {
                        result += dose.Label;
                        if (IndexOf(dose) < Count - 1)
                        {
                            result += ", ";
                        }
                    }
                }
                return result;
            }
            return ToString();
        }

        /// <summary>
        /// Numeric is tried first, so a string that passes both checks is reported as numeric. Both
        /// checks need Control as the first entry, so a series without it fails either way.
        /// </summary>
        public static bool TryGetSeriesType(string series, out enSeriesType type)
        {
            type = enSeriesType.Numeric;
            if (Check(series, type))
            {
                return true;
            }

            type = enSeriesType.Labelled;
            if (Check(series, type))
            {
                return true;
            }

            return false;
        }

        public static bool Check(string seriesString, enSeriesType type)
        {
            if (string.IsNullOrEmpty(seriesString))
            {
                return false;
            }
            return CheckInternal(seriesString.Split(',').Select(x => x.Trim()).ToList(), type);
        }

        /// <summary>
        /// None is validated with the labelled rules.
        /// </summary>
        private static bool CheckInternal(List<string> doses, enSeriesType type)
        {
            switch (type)
            {
                case enSeriesType.Numeric:
                    return CheckAsNumericSeries(doses);
                case enSeriesType.Labelled:
                case enSeriesType.None:
                    return CheckAsLabeledSeries(doses);
                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }
        }

        /// <summary>
        /// Requires Control at position 0 and allows Wash Out only as the last entry. Every other
        /// entry must convert to a dose strictly larger than the previous one, and starting from 0
        /// also rules out non-positive doses. A Wash Out anywhere else is treated as a dose to
        /// convert.
        /// </summary>
        private static bool CheckAsNumericSeries(List<string> doses)
        {
            long doseInPicoMole = 0;
            for (int i = 0; i < doses.Count; ++i)
            {
                string seriesString = doses[i];
                if (i == 0)
                {
                    if (seriesString != ControlLabel)
                    {
                        return false;
                    }
                }
                else if (seriesString == WashOutLabel && i == doses.Count - 1)
                {
                    continue;
                }
                else
                {
                    var success = Branelor.Tools.Convert.TryConvertDose(seriesString, out var currentDoseInPicoMole);
                    if (success.IsOK())
                    {
                        if (currentDoseInPicoMole <= doseInPicoMole)
                        {
                            return false;
                        }
                        doseInPicoMole = currentDoseInPicoMole;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            if (doses.Count != doses.Distinct().Count())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only needs a leading Control, distinct entries and no blank entry, such as the empty
        /// text between two adjacent commas; the order of the rest is free.
        /// </summary>
        private static bool CheckAsLabeledSeries(List<string> doses)
        {
            if (doses.Count == 0)
            {
                return false;
            }

            if (doses[0] != ControlLabel)
            {
                return false;
            }

            if (doses.Count != doses.Distinct().Count())
            {
                return false;
            }

            if (doses.Select(d => d.Trim()).Any(d => d.Length == 0))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Clears this series first, then re-adds fresh InfoDose copies with their time ranges and
        /// recording IDs, so changing an entry in one series leaves the other unchanged. The
        /// control and wash-out flags are restored through Add.
        /// </summary>
        public void Copy(DilutionSeries source)
        {
            Clear();
            SeriesType = source.SeriesType;
            foreach (InfoDose dose in source.doseList)
            {
                InfoDose d = new InfoDose(dose.Label, dose.DoseInPicoMole);
                d.SetTimeRange(dose);
                d.RecordingID = dose.RecordingID; 
                Add(d);
            }
        }

        public IEnumerable<string> GetLabels()
        {
            return doseList.Select(x => x.Label);
        }

        /// <summary>
        /// Not an override of object.Equals. It compares the phase flags and the labels in order,
        /// ignoring doses, time ranges and series type. A null other gives false because Count is
        /// compared with a null int?.
        /// </summary>
        public bool Equals(DilutionSeries other)
        {
            if (Count != other?.Count)
            {
                return false;
            }

            if (HasControlPhase != other.HasControlPhase || HasWashOutPhase != other.HasWashOutPhase)
            {
                return false;
            }

            List<string> doses = other.GetLabels().ToList();
            for (int i = 0; i < doseList.Count; ++i)
            {
                if (doseList[i].Label != doses[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Compares entry by entry: doses first when both series are numeric, then labels
        /// case-insensitively in the current culture. If one series is a prefix of the other, the
        /// longer is greater, e.g. A, B against A, B, C returns -1. Null sorts first.
        /// </summary>
        public int CompareTo(DilutionSeries other)
        {
            if (other == null)
            {
                return 1;
            }

            ImmutableList<InfoDose> myDoses = doseList;
            ImmutableList<InfoDose> otherDoses = other.doseList;

            for (int i = 0; i < myDoses.Count; ++i)
            {
                if (otherDoses.Count <= i)
                {
                    return 1;
                }

                var one = myDoses[i];
                var otherOne = otherDoses[i];

                if (SeriesType == enSeriesType.Numeric && other.SeriesType == enSeriesType.Numeric && one.DoseInPicoMole != otherOne.DoseInPicoMole)
                {
                    return one.DoseInPicoMole.CompareTo(otherOne.DoseInPicoMole);
                }

                if (one.Label != otherOne.Label)
                {
                    return string.Compare(one.Label, otherOne.Label, StringComparison.CurrentCultureIgnoreCase);
                }
            }

            return otherDoses.Count > myDoses.Count ? -1 : 0;
        }
    }
}
