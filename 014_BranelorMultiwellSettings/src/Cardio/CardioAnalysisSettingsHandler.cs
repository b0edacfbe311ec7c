/*
 * Keeps local, per-experiment and per-well copies of the Cardio analysis settings for each
 * analysis instrument, and reports which wells differ from the global AnalyzerSettingsCollection.
 * The local copies are seeded from the global settings and then changed by runner configs sent to
 * Configure. ResetConfig restores them from the global settings, either whole collections or
 * selected wells. The Check*Difference predicates compare one local entry with the matching global
 * algorithm settings; each is shared by a Differ* method and a Modified*Wells method. Some
 * instruments depend on others: HB2D takes its timestamp type from the HB detector, and QT takes
 * the averager's pre-interval and is capped by its post-interval, so every configure and reset
 * path for these instruments applies those links again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.Settings.Cardio;
using System.Xml.Serialization;
using Branelor.Multiwell.Settings.RawData;

namespace Branelor.Multiwell.Settings.Cardio
{
    /// <summary>
    /// class that handles the analysis settings for the Cardio application 
    /// </summary>
    public class CardioAnalysisSettingsHandler : BaseAnalysisSettingsHandler
    {
        /// <summary>
        /// for convenience: these are the cardio specific analysis settings
        /// </summary>
        public HBAnalysisSettingsCollection HBSettings { get; }
        public HB2DAnalysisSettingsCollection HB2DSettings { get; }
        public AveragerAnalysisSettingsCollection AveragerSettings { get; }
        public QTAnalysisSettingsCollection QTSettings { get; }
        public CardioOfflineChannelSelectionAnalysisSettingsCollection ChannelSelectionSettings { get; }
        public AverageMinMaxAnalysisSettingsCollection MinMaxSettings { get; set; }
        /// <summary>
        /// storage for last saved qt analyzer settings
        /// </summary>
        private QTAnalysisSettingsCollection userDefinedQTSettings;

        #region constructor

        /// <summary>
        /// one time constructor taking the global settings
        /// </summary>
        /// <param name="settings"></param>
        public CardioAnalysisSettingsHandler(AnalyzerSettingsCollection settings) 
            : base(settings)
        {
            // Each instrument collection is cloned from the global settings and registered under
            // its instrument key in settingsCollections, which the inherited members work through.
            this.HBSettings = new HBAnalysisSettingsCollection();
            this.HBSettings.CloneFrom(this.globalSettings);
            this.settingsCollections.Add(enAnalysisInstrument.HBDetector, this.HBSettings);

            this.HB2DSettings = new HB2DAnalysisSettingsCollection();
            this.HB2DSettings.CloneFrom(this.globalSettings);
            this.settingsCollections.Add(enAnalysisInstrument.HB2D, this.HB2DSettings);
	
            this.AveragerSettings = new AveragerAnalysisSettingsCollection();
            this.AveragerSettings.CloneFrom(this.globalSettings);
            this.settingsCollections.Add(enAnalysisInstrument.Averager, this.AveragerSettings);
	
            this.QTSettings = new QTAnalysisSettingsCollection();
            this.QTSettings.CloneFrom(this.globalSettings);
            this.settingsCollections.Add(enAnalysisInstrument.QTDetector, this.QTSettings);

            // The user-defined QT snapshot is cloned as well but not registered in
            // settingsCollections. Inside this class it changes only in ConfigureQTDetector, the
            // QT branch of ResetConfig and UpdateLocalSettings.
            this.userDefinedQTSettings = new QTAnalysisSettingsCollection();
            this.userDefinedQTSettings.CloneFrom(this.globalSettings);

            this.ChannelSelectionSettings = new CardioOfflineChannelSelectionAnalysisSettingsCollection();
            this.ChannelSelectionSettings.CloneFrom( this.globalSettings );
            this.settingsCollections.Add( enAnalysisInstrument.ChannelSelector, this.ChannelSelectionSettings );

            this.MinMaxSettings = new AverageMinMaxAnalysisSettingsCollection();
            this.MinMaxSettings.CloneFrom( this.globalSettings );
            this.settingsCollections.Add( enAnalysisInstrument.MinMaxDetector, this.MinMaxSettings );
        }

        #endregion

        /// <summary>
        /// for each application specific analysis setting, transfer the configurations applied to the corresponding analysis instruments
        /// </summary>
        /// <param name="instrument"></param>
        /// <param name="configs"></param>
        public override void Configure(enAnalysisInstrument instrument, BaseRunnerConfigList configs)
        {
            // TimeSegment and SpectralFilter go to inherited handlers. Any instrument not listed,
            // such as RawData or Results, is ignored without error, while
            // DifferLocalAndGlobalSettings and ResetConfig throw for unlisted values.
            switch (instrument)
            {
                case (enAnalysisInstrument.HBDetector):
                    this.ConfigureHBDetector(configs);
                    break;
                case enAnalysisInstrument.HB2D:
                    this.ConfigureHB2DDetector(configs);
                    break;
                case (enAnalysisInstrument.Averager):
                    this.ConfigureAverager(configs);
                    break;
                case (enAnalysisInstrument.QTDetector):
                    this.ConfigureQTDetector(configs);
                    break;
                case (enAnalysisInstrument.TimeSegment):
                    this.ConfigureTimeSegmentFilter(configs);
                    break;
                case (enAnalysisInstrument.SpectralFilter):
                    this.ConfigureSpectralFilter(configs);
                    break;
                case (enAnalysisInstrument.ChannelSelector):
                    this.ConfigureChannelSelector(configs);
                    break;
                case (enAnalysisInstrument.MinMaxDetector):
                    this.ConfigureMinMaxDetector(configs);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// takes the configuration from the given runner Settings and transfer it to the HB Settings backend
        /// </summary>
        /// <param name="configs"></param>
        private void ConfigureHBDetector(BaseRunnerConfigList configs)
        {
            // Every entry must be an HBRunnerConfig, because the typed foreach casts each item and
            // throws InvalidCastException for any other type. HBSettings is a nested Dictionary,
            // so an experiment or well it does not hold throws KeyNotFoundException.
            foreach (HBRunnerConfig config in configs)
            {
                this.HBSettings[config.ExperimentID][config.WellID].Copy(config.AnalysisSettings);
                // HB2D follows the HB detector's HBTimeStampType instead of keeping its own. Every
                // new HB config must therefore be mirrored here, or HB2D would keep running with
                // the previous type.
                this.HB2DSettings[config.ExperimentID][config.WellID].TimeStampType = config.AnalysisSettings.HBTimeStampType;
            }
        }

        /// <summary>
        /// takes the configuration from the given runner Settings and transfer it to the HB2D Settings backend
        /// </summary>
        /// <param name="configs"></param>
        private void ConfigureHB2DDetector(BaseRunnerConfigList configs)
        {
            foreach (HB2DRunnerConfig config in configs)
            {
                this.HB2DSettings[config.ExperimentID][config.WellID].Copy(config.AnalysisSettings);
            }
        }

        /// <summary>
        /// takes the configuration from the given runner Settings and transfer it to the Averager Settings backend
        /// </summary>
        /// <param name="configs"></param>
        private void ConfigureAverager(BaseRunnerConfigList configs)
        {
            foreach (AveragerRunnerConfig config in configs)
            {
                this.AveragerSettings[config.ExperimentID][config.WellID].Copy(config.AnalysisSettings);
                // copy averager pre-interval to QT settings
                this.QTSettings[config.ExperimentID][config.WellID].AveragerPreInterval = config.AnalysisSettings.PreInterval;
                // The QT search stop offset may not reach past the averaged post-interval, so it
                // is clamped down. Example: a stop offset of 500 and a PostInterval of 300 give
                // 300. A later PostInterval of 800 leaves it at 300, because Min can only lower
                // the value.
                this.QTSettings[config.ExperimentID][config.WellID].SearchIntervalStopOffset = Math.Min(this.QTSettings[config.ExperimentID][config.WellID].SearchIntervalStopOffset, config.AnalysisSettings.PostInterval);
            }
        }

        /// <summary>
        /// takes the configuration from the given runner Settings and transfer it to the QT Settings backend
        /// </summary>
        /// <param name="configs"></param>
        private void ConfigureQTDetector(BaseRunnerConfigList configs)
        {
            foreach (QTRunnerConfig config in configs)
            {
                this.QTSettings[config.ExperimentID][config.WellID].Copy(config.AnalysisSettings);
                // copy averager pre-interval to QT settings
                this.QTSettings[config.ExperimentID][config.WellID].AveragerPreInterval = this.AveragerSettings[config.ExperimentID][config.WellID].PreInterval;
                // OverwriteManualQT is stored with the local entry, and CheckQTDifference counts
                // it as a change even when every other value matches the global settings.
                this.QTSettings[config.ExperimentID][config.WellID].OverwriteManualQT = config.OverwriteManual;

                // The snapshot is refreshed from the just-updated local entry only when the
                // incoming settings form a user-defined set and the snapshot already holds this
                // experiment and well. Otherwise it keeps its last value, which is what
                // GetUserDefinedQTSettings returns.
                if (QTDetectorAlgorithmSettings.IsUserDefinedSet(config.AnalysisSettings))
                {
                    if (this.userDefinedQTSettings.ContainsKey(config.ExperimentID))
                    {
                        if (this.userDefinedQTSettings[config.ExperimentID].ContainsKey(config.WellID))
                        {
                            this.userDefinedQTSettings[config.ExperimentID][config.WellID].Copy(this.QTSettings[config.ExperimentID][config.WellID]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same pattern as the other instruments: each item must be a
        /// CardioOfflineChannelSelectorRunnerConfig, and it overwrites the local entry of its well.
        /// </summary>
        private void ConfigureChannelSelector( BaseRunnerConfigList config )
        {
            foreach ( CardioOfflineChannelSelectorRunnerConfig item in config )
            {
                this.ChannelSelectionSettings[item.ExperimentID][item.WellID].Copy( item.AnalysisSettings );
            }
        }

        /// <summary>
        /// Each item must be a MinMaxDetectorRunnerConfig, or the typed foreach throws; it
        /// overwrites the local min/max entry of its well.
        /// </summary>
        private void ConfigureMinMaxDetector( BaseRunnerConfigList config )
        {
            foreach ( MinMaxDetectorRunnerConfig item in config )
            {
                this.MinMaxSettings[item.ExperimentID][item.WellID].Copy( item.AnalysisSettings );
            }
        }

        /// <summary>
        /// check if settings changed since lastly send
        /// </summary>
        /// <param name="instrument"></param>
        /// <returns></returns>
        protected override bool DifferLocalAndGlobalSettings(enAnalysisInstrument instrument)
        {
            // RawData and Results have no local settings to compare and always report no change.
            // Any instrument not listed throws ArgumentOutOfRangeException.
            switch (instrument)
            {
                case enAnalysisInstrument.HBDetector:
                    {
                        return this.DifferHBSettings();
                    }
                case enAnalysisInstrument.HB2D:
                    {
                        return this.Differ2DSettings();
                    }
                case (enAnalysisInstrument.Averager):
                    {
                        return this.DifferAveragerSettings();
                    }
                case (enAnalysisInstrument.QTDetector):
                    {
                        return this.DifferQTSettings();
                    }
                case (enAnalysisInstrument.TimeSegment):
                    {
                        return this.DifferTimeSegmentSettings();
                    }
                case (enAnalysisInstrument.SpectralFilter):
                    {
                        return this.DifferSpectralFilterSettings();
                    }
                case (enAnalysisInstrument.ChannelSelector):
                    {
                        return this.DifferChannelSelectorSettings();
                    }
                case (enAnalysisInstrument.MinMaxDetector):
                    {
                        return this.DifferMinMaxDetectorSettings();
                    }
                case enAnalysisInstrument.RawData:
                case enAnalysisInstrument.Results:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException("instrument", instrument, null);
            }
        }

        private bool DifferHBSettings()
        {
            return this.DifferSettings(this.HBSettings, CheckHBDifference);
        }

        private ExperimentWellSet ModifiedHBWells()
        {
            return this.GetModifiedWells(this.HBSettings, CheckHBDifference);
        }


        private bool CheckHBDifference(ExperimentIdentifier exp, WellIdentifier well)
        {
            HBDetectorAnalysisSettings local = HBSettings[exp][well];
            // The global side is reached by casting ApplicationSettings to CardioSettings, so an
            // experiment holding other application settings throws InvalidCastException. The same
            // holds for every Check method below.
            HBDetectorAlgorithmSettings global = ((CardioSettings)this.globalSettings[exp].ApplicationSettings).AnalyzerSettings.HBDetectorSettings.AlgorithmSettings[well];

            return !(local.Equals(global));
        }

        /// <summary>
        /// get the list of well with local cardio 2d settings that are different to the corresponding gobal ones
        /// </summary>
        /// <returns></returns>
        private ExperimentWellSet Modified2DWells()
        {
            return this.GetModifiedWells(this.HB2DSettings, CheckHB2DDifference);
        }

        private bool Differ2DSettings()
        {
            return this.DifferSettings(this.HB2DSettings, CheckHB2DDifference);
        }

        /// <summary>
        /// Compares the local HB2D entry, including the TimeStampType it carries, with the global
        /// HB2D algorithm settings of the same well.
        /// </summary>
        private bool CheckHB2DDifference(ExperimentIdentifier exp, WellIdentifier well)
        {
            HB2DAnalysisSettings local = this.HB2DSettings[exp][well];
            HB2DAlgorithmSettings global = ((CardioSettings)this.globalSettings[exp].ApplicationSettings).AnalyzerSettings.HB2DSettings.AlgorithmSettings[well];

            return !(local.Equals(global));
        }

        /// <summary>
        /// get the list of well with local cardio averager settings that are different to the corresponding gobal ones
        /// </summary>
        /// <returns></returns>
        private ExperimentWellSet ModifiedAveragerWells()
        {
            return this.GetModifiedWells(this.AveragerSettings, CheckAveragerDifference);
        }

        /// <summary>
        /// compare the local averager settings with the global averager settings
        /// </summary>
        /// <returns>true if the difference should be applied</returns>
        private bool DifferAveragerSettings()
        {
            return this.DifferSettings(this.AveragerSettings, this.CheckAveragerDifference);
        }

        /// <summary>
        /// check if the averager settings of a well differ from the global ones
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="well"></param>
        /// <returns></returns>
        private bool CheckAveragerDifference(ExperimentIdentifier exp, WellIdentifier well)
        {
            // The local averager entry is compared with the global HBAveragerSettings entry of the
            // well; a true result puts the well into ModifiedAveragerWells.
            AveragerAnalysisSettings local = this.AveragerSettings[exp][well];
            HBAveragerAlgorithmSettings global = ((CardioSettings)this.globalSettings[exp].ApplicationSettings).AnalyzerSettings.HBAveragerSettings.AlgorithmSettings[well];

            return !(local.Equals(global));
        }



        /// <summary>
        /// get the list of well with local cardio qt settings that are different to the corresponding gobal ones
        /// </summary>
        /// <returns></returns>
        private ExperimentWellSet ModifiedQTWells()
        {
            return this.GetModifiedWells(this.QTSettings, CheckQTDifference);
        }

        /// <summary>
        /// compare the local QT settings with the global QT settings
        /// </summary>
        /// <returns>true if the difference should be applied</returns>
        private bool DifferQTSettings()
        {
            return this.DifferSettings(this.QTSettings, this.CheckQTDifference);
        }

        /// <summary>
        /// check if the QT settings of a well differ from the global ones
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="well"></param>
        /// <returns></returns>
        private bool CheckQTDifference(ExperimentIdentifier exp, WellIdentifier well)
        {
            QTAnalysisSettings local = this.QTSettings[exp][well];
            QTDetectorAlgorithmSettings global = ((CardioSettings)this.globalSettings[exp].ApplicationSettings).AnalyzerSettings.QTDetectorSettings.AlgorithmSettings[well];

            bool found = !(local.Equals(global));

            // A pending overwrite of manual QT marks the well as changed even when all values
            // equal the global ones. The well therefore still shows up in DifferQTSettings and
            // ModifiedQTWells.
            if ( found == false && local.OverwriteManualQT == true )
            {
                found = true;
            }

            return found;
        }

        /// <summary>
        /// compare the local channel selection settings with the global channel selection settings
        /// </summary>
        /// <returns>true if the difference should be applied</returns>
        private bool DifferChannelSelectorSettings()
        {
            return this.DifferSettings( this.ChannelSelectionSettings, CheckChannelSelectorDifference );
        }

        private ExperimentWellSet ModifiedChannelSelectorWells()
        {
            return this.GetModifiedWells( this.ChannelSelectionSettings, CheckChannelSelectorDifference );
        }

        /// <summary>
        /// check if the channel selection settings of a well differ from the global ones
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="well"></param>
        /// <returns></returns>
        private bool CheckChannelSelectorDifference( ExperimentIdentifier exp, WellIdentifier well )
        {
            CardioOfflineChannelSelectionAnalysisSettings local = this.ChannelSelectionSettings[exp][well];
            // The global side is the base channel-selection algorithm type, while the local side
            // is the Cardio offline subtype; Equals decides what counts as a difference between
            // them.
            BaseChannelSelectionAlgorithmSettings global = ( (CardioSettings)this.globalSettings[exp].ApplicationSettings ).AnalyzerSettings.ChannelSelectionSettings.AlgorithmSettings[well];

            return !( local.Equals( global ) );
        }

        private bool DifferMinMaxDetectorSettings()
        {
            return this.DifferSettings( this.MinMaxSettings, this.CheckMinMaxDetectorDifference );
        }

        private bool CheckMinMaxDetectorDifference( ExperimentIdentifier exp, WellIdentifier well )
        {
            AverageMinMaxAnalysisSettings local = this.MinMaxSettings[exp][well];
            AverageMinMaxAlgorithmSettings global = ( (CardioSettings)this.globalSettings[exp].ApplicationSettings ).AnalyzerSettings.MinMaxDetectorSettings.AlgorithmSettings[well];

            // A min/max detector that is disabled both locally and globally counts as unchanged,
            // whatever its other fields hold. Editing the parameters of a detector that is off
            // everywhere therefore marks no well as modified.
            if ( local.Enabled == false && global.Enabled == false )
            {
                return false;
            }

            return !( local.Equals( global ) );
        }

        private ExperimentWellSet ModifiedMinMaxWells()
        {
            return this.GetModifiedWells( this.MinMaxSettings, CheckMinMaxDetectorDifference );
        }


        /// <summary>
        /// Resets a whole collection from the global settings. For HB, HB2D, Averager and QT the
        /// linked fields are then taken again from the sibling local collection.
        /// </summary>
        public override void ResetConfig(enAnalysisInstrument instrument)
        {
            switch (instrument)
            {
                case enAnalysisInstrument.HBDetector:
                {
                    this.HBSettings.CloneFrom(this.globalSettings);
                    // HB2D's TimeStampType follows the local HB settings, so it is synced again
                    // from the freshly reset HB values.
                    this.CopyHBtoHB2DAfterReset();
                    break;
                }
                case enAnalysisInstrument.HB2D:
                {
                        this.HB2DSettings.CloneFrom(this.globalSettings);
                        // The local HB timestamp type is applied again because it can differ from
                        // the global one when HB was configured but not reset.
                        this.CopyHBtoHB2DAfterReset();
                        break;
                    }
                case (enAnalysisInstrument.Averager):
                {
                    this.AveragerSettings.CloneFrom(this.globalSettings);
                    // QT keeps its own values but takes AveragerPreInterval and the clamped stop
                    // offset from the reset averager.
                    this.CopyAvgToQTAfterReset();
                    break;
                }
                case (enAnalysisInstrument.QTDetector):
                {
                    this.QTSettings.CloneFrom(this.globalSettings);
                    // The averager-linked QT fields are taken again from the current local
                    // averager settings, which may still hold changes that have not been reset.
                    this.CopyAvgToQTAfterReset();

                    // Resetting QT also discards the user-defined QT snapshot, so
                    // GetUserDefinedQTSettings then returns values derived from the global
                    // settings.
                    this.userDefinedQTSettings.CloneFrom(this.globalSettings);
                    break;
                }
                case (enAnalysisInstrument.TimeSegment):
                {
                    this.TimeSegmentSettings.CloneFrom(this.globalSettings);
                    break;
                }
                case (enAnalysisInstrument.SpectralFilter):
                {
                    this.SpectralFilterSettings.CloneFrom(this.globalSettings);
                    break;
                }
                case (enAnalysisInstrument.ChannelSelector):
                {
                    this.ChannelSelectionSettings.CloneFrom(this.globalSettings);
                    break;
                }
                case ( enAnalysisInstrument.MinMaxDetector ):
                    {
                        this.MinMaxSettings.CloneFrom( this.globalSettings );
                        break;
                    }
                // RawData and Results hold no local settings in this class, so resetting them does
                // nothing.
                case enAnalysisInstrument.RawData:
                case enAnalysisInstrument.Results:
                    break;
                default:
                {
                    throw new ArgumentOutOfRangeException("instrument", instrument, null);
                }
            }
        }
        /// <summary>
        /// Resets selected wells. For each experiment and well in wells, only the chosen
        /// instrument's local entry is overwritten from the global settings; the other instruments
        /// keep their local values.
        /// </summary>
        public override void ResetConfig(enAnalysisInstrument instrument, ExperimentWellSet wells)
        {
            foreach (ExperimentIdentifier experiment in wells.Keys)
            {
                foreach (WellIdentifier well in wells[experiment])
                {
                    // The global algorithm settings of every instrument are looked up before the
                    // switch, so all of these lookups run for the well even when an unrelated
                    // instrument is being reset.
                    CardioAnalyzerSettings analyzerSettings = ((CardioSettings)this.globalSettings[experiment].ApplicationSettings).AnalyzerSettings;

                    HB2DAlgorithmSettings hb2dAlgoSettings = analyzerSettings.HB2DSettings.AlgorithmSettings[well];
                    HBDetectorAlgorithmSettings hbDetectAlgoSettings = analyzerSettings.HBDetectorSettings.AlgorithmSettings[well];
                    HBAveragerAlgorithmSettings avgDetectAlgoSettings = analyzerSettings.HBAveragerSettings.AlgorithmSettings[well];
                    QTDetectorAlgorithmSettings qtAlgoSettings = analyzerSettings.QTDetectorSettings.AlgorithmSettings[well];
                    TimeSegmentFilterAlgorithmSettings timeSegmentSettings = this.globalSettings[experiment].RawDataSettings.TimeSegmentFilterSettings.AlgorithmSettings[well];
                    SpectralFilterAlgorithmSettings spectralFilterSettings = this.globalSettings[experiment].RawDataSettings.SpectralFilterSettings.AlgorithmSettings[well];
                    BaseChannelSelectionAlgorithmSettings channelSelectionSettings = analyzerSettings.ChannelSelectionSettings.AlgorithmSettings[well];
                    AverageMinMaxAlgorithmSettings minMaxSettings = analyzerSettings.MinMaxDetectorSettings.AlgorithmSettings[well];

                    switch (instrument)
                    {
                        case enAnalysisInstrument.HBDetector:
                            this.HBSettings[experiment][well].Copy(hbDetectAlgoSettings);
                            // The newly reset HB timestamp type is mirrored into HB2D, the same
                            // way ConfigureHBDetector does it.
                            this.HB2DSettings[experiment][well].TimeStampType = this.HBSettings[experiment][well].HBTimeStampType;
                            break;
                        case enAnalysisInstrument.HB2D:
                            // TimeStampType comes from the local HB entry rather than the global
                            // one, so HB2D stays consistent with the HB settings actually in use.
                            this.HB2DSettings[experiment][well].Copy(hb2dAlgoSettings, this.HBSettings[experiment][well]);
                            break;
                        case enAnalysisInstrument.Averager:
                            this.AveragerSettings[experiment][well].Copy(avgDetectAlgoSettings);
                            // copy averager pre-interval to QT settings
                            this.QTSettings[experiment][well].AveragerPreInterval = this.AveragerSettings[experiment][well].PreInterval;
                            // This is the same averager-to-QT link as in ConfigureAverager: the
                            // pre-interval is copied, and the stop offset is clamped down to
                            // PostInterval.
                            this.QTSettings[experiment][well].SearchIntervalStopOffset = Math.Min(this.QTSettings[experiment][well].SearchIntervalStopOffset, this.AveragerSettings[experiment][well].PostInterval);
                            break;
                        case enAnalysisInstrument.QTDetector:
                            // The local averager entry is passed to the QT Copy overload together
                            // with the global QT values.
                            this.QTSettings[experiment][well].Copy(qtAlgoSettings, this.AveragerSettings[experiment][well]);
                            break;
                        case enAnalysisInstrument.TimeSegment:
                            this.TimeSegmentSettings[experiment][well].Copy(timeSegmentSettings);
                            break;
                        case enAnalysisInstrument.SpectralFilter:
                            this.SpectralFilterSettings[experiment][well].Copy(spectralFilterSettings);
                            break;
                        case enAnalysisInstrument.ChannelSelector:
                            this.ChannelSelectionSettings[experiment][well].Copy( channelSelectionSettings );
                            break;
                        case ( enAnalysisInstrument.MinMaxDetector ):
                            this.MinMaxSettings[experiment][well].Copy( minMaxSettings );
                            break;
                        case enAnalysisInstrument.RawData:
                        case enAnalysisInstrument.Results:
                            // The return exits the whole method at the first well, not just the
                            // switch, so for RawData and Results no entry changes.
                            return;
                        default:
                            throw new ArgumentOutOfRangeException("instrument", instrument, null);
                    }
                }
            }
        }

        /// <summary>
        /// Copies HBTimeStampType into HB2D for every experiment and well present in both
        /// collections. Entries present on only one side are skipped instead of throwing.
        /// </summary>
        private void CopyHBtoHB2DAfterReset()
        {
            foreach( ExperimentIdentifier e in this.HB2DSettings.Keys )
            {
                if( this.HBSettings.ContainsKey( e ) )
                {
                    foreach( WellIdentifier w in this.HB2DSettings[e].Keys )
                    {
                        if( this.HBSettings[e].ContainsKey( w ) )
                        {
                            this.HB2DSettings[e][w].TimeStampType = this.HBSettings[e][w].HBTimeStampType;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the averager-to-QT link for every experiment and well present in both
        /// collections. Example: a QT stop offset of 500 with an averager PostInterval of 350
        /// becomes 350, and PreInterval is copied unchanged.
        /// </summary>
        private void CopyAvgToQTAfterReset()
        {
            foreach ( ExperimentIdentifier e in this.QTSettings.Keys )
            {
                if ( this.AveragerSettings.ContainsKey( e ) )
                {
                    foreach ( WellIdentifier w in this.QTSettings[e].Keys )
                    {
                        if ( this.AveragerSettings[e].ContainsKey( w ) )
                        {
                            this.QTSettings[e][w].AveragerPreInterval = this.AveragerSettings[e][w].PreInterval;
                            this.QTSettings[e][w].SearchIntervalStopOffset = Math.Min( this.QTSettings[e][w].SearchIntervalStopOffset, this.AveragerSettings[e][w].PostInterval );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Combines with ExperimentWellSet.Union the modified-well sets of all eight instruments:
        /// HB, HB2D, Averager, QT, time segment, spectral filter, channel selector and min/max.
        /// </summary>
        public override ExperimentWellSet GetModifiedWells()
        {
            return ExperimentWellSet.Union(ExperimentWellSet.Union(
                                           ExperimentWellSet.Union(
                                           ExperimentWellSet.Union(
                                           ExperimentWellSet.Union(
                                           ExperimentWellSet.Union( 
                                           ExperimentWellSet.Union(ModifiedHBWells(), Modified2DWells()), ModifiedAveragerWells()), 
                                           ModifiedQTWells()), ModifiedTimeSegmentWells() ), ModifiedSpectralFilterWells() ), 
                                           ModifiedChannelSelectorWells() ),
                                           ModifiedMinMaxWells() );
        }
        /// <summary>
        /// Builds a new LocalAnalysisSettingsCollection that lists the eight per-instrument
        /// collections under their instrument keys and sets TriggeredAnalysis to Disabled. The
        /// user-defined QT snapshot is not included.
        /// </summary>
        public override LocalAnalysisSettingsCollection GetSettingsCollection()
        {
            LocalAnalysisSettingsCollection calculatedCollection = new LocalAnalysisSettingsCollection();
            calculatedCollection.Add(enAnalysisInstrument.HBDetector, this.HBSettings);
            calculatedCollection.Add(enAnalysisInstrument.Averager, this.AveragerSettings);
            calculatedCollection.Add( enAnalysisInstrument.HB2D, this.HB2DSettings );
            calculatedCollection.Add( enAnalysisInstrument.QTDetector, this.QTSettings );
            calculatedCollection.Add( enAnalysisInstrument.TimeSegment, this.TimeSegmentSettings );
            calculatedCollection.Add( enAnalysisInstrument.SpectralFilter, this.SpectralFilterSettings );
            calculatedCollection.Add( enAnalysisInstrument.ChannelSelector, this.ChannelSelectionSettings );
            calculatedCollection.Add( enAnalysisInstrument.MinMaxDetector, this.MinMaxSettings );
            calculatedCollection.TriggeredAnalysis = enAnalysisTriggerSource.Disabled;
            return calculatedCollection;
        }
        /// <summary>
        /// Only five instruments count here: HB, time segment, spectral filter, min/max and
        /// averager. Wells changed only in HB2D, QT or channel selection are left out.
        /// </summary>
        public override ExperimentWellSet GetModifiedWellsThatNeedRawData()
        {
            return ExperimentWellSet.Union(ExperimentWellSet.Union(
                   ExperimentWellSet.Union(
                   ExperimentWellSet.Union( ModifiedHBWells(), ModifiedTimeSegmentWells() ), ModifiedSpectralFilterWells() ), ModifiedMinMaxWells() ), ModifiedAveragerWells() );
        }
        /// <summary>
        /// Uses the same five instruments as the overload above, in a different union order, and
        /// then passes the result to ExperimentWellSet.Intersect with wellSubset.
        /// </summary>
        public override ExperimentWellSet GetModifiedWellsThatNeedRawData( ExperimentWellSet wellSubset )
        {
            return ExperimentWellSet.Intersect(ExperimentWellSet.Union(
                   ExperimentWellSet.Union(
                   ExperimentWellSet.Union(
                   ExperimentWellSet.Union( ModifiedHBWells(), ModifiedAveragerWells() ), ModifiedTimeSegmentWells() ), ModifiedSpectralFilterWells() ), ModifiedMinMaxWells() ), wellSubset);
        }

        /// <summary>
        /// Returns the stored user-defined QT settings of the well, or null when the snapshot lacks
        /// the experiment or the well, so callers must handle null.
        /// </summary>
        public QTAnalysisSettings GetUserDefinedQTSettings(ExperimentIdentifier exp, WellIdentifier well)
        {
            if (this.userDefinedQTSettings.ContainsKey(exp))
            {
                if( this.userDefinedQTSettings[exp].ContainsKey(well))
                {
                    return this.userDefinedQTSettings[exp][well];
                }
            }

            return null;
        }

        public override void UpdateLocalSettings(AnalyzerSettingsCollection settings, ExperimentIdentifier experiment)
        {
            // The base update runs first. After it, the user-defined QT snapshot and the min/max
            // Plate values are brought in line with the new settings.
            base.UpdateLocalSettings(settings, experiment);

            // update user defined qt settings

            foreach (ExperimentIdentifier exp in userDefinedQTSettings.Experiments().ToList())
            {
                // Experiments missing from the new settings are dropped. ToList above takes a
                // snapshot of the experiments, so Remove inside the loop does not change the
                // sequence being enumerated.
                if (!settings.ContainsKey(exp))
                {
                    userDefinedQTSettings.Remove(exp);
                }
            }

            // An existing snapshot for the experiment is kept; only a missing one is created from
            // the new settings.
            if (!userDefinedQTSettings.ContainsKey(experiment))
            {
                userDefinedQTSettings.AddExperiment(experiment, settings[experiment]);
            }

            // Every min/max entry of the experiment gets the Plate of the new settings, so
            // MinMaxSettings must already hold this experiment at this point.
            foreach (AverageMinMaxAnalysisSettings analysis in this.MinMaxSettings[experiment].Values)
            {
                analysis.Plate = settings[experiment].Plate;
            }
        }

        /// <summary>
        /// override the selected target (Manual, MaxDerivative, MinDerivative) of the given well.
        /// The selected target will be applied, but no setting of the GUI or config file will be changed.
        /// This function is necessary for the peak and rise/fall time analysis which should be based on the maximum or minimum derivative and not on what the user has defined.
        /// </summary>
        /// <param name="experiment"></param>
        /// <param name="well"></param>
        /// <param name="target"></param>
        public void OverrideQTSelectionTarget(ExperimentIdentifier experiment, WellIdentifier well, Branelor.CardioTools.enTDetectionTarget target)
		{
            // write target into the backend for QT Settings
            ((CardioSettings)this.globalSettings[experiment].ApplicationSettings).AnalyzerSettings.QTDetectorSettings.AlgorithmSettings[well].TDetectionMode = target;

            // now write the target into the sent QT local settings
            QTRunnerConfigList configList = new QTRunnerConfigList();
            // A one-entry config for this well is built from a copy of the current local QT
            // settings. As a result only TDetectionMode changes, and OverwriteManualQT is carried
            // over as it was.
            QTRunnerConfig config = new QTRunnerConfig();
            config.ExperimentID = experiment;
            config.WellID = well;
            config.AnalysisSettings = new QTAnalysisSettings(well.ID, 1, 0);
            config.AnalysisSettings.Copy(this.QTSettings[experiment][well]);

            config.AnalysisSettings.TDetectionMode = target;
            config.OverwriteManual = this.QTSettings[experiment][well].OverwriteManualQT;
            configList.Add(config);
            // Going through Configure, instead of assigning directly, also refreshes
            // AveragerPreInterval from the local averager. When the result is a user-defined set,
            // it also updates the user-defined snapshot.
            this.Configure(enAnalysisInstrument.QTDetector, configList);
		}
    }
}
