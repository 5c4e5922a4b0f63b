// Stand-in for the spreadsheet library's application and workbook collection, used by 005.
// Open reads the whole stream with NPOI, which tells .xls from .xlsx by its content.
using System.IO;
using NPOI.SS.UserModel;

namespace Syncfusion.XlsIO
{
    internal class Application : IApplication, IWorkbooks
    {
        public IWorkbooks Workbooks
        {
            get { return this; }
        }

        public IWorkbook Open(Stream stream)
        {
            return new Workbook(WorkbookFactory.Create(stream));
        }
    }
}
