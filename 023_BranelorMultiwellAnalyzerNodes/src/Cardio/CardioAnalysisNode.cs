/*
 * Wires up the cardio analysis node and turns stored per-well settings or a template into runner
 * configuration lists for the analysis instruments. The constructor creates one cardio settings
 * handler and one tree state handler, hands both to the configurator, and then calls Initialize,
 * so all three share the same state. Each public method builds a list with one runner config per
 * experiment–well pair, copies in settings, and passes the list to Configure for one instrument.
 * Per the remarks on SetQTSelection, the QT flow runs in order: set the target, set parameters if
 * the algorithm settings changed, then StartQTAnalysis. A selected-channel event from the results
 * reconfigures the MinMax detector trigger channel.
 */
using System.Collections.Generic;
using System.Linq;

using Branelor.CardioTools;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;

namespace Branelor.Multiwell.AnalyzerNodes.Cardio
{
    /// <summary>
    /// Every cast of settingsHandler to CardioAnalysisSettingsHandler in this class depends on the
    /// constructor assigning that exact type, so changing that assignment breaks all the casts.
    /// </summary>
    public class CardioAnalysisNode : BaseApplicationAnalysisNode
    {
        /// <summary>
        /// The configurator receives the same handler instances stored in the fields, not copies,
        /// so changes made through either side are visible to both. Initialize runs last because it
        /// needs all three objects in place.
        /// </summary>
        public CardioAnalysisNode(ResultsCompound results, AnalyzerSettingsCollection settings, IRunnerConfigProvider provider)
        {
            // The handler reads settingsHandler, which is assigned on the next lines. Keep that
            // field assigned before any selection change can be raised.
            results.EvtSelectedChannelChanged += OnSelectedChannelsChanged;

            settingsHandler = new CardioAnalysisSettingsHandler(settings);
            treeStateHandler = new CardioTreeStateHandler();
            analysisConfigurator = new CardioAnalysisConfigurator(results, settings, (CardioAnalysisSettingsHandler)settingsHandler, (CardioTreeStateHandler)treeStateHandler);

            Initialize(settings, provider);
        }


        /// <summary>
        /// Reports the state of ten instruments, each read separately from the settings handler. An
        /// instrument added to the cardio pipeline must also be added here, or its state will be
        /// missing from the returned dictionary.
        /// </summary>
        protected override InstrumentStateDict GetSettingsStates()
        {
            return new InstrumentStateDict
            {
                [enAnalysisInstrument.Averager] = settingsHandler.GetInstrumentState(enAnalysisInstrument.Averager),
                [enAnalysisInstrument.SpectralFilter] = settingsHandler.GetInstrumentState(enAnalysisInstrument.SpectralFilter),
                [enAnalysisInstrument.HB2D] = settingsHandler.GetInstrumentState(enAnalysisInstrument.HB2D),
                [enAnalysisInstrument.HBDetector] = settingsHandler.GetInstrumentState(enAnalysisInstrument.HBDetector),
                [enAnalysisInstrument.QTDetector] = settingsHandler.GetInstrumentState(enAnalysisInstrument.QTDetector),
                [enAnalysisInstrument.TimeSegment] = settingsHandler.GetInstrumentState(enAnalysisInstrument.TimeSegment),
                [enAnalysisInstrument.RawData] = settingsHandler.GetInstrumentState(enAnalysisInstrument.RawData),
                [enAnalysisInstrument.Results] = settingsHandler.GetInstrumentState(enAnalysisInstrument.Results),
                [enAnalysisInstrument.ChannelSelector] = settingsHandler.GetInstrumentState(enAnalysisInstrument.ChannelSelector),
                [enAnalysisInstrument.MinMaxDetector] = settingsHandler.GetInstrumentState(enAnalysisInstrument.MinMaxDetector)
            };
        }


