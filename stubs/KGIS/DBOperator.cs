// Replacement for the maker's KGIS framework database layer (KGIS.Framework.DBOperator), which
// can't be had here: SQLite through Microsoft.Data.Sqlite, and LogAPI through log4net.
using System;
using System.Data;
using log4net;
using log4net.Config;
using Microsoft.Data.Sqlite;

namespace KGIS.Framework.DBOperator
{
    public enum DatabaseType
    {
        SQLite
    }

    public interface IRDBHelper
    {
        DataTable ExecuteDatatable(string tableName, string sql, bool closeConnection);
        int ExecuteNonQuery(string sql, CommandType commandType);
        int ExecuteNonQueryWithException(string sql);
        void DisConnect();
    }

    public static class RDBFactory
    {
        public static IRDBHelper CreateDbHelper(string connectionString, DatabaseType type)
        {
            return new SQLiteHelper(connectionString);
        }
    }

    internal class SQLiteHelper : IRDBHelper
    {
        private readonly SqliteConnection connection;

        static SQLiteHelper()
        {
            SQLitePCL.Batteries.Init();
        }

        /// <summary>The backslashes of the path become '/', which the native library takes everywhere.</summary>
        public SQLiteHelper(string connectionString)
        {
            connection = new SqliteConnection(connectionString.Replace('\\', '/') + ";Pooling=False");
        }

        /// <summary>
        /// The rows of the query in a table of that name. Every column is of type object, so that
        /// the tables of several queries merge whatever SQLite types their values have. Null on error.
        /// </summary>
        public DataTable ExecuteDatatable(string tableName, string sql, bool closeConnection)
        {
            try
            {
                using (SqliteCommand command = Command(sql))
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    DataTable table = new DataTable(tableName);
                    for (int i = 0; i < reader.FieldCount; i++)
                        table.Columns.Add(reader.GetName(i), typeof(object));
                    while (reader.Read())
                    {
                        object[] values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        table.Rows.Add(values);
                    }
                    return table;
                }
            }
            catch (Exception ex)
            {
                LogAPI.Debug(ex.Message);
                return null;
            }
            finally
            {
                if (closeConnection)
                    connection.Close();
            }
        }

        /// <summary>The rows changed, or -1 when the statements fail.</summary>
        public int ExecuteNonQuery(string sql, CommandType commandType)
        {
            try
            {
                return ExecuteNonQueryWithException(sql);
            }
            catch (Exception ex)
            {
                LogAPI.Debug(ex.Message);
                return -1;
            }
        }

        public int ExecuteNonQueryWithException(string sql)
        {
            using (SqliteCommand command = Command(sql))
                return command.ExecuteNonQuery();
        }

        public void DisConnect()
        {
            connection.Close();
        }

        private SqliteCommand Command(string sql)
        {
            if (connection.State != ConnectionState.Open)
                connection.Open();
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            return command;
        }
    }

    public static class LogAPI
    {
        private static readonly ILog log;

        static LogAPI()
        {
            BasicConfigurator.Configure();
            log = LogManager.GetLogger(typeof(LogAPI));
        }

        public static void Debug(string message)
        {
            log.Debug(message);
        }
    }
}
