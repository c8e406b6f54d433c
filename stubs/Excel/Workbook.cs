// A stand-in for Microsoft Excel: a workbook and its worksheets, kept in an NPOI workbook.
using System;
using System.IO;
using NPOI.SS.Formula;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Microsoft.Office.Interop.Excel
{
    public class Workbook
    {
        internal readonly IWorkbook Book;
        private IFormulaEvaluator CurrentEvaluator;

        static Workbook()
        {
            // NPOI knows both names but leaves them unimplemented.
            WorkbookEvaluator.RegisterFunction("TTEST", new TTest());
            WorkbookEvaluator.RegisterFunction("CHITEST", new ChiTest());
        }

        internal Workbook(IWorkbook Book)
        {
            this.Book = Book;
        }

        /// <summary>Computes formulas; dropped whenever a cell changes so that no stale value is read.</summary>
        internal IFormulaEvaluator Evaluator
        {
            get { return CurrentEvaluator ?? (CurrentEvaluator = Book.GetCreationHelper().CreateFormulaEvaluator()); }
        }

        internal void CellsChanged()
        {
            CurrentEvaluator = null;
        }

        /// <summary>Worksheets[i] counts from 1.</summary>
        public Sheets Worksheets
        {
            get { return new Sheets(this); }
        }

        /// <summary>Writes the workbook as .xlsx, each formula with its computed value.</summary>
        public void SaveAs(object Filename, params object[] Options)
        {
            Evaluator.EvaluateAll();
            using (Stream S = File.Create(Convert.ToString(Filename)))
            {
                Book.Write(S);
            }
        }

        /// <summary>Writes nothing.</summary>
        public void Close(params object[] Options) { }
    }

    public class Sheets
    {
        private readonly Workbook Owner;

        internal Sheets(Workbook Owner)
        {
            this.Owner = Owner;
        }

        public object this[object Index]
        {
            get { return new Worksheet(Owner, Owner.Book.GetSheetAt(Convert.ToInt32(Index) - 1)); }
        }
    }

    public class Worksheet
    {
        internal readonly Workbook Owner;
        internal readonly ISheet Sheet;

        internal Worksheet(Workbook Owner, ISheet Sheet)
        {
            this.Owner = Owner;
            this.Sheet = Sheet;
        }

        public Range Cells
        {
            get { return new Range(this, 1, 1, Range.MaxRow, Range.MaxColumn); }
        }

        /// <summary>The range between two A1 addresses.</summary>
        public Range get_Range(object Cell1, object Cell2)
        {
            CellReference A = new CellReference(Convert.ToString(Cell1));
            CellReference B = new CellReference(Convert.ToString(Cell2));
            return new Range(this, A.Row + 1, A.Col + 1, B.Row + 1, B.Col + 1);
        }

        public string Name
        {
            get { return Sheet.SheetName; }
            set { Owner.Book.SetSheetName(Owner.Book.GetSheetIndex(Sheet), value); }
        }
    }
}
