/*
 * Tests the helpers that need no server: cell readers, list-to-table conversion and the argument
 * checks ExecProcess makes before any SQL is sent.
 */
namespace Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Xunit;

    public class OfflineTests
    {
        /// <summary>
        /// Public fields, not properties, which ListToDataTable is expected to turn into the
        /// columns Name and Age.
        /// </summary>
        public class Person
        {
            public string Name;
            public int? Age;
        }

        [Fact]
        public void CellReadsFallBackWhenMissingOrNotANumber()
        {
            var dt = new DataTable();
            dt.Columns.Add("Name");
            dt.Columns.Add("Score");
            dt.Rows.Add("Ada", "2.5");
            dt.Rows.Add("Bob", "7");

            Assert.Equal("Ada", DataService.Nula(dt, 0, "Name"));
            Assert.Equal(7, DataService.Nuln(dt, 1, "Score"));
            Assert.Equal(2.5, DataService.Nuld(dt, 0, "Score"));
            // Nuln parses "7" to 7 and Nuld parses "2.5"; a missing row or column gives "" from
            // Nula, and text that is not a number, or a missing row or column, gives 0 from Nuln
            // and Nuld.
            Assert.Equal("", DataService.Nula(dt, 5, "Name"));
            Assert.Equal("", DataService.Nula(dt, 0, "Missing"));
            Assert.Equal(0, DataService.Nuln(dt, 0, "Name"));
            Assert.Equal(0, DataService.Nuln(dt, 5, "Score"));
            Assert.Equal(0, DataService.Nuld(dt, 1, "Name"));
            Assert.Equal(0, DataService.Nuld(dt, 0, "Missing"));
        }

        [Fact]
        public void ListToDataTableMakesAColumnPerFieldAndARowPerItem()
        {
            var dt = DataService.ListToDataTable(new List<Person> { new Person { Name = "Ada", Age = 36 }, new Person { Name = "Bob" } });

            Assert.Equal(new[] { "Name", "Age" }, new[] { dt.Columns[0].ColumnName, dt.Columns[1].ColumnName });
            Assert.Equal(typeof(string), dt.Columns["Name"].DataType);
            Assert.Equal(typeof(int), dt.Columns["Age"].DataType);
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal(36, dt.Rows[0]["Age"]);
            // Age is int? yet its column is expected as int, with Bob's missing age stored as
            // DBNull.
            Assert.Equal(DBNull.Value, dt.Rows[1]["Age"]);
        }

        [Fact]
        public void ExecProcessRejectsMissingArgumentsBeforeAnySql()
        {
            var rows = new List<DbcRow> { new DbcRow { FieldName = "Name", DataType = SqlDbType.NVarChar } };

            Assert.Throws<ArgumentException>(() => DbConfigure.ExecProcess(DbcProcessType.Alter, DbcTargetType.Database, "Shop"));
            // The value 9 cast to DbcColProcess is expected to be rejected as an argument error.
            Assert.Throws<ArgumentException>(() => DbConfigure.ExecProcess(DbcProcessType.Alter, DbcTargetType.Table, "People", columnProcess: (DbcColProcess)9, listOfRows: rows));
            Assert.Throws<ArgumentException>(() => DbConfigure.ExecProcess(DbcProcessType.Create, DbcTargetType.Table, "People"));
            // Unlike the NVarChar rows that other tests create successfully, this one has no
            // DataSize, and the call is expected to throw.
            Assert.Throws<ArgumentException>(() => DbConfigure.ExecProcess(DbcProcessType.Create, DbcTargetType.Table, "People", listOfRows: rows));
        }
    }
}
