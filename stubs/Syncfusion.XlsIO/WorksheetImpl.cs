// Stand-in for Syncfusion.XlsIO (commercial, not served): WorksheetImpl, an NPOI sheet.
using NPOI.SS.UserModel;

namespace Syncfusion.XlsIO
{
    internal class WorksheetImpl : IWorksheet
    {
        public WorksheetImpl(ISheet sheet)
        {
            Range = new RangeImpl(sheet, null);
        }

        public IRange Range { get; }
    }
}
