// Stand-in for Syncfusion.XlsIO (commercial, not served): IWorksheet, a worksheet and its cells.
namespace Syncfusion.XlsIO
{
    public interface IWorksheet
    {
        /// <summary>The range of the sheet; its indexer gives a cell by its A1 address.</summary>
        IRange Range { get; }
    }
}
