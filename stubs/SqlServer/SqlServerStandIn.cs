// Stand-in for SQL Server, for tests and tries only: a TDS listener that the real System.Data.SqlClient
// connects to. It hands every statement to MariaDB through MySqlConnector, so all results, counts and
// errors are MariaDB's. Only what the library's calls use is spoken: PRELOGIN without TLS, LOGIN7,
// SQLBatch and RPC (sp_executesql and named procedures), answered with COLMETADATA, ROW, DONE and ERROR.
namespace Data
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using MySqlConnector;

    public static class SqlServerStandIn
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public static void Main(string[] args)
        {
            var listener = Start(args.Length > 0 ? int.Parse(args[0]) : 1433);
            Console.WriteLine("SQL Server stand-in listening on " + listener.LocalEndpoint);
            Thread.Sleep(Timeout.Infinite);
        }

        public static TcpListener Start(int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client));
                }
            });
            return listener;
        }

        static void Serve(TcpClient client)
        {
            MySqlConnection db = null;
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        var type = Receive(stream, out var request);
                        var w = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                        if (type == 0x12)
                            w.Write(new byte[] { 0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF, 15, 0, 0, 0, 0, 0, 0x02 });
                        else if (type == 0x10)
                            db = Login(w, request);
                        else
                            Execute(w, db, request, type == 0x03);
                        Send(stream, ((MemoryStream)w.BaseStream).ToArray());
                    }
                }
                catch (IOException)
                {
                }
                finally
                {
                    db?.Dispose();
                }
            }
        }

        static int Receive(NetworkStream stream, out byte[] request)
        {
            var body = new MemoryStream();
            var header = new byte[8];
            do
            {
                stream.ReadExactly(header);
                var data = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(data);
                body.Write(data);
            }
            while ((header[1] & 0x01) == 0);
            request = body.ToArray();
            return header[0];
        }

        static void Send(NetworkStream stream, byte[] response)
        {
            byte packetId = 1;
            for (var at = 0; at == 0 || at < response.Length; at += 4088)
            {
                var size = Math.Min(4088, response.Length - at);
                var last = at + size >= response.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, packetId++, 0 });
                stream.Write(response, at, size);
            }
        }

        static MySqlConnection Login(BinaryWriter w, byte[] login)
        {
            string Field(int at) => Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, at), BitConverter.ToUInt16(login, at + 2) * 2);
            var from = BitConverter.ToUInt16(login, 44);
            for (var i = from; i < from + BitConverter.ToUInt16(login, 46) * 2; i++)
            {
                var b = login[i] ^ 0xA5;
                login[i] = (byte)((b << 4 | b >> 4) & 0xFF);
            }

            var db = new MySqlConnection(new MySqlConnectionStringBuilder { Server = "127.0.0.1", UserID = Field(40), Password = Field(44), Database = Field(68), AllowUserVariables = true }.ConnectionString);
            try
            {
                db.Open();
            }
            catch (MySqlException ex)
            {
                Error(w, 18456, 14, ex.Message);
                return null;
            }

            w.Write(new byte[] { 0xE3, 0x08, 0x00, 0x07, 0x05 });
            w.Write(Collation);
            w.Write((byte)0);
            var name = "SQL Server stand-in";
            w.Write((byte)0xAD);
            w.Write((ushort)(10 + name.Length * 2));
            w.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 });
            w.Write((byte)name.Length);
            w.Write(Encoding.Unicode.GetBytes(name));
            w.Write(new byte[] { 15, 0, 0, 0 });
            Done(w, 0, 0, 0);
            return db;
        }

        static void Execute(BinaryWriter w, MySqlConnection db, byte[] request, bool rpc)
        {
            var r = new BinaryReader(new MemoryStream(request), Encoding.Unicode);
            r.BaseStream.Position = r.ReadInt32();
            var args = new List<KeyValuePair<string, object>>();
            try
            {
                if (!rpc)
                {
                    Run(w, db, Encoding.Unicode.GetString(r.ReadBytes(request.Length)), args);
                    return;
                }

                var nameLength = r.ReadUInt16();
                var procedure = nameLength == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
                r.ReadBytes(nameLength == 0xFFFF ? 4 : 2);
                while (r.BaseStream.Position < request.Length)
                {
                    var name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                    r.ReadByte();
                    args.Add(new KeyValuePair<string, object>(name, ReadValue(r)));
                }

                if (procedure == null)
                    Run(w, db, (string)args[0].Value, args.Skip(2).ToList());
                else
                    Run(w, db, string.Format("CALL {0}({1})", procedure.Split('.').Last(), string.Join(", ", args.Select(a => a.Key))), args);
            }
            catch (Exception ex) when (ex is MySqlException || ex is NotSupportedException)
            {
                Error(w, ex is MySqlException my ? my.Number : 50000, 16, ex.Message);
            }
        }

        static object ReadValue(BinaryReader r)
        {
            var type = r.ReadByte();
            switch (type)
            {
                case 0x26:
                case 0x68:
                case 0x6D:
                case 0x6F:
                    r.ReadByte();
                    var b = r.ReadBytes(r.ReadByte());
                    if (b.Length == 0)
                        return DBNull.Value;
                    if (type == 0x68)
                        return b[0] != 0;
                    if (type == 0x6D)
                        return b.Length == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b);
                    if (type == 0x6F)
                        return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b)).AddTicks((long)Math.Round(BitConverter.ToUInt32(b, 4) * (TimeSpan.TicksPerSecond / 300.0)));
                    return b.Length switch { 1 => b[0], 2 => BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => BitConverter.ToInt64(b) };
                case 0x6C:
                case 0x6A:
                    r.ReadBytes(2);
                    var scale = r.ReadByte();
                    var length = r.ReadByte();
                    if (length == 0)
                        return DBNull.Value;
                    var positive = r.ReadByte() == 1;
                    var magnitude = new byte[16];
                    r.ReadBytes(length - 1).CopyTo(magnitude, 0);
                    return new decimal(BitConverter.ToInt32(magnitude, 0), BitConverter.ToInt32(magnitude, 4), BitConverter.ToInt32(magnitude, 8), !positive, scale);
                case 0xE7:
                case 0xEF:
                case 0xA5:
                case 0x63:
                    var max = type == 0x63 ? r.ReadInt32() : r.ReadUInt16();
                    if (type != 0xA5)
                        r.ReadBytes(5);
                    var data = type == 0x63 ? r.ReadBytes(r.ReadInt32()) : max != 0xFFFF ? ReadShort(r) : ReadPlp(r);
                    if (data == null)
                        return DBNull.Value;
                    return type == 0xA5 ? data : (object)Encoding.Unicode.GetString(data);
                default:
                    // Parameter types not handled above are refused and reported as error 50000,
                    // where SQL Server would accept them.
                    throw new NotSupportedException(string.Format("The SQL Server stand-in does not take parameters of TDS type 0x{0:X2}.", type));
            }
        }

        static byte[] ReadShort(BinaryReader r)
        {
            var length = r.ReadUInt16();
            return length == 0xFFFF ? null : r.ReadBytes(length);
        }

        static byte[] ReadPlp(BinaryReader r)
        {
            if (r.ReadUInt64() == ulong.MaxValue)
                return null;
            var data = new MemoryStream();
            for (int chunk; (chunk = r.ReadInt32()) != 0;)
                data.Write(r.ReadBytes(chunk));
            return data.ToArray();
        }

        static void Run(BinaryWriter w, MySqlConnection db, string sql, List<KeyValuePair<string, object>> args)
        {
            // Only these four T-SQL forms are rewritten and everything else goes to MariaDB as
            // written, so T-SQL that MariaDB rejects, such as TOP or names in square brackets,
            // fails here although SQL Server runs it.
            sql = Regex.Replace(sql, @"NVarChar\s*\(MAX\)", "LONGTEXT", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bALTER COLUMN\b", "MODIFY COLUMN", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"^(\s*ALTER\s+TABLE\s+\w+\s+ADD\s+)([^(].*,.*)$", "$1($2)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            sql = Regex.Replace(sql, @"\bDROP COLUMN\s+\w+(\s*,\s*\w+)+\s*$", m => Regex.Replace(m.Value, @"\s*,\s*", ", DROP COLUMN "), RegexOptions.IgnoreCase);
            using (var command = new MySqlCommand(sql, db))
            {
                foreach (var a in args)
                    command.Parameters.AddWithValue(a.Key, a.Value);
                using (var reader = command.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount == 0)
                            continue;
                        var schema = reader.GetColumnSchema();
                        var infos = new byte[reader.FieldCount][];
                        w.Write((byte)0x81);
                        w.Write((ushort)infos.Length);
                        for (var i = 0; i < infos.Length; i++)
                        {
                            infos[i] = TypeInfo(reader.GetFieldType(i), schema[i].NumericScale ?? 0);
                            w.Write(0);
                            w.Write((ushort)0x0009);
                            w.Write(infos[i]);
                            w.Write((byte)reader.GetName(i).Length);
                            w.Write(Encoding.Unicode.GetBytes(reader.GetName(i)));
                        }

                        var rows = 0;
                        while (reader.Read())
                        {
                            w.Write((byte)0xD1);
                            for (var i = 0; i < infos.Length; i++)
                                WriteValue(w, infos[i], reader.GetValue(i));
                            rows++;
                        }

                        Done(w, 0x11, 0xC1, rows);
                    }
                    while (reader.NextResult());

                    var counted = Regex.IsMatch(sql, @"^\s*(INSERT|UPDATE|DELETE)\b", RegexOptions.IgnoreCase);
                    Done(w, counted ? 0x10 : 0, 0, counted ? reader.RecordsAffected : 0);
                }
            }
        }

        static byte[] TypeInfo(Type type, int scale)
        {
            if (type == typeof(int))
                return new byte[] { 0x26, 4 };
            // Every integer type except int is sent as a 64-bit integer, so readers get long where
            // SQL Server would give the column's declared type, such as short for smallint.
            if (type == typeof(long) || type == typeof(short) || type == typeof(sbyte) || type == typeof(byte) || type == typeof(uint) || type == typeof(ushort) || type == typeof(ulong))
                return new byte[] { 0x26, 8 };
            if (type == typeof(bool))
                return new byte[] { 0x68, 1 };
            if (type == typeof(float) || type == typeof(double))
                return new byte[] { 0x6D, 8 };
            if (type == typeof(decimal))
                return new byte[] { 0x6A, 17, 38, (byte)scale };
            if (type == typeof(DateTime))
                return new byte[] { 0x6F, 8 };
            if (type == typeof(byte[]))
                return new byte[] { 0xA5, 0xFF, 0xFF };
            // Any type not matched above, such as a time or guid value, goes out as unbounded
            // text, where SQL Server would send it in its own type.
            return new byte[] { 0xE7, 0xFF, 0xFF }.Concat(Collation).ToArray();
        }

        static void WriteValue(BinaryWriter w, byte[] info, object value)
        {
            if (value == DBNull.Value)
            {
                if (info[1] == 0xFF)
                    w.Write(ulong.MaxValue);
                else
                    w.Write((byte)0);
                return;
            }

            if (info[1] == 0xFF)
            {
                var data = value as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                w.Write((ulong)data.Length);
                if (data.Length > 0)
                {
                    w.Write(data.Length);
                    w.Write(data);
                }

                w.Write(0);
                return;
            }

            w.Write(info[1]);
            if (info[0] == 0x26 && info[1] == 4)
                w.Write((int)value);
            else if (info[0] == 0x26)
                w.Write(Convert.ToInt64(value));
            else if (info[0] == 0x68)
                w.Write((bool)value);
            else if (info[0] == 0x6D)
                w.Write(Convert.ToDouble(value));
            else if (info[0] == 0x6F)
            {
                var date = (DateTime)value;
                w.Write((date.Date - new DateTime(1900, 1, 1)).Days);
                w.Write((uint)Math.Round(date.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
            }
            else
            {
                var number = (decimal)value;
                var bits = decimal.GetBits(decimal.Truncate(Math.Abs(number) * (decimal)Math.Pow(10, info[3])));
                w.Write((byte)(number < 0 ? 0 : 1));
                w.Write(bits[0]);
                w.Write(bits[1]);
                w.Write(bits[2]);
                w.Write(0);
            }
        }

        static void Error(BinaryWriter w, int number, byte severity, string message)
        {
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + 1 + 4));
            w.Write(number);
            w.Write((byte)1);
            w.Write(severity);
            w.Write((ushort)message.Length);
            w.Write(Encoding.Unicode.GetBytes(message));
            w.Write((byte)0);
            w.Write((byte)0);
            w.Write(1);
            Done(w, 0x02, 0, 0);
        }

        static void Done(BinaryWriter w, int status, int command, long count)
        {
            w.Write((byte)0xFD);
            w.Write((ushort)status);
            w.Write((ushort)command);
            w.Write(count);
        }
    }
}
