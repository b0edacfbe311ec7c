using System;
using System.Collections.Generic;
using System.IO;
using Branelor.DataStream;
using Branelor.Multiwell.Utilities;
using Branelor.RawDataFileIO;

namespace Branelor.Multiwell.FileIO
{
    /// <summary>
    ///     Wraps the Writer class
    /// </summary>
    public class ExperimentWriter : IExperimentWriter
    {
        #region Fields

        private Writer writer;

        #endregion

        #region Properties

        /// <summary>
        ///     Gets or sets the RecordingID
        /// </summary>
        /// <value> The RecordingID </value>
        public int RecordingID { get; set; }

        /// <summary>
        ///     Gets the path.
        /// </summary>
        /// <value> The path. </value>
        public string Path { get; private set; }

        /// <summary>
        /// Gets the intended filename if the file already exists
        /// </summary>
        /// <value> The intended file name. </value>
        public string IntendedFileName { get; private set; }

        /// <summary>
        /// Gets whether the file already exists
        /// </summary>
        /// <value> Whether the file already exists. </value>
        public bool FileExists { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        ///     Default constructor; public for ReflectionConstructor
        /// </summary>
        public ExperimentWriter()
        {
            writer = new Writer();
            // This magic string is written to identify the file type.
            writer.Magic = "Multiwell";
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Opens the file with the specified file name.
        /// </summary>
        /// <param name="fileName"> Name of the file. </param>
        public void Open(string fileName)
        {
            // The path may differ from the requested name when a file already exists; Path holds
            // the name actually used.
            Path = MakeFileName(fileName);
            writer.Open(Path);
        }

        /// <summary>
        ///     Writes the specified average.
        /// </summary>
        /// <param name="stream"> The stream. </param>
        /// <param name="chID"> The channel identifier. </param>
        /// <param name="avg"> The average. </param>
        public void WriteAverage(Guid stream, int chID, Average avg)
        {
            // The final argument gives the element size, matching the int type parameter.
            writer.WriteAverage<int>(stream, chID, avg.From, avg.To, avg.Mean, avg.StdDev, avg.Samples, sizeof(int));
        }

        /// <summary>
        ///     Writes the segment.
        /// </summary>
        /// <param name="stream"> The stream. </param>
        /// <param name="chID"> The channel identifier. </param>
        /// <param name="timeStamp"> The time stamp. </param>
        /// <param name="segment"> The segment. </param>
        public void WriteSegment(Guid stream, int chID, long timeStamp, Dictionary<int, int[]> segment)
        {
            writer.WriteSegment(stream, chID, timeStamp, segment, sizeof(int), -1);
        }

        /// <summary>
        ///     Writes the event.
        /// </summary>
        /// <param name="stream"> The stream. </param>
        /// <param name="evt"> The event. </param>
        public void WriteEvent(Guid stream, DataEvent<long> evt)
        {
            writer.WriteEvent(stream, evt.EventID, evt.TimeStamp, evt.Duration, evt.Info, sizeof(long));
        }

        /// <summary>
        ///     Writes the event.
        /// </summary>
        /// <param name="stream"> The stream. </param>
        /// <param name="id"> The identifier. </param>
        /// <param name="timestamp"> The timestamp. </param>
        public void WriteEvent(Guid stream, int id, long timestamp)
        {
            // A bare event has zero duration and an empty info array.
            writer.WriteEvent(stream, id, timestamp, 0, new long[] { }, sizeof(long));
        }

        /// <summary>
        ///     Writes the file header.
        /// </summary>
        /// <param name="header"> The header. </param>
        public void WriteFileHeader(FileHeader header)
        {
            writer.WriteFileHdr(header);
        }

        /// <summary>
        ///     Writes the recording header.
        /// </summary>
        /// <param name="header"> The header. </param>
        public void WriteRecordingHeader(RecordingHeader header)
        {
            writer.WriteRecordingHdr(header);
        }

        /// <summary>
        ///     Finishes the recording.
        /// </summary>
        /// <param name="duration"> The duration. </param>
        public void FinishRecording(long duration)
        {
            writer.FinishRecording(duration);
        }

        /// <summary>
        ///     Closes this instance.
        /// </summary>
        public void Close()
        {
            writer.Close();
        }

        #endregion

        #region private functions

        private string MakeFileName(string mwaFileName)
        {
            // Only the extension is changed, whatever its case.
            var newName = System.IO.Path.ChangeExtension(mwaFileName, ".mwc");
            if (File.Exists(newName))
            {
                FileExists = true;
                IntendedFileName = newName;
                // The last four characters, ".mwc", are cut off so a numeric suffix can go before
                // the extension.
                var temp = newName.Remove(newName.Length - 4);
                temp += "_";
                var i = 1;
                while (File.Exists(temp + i + ".mwc")) i++;
                newName = temp + i + ".mwc";
            }
            else
            {
                // IntendedFileName is left as it was when no clash occurs.
                FileExists = false;
            }

            return newName;
        }
        #endregion
    }
}