        /// <summary>
        /// Activates the QT analysis for the given experiment and well pair
        /// and sets its algorithm parameters based on the given T target setting.
        /// </summary>
        /// <remarks>
        /// Should be called before <see cref="BaseApplicationAnalysisNode.ProcessWells(IEnumerable{ExperimentWell})"/>
        /// is invoked.
        /// The caller of this method is responsible to update the analysis sub-settings (e.g. bad channel removal)
        /// 
        /// if the algo settings are changed (not for target), the set method has to be called
        /// if the active state or the target change, the start method has to be called
        /// the last setting overrides any older settings for this well
        /// </remarks>
        public void SetQTSelection(ExperimentIdentifier exp, WellIdentifier well, enTDetectionTarget target)
        {
            ((CardioAnalysisSettingsHandler)settingsHandler).OverrideQTSelectionTarget(exp, well, target);
        }

        /// <summary>
        /// Builds a single QT runner for one well. It starts from that well's current QT settings
        /// and replaces only peak factor, noise suppression, inter-peak noise time and T detection
        /// mode, then configures the QT detector.
        /// </summary>
        public void SetQTParameters(ExperimentIdentifier exp, WellIdentifier well, string parameterSetName, enTDetectionTarget target)
        {
            QTRunnerConfigList runnerList = new QTRunnerConfigList();

            QTRunnerConfig runner = new QTRunnerConfig();
            runner.ExperimentID = exp;
            runner.WellID = well;

            //start out with the current global settings
            runner.AnalysisSettings = new QTAnalysisSettings(well.ID, 1L, 0L);
            // The well's current QT settings are the base, so every field not changed below keeps
            // its current value. The exp/well pair must already exist in QTSettings.
            runner.AnalysisSettings.Copy(((CardioAnalysisSettingsHandler)settingsHandler).QTSettings[exp][well], true);

            // The match is exact and case-sensitive, and a null parameterSetName throws here. Any
            // name other than "User Defined" that is not a predefined set skips both branches. The
            // runner is then configured with the unchanged copy, its TDetectionMode is not set to
            // target, and OverwriteManual is not set.
            if( parameterSetName.Equals( "User Defined" ) )
            {
                // User-defined values are looked up per experiment and well, so two wells can hold
                // different user-defined parameters.
                QTAnalysisSettings userdefsettings = ((CardioAnalysisSettingsHandler)settingsHandler).GetUserDefinedQTSettings( exp, well );

                runner.AnalysisSettings.PeakFactor = userdefsettings.PeakFactor;
                runner.AnalysisSettings.NoiseSuppression = userdefsettings.NoiseSuppression;
                runner.AnalysisSettings.InterPeakNoiseTime = userdefsettings.InterPeakNoiseTime;
                runner.AnalysisSettings.TDetectionMode = target;
                runner.OverwriteManual = true;
            }
            else if (QTDetectorAlgorithmSettings.PredefinedParameterSets.ContainsKey(parameterSetName))
            {
                // Predefined sets are looked up by name in a static dictionary shared by all
                // nodes. Their Tick is replaced with the well's current tick before use.
                QTDetectorAlgorithmSettings parameterSet = QTDetectorAlgorithmSettings.PredefinedParameterSets[parameterSetName];
                parameterSet.Tick = ((CardioAnalysisSettingsHandler)settingsHandler).QTSettings[exp][well].Tick; //we have no tick settings in the xml!

                runner.AnalysisSettings.PeakFactor = parameterSet.PeakFactor;
                runner.AnalysisSettings.NoiseSuppression = parameterSet.NoiseSuppression;
                runner.AnalysisSettings.InterPeakNoiseTime = parameterSet.InterPeakNoiseTime;
                runner.AnalysisSettings.TDetectionMode = target;
                runner.OverwriteManual = true;
            }

            // The list always holds exactly one runner, even when the parameter set name matched
            // nothing.
            runnerList.Add(runner);
            Configure(enAnalysisInstrument.QTDetector, runnerList);
        }


