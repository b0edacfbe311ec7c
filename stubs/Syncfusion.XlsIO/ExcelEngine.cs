// Stand-in for Syncfusion.XlsIO (commercial, not served): ExcelEngine, the entry to the Excel writer; its
// application creates the workbooks, disposing it closes them.
using System;

namespace Syncfusion.XlsIO
{
    public class ExcelEngine : IDisposable
    {
        private readonly ApplicationImpl application = new ApplicationImpl();

        public IApplication Excel => application;

        public void Dispose()
        {
            application.Close();
        }
    }
}
