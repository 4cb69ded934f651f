// Stand-in for SQL Server. A small TDS 7.4 server on 127.0.0.1 that Mono's System.Data.SqlClient
// talks to: each Initial Catalog is one SQLite file <data folder>/<catalog>.sqlite, run through
// Microsoft.Data.Sqlite. It takes any login (SSPI included) without checking it, runs SQLBATCH text
// and sp_executesql RPCs on SQLite, keeps CREATE PROCEDURE bodies and runs them when an RPC names
// them. T-SQL pieces SQLite lacks: getdate(), convert(varchar(n), value, 21 | 108), 'text' + text,
// int IDENTITY(1,1).
//
//   SqlServer [port=1433] [data folder=./data] [--load Catalog=file.sql ...]
//
// --load runs a T-SQL file (batches split at GO lines) into a catalog before listening.
using System.Buffers.Binary;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

// Parses the port, data folder and --load pairs, loads each file's batches into its catalog, then
// serves each loopback connection on its own task. A Session rebuilds each client message from its
// packets, answers it by packet type into a Tokens buffer, and sends the reply back in packets of
// at most 4096 bytes.
Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
var positional = new List<string>();
var loads = new List<string>();
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--load") loads.Add(args[++i]); else positional.Add(args[i]);
}
int port = positional.Count > 0 ? int.Parse(positional[0]) : 1433;
string dataFolder = Path.GetFullPath(positional.Count > 1 ? positional[1] : "data");
Directory.CreateDirectory(dataFolder);
foreach (string load in loads)
{
    string[] pair = load.Split('=', 2);
    using var db = Sql.Open(dataFolder, pair[0]);
    foreach (string batch in Regex.Split(File.ReadAllText(pair[1]), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
    {
        if (batch.Trim() != "") Sql.Run(db, batch, new Dictionary<string, object>()).Dispose();
    }
    Console.WriteLine($"Loaded {pair[1]} into {pair[0]}");
}
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}, data in {dataFolder}");
while (true)
{
    TcpClient client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new Session(client.GetStream(), dataFolder).Serve(client));
}

static class Sql
{
    public static SqliteConnection Open(string dataFolder, string catalog)
    {
        var db = new SqliteConnection("Data Source=" + Path.Combine(dataFolder, catalog + ".sqlite"));
        db.Open();
        db.CreateFunction("getdate", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
        db.CreateFunction("varchar", (long length) => length);
        db.CreateFunction("convert", (long length, string value, long style) =>
        {
            DateTime date = DateTime.Parse(value, CultureInfo.InvariantCulture);
            string text = style == 108 ? date.ToString("HH:mm:ss", CultureInfo.InvariantCulture) : date.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            return text.Length > length ? text.Substring(0, (int)length) : text;
        });
        using var create = db.CreateCommand();
        create.CommandText = "CREATE TABLE IF NOT EXISTS __procedures (name TEXT PRIMARY KEY COLLATE NOCASE, body TEXT)";
        create.ExecuteNonQuery();
        return db;
    }

    // Runs T-SQL text; CREATE PROCEDURE is kept, not run. The reader is the caller's to dispose.
    public static SqliteDataReader Run(SqliteConnection db, string text, Dictionary<string, object> parameters)
    {
        var command = db.CreateCommand();
        Match procedure = Regex.Match(text, @"^\s*CREATE\s+PROC(?:EDURE)?\s+(\[[^\]]+\]|\S+).*?\bAS\b\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        if (procedure.Success)
        {
            command.CommandText = "INSERT OR REPLACE INTO __procedures (name, body) VALUES (@name, @body)";
            command.Parameters.AddWithValue("@name", procedure.Groups[1].Value.Trim('[', ']'));
            command.Parameters.AddWithValue("@body", procedure.Groups[2].Value);
            return command.ExecuteReader();
        }
        // T-SQL's + after a string literal joins text: SQLite's || does that. An int IDENTITY key is SQLite's INTEGER key.
        command.CommandText = Regex.Replace(Regex.Replace(text, @"'\s*\+", "' ||"), @"\bint\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)", "INTEGER", RegexOptions.IgnoreCase);
        foreach (var parameter in parameters)
        {
            if (command.CommandText.Contains(parameter.Key, StringComparison.OrdinalIgnoreCase))
                command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
        }
        return command.ExecuteReader();
    }

    public static string ProcedureBody(SqliteConnection db, string name)
    {
        using var command = db.CreateCommand();
        command.CommandText = "SELECT body FROM __procedures WHERE name = @name";
        // Any "dbo." in the name is dropped, so schemas are not told apart, unlike SQL Server,
        // where each schema holds its own procedures.
        command.Parameters.AddWithValue("@name", name.Trim('[', ']').Replace("dbo.", "", StringComparison.OrdinalIgnoreCase));
        return command.ExecuteScalar() as string ?? throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
    }
}

class SqlError(int number, string message) : Exception(message)
{
    public int Number { get; } = number;
}

class Session(Stream stream, string dataFolder)
{
    static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    SqliteConnection db;
    string catalog = "master";

    public async Task Serve(TcpClient client)
    {
        using (client)
        {
            try
            {
                while (true)
                {
                    var (type, message) = await ReadMessage();
                    if (type < 0) return;
                    var answer = new Tokens();
                    switch (type)
                    {
                        case 0x12: PreLogin(answer); break;
                        case 0x10: Login(message, answer); break;
                        case 0x01: Execute(answer, () => Sql.Run(db, Encoding.Unicode.GetString(message, AllHeadersLength(message), message.Length - AllHeadersLength(message)), new())); break;
                        case 0x03: Rpc(message, answer); break;
                        case 0x06: answer.Done(0x0020, 0); break;
                        default: answer.Error(50000, $"TDS packet type {type} is not supported."); answer.Done(0x0002, 0); break;
                    }
                    await WriteMessage(answer.ToArray());
                }
            }
            catch (IOException) { }
            catch (Exception ex) { Console.WriteLine(ex); }
            finally { db?.Dispose(); }
        }
    }

    static int AllHeadersLength(byte[] message) => BinaryPrimitives.ReadInt32LittleEndian(message);

    void PreLogin(Tokens answer)
    {
        // VERSION, ENCRYPTION (0x02: not supported, so no TLS follows), terminator.
        answer.Bytes(0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF);
        answer.Bytes(16, 0, 0x07, 0xD0, 0, 0, 0x02);
    }

    void Login(byte[] login, Tokens answer)
    {
        int offset = BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(68)), length = BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(70));
        if (length > 0) catalog = Encoding.Unicode.GetString(login, offset, length * 2);
        db = Sql.Open(dataFolder, catalog);
        var env = new Tokens();
        env.Byte(1); env.BVarChar(catalog); env.BVarChar("master");
        answer.Byte(0xE3); answer.UShort(env.Length); answer.Append(env);
        answer.Byte(0xE3); answer.UShort(8); answer.Bytes(7, 5); answer.Bytes(Collation); answer.Byte(0);
        var ack = new Tokens();
        ack.Bytes(1, 0x74, 0x00, 0x00, 0x04); ack.BVarChar("Transportlag SQL stand-in"); ack.Bytes(16, 0, 0x07, 0xD0);
        answer.Byte(0xAD); answer.UShort(ack.Length); answer.Append(ack);
        answer.Done(0, 0);
    }