        /// <summary>
        /// Wraps one well in an ExperimentWellSet with a single experiment and a single-element
        /// well set, so only that well is analysed by the QT detector.
        /// </summary>
        public void StartQTAnalysis(ExperimentIdentifier exp, WellIdentifier well)
        {
            ExperimentWellSet subset = new ExperimentWellSet();
            subset.Add(exp, new HashSet<WellIdentifier>());
            subset[exp].Add(well);

            PrepareAndStartAnalysis(enAnalysisInstrument.QTDetector, subset, true);
        }

        /// <summary>
        /// Decides which instrument the initial analysis starts with. A channel selector runner is
        /// added only for wells that have selection settings and whose experiment reports
        /// ActiveChannels as missing. An HB2D runner is added only where NaPeaks2D is missing and
        /// HB2D settings exist for the well.
        /// </summary>
        protected override enAnalysisInstrument ConfigureInitialAnalysis(ExperimentWellSet wells, Dictionary<ExperimentIdentifier, BaseImportNode.ImportAnalysisInfos> experiments)
        {
            CardioOfflineChannelSelectorRunnerConfigList selectorList = new CardioOfflineChannelSelectorRunnerConfigList();
            HB2DRunnerConfigList hb2dList = new HB2DRunnerConfigList();

            foreach (ExperimentIdentifier expTmp in wells.Keys)
            {
                foreach (WellIdentifier wellTmp in wells[expTmp])
                {
                    // configure channel selector if missing
                    CardioOfflineChannelSelectionAnalysisSettingsCollection selectorCollection = ((CardioAnalysisSettingsHandler)settingsHandler).ChannelSelectionSettings;
                    if (selectorCollection.ContainsKey(expTmp) && selectorCollection[expTmp].ContainsKey(wellTmp))
                    {
                        if (experiments[expTmp].MissingAnalysis.Contains(Results.Results.enResultsInput.ActiveChannels))
                        {
                            var runnerConfig = new CardioOfflineChannelSelectorRunnerConfig();
                            runnerConfig.ExperimentID = expTmp;
                            runnerConfig.WellID = wellTmp;
                            runnerConfig.AnalysisSettings = new CardioOfflineChannelSelectionAnalysisSettings(wellTmp.ID);
                            runnerConfig.AnalysisSettings.Copy(selectorCollection[expTmp][wellTmp], true);
                            // The flag is set on the new runner settings object, not on the entry
                            // in the collection, so the stored selection settings are left
                            // unchanged.
                            runnerConfig.AnalysisSettings.RunOnlyActiveChannelUpdate = true;
                            selectorList.Add(runnerConfig);
                        }
                    }

                    //configure heartbeat 2d
                    //only configure if open error missing (meaning 2d score not yet calculated) because big change in user behavior
                    if (experiments.ContainsKey(expTmp) && experiments[expTmp].MissingAnalysis.Contains(Results.Results.enResultsInput.NaPeaks2D))
                    {
                        // The experiments.ContainsKey check above keeps this branch from running
                        // for experiments that have no import info.
                        HB2DAnalysisSettingsCollection hb2dCollection = ((CardioAnalysisSettingsHandler)settingsHandler).HB2DSettings;
                        if (hb2dCollection.ContainsKey(expTmp) && hb2dCollection[expTmp].ContainsKey(wellTmp))
                        {
                            HB2DRunnerConfig runnerConfig = new HB2DRunnerConfig();
                            runnerConfig.ExperimentID = expTmp;
                            runnerConfig.WellID = wellTmp;
                            runnerConfig.AnalysisSettings = new HB2DAnalysisSettings(wellTmp.ID, 1L);
                            runnerConfig.AnalysisSettings.Copy(hb2dCollection[expTmp][wellTmp], true);
                            hb2dList.Add(runnerConfig);
                        }
                    }
                }
            }

            // The channel selector list is configured even when it is empty, so a run with no
            // missing ActiveChannels still overwrites the previous selector configuration.
            settingsHandler.Configure(enAnalysisInstrument.ChannelSelector, selectorList);

            // Example: with three wells where only one lacks NaPeaks2D and has HB2D settings,
            // hb2dList.Count is 1, HB2D is configured and returned. With no such wells the method
            // returns ChannelSelector.
            if (hb2dList.Count > 0)
            {
                settingsHandler.Configure(enAnalysisInstrument.HB2D, hb2dList);
                return enAnalysisInstrument.HB2D;
            }

            return enAnalysisInstrument.ChannelSelector;
        }

