/*
 * Runs the built program through Studies on two small studies and checks what it leaves behind.
 * Four tests write parameter files in the same folder with the same Values, then run both studies,
 * an optional key column, or wrong arguments. They read back the saved Intersect_GSE1_GSE2.xlsx:
 * its a, b, c, d counts, its gene lists, one t-test result and its sheet names. A run that stops
 * early must print its message and leave no .xlsx behind.
 */
using NPOI.SS.UserModel;
using Xunit;

namespace MicroarrayIntersection.Tests
{
    public class EndToEndTests
    {
        [Fact]
        public void IntersectsTwoStudiesIntoOneWorkbook()
        {
            using (Studies S = new Studies())
            {
                S.RunBoth(".xls");
                IWorkbook Book = S.Result("Intersect_GSE1_GSE2.xlsx");
                ISheet Sheet = Book.GetSheet("Intersection");
                // C passes both; E only study 1; A (its unique probe) and D only study 2; F neither.
                // B has one probe, shared with A, and is dropped.
                Assert.Equal(new double[] { 1, 1, 2, 1 }, Studies.Table(Sheet));
                // The same four groups as the counts, a to d, each named by its gene symbol from
                // GPL1.annot.
                Assert.Equal("C|E|A D|F", Studies.Lists(Sheet));
                // Welch's test of 4, 5, 6 against 1, 2, 3, two-tailed.
                Assert.Equal(0.02131, Book.GetSheet("GSE1").GetRow(2).GetCell(5).NumericCellValue, 5);
            }
        }

        [Fact]
        public void ReadsTextParameterFiles()
        {
            using (Studies S = new Studies())
            {
                S.RunBoth(".txt");
                IWorkbook Book = S.Result("Intersect_GSE1_GSE2.xlsx");
                // Both text files carry the title Study, so the sheet names GSE1 and GSE2 can only
                // come from the file names.
                Assert.Equal(new[] { "GSE1", "GSE2" }, new[] { Book.GetSheetName(0), Book.GetSheetName(1) });
                Assert.Equal(new double[] { 1, 1, 2, 1 }, Studies.Table(Book.GetSheet("Intersection")));
            }
        }

        [Fact]
        public void ListsTheKeyColumnGivenAsThirdArgument()
        {
            using (Studies S = new Studies())
            {
                S.RunBoth(".xls", "Gene ID");
                // The Gene_ID column of GPL1.annot replaces the symbols: 13 is C, 15 is E, 11 and
                // 14 are A and D, and 16 is F.
                Assert.Equal("13|15|11 14|16", Studies.Lists(S.Result("Intersect_GSE1_GSE2.xlsx").GetSheet("Intersection")));
            }
        }

        [Fact]
        public void PrintsUsageForAWrongNumberOfArguments()
        {
            using (Studies S = new Studies())
            {
                Assert.Contains("Usage: cu-dream GSE1.xls GSE2.xls [KeyColumn]", S.Run("GSE1.xls"));
                // A usage message alone must not produce a workbook.
                Assert.Empty(System.IO.Directory.GetFiles(S.Folder, "*.xlsx"));
            }
        }

        [Fact]
        public void StopsOnASubjectTheSeriesMatrixLacks()
        {
            using (Studies S = new Studies())
            {
                // X9 is a third experimental subject that neither series matrix has, since their
                // columns are S1 to S3 and C1 to C3.
                S.WriteParameters("GSE1.xls", "GSE1_series_matrix.txt", "S1 S2 X9");
                S.WriteParameters("GSE2.xls", "GSE2_series_matrix.txt");
                string Output = S.Run("GSE1.xls", "GSE2.xls");
                Assert.Contains("Error: experimental subject >X9< is not found.\nThe program has been terminated with an error.", Output);
                // The run must stop before any workbook is saved.
                Assert.Empty(System.IO.Directory.GetFiles(S.Folder, "*.xlsx"));
            }
        }
    }
}
