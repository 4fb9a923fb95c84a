/*
 * Plain property holder for a code, server, port, credentials, database name and a full connection
 * string.
 */
namespace Data
{
    public class XMLizatorItem
    {
        public string Kod { get; set; }
        public string ServerName { get; set; }
        public string Port { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }
        public string Database { get; set; }
        public string ConnectionString { get; set; }
    }
}
