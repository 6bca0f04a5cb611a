// SQL Server stand-in: one client connection speaking TDS (packets, login, batches, RPC, result tokens).
using System.Buffers.Binary;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

sealed class Session
{
    // Latin1_General_CI_AS: the collation sent for varchar data
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    readonly TcpClient _client;
    readonly NetworkStream _stream;
    readonly int _id;
    readonly List<string> _tempTables = new();
    int _packetSize = 4096;
    MemoryStream _out = new();

    public Session(TcpClient client, int id)
    {
        _client = client;
        _stream = client.GetStream();
        _id = id;
    }

    // '#name' is this connection's own table, '##name' is seen by every connection
    string TableName(string name) => name.StartsWith("##") || !name.StartsWith('#') ? name : name + "#" + _id;

    public void Run()
    {
        try
        {
            while (ReadMessage(out byte type, out byte[] data))
            {
                try
                {
                    switch (type)
                    {
                        case 0x12: PreLogin(); break;
                        case 0x10: Login(data); break;
                        case 0x01: Run(Encoding.Unicode.GetString(data, SkipHeaders(data), data.Length - SkipHeaders(data)), new(), false); break;
                        case 0x03: Rpc(data); break;
                        case 0x06: Done(0xFD, 0x0020, 0); break;
                        default: Done(0xFD, 0, 0); break;
                    }
                }
                catch (Exception e) when (e is not IOException)
                {
                    _out = new MemoryStream();
                    Error(e.Message);
                    Done(0xFD, 0x0002, 0);
                }
                Flush();
            }
        }
        catch (IOException) { }
        catch (SocketException) { }
        finally
        {
            Program.DropTables(_tempTables);
            _client.Close();
        }
    }

    bool ReadMessage(out byte type, out byte[] data)
    {
        var message = new MemoryStream();
        var header = new byte[8];
        type = 0;
        while (true)
        {
            if (!ReadExactly(header)) { data = null; return false; }
            type = header[0];
            if ((header[1] & 0x08) != 0)
            {
                // a pooled connection taken again is reset: its temp tables go, as on SQL Server
                Program.DropTables(_tempTables);
                _tempTables.Clear();
            }
            var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
            if (!ReadExactly(body)) { data = null; return false; }
            message.Write(body);
            if ((header[1] & 0x01) != 0) break;
        }
        data = message.ToArray();
        return true;
    }

    bool ReadExactly(byte[] buffer)
    {
        try { _stream.ReadExactly(buffer); return true; }
        catch (EndOfStreamException) { return false; }
    }

    void Flush()
    {
        byte[] data = _out.ToArray();
        _out = new MemoryStream();
        int offset = 0;
        byte packetId = 1;
        do
        {
            int size = Math.Min(_packetSize - 8, data.Length - offset);
            var header = new byte[8];
            header[0] = 0x04;
            header[1] = (byte)(offset + size == data.Length ? 0x01 : 0x00);
            BinaryPrimitives.WriteUInt16BigEndian(header.AsSpan(2), (ushort)(size + 8));
            BinaryPrimitives.WriteUInt16BigEndian(header.AsSpan(4), (ushort)_id);
            header[6] = packetId++;
            _stream.Write(header);
            _stream.Write(data, offset, size);
            offset += size;
        } while (offset < data.Length);
    }

    static int SkipHeaders(byte[] data) => BinaryPrimitives.ReadInt32LittleEndian(data);

