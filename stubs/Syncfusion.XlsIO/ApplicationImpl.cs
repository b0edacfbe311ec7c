// Stand-in for Syncfusion.XlsIO (commercial, not served): ApplicationImpl, the application of an ExcelEngine:
// creates NPOI workbooks of the default version and closes them with the engine.
using System.Collections.Generic;

namespace Syncfusion.XlsIO
{
    internal class ApplicationImpl : IApplication, IWorkbooks
    {
        private readonly List<WorkbookImpl> workbooks = new List<WorkbookImpl>();

        public ExcelVersion DefaultVersion { get; set; } = ExcelVersion.Excel97to2003;

        public IWorkbooks Workbooks => this;

        public IWorkbook Create(int worksheets)
        {
            var workbook = new WorkbookImpl(DefaultVersion, worksheets);
            workbooks.Add(workbook);
            return workbook;
        }

        public void Close()
        {
            foreach (WorkbookImpl workbook in workbooks)
                workbook.Close();
            workbooks.Clear();
        }
    }
}