    void Rpc(byte[] message, Tokens answer)
    {
        var reader = new BinaryReader(new MemoryStream(message, AllHeadersLength(message), message.Length - AllHeadersLength(message)));
        int nameLength = reader.ReadUInt16();
        // Only ProcID 10 (sp_executesql) is known by number; SQL Server also takes other
        // well-known ProcIDs such as sp_prepare, which here give an empty name.
        string procedure = nameLength == 0xFFFF ? (reader.ReadUInt16() == 10 ? "sp_executesql" : "") : Encoding.Unicode.GetString(reader.ReadBytes(nameLength * 2));
        reader.ReadUInt16();
        var values = new List<(string Name, object Value)>();
        while (reader.BaseStream.Position < reader.BaseStream.Length)
        {
            string name = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadByte() * 2));
            reader.ReadByte();
            values.Add((name, ReadValue(reader)));
        }
        Execute(answer, () =>
        {
            if (procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                return Sql.Run(db, (string)values[0].Value, values.Skip(2).ToDictionary(v => v.Name, v => v.Value));
            return Sql.Run(db, Sql.ProcedureBody(db, procedure), values.ToDictionary(v => v.Name, v => v.Value));
        });
    }

    static object ReadValue(BinaryReader reader)
    {
        byte type = reader.ReadByte();
        switch (type)
        {
            case 0xE7: case 0xEF: case 0xA7: case 0xAF:
                int maxLength = reader.ReadUInt16();
                reader.ReadBytes(5);
                Encoding encoding = type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.GetEncoding(1252);
                if (maxLength != 0xFFFF)
                {
                    int length = reader.ReadUInt16();
                    return length == 0xFFFF ? null : encoding.GetString(reader.ReadBytes(length));
                }
                if (reader.ReadUInt64() == ulong.MaxValue) return null;
                var bytes = new MemoryStream();
                for (int chunk = reader.ReadInt32(); chunk > 0; chunk = reader.ReadInt32()) bytes.Write(reader.ReadBytes(chunk));
                return encoding.GetString(bytes.ToArray());
            case 0x26:
                reader.ReadByte();
                int size = reader.ReadByte();
                return size == 0 ? null : size switch { 1 => reader.ReadByte(), 2 => reader.ReadInt16(), 4 => reader.ReadInt32(), _ => reader.ReadInt64() };
            default:
                // Only Unicode and single-byte strings and INTN integers are read; SQL Server also
                // takes dates, decimals, bit, binary and more, which throw here. Single-byte
                // strings are decoded as code page 1252 whatever collation the five skipped bytes
                // name.
                throw new SqlError(8016, $"Parameter type 0x{type:X2} is not supported by the stand-in.");
        }
    }

    static void Execute(Tokens answer, Func<SqliteDataReader> run)
    {
        try
        {
            using SqliteDataReader reader = run();
            long rows = -1; // rows of the last result set; -1 before the first
            do
            {
                if (reader.FieldCount == 0) continue;
                if (rows >= 0) answer.Done(0x0011, rows);
                answer.ColumnMetadata(reader);
                for (rows = 0; reader.Read(); rows++) answer.Row(reader);
            } while (reader.NextResult());
            answer.Done(0x0010, rows >= 0 ? rows : Math.Max(reader.RecordsAffected, 0));
        }
        catch (SqliteException ex)
        {
            // SQLITE_CONSTRAINT_UNIQUE / _PRIMARYKEY: SQL Server's duplicate key in a unique index / primary key.
            answer.Error(ex.SqliteExtendedErrorCode switch { 2067 => 2601, 1555 => 2627, _ => 50000 }, ex.Message);
            answer.Done(0x0002, 0);
        }
        catch (SqlError ex)
        {
            answer.Error(ex.Number, ex.Message);
            answer.Done(0x0002, 0);
        }
    }

    async Task<(int, byte[])> ReadMessage()
    {
        var message = new MemoryStream();
        var header = new byte[8];
        while (true)
        {
            try { await stream.ReadExactlyAsync(header); }
            catch (EndOfStreamException) { return (-1, null); }
            var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
            await stream.ReadExactlyAsync(body);
            message.Write(body);
            if ((header[1] & 0x01) != 0) return (header[0], message.ToArray());
        }
    }

    async Task WriteMessage(byte[] message)
    {
        const int PacketData = 4096 - 8;
        byte packetId = 1;
        for (int offset = 0; offset < message.Length || offset == 0; offset += PacketData)
        {
            int length = Math.Min(PacketData, message.Length - offset);
            var packet = new byte[length + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(offset + length >= message.Length ? 0x01 : 0x00);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
            packet[6] = packetId++;
            Array.Copy(message, offset, packet, 8, length);
            await stream.WriteAsync(packet);
            if (length == 0) break;
        }
        await stream.FlushAsync();
    }

    class Tokens
    {
        readonly MemoryStream data = new();
        public int Length => (int)data.Length;
        public byte[] ToArray() => data.ToArray();
        public void Append(Tokens other) => data.Write(other.ToArray());
        public void Byte(byte value) => data.WriteByte(value);
        public void Bytes(params byte[] values) => data.Write(values);
        public void UShort(int value) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)value); data.Write(b); }
        public void Int(int value) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, value); data.Write(b); }
        public void Long(long value) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, value); data.Write(b); }
        public void BVarChar(string text) { Byte((byte)text.Length); Bytes(Encoding.Unicode.GetBytes(text)); }
        public void UsVarChar(string text) { UShort(text.Length); Bytes(Encoding.Unicode.GetBytes(text)); }

        public void Done(int status, long rows)
        {
            // The current-command field is always 0xC1 (SELECT), where SQL Server sets it from the
            // statement.
            Byte(0xFD); UShort(status); UShort(0xC1); Long(rows);
        }

        public void Error(int number, string message)
        {
            var error = new Tokens();
            error.Int(number); error.Bytes(1, 16); error.UsVarChar(message); error.BVarChar("localhost"); error.BVarChar(""); error.Int(1);
            Byte(0xAA); UShort(error.Length); Append(error);
        }

        // Every column goes as NVARCHAR(MAX), its value as text.
        public void ColumnMetadata(SqliteDataReader reader)
        {
            Byte(0x81); UShort(reader.FieldCount);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                Int(0); UShort(0x0001); Bytes(0xE7, 0xFF, 0xFF); Bytes(Collation); BVarChar(reader.GetName(i));
            }
        }

        public void Row(SqliteDataReader reader)
        {
            Byte(0xD1);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                if (reader.IsDBNull(i)) { Long(-1); continue; }
                object value = reader.GetValue(i);
                // Blobs are sent as Base64 text, where SQL Server sends varbinary bytes.
                byte[] text = Encoding.Unicode.GetBytes(value is byte[] blob ? Convert.ToBase64String(blob) : Convert.ToString(value, CultureInfo.InvariantCulture));
                Long(text.Length);
                if (text.Length > 0) { Int(text.Length); Bytes(text); }
                Int(0);
            }
        }
    }
}
