// Stand-in for Syncfusion.XlsIO (commercial, not served): IWorksheets, the worksheets of a workbook by index.
namespace Syncfusion.XlsIO
{
    public interface IWorksheets
    {
        IWorksheet this[int index] { get; }
    }
}
