// Replacement for Aspose.Cells (a paid library, not to be used here) over NPOI's XSSF: a workbook
// loaded into memory, its sheets, cells and ranges.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace Aspose.Cells
{
    public class Workbook
    {
        private readonly XSSFWorkbook workbook;

        /// <summary>Loads the xlsx file into memory; the file is closed again.</summary>
        public Workbook(string file)
        {
            // Only xlsx can be read through XSSF, unlike Aspose.Cells, which also opens xls and
            // other formats.
            workbook = new XSSFWorkbook(new MemoryStream(File.ReadAllBytes(file)));
            Worksheets = new WorksheetCollection(workbook);
        }

        public WorksheetCollection Worksheets { get; }

        public void Save(string file)
        {
            // Always writes xlsx, whatever the file's extension, unlike Aspose.Cells, which picks
            // the format from the extension.
            using (FileStream stream = new FileStream(file, FileMode.Create, FileAccess.Write))
                workbook.Write(stream);
        }
    }

    public class WorksheetCollection
    {
        private readonly IWorkbook workbook;

        internal WorksheetCollection(IWorkbook workbook)
        {
            this.workbook = workbook;
        }

        public Worksheet this[int index]
        {
            get { return new Worksheet(workbook.GetSheetAt(index)); }
        }
    }

    public class Worksheet
    {
        internal Worksheet(ISheet sheet)
        {
            Cells = new Cells(this, sheet);
        }

        public Cells Cells { get; }
    }

    public class Cells : IEnumerable<Cell>
    {
        private readonly Worksheet worksheet;
        private readonly ISheet sheet;

        internal Cells(Worksheet worksheet, ISheet sheet)
        {
            this.worksheet = worksheet;
            this.sheet = sheet;
        }

        /// <summary>The cell at the 0-based row and column, made when missing.</summary>
        public Cell this[int row, int column]
        {
            get
            {
                IRow sheetRow = sheet.GetRow(row) ?? sheet.CreateRow(row);
                return new Cell(worksheet, sheetRow.GetCell(column) ?? sheetRow.CreateCell(column));
            }
        }

        /// <summary>The cell of an address such as "A1", made when missing.</summary>
        public Cell this[string cellName]
        {
            get
            {
                CellReference reference = new CellReference(cellName);
                return this[reference.Row, reference.Col];
            }
        }

        public Range CreateRange(string upperLeftCell, string lowerRightCell)
        {
            return new Range(sheet, new CellReference(upperLeftCell), new CellReference(lowerRightCell));
        }

        /// <summary>The cells that exist, row by row.</summary>
        public IEnumerator<Cell> GetEnumerator()
        {
            List<Cell> cells = new List<Cell>();
            for (int i = sheet.FirstRowNum; i <= sheet.LastRowNum; i++)
            {
                IRow row = sheet.GetRow(i);
                if (row != null)
                    cells.AddRange(row.Cells.ConvertAll(c => new Cell(worksheet, c)));
            }
            return cells.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Range
    {
        private readonly ISheet sheet;
        private readonly CellReference from;
        private readonly CellReference to;

        internal Range(ISheet sheet, CellReference from, CellReference to)
        {
            this.sheet = sheet;
            this.from = from;
            this.to = to;
        }

        /// <summary>The range's values, a DataRow per row; an empty cell gives DBNull.</summary>
        public DataTable ExportDataTable()
        {
            DataTable table = new DataTable();
            for (int column = from.Col; column <= to.Col; column++)
                table.Columns.Add("Column" + (column - from.Col), typeof(object));
            for (int row = from.Row; row <= to.Row; row++)
            {
                DataRow dataRow = table.NewRow();
                for (int column = from.Col; column <= to.Col; column++)
                    dataRow[column - from.Col] = Cell.ValueOf(sheet.GetRow(row)?.GetCell(column)) ?? DBNull.Value;
                table.Rows.Add(dataRow);
            }
            return table;
        }
    }

    public class Cell
    {
        private readonly ICell cell;

        internal Cell(Worksheet worksheet, ICell cell)
        {
            Worksheet = worksheet;
            this.cell = cell;
        }

        public Worksheet Worksheet { get; }
        public string Name { get { return cell.Address.FormatAsString(); } }
        public bool IsFormula { get { return cell.CellType == CellType.Formula; } }
        public string Formula { get { return IsFormula ? "=" + cell.CellFormula : null; } }

        /// <summary>
        /// A number, a text, a bool, a formula's cached result, or null. Setting it replaces the
        /// content, a formula included.
        /// </summary>
        public object Value
        {
            get { return ValueOf(cell); }
            set
            {
                if (IsFormula)
                    cell.RemoveFormula();
                if (value == null)
                    cell.SetBlank();
                else if (value is string)
                    cell.SetCellValue((string)value);
                else if (value is bool)
                    cell.SetCellValue((bool)value);
                else
                    cell.SetCellValue(Convert.ToDouble(value));
            }
        }

        internal static object ValueOf(ICell cell)
        {
            if (cell == null)
                return null;
            switch (cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType)
            {
                case CellType.Numeric:
                    return cell.NumericCellValue;
                case CellType.String:
                    return cell.StringCellValue;
                case CellType.Boolean:
                    return cell.BooleanCellValue;
                default:
                    return null;
            }
        }
    }
}
