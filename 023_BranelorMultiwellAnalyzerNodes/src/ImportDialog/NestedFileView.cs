/*
 * Holds the display values for one experiment listed inside a file, raising PropertyChanged only
 * when a property's stored value changes. The constructor records the experiment name and the last
 * segment of the file path. UpdateForFileInfo then copies the remaining values from a single
 * ExperimentInfo, formatting the raw data size with FileView.BytesToString.
 */
using Branelor.Multiwell.Settings;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;

namespace Branelor.Multiwell.AnalyzerNodes.ImportDialog
{
    class NestedFileView : INotifyPropertyChanged
    {
        #region Private Members

        private string fileName = "";
        private string plate = "";
        private string compound = "";
        private string dilutionSeries = "";
        private bool hasRawData;
        private string experimentFile = "";
        private string rawDataSize = "";
        /// <summary>
        /// Starts as a fresh instance, so LabBook is non-null before UpdateForFileInfo runs.
        /// </summary>
        private LabBook labBook = new LabBook();
        private string stimulation = "";

        #endregion


        #region Public Properties


        public string FileName
        {
            get { return fileName; }
            private set
            {
                if (fileName != value)
                {
                    fileName = value;
                    OnPropertyChanged("FileName");
                }
            }
        }


        public string Compound
        {
            get { return compound; }
            set
            {
                if (compound != value)
                {
                    compound = value;
                    OnPropertyChanged("Compound");
                }
            }
        }


        public string DilutionSeries
        {
            get { return dilutionSeries; }
            set
            {
                if (dilutionSeries != value)
                {
                    dilutionSeries = value;
                    OnPropertyChanged("DilutionSeries");
                }
            }
        }


        public string Plate
        {
            get { return plate; }
            set
            {
                if (plate != value)
                {
                    plate = value;
                    OnPropertyChanged("Plate");
                }
            }
        }


        public string Stimulation
        {
            get { return stimulation; }
            set
            {
                if (stimulation != value)
                {
                    stimulation = value;
                    OnPropertyChanged("Stimulation");
                }
            }
        }


        public bool HasRawData
        {
            get { return hasRawData; }
            set
            {
                if (hasRawData != value)
                {
                    hasRawData = value;
                    OnPropertyChanged("HasRawData");
                }
            }
        }


        public string RawDataSize
        {
            get { return rawDataSize; }
            set
            {
                if (rawDataSize != value)
                {
                    rawDataSize = value;
                    OnPropertyChanged("RawDataSize");
                }
            }
        }



        /// <summary>
        /// Holds the experiment name passed to the constructor, not a file path.
        /// </summary>
        public string ExperimentFile
        {
            get { return experimentFile; }
            set
            {
                if (experimentFile != value)
                {
                    experimentFile = value;
                    OnPropertyChanged("ExperimentFile");
                }
            }
        }


        public LabBook LabBook
        {
            get { return labBook; }
            private set
            {
                // Reference comparison: a distinct but equal LabBook still raises PropertyChanged.
                if (!ReferenceEquals(labBook, value))
                {
                    labBook = value;
                    OnPropertyChanged("LabBook");
                }
            }
        }

        #endregion


        #region Constructor

        /// <summary>
        /// Example: fileName C:\data\run1.dat gives FileName run1.dat, and the directory part is
        /// discarded. No handler can be attached yet, so these sets notify no one.
        /// </summary>
        public NestedFileView(string experimentName, string fileName)
        {
            this.FileName = Path.GetFileName(fileName);
            this.ExperimentFile = experimentName;
        }

        #endregion


        #region Event for property changed
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion


        #region Private Methods
        /// <summary>
        /// Raising with no subscribers does nothing, because of the null-conditional call.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion


        #region Public Methods
        /// <summary>
        /// Unlike FileView, which skips sizes of zero or less, this always sets RawDataSize, so a
        /// size of 0 shows as 0 byte. Setters notify only on changed values, so repeating a call
        /// with the same info notifies nothing, except for a LabBook given as a different instance.
        /// </summary>
        public void UpdateForFileInfo(ExperimentInfo fileInfo)
        {
            DilutionSeries = fileInfo.DilutionSeries;
            Plate = fileInfo.Plate;
            Compound = fileInfo.Compound;
            RawDataSize = FileView.BytesToString(fileInfo.RawDataFileSize);
            HasRawData = fileInfo.RawDataFileExists;
            LabBook = fileInfo.LabBook;
            Stimulation = fileInfo.Stimulation;
        }
        #endregion
    }
}
