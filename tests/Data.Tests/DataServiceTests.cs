namespace Data
{
    using System;
    using System.Data.SqlClient;
    using Xunit;

    /// <summary>
    /// Shares one ServerFixture with DbConfigureTests; xUnit runs a collection's tests one at a
    /// time, which several tests here need because they swap the static
    /// DataService.ConnectionString.
    /// </summary>
    [Collection("Server")]
    public class DataServiceTests
    {
        private readonly ServerFixture server;

        public DataServiceTests(ServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void RetrieveDataReturnsTypedRows()
        {
            ServerFixture.People("Retrieved");

            // Ordering by age puts Ada first with 9.5, and Bob's null score arrives as DBNull.
            var dt = DataService.RetrieveData("SELECT Name, Age, Score FROM Retrieved ORDER BY Age DESC");
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("Ada", dt.Rows[0]["Name"]);
            Assert.Equal(typeof(int), dt.Columns["Age"].DataType);
            Assert.Equal(9.5m, dt.Rows[0]["Score"]);
            Assert.Equal(DBNull.Value, dt.Rows[1]["Score"]);

            var other = DataService.RetrieveData("SELECT DATABASE() AS Db", server.Server + ";Database=mysql");
            Assert.Equal("mysql", other.Rows[0]["Db"]);
        }

        [Fact]
        public void RetrieveDataSetNamesATablePerQuery()
        {
            ServerFixture.People("DataSets");

            var ds = DataService.RetrieveDataSet(new[] { "SELECT Name FROM DataSets", "SELECT COUNT(*) AS N FROM DataSets WHERE Age > 20" });
            Assert.Equal(2, ds.Tables["T0"].Rows.Count);
            // COUNT(*) comes back as long because MariaDB returns a 64-bit integer; only Ada is
            // over 20.
            Assert.Equal(1L, ds.Tables["T1"].Rows[0]["N"]);
        }

        [Fact]
        public void ProcedureExecReturnsRowsAndChangesTables()
        {
            ServerFixture.People("Procedures");
            DataService.HatasizKos("CREATE PROCEDURE GetAdults(IN minAge INT) SELECT Name FROM Procedures WHERE Age >= minAge");
            DataService.HatasizKos("CREATE PROCEDURE AddPerson(IN name NVARCHAR(50), IN age INT) INSERT INTO Procedures (Name, Age) VALUES (name, age)");

            var adults = DataService.ProcedureExec("dbo.GetAdults", new[] { new SqlParameter("@minAge", 18) });
            Assert.Equal("Ada", Assert.Single(adults.Select())["Name"]);

            DataService.ProcedureExec("AddPerson", new[] { new SqlParameter("@name", "Cem"), new SqlParameter("@age", 40) }, DataService.ConnectionString);
            // VeriGetir returns the value as text, hence "40".
            Assert.Equal("40", DataService.VeriGetir("Procedures", "Age", "Name = 'Cem'"));
        }

        [Fact]
        public void DataSelectBindsOneOrSeveralParameters()
        {
            ServerFixture.People("Selected");

            var one = DataService.DataSelect("SELECT Name FROM Selected WHERE Age < @age", new SqlParameter("@age", 20));
            Assert.Equal("Bob", Assert.Single(one.Select())["Name"]);

            var several = DataService.DataSelect("SELECT Name FROM Selected WHERE Age > @min AND Name = @name", new[] { new SqlParameter("@min", 20), new SqlParameter("@name", "Ada") });
            Assert.Equal("Ada", Assert.Single(several.Select())["Name"]);
        }

        [Fact]
        public void SqlExecIsTrueOnlyWhenRowsChange()
        {
            ServerFixture.People("Executed");

            // Both rows change, so true; the next two change nothing, one by matching no row and
            // one by being DDL.
            Assert.True(DataService.SqlExec("UPDATE Executed SET Age = Age + 1"));
            Assert.False(DataService.SqlExec("UPDATE Executed SET Age = 0 WHERE Name = 'Nobody'"));
            Assert.False(DataService.SqlExec("CREATE TABLE ExecutedToo (Id INT)"));
        }

        [Fact]
        public void DataOperationReturnsTheRowCount()
        {
            ServerFixture.People("Operated");

            // Inserting Cem gives 1; Age > 30 then matches Ada and Cem, 2; deleting Bob gives 1;
            // the last delete removes the remaining 2, and VeriGetir on the empty table returns
            // "".
            Assert.Equal(1, DataService.DataOperation(OperationType.Insert, "INSERT INTO Operated (Name, Age) VALUES (@name, @age)", new[] { new SqlParameter("@name", "Cem"), new SqlParameter("@age", 40) }));
            Assert.Equal(2, DataService.DataOperation(OperationType.Update, "UPDATE Operated SET Age = Age + 1 WHERE Age > @age", new SqlParameter("@age", 30)));
            Assert.Equal(1, DataService.DataOperation(OperationType.Delete, "DELETE FROM Operated WHERE Name = @name", new SqlParameter("@name", "Bob")));
            Assert.Equal(2, DataService.DataOperation(OperationType.Delete, "DELETE FROM Operated"));
            Assert.Equal("", DataService.VeriGetir("Operated", "Name", "1 = 1"));
        }

        [Fact]
        public void HatasizKosAndSqlKosTellSuccessFromError()
        {
            ServerFixture.People("Run");

            Assert.True(DataService.HatasizKos("ALTER TABLE Run ADD Town NVARCHAR(20)"));
            // A missing table gives false rather than an exception.
            Assert.False(DataService.HatasizKos("ALTER TABLE Nowhere ADD Town INT"));
            Assert.True(DataService.sqlKos("DELETE FROM Run WHERE Age < 20"));
            Assert.False(DataService.sqlKos("DELETE FROM Nowhere"));

            // With a one-connection pool and a two-second connect timeout, a call that kept its
            // connection from the pool would make the following calls on the same string fail, so
            // the final true shows none did.
            var onePool = DataService.ConnectionString + ";Max Pool Size=1;Connect Timeout=2";
            var previous = DataService.ConnectionString;
            DataService.ConnectionString = onePool;
            var noneDeleted = DataService.sqlKos("DELETE FROM Run WHERE Age > 99");
            // Restored before asserting, so a failed assertion cannot leave the shared string
            // changed for the rest of the collection.
            DataService.ConnectionString = previous;
            Assert.False(noneDeleted);
            Assert.False(DataService.sqlKos("DELETE FROM Run WHERE Age > 99", onePool));
            Assert.True(DataService.sqlKos("DELETE FROM Run WHERE Age > 30", onePool));
        }

        [Fact]
        public void SqlKosStringReturnsTheServerError()
        {
            ServerFixture.People("Messages");

            // An empty string means success even when no row changes, unlike sqlKos.
            Assert.Equal("", DataService.sqlKosString("UPDATE Messages SET Age = 1"));
            Assert.Contains("Nowhere", DataService.sqlKosString("UPDATE Nowhere SET Age = 1"));

            var onePool = DataService.ConnectionString + ";Max Pool Size=1;Connect Timeout=2";
            var previous = DataService.ConnectionString;
            DataService.ConnectionString = onePool;
            var unchanged = DataService.sqlKosString("UPDATE Messages SET Age = 2 WHERE Age > 99");
            DataService.ConnectionString = server.Server + ";Password=wrong";
            var refused = DataService.sqlKosString("UPDATE Messages SET Age = 2");
            DataService.ConnectionString = previous;
            Assert.Equal("", unchanged);
            Assert.NotEqual("", refused);
            Assert.Equal("", DataService.sqlKosString("UPDATE Messages SET Age = 2 WHERE Age > 99", onePool));
            Assert.Equal("", DataService.sqlKosString("UPDATE Messages SET Age = 2", onePool));
            Assert.NotEqual("", DataService.sqlKosString("UPDATE Messages SET Age = 2", server.Server + ";Password=wrong"));
        }

        [Fact]
        public void VeriGetirReturnsTheFirstValueOrEmpty()
        {
            ServerFixture.People("Found");

            Assert.Equal("Ada", DataService.VeriGetir("Found", "Name", "Age = 36"));
            Assert.Equal("", DataService.VeriGetir("Found", "Name", "Age = 99"));
        }
    }
}
