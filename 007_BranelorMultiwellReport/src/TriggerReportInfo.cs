/*
 * Builds the trigger summary for one well's report section from analyzer settings and renders it
 * as a PDF paragraph. CreateFromSettings is the only way to get an instance. It records the
 * trigger source, and for Neuro settings with triggering enabled it also reads the label, the
 * well's pre- and post-trigger durations and per-dose counts of trigger timestamps. CreateTable
 * turns that state into text lines and a dose/count table, or into an empty paragraph when
 * triggering is disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Branelor.Multiwell.Utilities;
using Convert = Branelor.Tools.Convert;

namespace Branelor.Multiwell.Report
{
    public class TriggerReportInfo
    {
        public enAnalysisTriggerSource TriggerSource { get; }
        public string TriggerSourceLabel { get; set; }
        public long PreTrigger { get; set; }
        public long PostTrigger { get; set; }
        /// <summary>
        /// Maps each dose label to the number of trigger timestamps inside that dose's window; it
        /// is filled once in CreateFromSettings and enumerated by CreateTable.
        /// </summary>
        public Dictionary<string, int> TriggerCount { get; }

        public bool IsTriggeredAnalysis
        {
            get { return TriggerSource != enAnalysisTriggerSource.Disabled; }
        }

        private TriggerReportInfo(enAnalysisTriggerSource triggerSource)
        {
            TriggerSource = triggerSource;
            TriggerCount = new Dictionary<string, int>();
        }

        public static TriggerReportInfo CreateFromSettings(AnalyzerSettings anaSet, WellIdentifier wellID)
        {
            var info = new TriggerReportInfo(anaSet.TriggeredAnalysis);
            // Disabled or non-Neuro settings return here with only TriggerSource set: the label
            // stays null, both intervals stay 0 and TriggerCount stays empty.
            if (!info.IsTriggeredAnalysis || anaSet.Application != MultiwellSettings.enApplication.Neuro)
            {
                return info;
            }

            info.TriggerSourceLabel = anaSet.GetTriggeredAnalysisLabel();
            List<long> tsList = anaSet.TriggerTimeStamps[anaSet.TriggeredAnalysis];

            if (anaSet.Application == MultiwellSettings.enApplication.Neuro)
            {
                SpikeAnalyzerSettings spikeSet = ((NeuroSettings)anaSet.ApplicationSettings).AnalyzerSettings.SpikeAnalyzerSettings;
                // A well missing from the spike settings keeps both intervals at 0, so its dose
                // windows are not narrowed.
                if (spikeSet.Contains(wellID))
                {
                    info.PreTrigger = spikeSet.AlgorithmSettings[wellID].PreTriggerDuration;
                    info.PostTrigger = spikeSet.AlgorithmSettings[wellID].PostTriggerDuration;
                }
            }

            foreach (Compound compound in anaSet.ExperimentSettings.Compounds)
            {
                if (!compound.WellIDs.Contains(wellID.ID))
                {
                    continue;
                }

                foreach (InfoDose dose in compound.WellSeries(wellID.ID))
                {
                    // Counts timestamps t with From + PreTrigger <= t < To - PostTrigger; e.g.
                    // From 0, To 1000, Pre 100, Post 200 counts t in [100, 800). A repeated dose
                    // label makes Dictionary.Add throw.
                    info.TriggerCount.Add(dose.Label, tsList.Count(t => t >= dose.From + info.PreTrigger && t < dose.To - info.PostTrigger));
                }

                // Only the first compound that lists this well is counted.
                break;
            }

            return info;
        }

        public Paragraph CreateTable()
        {
            var p = new Paragraph();
            if (IsTriggeredAnalysis)
            {
                p.Add(new Phrase("Analysis Trigger: " + TriggerSourceLabel + Environment.NewLine, ReportGenerator.NormalFont));
                p.Add(new Phrase("      Pre-Trigger Interval: " + Convert.Time(PreTrigger) + Environment.NewLine, ReportGenerator.NormalFont));
                p.Add(new Phrase("      Post-Trigger Interval: " + Convert.Time(PostTrigger) + Environment.NewLine, ReportGenerator.NormalFont));
                var tab = new PdfPTable(2);
                tab.DefaultCell.PaddingBottom = 5f;
                tab.DefaultCell.PaddingLeft = 5f;
                tab.WidthPercentage = 90;
                // Relative widths give the dose column 30% and the count column 70% of the table,
                // which spans 90% of the available width.
                tab.SetWidths(new[] { 0.3f, 0.7f });
                tab.AddCell(new Phrase("Dose", ReportGenerator.TableHeaderFont));
                tab.AddCell(new Phrase("Trigger Count", ReportGenerator.TableHeaderFont));
                foreach (KeyValuePair<string, int> t in TriggerCount)
                {
                    tab.AddCell(new Phrase(t.Key, ReportGenerator.NormalFont));
                    tab.AddCell(new Phrase(t.Value.ToString(), ReportGenerator.NormalFont));
                }
                p.Add(tab);
            }
            return p;
        }
    }
}
