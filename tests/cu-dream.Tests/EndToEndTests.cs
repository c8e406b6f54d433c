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
                S.WriteParameters("GSE1.xls", "GSE1_series_matrix.txt");
                S.WriteParameters("GSE2.xls", "GSE2_series_matrix.txt");
                S.Run("GSE1.xls", "GSE2.xls");
                IWorkbook Book = S.Result("Intersect_GSE1_GSE2.xlsx");
                ISheet Sheet = Book.GetSheet("Intersection");
                // C passes both; E only study 1; A (its unique probe) and D only study 2; F neither.
                // B has one probe, shared with A, and is dropped.
                Assert.Equal(new double[] { 1, 1, 2, 1 }, Studies.Table(Sheet));
                Assert.Equal("C|E|A D|F", Studies.Lists(Sheet));
                // Welch's test of 4, 5, 6 against 1, 2, 3, two-tailed.
                Assert.Equal(0.02131, Book.GetSheet("GSE1").GetRow(2).GetCell(5).NumericCellValue, 5);
            }
        }
    }
}
