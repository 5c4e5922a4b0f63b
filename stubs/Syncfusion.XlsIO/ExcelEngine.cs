// Stand-in for the spreadsheet library's engine, used by 005 (the library is not served). The
// engine hands out an application whose Workbooks.Open reads an .xls or .xlsx stream with NPOI.
using System;

namespace Syncfusion.XlsIO
{
    public class ExcelEngine : IDisposable
    {
        public ExcelEngine()
        {
            Excel = new Application();
        }

        public IApplication Excel { get; private set; }

        public void Dispose()
        {
        }
    }
}
