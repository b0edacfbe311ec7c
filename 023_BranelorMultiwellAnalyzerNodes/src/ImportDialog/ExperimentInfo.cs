using System.Collections.Generic;
using System.IO;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.AnalyzerNodes.ImportDialog
{
    /// <summary>
    /// Class containing the attributes of a experiment import dialog that are not represented by
    /// any <see cref="ExperimentIdentifier"/> type.
    /// </summary>
    public class ExperimentInfo
    {
        #region Enum EnFileType

        /// <summary>
        /// Enumeration holding the possible types of <see cref="ExperimentInfo"/>.
        /// </summary>
        public enum enFileType
        {
            /// <summary>
            /// The file is a measurement result file.
            /// </summary>
            Mwr,
            /// <summary>
            /// The file is an analysis result file.
            /// </summary>
            Mwa,
            /// <summary>
            /// The file is a use-defined import of row data file(s) from Axion Bio System.
            /// </summary>
            C2r
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the type of this ExperimentInfo.
        /// </summary>
        public enFileType FileType
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets name of the file containing the analyzed data.
        /// </summary>
        public string ResultFile
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the name of the file containing the cut-out of the raw data including 
        /// the channel and trend data of an experiment.
        /// </summary>
        public string CutoutFile
        {
            get; set;
        }

        /// <summary>
        /// Gets a value indicating whether a cutout file exists on disk.
        /// </summary>
        public bool CutoutFileExists
        {
            // Checks the disk on every read; File.Exists returns false for a null or empty path.
            get { return File.Exists(CutoutFile); }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the configued cutout file should be skipped
        /// when loading the experiment.
        /// </summary>
        public bool SkipCutoutFile
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the file name of the raw data file.
        /// </summary>
        public string RawDataFile
        {
            get; set;
        }

        /// <summary>
        /// Gets a value indicating whether a raw data file exists on disk.
        /// </summary>
        public bool RawDataFileExists
        {
            // Checks the disk on every read; File.Exists returns false for a null or empty path.
            get { return File.Exists(RawDataFile); }
        }

        /// <summary>
        /// Gets or sets the <see cref="ExperimentIdentifier"/> associated with this <see cref="ExperimentInfo"/>.
        /// </summary>
        public ExperimentIdentifier Experiment
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the plate associated with this <see cref="ExperimentInfo"/>.
        /// </summary>
        public string Plate
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the compound associated with this <see cref="ExperimentInfo"/>.
        /// </summary>
        public string Compound
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the dilution series informaton associated with this <see cref="ExperimentInfo"/>.
        /// </summary>
        public string DilutionSeries
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the creation date of the experiment.
        /// </summary>
        public System.DateTime DateTime
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the size of the result file.
        /// </summary>
        /// <value>The size of the result file.</value>
        public long FileSize
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the size of the raw data file.
        /// </summary>
        /// <value>The size of the raw data file.</value>
        public long RawDataFileSize
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the size of the cutout file.
        /// </summary>
        /// <value>The size of the cutout file.</value>
        public long CutoutFileSize
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the experimental setting which is to be used for analysis.
        /// </summary>
        public LabBook LabBook
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the number of wells in the experiment.
        /// </summary>
        public int Wells
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the stimulation typ.
        /// </summary>
        public string Stimulation
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets a flag indicating whether this is an experiment with multiple recordings.
        /// </summary>
        public bool IsMultiRecording
        {
            get; set;
        }

        /// <summary>
        /// Gets the list of doses that should be used for a multi recordings experiment. May also
        /// be empty. In this case, all available doses should be used.
        /// </summary>
        public List<string> MultiRecordingDoses { get; }

        /// <summary>
        /// Gets the original dose sequence to use inline about the <see cref="MultiRecordingDoses"/>.
        /// The list may be empty if all doses should be used.
        /// </summary>
        public List<string> OriginalDoseSequence { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ExperimentInfo"/> class. 
        /// </summary>
        public ExperimentInfo()
        {
            // Both dose lists are made here and have no setter, so they are never null; callers
            // change their contents in place.
            MultiRecordingDoses = new List<string>();
            OriginalDoseSequence = new List<string>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Clones ExperimentInfo.
        /// </summary>
        /// <returns>The cloned ExperimentInfo.</returns>
        public ExperimentInfo DeepCopy()
        {
            // The identifier is rebuilt from its GUID, ID and plate region, so the copy never
            // shares it; a null Experiment throws here.
            ExperimentInfo expInfo = new ExperimentInfo { DilutionSeries = this.DilutionSeries, CutoutFile = this.CutoutFile, CutoutFileSize = this.CutoutFileSize, SkipCutoutFile = this.SkipCutoutFile, RawDataFile = this.RawDataFile, RawDataFileSize = this.RawDataFileSize, Compound = this.Compound, DateTime = this.DateTime, Experiment = new ExperimentIdentifier(this.Experiment.ExperimentGuid, this.Experiment.ID, this.Experiment.PlateRegion), FileSize = this.FileSize, FileType = this.FileType, Plate = this.Plate, ResultFile = this.ResultFile, Wells = this.Wells };
            // The copy gets its own LabBook and does not share the source's; what LabBook.Copy
            // does with a null source is not shown here.
            expInfo.LabBook = new LabBook();
            expInfo.LabBook.Copy(this.LabBook);
            // Stimulation and IsMultiRecording are set after the initializer, and the copy ends up
            // the same either way.
            expInfo.Stimulation = Stimulation;
            expInfo.IsMultiRecording = IsMultiRecording;

            // The constructor already made these lists empty, so Clear has no effect on a fresh
            // instance; AddRange fills new lists, so later edits to either side stay apart.
            expInfo.MultiRecordingDoses.Clear();
            expInfo.MultiRecordingDoses.AddRange(MultiRecordingDoses);

            expInfo.OriginalDoseSequence.Clear();
            expInfo.OriginalDoseSequence.AddRange(OriginalDoseSequence);

            return expInfo;
        }
        #endregion
    }
}
