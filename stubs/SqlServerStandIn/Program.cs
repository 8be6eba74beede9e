// SQL Server stand-in, not SQL Server: SQL Server can't run on these machines, so this small TDS server
// on 127.0.0.1 speaks as much of the protocol as System.Data.SqlClient needs for ZenvaDor.Persistence
// (PRELOGIN without TLS, LOGIN7, SQL_BATCH, TRANSACTION_MANAGER) and runs every batch on SQLite.
// Sign-in is not rebuilt: any login is accepted.
// Start: dotnet run --project stubs/SqlServerStandIn -- <port> <schema.sql>
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public static class StandIn
    {
        /// <summary>
        /// T-SQL lets DELETE leave out FROM; SQLite does not
        /// </summary>
        private static readonly Regex deletewithoutfrom = new Regex(@"^\s*DELETE\s+(?!FROM\s)", RegexOptions.IgnoreCase);
        /// <summary>
        /// What SqlTaskPerformer.RunInsert appends to its INSERT, with no separator
        /// </summary>
        private static readonly Regex scopeidentity = new Regex(@"\s*SELECT\s+SCOPE_IDENTITY\(\)\s*$", RegexOptions.IgnoreCase);
        /// <summary>
        /// Keeps the shared in-memory database alive while the stand-in runs
        /// </summary>
        private static SqliteConnection keeper = null;

        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args[1]);
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Creates the database from the schema script and serves clients on background threads
        /// </summary>
        public static void Start(int port, string schemaFile)
        {
            // Each port gets its own named in-memory database, shared by all its client
            // connections and gone when the process ends, unlike SQL Server, which keeps its
            // databases stored.
            string database = "Data Source=standin" + port + ";Mode=Memory;Cache=Shared";
            keeper = new SqliteConnection(database);
            keeper.Open();
            using (SqliteCommand schema = keeper.CreateCommand())
            {
                schema.CommandText = File.ReadAllText(schemaFile);
                schema.ExecuteNonQuery();
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client, database)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Answers one client's messages on a SQLite connection of its own until it disconnects
        /// </summary>
        private static void Serve(TcpClient client, string database)
        {
            using (client)
            using (SqliteConnection db = new SqliteConnection(database))
            {
                db.Open();
                NetworkStream stream = client.GetStream();
                long transaction = 0;
                try
                {
                    while (true)
                    {
                        byte type;
                        byte[] message = ReadMessage(stream, out type);
                        Reply reply = new Reply();
                        // Any other message type, such as an RPC request, gets an empty reply and
                        // nothing runs, whereas SQL Server executes it.
                        if (type == 0x12) reply.PreLogin();
                        else if (type == 0x10) reply.LoginAck();
                        else if (type == 0x01 || type == 0x0E)
                        {
                            // Both start with ALL_HEADERS, whose first four bytes are its total length
                            int headers = BitConverter.ToInt32(message, 0);
                            if (type == 0x01) RunBatch(db, Encoding.Unicode.GetString(message, headers, message.Length - headers), reply);
                            else RunTransactionRequest(db, BitConverter.ToUInt16(message, headers), ref transaction, reply);
                        }
                        Send(stream, reply.ToArray());
                    }
                }
                catch (IOException) { }
            }
        }

        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                stream.ReadExactly(header);
                byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(payload);
                message.Write(payload);
            } while ((header[1] & 0x01) == 0);
            type = header[0];
            return message.ToArray();
        }

        /// <summary>
        /// Writes a reply as tabular result packets of at most 4096 bytes
        /// </summary>
        private static void Send(Stream stream, byte[] payload)
        {
            int offset = 0;
            byte packetid = 1;
            do
            {
                int size = Math.Min(4096 - 8, payload.Length - offset);
                bool last = offset + size == payload.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, packetid++, 0 });
                stream.Write(payload, offset, size);
                offset += size;
            } while (offset < payload.Length);
        }

        private static void RunBatch(SqliteConnection db, string sql, Reply reply)
        {
            sql = deletewithoutfrom.Replace(sql, "DELETE FROM ");
            Match identity = scopeidentity.Match(sql);
            if (identity.Success) sql = sql.Substring(0, identity.Index);
            try
            {
                using (SqliteCommand command = db.CreateCommand())
                {
                    command.CommandText = sql;
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount == 0) continue;
                            char[] types = new char[reader.FieldCount];
                            for (int i = 0; i < types.Length; i++)
                                types[i] = TypeOf(reader.GetDataTypeName(i));
                            reply.ColumnMetadata(types, i => reader.GetName(i));
                            long rows = 0;
                            for (; reader.Read(); rows++)
                                reply.Row(types, i => reader.GetValue(i));
                            reply.Done(0x11, rows);
                        } while (reader.NextResult());
                        reply.Done(identity.Success ? 0x11 : 0x10, Math.Max(reader.RecordsAffected, 0));
                    }
                }
                if (identity.Success)
                {
                    // SQL Server types SCOPE_IDENTITY() as numeric(38,0)
                    char[] types = { 'd' };
                    // SCOPE_IDENTITY() is answered with SQLite's last_insert_rowid() on this
                    // connection, which gives a rowid even for a table with no identity column,
                    // where SQL Server returns NULL.
                    long rowid = (long)new SqliteCommand("SELECT last_insert_rowid()", db).ExecuteScalar();
                    reply.ColumnMetadata(types, i => "");
                    reply.Row(types, i => rowid);
                    reply.Done(0x10, 1);
                }
            }
            catch (Exception ex)
            {
                // Every failure becomes error 50000 of class 16 carrying SQLite's message, and
                // Error discards the results written before it; SQL Server reports each error's
                // own number and still sends the results of statements that ran before the
                // failure.
                reply.Error(ex.Message);
            }
        }

        /// <summary>
        /// Begin (5), commit (7) and rollback (8), answered with the ENVCHANGE that SqlClient waits for
        /// </summary>
        private static void RunTransactionRequest(SqliteConnection db, int request, ref long transaction, Reply reply)
        {
            // Only begin, commit and rollback run here, with ids from a counter per connection;
            // SQL Server also accepts other transaction manager requests, such as save points.
            string[] statements = { "", "", "", "", "", "BEGIN", "", "COMMIT", "ROLLBACK" };
            try
            {
                new SqliteCommand(statements[request], db).ExecuteNonQuery();
                if (request == 5)
                    reply.EnvChange(8, BitConverter.GetBytes(++transaction), new byte[0]);
                else
                    reply.EnvChange(request + 2, new byte[0], BitConverter.GetBytes(transaction));
                reply.Done(0, 0);
            }
            catch (Exception ex)
            {
                reply.Error(ex.Message);
            }
        }

        /// <summary>
        /// The column type for a declared SQLite column type: i INT, l BIGINT, b BIT, f FLOAT, s NVARCHAR
        /// </summary>
        private static char TypeOf(string declared)
        {
            declared = declared.ToUpperInvariant();
            if (declared.StartsWith("BIGINT")) return 'l';
            if (declared.Contains("INT")) return 'i';
            if (declared.StartsWith("BIT")) return 'b';
            if (declared.StartsWith("FLOAT") || declared.StartsWith("REAL") || declared.StartsWith("DOUBLE")) return 'f';
            // Any declared type not matched, such as DECIMAL or DATETIME, is sent as NVARCHAR, so
            // its values reach SqlClient as strings, whereas SQL Server sends the column's own
            // type.
            return 's';
        }

        /// <summary>
        /// The tokens of one reply
        /// </summary>
        private class Reply
        {
            private MemoryStream payload = new MemoryStream();
            private BinaryWriter writer;

            public Reply() { writer = new BinaryWriter(payload); }

            public byte[] ToArray() { return payload.ToArray(); }

            /// <summary>
            /// VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, each located by offset from the payload's start
            /// </summary>
            public void PreLogin()
            {
                byte[][] options = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
                int offset = options.Length * 5 + 1;
                for (int token = 0; token < options.Length; token++)
                {
                    writer.Write(new byte[] { (byte)token, (byte)(offset >> 8), (byte)offset, 0, (byte)options[token].Length });
                    offset += options[token].Length;
                }
                writer.Write((byte)0xFF);
                foreach (byte[] option in options)
                    writer.Write(option);
            }

            public void LoginAck()
            {
                byte[] program = Encoding.Unicode.GetBytes("SqlServerStandIn");
                writer.Write((byte)0xAD);
                writer.Write((ushort)(1 + 4 + 1 + program.Length + 4));
                writer.Write(new byte[] { 1, 0x74, 0, 0, 4, (byte)(program.Length / 2) });
                writer.Write(program);
                writer.Write(new byte[] { 16, 0, 0, 0 });
                Done(0, 0);
            }

            public void EnvChange(int type, byte[] newvalue, byte[] oldvalue)
            {
                writer.Write((byte)0xE3);
                writer.Write((ushort)(3 + newvalue.Length + oldvalue.Length));
                writer.Write((byte)type);
                writer.Write((byte)newvalue.Length);
                writer.Write(newvalue);
                writer.Write((byte)oldvalue.Length);
                writer.Write(oldvalue);
            }

            public void ColumnMetadata(char[] types, Func<int, string> name)
            {
                writer.Write((byte)0x81);
                writer.Write((ushort)types.Length);
                for (int i = 0; i < types.Length; i++)
                {
                    writer.Write(0);
                    writer.Write((ushort)0x0001);
                    switch (types[i])
                    {
                        case 'i': writer.Write(new byte[] { 0x26, 4 }); break;
                        case 'l': writer.Write(new byte[] { 0x26, 8 }); break;
                        case 'b': writer.Write(new byte[] { 0x68, 1 }); break;
                        case 'f': writer.Write(new byte[] { 0x6D, 8 }); break;
                        case 'd': writer.Write(new byte[] { 0x6A, 17, 38, 0 }); break;
                        default: writer.Write(new byte[] { 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 }); break;
                    }
                    Text(name(i), 1);
                }
            }

            public void Row(char[] types, Func<int, object> value)
            {
                writer.Write((byte)0xD1);
                for (int i = 0; i < types.Length; i++)
                {
                    object data = value(i);
                    if (data is DBNull)
                    {
                        if (types[i] == 's') writer.Write((ushort)0xFFFF);
                        else writer.Write((byte)0);
                        continue;
                    }
                    switch (types[i])
                    {
                        case 'i': writer.Write((byte)4); writer.Write(Convert.ToInt32(data)); break;
                        case 'l': writer.Write((byte)8); writer.Write(Convert.ToInt64(data)); break;
                        case 'b': writer.Write((byte)1); writer.Write(Convert.ToBoolean(data)); break;
                        case 'f': writer.Write((byte)8); writer.Write(Convert.ToDouble(data)); break;
                        case 'd':
                            long number = Convert.ToInt64(data);
                            writer.Write(new byte[] { 17, (byte)(number < 0 ? 0 : 1) });
                            writer.Write((ulong)Math.Abs(number));
                            writer.Write(0UL);
                            break;
                        default:
                            byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(data, CultureInfo.InvariantCulture));
                            writer.Write((ushort)text.Length);
                            writer.Write(text);
                            break;
                    }
                }
            }

            public void Done(int status, long count)
            {
                writer.Write((byte)0xFD);
                writer.Write((ushort)status);
                writer.Write((ushort)0);
                writer.Write(count);
            }

            /// <summary>
            /// Drops what the failed batch wrote; SqlClient raises class 16 as SqlException
            /// </summary>
            public void Error(string message)
            {
                payload.SetLength(0);
                byte[] server = Encoding.Unicode.GetBytes("SqlServerStandIn");
                writer.Write((byte)0xAA);
                writer.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length + 1 + 4));
                writer.Write(50000);
                writer.Write(new byte[] { 1, 16 });
                Text(message, 2);
                Text("SqlServerStandIn", 1);
                Text("", 1);
                writer.Write(1);
                Done(0x02, 0);
            }

            /// <summary>
            /// A character count of one or two bytes, then UTF-16LE
            /// </summary>
            private void Text(string text, int countbytes)
            {
                if (countbytes == 1) writer.Write((byte)text.Length);
                else writer.Write((ushort)text.Length);
                writer.Write(Encoding.Unicode.GetBytes(text));
            }
        }
    }
}
