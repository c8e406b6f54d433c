// A stand-in for Microsoft Excel: a block of cells of a worksheet, read and written through NPOI.
// The formatting members are accepted and do nothing.
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Microsoft.Office.Interop.Excel
{
    public class Range
    {
        internal const int MaxRow = 1048576;
        internal const int MaxColumn = 16384;

        // Excel's Int32 code of an error value is this base plus the error's code in the file.
        private const int ErrorBase = -2146826288;

        private readonly Worksheet Owner;
        private readonly int Row1, Column1, Row2, Column2;

        internal Range(Worksheet Owner, int Row1, int Column1, int Row2, int Column2)
        {
            this.Owner = Owner;
            this.Row1 = Row1;
            this.Column1 = Column1;
            this.Row2 = Row2;
            this.Column2 = Column2;
        }

        /// <summary>The cell at [row, column], counted from 1 within this range.</summary>
        public object this[object RowIndex, object ColumnIndex]
        {
            get
            {
                int Row = Row1 + Convert.ToInt32(RowIndex) - 1;
                int Column = Column1 + Convert.ToInt32(ColumnIndex) - 1;
                return new Range(Owner, Row, Column, Row, Column);
            }
            set { ((Range)this[RowIndex, ColumnIndex]).Value2 = value; }
        }

        /// <summary>A scalar for one cell, else object[,] with lower bounds 1. Formulas give their computed value.</summary>
        public object Value2
        {
            get
            {
                if (Row1 == Row2 && Column1 == Column2)
                {
                    return GetValue(Row1, Column1);
                }
                Array Values = Array.CreateInstance(typeof(object), new[] { Row2 - Row1 + 1, Column2 - Column1 + 1 }, new[] { 1, 1 });
                for (int r = Row1; r <= Row2; r++)
                {
                    for (int c = Column1; c <= Column2; c++)
                    {
                        Values.SetValue(GetValue(r, c), r - Row1 + 1, c - Column1 + 1);
                    }
                }
                return Values;
            }
            set { Fill(value, false); }
        }

        /// <summary>"=..." is a formula, text that parses as a number becomes that number, other text stays text.</summary>
        public object Formula
        {
            set { Fill(value, true); }
        }

        /// <summary>An R1C1 formula, made relative to each cell of the range.</summary>
        public object FormulaR1C1
        {
            set
            {
                for (int r = Row1; r <= Row2; r++)
                {
                    for (int c = Column1; c <= Column2; c++)
                    {
                        int Row = r, Column = c;
                        string A1 = Regex.Replace(Convert.ToString(value), @"(?<![A-Z])R(\[[+-]?\d+\])?C(\[[+-]?\d+\])?(?![A-Z(])",
                            M => new CellReference(Row - 1 + Offset(M.Groups[1].Value), Column - 1 + Offset(M.Groups[2].Value)).FormatAsString());
                        PutValue(r, c, A1, true);
                    }
                }
                Owner.Owner.CellsChanged();
            }
        }

        /// <summary>The first cell as displayed.</summary>
        public object Text
        {
            get
            {
                ICell Cell = GetCell(Row1, Column1, false);
                return Cell == null ? "" : new DataFormatter(CultureInfo.CurrentCulture).FormatCellValue(Cell, Owner.Owner.Evaluator);
            }
        }

        public Range EntireColumn
        {
            get { return new Range(Owner, 1, Column1, MaxRow, Column2); }
        }

        public Range EntireRow
        {
            get { return new Range(Owner, Row1, 1, Row2, MaxColumn); }
        }

        public Borders Borders
        {
            // A new Borders on each read, so a line style or weight set through it is dropped and
            // no border is drawn, unlike Excel.
            get { return new Borders(); }
        }

        /// <summary>
        /// These keep what is assigned only on this Range object and never reach the sheet, unlike
        /// Excel, where they format the cells; a Range fetched again reads null.
        /// </summary>
        public object NumberFormat { get; set; }
        public object ColumnWidth { get; set; }
        public object HorizontalAlignment { get; set; }
        public object VerticalAlignment { get; set; }

        /// <summary>
        /// Merges nothing, unlike Excel, which joins the cells into one.
        /// </summary>
        public void Merge(object Across) { }

        /// <summary>
        /// Sizes nothing, unlike Excel, which fits the columns or rows to their contents.
        /// </summary>
        public object AutoFit()
        {
            return true;
        }

        private static int Offset(string Group)
        {
            return Group == "" ? 0 : int.Parse(Group.Trim('[', ']'), CultureInfo.InvariantCulture);
        }

        private ICell GetCell(int Row, int Column, bool Create)
        {
            IRow R = Owner.Sheet.GetRow(Row - 1) ?? (Create ? Owner.Sheet.CreateRow(Row - 1) : null);
            if (R == null)
            {
                return null;
            }
            return R.GetCell(Column - 1) ?? (Create ? R.CreateCell(Column - 1) : null);
        }

        private object GetValue(int Row, int Column)
        {
            ICell Cell = GetCell(Row, Column, false);
            CellValue V = Cell == null ? null : Owner.Owner.Evaluator.Evaluate(Cell);
            switch (V == null ? CellType.Blank : V.CellType)
            {
                case CellType.Numeric: return V.NumberValue;
                case CellType.String: return V.StringValue;
                case CellType.Boolean: return V.BooleanValue;
                case CellType.Error: return ErrorBase + V.ErrorValue;
                default: return null;
            }
        }

        /// <summary>A scalar goes into every cell, a 1-D array across each row, a 2-D array cell by cell.</summary>
        private void Fill(object Value, bool AsFormula)
        {
            Array Values = Value as Array;
            for (int r = Row1; r <= Row2; r++)
            {
                for (int c = Column1; c <= Column2; c++)
                {
                    object V = Value;
                    if (Values != null && Values.Rank == 1)
                    {
                        V = Values.GetValue(Values.GetLowerBound(0) + c - Column1);
                    }
                    else if (Values != null)
                    {
                        V = Values.GetValue(Values.GetLowerBound(0) + r - Row1, Values.GetLowerBound(1) + c - Column1);
                    }
                    PutValue(r, c, V, AsFormula);
                }
            }
            Owner.Owner.CellsChanged();
        }

        private void PutValue(int Row, int Column, object Value, bool AsFormula)
        {
            ICell Cell = GetCell(Row, Column, true);
            string S = Value as string;
            double Number;
            if (Value == null || S == "")
            {
                Cell.SetCellType(CellType.Blank);
            }
            else if (S == null)
            {
                Cell.SetCellValue(Convert.ToDouble(Value));
            }
            else if (AsFormula && S.StartsWith("="))
            {
                Cell.SetCellFormula(S.Substring(1));
            }
            else if (AsFormula && double.TryParse(S, NumberStyles.Float, CultureInfo.InvariantCulture, out Number))
            {
                Cell.SetCellValue(Number);
            }
            else
            {
                Cell.SetCellValue(S);
            }
        }
    }

    public class Borders
    {
        public object LineStyle { get; set; }
        public object Weight { get; set; }
    }
}
