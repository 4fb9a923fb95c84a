/*
 * Checks DbConfigure.ExecProcess against the server by reading MariaDB's information_schema after
 * each step, for a table taken through create, add, modify, delete and drop, and for a database
 * created, given a new character set and dropped.
 */
namespace Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Xunit;

    [Collection("Server")]
    public class DbConfigureTests
    {
        private static string Columns(string table)
        {
            // DATABASE() restricts the lookup to the fixture's database; each column becomes name,
            // type, maximum length and nullability joined by spaces, so an int's null length
            // leaves two spaces, as in "Age int  YES".
            var dt = DataService.RetrieveData(string.Format("SELECT COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, IS_NULLABLE FROM information_schema.columns WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = '{0}' ORDER BY ORDINAL_POSITION", table));
            return string.Join(", ", dt.Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray)));
        }

        [Fact]
        public void ExecProcessCreatesAltersAndDropsATable()
        {
            var rows = new List<DbcRow>
            {
                new DbcRow { FieldName = "Name", DataType = SqlDbType.NVarChar, DataSize = 50, IsNull = DbcDataNull.NotNull },
                new DbcRow { FieldName = "Age", DataType = SqlDbType.Int },
                new DbcRow { FieldName = "Notes", DataType = SqlDbType.NVarChar, DataSize = -1 },
            };
            Assert.True(DbConfigure.ExecProcess(DbcProcessType.Create, DbcTargetType.Table, "Life", listOfRows: rows));
            Assert.Equal("Name varchar 50 NO, Age int  YES, Notes longtext 4294967295 YES", Columns("Life"));

            var added = new List<DbcRow> { new DbcRow { FieldName = "City", DataType = SqlDbType.NVarChar, DataSize = 30, IsNull = DbcDataNull.NotNull }, new DbcRow { FieldName = "Born", DataType = SqlDbType.Int } };
            // With no columnProcess given, the rows are expected to be added as new columns at the
            // end.
            Assert.True(DbConfigure.ExecProcess(DbcProcessType.Alter, DbcTargetType.Table, "Life", listOfRows: added));
            Assert.Equal("Name varchar 50 NO, Age int  YES, Notes longtext 4294967295 YES, City varchar 30 NO, Born int  YES", Columns("Life"));

            var modified = new List<DbcRow> { new DbcRow { FieldName = "Name", DataType = SqlDbType.NVarChar, DataSize = 100 }, new DbcRow { FieldName = "Age", DataType = SqlDbType.BigInt } };
            // Each column is redefined whole: Name grows to 100 and, given no IsNull, becomes
            // nullable; Age becomes bigint.
            Assert.True(DbConfigure.ExecProcess(DbcProcessType.Alter, DbcTargetType.Table, "Life", columnProcess: DbcColProcess.ModifyColumn, listOfRows: modified));
            Assert.Equal("Name varchar 100 YES, Age bigint  YES, Notes longtext 4294967295 YES, City varchar 30 NO, Born int  YES", Columns("Life"));

            var deleted = new List<DbcRow> { new DbcRow { FieldName = "Age" }, new DbcRow { FieldName = "Notes" }, new DbcRow { FieldName = "Born" } };
            // Only FieldName matters here; dropping three of the five columns leaves Name and
            // City.
            Assert.True(DbConfigure.ExecProcess(DbcProcessType.Alter, DbcTargetType.Table, "Life", columnProcess: DbcColProcess.DeleteColumn, listOfRows: deleted));
            Assert.Equal("Name varchar 100 YES, City varchar 30 NO", Columns("Life"));

            Assert.True(DbConfigure.ExecProcess(DbcProcessType.Drop, DbcTargetType.Table, "Life"));
            Assert.Equal("", Columns("Life"));
        }

        [Fact]
        public void ExecProcessCreatesAltersAndDropsADatabase()
        {
            // A fresh name per run keeps clear of a database left by an earlier run.
            var name = "datatests_shop_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var schema = string.Format("SELECT DEFAULT_CHARACTER_SET_NAME FROM information_schema.schemata WHERE SCHEMA_NAME = '{0}'", name);

            Assert.True(DbConfigure.ExecProcess(DbcProcessType.Create, DbcTargetType.Database, name));
            Assert.Single(DataService.RetrieveData(schema).Select());

            // A database alter takes the whole statement as the fourth argument.
            Assert.True(DbConfigure.ExecProcess(DbcProcessType.Alter, DbcTargetType.Database, name, "ALTER DATABASE " + name + " CHARACTER SET latin1"));
            Assert.Equal("latin1", DataService.RetrieveData(schema).Rows[0][0]);

            Assert.True(DbConfigure.ExecProcess(DbcProcessType.Drop, DbcTargetType.Database, name));
            Assert.Empty(DataService.RetrieveData(schema).Rows);
        }
    }
}
