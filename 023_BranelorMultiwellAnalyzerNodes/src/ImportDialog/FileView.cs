/*
 * Holds the display values for one experiment file and raises PropertyChanged whenever a
 * property's stored value actually changes, so bound views can refresh. The constructor splits the
 * full path into name and directory. UpdateForFileInfo fills the remaining values from an
 * ExperimentFileInfo: from its first experiment, or, for Mwa files, by merging all of its
 * experiments. The static helpers turn a DateTime or a byte count into display strings and parse
 * such strings back; rounding makes the byte round trip approximate.
 */
using Branelor.Multiwell.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Branelor.Multiwell.AnalyzerNodes.ImportDialog
{
    class FileView : INotifyPropertyChanged
    {
        #region Private Members

        /// <summary>
        /// String fields start empty, so bindings show blank text rather than null until
        /// UpdateForFileInfo sets them.
        /// </summary>
        private string fileName = "";
        private string directory = "";
        private string date = "";
        private string rawDataSize = "";
        private string plate = "";
        private string compound = "";
        private string dilutionSeries = "";
        private string type = "";
        private bool hasRawData;
        private string experimentFile = "";
        /// <summary>
        /// Starts as a fresh instance, so LabBook is non-null before UpdateForFileInfo runs.
        /// </summary>
        private LabBook labBook = new LabBook();
        private int wells;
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


        public string Date
        {
            get { return date; }
            set
            {
                if (date != value)
                {
                    date = value;
                    OnPropertyChanged("Date");
                }
            }
        }


        public int Wells
        {
            get { return wells; }
            set
            {
                if (wells != value)
                {
                    wells = value;
                    OnPropertyChanged("Wells");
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


        public string Type
        {
            get { return type; }
            set
            {
                if (type != value)
                {
                    type = value;
                    OnPropertyChanged("Type");
                }
            }
        }


        /// <summary>
        /// Plain auto-property: changing it raises no PropertyChanged and does not update FileName
        /// or Directory.
        /// </summary>
        public string FullFileName { get; set; }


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


        public string Directory
        {
            get { return directory; }
            private set
            {
                if (directory != value)
                {
                    directory = value;
                    OnPropertyChanged("Directory");
                }
            }
        }


        public LabBook LabBook
        {
            get { return labBook; }
            private set
            {
                // Compares references, so a different but equal LabBook instance still raises
                // PropertyChanged.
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
        /// Example: C:\data\run1.dat gives FileName run1.dat and Directory C:\data, and
        /// ExperimentFile starts as the same full path. No handler can be attached yet, so these
        /// sets notify no one.
        /// </summary>
        public FileView(string fileName)
        {
            this.FullFileName = fileName;
            this.FileName = Path.GetFileName(fileName);
            this.Directory = Path.GetDirectoryName(fileName);
            this.ExperimentFile = fileName;
        }

        #endregion


        #region Event for property changed
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion


        #region Private Methods
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion


        #region Public Methods

        /// <summary>
        /// Expects exactly one space between a date part and a time part. Any other part count
        /// returns the default DateTime. Hours, minutes and seconds of the time part are added to
        /// the date, so fractional seconds are dropped. DateTime.Parse uses the current culture and
        /// throws on a part it cannot read.
        /// </summary>
        public static DateTime StringToDateTime(string date)
        {
            string[] datetime = date.Split(' ');
            if (datetime.Length != 2)
            {
                return new DateTime();
            }
            else
            {
                DateTime day = DateTime.Parse(datetime[0]);
                DateTime time = DateTime.Parse(datetime[1]);
                day = day.AddHours(time.Hour);
                day = day.AddMinutes(time.Minute);
                day = day.AddSeconds(time.Second);
                return day;
            }
        }


        /// <summary>
        /// Reads the form BytesToString writes: a number, one space, and a case-sensitive unit
        /// byte, kB, MB or GB, based on 1024. Example: 1.5 MB gives 1.5 × 1048576 = 1572864. A
        /// wrong part count or an unknown unit returns 0. A number that cannot be parsed throws.
        /// </summary>
        public static long StringToBytes(string fileSize)
        {
            string[] sizeData = fileSize.Split(' ');
            if (sizeData.Length != 2)
                return 0;
            else
            {
                string val = sizeData[0];
                string unit = sizeData[1];
                switch (unit)
                {
                    case "byte":
                        return long.Parse(val);
                    case "kB":
                        return (long)(double.Parse(val) * 1024);
                    case "MB":
                        return (long)(double.Parse(val) * Math.Pow(1024, 2));
                    case "GB":
                        return (long)(double.Parse(val) * Math.Pow(1024, 3));
                    default:
                        return 0L;
                }
            }
        }


        public static string DateTimeToString(DateTime date)
        {
            return date.ToShortDateString() + " " + date.ToShortTimeString();
        }


        /// <summary>
        /// Picks the largest unit whose whole quotient is at least 1. GB shows two decimals; MB and
        /// kB are rounded to whole numbers, with halves away from zero. Values under 1024,
        /// including zero and negatives, stay in bytes. Example: 1536 gives 1.5, which becomes 2
        /// kB. StringToBytes on that string returns 2048, not 1536.
        /// </summary>
        public static string BytesToString(long fileSize)
        {
            string val = fileSize.ToString() + " byte";
            if ((long)((double)fileSize / Math.Pow(1024, 3)) > 0)
                val = ((double)fileSize / Math.Pow(1024, 3)).ToString("0.00") + " GB";
            else if ((long)((double)fileSize / Math.Pow(1024, 2)) > 0)
                val = Math.Round(fileSize / Math.Pow(1024, 2), MidpointRounding.AwayFromZero).ToString() + " MB";
            else if (fileSize / 1024 > 0)
                val = Math.Round((double)fileSize / 1024, MidpointRounding.AwayFromZero).ToString() + " kB";
            return val;
        }


        public void UpdateForFileInfo(ExperimentFileInfo expInfo)
        {
            // Non-Mwa files take every value from their first experiment only, so expInfo needs at
            // least one entry.
            if (expInfo.FileType != ExperimentInfo.enFileType.Mwa)
            {
                ExperimentInfo experimentInfo = expInfo[0];
                Date = DateTimeToString(experimentInfo.DateTime);
                // Skipped for a size of zero or less, which leaves RawDataSize at its earlier
                // value (empty for a new view).
                if (experimentInfo.RawDataFileSize > 0)
                    RawDataSize = BytesToString(experimentInfo.RawDataFileSize);
                HasRawData = experimentInfo.RawDataFileExists;
                DilutionSeries = experimentInfo.DilutionSeries;
                Plate = experimentInfo.Plate;
                Compound = experimentInfo.Compound;
                Wells = experimentInfo.Wells;
                Stimulation = experimentInfo.Stimulation;
                LabBook = experimentInfo.LabBook;
            }
            else
            {
                // Mwa files merge all experiments. Date and Wells come from the file info itself,
                // and RawDataSize is left unchanged.
                Date = DateTimeToString(expInfo.DateTime);
                Compound = GetUnique(expInfo.Select(x => x.Compound).Distinct().ToList(), "merged");
                Plate = GetUnique(expInfo.Select(x => x.Plate).Distinct().ToList(), "multiple");
                DilutionSeries = GetUnique(expInfo.Select(x => x.DilutionSeries).Distinct().ToList(), "merged");
                Wells = expInfo.Wells;
                // True only when every experiment has its raw data file; All also gives true for
                // no experiments.
                HasRawData = expInfo.All(x => x.RawDataFileExists);
                Stimulation = GetUnique(expInfo.Select(x => x.Stimulation).Distinct().ToList(), "various");
                // Replaced only when there is one experiment or all lab books equal the first by
                // Equals; otherwise the previous lab book stays.
                if (expInfo.Count == 1 || (expInfo.Count > 1 && expInfo.TrueForAll(x => x.LabBook.Equals(expInfo[0].LabBook))))
                {
                    LabBook = expInfo[0].LabBook;
                }
            }

            Type = expInfo.FileType.ToString();
        }

        /// <summary>
        /// Takes an already distinct list. Exactly one entry means all inputs agreed, and that
        /// value is returned; none or several give defaultString. Example: compounds A, A become
        /// [A], giving A; A, B give merged.
        /// </summary>
        private string GetUnique(List<string> strings, string defaultString)
        {
            if (strings.Count == 1)
                return strings[0];
            return defaultString;
        }
        #endregion
    }
}
