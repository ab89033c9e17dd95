/*
 * Turns formula cells in spreadsheet workbooks into fixed numeric values, and writes table values
 * into given cells. Calculate works on one Aspose cell: it evaluates only a SUM over cells and
 * ranges, or a chain of cell addresses joined by plus and minus, then writes the result into that
 * cell. Import uses two libraries on the same file. GetKeyValuePairs first lets NPOI evaluate the
 * first sheet and collects the numeric results keyed by cell address. Import then opens that file
 * with Aspose, puts those numbers in place of the matching formulas and saves over it.
 * SetFileToDisk writes values from a DataTable to given row and column positions of one sheet and
 * saves to the same path.
 */
using Aspose.Cells;
using ExcelDataReader;
using KGIS.Framework.DBOperator;
using KGIS.Framework.Utils.ExtensionMethod;
using NPOI.HSSF.UserModel;
using NPOI.SS.Formula;
using NPOI.SS.Formula.Functions;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace WpfApp1.Helper
{
    /// <summary>
    /// Static, so that Calculate can be called as an extension method on an Aspose Cell.
    /// </summary>
    public static class CellHelper
    {
        /// <summary>
        /// 单元格计算
        /// </summary>
        /// <param name="cell"></param>
        public static object Calculate(this Cell cell)
        {
            Worksheet worksheet = null;
            Cells cells = null;
            object value = null;
            try
            {
                // A null cell returns null at once, though the finally block still forces a
                // collection.
                if (cell == null)
                    return null;

                worksheet = cell.Worksheet;
                cells = worksheet.Cells;

                if (cell.IsFormula)
                {
                    string formula = cell.Formula;

                    double result = 0;

                    // The SUM test comes first, so any formula whose text contains SUM takes this
                    // branch even if it also holds plus or minus.
                    if (formula.Contains("SUM"))
                    {
                        // Every closing bracket is removed, not only the last. For example
                        // "=SUM(A1:B2,C3)" becomes "A1:B2,C3" and splits into "A1:B2" and "C3".
                        formula = formula.Replace("=SUM(", "").Replace(")", "");

                        string[] ColumnRange = formula.Split(',');

                        foreach (var item in ColumnRange)
                        {
                            // Empty items, such as the one left after a trailing comma, add
                            // nothing.
                            if (string.IsNullOrWhiteSpace(item))
                            {
                                continue;
                            }

                            string[] cellArray = item.Split(':');

                            // A single part is a lone address whose value is read directly.
                            if (cellArray.Length == 1)
                            {
                                result += cells[cellArray[0]].Value.ToDouble();
                            }
                            else
                            {
                                // Two parts are read as the opposite corners of a rectangle, which
                                // is exported to a DataTable so that each of its values can be
                                // added.
                                var temp = cells.CreateRange(cellArray[0], cellArray[1]).ExportDataTable();

                                // A single row, a single column, a single cell or a block of
                                // several rows and columns is added up.
                                if (temp.Rows.Count == 1 && temp.Columns.Count > 1)
                                {
                                    for (int j = 0; j < temp.Columns.Count; j++)
                                    {
                                        result += temp.Rows[0][j].ToDouble();
                                    }
                                }
                                else if (temp.Rows.Count > 1 && temp.Columns.Count == 1)
                                {
                                    for (int k = 0; k < temp.Rows.Count; k++)
                                    {
                                        result += temp.Rows[k][0].ToDouble();
                                    }
                                }
                                else if (temp.Rows.Count == 1 && temp.Columns.Count == 1)
                                {
                                    result += temp.Rows[0][0].ToDouble();
                                }
                                else if (temp.Rows.Count > 1 && temp.Columns.Count > 1)
                                {
                                    for (int k = 0; k < temp.Rows.Count; k++)
                                    {
                                        for (int j = 0; j < temp.Columns.Count; j++)
                                        {
                                            result += temp.Rows[k][j].ToDouble();
                                        }
                                    }
                                }

                                // The temporary table is cleared and disposed after each range,
                                // before the next item is handled.
                                temp.Clear();
                                temp.Dispose();
                            }

                        }
                    }
                    else if (formula.Contains("+") || formula.Contains("-"))
                    {
                        // In this branch, "=A1+B2-C3" becomes "A1+B2-C3".
                        formula = formula.Replace("=", "");

                        // Both operators become commas, so only the addresses remain: "A1", "B2",
                        // "C3".
                        string[] array = formula.Replace("+", ",").Replace("-", ",").Split(',');

                        List<double> numbers = new List<double>();
                        foreach (var item in array)
                        {
                            numbers.Add(cells[item].Value.ToDouble());
                        }

                        // The operators are collected in the order they appear, so logc[i - 1] is
                        // the sign in front of numbers[i].
                        List<string> logc = new List<string>();
                        for (int i = 0; i < formula.Length; i++)
                        {
                            if (formula[i] == '+' || formula[i] == '-')
                            {
                                logc.Add(formula[i].ToTrim());
                            }
                        }

                        // The terms are applied left to right. With A1=5, B2=3 and C3=2 the result
                        // is 5, then 8, then 6.
                        for (int i = 0; i < numbers.Count; i++)
                        {
                            if (i == 0)
                                result = numbers[i];
                            else
                            {
                                if (logc[i - 1] == "+")
                                {
                                    result += numbers[i];
                                }
                                else if (logc[i - 1] == "-")
                                {
                                    result -= numbers[i];
                                }
                            }
                        }
                    }
                    else
                    {
                        // A formula with neither SUM nor plus or minus is not evaluated here: the
                        // cell keeps it and its value is returned.
                        return cell.Value.ToDouble();
                    }

                    // The result is written back into the cell, rounded to two places, so the cell
                    // no longer holds a formula.
                    cell.Value = result.ToDouble(2);
                }
                else
                {
                    // A cell without a formula is left unchanged, and the final return converts
                    // the value it holds.
                    value = cell.Value;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and not rethrown. The caller then gets whatever the cell
                // holds at that point, converted to a double.
                LogAPI.Debug(ex.Message);
                value = cell.Value;
            }
            finally
            {
                // A full garbage collection is forced on every call, on success, failure and the
                // early return alike.
                GC.Collect();
            }
            // For a formula cell that was evaluated here, this reads back the rounded result just
            // written.
            return cell.Value.ToDouble();
        }


        /// <summary>
        /// 导入文件
        /// </summary>
        /// <param name="strFileName"></param>
        /// <returns></returns>
        public static void Import(string strFileName)
        {
            Workbook workbook = null;
            Worksheet worksheet = null;
            Cells cells = null;
            try
            {
                // Every call blocks the calling thread for 1.5 seconds before the workbook is
                // opened.
                System.Threading.Thread.Sleep(1500);

                workbook = new Workbook(strFileName);

                // Only the first sheet is processed. GetKeyValuePairs also reads sheet index 0, so
                // its addresses refer to the same sheet.
                worksheet = workbook.Worksheets[0];

                cells = worksheet.Cells;

                // NPOI reads the same file a second time. Its keys have the form "B7", the same
                // form as Aspose's Cell.Name, so the lookup below can match them.
                Dictionary<string, double> kvs = GetKeyValuePairs(strFileName);

                foreach (Cell c in cells)
                {
                    if (c.IsFormula && kvs.ContainsKey(c.Name))
                    {
                        // Only formula cells whose address was read as numeric are replaced; a
                        // formula giving text, a boolean or an error stays. After this loop the
                        // workbook holds fixed values in place of the numeric formulas.
                        c.Value = kvs[c.Name];
                    }
                }

                // The workbook is saved back to the same path it was loaded from, so the original
                // numeric formulas are lost.
                workbook.Save(strFileName);
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown. When this happens before the save, the file on
                // disk is left as it was.
                LogAPI.Debug(ex.Message);
                throw ex;
            }
            finally
            {
                GC.Collect();
            }
        }

        /// <summary>
        /// 获取单元格地址为KEY,值为Value的集合
        /// </summary>
        /// <param name="strFileName"></param>
        /// <returns></returns>
        public static Dictionary<string, double> GetKeyValuePairs(string strFileName)
        {
            IWorkbook workbook;
            List<ICell> ListCells = null; //一行中的所有单元格
            IRow row = null;//一行
            //统一使用NPOI读取
            Dictionary<string, double> keyValues = new Dictionary<string, double>();
            try
            {
                // The file is opened read-only and closed when this block ends, before the map is
                // returned.
                using (FileStream fs = new FileStream(strFileName, FileMode.Open, FileAccess.Read))
                {
                    workbook = WorkbookFactory.Create(fs);

                    ISheet sheet = workbook.GetSheetAt(0);

                    // The workbook's own evaluator, so an xls file is read as well as an xlsx one.
                    IFormulaEvaluator e = workbook.GetCreationHelper().CreateFormulaEvaluator();

                    // LastRowNum is zero-based, so adding one makes the loop include the last row.
                    // Rows missing from the file come back null and are skipped.
                    for (int i = 0; i < sheet.LastRowNum + 1; i++)
                    {
                        #region 遍历每一行

                        row = sheet.GetRow(i);
                        if (row == null)
                        {
                            continue;
                        }
                        // row.Cells lists only the cells stored in the file, so gaps within a row
                        // are never visited.
                        ListCells = row.Cells;

                        foreach (ICell item in ListCells)
                        {
                            //计算单元格的值

                            CellValue cellValue = e.Evaluate(item);
                            // Cells for which the evaluator gives no value are left out of the
                            // map.
                            if (cellValue == null)
                            {
                                continue;
                            }
                            /*
                             *  | CellType  
                             *   错误码    -1  
                             *   Blank     3  
                             *   Boolean   4  
                             *   Error     5  
                             *   Formula   2  
                             *   Numeric   0  
                             *   String    1 */
                            //==0为内容为数值,==2为内容为函数
                            if (cellValue.CellType == CellType.Numeric || cellValue.CellType == CellType.Formula)
                            {
                                // A plain number cell also evaluates as Numeric, so the map holds
                                // every numeric cell, not only formulas. Each address appears once
                                // per sheet, so Add never meets a duplicate key here.
                                keyValues.Add($"{item.Address}", cellValue.NumberValue);
                            }

                        }
                        #endregion
                    }
                }
                return keyValues;
            }
            catch (Exception ex)
            {
                LogAPI.Debug(ex.Message);
                // Read or evaluation errors are logged and rethrown, so Import stops before
                // changing the workbook.
                throw ex;
            }
        }

        /// <summary>
        /// Writes the BGMJ value of each table row into the sheet at Worksheetindex and saves over
        /// path. The table must have Cells_X, Cells_Y and BGMJ columns.
        /// </summary>
        public static void SetFileToDisk(DataTable dataTable, string path, int Worksheetindex)
        {
            Workbook workbook = null;
            Worksheet worksheet = null;
            Cells cells = null;
            try
            {
                workbook = new Workbook(path);
                worksheet = workbook.Worksheets[Worksheetindex];
                cells = worksheet.Cells;
                foreach (DataRow dr in dataTable.Rows)
                {
                    // Aspose's indexer is zero-based, so Cells_X=2 with Cells_Y=3 addresses cell
                    // D3.
                    int Cells_X = Convert.ToInt32(dr["Cells_X"]);   //行
                    int Cells_Y = Convert.ToInt32(dr["Cells_Y"]);   //列
                    double Result = dr["BGMJ"].ToDouble();  //值
                    // Whatever the cell held, a formula included, is replaced by the number.
                    cells[Cells_X, Cells_Y].Value = Result;
                }
                // The file is saved once, after all rows have been written.
                workbook.Save(path);
            }
            catch (Exception ex)
            {
                // A failure on any row is logged and rethrown before the save, so none of the
                // values reach the file.
                LogAPI.Debug(ex.Message);
                throw ex;
            }
            finally
            {
                GC.Collect();
            }
        }

    }
}
