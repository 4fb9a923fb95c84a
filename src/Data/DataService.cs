/*
 * Static helpers that run SQL Server statements and stored procedures and return the results as
 * DataTables, DataSets, row counts, booleans or error strings. Each database method opens its own
 * SqlConnection, runs one command or adapter fill on it, and closes it. The connection string is
 * either the one passed in or the shared static ConnectionString, so that property must hold a
 * usable value before any method falls back to it. Other helpers shape results: they read single
 * cells with default values, copy the public fields of a list into a table, or fetch one value
 * through RetrieveData. Failures either propagate, or in HatasizKos, sqlKos, sqlKosString and the
 * cell readers become false, a message or a default value.
 */
namespace Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;

    /// <summary>
    /// Selects a branch in DataOperation. Each branch executes the given query text as-is with
    /// ExecuteNonQuery, so the SQL itself, not this value, decides whether rows are inserted,
    /// updated or deleted.
    /// </summary>
    public enum OperationType
    {
        Insert,
        Update,
        Delete
    }

    public class DataService
    {
        public static XMLizatorItem XMLizatorItem { get; set; }
        /// <summary>
        /// Used whenever a method gets no connectionString or a null one; methods without that
        /// parameter always use it. Being static, one value is shared by every caller in the
        /// process.
        /// </summary>
        public static string ConnectionString { get; set; }

        /// <summary>
        /// Fills and returns one DataTable from a query. Fill opens and closes the still-closed
        /// connection itself, so no explicit Open is needed. If the query returns several result
        /// sets, only the first lands in this table. Server errors propagate to the caller.
        /// </summary>
        public static DataTable RetrieveData(string query, string connectionString = null)
        {
            var cnStr = connectionString == null ? ConnectionString : connectionString;
            // Appended to whichever string was chosen. The semicolon separates it from the
            // existing keywords, and the value caps in seconds how long opening the connection may
            // wait.
            cnStr += ";Connection Timeout=900";
            var dt = new DataTable();
            using (var sqlCon = new SqlConnection(cnStr))
            {
                var adap = new SqlDataAdapter(query, sqlCon);
                // This is separate from the connection timeout: it caps query execution, in
                // seconds.
                adap.SelectCommand.CommandTimeout = 9000;
                adap.Fill(dt);
            }

            return dt;
        }

        /// <summary>
        /// Runs each query in order on one connection and stores its result in the DataSet as a
        /// table named T plus the query's index, so three queries give tables T0, T1 and T2. An
        /// empty array gives an empty DataSet.
        /// </summary>
        public static DataSet RetrieveDataSet(string[] query, string connectionString = null)
        {
            var cnStr = connectionString == null ? ConnectionString : connectionString;
            // GetUpperBound(0) equals Length - 1, so upperBound + 1 in the loops below is the
            // array length.
            int upperBound = query.GetUpperBound(0);
            var sqlAdapter = new SqlDataAdapter[upperBound + 1];
            DataSet ds = new DataSet();
            using (SqlConnection cn = new SqlConnection(cnStr))
            {
                for (int i = 0; i < upperBound + 1; i++)
                {
                    sqlAdapter[i] = new SqlDataAdapter(query[i], cn);
                }

                for (int i = 0; i < upperBound + 1; i++)
                {
                    // Zero removes the execution time limit for every query.
                    sqlAdapter[i].SelectCommand.CommandTimeout = 0;
                    sqlAdapter[i].Fill(ds, "T" + i);
                }
            }

            return ds;
        }

        /// <summary>
        /// Runs a stored procedure for its side effects and discards the affected-row count. A call
        /// with only a name and parameters binds to the DataTable-returning overload below, because
        /// C# prefers the candidate that needs no default argument. This overload is reached only
        /// when a third argument, even null, is written.
        /// </summary>
        public static void ProcedureExec(string procedureName, SqlParameter[] parameters, string connectionString = null)
        {
            var cnStr = connectionString == null ? ConnectionString : connectionString;
            using (SqlConnection cn = new SqlConnection(cnStr))
            {
                SqlCommand command = new SqlCommand(procedureName, cn) { CommandType = CommandType.StoredProcedure };
                command.Parameters.AddRange(parameters);
                command.CommandTimeout = 9999999;
                command.Connection.Open();
                command.ExecuteNonQuery();
                command.Connection.Close();
            }
        }

        /// <summary>
        /// Runs a stored procedure on the shared ConnectionString and returns its first result set.
        /// Fill names result sets Table, Table1 and so on, so only the first is read back.
        /// CommandTimeout 0 lets the procedure run without a time limit.
        /// </summary>
        public static DataTable ProcedureExec(string procedureName, SqlParameter[] parameters)
        {
            DataTable dt = new DataTable();
            using (SqlConnection cn = new SqlConnection(ConnectionString))
            {
                SqlCommand command = new SqlCommand(procedureName, cn) { CommandType = CommandType.StoredProcedure };
                command.Parameters.AddRange(parameters);
                command.CommandTimeout = 0;
                SqlDataAdapter adapter = new SqlDataAdapter(command);
                DataSet ds = new DataSet();
                // Because the connection is opened before Fill, Fill leaves it open and the Close
                // below ends it; if Fill throws, the using block disposes it.
                command.Connection.Open();
                adapter.Fill(ds, "Table");
                dt = ds.Tables["Table"];
                command.Connection.Close();
            }

            return dt;
        }

        /// <summary>
        /// Runs a query with one SqlParameter on the shared ConnectionString and returns all rows.
        /// The adapter's SelectCommand is replaced by the command that carries the parameter, so
        /// the parameter value takes part in the Fill.
        /// </summary>
        public static DataTable DataSelect(string query, SqlParameter parameters)
        {
            using (SqlConnection cn = new SqlConnection(ConnectionString))
            {
                using (SqlCommandBuilder cb = new SqlCommandBuilder())
                {
                    DataTable dt = new DataTable();
                    SqlCommand command = new SqlCommand(query, cn);
                    SqlDataAdapter adapter = new SqlDataAdapter(query, cn);
                    cb.DataAdapter = adapter;
                    command.Parameters.Add(parameters);
                    adapter.SelectCommand = command;
                    command.Connection.Open();
                    adapter.Fill(dt);
                    command.Connection.Close();
                    return dt;
                }
            }
        }

        /// <summary>
        /// Works like the single-parameter overload but binds every parameter in the array. An
        /// empty array runs the query with no parameters.
        /// </summary>
        public static DataTable DataSelect(string query, SqlParameter[] parameters)
        {
            using (SqlConnection cn = new SqlConnection(ConnectionString))
            {
                using (SqlCommandBuilder cb = new SqlCommandBuilder())
                {
                    DataTable dt = new DataTable();
                    SqlCommand command = new SqlCommand(query, cn);
                    SqlDataAdapter adapter = new SqlDataAdapter(query, cn);
                    cb.DataAdapter = adapter;
                    command.Parameters.AddRange(parameters);
                    adapter.SelectCommand = command;
                    command.Connection.Open();
                    adapter.Fill(dt);
                    command.Connection.Close();
                    return dt;
                }
            }
        }

        /// <summary>
        /// Runs a statement and reports whether it touched at least one row. ExecuteNonQuery
        /// returns -1 for statements that report no count, such as DDL or anything run under SET
        /// NOCOUNT ON, so those return false even when they succeed. An UPDATE matching 3 rows
        /// returns true. Exceptions propagate.
        /// </summary>
        public static bool SqlExec(string query, string connectionString = null)
        {
            if (connectionString == null)
                connectionString = ConnectionString;
            using (SqlConnection cn = new SqlConnection(connectionString))
            {
                SqlCommand command = new SqlCommand(query, cn);
                command.Connection.Open();
                // Setting the timeout after Open still applies, because the value is read when the
                // command executes.
                command.CommandTimeout = 99999999;
                int affected = command.ExecuteNonQuery();
                command.Connection.Close();
                return affected > 0;
            }
        }

        /// <summary>
        /// Executes the query with one SqlParameter and returns ExecuteNonQuery's count, or -1 when
        /// the statement reports none. Server errors propagate. Every branch runs the same text on
        /// the same connection.
        /// </summary>
        public static int DataOperation(OperationType opType, string query, SqlParameter parameters, string connectionString = null)
        {
            if (connectionString == null)
                connectionString = ConnectionString;
            using (SqlConnection cn = new SqlConnection(connectionString))
            {
                using (SqlCommandBuilder cb = new SqlCommandBuilder())
                {
                    switch (opType)
                    {
                        case OperationType.Delete:
                            SqlCommand deleteComm = new SqlCommand(query, cn);
                            SqlDataAdapter adDelete = new SqlDataAdapter(query, cn);
                            cb.DataAdapter = adDelete;
                            deleteComm.Parameters.Add(parameters);
                            adDelete.DeleteCommand = deleteComm;
                            deleteComm.CommandTimeout = 9999999;
                            deleteComm.Connection.Open();
                            int deleteR = deleteComm.ExecuteNonQuery();
                            deleteComm.Connection.Close();
                            return deleteR;

                        case OperationType.Update:
                            SqlCommand updateComm = new SqlCommand(query, cn);
                            SqlDataAdapter adUpdate = new SqlDataAdapter(query, cn);
                            cb.DataAdapter = adUpdate;
                            updateComm.Parameters.Add(parameters);
                            adUpdate.UpdateCommand = updateComm;
                            updateComm.CommandTimeout = 9999999;
                            updateComm.Connection.Open();
                            int updateR = updateComm.ExecuteNonQuery();
                            updateComm.Connection.Close();
                            return updateR;

                        case OperationType.Insert:
                            SqlCommand insertComm = new SqlCommand(query, cn);
                            SqlDataAdapter adInsert = new SqlDataAdapter(query, cn);
                            cb.DataAdapter = adInsert;
                            insertComm.Parameters.Add(parameters);
                            insertComm.CommandTimeout = 99999999;
                            insertComm.Connection.Open();
                            int insertR = insertComm.ExecuteNonQuery();
                            // Clearing detaches the caller's SqlParameter from this command after
                            // it has run, so the same parameter object can be added to another
                            // command later.
                            insertComm.Parameters.Clear();
                            insertComm.Connection.Close();
                            return insertR;

                        default:
                            // Reached only by a value outside the three named members, such as an
                            // int cast to OperationType.
                            throw new Exception("OperationType bulunamadı");
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same branching as the single-parameter overload, for statements that carry all
        /// their values in the text.
        /// </summary>
        public static int DataOperation(OperationType opType, string query, string connectionString = null)
        {
            if (connectionString == null)
                connectionString = ConnectionString;
            using (SqlConnection cn = new SqlConnection(connectionString))
            {
                using (SqlCommandBuilder cb = new SqlCommandBuilder())
                {
                    switch (opType)
                    {
                        case OperationType.Delete:
                            SqlCommand deleteComm = new SqlCommand(query, cn);
                            SqlDataAdapter adDelete = new SqlDataAdapter(query, cn);
                            cb.DataAdapter = adDelete;
                            adDelete.DeleteCommand = deleteComm;
                            deleteComm.CommandTimeout = 9999999;
                            deleteComm.Connection.Open();
                            int deleteR = deleteComm.ExecuteNonQuery();
                            deleteComm.Connection.Close();
                            return deleteR;

                        case OperationType.Update:
                            SqlCommand updateComm = new SqlCommand(query, cn);
                            SqlDataAdapter adUpdate = new SqlDataAdapter(query, cn);
                            cb.DataAdapter = adUpdate;
                            adUpdate.UpdateCommand = updateComm;
                            updateComm.CommandTimeout = 9999999;
                            updateComm.Connection.Open();
                            int updateR = updateComm.ExecuteNonQuery();
                            updateComm.Connection.Close();
                            return updateR;

                        case OperationType.Insert:
                            SqlCommand insertComm = new SqlCommand(query, cn);
                            SqlDataAdapter adInsert = new SqlDataAdapter(query, cn);
                            cb.DataAdapter = adInsert;
                            insertComm.CommandTimeout = 99999999;
                            insertComm.Connection.Open();
                            int insertR = insertComm.ExecuteNonQuery();
                            insertComm.Parameters.Clear();
                            insertComm.Connection.Close();
                            return insertR;

                        default:
                            throw new Exception("OperationType bulunamadı");
                    }
                }
            }
        }

        /// <summary>
        /// Array-parameter version. An empty array runs the statement without parameters, and a
        /// null array makes AddRange throw before the connection is opened.
        /// </summary>
        public static int DataOperation(OperationType opType, string query, SqlParameter[] parameters, string connectionString = null)
        {
            if (connectionString == null)
                connectionString = ConnectionString;
            using (SqlConnection cn = new SqlConnection(connectionString))
            {
                using (SqlCommandBuilder cb = new SqlCommandBuilder())
                {
                    switch (opType)
                    {
                        case OperationType.Delete:
                            SqlCommand deleteComm = new SqlCommand(query, cn);
                            SqlDataAdapter adDelete = new SqlDataAdapter(query, cn);
                            cb.DataAdapter = adDelete;
                            deleteComm.Parameters.AddRange(parameters);
                            adDelete.DeleteCommand = deleteComm;
                            deleteComm.CommandTimeout = 9999999;
                            deleteComm.Connection.Open();
                            int deleteR = deleteComm.ExecuteNonQuery();
                            deleteComm.Connection.Close();
                            return deleteR;

                        case OperationType.Update:
                            SqlCommand updateComm = new SqlCommand(query, cn);
                            SqlDataAdapter adUpdate = new SqlDataAdapter(query, cn);
                            cb.DataAdapter = adUpdate;
                            updateComm.Parameters.AddRange(parameters);
                            adUpdate.UpdateCommand = updateComm;
                            updateComm.CommandTimeout = 9999999;
                            updateComm.Connection.Open();
                            int updateR = updateComm.ExecuteNonQuery();
                            updateComm.Connection.Close();
                            return updateR;

                        case OperationType.Insert:
                            SqlCommand insertComm = new SqlCommand(query, cn);
                            SqlDataAdapter adInsert = new SqlDataAdapter(query, cn);
                            cb.DataAdapter = adInsert;
                            insertComm.Parameters.Clear();
                            insertComm.Parameters.AddRange(parameters); insertComm.CommandTimeout = 99999999;
                            insertComm.Connection.Open();
                            int insertR = insertComm.ExecuteNonQuery();
                            // Releases the caller's parameters from this command so the same
                            // SqlParameter objects can be bound again in a later call.
                            insertComm.Parameters.Clear();
                            insertComm.Connection.Close();
                            return insertR;

                        default:
                            throw new Exception("OperationType bulunamadı");
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the statement runs without a SqlException, however many rows it
        /// touches, so DDL counts as success here, unlike in SqlExec. Only SqlException becomes
        /// false. A malformed ConnectionString throws from the constructor outside the try, and
        /// other exception types still propagate. DbConfigure sends its generated DDL through this
        /// method.
        /// </summary>
        public static bool HatasizKos(string sorgu)
        {
            using (SqlConnection cn = new SqlConnection(ConnectionString))
            {
                try
                {
                    SqlCommand command = new SqlCommand(sorgu, cn);
                    command.Connection.Open();
                    command.CommandTimeout = 9999999;
                    command.ExecuteNonQuery();
                    command.Connection.Close();
                    return true;
                }
                catch (SqlException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns true only when ExecuteNonQuery gives a nonzero count, which includes -1 for DDL
        /// or NOCOUNT statements; an UPDATE matching no rows gives 0 and so returns false. A failed
        /// Open or any exception while executing also returns false, so false alone cannot tell an
        /// error from zero affected rows. A one-argument call binds here rather than to the
        /// overload with the optional connection string.
        /// </summary>
        public static bool sqlKos(string sorgu)
        {
            SqlConnection connection = new SqlConnection { ConnectionString = ConnectionString };
            try
            {
                connection.Open();
            }
            catch
            {
                return false;
            }
            SqlCommand myCommand = new SqlCommand(sorgu, connection) { CommandTimeout = 0 };
            try
            {
                if (myCommand.ExecuteNonQuery() != 0)
                {
                    myCommand.Dispose();
                    connection.Close();
                    return true;
                }
            }
            catch (Exception)
            {
                connection.Close();
                return false;
            }
            // Reached when the statement affected zero rows.
            myCommand.Dispose();
            connection.Close();
            return false;
        }

        /// <summary>
        /// Same flow with a chosen connection string, where null falls back to the shared one. It
        /// is selected only when the call writes a second argument.
        /// </summary>
        public static bool sqlKos(string sorgu, string connectionString = null)
        {
            var cnStr = connectionString == null ? ConnectionString : connectionString;
            SqlConnection connection = new SqlConnection { ConnectionString = cnStr };
            try
            {
                connection.Open();
            }
            catch
            {
                return false;
            }
            SqlCommand myCommand = new SqlCommand(sorgu, connection) { CommandTimeout = 0 };
            try
            {
                if (myCommand.ExecuteNonQuery() != 0)
                {
                    myCommand.Dispose();
                    connection.Close();
                    return true;
                }
            }
            catch (Exception)
            {
                connection.Close();
                return false;
            }
            myCommand.Dispose();
            connection.Close();
            return false;
        }

        /// <summary>
        /// Mirrors sqlKos but reports failure as the exception's message and success as an empty
        /// string. A zero-row result also gives an empty string, so an empty return only means
        /// nothing threw.
        /// </summary>
        public static string sqlKosString(string sorgu)
        {
            var connection = new SqlConnection { ConnectionString = ConnectionString };
            try
            {
                connection.Open();
            }
            catch (Exception exe)
            {
                return exe.Message;
            }
            var myCommand = new SqlCommand(sorgu, connection) { CommandTimeout = 0 };
            try
            {
                if (myCommand.ExecuteNonQuery() != 0)
                {
                    myCommand.Dispose();
                    connection.Close();
                    return string.Empty;
                }
            }
            catch (Exception exe)
            {
                connection.Close();
                return exe.Message;
            }
            myCommand.Dispose();
            connection.Close();
            return string.Empty;
        }

        /// <summary>
        /// Connection-string overload of the method above; null falls back to the shared
        /// ConnectionString, and only calls that pass a second argument reach it.
        /// </summary>
        public static string sqlKosString(string sorgu, string connectionString = null)
        {
            var cnStr = connectionString == null ? ConnectionString : connectionString;
            var connection = new SqlConnection { ConnectionString = cnStr };
            try
            {
                connection.Open();
            }
            catch (Exception exe)
            {
                return exe.Message;
            }
            var myCommand = new SqlCommand(sorgu, connection) { CommandTimeout = 0 };
            try
            {
                if (myCommand.ExecuteNonQuery() != 0)
                {
                    myCommand.Dispose();
                    connection.Close();
                    return string.Empty;
                }
            }
            catch (Exception exe)
            {
                connection.Close();
                return exe.Message;
            }
            myCommand.Dispose();
            connection.Close();
            return string.Empty;
        }

        /// <summary>
        /// Reads the cell at a zero-based row index and a column name as text. Any failure returns
        /// an empty string: a null table, a row index past the end or an unknown column. DBNull
        /// also comes back empty, because its ToString is empty.
        /// </summary>
        public static string Nula(DataTable dt, int satir, string sutun)
        {
            try
            {
                return dt.Rows[satir][sutun].ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Parses the cell's text as Int32 and returns 0 on any failure. Text "42" gives 42, while
        /// DBNull, "12.5" or a missing cell all give 0, so a stored 0 cannot be told apart from a
        /// failure.
        /// </summary>
        public static int Nuln(DataTable dt, int satir, string sutun)
        {
            try
            {
                return Convert.ToInt32(dt.Rows[satir][sutun].ToString());
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static double Nuld(DataTable dt, int satir, string sutun)
        {
            try
            {
                return Convert.ToDouble(dt.Rows[satir][sutun].ToString());
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Builds a table with one column per public field of T, named after the field, and one row
        /// per list item holding those field values. Properties are not read, so a T that exposes
        /// only properties yields a table with no columns. A Nullable field gets its underlying
        /// type as the column type, because a DataColumn cannot be typed as Nullable&lt;&gt;.
        /// </summary>
        public static DataTable ListToDataTable<T>(IEnumerable<T> list)
        {
            var fields = typeof(T).GetFields();

            var dataTable = new DataTable();
            foreach (var field in fields)
            {
                dataTable.Columns.Add(new DataColumn(field.Name, Nullable.GetUnderlyingType(field.FieldType) ?? field.FieldType));
            }

            foreach (T t in list)
            {
                var values = new object[fields.Length];
                for (var i = 0; i < fields.Length; i++)
                {
                    // Values are placed by index, so each one lands in the column added for the
                    // same field.
                    values[i] = fields[i].GetValue(t);
                }

                dataTable.Rows.Add(values);
            }
            return dataTable;
        }

        /// <summary>
        /// Selects one column from a table with a WHERE filter and returns the first column of the
        /// first row as text, or an empty string when no row matches. The format indexes are
        /// reordered: VeriGetir("Orders", "Total", "Id = 7") builds " SELECT Total FROM Orders
        /// WHERE Id = 7 ". All three arguments are inserted as SQL text and run on the shared
        /// ConnectionString.
        /// </summary>
        public static string VeriGetir(string tablo, string cikanAlan, string filtre)
        {
            string sqltxt = string.Format(" SELECT {1} FROM {0} WHERE {2} ", tablo, cikanAlan, filtre);
            var dt = RetrieveData(sqltxt);
            return dt.Rows.Count != 0 ? dt.Rows[0][0].ToString() : "";
        }
    }
}
