// Small replacement for SQL Server, which can't be had on these machines. It listens on 127.0.0.1
// and speaks the part of SQL Server's wire protocol (TDS 7.4) that Mono's SqlClient uses, one thread
// a connection, and hands each statement to MariaDB through MySqlConnector, changing only the
// T-SQL forms the library sends. Settings: the port (first argument or TDS_PORT, default 1433) and
// MariaDB's address (MARIADB_HOST, default 127.0.0.1, and MARIADB_PORT, default 3306).
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;

// Listens on the loopback address and gives each accepted connection a background thread running a
// Session. The Session loops over incoming TDS messages: it answers the pre-login, turns the login
// into a MariaDB connection that it keeps for the session, and answers each batch or RPC with a
// token stream built from MariaDB's results or error. A refused login ends the session, and the
// client hanging up ends it quietly; either way the MariaDB connection and the socket are
// disposed.
int port = int.Parse(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("TDS_PORT") ?? "1433");
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("Listening on 127.0.0.1:" + port);
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
}

class Session(TcpClient client)
{
    const byte PreLogin = 0x12, Login7 = 0x10, SqlBatch = 0x01, Rpc = 0x03, TabularResult = 0x04;
    const int SpExecuteSql = 10;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly Regex Exec = new(@"^\s*exec(?:ute)?\s+([\w.]+)\s*(.*?)[\s;]*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    static readonly Regex ProcedureWithStrings = new(@"^\s*(?!(?:select|insert|update|delete|set|call|with|values|do)\b)([\w.]+)\s+('.*')[\s;]*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    static readonly Regex Dbo = new(@"\bdbo\.", RegexOptions.IgnoreCase);

    readonly NetworkStream stream = client.GetStream();
    MySqlConnection db;
    byte packetId;

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, message) = Receive();
                // Message types other than these three, such as an attention sent to cancel a
                // query, are read and dropped without any reply, whereas SQL Server answers an
                // attention with a DONE token.
                if (type == PreLogin) Send(new byte[] { 0x01, 0x00, 0x06, 0x00, 0x01, 0xFF, 0x02 }); // encryption not supported
                else if (type == Login7) { if (!Login(message)) return; }
                else if (type == SqlBatch || type == Rpc) Send(Execute(type, message));
            }
        }
        catch (IOException) { }
        finally { db?.Dispose(); client.Dispose(); }
    }

    (byte Type, byte[] Message) Receive()
    {
        var message = new MemoryStream();
        var header = new byte[8];
        do
        {
            stream.ReadExactly(header);
            var payload = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(payload);
            message.Write(payload);
        } while ((header[1] & 0x01) == 0);
        return (header[0], message.ToArray());
    }

    void Send(byte[] message)
    {
        const int MaxPayload = 4088;
        for (int at = 0; at == 0 || at < message.Length; at += MaxPayload)
        {
            int length = Math.Min(MaxPayload, message.Length - at);
            bool last = at + length >= message.Length;
            stream.Write(new byte[] { TabularResult, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, ++packetId, 0 });
            stream.Write(message, at, length);
        }
    }

    /// <summary>
    /// SQL Server does not check the login here. The user name, the unscrambled password and the
    /// database from the LOGIN7 record go straight to MariaDB, and a refusal from MariaDB comes
    /// back as the login error.
    /// </summary>
    bool Login(byte[] login)
    {
        string Field(int at) => Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, at), BitConverter.ToUInt16(login, at + 2) * 2);
        var password = new byte[BitConverter.ToUInt16(login, 46) * 2];
        for (int i = 0; i < password.Length; i++)
        {
            int b = login[BitConverter.ToUInt16(login, 44) + i] ^ 0xA5;
            password[i] = (byte)(b << 4 | b >> 4);
        }
        var settings = new MySqlConnectionStringBuilder
        {
            Server = Environment.GetEnvironmentVariable("MARIADB_HOST") ?? "127.0.0.1",
            Port = uint.Parse(Environment.GetEnvironmentVariable("MARIADB_PORT") ?? "3306"),
            UserID = Field(40),
            Password = Encoding.Unicode.GetString(password),
            Database = Field(68),
            AllowUserVariables = true,
            Pooling = false,
        };
        var tokens = new BinaryWriter(new MemoryStream());
        try
        {
            db = new MySqlConnection(settings.ConnectionString);
            db.Open();
            new MySqlCommand("SET SESSION sql_mode = CONCAT(@@SESSION.sql_mode, ',NO_BACKSLASH_ESCAPES')", db).ExecuteNonQuery();
        }
        catch (MySqlException e)
        {
            Error(tokens, e.Number, e.Message);
            Send(((MemoryStream)tokens.BaseStream).ToArray());
            return false;
        }
        tokens.Write(new byte[] { 0xE3, 0x08, 0x00, 0x07, 0x05 }); // ENVCHANGE: SQL collation
        tokens.Write(Collation);
        tokens.Write((byte)0);
        const string Program = "SqlServer";
        tokens.Write((byte)0xAD); // LOGINACK
        tokens.Write((ushort)(10 + Program.Length * 2));
        tokens.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 });
        BVarChar(tokens, Program);
        tokens.Write(new byte[] { 0x0F, 0x00, 0x07, 0xD0 });
        Done(tokens, 0, 0);
        Send(((MemoryStream)tokens.BaseStream).ToArray());
        return true;
    }

    byte[] Execute(byte type, byte[] request)
    {
        var input = new BinaryReader(new MemoryStream(request));
        input.BaseStream.Position = input.ReadUInt32(); // ALL_HEADERS
        var tokens = new BinaryWriter(new MemoryStream());
        try
        {
            using var command = type == SqlBatch ? new MySqlCommand(Translate(Encoding.Unicode.GetString(request, (int)input.BaseStream.Position, request.Length - (int)input.BaseStream.Position)), db) : Call(input);
            using var reader = command.ExecuteReader();
            long? pending = null;
            do
            {
                if (reader.FieldCount == 0) continue;
                if (pending != null) Done(tokens, 0x11, pending.Value);
                var scales = reader.GetColumnSchema().Select(c => c.NumericScale ?? 0).ToArray();
                WriteColumns(tokens, reader, scales);
                long rows = 0;
                for (; reader.Read(); rows++)
                {
                    tokens.Write((byte)0xD1);
                    for (int i = 0; i < reader.FieldCount; i++) WriteValue(tokens, reader.GetFieldType(i), reader.GetValue(i), scales[i]);
                }
                pending = rows;
            } while (reader.NextResult());
            Done(tokens, 0x10, pending ?? Math.Max(0, reader.RecordsAffected));
        }
        catch (Exception e)
        {
            tokens = new BinaryWriter(new MemoryStream());
            // Errors that do not come from MariaDB get number 50000. Any tokens already encoded
            // are discarded, so the client receives only the error.
            Error(tokens, e is MySqlException m ? m.Number : 50000, e.Message);
        }
        return ((MemoryStream)tokens.BaseStream).ToArray();
    }

    // A stored procedure by name, or sp_executesql (procedure id 10) with its statement and parameters.
    MySqlCommand Call(BinaryReader input)
    {
        ushort nameLength = input.ReadUInt16();
        string name = nameLength == 0xFFFF ? null : Encoding.Unicode.GetString(input.ReadBytes(nameLength * 2));
        int procedureId = name == null ? input.ReadUInt16() : 0;
        input.ReadUInt16(); // option flags
        var parameters = new List<MySqlParameter>();
        while (input.BaseStream.Position < input.BaseStream.Length)
        {
            string parameterName = Encoding.Unicode.GetString(input.ReadBytes(input.ReadByte() * 2));
            input.ReadByte(); // status
            parameters.Add(new MySqlParameter(parameterName, ReadValue(input)));
        }
        if (procedureId == SpExecuteSql)
        {
            var command = new MySqlCommand(Translate((string)parameters[0].Value), db);
            command.Parameters.AddRange(parameters.Skip(2).ToArray());
            return command;
        }
        // sp_executesql is the only numbered system procedure served here; any other procedure id
        // fails the request.
        if (name == null) throw new NotSupportedException("Procedure id " + procedureId + " is not supported.");
        var procedure = new MySqlCommand(Dbo.Replace(name, ""), db) { CommandType = CommandType.StoredProcedure };
        procedure.Parameters.AddRange(parameters.ToArray());
        return procedure;
    }

    static object ReadValue(BinaryReader input)
    {
        byte type = input.ReadByte();
        if (type == 0x26) // INTN
        {
            input.ReadByte();
            return input.ReadByte() switch { 0 => DBNull.Value, 1 => input.ReadByte(), 2 => input.ReadInt16(), 4 => input.ReadInt32(), _ => input.ReadInt64() };
        }
        // Only INTN and NVARCHAR parameters are read; any other parameter type fails the whole
        // request, whereas SQL Server accepts every RPC parameter type.
        if (type != 0xE7) throw new NotSupportedException($"Parameter type 0x{type:X2} is not supported.");
        ushort maxLength = input.ReadUInt16(); // NVARCHAR
        input.ReadBytes(5);
        if (maxLength != 0xFFFF)
        {
            ushort length = input.ReadUInt16();
            return length == 0xFFFF ? DBNull.Value : Encoding.Unicode.GetString(input.ReadBytes(length));
        }
        if (input.ReadUInt64() == ulong.MaxValue) return DBNull.Value;
        var text = new MemoryStream();
        for (uint chunk; (chunk = input.ReadUInt32()) != 0;) text.Write(input.ReadBytes((int)chunk));
        return Encoding.Unicode.GetString(text.ToArray());
    }

    // `exec name args` and `name 'arg'` become CALL name(args); the dbo. schema prefix is dropped.
    static string Translate(string sql)
    {
        sql = Dbo.Replace(sql, "");
        var call = Exec.Match(sql);
        if (!call.Success) call = ProcedureWithStrings.Match(sql);
        return call.Success ? $"CALL {call.Groups[1].Value}({call.Groups[2].Value})" : sql;
    }

    static void WriteColumns(BinaryWriter tokens, MySqlDataReader reader, int[] scales)
    {
        tokens.Write((byte)0x81);
        tokens.Write((ushort)reader.FieldCount);
        for (int i = 0; i < reader.FieldCount; i++)
        {
            tokens.Write(0);
            tokens.Write((ushort)0x0001); // nullable
            Type type = reader.GetFieldType(i);
            // Result column types are reduced to five. Every integer goes out as a 4 or 8 byte
            // INTN, so smallint and tinyint arrive widened, and decimals always carry precision
            // 38. Everything else, binary included, is sent as NVARCHAR(MAX).
            if (IsInteger(type)) tokens.Write(new byte[] { 0x26, (byte)(IsLong(type) ? 8 : 4) });
            else if (type == typeof(bool)) tokens.Write(new byte[] { 0x68, 1 });
            else if (type == typeof(decimal)) tokens.Write(new byte[] { 0x6A, 17, 38, (byte)scales[i] });
            else if (type == typeof(DateTime)) tokens.Write(new byte[] { 0x6F, 8 });
            else
            {
                tokens.Write(new byte[] { 0xE7, 0xFF, 0xFF });
                tokens.Write(Collation);
            }
            BVarChar(tokens, reader.GetName(i));
        }
    }

    static void WriteValue(BinaryWriter tokens, Type type, object value, int scale)
    {
        bool isNull = value is DBNull;
        if (IsInteger(type))
        {
            tokens.Write((byte)(isNull ? 0 : IsLong(type) ? 8 : 4));
            if (!isNull && IsLong(type)) tokens.Write(Convert.ToInt64(value));
            else if (!isNull) tokens.Write(Convert.ToInt32(value));
        }
        else if (type == typeof(bool))
        {
            tokens.Write((byte)(isNull ? 0 : 1));
            if (!isNull) tokens.Write((bool)value);
        }
        else if (type == typeof(decimal))
        {
            tokens.Write((byte)(isNull ? 0 : 17));
            if (isNull) return;
            decimal number = (decimal)value;
            tokens.Write((byte)(number < 0 ? 0 : 1));
            var bits = decimal.GetBits(decimal.Round(Math.Abs(number) * (decimal)Math.Pow(10, scale)));
            for (int i = 0; i < 3; i++) tokens.Write(bits[i]);
            tokens.Write(0);
        }
        else if (type == typeof(DateTime))
        {
            tokens.Write((byte)(isNull ? 0 : 8));
            if (isNull) return;
            var date = (DateTime)value;
            tokens.Write((date.Date - new DateTime(1900, 1, 1)).Days);
            tokens.Write((uint)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
        }
        else if (isNull) tokens.Write(ulong.MaxValue);
        else
        {
            string text = value is byte[] bytes ? Encoding.UTF8.GetString(bytes) : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            var data = Encoding.Unicode.GetBytes(text);
            tokens.Write((ulong)data.Length);
            if (data.Length > 0) { tokens.Write(data.Length); tokens.Write(data); }
            tokens.Write(0);
        }
    }

    static bool IsInteger(Type type) => type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(sbyte) || type == typeof(byte) || type == typeof(ushort) || type == typeof(uint) || type == typeof(ulong);

    static bool IsLong(Type type) => type == typeof(long) || type == typeof(uint) || type == typeof(ulong);

    static void BVarChar(BinaryWriter tokens, string text)
    {
        tokens.Write((byte)text.Length);
        tokens.Write(Encoding.Unicode.GetBytes(text));
    }

    static void Done(BinaryWriter tokens, ushort status, long rows)
    {
        tokens.Write((byte)0xFD);
        tokens.Write(status);
        tokens.Write((ushort)0);
        tokens.Write(rows);
    }

    // ERROR token and DONE with the error bit: SqlClient throws SqlException with this message.
    static void Error(BinaryWriter tokens, int number, string message)
    {
        tokens.Write((byte)0xAA);
        tokens.Write((ushort)(14 + message.Length * 2));
        tokens.Write(number);
        tokens.Write((byte)1);
        tokens.Write((byte)16);
        tokens.Write((ushort)message.Length);
        tokens.Write(Encoding.Unicode.GetBytes(message));
        tokens.Write((byte)0);
        tokens.Write((byte)0);
        tokens.Write(1);
        Done(tokens, 0x02, 0);
    }
}
