// SQL Server stand-in (SQL Server itself cannot be had here): listens on 127.0.0.1:<port>, speaks as much
// TDS 7.4 as System.Data.SqlClient needs (PRELOGIN without encryption, LOGIN7, SQL batches, RPC
// sp_executesql), and runs the statements, rewritten from T-SQL by Translator, on one SQLite database file.
// Usage: SqlServer <port> <database file> [file.sql ...]   (the .sql files run at start, batches split on GO)
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

static class Program
{
    static SqliteConnection _db;
    static readonly object _lock = new();
    static int _sessions;

    static void Main(string[] args)
    {
        int port = int.Parse(args[0]);
        File.Delete(args[1]);
        _db = new SqliteConnection("Data Source=" + args[1]);
        _db.Open();
        Functions.Register(_db);
        foreach (var file in args.Skip(2))
            foreach (var (sql, _) in Translator.Translate(File.ReadAllText(file), name => name))
                using (var cmd = new SqliteCommand(sql, _db)) cmd.ExecuteNonQuery();
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new Session(client, Interlocked.Increment(ref _sessions)).Run()) { IsBackground = true }.Start();
        }
    }

    /// <summary>Runs one batch; each statement's result set or row count is written by the callbacks.</summary>
    public static void Execute(string sql, Dictionary<string, object> parameters, Func<string, string> tableName, List<string> tempTables,
        Action<SqliteDataReader> onResult, Action<int> onCount)
    {
        lock (_lock)
        {
            foreach (var (text, created) in Translator.Translate(sql, tableName))
            {
                using var cmd = new SqliteCommand(text, _db);
                foreach (var p in parameters)
                    if (text.Contains(p.Key, StringComparison.OrdinalIgnoreCase)) cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.FieldCount > 0) onResult(reader);
                    else onCount(reader.RecordsAffected);
                }
                if (created != null) tempTables.Add(created);
            }
        }
    }

    public static void DropTables(List<string> tables)
    {
        lock (_lock)
            foreach (var t in tables)
                using (var cmd = new SqliteCommand("DROP TABLE IF EXISTS \"" + t + "\"", _db)) cmd.ExecuteNonQuery();
    }
}

/// <summary>T-SQL functions that SQLite lacks, or whose rules differ.</summary>
static class Functions
{
    public static void Register(SqliteConnection db)
    {
        db.CreateCollation("NOCASE", (a, b) => string.Compare(a, b, StringComparison.OrdinalIgnoreCase));
        db.CreateFunction("tsql_add", (object a, object b) => Add(a, b), true);
        db.CreateFunction("len", (object s) => s is null or DBNull ? null : (object)(long)Text(s).TrimEnd(' ').Length, true);
        db.CreateFunction("str", (object a) => Str(a), true);
        db.CreateFunction("charindex", (object a, object b) => a is null or DBNull || b is null or DBNull ? null
            : (object)(long)(Text(b).IndexOf(Text(a), StringComparison.OrdinalIgnoreCase) + 1), true);
    }

    static string Text(object o) => Convert.ToString(o, CultureInfo.InvariantCulture);

    static double Number(object o) => o is string s ? double.Parse(s.Trim(), CultureInfo.InvariantCulture) : Convert.ToDouble(o, CultureInfo.InvariantCulture);

    // '+' joins two strings and adds anything else (a string beside a number is read as a number)
    static object Add(object a, object b)
    {
        if (a is null or DBNull || b is null or DBNull) return null;
        if (a is string sa && b is string sb) return sa + sb;
        if (a is long la && b is long lb) return la + lb;
        double sum = Number(a) + Number(b);
        return sum == Math.Floor(sum) && (a is long || b is long) && Math.Abs(sum) < long.MaxValue ? (object)(long)sum : sum;
    }

    // STR(number): rounded to a whole number, right-aligned in 10 characters, '*' when it does not fit
    static object Str(object a)
    {
        if (a is null or DBNull) return null;
        string s = Math.Round(Number(a), MidpointRounding.AwayFromZero).ToString("F0", CultureInfo.InvariantCulture);
        return s.Length > 10 ? new string('*', 10) : s.PadLeft(10);
    }
}
