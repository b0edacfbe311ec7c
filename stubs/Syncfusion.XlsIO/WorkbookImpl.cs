// Stand-in for Syncfusion.XlsIO (commercial, not served): WorkbookImpl, a workbook held by NPOI (XSSF for
// .xlsx, HSSF for .xls) with worksheets named Sheet1, Sheet2, ...
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;

namespace Syncfusion.XlsIO
{
    internal class WorkbookImpl : IWorkbook, IWorksheets
    {
        private readonly NPOI.SS.UserModel.IWorkbook workbook;
        private readonly List<WorksheetImpl> sheets = new List<WorksheetImpl>();

        public WorkbookImpl(ExcelVersion version, int worksheets)
        {
            workbook = version == ExcelVersion.Excel97to2003 ? new HSSFWorkbook() : (NPOI.SS.UserModel.IWorkbook)new XSSFWorkbook();
            for (int i = 1; i <= worksheets; i++)
                sheets.Add(new WorksheetImpl(workbook.CreateSheet("Sheet" + i)));
        }

        public IWorksheets Worksheets => this;

        public IWorksheet this[int index] => sheets[index];

        public void SaveAs(Stream stream)
        {
            workbook.Write(stream, true);
        }

        public void Close()
        {
            workbook.Close();
        }
    }
}
