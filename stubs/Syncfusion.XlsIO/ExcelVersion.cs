// Stand-in for Syncfusion.XlsIO (commercial, not served): ExcelVersion, the file format of new workbooks;
// Excel97to2003 writes .xls, the later versions .xlsx.
namespace Syncfusion.XlsIO
{
    public enum ExcelVersion
    {
        Excel97to2003,
        Excel2007,
        Excel2010,
        Excel2013,
        Excel2016,
        Xlsx
    }
}