        /// <summary>
        /// The MinMax detector is reconfigured only when the well has MinMax settings whose trigger
        /// source is Heartbeat with automatic trigger channel. Otherwise the event is ignored.
        /// </summary>
        private void OnSelectedChannelsChanged(object sender, ResultsCompound.SelectedChannelChangedEventArgs e)
        {
            //executed when selection changed for each well
            AverageMinMaxAnalysisSettingsCollection minMaxCollection = ((CardioAnalysisSettingsHandler)settingsHandler).MinMaxSettings;
            // The experiment key is rebuilt from the well's experiment GUID and the event's
            // compound ID with 0 as the third part. It must match how MinMaxSettings is keyed, or
            // the lookup silently finds nothing.
            ExperimentIdentifier expTmp = new ExperimentIdentifier(e.WellID.ExperimentGuid, e.CompoundID, 0);
            if (minMaxCollection.ContainsKey(expTmp) && minMaxCollection[expTmp].ContainsKey(e.WellID))
            {
                var settings = minMaxCollection[expTmp][e.WellID];
                if (settings.TriggerSourceType == AverageMinMaxAlgorithmSettings.enTriggerSource.Heartbeat && settings.TriggerChannelAuto)
                {
                    MinMaxDetectorRunnerConfigList configList = new MinMaxDetectorRunnerConfigList();
                    MinMaxDetectorRunnerConfig runnerConfig = new MinMaxDetectorRunnerConfig();
                    runnerConfig.ExperimentID = new ExperimentIdentifier(e.WellID.ExperimentGuid, e.CompoundID, 0);
                    runnerConfig.WellID = e.WellID;
                    // A new settings object receives a Copy of the stored settings, so changing
                    // the trigger channel below does not alter the stored entry.
                    runnerConfig.AnalysisSettings = new AverageMinMaxAnalysisSettings(e.WellID.ID, 1L, 0L, -12, settings.Plate);
                    runnerConfig.AnalysisSettings.Copy(settings, true);
                    // Example: a selection of [7] sets the trigger channel to 7, while [3, 5] or
                    // an empty selection sets it to -1.
                    if (e.SelectedChannelIDs.Count == 1)
                    {
                        runnerConfig.AnalysisSettings.TriggerSourceChannelID = e.SelectedChannelIDs[0];
                    }
                    else
                    {
                        runnerConfig.AnalysisSettings.TriggerSourceChannelID = -1;
                    }
                    configList.Add(runnerConfig);

                    Configure(enAnalysisInstrument.MinMaxDetector, configList);
                }
            }
        }

