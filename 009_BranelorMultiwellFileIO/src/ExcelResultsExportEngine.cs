/*
 * Builds an Excel workbook in memory with Syncfusion XlsIO, fills its first worksheet cell by
 * cell, and saves it to the caller's stream in Finish. PrepareStart must come first because it
 * creates the engine, the workbook and the worksheet. Header cells always go to row 1.
 * StartResults sets the row to 1, so the first StartNewResultRow moves to row 2. Each cell call
 * advances a column name in letters through NextColumn. StartHeader and each new row clear that
 * name so the next cell lands in column A.
 */
using System;
using System.IO;
using System.Linq;

using Branelor.Multiwell.Utilities;
using Branelor.Tools;

using Syncfusion.XlsIO;

namespace Branelor.Multiwell.FileIO
{
    public class ExcelResultsExportEngine : IResultsExportEngine, IDisposable
    {
        private ExcelEngine engine;
        private IWorkbook workbook;
        private IWorksheet workSheet;
        /// <summary>
        /// 1-based worksheet row of the current result row; header cells ignore it and use row 1.
        /// </summary>
        private int currentRow;
        /// <summary>
        /// Column letters such as "A", "Z" or "AA"; empty means no cell has been placed in the
        /// current row yet.
        /// </summary>
        private string currentColumn;

        public Stream Stream { get; }

        public ExcelResultsExportEngine(Stream stream)
        {
            Stream = stream;
        }

        public void StartHeader()
        {
            currentColumn = string.Empty;
        }

        public void FinishHeader()
        {
            return;
        }

        public void StartResults()
        {
            currentRow = 1;
            currentColumn = string.Empty;
        }

        public ResultTuple StartNewResultRow()
        {
            currentRow++;
            currentColumn = string.Empty;
            // 1048576 is the row count of an xlsx worksheet. The row has already been incremented
            // when the fail tuple is returned, and the caller must stop writing because the
            // counter is not rolled back.
            if (currentRow > 1048576)
            {
                return ResultTuple.CreateFailTuple("Reached maximum number of rows for Excel file");
            }

            return ResultTuple.CreateOkTuple();
        }

        public void FinishResultRow()
        {
            return;
        }

        public void AddHeaderCell(string entry)
        {
            NextColumn();
            // Header cells are fixed to row 1 whatever currentRow holds.
            workSheet.Range[currentColumn + "1"].Text = entry;
        }

        public void AddContentCell(string entry)
        {
            NextColumn();
            workSheet.Range[currentColumn + currentRow.ToString()].Text = entry;
        }

        public void AddContentCell(bool entry)
        {
            NextColumn();
            // Values are stored as typed Boolean and Number cells rather than text, so Excel can
            // sort and calculate with them.
            workSheet.Range[currentColumn + currentRow.ToString()].Boolean = entry;
        }

        public void AddContentCell(int entry)
        {
            NextColumn();
            workSheet.Range[currentColumn + currentRow.ToString()].Number = entry;
        }

        public void AddContentCell(long entry)
        {
            NextColumn();
            workSheet.Range[currentColumn + currentRow.ToString()].Number = entry;
        }

        public void AddContentCell(double entry)
        {
            NextColumn();
            workSheet.Range[currentColumn + currentRow.ToString()].Number = entry;
        }

        public void PrepareStart()
        {
            engine = new ExcelEngine();
            IApplication application = engine.Excel;
            application.DefaultVersion = ExcelVersion.Excel2013;
            workbook = application.Workbooks.Create(1);
            workSheet = workbook.Worksheets[0];
        }

        public void Finish()
        {
            // Nothing reaches Stream before this; the workbook exists only in memory until it is
            // saved.
            workbook.SaveAs(Stream);
        }

        private void NextColumn()
        {
            // The first call after a reset yields "A".
            if (string.IsNullOrEmpty(currentColumn))
            {
                currentColumn = "A";
                return;
            }

            char lastChar = currentColumn[currentColumn.Length - 1];

            if (lastChar == 'Z')
            {
                // Strips the trailing Z run to find the letter that must carry. "AZ" gives prefix
                // "A" and carried 1, so the result is "BA". "AZZ" gives prefix "A" and carried 2,
                // so it becomes "BAA". "ZZ" leaves an empty prefix, so it rolls over to "AAA".
                string prefix = currentColumn.Substring(0, currentColumn.Length - 1).TrimEnd('Z');
                int carried = currentColumn.Length - prefix.Length;
                if (prefix.Length == 0)
                {
                    currentColumn = string.Concat(Enumerable.Repeat("A", currentColumn.Length + 1));
                }
                else
                {
                    currentColumn = prefix.Substring(0, prefix.Length - 1) + (char)(prefix[prefix.Length - 1] + 1) + new string('A', carried);
                }
                return;
            }

            char newChar = (char)(lastChar + 1);
            if (currentColumn.Length == 1)
            {
                currentColumn = newChar.ToString();
            }
            currentColumn = currentColumn.Substring(0, currentColumn.Length - 1) + newChar.ToString();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the ExcelEngine releases the workbook. The null check covers Dispose
                // being called without PrepareStart.
                engine?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
