// A stand-in for Microsoft Excel: the application object, its workbook collection and worksheet
// functions, and the enumerations the program names. The spreadsheet work is done by NPOI.
using System;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public Workbooks Workbooks = new Workbooks();
        public WorksheetFunction WorksheetFunction = new WorksheetFunction();

        public void Quit() { }
    }

    public class ApplicationClass : Application { }

    public class Workbooks
    {
        /// <summary>A new workbook of three worksheets.</summary>
        public Workbook Add(object Template)
        {
            IWorkbook Book = new XSSFWorkbook();
            for (int i = 1; i <= 3; i++)
            {
                Book.CreateSheet("Sheet" + i);
            }
            return new Workbook(Book);
        }

        /// <summary>Reads an .xls or .xlsx file; the further arguments are accepted and unused.</summary>
        public Workbook Open(string Filename, params object[] Options)
        {
            using (Stream S = File.OpenRead(Filename))
            {
                return new Workbook(WorkbookFactory.Create(S));
            }
        }
    }

    public class WorksheetFunction
    {
        /// <summary>Turns a 1-D array into an n x 1 array with lower bounds 1.</summary>
        public object Transpose(object Arg1)
        {
            Array A = (Array)Arg1;
            Array T = Array.CreateInstance(typeof(object), new[] { A.Length, 1 }, new[] { 1, 1 });
            for (int i = 0; i < A.Length; i++)
            {
                T.SetValue(A.GetValue(A.GetLowerBound(0) + i), i + 1, 1);
            }
            return T;
        }
    }

    public enum XlHAlign { xlHAlignCenter, xlHAlignRight }
    public enum XlVAlign { xlVAlignCenter }
    public enum XlLineStyle { xlContinuous }
    public enum XlBorderWeight { xlThin }
    public enum XlFileFormat { xlWorkbookDefault }
    public enum XlSaveAsAccessMode { xlExclusive }
}
