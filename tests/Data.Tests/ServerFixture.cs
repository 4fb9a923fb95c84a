namespace Data
{
    using System;
    using System.Net;
    using Xunit;

    // Starts the SQL Server stand-in (stubs/SqlServer) on a free port, over the MariaDB that stubs/mariadb.sh started,
    // and points DataService at a fresh database of the tests' own.
    public class ServerFixture : IDisposable
    {
        public string Server { get; }
        public string Database { get; } = "datatests_" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public ServerFixture()
        {
            // Port 0 lets the system pick a free port; LocalEndpoint then gives the one actually
            // bound.
            Server = string.Format("Server=127.0.0.1,{0};User ID=sa;Password=Data2026", ((IPEndPoint)SqlServerStandIn.Start(0).LocalEndpoint).Port);
            DataService.ConnectionString = Server;
            // The database is created over a connection that names none, and only then is every
            // test pointed at it.
            DataService.HatasizKos("CREATE DATABASE " + Database);
            DataService.ConnectionString = Server + ";Database=" + Database;
        }

        public static void People(string table)
        {
            DataService.HatasizKos(string.Format("CREATE TABLE {0} (Name NVARCHAR(50), Age INT, Score DECIMAL(5,2)); INSERT INTO {0} VALUES ('Ada', 36, 9.5), ('Bob', 12, NULL)", table));
        }

        public void Dispose()
        {
            // Reconnect without naming the database before dropping it.
            DataService.ConnectionString = Server;
            DataService.HatasizKos("DROP DATABASE " + Database);
        }
    }

    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
