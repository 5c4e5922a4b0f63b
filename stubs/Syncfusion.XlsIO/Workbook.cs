// Stand-in for the spreadsheet library's workbook and worksheet, used by 005: an NPOI workbook,
// its sheet count and its active sheet.
using NPOI.SS.UserModel;

namespace Syncfusion.XlsIO
{
    internal class Workbook : IWorkbook, ITabSheets
    {
        private readonly NPOI.SS.UserModel.IWorkbook workbook;

        public Workbook(NPOI.SS.UserModel.IWorkbook workbook)
        {
            this.workbook = workbook;
        }

        public ITabSheets TabSheets
        {
            get { return this; }
        }

        public int Count
        {
            get { return workbook.NumberOfSheets; }
        }

        public IWorksheet ActiveSheet
        {
            get { return new Worksheet(workbook.GetSheetAt(workbook.ActiveSheetIndex)); }
        }
    }

    internal class Worksheet : IWorksheet
    {
        private readonly ISheet sheet;

        public Worksheet(ISheet sheet)
        {
            this.sheet = sheet;
        }

        public string Name
        {
            get { return sheet.SheetName; }
        }
    }
}
