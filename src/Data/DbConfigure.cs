namespace Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    public enum DbcDataNull
    {
        Null,
        NotNull
    }

    public enum DbcProcessType
    {
        Create,
        Alter,
        Drop
    }

    public enum DbcTargetType
    {
        Database,
        Table
    }

    public enum DbcColProcess
    {
        AddColumn,
        ModifyColumn,
        DeleteColumn
    }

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
        public static bool ExecProcess(DbcProcessType process, DbcTargetType target, string name, string manuelQuery = null, DbcColProcess columnProcess = DbcColProcess.AddColumn, List<DbcRow> listOfRows = null)
        {
            string query = string.Empty;

            if (manuelQuery == null && process == DbcProcessType.Alter && target == DbcTargetType.Database)
                throw new ArgumentException(string.Format("Manuel query cannot be empty when process type = {0} and target type = {1}", process, target));
            if (!Enum.IsDefined(typeof(DbcColProcess), columnProcess) && process == DbcProcessType.Alter && target == DbcTargetType.Table)
                throw new ArgumentException(string.Format("ColumnProcess cannot be empty when process type = {0} and target type = {1}", process.ToString(), target.ToString()));
            if (listOfRows == null && process != DbcProcessType.Drop && target == DbcTargetType.Table)
                throw new ArgumentException(string.Format("ListOfRows cannot be empty when process type = {0} and target type = {1}", process.ToString(), target.ToString()));

            if (listOfRows == null)
                return DataService.HatasizKos(process == DbcProcessType.Alter ? manuelQuery : string.Format("{0} {1} {2}", process, target, name));

            foreach (var aa in listOfRows.Select((value, i) => new { i, value }))
            {
                var dataSize = aa.value.DataSize == -1 ? "MAX" : aa.value.DataSize.ToString();

                if (aa.value.DataType == SqlDbType.NVarChar && aa.value.DataSize == 0)
                    throw new ArgumentException("DataSize cannot be zero when datatype nvarchar.");

                string addCol = string.Empty;


                #region Build Statment

                if (columnProcess != DbcColProcess.ModifyColumn) // addColumn and deleteColumn
                {
                    // First Statement with Create Table Columns
                    if (aa.i == 0)
                    {
                        switch (columnProcess)
                        {
                            case DbcColProcess.AddColumn:
                                addCol = process == DbcProcessType.Alter ? "ADD" : "(";
                                query = string.Format(@"{0} {1} {2} {3}", process.ToString(), target.ToString(), name, addCol);
                                if (aa.value.DataType == SqlDbType.NVarChar)
                                    query += string.Format(@"  {0} {1}({2}) {3} {4} , ", aa.value.FieldName, aa.value.DataType, dataSize, aa.value.IsNull == DbcDataNull.NotNull ? "NOT NULL" : "NULL", aa.value.OtherProperties);
                                else
                                    query += string.Format(@"  {0} {1} {2} {3} , ", aa.value.FieldName, aa.value.DataType, aa.value.IsNull == DbcDataNull.NotNull ? "NOT NULL" : "NULL", aa.value.OtherProperties);
                                break;

                            case DbcColProcess.DeleteColumn:
                                query = string.Format(@"{0} {1} {2} DROP COLUMN {3} , ", process.ToString(), target.ToString(), name, aa.value.FieldName);
                                break;
                        }
                    }
                    // Otherwise
                    else
                    {
                        switch (columnProcess)
                        {
                            case DbcColProcess.AddColumn:
                                if (aa.value.DataType == SqlDbType.NVarChar)
                                    query += string.Format(@"  {0} {1}({2}) {3} {4} , ", aa.value.FieldName, aa.value.DataType, dataSize, aa.value.IsNull == DbcDataNull.NotNull ? "NOT NULL" : "NULL", aa.value.OtherProperties);
                                else
                                    query += string.Format(@"  {0} {1} {2} {3} , ", aa.value.FieldName, aa.value.DataType, aa.value.IsNull == DbcDataNull.NotNull ? "NOT NULL" : "NULL", aa.value.OtherProperties);
                                break;

                            case DbcColProcess.DeleteColumn:
                                query += string.Format(@" {0} , ", aa.value.FieldName);
                                break;
                        }
                    }

                    if (aa.i == listOfRows.Count - 1)
                    {
                        if (query[query.Length - 2] == ',')
                            query = query.Substring(0, query.Length - 2);

                        if (columnProcess == DbcColProcess.AddColumn && process != DbcProcessType.Alter)
                            query += ")";
                    }
                }
                // Modify Columns
                else
                {
                    query += string.Format("{0} {1} {2} ALTER COLUMN", process.ToString(), target.ToString(), name);
                    if (aa.value.DataType == SqlDbType.NVarChar)
                        query += string.Format(" \n {0} {1} ({2}) {3} {4} ; ", aa.value.FieldName, aa.value.DataType, dataSize, aa.value.IsNull == DbcDataNull.NotNull ? "NOT NULL" : "NULL", aa.value.OtherProperties);
                    else
                        query += string.Format(" \n {0} {1} {2} {3} ; ", aa.value.FieldName, aa.value.DataType, aa.value.IsNull == DbcDataNull.NotNull ? "NOT NULL" : "NULL", aa.value.OtherProperties);

                    if (aa.i == listOfRows.Count - 1)
                    {
                        if (query[query.Length - 2] == ';')
                            query = query.Substring(0, query.Length - 2);
                    }
                }

                #endregion
            }

            return DataService.HatasizKos(query);
        }
    }
}
