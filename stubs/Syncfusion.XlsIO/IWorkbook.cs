// Stand-in for Syncfusion.XlsIO (commercial, not served): IWorkbook, its worksheets and saving it to a stream.
using System.IO;

namespace Syncfusion.XlsIO
{
    public interface IWorkbook
    {
        IWorksheets Worksheets { get; }
        /// <summary>Writes the workbook to the stream and leaves the stream open.</summary>
        void SaveAs(Stream stream);
    }
}
