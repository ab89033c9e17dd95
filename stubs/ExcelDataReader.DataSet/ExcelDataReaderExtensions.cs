// Replacement for ExcelDataReader.DataSet, which no registry here serves: AsDataSet over the served
// ExcelDataReader.
using System.Data;

namespace ExcelDataReader
{
    public static class ExcelDataReaderExtensions
    {
        /// <summary>A DataTable per sheet, columns Column0..ColumnN, a row per sheet row.</summary>
        public static DataSet AsDataSet(this IExcelDataReader reader)
        {
            DataSet dataSet = new DataSet();
            do
            {
                DataTable table = new DataTable(reader.Name);
                for (int i = 0; i < reader.FieldCount; i++)
                    table.Columns.Add("Column" + i, typeof(object));
                while (reader.Read())
                {
                    DataRow row = table.NewRow();
                    for (int i = 0; i < reader.FieldCount; i++)
                        row[i] = reader.GetValue(i) ?? System.DBNull.Value;
                    table.Rows.Add(row);
                }
                dataSet.Tables.Add(table);
            }
            while (reader.NextResult());
            return dataSet;
        }
    }
}
