/*
 * Builds SQL Server DDL text for creating, altering or dropping a database or table from enum
 * values and a list of column descriptions, then runs it through DataService.HatasizKos and
 * returns that success flag. Enum member names reach the SQL through ToString, so Create, Alter,
 * Drop, Database, Table and the SqlDbType names become the statement's keywords. Without a column
 * list, only a bare CREATE or DROP statement runs, or a caller-written query for a database ALTER.
 * With a list, ExecProcess chains one fragment per column and trims the trailing separator after
 * the last one.
 */
namespace Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    /// <summary>
    /// NotNull emits NOT NULL; any other value emits NULL.
    /// </summary>
    public enum DbcDataNull
    {
        Null,
        NotNull
    }

    /// <summary>
    /// Member names are written verbatim as SQL keywords, so renaming one changes the generated
    /// statement.
    /// </summary>
    public enum DbcProcessType
    {
        Create,
        Alter,
        Drop
    }

    /// <summary>
    /// Written verbatim into the SQL after the process keyword, like DbcProcessType.
    /// </summary>
    public enum DbcTargetType
    {
        Database,
        Table
    }

    /// <summary>
    /// Chooses how the column list becomes SQL: one ADD or parenthesized definition list, one DROP
    /// COLUMN list, or one ALTER COLUMN statement per column.
    /// </summary>
    public enum DbcColProcess
    {
        AddColumn,
        ModifyColumn,
        DeleteColumn
    }

    /// <summary>
    /// Describes one column. DataSize is written only for NVarChar, where -1 becomes MAX and 0 is
    /// rejected. OtherProperties is appended verbatim after the NULL or NOT NULL clause, and a null
    /// value adds nothing.
    /// </summary>
    public struct DbcRow
    {
        public string FieldName { get; set; }
        public SqlDbType DataType { get; set; }
        public int DataSize { get; set; }
        public DbcDataNull IsNull { get; set; }
        public string OtherProperties { get; set; }
    }

    public static class DbConfigure
    {
        /// <summary>
        /// Validates the argument combination, builds one statement string and executes it,
        /// returning false when execution raises a SqlException. Example: Create, Table, name
        /// Orders, with rows Id Int NotNull and Name NVarChar 50 Null, yields "Create Table Orders
        /// (  Id Int NOT NULL  ,   Name NVarChar(50) NULL  )".
        /// </summary>
        public static bool ExecProcess(DbcProcessType process, DbcTargetType target, string name, string manuelQuery = null, DbcColProcess columnProcess = DbcColProcess.AddColumn, List<DbcRow> listOfRows = null)
        {
            string query = string.Empty;

            if (manuelQuery == null && process == DbcProcessType.Alter && target == DbcTargetType.Database)
                throw new ArgumentException(string.Format("Manuel query cannot be empty when process type = {0} and target type = {1}", process, target));
            // Rejects a columnProcess cast from an undefined int before any ALTER TABLE text is
            // built.
            if (!Enum.IsDefined(typeof(DbcColProcess), columnProcess) && process == DbcProcessType.Alter && target == DbcTargetType.Table)
                throw new ArgumentException(string.Format("ColumnProcess cannot be empty when process type = {0} and target type = {1}", process.ToString(), target.ToString()));
            if (listOfRows == null && process != DbcProcessType.Drop && target == DbcTargetType.Table)
                throw new ArgumentException(string.Format("ListOfRows cannot be empty when process type = {0} and target type = {1}", process.ToString(), target.ToString()));

            // Reached only for CREATE or DROP of a database, DROP of a table, or ALTER of a
            // database, because table create and alter without rows have already thrown. The first
            // three run as text such as "Drop Table Orders".
            if (listOfRows == null)
                return DataService.HatasizKos(process == DbcProcessType.Alter ? manuelQuery : string.Format("{0} {1} {2}", process, target, name));

            foreach (var row in listOfRows.Select((value, i) => new { i, value }))
            {
                // A size of -1 prints as MAX, as in NVarChar(MAX); any other size prints as its
                // number.
                var dataSize = row.value.DataSize == -1 ? "MAX" : row.value.DataSize.ToString();

                if (row.value.DataType == SqlDbType.NVarChar && row.value.DataSize == 0)
                    throw new ArgumentException("DataSize cannot be zero when datatype nvarchar.");

                string addCol = string.Empty;


                #region Build Statment

                if (columnProcess != DbcColProcess.ModifyColumn) // addColumn and deleteColumn
                {
                    // First Statement with Create Table Columns
                    if (row.i == 0)
                    {
                        switch (columnProcess)
                        {
                            case DbcColProcess.AddColumn:
                                // ALTER TABLE lists new columns after ADD, while CREATE TABLE
                                // opens a parenthesis that is closed after the last row.
                                addCol = process == DbcProcessType.Alter ? "ADD" : "(";
                                query = string.Format(@"{0} {1} {2} {3}", process.ToString(), target.ToString(), name, addCol);
                                if (row.value.DataType == SqlDbType.NVarChar)
                                    query += string.Format(@"  {0} {1}({2}) {3} {4} , ", row.value.FieldName, row.value.DataType, dataSize, row.value.IsNull == DbcDataNull.NotNull ? "NOT NULL" : "NULL", row.value.OtherProperties);
                                else
                                    query += string.Format(@"  {0} {1} {2} {3} , ", row.value.FieldName, row.value.DataType, row.value.IsNull == DbcDataNull.NotNull ? "NOT NULL" : "NULL", row.value.OtherProperties);
                                break;

                            case DbcColProcess.DeleteColumn:
                                // Starts a single DROP COLUMN list; later rows only append their
                                // names, giving "Alter Table T DROP COLUMN A ,  B ".
                                query = string.Format(@"{0} {1} {2} DROP COLUMN {3} , ", process.ToString(), target.ToString(), name, row.value.FieldName);
                                break;
                        }
                    }
                    // Otherwise
                    else
                    {
                        switch (columnProcess)
                        {
                            case DbcColProcess.AddColumn:
                                if (row.value.DataType == SqlDbType.NVarChar)
                                    query += string.Format(@"  {0} {1}({2}) {3} {4} , ", row.value.FieldName, row.value.DataType, dataSize, row.value.IsNull == DbcDataNull.NotNull ? "NOT NULL" : "NULL", row.value.OtherProperties);
                                else
                                    query += string.Format(@"  {0} {1} {2} {3} , ", row.value.FieldName, row.value.DataType, row.value.IsNull == DbcDataNull.NotNull ? "NOT NULL" : "NULL", row.value.OtherProperties);
                                break;

                            case DbcColProcess.DeleteColumn:
                                query += string.Format(@" {0} , ", row.value.FieldName);
                                break;
                        }
                    }

                    // With a one-row list this runs in the same iteration as the first-row branch,
                    // so the separator is still trimmed before execution.
                    if (row.i == listOfRows.Count - 1)
                    {
                        // Index Length - 2 is the comma of the trailing ", "; cutting two
                        // characters leaves the last definition ending in spaces.
                        if (query[query.Length - 2] == ',')
                            query = query.Substring(0, query.Length - 2);

                        // Only CREATE closes the list; ALTER ... ADD has no parenthesis to close.
                        if (columnProcess == DbcColProcess.AddColumn && process != DbcProcessType.Alter)
                            query += ")";
                    }
                }
                // Modify Columns
                else
                {
                    // Each row produces a whole ALTER TABLE ... ALTER COLUMN statement, since SQL
                    // Server alters one column per statement. The " ; " appended below separates
                    // consecutive statements.
                    query += string.Format("{0} {1} {2} ALTER COLUMN", process.ToString(), target.ToString(), name);
                    if (row.value.DataType == SqlDbType.NVarChar)
                        query += string.Format(" \n {0} {1} ({2}) {3} {4} ; ", row.value.FieldName, row.value.DataType, dataSize, row.value.IsNull == DbcDataNull.NotNull ? "NOT NULL" : "NULL", row.value.OtherProperties);
                    else
                        query += string.Format(" \n {0} {1} {2} {3} ; ", row.value.FieldName, row.value.DataType, row.value.IsNull == DbcDataNull.NotNull ? "NOT NULL" : "NULL", row.value.OtherProperties);

                    if (row.i == listOfRows.Count - 1)
                    {
                        // Drops the final "; " so the batch ends with the last column's
                        // definition.
                        if (query[query.Length - 2] == ';')
                            query = query.Substring(0, query.Length - 2);
                    }
                }

                #endregion
            }

            // An empty list skips the loop and passes the empty query string on.
            return DataService.HatasizKos(query);
        }
    }
}
