// Stand-in for Syncfusion.XlsIO (commercial, not served): IApplication, the format of new workbooks and their collection.
namespace Syncfusion.XlsIO
{
    public interface IApplication
    {
        ExcelVersion DefaultVersion { get; set; }
        IWorkbooks Workbooks { get; }
    }
}
