// Stand-in for Excel's interop assembly Microsoft.Office.Interop.Excel: Excel and COM can't run here
// and the interop package is not served. Only the members MWExcel.ExcelFileCreate calls; SaveAs
// writes the sheets, their names and the cells set as a real .xls file through NPOI.
// These are plain objects, not COM objects, so Marshal.ReleaseComObject throws on the application
// after SaveAs; ExcelFileCreate's catch logs that, and MWExcel is left as it is.
using System;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFileFormat { xlWorkbookNormal = -4143 }

    public enum XlSaveAsAccessMode { xlNoChange = 1 }

    public class Application
    {
        public bool Visible { get; set; }
        public bool DisplayAlerts { get; set; }
        public Workbooks Workbooks { get; } = new Workbooks();
    }

    public class ApplicationClass : Application { }

    public class Workbooks
    {
        public Workbook Add(object template)
        {
            return new Workbook();
        }
    }

    public class Workbook
    {
        internal HSSFWorkbook Book = new HSSFWorkbook();

        public Workbook()
        {
            Book.CreateSheet("Sheet1");
        }

        public Sheets Sheets { get { return new Sheets(Book); } }
        public Sheets Worksheets { get { return Sheets; } }

        public void SaveAs(object fileName, object fileFormat, object password, object writeResPassword,
            object readOnlyRecommended, object createBackup, XlSaveAsAccessMode accessMode,
            object conflictResolution, object addToMru, object textCodepage, object textVisualLayout, object local)
        {
            using (FileStream file = File.Create((string)fileName))
            {
                Book.Write(file);
            }
        }

        public void Close(object saveChanges, object fileName, object routeWorkbook) { }
    }

    public class Sheets
    {
        private readonly HSSFWorkbook m_Book;

        internal Sheets(HSSFWorkbook book)
        {
            m_Book = book;
        }

        public int Count { get { return m_Book.NumberOfSheets; } }

        // 1-based, as in Excel.
        public object this[object index] { get { return new Worksheet(m_Book, (int)index - 1); } }

        public object Add(object before, object after, object count, object type)
        {
            m_Book.CreateSheet("Sheet" + (Count + 1));
            return this[Count];
        }
    }

    public class Worksheet
    {
        private readonly HSSFWorkbook m_Book;
        private readonly int m_nIndex;

        internal Worksheet(HSSFWorkbook book, int index)
        {
            m_Book = book;
            m_nIndex = index;
        }

        public string Name
        {
            get { return m_Book.GetSheetName(m_nIndex); }
            set { m_Book.SetSheetName(m_nIndex, value); }
        }

        public Range Cells { get { return new Range(m_Book.GetSheetAt(m_nIndex)); } }
    }

    public class Range
    {
        private readonly ISheet m_Sheet;

        internal Range(ISheet sheet)
        {
            m_Sheet = sheet;
        }

        // 1-based row and column; the value is written as text.
        public object this[object row, object column]
        {
            set
            {
                IRow cells = m_Sheet.GetRow((int)row - 1) ?? m_Sheet.CreateRow((int)row - 1);
                cells.CreateCell((int)column - 1).SetCellValue(Convert.ToString(value));
            }
        }
    }
}
