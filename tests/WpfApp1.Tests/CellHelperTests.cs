using System.IO;
using Aspose.Cells;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using WpfApp1.Helper;
using Xunit;

namespace WpfApp1.Tests
{
    /// <summary>
    /// CellHelper.Calculate on a sheet holding A1 = 1.111, B1 = 2.222, C1 = 3.333, A2 = 4, A3 = 5
    /// and the formula in A5, whose cached result is 7.
    /// </summary>
    public class CellHelperTests
    {
        /// <summary>
        /// Each expected value is the exact result rounded to two places. For example, 1.111 +
        /// 2.222 + 3.333 = 6.666 gives 6.67. B2 is empty, so SUM(A1:B2) = 1.111 + 2.222 + 4 = 7.333
        /// gives 7.33.
        /// </summary>
        [Theory]
        [InlineData("SUM(A1:C1)", 6.67)]   // a row range
        [InlineData("SUM(A1:A3)", 10.11)]  // a column range
        [InlineData("SUM(A1,C1)", 4.44)]   // single cells
        [InlineData("SUM(A1:B2)", 7.33)]   // several rows and columns
        [InlineData("A1+C1-B1", 2.22)]     // plus and minus, left to right
        public void ReadableFormulaBecomesItsRoundedValue(string formula, double expected)
        {
            Cell cell = FormulaCell(formula);

            Assert.Equal(expected, (double)cell.Calculate(), 6);
            // A readable formula is replaced by its rounded result, so the cell then holds a plain
            // value.
            Assert.False(cell.IsFormula);
            Assert.Equal(expected, (double)cell.Value, 6);
        }

        [Theory]
        [InlineData("-A1+B1")] // plus and minus that are not between addresses
        [InlineData("A1*B1")]  // neither SUM nor plus or minus
        public void UnreadableFormulaKeepsTheCellsValue(string formula)
        {
            Cell cell = FormulaCell(formula);

            // 7 is the cached result stored in the file, and it matches neither formula's true
            // value. Getting it back shows that the formula was not evaluated.
            Assert.Equal(7.0, cell.Calculate());
            Assert.True(cell.IsFormula);
        }

        [Fact]
        public void ImportFixesNumericFormulasAndKeepsTheOthers()
        {
            XSSFWorkbook workbook = new XSSFWorkbook();
            // C1 holds a formula whose cached result is text. Import must leave it as text, while
            // B1 = A1*3 turns into the number 6.
            ICell text = FirstRow(workbook).CreateCell(2);
            text.SetCellFormula("IF(A1>1,\"big\",\"small\")");
            text.SetCellValue("big");
            string path = Write(workbook);
            try
            {
                CellHelper.Import(path);

                IRow row;
                using (FileStream stream = File.OpenRead(path))
                    row = new XSSFWorkbook(stream).GetSheetAt(0).GetRow(0);
                // A Numeric type proves that B1's formula was replaced by its value, not just
                // re-evaluated.
                Assert.Equal(CellType.Numeric, row.GetCell(1).CellType);
                Assert.Equal(6.0, row.GetCell(1).NumericCellValue);
                Assert.Equal("big", row.GetCell(2).StringCellValue);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void OldFormatWorkbookIsEvaluated()
        {
            HSSFWorkbook workbook = new HSSFWorkbook();
            // B1's result is never set here, so the 6 can only come from evaluating A1*3 = 2 * 3
            // in the older format.
            FirstRow(workbook);
            string path = Write(workbook);
            try
            {
                Assert.Equal(6.0, CellHelper.GetKeyValuePairs(path)["B1"]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>A new sheet's first row: A1 = 2 and the formula A1*3 in B1.</summary>
        private static IRow FirstRow(IWorkbook workbook)
        {
            IRow row = workbook.CreateSheet("Sheet1").CreateRow(0);
            row.CreateCell(0).SetCellValue(2);
            row.CreateCell(1).SetCellFormula("A1*3");
            return row;
        }

        private static string Write(IWorkbook workbook)
        {
            string path = Path.GetTempFileName();
            using (FileStream stream = File.Create(path))
                workbook.Write(stream);
            return path;
        }

        private static Cell FormulaCell(string formula)
        {
            XSSFWorkbook workbook = new XSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Sheet1");
            IRow first = sheet.CreateRow(0);
            first.CreateCell(0).SetCellValue(1.111);
            first.CreateCell(1).SetCellValue(2.222);
            first.CreateCell(2).SetCellValue(3.333);
            sheet.CreateRow(1).CreateCell(0).SetCellValue(4);
            sheet.CreateRow(2).CreateCell(0).SetCellValue(5);
            ICell cell = sheet.CreateRow(4).CreateCell(0);
            cell.SetCellFormula(formula);
            // Every formula's true value differs from this cached 7, so each test can tell a
            // computed result from the stored one.
            cell.SetCellValue(7);

            string path = Write(workbook);
            try
            {
                // Row 4, column 0 is A5, the formula cell.
                return new Workbook(path).Worksheets[0].Cells[4, 0];
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
