/*
 * Creates a People table through DbConfigure, inserts Ada and Bob with parameterised statements,
 * prints every row and the name found for Age > 18, then drops the table, all over the connection
 * string given as the first argument.
 */
namespace Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;

    public static class Program
    {
        public static void Main(string[] args)
        {
            // Set first, since none of the later calls passes a connection string of its own; with
            // no argument, args[0] throws IndexOutOfRangeException.
            DataService.ConnectionString = args[0];

            DbConfigure.ExecProcess(DbcProcessType.Create, DbcTargetType.Table, "People", listOfRows: new List<DbcRow>
            {
                new DbcRow { FieldName = "Name", DataType = SqlDbType.NVarChar, DataSize = 50, IsNull = DbcDataNull.NotNull },
                new DbcRow { FieldName = "Age", DataType = SqlDbType.Int },
            });

            DataService.DataOperation(OperationType.Insert, "INSERT INTO People (Name, Age) VALUES (@name, @age)", new[] { new SqlParameter("@name", "Ada"), new SqlParameter("@age", 36) });
            DataService.DataOperation(OperationType.Insert, "INSERT INTO People (Name, Age) VALUES (@name, @age)", new[] { new SqlParameter("@name", "Bob"), new SqlParameter("@age", 12) });

            foreach (DataRow row in DataService.RetrieveData("SELECT Name, Age FROM People").Rows)
                Console.WriteLine("{0}, {1}", row["Name"], row["Age"]);
            // Only Ada (36) passes Age > 18, so this prints "Older than 18: Ada".
            Console.WriteLine("Older than 18: " + DataService.VeriGetir("People", "Name", "Age > 18"));

            DbConfigure.ExecProcess(DbcProcessType.Drop, DbcTargetType.Table, "People");
        }
    }
}
