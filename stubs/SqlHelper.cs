// Stand-in for Microsoft's Data Access Application Block (SqlHelper) and, behind it, SQL Server,
// which this machine cannot have. The given SQL runs on the SQLite database file that the
// connection string names ("Data Source=<file>"), through Microsoft.Data.Sqlite. Columns declared
// bit come back as bool and columns declared datetime as DateTime, as SQL Server gives them.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace Microsoft.ApplicationBlocks.Data
{
    public static class SqlHelper
    {
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Only the connection's string is read, and a new SQLite connection is opened from it,
        /// whereas the real block runs the command on the connection it is given.
        /// </summary>
        public static DataSet ExecuteDataset(SqlConnection connection, CommandType commandType, string commandText)
        {
            return ExecuteDataset(connection.ConnectionString, commandType, commandText);
        }

        /// <summary>
        /// commandType is ignored and the text always runs as plain SQL, unlike the real block,
        /// which sets it on the command; a stored-procedure name cannot run here.
        /// </summary>
        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqliteConnection con = Open(connectionString))
            using (SqliteCommand cmd = CreateCommand(con, commandText, commandParameters))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                DataSet ds = new DataSet { EnforceConstraints = false };
                do
                {
                    ds.Tables.Add(ReadTable(reader));
                }
                while (reader.NextResult());
                return ds;
            }
        }

        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqliteConnection con = Open(connectionString))
            using (SqliteCommand cmd = CreateCommand(con, commandText, commandParameters))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        private static SqliteConnection Open(string connectionString)
        {
            SqliteConnection con = new SqliteConnection(connectionString);
            con.Open();
            return con;
        }

        private static SqliteCommand CreateCommand(SqliteConnection con, string commandText, SqlParameter[] commandParameters)
        {
            SqliteCommand cmd = con.CreateCommand();
            cmd.CommandText = commandText;
            foreach (SqlParameter p in commandParameters ?? new SqlParameter[0])
            {
                object value = p.Value ?? DBNull.Value;
                if (value is DateTime date)
                {
                    value = date.ToString(DateFormat, CultureInfo.InvariantCulture);
                }
                cmd.Parameters.AddWithValue(p.ParameterName, value);
            }
            return cmd;
        }

        private static DataTable ReadTable(SqliteDataReader reader)
        {
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] values = new object[reader.FieldCount];
                reader.GetValues(values);
                rows.Add(values);
            }

            DataTable dt = new DataTable();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string declared = reader.GetDataTypeName(i).ToLowerInvariant();
                Type type = typeof(string);
                if (declared == "bit")
                {
                    type = typeof(bool);
                }
                else if (declared == "datetime")
                {
                    type = typeof(DateTime);
                }
                else
                {
                    foreach (object[] row in rows)
                    {
                        if (row[i] != DBNull.Value)
                        {
                            type = row[i].GetType();
                            break;
                        }
                    }
                }
                string name = reader.GetName(i);
                // A join can repeat a column name; the later one gets a suffix.
                dt.Columns.Add(dt.Columns.Contains(name) ? name + i : name, type);
            }

            dt.BeginLoadData();
            foreach (object[] row in rows)
            {
                for (int i = 0; i < row.Length; i++)
                {
                    Type type = dt.Columns[i].DataType;
                    if (row[i] is string text && text == "" && type != typeof(string))
                    {
                        row[i] = DBNull.Value;
                    }
                    else if (row[i] != DBNull.Value && type == typeof(DateTime))
                    {
                        row[i] = DateTime.Parse(row[i].ToString(), CultureInfo.InvariantCulture);
                    }
                    else if (row[i] != DBNull.Value && type == typeof(bool))
                    {
                        row[i] = Convert.ToInt64(row[i]) != 0;
                    }
                }
                dt.LoadDataRow(row, true);
            }
            dt.EndLoadData();
            return dt;
        }
    }
}