        /// <summary>
        /// Applies a template to every well of every experiment in globalSettings. The time segment
        /// list is built and checked first, then one runner per instrument per well is built, and
        /// all lists are configured only after the loops finish. An exception while building the
        /// lists therefore leaves every instrument unconfigured.
        /// </summary>
        public ResultTuple ApplyTemplate(CardioAnalyzerSettings template, RawDataSettings templateRaw, DilutionSeries series)
        {
            try
            {
                // This call runs inside the try, so a failing time segment check becomes a fail
                // tuple like any other exception.
                TimeSegmentRunnerConfigList filterRunnerList = ApplyAndCheckTimeSegmentTemplate(templateRaw, series);

                SpectralFilterRunnerConfigList psfRunnerList = new SpectralFilterRunnerConfigList();
                HBRunnerConfigList hbRunnerList = new HBRunnerConfigList();
                HB2DRunnerConfigList hb2dRunnerList = new HB2DRunnerConfigList();
                AveragerRunnerConfigList averagerRunnerList = new AveragerRunnerConfigList();
                QTRunnerConfigList qtRunnerList = new QTRunnerConfigList();
                MinMaxDetectorRunnerConfigList minMaxRunnerList = new MinMaxDetectorRunnerConfigList();
                CardioOfflineChannelSelectorRunnerConfigList selectorRunnerList = new CardioOfflineChannelSelectorRunnerConfigList();

                foreach (ExperimentIdentifier expTmp in globalSettings.Keys)
                {
                    // Tick and conversion factor are read once per experiment and shared by all of
                    // its wells.
                    long tick = globalSettings[expTmp].DataSourceSettings.Tick;
                    long conversionFactor = globalSettings[expTmp].DataSourceSettings.ConversionFactor;
                    foreach (WellIdentifier wellTmp in globalSettings[expTmp].Wells)
                    {
                        SpectralFilterRunnerConfig psfRunnerConfig = new SpectralFilterRunnerConfig();
                        psfRunnerConfig.ExperimentID = expTmp;
                        psfRunnerConfig.WellID = wellTmp;
                        psfRunnerConfig.AnalysisSettings = new SpectralFilterAnalysisSettings(wellTmp.ID, tick);
                        // Only the first entry of each template section's algorithm settings is
                        // used. An empty section makes First() throw, and the catch below turns
                        // that into a fail tuple.
                        psfRunnerConfig.AnalysisSettings.Copy(templateRaw.SpectralFilterSettings.AlgorithmSettings.Get().Values.First(), false);
                        // The data source settings of the well's own experiment are copied after
                        // the template, so they are applied per experiment rather than taken from
                        // the template.
                        psfRunnerConfig.AnalysisSettings.CopyDataSourceSettings(globalSettings[expTmp].DataSourceSettings);
                        psfRunnerList.Add(psfRunnerConfig);

                        HBRunnerConfig hbRunnerConfig = new HBRunnerConfig();
                        hbRunnerConfig.ExperimentID = expTmp;
                        hbRunnerConfig.WellID = wellTmp;
                        hbRunnerConfig.AnalysisSettings = new HBDetectorAnalysisSettings(wellTmp.ID, tick, conversionFactor);
                        hbRunnerConfig.AnalysisSettings.Copy(template.HBDetectorSettings.AlgorithmSettings.Get().Values.First(), false);
                        // The HB detector takes its signal exponent from the experiment's data
                        // source settings rather than from the template.
                        hbRunnerConfig.AnalysisSettings.SignalExponent = globalSettings[expTmp].DataSourceSettings.SignalExponent;
                        hbRunnerConfig.AnalysisSettings.CopyDataSourceSettings(globalSettings[expTmp].DataSourceSettings);
                        hbRunnerList.Add(hbRunnerConfig);

                        HB2DRunnerConfig hb2dRunnerConfig = new HB2DRunnerConfig();
                        hb2dRunnerConfig.ExperimentID = expTmp;
                        hb2dRunnerConfig.WellID = wellTmp;
                        hb2dRunnerConfig.AnalysisSettings = new HB2DAnalysisSettings(wellTmp.ID, tick);
                        hb2dRunnerConfig.AnalysisSettings.Copy(template.HB2DSettings.AlgorithmSettings.Get().Values.First(), false);
                        hb2dRunnerConfig.AnalysisSettings.CopyDataSourceSettings(globalSettings[expTmp].DataSourceSettings);
                        hb2dRunnerList.Add(hb2dRunnerConfig);

                        AveragerRunnerConfig averagerRunnerConfig = new AveragerRunnerConfig();
                        averagerRunnerConfig.ExperimentID = expTmp;
                        averagerRunnerConfig.WellID = wellTmp;
                        averagerRunnerConfig.AnalysisSettings = new AveragerAnalysisSettings(wellTmp.ID, tick, conversionFactor);
                        averagerRunnerConfig.AnalysisSettings.Copy(template.HBAveragerSettings.AlgorithmSettings.Get().Values.First(), false);
                        averagerRunnerConfig.AnalysisSettings.CopyDataSourceSettings(globalSettings[expTmp].DataSourceSettings);
                        averagerRunnerList.Add(averagerRunnerConfig);

                        QTRunnerConfig qtRunnerconfig = new QTRunnerConfig();
                        qtRunnerconfig.ExperimentID = expTmp;
                        qtRunnerconfig.WellID = wellTmp;
                        qtRunnerconfig.AnalysisSettings = new QTAnalysisSettings(wellTmp.ID, tick, conversionFactor);
                        qtRunnerconfig.AnalysisSettings.Copy(template.QTDetectorSettings.AlgorithmSettings.Get().Values.First(), false);
                        qtRunnerconfig.AnalysisSettings.CopyDataSourceSettings(globalSettings[expTmp].DataSourceSettings);
                        // QT needs the averager's PreInterval from this same well. The averager
                        // config must therefore be built before the QT config in this loop.
                        qtRunnerconfig.AnalysisSettings.AveragerPreInterval = averagerRunnerConfig.AnalysisSettings.PreInterval;
                        qtRunnerList.Add(qtRunnerconfig);

                        MinMaxDetectorRunnerConfig minMaxRunnerConfig = new MinMaxDetectorRunnerConfig();
                        minMaxRunnerConfig.ExperimentID = expTmp;
                        minMaxRunnerConfig.WellID = wellTmp;
                        // MinMax settings also take the signal exponent and plate from the
                        // experiment's global settings, unlike the other instruments.
                        minMaxRunnerConfig.AnalysisSettings = new AverageMinMaxAnalysisSettings(wellTmp.ID, tick, conversionFactor, globalSettings[expTmp].DataSourceSettings.SignalExponent, globalSettings[expTmp].Plate);
                        minMaxRunnerConfig.AnalysisSettings.Copy(template.MinMaxDetectorSettings.AlgorithmSettings.Get().Values.First(), false);
                        minMaxRunnerConfig.AnalysisSettings.CopyDataSourceSettings(globalSettings[expTmp].DataSourceSettings);
                        minMaxRunnerList.Add(minMaxRunnerConfig);

                        CardioOfflineChannelSelectorRunnerConfig cardioSelectorConfig = new CardioOfflineChannelSelectorRunnerConfig();
                        cardioSelectorConfig.ExperimentID = expTmp;
                        cardioSelectorConfig.WellID = wellTmp;
                        cardioSelectorConfig.AnalysisSettings = new CardioOfflineChannelSelectionAnalysisSettings(wellTmp.ID);
                        cardioSelectorConfig.AnalysisSettings.Copy(template.ChannelSelectionSettings.AlgorithmSettings.Get().Values.First(), false);
                        cardioSelectorConfig.AnalysisSettings.SignalExponent = globalSettings[expTmp].DataSourceSettings.SignalExponent;
                        cardioSelectorConfig.AnalysisSettings.CopyDataSourceSettings(globalSettings[expTmp].DataSourceSettings);
                        selectorRunnerList.Add(cardioSelectorConfig);
                    }
                }

                // The eight instruments are configured in a fixed order. If one Configure call
                // throws, the instruments configured before it keep their new settings while the
                // result is a fail tuple.
                Configure(enAnalysisInstrument.TimeSegment, filterRunnerList);
                Configure(enAnalysisInstrument.SpectralFilter, psfRunnerList);
                Configure(enAnalysisInstrument.HBDetector, hbRunnerList);
                Configure(enAnalysisInstrument.HB2D, hb2dRunnerList);
                Configure(enAnalysisInstrument.Averager, averagerRunnerList);
                Configure(enAnalysisInstrument.QTDetector, qtRunnerList);
                Configure(enAnalysisInstrument.MinMaxDetector, minMaxRunnerList);
                Configure(enAnalysisInstrument.ChannelSelector, selectorRunnerList);
                // An OK tuple is returned only after all eight Configure calls have returned.
                return ResultTuple.CreateOkTuple();
            }
            catch (System.Exception ex)
            {
                // Only the exception message is passed on. The exception type and stack trace are
                // dropped.
                return ResultTuple.CreateFailTuple(ex.Message);
            }
        }
    }
}
