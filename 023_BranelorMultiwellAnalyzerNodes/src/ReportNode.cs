/*
 * Builds a report file for the current results and settings. GenerateReportAsync puts together a
 * title page, a dose-response chapter, optional trace plots, and then three chapters for each
 * experiment key in the settings. It writes the file on a background task. Subclasses supply the
 * dose-response and per-compound chapters. Cancel and GenerateReportAsync share one cancellation
 * source, which each run replaces, and Dispose releases it together with the trace manager.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using System.Windows.Forms;
using Branelor.Multiwell.Report;

namespace Branelor.Multiwell.AnalyzerNodes
{
    public abstract class ReportNode : IDisposable
    {
        protected readonly ResultsCompound results;
        protected readonly AnalyzerSettingsCollection settings;

        #region Cancellation
        /// <summary>
        /// Replaced at the start of every GenerateReportAsync call, so Cancel affects only a run
        /// that has already started; calling Cancel before a run marks a source that the run then
        /// discards.
        /// </summary>
        CancellationTokenSource cts;
 
        #region IDisposable Support
        private bool disposed;
 
        /// <summary>
        /// Managed resources are released only when disposing is true, and the disposed flag makes
        /// any later call do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    cts?.Dispose();
                    reportTraceManager?.Dispose();
                }
                disposed = true;
            }
        }
 
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable Support
        #endregion Cancellation

   #nullable enable
        public Control? UiThreadInvoker { get; set; }
   #nullable disable
        protected ReportTraceManager reportTraceManager;

        /// <summary>
        /// The trace manager is built from the same results and settings that this node keeps, so
        /// traces and chapters describe the same data.
        /// </summary>
        protected ReportNode(ResultsCompound results, AnalyzerSettingsCollection settings)
        {
            this.results = results;
            this.settings = settings;
            cts = new CancellationTokenSource();
            reportTraceManager = new ReportTraceManager(results, settings);
        }

        /// <summary>
        /// Signals the token passed to both MakeTraces and GenerateReport, so it can stop either
        /// background step.
        /// </summary>
        public void Cancel()
        {
            cts.Cancel();
        }

        public void Clear()
        {
            this.reportTraceManager.Clear();
        }

        public async Task<ResultTuple> GenerateReportAsync(string fileName)
        {
            this.cts = new CancellationTokenSource();

            try
            {
                using (ReportGenerator report = new ReportGenerator())
                {
                    TitlePage titlePage = MakeTitlePage()!;
                    report.TitlePage = titlePage;
                    CompoundChapter doseResponseChapter = MakeDoseResponseChapter()!;
                    report.Chapters.Add(doseResponseChapter);

                    // Traces are made on a thread-pool task. If cancellation was requested
                    // meanwhile, the method returns an OK tuple without writing a file, and the
                    // using block still disposes the generator.
                    if(settings.ReportSheetSettings.ShowTracePlots)
                    {
                        await Task.Factory.StartNew(() =>
                        {
                            reportTraceManager.MakeTraces(cts.Token);
                        });
                        if(cts.Token.IsCancellationRequested)
                        {
                            return ResultTuple.CreateOkTuple();
                        }
                    }

                    // For each experiment key the chapters are appended in the order lab book,
                    // experiment settings, compound, so a report covering two experiments holds
                    // six chapters after the dose-response chapter.
                    foreach(var compID in settings.Keys)
                    {
                        var compound = CloneCompound(compID); //Cloned because a compound can only be used once.
                        LabbookChapter labbookChapter = new LabbookChapter("Lab Book", settings[compID].LabBook);
                        report.Chapters.Add(labbookChapter);

                        ExperimentSettingsChapter settingsChapter = new ExperimentSettingsChapter("Experiment Settings", settings[compID]);
                        report.Chapters.Add(settingsChapter);

                        CompoundChapter compoundChapter = MakeCompoundChapter(compID, compound)!; //Each report node implements its own version.
                        report.Chapters.Add(compoundChapter);
                    }

                    // The token is handed to the generator, so a Cancel during writing is left for
                    // GenerateReport to act on.
                    await Task.Factory.StartNew(() =>
                    {
                        report.GenerateReport(fileName, cts.Token);
                    });
                }
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
                return ResultTuple.CreateFailTuple(e.Message);
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Copies the compound whose InternalCompoundID equals compID.ID, along with its
        /// descriptive fields. It then adds a well series only for the wells listed in that
        /// experiment's settings. If no compound matches, the dereference throws, and
        /// GenerateReportAsync turns that into a fail tuple.
        /// </summary>
        Compound CloneCompound(ExperimentIdentifier compID)
        {
            var compoundOld = settings[compID].ExperimentSettings.Compounds.Find(x => x.InternalCompoundID == compID.ID);
            var compound = new Compound(compoundOld.InternalCompoundID); ;
            compound.CompoundID = compoundOld.CompoundID;
            compound.CompoundName = compoundOld.CompoundName;
            compound.Medium = compoundOld.Medium;
            compound.Notes = compoundOld.Notes;

            foreach (var well in settings[compID].Wells)
            {
                compound.AddWell(well.ID, compoundOld.WellSeries(well.ID));
            }
            return compound;
        }

        /// <summary>
        /// The logo path is set only when the logo is enabled and the file exists on disk;
        /// otherwise the title page has no logo.
        /// </summary>
        TitlePage? MakeTitlePage()
        {
            TitlePage titlePage = new()
            {
                Title = "Report",
                SubTitle = "Generated by " + Application.ProductName + " " + Application.ProductVersion
            };
            if (settings.ReportSheetSettings.LogoEnabled && System.IO.File.Exists(settings.ReportSheetSettings.LogoFileName))
            {
                titlePage.LogoFileName = settings.ReportSheetSettings.LogoFileName;
            }
            return titlePage;
        }
        abstract protected CompoundChapter? MakeCompoundChapter(ExperimentIdentifier compID, Compound compound);
        abstract protected CompoundChapter? MakeDoseResponseChapter();
    }
}
