// Stand-in for the spreadsheet library's object model interfaces, used by 005: only the members
// 005 and its example call.
using System.IO;

namespace Syncfusion.XlsIO
{
    public interface IApplication
    {
        IWorkbooks Workbooks { get; }
    }

    public interface IWorkbooks
    {
        IWorkbook Open(Stream stream);
    }

    public interface IWorkbook
    {
        ITabSheets TabSheets { get; }

        IWorksheet ActiveSheet { get; }
    }

    public interface ITabSheets
    {
        int Count { get; }
    }

    public interface IWorksheet
    {
        string Name { get; }
    }
}
