// Stand-in for Microsoft SQL Server: the part of its TDS protocol (7.4, no encryption) that
// System.Data.SqlClient uses to log in with a SQL login and run a SQL batch. The batch's SQL is
// handed on to SQLite, the file of the login in the stand-in's config, and its rows come back as
// TDS result sets. IS_SRVROLEMEMBER answers from the config. SQL Server's own catalog and DMVs
// are not served.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MSSQL
{
    /// <summary>
    /// Accepts TDS connections on the loopback port from the config, serving each client on its own
    /// background thread. It answers pre-login, a SQL-login LOGIN7 and SQL batches. Serve holds a
    /// connection's login and SQLite connection, which stay null until a LOGIN7 succeeds, so
    /// earlier batches get an error. Each reply is built as a token stream in memory, and Send
    /// splits it into packets of the negotiated size.
    /// </summary>
    public class TdsServer
    {
        private class Login
        {
            public string User;
            public string Password;
            public bool SysAdmin;
            public string File;
        }

        // Packet types (MS-TDS 2.2.3.1.1)
        private const byte SqlBatch = 0x01, Reply = 0x04, Attention = 0x06, Login7 = 0x10, PreLogin = 0x12;
        // Token types (MS-TDS 2.2.7)
        private const byte ColMetadata = 0x81, Error = 0xAA, LoginAck = 0xAD, Row = 0xD1, EnvChange = 0xE3, Done = 0xFD;
        private const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
        // SQL_Latin1_General_CP1_CI_AS
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly Dictionary<string, Login> logins = new Dictionary<string, Login>(StringComparer.OrdinalIgnoreCase);
        private TcpListener listener;

        public int Port { get; private set; }

        public TdsServer(string configFile)
        {
            Port = 1433;
            string folder = Path.GetDirectoryName(Path.GetFullPath(configFile));
            foreach (string line in File.ReadAllLines(configFile))
            {
                string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 2 && words[0] == "port")
                    Port = int.Parse(words[1], CultureInfo.InvariantCulture);
                else if (words.Length == 5 && words[0] == "login")
                    logins[words[1]] = new Login { User = words[1], Password = words[2], SysAdmin = words[3] == "yes", File = Path.Combine(folder, words[4]) };
            }
        }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            Thread accept = new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            });
            accept.IsBackground = true;
            accept.Start();
        }

        private void Serve(TcpClient client)
        {
            Login login = null;
            SQLiteConnection db = null;
            int packetSize = 4096;
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    byte type;
                    byte[] message;
                    while ((message = ReadMessage(stream, out type)) != null)
                    {
                        MemoryStream tokens = new MemoryStream();
                        BinaryWriter w = new BinaryWriter(tokens, Encoding.Unicode);
                        if (type == PreLogin)
                        {
                            // The reply marks encryption as not supported, so no TLS handshake
                            // follows, whereas a real SQL Server can offer and require encryption.
                            WritePreLoginReply(w);
                        }
                        else if (type == Login7)
                        {
                            login = CheckLogin(message, w, ref packetSize);
                            if (login == null)
                            {
                                Send(stream, tokens, 4096);
                                return;
                            }
                            db = new SQLiteConnection("Data Source=" + login.File);
                            db.Open();
                            db.BindFunction(new SQLiteFunctionAttribute("IS_SRVROLEMEMBER", -1, FunctionType.Scalar), new IsSrvRoleMember(this, login));
                        }
                        else if (type == SqlBatch && login != null)
                        {
                            // ALL_HEADERS comes first; its first DWORD is its whole length.
                            int headers = BitConverter.ToInt32(message, 0);
                            // The batch text runs as SQLite SQL, not T-SQL, so SQL Server syntax
                            // and functions other than IS_SRVROLEMEMBER are not understood here.
                            RunBatch(db, Encoding.Unicode.GetString(message, headers, message.Length - headers), w);
                        }
                        else if (type == Attention)
                        {
                            // A batch runs to completion before the next message is read, so an
                            // Attention only draws a DONE with the attention bit and nothing is
                            // cancelled, unlike on a real SQL Server.
                            WriteDone(w, DoneAttn, 0);
                        }
                        else
                        {
                            // RPC requests, which SqlClient uses for parameterized commands and
                            // stored procedures, get this error here, whereas a real SQL Server
                            // executes them.
                            WriteError(w, 40000, login == null ? "Log in first." : "Only SQL batches are served by this stand-in.");
                            WriteDone(w, DoneError, 0);
                        }
                        Send(stream, tokens, packetSize);
                    }
                }
            }
            catch (IOException)
            {
                // the client went away
            }
            finally
            {
                if (db != null)
                    db.Dispose();
            }
        }

        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadFully(stream, header, 8))
                    return null;
                type = header[0];
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFully(stream, body, body.Length))
                    return null;
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                    return message.ToArray();
            }
        }

        private static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                    return false;
                read += n;
            }
            return true;
        }

        private static void Send(Stream stream, MemoryStream tokens, int packetSize)
        {
            byte[] data = tokens.ToArray();
            int offset = 0;
            byte packetId = 1;
            do
            {
                int size = Math.Min(packetSize - 8, data.Length - offset);
                bool last = offset + size == data.Length;
                byte[] packet = new byte[size + 8];
                packet[0] = Reply;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                packet[5] = 0x33; // SPID
                packet[6] = packetId++;
                Buffer.BlockCopy(data, offset, packet, 8, size);
                stream.Write(packet, 0, packet.Length);
                offset += size;
            } while (offset < data.Length);
            stream.Flush();
        }

        private static void WritePreLoginReply(BinaryWriter w)
        {
            // Options VERSION, ENCRYPTION (not supported), INSTOPT, MARS, each with a big-endian
            // offset and length, then their data.
            byte[] options = { 0x00, 0x01, 0x03, 0x04 };
            byte[][] data = { new byte[] { 12, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[] { 0x00 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.Write(options[i]);
                w.Write((byte)(offset >> 8));
                w.Write((byte)offset);
                w.Write((byte)0);
                w.Write((byte)data[i].Length);
                offset += data[i].Length;
            }
            w.Write((byte)0xFF);
            foreach (byte[] d in data)
                w.Write(d);
        }

        private Login CheckLogin(byte[] message, BinaryWriter w, ref int packetSize)
        {
            int requestedSize = BitConverter.ToInt32(message, 8);
            string user = LoginString(message, 40);
            byte[] password = new byte[BitConverter.ToUInt16(message, 46) * 2];
            Buffer.BlockCopy(message, BitConverter.ToUInt16(message, 44), password, 0, password.Length);
            for (int i = 0; i < password.Length; i++)
            {
                // Each byte was nibble-swapped and XORed with 0xA5 by the client.
                int b = password[i] ^ 0xA5;
                password[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
            }
            string database = LoginString(message, 68);
            Login login;
            if (!logins.TryGetValue(user, out login) || login.Password != Encoding.Unicode.GetString(password))
            {
                WriteError(w, 18456, "Login failed for user '" + user + "'.", 14);
                WriteDone(w, DoneError, 0);
                return null;
            }
            if (requestedSize >= 512 && requestedSize <= 32767)
                packetSize = requestedSize;
            // The database named in LOGIN7 is reported back as current without any check, while a
            // real SQL Server fails the login for a database it does not have. Batches run on the
            // login's SQLite file either way.
            WriteEnvChange(w, 1, BVarChar(database.Length == 0 ? "master" : database), BVarChar("master"));
            WriteEnvChange(w, 7, BVarByte(Collation), BVarByte(new byte[0]));
            WriteEnvChange(w, 4, BVarChar(packetSize.ToString(CultureInfo.InvariantCulture)), BVarChar("4096"));
            byte[] progName = BVarChar("Microsoft SQL Server");
            w.Write(LoginAck);
            w.Write((ushort)(1 + 4 + progName.Length + 4));
            w.Write((byte)1); // SQL_TSQL
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
            w.Write(progName);
            w.Write(new byte[] { 12, 0, 0x07, 0xD0 }); // 12.0.2000
            WriteDone(w, 0, 0);
            return login;
        }

        private static string LoginString(byte[] message, int at)
        {
            return Encoding.Unicode.GetString(message, BitConverter.ToUInt16(message, at), BitConverter.ToUInt16(message, at + 2) * 2);
        }

        private static void RunBatch(SQLiteConnection db, string sql, BinaryWriter w)
        {
            MemoryStream results = new MemoryStream();
            BinaryWriter r = new BinaryWriter(results, Encoding.Unicode);
            try
            {
                using (SQLiteCommand command = new SQLiteCommand(sql, db))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    int lastCount = -1;
                    do
                    {
                        if (reader.FieldCount == 0)
                            continue;
                        if (lastCount >= 0)
                            WriteDone(r, (ushort)(DoneMore | DoneCount), lastCount);
                        List<object[]> rows = new List<object[]>();
                        while (reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row);
                        }
                        WriteResultSet(r, reader, rows);
                        lastCount = rows.Count;
                    } while (reader.NextResult());
                    if (lastCount >= 0)
                        WriteDone(r, DoneCount, lastCount);
                    else
                        WriteDone(r, reader.RecordsAffected >= 0 ? DoneCount : (ushort)0, Math.Max(reader.RecordsAffected, 0));
                }
                r.Flush();
                w.Write(results.ToArray());
            }
            catch (Exception e)
            {
                // Every SQLite failure comes back as error 50000 with SQLite's message, not with
                // the error numbers a real SQL Server gives.
                WriteError(w, 50000, e.Message);
                WriteDone(w, DoneError, 0);
            }
        }

        // A column's TDS type follows its values: whole numbers are INTN (4 or 8 bytes), other
        // numbers FLTN(8), byte arrays VARBINARY, the rest NVARCHAR (MAX when a value is long).
        private enum Kind { Int, BigInt, Float, Binary, Text }

        private static void WriteResultSet(BinaryWriter w, SQLiteDataReader reader, List<object[]> rows)
        {
            int count = reader.FieldCount;
            Kind[] kinds = new Kind[count];
            bool[] max = new bool[count];
            for (int c = 0; c < count; c++)
            {
                bool isInt = true, isNumber = true, isBinary = true;
                bool big = false;
                foreach (object[] row in rows)
                {
                    object v = row[c];
                    if (v is DBNull)
                        continue;
                    if (v is bool)
                        row[c] = v = (bool)v ? 1L : 0L;
                    bool integral = v is long || v is int || v is short || v is byte;
                    isInt &= integral;
                    isNumber &= integral || v is double || v is float || v is decimal;
                    isBinary &= v is byte[];
                    if (integral && (Convert.ToInt64(v) > int.MaxValue || Convert.ToInt64(v) < int.MinValue))
                        big = true;
                    if (v is byte[] ? ((byte[])v).Length > 8000 : Text(v).Length > 4000)
                        max[c] = true;
                }
                // Column types are guessed from the returned values rather than taken from
                // declared types as a real SQL Server does. A column with no rows or only NULLs
                // becomes INT, and one holding 1 and 2.5 becomes FLTN(8).
                kinds[c] = isInt ? (big ? Kind.BigInt : Kind.Int) : isNumber ? Kind.Float : isBinary ? Kind.Binary : Kind.Text;
            }

            w.Write(ColMetadata);
            w.Write((ushort)count);
            for (int c = 0; c < count; c++)
            {
                w.Write(0u); // UserType
                w.Write((ushort)0x0001); // nullable
                switch (kinds[c])
                {
                    case Kind.Int: w.Write((byte)0x26); w.Write((byte)4); break;
                    case Kind.BigInt: w.Write((byte)0x26); w.Write((byte)8); break;
                    case Kind.Float: w.Write((byte)0x6D); w.Write((byte)8); break;
                    case Kind.Binary: w.Write((byte)0xA5); w.Write(max[c] ? (ushort)0xFFFF : (ushort)8000); break;
                    default: w.Write((byte)0xE7); w.Write(max[c] ? (ushort)0xFFFF : (ushort)8000); w.Write(Collation); break;
                }
                w.Write(BVarChar(reader.GetName(c)));
            }

            foreach (object[] row in rows)
            {
                w.Write(Row);
                for (int c = 0; c < count; c++)
                {
                    object v = row[c];
                    bool isNull = v is DBNull;
                    switch (kinds[c])
                    {
                        case Kind.Int:
                            w.Write((byte)(isNull ? 0 : 4));
                            if (!isNull) w.Write(Convert.ToInt32(v));
                            break;
                        case Kind.BigInt:
                            w.Write((byte)(isNull ? 0 : 8));
                            if (!isNull) w.Write(Convert.ToInt64(v));
                            break;
                        case Kind.Float:
                            w.Write((byte)(isNull ? 0 : 8));
                            if (!isNull) w.Write(Convert.ToDouble(v, CultureInfo.InvariantCulture));
                            break;
                        default:
                            byte[] bytes = isNull ? null : v as byte[] ?? Encoding.Unicode.GetBytes(Text(v));
                            if (max[c])
                            {
                                // PLP: total length, one chunk, terminator
                                w.Write(isNull ? ulong.MaxValue : (ulong)bytes.Length);
                                if (isNull) break;
                                if (bytes.Length > 0) { w.Write((uint)bytes.Length); w.Write(bytes); }
                                w.Write(0u);
                            }
                            else
                            {
                                w.Write(isNull ? (ushort)0xFFFF : (ushort)bytes.Length);
                                if (!isNull) w.Write(bytes);
                            }
                            break;
                    }
                }
            }
        }

        private static string Text(object v)
        {
            return v is DateTime ? ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        private static void WriteDone(BinaryWriter w, ushort status, long rowCount)
        {
            w.Write(Done);
            w.Write(status);
            w.Write((ushort)0xC1); // SELECT
            w.Write(rowCount);
        }

        private static void WriteError(BinaryWriter w, int number, string text, byte severity = 16)
        {
            byte[] server = BVarChar(Environment.MachineName), proc = BVarChar("");
            w.Write(Error);
            w.Write((ushort)(4 + 1 + 1 + 2 + text.Length * 2 + server.Length + proc.Length + 4));
            w.Write(number);
            w.Write((byte)1); // state
            w.Write(severity);
            w.Write((ushort)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
            w.Write(server);
            w.Write(proc);
            w.Write(1); // line
        }

        private static void WriteEnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue)
        {
            w.Write(EnvChange);
            w.Write((ushort)(1 + newValue.Length + oldValue.Length));
            w.Write(type);
            w.Write(newValue);
            w.Write(oldValue);
        }

        private static byte[] BVarChar(string s)
        {
            byte[] b = new byte[1 + s.Length * 2];
            b[0] = (byte)s.Length;
            Encoding.Unicode.GetBytes(s, 0, s.Length, b, 1);
            return b;
        }

        private static byte[] BVarByte(byte[] data)
        {
            byte[] b = new byte[1 + data.Length];
            b[0] = (byte)data.Length;
            Buffer.BlockCopy(data, 0, b, 1, data.Length);
            return b;
        }

        // IS_SRVROLEMEMBER(role [, login]): 1 for 'sysadmin' when the login is one in the config,
        // else 0.
        private class IsSrvRoleMember : SQLiteFunction
        {
            private readonly TdsServer server;
            private readonly Login login;

            public IsSrvRoleMember(TdsServer server, Login login)
            {
                this.server = server;
                this.login = login;
            }

            public override object Invoke(object[] args)
            {
                Login who = login;
                if (args.Length > 1 && !server.logins.TryGetValue(Convert.ToString(args[1]), out who))
                    return 0;
                // Only the sysadmin role is known, and an unknown login yields 0, where the real
                // function returns NULL for a role or login it does not recognize.
                return string.Equals(Convert.ToString(args[0]), "sysadmin", StringComparison.OrdinalIgnoreCase) && who.SysAdmin ? 1 : 0;
            }
        }
    }
}
