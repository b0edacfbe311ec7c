/*
 * Writes export rows as comma-separated text through a UTF-8 StreamWriter wrapped around a
 * caller-supplied stream. PrepareStart must run before any cell call because it creates the
 * Writer, and Finish flushes and closes it. StartHeader, StartResults and StartNewResultRow reset
 * a shared first-cell flag so the next cell has no leading comma, while FinishHeader and
 * FinishResultRow end the line. String cells are wrapped in double quotes; bool, int and long
 * cells are written bare, and doubles go through ToRoundedString(3).
 */
using System;
using System.IO;
using System.Text;

using Branelor.Multiwell.Utilities;
using Branelor.Tools;

namespace Branelor.Multiwell.FileIO
{
    public class CsvResultsExportEngine : IResultsExportEngine, IDisposable
    {
        public Stream Stream { get; }
        public StreamWriter Writer { get; private set; }

        /// <summary>
        /// Shared by header and result rows; true means the next cell is written without a comma in
        /// front of it.
        /// </summary>
        private bool isFirstCell = true;

        public CsvResultsExportEngine(Stream stream)
        {
            Stream = stream;
        }

        public void AddHeaderCell(string entry)
        {
            string updatedEntry = entry ?? string.Empty;
            // A quote is added only where one is missing, so an entry that already starts and ends
            // with a quote is written unchanged.
            if (!updatedEntry.StartsWith("\""))
            {
                updatedEntry = "\"" + updatedEntry;
            }
            if (!updatedEntry.EndsWith("\"") || updatedEntry.Length == 1)
            {
                updatedEntry = updatedEntry + "\"";
            }
            if (isFirstCell)
            {
                Writer.Write(updatedEntry);
                isFirstCell = false;
            }
            else
            {
                Writer.Write("," + updatedEntry);
            }
        }

        public void AddContentCell(string entry)
        {
            string updatedEntry = entry ?? string.Empty;
            if (!updatedEntry.StartsWith("\""))
            {
                updatedEntry = "\"" + updatedEntry;
            }
            if (!updatedEntry.EndsWith("\"") || updatedEntry.Length == 1)
            {
                updatedEntry = updatedEntry + "\"";
            }
            if (isFirstCell)
            {
                Writer.Write(updatedEntry);
                isFirstCell = false;
            }
            else
            {
                Writer.Write("," + updatedEntry);
            }
        }

        /// <summary>
        /// Booleans use bool.ToString, so cells read True or False and are not quoted.
        /// </summary>
        public void AddContentCell(bool entry)
        {
            if (isFirstCell)
            {
                Writer.Write(entry.ToString());
                isFirstCell = false;
            }
            else
            {
                Writer.Write("," + entry.ToString());
            }
        }

        public void AddContentCell(int entry)
        {
            if (isFirstCell)
            {
                Writer.Write(entry.ToString());
                isFirstCell = false;
            }
            else
            {
                Writer.Write("," + entry.ToString());
            }
        }

        public void AddContentCell(long entry)
        {
            if (isFirstCell)
            {
                Writer.Write(entry.ToString());
                isFirstCell = false;
            }
            else
            {
                Writer.Write("," + entry.ToString());
            }
        }

        public void AddContentCell(double entry)
        {
            if (isFirstCell)
            {
                // The value is passed to ToRoundedString with 3 as its argument and written
                // unquoted.
                Writer.Write(entry.ToRoundedString(3));
                isFirstCell = false;
            }
            else
            {
                Writer.Write("," + entry.ToRoundedString(3));
            }
        }

        public void StartHeader()
        {
            isFirstCell = true;
        }

        public void FinishHeader()
        {
            Writer.Write(Environment.NewLine);
        }

        public void StartResults()
        {
            isFirstCell = true;
        }

        public ResultTuple StartNewResultRow()
        {
            // Returns an OK tuple every time: a CSV stream has no row limit to report.
            isFirstCell = true;
            return ResultTuple.CreateOkTuple();
        }

        public void FinishResultRow()
        {
            Writer.Write(Environment.NewLine);
        }

        public void PrepareStart()
        {
            // Writer stays null until this runs, so any cell or Finish call made earlier throws
            // NullReferenceException.
            Writer = new StreamWriter(Stream, Encoding.UTF8);
        }

        public virtual void Finish()
        {
            Writer.Flush();
            // Closing a StreamWriter also closes the stream it wraps, so the caller's Stream
            // cannot be used after Finish.
            Writer.Close();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The null check lets Dispose run when PrepareStart was never called.
                Writer?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
