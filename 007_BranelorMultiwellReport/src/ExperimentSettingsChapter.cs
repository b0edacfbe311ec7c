/*
 * Renders the settings of a MultiwellSettings object as one PDF chapter. DoGenerateChapter adds
 * four items in a fixed order, separated by two blank paragraphs: a data source table, a phase
 * timing table, an analysis type table and a plate allocation picture. The timing table takes one
 * of two shapes. It is a label/value table when all phases share one timing, or a grid with one
 * row per dilution step whose columns depend on the options any step uses. The data source table
 * and the picture both resolve the plate through GetPlateWithFallback, so an undefined layout is
 * replaced by the last known one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Branelor.DataStream;
using Branelor.Multiwell.GUI;
using Branelor.Multiwell.Settings;
using Branelor.Tools;
using GalmeNex;
using Convert = Branelor.Tools.Convert;
using Image = iTextSharp.text.Image;

namespace Branelor.Multiwell.Report
{
    public class ExperimentSettingsChapter : BaseChapter
    {
        /// <summary>
        /// Stored as given and read only when the tables are built, so the report reflects the
        /// settings' state at generation time.
        /// </summary>
        private readonly MultiwellSettings multiwellSettings;

        /// <summary>
        /// Null section names give this chapter no section anchors; all of its content comes from
        /// DoGenerateChapter.
        /// </summary>
        public ExperimentSettingsChapter(string name, MultiwellSettings settings)
            : base(name, null)
        {
            multiwellSettings = settings;
        }

        protected override void DoGenerateChapter(Chapter chap, PdfWriter writer)
        {
            chap.Add(new Paragraph("\n"));
            chap.Add(new Paragraph("\n"));
            chap.Add(CreateDataSourceSettingsTable());
            chap.Add(new Paragraph("\n"));
            chap.Add(new Paragraph("\n"));
            chap.Add(CreateExperimentSettingsTable());
            chap.Add(new Paragraph("\n"));
            chap.Add(new Paragraph("\n"));
            chap.Add(CreateAnalysisTypeTable());
            chap.Add(new Paragraph("\n"));
            chap.Add(new Paragraph("\n"));
            chap.Add(CreatePlateAllocationImage());
        }

        /// <summary>
        /// Two-column label/value table with a 30%/70% width split. Filter rows are added only when
        /// electrode data exists, and the plate type row is always last.
        /// </summary>
        private PdfPTable CreateDataSourceSettingsTable()
        {
            PdfPTable table = new PdfPTable(2)
                              {
                                  HorizontalAlignment = Element.ALIGN_LEFT,
                                  DefaultCell =
                                  {
                                      PaddingBottom = 5f,
                                      PaddingLeft = 5f
                                  }
                              };
            table.SetWidths(new[] { 0.3f, 0.7f });

            table.AddCell(new Phrase("Sampling Rate", ReportGenerator.TableHeaderFont));
            // The rate is one million divided by Tick; for example, a Tick of 50 prints "20000
            // Hz".
            string s = (1000000 / multiwellSettings.DataSourceSettings.Tick) + " Hz";
            table.AddCell(new Phrase(s, ReportGenerator.NormalFont));

            List<int> electrodeIDs = multiwellSettings.DataSourceSettings.OutputStreamElectrodeData.Entities.GetIDs();
            // With no electrode entities, the filter rows are skipped and the table goes straight
            // from sampling rate to plate type.
            if (electrodeIDs.Count > 0)
            {
                // Only the channel of the first ID is read, so the filter settings shown are those
                // of that single channel.
                InfoChannel info = multiwellSettings.DataSourceSettings.OutputStreamElectrodeData.Entities.GetItem(electrodeIDs[0]);

                table.AddCell(new Phrase("Low-Pass Filter Type", ReportGenerator.TableHeaderFont));
                table.AddCell(new Phrase(info.LowPassFilterType, ReportGenerator.NormalFont));

                table.AddCell(new Phrase("Low-Pass Filter Order", ReportGenerator.TableHeaderFont));
                table.AddCell(new Phrase(info.LowPassFilterOrder.ToString(), ReportGenerator.NormalFont));

                table.AddCell(new Phrase("Low-Pass Filter Cutoff Frequency", ReportGenerator.TableHeaderFont));
                // The en-US culture keeps a point as the decimal separator whatever the machine
                // culture is, so 3000.5 prints as "3000.5 Hz" and never as "3000,5 Hz".
                table.AddCell(new Phrase(info.LowPassFilterCutOffFrequency.ToString(new CultureInfo("en-US")) + " Hz", ReportGenerator.NormalFont));

                table.AddCell(new Phrase("High-Pass Filter Type", ReportGenerator.TableHeaderFont));
                table.AddCell(new Phrase(info.HighPassFilterType, ReportGenerator.NormalFont));

                table.AddCell(new Phrase("High-Pass Filter Order", ReportGenerator.TableHeaderFont));
                table.AddCell(new Phrase(info.HighPassFilterOrder.ToString(), ReportGenerator.NormalFont));

                table.AddCell(new Phrase("High-Pass Filter Cutoff Frequency", ReportGenerator.TableHeaderFont));
                table.AddCell(new Phrase(info.HighPassFilterCutOffFrequency.ToString(new CultureInfo("en-US")) + " Hz", ReportGenerator.NormalFont));
            }

            table.AddCell(new Phrase("Plate Type", ReportGenerator.TableHeaderFont));
            InfoPlate plate = GetPlateWithFallback();
            table.AddCell(new Phrase(plate.GetLayoutString(), ReportGenerator.NormalFont));
            return table;
        }

        /// <summary>
        /// HasCommonPhaseTiming picks between one label/value table and a per-dilution-step grid.
        /// </summary>
        private PdfPTable CreateExperimentSettingsTable()
        {
            if (multiwellSettings.ExperimentSettings.HasCommonPhaseTiming)
                return CreateCommonDurationTable();
            else
                return CreateIndividualDurationTable();
        }

        /// <summary>
        /// Rows come in this order: test duration, the analysis rows, then wash-in and pause only
        /// when those phases exist.
        /// </summary>
        private PdfPTable CreateCommonDurationTable()
        {
            PdfPTable table = new PdfPTable(2)
                              {
                                  HorizontalAlignment = Element.ALIGN_LEFT,
                                  DefaultCell =
                                  {
                                      PaddingBottom = 5f,
                                      PaddingLeft = 5f
                                  }
                              };
            table.SetWidths(new[] { 0.3f, 0.7f });

            PhaseTimingSettings settings = multiwellSettings.ExperimentSettings.CommonPhaseTiming;

            table.AddCell(new Phrase("Test Phase Recording Duration", ReportGenerator.TableHeaderFont));
            // Any timer value other than Timer prints "Manual" in place of a duration; the wash-in
            // and pause rows below follow the same rule.
            if (settings.TestPhaseTimer == ExperimentSettings.enPhaseTimer.Timer)
                table.AddCell(new Phrase(Convert.Time(settings.TestPhaseRecordingDuration), ReportGenerator.NormalFont));
            else
                table.AddCell(new Phrase("Manual", ReportGenerator.NormalFont));

            MakeAnalysisPhaseTableCommonTiming(table);

            // An absent wash-in or pause phase produces no row at all, rather than an empty one.
            if (settings.HasWashInPhase)
            {
                table.AddCell(new Phrase("Wash-In Phase Duration", ReportGenerator.TableHeaderFont));
                if (settings.WashInTimer == ExperimentSettings.enPhaseTimer.Timer)
                    table.AddCell(new Phrase(Convert.Time(settings.WashInDuration), ReportGenerator.NormalFont));
                else
                    table.AddCell(new Phrase("Manual", ReportGenerator.NormalFont));
            }

            if (settings.HasPausePhase)
            {
                table.AddCell(new Phrase("Pause Phase Duration", ReportGenerator.TableHeaderFont));
                if (settings.PauseTimer == ExperimentSettings.enPhaseTimer.Timer)
                    table.AddCell(new Phrase(Convert.Time(settings.PauseDuration), ReportGenerator.NormalFont));
                else
                    table.AddCell(new Phrase("Manual", ReportGenerator.NormalFont));
            }

            return table;
        }

        /// <summary>
        /// One header row, then one row per timing entry, labelled with the matching dilution
        /// series label.
        /// </summary>
        private PdfPTable CreateIndividualDurationTable()
        {
            List<PhaseTimingSettings> settings = multiwellSettings.ExperimentSettings.PhaseTimings;

            // Each flag is true if any single step uses the feature, so its column appears for
            // every row, even for steps that lack it.
            bool hasWashInPhase = settings.Any(x => x.HasWashInPhase);
            bool hasSegmentAnalysis = settings.Any(x => x.AnalysisInTestPhase == ExperimentSettings.enAnalysisInTestPhase.Segment);
            bool hasPausePhase = settings.Any(x => x.HasPausePhase);

            // The three base columns are Phase, test duration and "Analyze Test Phase". Segment
            // analysis swaps the last of these for two columns, and wash-in and pause add one
            // each. For example, segment analysis plus pause gives 5 columns.
            int columns = 3;
            if (hasWashInPhase) columns++;
            if (hasSegmentAnalysis) columns++;
            if (hasPausePhase) columns++;

            PdfPTable table = new PdfPTable(columns)
                              {
                                  HorizontalAlignment = Element.ALIGN_LEFT,
                                  DefaultCell =
                                  {
                                      PaddingBottom = 5f,
                                      PaddingLeft = 5f
                                  }
                              };
            // Every column gets the same relative width, so 5 columns are 0.2 each.
            table.SetWidths(Enumerable.Repeat(1f / columns, columns).ToArray());

            table.AddCell(new Phrase("Phase", ReportGenerator.TableHeaderFont));

            table.AddCell(new Phrase("Test Phase Recording Duration", ReportGenerator.TableHeaderFont));
            // The header order here must match the cell order in CreateIndividualDurationTableRow.
            // PdfPTable fills cells left to right and wraps to the next row, so a mismatch shifts
            // every following cell.
            if (!hasSegmentAnalysis)
            {
                table.AddCell(new Phrase("Analyze Test Phase", ReportGenerator.TableHeaderFont));
            }
            else
            {
                table.AddCell(new Phrase("Analysis Phase Start", ReportGenerator.TableHeaderFont));
                table.AddCell(new Phrase("Analysis Phase Duration", ReportGenerator.TableHeaderFont));
            }

            if (hasWashInPhase)
                table.AddCell(new Phrase("Wash-In Phase Duration", ReportGenerator.TableHeaderFont));

            if (hasPausePhase)
                table.AddCell(new Phrase("Pause Phase Duration", ReportGenerator.TableHeaderFont));


            CompoundCollectionConfigurator config = new CompoundCollectionConfigurator(multiwellSettings.ExperimentSettings);
            // The dose alias picks the wording used for the dilution series labels that head each
            // row.
            ExperimentAlias aliases = ExperimentAliasGenerator.GetExperimentAliases(multiwellSettings.ExperimentDefinition.Experiment);

            List<string> dilutionSeriesLabels = config.GetDilutionSeriesLabels(aliases.Dose);

            for (int i = 0; i < settings.Count; i++)
            {
                // Rows stop when the labels run out, so the row count is the smaller of the two
                // counts; 6 timings with 4 labels give 4 rows.
                if (dilutionSeriesLabels.Count <= i)
                    break;

                PhaseTimingSettings setting = settings[i];
                CreateIndividualDurationTableRow(table, dilutionSeriesLabels[i], setting, hasSegmentAnalysis, hasWashInPhase, hasPausePhase);
            }

            return table;
        }

        /// <summary>
        /// Adds exactly as many cells as the header has columns, driven by the same three flags the
        /// header used.
        /// </summary>
        private static void CreateIndividualDurationTableRow(PdfPTable table, string doseLabel, PhaseTimingSettings timing,
            bool hasSegmentAnalysis, bool hasWashInPhase, bool hasPausePhase)
        {
            table.AddCell(new Phrase(doseLabel, ReportGenerator.TableHeaderFont));
            AddIndividualDurationCell(table, timing.TestPhaseTimer, timing.TestPhaseRecordingDuration);

            if (hasSegmentAnalysis)
            {
                if (timing.AnalysisInTestPhase == ExperimentSettings.enAnalysisInTestPhase.Segment)
                {
                    table.AddCell(new Phrase(Convert.Time(timing.TestPhaseAnalysisStart), ReportGenerator.NormalFont));
                    table.AddCell(new Phrase(Convert.Time(timing.TestPhaseAnalysisDuration), ReportGenerator.NormalFont));
                }
                else
                {
                    // A step that is not segment-analysed, shown in a grid that has segment
                    // columns, reports its analysis window as starting at 0 and lasting the whole
                    // test recording duration.
                    table.AddCell(new Phrase(Convert.Time(0), ReportGenerator.NormalFont));
                    table.AddCell(new Phrase(Convert.Time(timing.TestPhaseRecordingDuration), ReportGenerator.NormalFont));
                }
            }
            else
            {
                // Without segment columns, the enum value's name is printed as the analysis mode.
                table.AddCell(new Phrase(timing.AnalysisInTestPhase.ToString(), ReportGenerator.NormalFont));
            }

            if (hasWashInPhase)
                AddIndividualDurationCell(table, timing.WashInTimer, timing.WashInDuration);
            if (hasPausePhase)
                AddIndividualDurationCell(table, timing.PauseTimer, timing.PauseDuration);
        }

        /// <summary>
        /// Prints the formatted duration only for the Timer setting; any other timer value prints
        /// "Manual".
        /// </summary>
        private static void AddIndividualDurationCell(PdfPTable table, ExperimentSettings.enPhaseTimer timer, long duration)
        {
            if (timer == ExperimentSettings.enPhaseTimer.Timer)
                table.AddCell(new Phrase(Convert.Time(duration), ReportGenerator.NormalFont));
            else
                table.AddCell(new Phrase("Manual", ReportGenerator.NormalFont));
        }

        /// <summary>
        /// Two-column table that reports either triggered analysis with its trigger source, or
        /// continuous analysis.
        /// </summary>
        private PdfPTable CreateAnalysisTypeTable()
        {
            PdfPTable table = new PdfPTable(2)
                              {
                                  HorizontalAlignment = Element.ALIGN_LEFT,
                                  DefaultCell =
                                  {
                                      PaddingBottom = 5f,
                                      PaddingLeft = 5f
                                  }
                              };
            table.SetWidths(new[] { 0.3f, 0.7f });

            // Triggered rows appear only when the settings are AnalyzerSettings and the trigger
            // source is not Disabled. Any other settings type, or Disabled, shows "Continuous".
            if (multiwellSettings is AnalyzerSettings analyzerSettings && analyzerSettings.TriggeredAnalysis != enAnalysisTriggerSource.Disabled)
            {
                table.AddCell(new Phrase("Analysis Type", ReportGenerator.TableHeaderFont));
                table.AddCell(new Phrase("Triggered", ReportGenerator.NormalFont));
                table.AddCell(new Phrase("Trigger Source", ReportGenerator.TableHeaderFont));

                switch (analyzerSettings.TriggeredAnalysis)
                {
                    case enAnalysisTriggerSource.ElectricalStimulation:
                        table.AddCell(new Phrase("Electrical Stimuli", ReportGenerator.NormalFont));
                        break;
                    case enAnalysisTriggerSource.LedStimulation:
                        table.AddCell(new Phrase("All LED Stimuli", ReportGenerator.NormalFont));
                        break;
                    // Led0, Led1 and Led2 map to LED indexes 0, 1 and 2. An LED named X with
                    // wavelength 470 prints "X LED (470 nm)".
                    case enAnalysisTriggerSource.Led0:
                        InfoLed info1 = multiwellSettings.ApplicationSettings.LedStimulatorSettings.LedStimulator.GetLedInfo(0);
                        table.AddCell(new Phrase(info1.Name + " LED (" + info1.Wavelength + " nm)", ReportGenerator.NormalFont));
                        break;
                    case enAnalysisTriggerSource.Led1:
                        InfoLed info2 = multiwellSettings.ApplicationSettings.LedStimulatorSettings.LedStimulator.GetLedInfo(1);
                        table.AddCell(new Phrase(info2.Name + " LED (" + info2.Wavelength + " nm)", ReportGenerator.NormalFont));
                        break;
                    case enAnalysisTriggerSource.Led2:
                        InfoLed info3 = multiwellSettings.ApplicationSettings.LedStimulatorSettings.LedStimulator.GetLedInfo(2);
                        table.AddCell(new Phrase(info3.Name + " LED (" + info3.Wavelength + " nm)", ReportGenerator.NormalFont));
                        break;
                    case enAnalysisTriggerSource.Disabled:
                        table.AddCell(new Phrase("Disabled", ReportGenerator.NormalFont));
                        break;
                    // Any trigger source not listed above throws, which stops generation of this
                    // chapter.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                table.AddCell(new Phrase("Analysis Type", ReportGenerator.TableHeaderFont));
                table.AddCell(new Phrase("Continuous", ReportGenerator.NormalFont));
            }

            return table;
        }

        /// <summary>
        /// Adds the analysis rows of the common-timing table, in the middle of
        /// CreateCommonDurationTable's row order.
        /// </summary>
        private void MakeAnalysisPhaseTableCommonTiming(PdfPTable table)
        {
            PhaseTimingSettings settings = multiwellSettings.ExperimentSettings.CommonPhaseTiming;

            table.AddCell(new Phrase("Analyze Test Phase", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase(settings.AnalysisInTestPhase.ToString(), ReportGenerator.NormalFont));

            // Start and duration rows are added only for Segment analysis; other modes print just
            // the mode name.
            if (settings.AnalysisInTestPhase == ExperimentSettings.enAnalysisInTestPhase.Segment)
            {
                table.AddCell(new Phrase("Analysis Phase Start", ReportGenerator.TableHeaderFont));
                // A start of zero prints the literal "0 s"; any other start goes through
                // Convert.Time.
                if (settings.TestPhaseAnalysisStart != 0)
                    table.AddCell(new Phrase(Convert.Time(settings.TestPhaseAnalysisStart), ReportGenerator.NormalFont));
                else
                    table.AddCell(new Phrase("0 s", ReportGenerator.NormalFont));

                table.AddCell(new Phrase("Analysis Phase Duration", ReportGenerator.TableHeaderFont));
                table.AddCell(new Phrase(Convert.Time(settings.TestPhaseAnalysisDuration), ReportGenerator.NormalFont));
            }
        }

        /// <summary>
        /// Draws the compound allocation control into a 1000×600 bitmap and embeds that bitmap at
        /// half size.
        /// </summary>
        private Image CreatePlateAllocationImage()
        {
            InfoPlate plate = GetPlateWithFallback();

            // The control is given the same 1000×600 size as the bitmap, so its drawing covers the
            // whole bitmap.
            CompoundAllocationPanelAndList displayCtrl =
                new CompoundAllocationPanelAndList(plate, multiwellSettings.ExperimentSettings)
                {
                    Width = 1000, Height = 600
                };

            using (Bitmap b = new Bitmap(1000, 600))
            {
                // Only multiwell MEA layouts are drawn; for any other layout the bitmap stays
                // undrawn.
                if (InfoPlate.IsMultiwellMeaLayout(plate.PlateLayout))
                {
                    displayCtrl.Draw(b);
                }
                // The white colour replaces transparent pixels, so an undrawn bitmap shows as a
                // white area.
                Image image = Image.GetInstance(b, iTextSharp.text.BaseColor.White);
                // 500×300 halves each dimension and keeps the 5:3 aspect ratio.
                image.ScaleAbsolute(500f, 300f);

                // The control is finished and disposed before returning, and the bitmap is
                // disposed on leaving the using block.
                displayCtrl.Finish();
                displayCtrl.Dispose();
                return image;
            }
        }

        /// <summary>
        /// Returns the settings' own plate object when its layout is defined. Otherwise it returns
        /// a new plate initialized from the last known layout, leaving the settings untouched.
        /// </summary>
        private InfoPlate GetPlateWithFallback()
        {
            InfoPlate plate = new InfoPlate();
            if (multiwellSettings.Plate.PlateLayout != InfoPlate.enPlateLayout.Undefined)
            {
                plate = multiwellSettings.Plate;
            }
            else
            {
                plate.Initialize(multiwellSettings.GetLastKnownPlateLayout());
            }

            return plate;
        }
    }
}
