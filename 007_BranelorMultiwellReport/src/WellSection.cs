/*
 * Renders the per-well part of the report into a PDF chapter: a line naming the selected
 * electrodes, then an optional analysis time-range table and an optional filter-settings table.
 * Callers set the public Show flags, TimeRanges and FilterSettings before generation, and
 * DoGenerateSection reads them to decide which tables to add, each followed by a blank paragraph.
 * Selected channels come from the results object keyed by the well identifier, and their labels
 * come from the well's recording electrodes. The time-range and filter builders each pick one of
 * several layouts from the data, so a table's column count depends on the settings.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Utilities;
using GalmeNex;
using Branelor.Tools;
using Convert = Branelor.Tools.Convert;

namespace Branelor.Multiwell.Report
{
    public class WellSection : BaseSection
    {
        private readonly InfoWell well;
        protected readonly ResultsCompound results;
        protected WellIdentifier wellID;

        public int SignalExponent { get; set; }
        public long Tick { get; set; }
        public long ConversionFactor { get; set; }
        public bool ShowResultTable { get; set; }
        public bool ShowTimeRangeTable { get; set; }
        public Dictionary<string, TimeRange> TimeRanges { get; set; }
        public bool ShowFilterTable { get; set; }
        public SpectralFilterAlgorithmSettings FilterSettings { get; set; }
        public bool ShowActiveChannels { get; set; }

        /// <summary>
        /// Only derived classes construct this; the base receives the title "Well &lt;label&gt;"
        /// and the compound ID. SignalExponent and Tick get fixed defaults, TimeRanges starts
        /// empty, and flags not set here start false.
        /// </summary>
        protected WellSection(InfoWell well, WellIdentifier wellID, ResultsCompound results, string compoundID) : base("Well " + well.Label, compoundID)
        {
            this.well = well;
            this.results = results;
            SignalExponent = -12;
            Tick = 50;
            this.wellID = wellID;
            TimeRanges = new Dictionary<string, TimeRange>();

            ShowActiveChannels = false;
        }

        /// <summary>
        /// Content is added in PDF order: the electrode line always comes first, then the optional
        /// tables.
        /// </summary>
        protected override void DoGenerateSection(Chapter chapter, PdfWriter writer)
        {
            //electrode selection
            Paragraph p = MakeSelectedElectrodeParagraph();
            chapter.Add(p);
            // The newline paragraph after each block adds vertical space before the next one.
            chapter.Add(new Paragraph("\n"));

            //time range
            if (ShowTimeRangeTable)
            {
                // MakeTimeRangeTable calls First() on TimeRanges, which throws on an empty
                // collection, so the count must be checked first.
                if (TimeRanges.Count > 0)
                {
                    PdfPTable t = MakeTimeRangeTable();
                    chapter.Add(t);
                    chapter.Add(new Paragraph("\n"));
                }
            }

            if (ShowFilterTable && FilterSettings != null)
            {
                // FilterSettings is null-checked first because MakeFilterTable and its helpers
                // dereference it directly; when no filter is active, no table is drawn.
                if (FilterSettings.HighPassActive || FilterSettings.LowPassActive || FilterSettings.NotchActive)
                {
                    PdfPTable t = MakeFilterTable();
                    chapter.Add(t);
                    chapter.Add(new Paragraph("\n"));
                }
            }
        }

        /// <summary>
        /// Labels follow the order of well.RecordingElectrodes, not the order of the selected list;
        /// e.g. selected {3, 1} with electrodes 1 "A" and 3 "B" gives "Selected Electrodes: A, B".
        /// The title turns plural only when a second label is appended, and selected channels that
        /// match no electrode leave the label text empty.
        /// </summary>
        private Paragraph MakeSelectedElectrodeParagraph()
        {
            var p = new Paragraph();
            List<int> selectedChannels = GetSelectedChannels();
            string tit = "Selected Electrode: ";
            var labels = "";
            if (selectedChannels.Count == 0)
            {
                labels = "None";
            }
            else
            {
                foreach (InfoElectrode ele in well.RecordingElectrodes)
                {
                    if (selectedChannels.Contains(ele.ChannelID))
                    {
                        if (labels.Length > 0)
                        {
                            tit = "Selected Electrodes: ";
                            labels += ", ";
                        }
                        labels += ele.Label;
                    }
                }
            }

            p.Add(new Phrase(tit + labels + "\n", ReportGenerator.NormalFont));
            return p;
        }

        /// <summary>
        /// Returns the list stored in results itself, not a copy, so a caller's changes show up in
        /// results; a well with no entry gets a new empty list.
        /// </summary>
        protected List<int> GetSelectedChannels()
        {
            if (!results.SelectedChannels.ContainsKey(wellID))
            {
                return new List<int>();
            }

            return results.SelectedChannels[wellID];
        }

        /// <summary>
        /// Returns the label of the first recording electrode with that channel ID, or "N/A" when
        /// none matches.
        /// </summary>
        protected string GetChannelLabel(int channel)
        {
            foreach (InfoElectrode ie in well.RecordingElectrodes)
            {
                if (ie.ChannelID == channel)
                {
                    return ie.Label;
                }
            }
            return "N/A";
        }

        //time range table
        private PdfPTable MakeTimeRangeTable()
        {
            //check all doses have the same range
            //if yes -> one row in the table only
            //else -> one row per range (dose)
            long firstFrom = TimeRanges.Values.First().From;
            long firstTo = TimeRanges.Values.First().To;

            // Both From and To must equal the first range for the single-row layout; e.g. two
            // doses each with From 0 and To 600 share one row, while 0–600 and 600–1200 give the
            // per-dose table.
            if (TimeRanges.Values.All(x => x.From == firstFrom && x.To == firstTo))
            {
                return MakeTimeRangeCommonTable();
            }

            return MakeTimeRangePerDoseTable();
        }

        /// <summary>
        /// Single-row layout: start and duration come from the first range, which the caller has
        /// found equal to every other range.
        /// </summary>
        private PdfPTable MakeTimeRangeCommonTable()
        {
            var t = new PdfPTable(2);
            t.DefaultCell.PaddingBottom = 5f;
            t.DefaultCell.PaddingLeft = 5f;
            // KeepTogether asks iText to move the whole table to the next page rather than split
            // it.
            t.KeepTogether = true;

            //header
            t.AddCell(new Phrase("Analysis Start", ReportGenerator.TableHeaderFont));
            t.AddCell(new Phrase("Analysis Duration", ReportGenerator.TableHeaderFont));

            long start = TimeRanges.Values.First().From;
            // A zero start is written literally as "0 s"; any other start goes through
            // Convert.Time.
            if (start == 0)
            {
                t.AddCell(new Phrase("0 s", ReportGenerator.NormalFont));
            }
            else
            {
                t.AddCell(new Phrase(Convert.Time(start), ReportGenerator.NormalFont));
            }
            t.AddCell(new Phrase(Convert.Time(TimeRanges.Values.First().Duration),  ReportGenerator.NormalFont));
            return t;
        }

        /// <summary>
        /// One row per dose, in the dictionary's enumeration order, with the same zero-start
        /// handling as the common table.
        /// </summary>
        private PdfPTable MakeTimeRangePerDoseTable()
        {
            var t = new PdfPTable(3);
            t.DefaultCell.PaddingBottom = 5f;
            t.DefaultCell.PaddingLeft = 5f;
            t.KeepTogether = true;

            //header
            t.AddCell(new Phrase("Dose", ReportGenerator.TableHeaderFont));
            t.AddCell(new Phrase("Analysis Start", ReportGenerator.TableHeaderFont));
            t.AddCell(new Phrase("Analysis Duration", ReportGenerator.TableHeaderFont));

            foreach (string doseLabel in TimeRanges.Keys)
            {
                t.AddCell(new Phrase(doseLabel, ReportGenerator.NormalFont));
                long start = TimeRanges[doseLabel].From;
                if (start == 0)
                {
                    t.AddCell(new Phrase("0 s", ReportGenerator.NormalFont));
                }
                else
                {
                    t.AddCell(new Phrase(Convert.Time(start), ReportGenerator.NormalFont));
                }
                t.AddCell(new Phrase(Convert.Time(TimeRanges[doseLabel].Duration),  ReportGenerator.NormalFont));
            }

            return t;
        }

        

        //filter settings table
        private PdfPTable MakeFilterTable()
        {
            // The layout is chosen in this order: notch alone gives two columns; any active high-
            // or low-pass of a Chebyshev family gives the five-column table with ripple;
            // everything else uses four columns.
            if (this.FilterSettings.NotchActive && !this.FilterSettings.HighPassActive && !this.FilterSettings.LowPassActive)
            {
                return MakeNotchFilterTable();
            }

            if (this.HasChebyshevFilter())
            {
                return this.MakeChebychevFilterTable();
            }

            return this.MakeRegularFilterTable();
        }

        private bool HasChebyshevFilter()
        {
            // && binds tighter than ||, so a Chebyshev family counts only for a pass that is
            // active.
            return this.FilterSettings.HighPassActive && IsChebyshevFilter(this.FilterSettings.HighPassFamilyType) ||
                   this.FilterSettings.LowPassActive && IsChebyshevFilter(this.FilterSettings.LowPassFamilyType);
        }

        private bool IsChebyshevFilter(SpectralFilterAlgorithmSettings.enFamilyType family)
        {
            return family == SpectralFilterAlgorithmSettings.enFamilyType.ChebyshevI ||
                   family == SpectralFilterAlgorithmSettings.enFamilyType.ChebyshevII;
        }

        private PdfPTable MakeNotchFilterTable()
        {
            // The object initializer sets the same padding and KeepTogether as the other table
            // builders.
            var t = new PdfPTable(2)
            {
                DefaultCell = { PaddingBottom = 5f, PaddingLeft = 5f },
                KeepTogether = true
            };
            t.AddCell(new Phrase("Filter", ReportGenerator.TableHeaderFont));
            t.AddCell(new Phrase("Frequency [Hz]", ReportGenerator.TableHeaderFont));
            t.AddCell(new Phrase("Notch", ReportGenerator.NormalFont));
            // InvariantCulture keeps a dot as the decimal separator whatever the machine's locale.
            t.AddCell(new Phrase(this.FilterSettings.NotchFrequency.ToString(CultureInfo.InvariantCulture),
                ReportGenerator.NormalFont));
            return t;
        }

        /// <summary>
        /// Rows come in the fixed order high-pass, low-pass, notch, and each emits exactly five
        /// cells so iText, which fills cells left to right, keeps the columns aligned.
        /// </summary>
        private PdfPTable MakeChebychevFilterTable()
        {
            var t = new PdfPTable(5);
            t.DefaultCell.PaddingBottom = 5f;
            t.DefaultCell.PaddingLeft = 5f;
            t.KeepTogether = true;

            //header
            t.AddCell(new Phrase("Filter", ReportGenerator.TableHeaderFont));
            t.AddCell(new Phrase("Type", ReportGenerator.TableHeaderFont));
            t.AddCell(new Phrase("Frequency [Hz]", ReportGenerator.TableHeaderFont));
            t.AddCell(new Phrase("Order", ReportGenerator.TableHeaderFont));
            t.AddCell(new Phrase("Ripple [dB]", ReportGenerator.TableHeaderFont));

            if (this.FilterSettings.HighPassActive)
            {
                t.AddCell(new Phrase("High-Pass", ReportGenerator.NormalFont));
                t.AddCell(new Phrase(GetFilterFamilyString(this.FilterSettings.HighPassFamilyType), ReportGenerator.NormalFont));
                t.AddCell(new Phrase(this.FilterSettings.HighPassFrequency.ToString(CultureInfo.InvariantCulture),
                    ReportGenerator.NormalFont));
                t.AddCell(new Phrase(this.FilterSettings.HighPassOrder.ToString(), ReportGenerator.NormalFont));
                // In a mixed table a non-Chebyshev pass has no ripple, so a blank cell holds its
                // place.
                if (this.IsChebyshevFilter(this.FilterSettings.HighPassFamilyType))
                {
                    t.AddCell(new Phrase(this.FilterSettings.HighPassRippleDb.ToString(CultureInfo.InvariantCulture),
                        ReportGenerator.NormalFont));
                }
                else
                {
                    t.AddCell(new Phrase(" ", ReportGenerator.NormalFont));
                }
            }

            if (this.FilterSettings.LowPassActive)
            {
                t.AddCell(new Phrase("Low-Pass", ReportGenerator.NormalFont));
                t.AddCell(new Phrase(GetFilterFamilyString(this.FilterSettings.LowPassFamilyType), ReportGenerator.NormalFont));
                t.AddCell(new Phrase(this.FilterSettings.LowPassFrequency.ToString(CultureInfo.InvariantCulture),
                    ReportGenerator.NormalFont));
                t.AddCell(new Phrase(this.FilterSettings.LowPassOrder.ToString(), ReportGenerator.NormalFont));
                if (this.IsChebyshevFilter(this.FilterSettings.LowPassFamilyType))
                {
                    t.AddCell(new Phrase(this.FilterSettings.LowPassRippleDb.ToString(CultureInfo.InvariantCulture),
                        ReportGenerator.NormalFont));
                }
                else
                {
                    t.AddCell(new Phrase(" ", ReportGenerator.NormalFont));
                }
            }

            if (FilterSettings.NotchActive)
            {
                t.AddCell(new Phrase("Notch", ReportGenerator.NormalFont));
                // Notch has no type, order or ripple, so blanks fill those three columns.
                t.AddCell(new Phrase(" ", ReportGenerator.NormalFont));
                t.AddCell(new Phrase(FilterSettings.NotchFrequency.ToString(CultureInfo.InvariantCulture), ReportGenerator.NormalFont));
                t.AddCell(new Phrase(" ", ReportGenerator.NormalFont));
                t.AddCell(new Phrase(" ", ReportGenerator.NormalFont));
            }

            return t;
        }

        /// <summary>
        /// Only ChebyshevI gets a spelled-out name; every other family, ChebyshevII included, is
        /// printed as its enum name.
        /// </summary>
        private string GetFilterFamilyString(SpectralFilterAlgorithmSettings.enFamilyType family)
        {
            if (family == SpectralFilterAlgorithmSettings.enFamilyType.ChebyshevI)
            {
                return "Chebyshev Type I";
            }
            else
            {
                return family.ToString();
            }
        }

        /// <summary>
        /// Rows follow the same order as in the Chebyshev table but with four cells each; the notch
        /// row leaves type and order blank.
        /// </summary>
        private PdfPTable MakeRegularFilterTable()
        {
            var t = new PdfPTable(4);
            t.DefaultCell.PaddingBottom = 5f;
            t.DefaultCell.PaddingLeft = 5f;
            t.KeepTogether = true;

            //header
            t.AddCell(new Phrase("Filter", ReportGenerator.TableHeaderFont));
            t.AddCell(new Phrase("Type", ReportGenerator.TableHeaderFont));
            t.AddCell(new Phrase("Frequency [Hz]", ReportGenerator.TableHeaderFont));
            t.AddCell(new Phrase("Order", ReportGenerator.TableHeaderFont));

            if (this.FilterSettings.HighPassActive)
            {
                t.AddCell(new Phrase("High-Pass", ReportGenerator.NormalFont));
                t.AddCell(new Phrase(GetFilterFamilyString(this.FilterSettings.HighPassFamilyType), ReportGenerator.NormalFont));
                t.AddCell(new Phrase(this.FilterSettings.HighPassFrequency.ToString(CultureInfo.InvariantCulture),
                    ReportGenerator.NormalFont));
                t.AddCell(new Phrase(this.FilterSettings.HighPassOrder.ToString(), ReportGenerator.NormalFont));
            }

            if (this.FilterSettings.LowPassActive)
            {
                t.AddCell(new Phrase("Low-Pass", ReportGenerator.NormalFont));
                t.AddCell(new Phrase(GetFilterFamilyString(this.FilterSettings.LowPassFamilyType), ReportGenerator.NormalFont));
                t.AddCell(new Phrase(this.FilterSettings.LowPassFrequency.ToString(CultureInfo.InvariantCulture),
                    ReportGenerator.NormalFont));
                t.AddCell(new Phrase(this.FilterSettings.LowPassOrder.ToString(), ReportGenerator.NormalFont));
            }

            if (FilterSettings.NotchActive)
            {
                t.AddCell(new Phrase("Notch", ReportGenerator.NormalFont));
                t.AddCell(new Phrase(" ", ReportGenerator.NormalFont));
                t.AddCell(new Phrase(FilterSettings.NotchFrequency.ToString(CultureInfo.InvariantCulture), ReportGenerator.NormalFont));
                t.AddCell(new Phrase(" ", ReportGenerator.NormalFont));
            }

            return t;
        }
    }
}
