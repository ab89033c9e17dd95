using System;
using System.IO;
using Microsoft.Data.Sqlite;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using WpfApp1.Helper;
using WpfApp1.Model;
using Xunit;

namespace WpfApp1.Tests
{
    /// <summary>
    /// A county's change table: its summary row imported into BGTJ.sqlite, then the shipped template
    /// filled from JCTJB_GQ and that row, the way ExecuteBG runs them.
    /// </summary>
    public class CountyChangeTableTests : IDisposable
    {
        private const string Code = "500101";
        private readonly string folder = Path.Combine(Path.GetTempPath(), "bgtj-" + Guid.NewGuid().ToString("N"));

        public CountyChangeTableTests()
        {
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Template", "BGTJ.sqlite"), Path.Combine(folder, "BGTJ.sqlite"));
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void CombinedSummaryAndChangesFillTheTable()
        {
            // 0101 -> 0102 twice, 0101 -> two JSYD members, a village (CZCSXM 203) -> 0101,
            // a transfer in of 0103 and a transfer out of 0201.
            AddChange("0101", "空", "0102", "空", 1.25, "0");
            AddChange("0101", "空", "0102", "空", 0.75, "0");
            AddChange("0101", "空", "1003", "空", 0.5, "0");
            AddChange("0101", "空", "1001", "空", 0.25, "0");
            AddChange("0702", "203", "0101", "空", 4, "0");
            AddChange("0103", "空", "0103", "空", 3, "1");
            AddChange("0201", "空", "0201", "空", 1.5, "2");
            string summary = WriteSummary("土地利用现状分类面积汇总表.xlsx", 2, "500102", Code);

            ISheet sheet = Export(summary, true);

            // Row 4, 年初面积, from the summary row (value j + 0.5 in its column j).
            Assert.Equal(12.5, Number(sheet, 4, 2));
            Assert.Equal(4.5, Number(sheet, 4, 20));
            Assert.Equal(58.5, Number(sheet, 4, 57));
            // Matrix: the row of the before class, the column of the after class.
            Assert.Equal(2.0, Number(sheet, 11, 7));   // 0101 -> 0102, summed
            Assert.Equal(0.5, Number(sheet, 11, 32));  // 0101 -> 1003
            Assert.Equal(0.75, Number(sheet, 11, 35)); // 0101 -> JSYD: both members
            Assert.Equal(4.0, Number(sheet, 32, 6));   // 203 -> 0101
            Assert.Equal(4.0, Number(sheet, 53, 6));   // JSYD -> 0101
            Assert.Equal(3.0, Number(sheet, 5, 8));    // 调入 0103
            Assert.Equal(1.5, Number(sheet, 6, 9));    // 调出 0201
            // 年末面积 of 0101: 16.5 + 4 in - (2 + 0.5 + 0.25) out, no longer a formula.
            Assert.Equal(CellType.Numeric, sheet.GetRow(54).GetCell(6).CellType);
            Assert.Equal(17.75, Number(sheet, 54, 6), 6);
        }

        [Fact]
        public void PerCountySummaryReadsTheCodeFromColumn1()
        {
            string summary = WriteSummary("(" + Code + ")土地利用现状分类面积汇总表.xlsx", 1, Code);

            ISheet sheet = Export(summary, true);

            Assert.Equal(11.5, Number(sheet, 4, 2));
            Assert.Equal(3.5, Number(sheet, 4, 20));
        }

        [Fact]
        public void CountyMissingFromTheSummaryGivesFalse()
        {
            string summary = WriteSummary("土地利用现状分类面积汇总表.xlsx", 2, "500102");

            Export(summary, false);
        }

        private ISheet Export(string summary, bool expected)
        {
            string output = Path.Combine(folder, "2022(" + Code + ")土地利用现状变更表.xlsx");
            AppDomain domain = AppDomain.CreateDomain("program", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar });
            try
            {
                Program program = (Program)domain.CreateInstanceAndUnwrap(typeof(Program).Assembly.FullName, typeof(Program).FullName);
                Assert.Equal(expected, program.ExportCounty(folder, summary, output));
            }
            finally
            {
                AppDomain.Unload(domain);
            }

            using (FileStream stream = File.OpenRead(output))
                return new XSSFWorkbook(stream).GetSheetAt(0);
        }

        /// <summary>
        /// ExecuteBG's two calls, in a domain of their own: the program finds its templates beside it
        /// through a base directory that ends with a separator, as .NET gives it, and the test host's
        /// domain under Mono has none.
        /// </summary>
        public class Program : MarshalByRefObject
        {
            public bool ExportCounty(string folder, string summary, string output)
            {
                StatisticalReportClass report = new StatisticalReportClass();
                report.ExcelToDataTable(folder, summary, Code);
                AnalysisExport county = new AnalysisExport { XZQDM = Code, JCSJExcelName = Path.GetFileName(summary), JCSJExcelPath = summary };
                return report.ExportTDLYXZBGB(output, county, folder);
            }
        }

        private static double Number(ISheet sheet, int row, int column)
        {
            return sheet.GetRow(row).GetCell(column).NumericCellValue;
        }

        /// <summary>A header row, then a row per county: its code in codeColumn, j + 0.5 in each later column j.</summary>
        private string WriteSummary(string name, int codeColumn, params string[] codes)
        {
            XSSFWorkbook workbook = new XSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Sheet1");
            sheet.CreateRow(0).CreateCell(codeColumn).SetCellValue("行政区代码");
            for (int i = 0; i < codes.Length; i++)
            {
                IRow row = sheet.CreateRow(i + 1);
                row.CreateCell(codeColumn).SetCellValue(codes[i]);
                for (int j = codeColumn + 1; j <= 58; j++)
                    row.CreateCell(j).SetCellValue(codes[i] == Code ? j + 0.5 : j + 1000);
            }
            string path = Path.Combine(folder, name);
            using (FileStream stream = File.Create(path))
                workbook.Write(stream);
            return path;
        }

        /// <summary>A JCTJB_GQ row, as the change engine writes it.</summary>
        private void AddChange(string bgqdlbm, string bgqczcsxm, string bghdlbm, string bghczcsxm, double bgmj, string xzqtzlx)
        {
            SQLitePCL.Batteries.Init();
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + Path.Combine(folder, "BGTJ.sqlite") + ";Pooling=False"))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = "insert into JCTJB_GQ (BGQDLBM, BGQCZCSXM, BGHDLBM, BGHCZCSXM, BGMJ, XZQTZLX) values ($a, $b, $c, $d, $e, $f)";
                command.Parameters.AddWithValue("$a", bgqdlbm);
                command.Parameters.AddWithValue("$b", bgqczcsxm);
                command.Parameters.AddWithValue("$c", bghdlbm);
                command.Parameters.AddWithValue("$d", bghczcsxm);
                command.Parameters.AddWithValue("$e", bgmj);
                command.Parameters.AddWithValue("$f", xzqtzlx);
                command.ExecuteNonQuery();
            }
        }
    }
}