    void PreLogin()
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS
        byte[][] options = { new byte[] { 16, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, Array.Empty<byte>(), new byte[] { 0 } };
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            _out.WriteByte((byte)i);
            WriteUInt16BE(offset);
            WriteUInt16BE(options[i].Length);
            offset += options[i].Length;
        }
        _out.WriteByte(0xFF);
        foreach (var o in options) _out.Write(o);
    }

    void Login(byte[] data)
    {
        // Any login is accepted without checking the user or password, unlike SQL Server.
        _packetSize = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(8));
        if (_packetSize < 512 || _packetSize > 32767) _packetSize = 4096;
        int dbOffset = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(68)), dbLength = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(70));
        string database = dbLength > 0 ? Encoding.Unicode.GetString(data, dbOffset, dbLength * 2) : "master";
        EnvChange(1, BVarChar(database), BVarChar("master"));
        EnvChange(7, new byte[] { 5 }.Concat(Collation).ToArray(), new byte[] { 0 });
        EnvChange(4, BVarChar(_packetSize.ToString()), BVarChar("4096"));
        var ack = new MemoryStream();
        ack.WriteByte(1);
        ack.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        ack.Write(BVarChar("Microsoft SQL Server"));
        ack.Write(new byte[] { 16, 0, 0x07, 0xD0 });
        Token(0xAD, ack.ToArray());
        Done(0xFD, 0, 0);
    }

    void EnvChange(byte type, byte[] newValue, byte[] oldValue) => Token(0xE3, new[] { type }.Concat(newValue).Concat(oldValue).ToArray());

    void Token(byte token, byte[] body)
    {
        _out.WriteByte(token);
        WriteUInt16(body.Length);
        _out.Write(body);
    }

    static byte[] BVarChar(string s) => new[] { (byte)s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();

    void Rpc(byte[] data)
    {
        var r = new Reader(data, SkipHeaders(data));
        int nameLength = r.UInt16();
        string proc = nameLength == 0xFFFF ? (r.UInt16() == 10 ? "sp_executesql" : "?") : r.Text(nameLength);
        r.UInt16();
        var values = new List<(string Name, object Value)>();
        while (!r.End) values.Add((r.Text(r.Byte()), r.Skip(1).Value()));
        // Only sp_executesql runs; any other procedure name gets an error, unlike SQL Server,
        // which runs the named stored procedure.
        if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            Error("Could not find stored procedure '" + proc + "'.");
            Done(0xFE, 0x0002, 0);
            return;
        }
        Run((string)values[0].Value, values.Skip(2).ToDictionary(v => v.Name, v => v.Value), true);
    }

    void Run(string sql, Dictionary<string, object> parameters, bool inProc)
    {
        byte done = inProc ? (byte)0xFF : (byte)0xFD;
        try
        {
            Program.Execute(sql, parameters, TableName, _tempTables, Result, count => Done(done, 0x0011, count));
        }
        catch (Exception e) when (e is SqliteException or InvalidOperationException or FormatException or OverflowException)
        {
            // Error texts are SQLite's messages with their prefix removed, not SQL Server's
            // messages.
            Error(e is SqliteException s ? s.Message.Replace("SQLite Error " + s.SqliteErrorCode + ": ", "") : e.Message);
            Done(done, 0x0003, 0);
        }
        if (inProc)
        {
            _out.WriteByte(0x79);
            _out.Write(new byte[4]);
            Done(0xFE, 0, 0);
        }
        else Done(0xFD, 0, 0);
        void Result(SqliteDataReader reader)
        {
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            var types = new char[reader.FieldCount];
            _out.WriteByte(0x81);
            WriteUInt16(reader.FieldCount);
            for (int c = 0; c < reader.FieldCount; c++)
            {
                var values = rows.Select(row => row[c]).Where(v => v is not DBNull).ToList();
                // Column types come from the returned values, not from declared types as in SQL
                // Server. Whole numbers all within the int range give int, other whole numbers
                // give bigint, a mix with reals gives float, and anything else gives text.
                types[c] = values.Count == 0 ? (reader.GetDataTypeName(c).Contains("INT", StringComparison.OrdinalIgnoreCase) ? 'i' : 's')
                    : values.All(v => v is long l && l >= int.MinValue && l <= int.MaxValue) ? 'i'
                    : values.All(v => v is long) ? 'l' : values.All(v => v is long or double) ? 'f' : 's';
                _out.Write(new byte[] { 0, 0, 0, 0, 0x09, 0x00 });
                switch (types[c])
                {
                    case 'i': _out.Write(new byte[] { 0x26, 4 }); break;
                    case 'l': _out.Write(new byte[] { 0x26, 8 }); break;
                    case 'f': _out.Write(new byte[] { 0x6D, 8 }); break;
                    default: _out.WriteByte(0xE7); WriteUInt16(8000); _out.Write(Collation); break;
                }
                _out.Write(BVarChar(reader.GetName(c)));
            }
            foreach (var row in rows)
            {
                _out.WriteByte(0xD1);
                for (int c = 0; c < row.Length; c++)
                {
                    object v = row[c];
                    switch (types[c])
                    {
                        case 'i': if (v is DBNull) _out.WriteByte(0); else { _out.WriteByte(4); WriteInt32((int)(long)v); } break;
                        case 'l': if (v is DBNull) _out.WriteByte(0); else { _out.WriteByte(8); _out.Write(BitConverter.GetBytes((long)v)); } break;
                        case 'f': if (v is DBNull) _out.WriteByte(0); else { _out.WriteByte(8); _out.Write(BitConverter.GetBytes(Convert.ToDouble(v))); } break;
                        default:
                            byte[] bytes = v is DBNull ? null : Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
                            // Text over 8000 bytes is cut, unlike SQL Server, which returns the
                            // whole value.
                            if (bytes != null && bytes.Length > 8000) bytes = bytes[..8000];
                            WriteUInt16(bytes == null ? 0xFFFF : bytes.Length);
                            if (bytes != null) _out.Write(bytes);
                            break;
                    }
                }
            }
            Done(done, 0x0011, rows.Count);
        }
    }

    void Error(string message)
    {
        var body = new MemoryStream();
        // Every error goes out with the same number, state, class and line, unlike SQL Server,
        // which reports each error's own.
        body.Write(BitConverter.GetBytes(50000));
        body.WriteByte(1);
        body.WriteByte(16);
        body.Write(BitConverter.GetBytes((ushort)message.Length));
        body.Write(Encoding.Unicode.GetBytes(message));
        body.Write(BVarChar("SqlServerStandIn"));
        body.WriteByte(0);
        body.Write(BitConverter.GetBytes(1));
        Token(0xAA, body.ToArray());
    }

    void Done(byte token, int status, long count)
    {
        _out.WriteByte(token);
        WriteUInt16(status);
        WriteUInt16(0xC1);
        _out.Write(BitConverter.GetBytes(count));
    }

    void WriteUInt16(int v) => _out.Write(BitConverter.GetBytes((ushort)v));
    void WriteUInt16BE(int v) { _out.WriteByte((byte)(v >> 8)); _out.WriteByte((byte)v); }
    void WriteInt32(int v) => _out.Write(BitConverter.GetBytes(v));

    /// <summary>Reads RPC parameters: TYPE_INFO and value of the types SqlClient sends.</summary>
    sealed class Reader(byte[] data, int pos)
    {
        public bool End => pos >= data.Length;
        public byte Byte() => data[pos++];
        public int UInt16() { pos += 2; return BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(pos - 2)); }
        public Reader Skip(int n) { pos += n; return this; }
        byte[] Bytes(int n) { pos += n; return data[(pos - n)..pos]; }
        public string Text(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));

        public object Value()
        {
            byte type = Byte();
            switch (type)
            {
                case 0x26: case 0x6F:
                    {
                        Byte();
                        int n = Byte();
                        if (n == 0) return null;
                        var b = Bytes(n);
                        // smallint, or datetime (days since 1900, then 1/300 seconds)
                        return type == 0x6F ? Date(BitConverter.ToInt32(b), BitConverter.ToUInt32(b, 4) / 300.0) : (long)BitConverter.ToInt16(b);
                    }
                case 0xE7: case 0xA7:
                    {
                        int max = UInt16();
                        Skip(5);
                        byte[] b;
                        if (max == 0xFFFF)
                        {
                            if (BitConverter.ToUInt64(Bytes(8)) == ulong.MaxValue) return null;
                            var m = new MemoryStream();
                            for (int n; (n = BitConverter.ToInt32(Bytes(4))) > 0;) m.Write(Bytes(n));
                            b = m.ToArray();
                        }
                        else
                        {
                            int n = UInt16();
                            if (n == 0xFFFF) return null;
                            b = Bytes(n);
                        }
                        return type == 0xE7 ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b);
                    }
                case 0x63:
                    {
                        Skip(4 + 5);
                        int n = BitConverter.ToInt32(Bytes(4));
                        if (n == -1) return null;
                        return Encoding.Unicode.GetString(Bytes(n));
                    }
                default:
                    // Other parameter types throw, whereas SQL Server accepts every type SqlClient
                    // sends.
                    throw new InvalidOperationException("Unsupported parameter type 0x" + type.ToString("X2"));
            }
        }

        // dates are kept as text 'yyyy/MM/dd', as the schema stores them
        static string Date(int days, double seconds)
        {
            var d = new DateTime(1900, 1, 1).AddDays(days).AddSeconds(Math.Round(seconds));
            return d.ToString(d.TimeOfDay == TimeSpan.Zero ? "yyyy/MM/dd" : "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
