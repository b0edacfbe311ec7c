// Stand-in for Syncfusion.XlsIO (commercial, not served): IWorkbooks, creates workbooks.
namespace Syncfusion.XlsIO
{
    public interface IWorkbooks
    {
        /// <summary>A new workbook of the application's DefaultVersion with the given number of worksheets.</summary>
        IWorkbook Create(int worksheets);
    }
}
