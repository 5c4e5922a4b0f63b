using System.Linq;
using Syncfusion.XlsIO;
using System.IO;


namespace ExcelConfiguratorReader
{
    public class SpreadsheetReader
    {
        /// <summary>
        /// Number of sheets within the workbook
        /// </summary>
        public int SheetCount { get; private set; }
        /// <summary>
        /// Address of excel wookbook to parse
        /// </summary>
        private string _workbookLocation;
        /// <summary>
        /// Syncfusion excel XlsIO.Application object handler
        /// </summary>
        private IApplication _application;
        /// <summary>
        /// Syncfusion excel engine that owns the application object
        /// </summary>
        private ExcelEngine _excelEngine;
        /// <summary>
        /// Syncfusion excel active worksheet
        /// </summary>
        public IWorksheet ActiveWorkSheet { get; private set; }
        
        public SpreadsheetReader(string workbookLocation)
        {
            _workbookLocation = workbookLocation;
            InitialiseEngine();
        }

        /// <summary>
        /// Loads supplied workbook from speciifed Location
        /// </summary>
        public IWorkbook OpenWorkbook()
        {
            // A missing file yields null and leaves SheetCount and ActiveWorkSheet at their
            // previous values.
            if (!File.Exists(_workbookLocation))
                return null;

            // FileShare.ReadWrite lets the file be opened while another process, such as Excel,
            // holds it open for writing; without it the open fails with a sharing violation.
            using (FileStream fileStream = new FileStream(_workbookLocation, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                IWorkbook workbook = _application.Workbooks.Open(fileStream);
                // Sheet details are updated only when a workbook was actually loaded.
                if (workbook != null)
                {
                    SheetCount = workbook.TabSheets.Count;
                    ActiveWorkSheet = workbook.ActiveSheet;
                }

                return workbook;
            }
        }

        private void InitialiseEngine()
        {
            _excelEngine = new ExcelEngine();
            _application = _excelEngine.Excel;
        }
    }
}
