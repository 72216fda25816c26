// Stand-in for SQL Server (not to be had on these machines): the part of TDS 7.4 that SqlClient
// and EF6 use here - PRELOGIN without encryption, LOGIN7 (any user, any database), SQL batches,
// RPC sp_executesql with typed parameters, transaction-manager requests - answered by running the
// SQL, translated by TSqlTranslator, on a SQLite connection per session.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public class TdsServer
    {
        private readonly int port;
        private readonly string databaseFile;
        private TcpListener listener;

        public TdsServer(int port, string databaseFile, string schemaScript)
        {
            this.port = port;
            this.databaseFile = databaseFile;
            bool create = !File.Exists(databaseFile);
            using (SqliteConnection connection = OpenDatabase())
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = "CREATE TABLE IF NOT EXISTS sys_symmetric_keys (name NVARCHAR(128))";
                command.ExecuteNonQuery();
                if (create && schemaScript != null)
                {
                    command.CommandText = File.ReadAllText(schemaScript);
                    command.ExecuteNonQuery();
                }
            }
        }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(AcceptClients) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        internal SqliteConnection OpenDatabase()
        {
            var connection = new SqliteConnection("Data Source=" + databaseFile);
            connection.Open();
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = "PRAGMA busy_timeout = 10000";
                command.ExecuteNonQuery();
            }
            return connection;
        }

        private void AcceptClients()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => new Session(this, client).Run()) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // the listener was stopped
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }

    /// <summary>One client connection: reads its messages and answers them.</summary>
    internal class Session
    {
        private const byte TabularResult = 0x04;
        private const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;
        internal static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly TdsServer server;
        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private SqliteConnection database;
        private SqliteTransaction transaction;
        private long transactionId;
        private int packetSize = 4096;

        public Session(TdsServer server, TcpClient client)
        {
            this.server = server;
            this.client = client;
            stream = client.GetStream();
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] message;
                while ((message = ReadMessage(out type)) != null)
                {
                    switch (type)
                    {
                        case 0x12: Send(PreLoginResponse()); break;
                        case 0x10: Send(Login(message)); break;
                        case 0x01: Send(Batch(message)); break;
                        case 0x03: Send(Rpc(message)); break;
                        case 0x0E: Send(TransactionRequest(message)); break;
                        // An attention gets a DONE with its attention bit set, and nothing is
                        // cancelled because each request has already run to its end; SQL Server
                        // cancels the request that is still running.
                        case 0x06: Send(Done(0x20, 0, 0xFD)); break;
                        default: return;
                    }
                }
            }
            catch (IOException)
            {
                // the client went away
            }
            catch (Exception ex)
            {
                // a request the stand-in does not handle ends the session, not the process
                Console.Error.WriteLine(ex);
            }
            finally
            {
                if (database != null)
                    database.Dispose();
                client.Close();
            }
        }

        private byte[] ReadMessage(out byte type)
        {
            var message = new MemoryStream();
            type = 0;
            while (true)
            {
                byte[] header = ReadExactly(8);
                if (header == null)
                    return null;
                type = header[0];
                int length = (header[2] << 8) | header[3];
                byte[] body = ReadExactly(length - 8);
                if (body == null)
                    return null;
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                    return message.ToArray();
            }
        }

        private byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                    return null;
                read += n;
            }
            return buffer;
        }

        private void Send(byte[] payload)
        {
            int max = packetSize - 8, offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(max, payload.Length - offset);
                bool last = offset + length == payload.Length;
                var packet = new byte[length + 8];
                packet[0] = TabularResult;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                // The SPID bytes stay zero in every packet, where SQL Server puts the session's
                // process id.
                packet[6] = packetId++;
                Buffer.BlockCopy(payload, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
            }
            while (offset < payload.Length);
        }

        private static byte[] PreLoginResponse()
        {
            // VERSION 11.0.2100, ENCRYPTION not supported, INSTOPT, THREADID (empty), MARS off.
            var w = new TdsWriter();
            byte[][] options = { new byte[] { 11, 0, 0x08, 0x34, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.Byte((byte)i);
                w.UInt16BigEndian(offset);
                w.UInt16BigEndian(options[i].Length);
                offset += options[i].Length;
            }
            w.Byte(0xFF);
            foreach (byte[] option in options)
                w.Bytes(option);
            return w.ToArray();
        }

        /// <summary>
        /// Login checks no user name or password and accepts any database name, and every name
        /// opens the same SQLite file; SQL Server rejects bad credentials and unknown databases.
        /// sys_databases lists only master and the requested name.
        /// </summary>
        private byte[] Login(byte[] message)
        {
            var r = new TdsReader(message);
            r.Position = 8;
            packetSize = Math.Max(512, Math.Min(32767, r.Int32()));
            r.Position = 68;
            int offset = r.UInt16(), length = r.UInt16();
            string databaseName = Encoding.Unicode.GetString(message, offset, length * 2);
            if (databaseName.Length == 0)
                databaseName = "master";

            database = server.OpenDatabase();
            using (SqliteCommand command = database.CreateCommand())
            {
                command.CommandText = "CREATE TEMP TABLE sys_databases (name NVARCHAR(128)); INSERT INTO sys_databases VALUES ('master'), (@name)";
                command.Parameters.Add(new SqliteParameter("@name", databaseName));
                command.ExecuteNonQuery();
            }

            var w = new TdsWriter();
            EnvChange(w, 1, w.BVarChar(databaseName), w.BVarChar("master"));
            EnvChange(w, 7, VarByte(Collation), VarByte(new byte[0]));
            EnvChange(w, 4, w.BVarChar(packetSize.ToString(CultureInfo.InvariantCulture)), w.BVarChar("4096"));
            var ack = new TdsWriter();
            ack.Byte(1);
            ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            ack.Bytes(ack.BVarChar("Microsoft SQL Server"));
            ack.Bytes(new byte[] { 11, 0, 0x08, 0x34 });
            w.Byte(0xAD);
            w.UInt16(ack.Length);
            w.Bytes(ack.ToArray());
            w.Bytes(Done(0, 0, 0xFD));
            return w.ToArray();
        }

        private static byte[] VarByte(byte[] value)
        {
            var bytes = new byte[value.Length + 1];
            bytes[0] = (byte)value.Length;
            Buffer.BlockCopy(value, 0, bytes, 1, value.Length);
            return bytes;
        }

        private static void EnvChange(TdsWriter w, byte type, byte[] newValue, byte[] oldValue)
        {
            w.Byte(0xE3);
            w.UInt16(1 + newValue.Length + oldValue.Length);
            w.Byte(type);
            w.Bytes(newValue);
            w.Bytes(oldValue);
        }

        /// <summary>Moves past ALL_HEADERS, whose first field is its own length.</summary>
        private static void SkipAllHeaders(TdsReader r)
        {
            r.Position = r.Int32();
        }

        private byte[] Batch(byte[] message)
        {
            var r = new TdsReader(message);
            SkipAllHeaders(r);
            string sql = Encoding.Unicode.GetString(message, r.Position, message.Length - r.Position);
            var w = new TdsWriter();
            Execute(w, sql, new List<SqliteParameter>(), false);
            return w.ToArray();
        }

        private byte[] Rpc(byte[] message)
        {
            var r = new TdsReader(message);
            SkipAllHeaders(r);
            int nameLength = r.UInt16();
            string procedure = nameLength == 0xFFFF ? (r.UInt16() == 10 ? "sp_executesql" : "?") : r.Unicode(nameLength);
            r.UInt16(); // option flags
            var w = new TdsWriter();
            // Only sp_executesql runs here. Any other procedure gets "Could not find stored
            // procedure", which SQL Server gives only for a procedure that does not exist.
            if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                Error(w, "Could not find stored procedure '" + procedure + "'.");
                w.Bytes(Done(DoneError, 0, 0xFE));
                return w.ToArray();
            }
            var values = new List<KeyValuePair<string, object>>();
            while (r.Position < message.Length)
            {
                string name = r.Unicode(r.Byte());
                r.Byte(); // status flags
                values.Add(new KeyValuePair<string, object>(name, r.TypedValue()));
            }
            var parameters = new List<SqliteParameter>();
            for (int i = 2; i < values.Count; i++)
                parameters.Add(new SqliteParameter(values[i].Key, values[i].Value ?? DBNull.Value));
            Execute(w, (string)values[0].Value, parameters, true);
            return w.ToArray();
        }

        private byte[] TransactionRequest(byte[] message)
        {
            var r = new TdsReader(message);
            SkipAllHeaders(r);
            int request = r.UInt16();
            var w = new TdsWriter();
            byte[] descriptor = BitConverter.GetBytes(transactionId);
            // Only begin, commit and rollback take effect. Other transaction-manager requests,
            // such as save points, get only a DONE, and the isolation level in a begin request is
            // not read, unlike SQL Server.
            switch (request)
            {
                case 5: // begin
                    transaction = database.BeginTransaction();
                    descriptor = BitConverter.GetBytes(++transactionId);
                    EnvChange(w, 8, VarByte(descriptor), VarByte(new byte[0]));
                    break;
                case 7: // commit
                    transaction.Commit();
                    transaction = null;
                    EnvChange(w, 9, VarByte(new byte[0]), VarByte(descriptor));
                    break;
                case 8: // rollback
                    transaction.Rollback();
                    transaction = null;
                    EnvChange(w, 10, VarByte(new byte[0]), VarByte(descriptor));
                    break;
            }
            w.Bytes(Done(0, 0, 0xFD));
            return w.ToArray();
        }

        /// <summary>
        /// Runs the SQL and writes its results; inside a procedure call (RPC) each statement ends
        /// with DONEINPROC and the call with RETURNSTATUS and DONEPROC.
        /// </summary>
        private void Execute(TdsWriter w, string sql, List<SqliteParameter> parameters, bool inProcedure)
        {
            byte doneToken = inProcedure ? (byte)0xFF : (byte)0xFD;
            try
            {
                using (SqliteCommand command = database.CreateCommand())
                {
                    command.CommandText = TSqlTranslator.Translate(sql);
                    command.Transaction = transaction;
                    foreach (SqliteParameter parameter in parameters)
                        command.Parameters.Add(parameter);
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        bool results = false;
                        do
                        {
                            if (reader.FieldCount == 0)
                                continue;
                            results = true;
                            long rows = ResultSet.Write(w, reader);
                            w.Bytes(Done((ushort)(DoneMore | DoneCount), rows, doneToken));
                        }
                        while (reader.NextResult());
                        if (!results || reader.RecordsAffected > 0)
                            w.Bytes(Done((ushort)(DoneMore | DoneCount), Math.Max(0, reader.RecordsAffected), doneToken));
                    }
                }
            }
            catch (Exception ex)
            {
                Error(w, ex.Message);
                w.Bytes(Done((ushort)(DoneMore | DoneError), 0, doneToken));
            }
            if (inProcedure)
            {
                w.Byte(0x79);
                w.Int32(0);
                w.Bytes(Done(0, 0, 0xFE));
            }
            else
            {
                w.Bytes(Done(0, 0, 0xFD));
            }
        }

        private static void Error(TdsWriter w, string text)
        {
            var e = new TdsWriter();
            // Every error has number 50000, state 1 and class 16, with SQLite's message as its
            // text, where SQL Server sends each error's own number, state, class and message.
            e.Int32(50000);
            e.Byte(1);  // state
            e.Byte(16); // class: an error the user can correct
            e.UInt16(text.Length);
            e.Bytes(Encoding.Unicode.GetBytes(text));
            e.Bytes(e.BVarChar("SqlServerStandIn"));
            e.Bytes(e.BVarChar(""));
            e.Int32(1);
            w.Byte(0xAA);
            w.UInt16(e.Length);
            w.Bytes(e.ToArray());
        }

        private static byte[] Done(ushort status, long rowCount, byte token)
        {
            var w = new TdsWriter();
            w.Byte(token);
            w.UInt16(status);
            w.UInt16(0);
            w.Int64(rowCount);
            return w.ToArray();
        }
    }
}
