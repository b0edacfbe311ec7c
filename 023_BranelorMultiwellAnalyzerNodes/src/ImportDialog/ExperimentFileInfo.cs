using System;
using System.Collections.Generic;

namespace Branelor.Multiwell.AnalyzerNodes.ImportDialog
{
    /// <summary>
    /// Summary of one experiment file for the dialog; the list holds the experiments read from that
    /// file.
    /// </summary>
    public class ExperimentFileInfo : List<ExperimentInfo>
    {
        #region Constructors

        /// <summary>
        /// Generates a <see cref="ExperimentFileInfo"/> with all of the given details.
        /// </summary>
        /// <param name="exp">The experiment this <see cref="ExperimentFileInfo"/> corresponds to.</param>
        /// <param name="type">The file type of the experiment.</param>
        /// <returns>The generated ExperimentFileInfo.</returns>

        public static ExperimentFileInfo FromExperiment(ExperimentInfo exp,
            ExperimentInfo.enFileType type)
        {
            // The new instance holds exactly one experiment, and its file details are copied from
            // that experiment.
            var expFileInfo = new ExperimentFileInfo();
            expFileInfo.Add(exp);
            expFileInfo.HasError = false;
            // The experiment file of the summary is the result file of the given experiment.
            expFileInfo.ExperimentFile = exp.ResultFile;
            expFileInfo.FileType = type;
            expFileInfo.FileSize = exp.FileSize;
            expFileInfo.DateTime = exp.DateTime;
            expFileInfo.Wells = exp.Wells;
            // A summary built from an experiment counts as already opened, unlike one built by
            // FromError.
            expFileInfo.HasBeenOpened = true;
            expFileInfo.Stimulation = exp.Stimulation;
            expFileInfo.IsMultiRecording = exp.IsMultiRecording;
            return expFileInfo;
        }

        /// <summary>
        /// Generates an ExperimentFileInfo that corresponds to a file that cannot be opened and has the given file name.
        /// </summary>
        /// <param name="fileName">The name of the file this <see cref="ExperimentFileInfo"/> corresponds to.</param>
        /// <returns>The generated ExperimentFileInfo.</returns>
        public static ExperimentFileInfo FromError(string fileName)
        {
            // An error summary holds no experiments, and every other property keeps its default
            // value.
            return new ExperimentFileInfo { HasError = true, ExperimentFile = fileName };
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ExperimentFileInfo"/> is invalid because 
        /// the associated *.mwr/*.mwa file could not be opened.
        /// </summary>
        public bool HasError
        {
            get; set;
        }

        /// <summary>
        /// Flag indicating whether the experiment has been opened once.
        /// </summary>
        public bool HasBeenOpened
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets name of the file containing the analyzed data.
        /// </summary>
        public string ExperimentFile
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the type of this ExperimentFileInfo.
        /// </summary>
        public ExperimentInfo.enFileType FileType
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
        /// Gets or sets the creation date of the experiment.
        /// </summary>
        public DateTime DateTime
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

        #endregion

        #region Public Methods

        /// <summary>
        /// Clones ExperimentFileInfo.
        /// </summary>
        /// <returns>The cloned ExperimentFileInfo.</returns>
        public ExperimentFileInfo DeepCopy()
        {
            // Copies the file details first, then each contained experiment through its own
            // DeepCopy, so the copy shares no ExperimentInfo with this one.
            var newInfo = new ExperimentFileInfo();
            newInfo.HasError = HasError;
            newInfo.ExperimentFile = ExperimentFile;
            newInfo.FileType = FileType;
            newInfo.FileSize = FileSize;
            newInfo.DateTime = DateTime;
            newInfo.Wells = Wells;
            newInfo.HasBeenOpened = HasBeenOpened;
            newInfo.Stimulation = Stimulation;
            newInfo.IsMultiRecording = IsMultiRecording;
            foreach (var ei in this)
            {
                // Throws if any contained experiment has a null Experiment or LabBook, because
                // ExperimentInfo.DeepCopy reads both.
                newInfo.Add(ei.DeepCopy());
            }
            return newInfo;
        }
        #endregion
    }
}
