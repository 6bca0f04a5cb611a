// SQL Server stand-in: rewrites T-SQL, parsed by ScriptDom, into SQLite statements.
// Only the fragments SQLite reads differently are rewritten; the rest of the text is kept.
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

/// <summary>
/// Every CONVERT here yields text, because only the length of the target type is kept and the style
/// argument is dropped; SQL Server converts to the named type and applies the style.
/// </summary>
sealed class Translator : TSqlFragmentVisitor
{
    readonly string _sql;
    readonly Func<string, string> _tableName;
    readonly HashSet<TSqlFragment> _special = new();
    readonly HashSet<TSqlFragment> _columnTypes = new();
    readonly List<TSqlFragment> _sorted;
    readonly IList<TSqlParserToken> _tokens;

    Translator(string sql, TSqlFragment script, Func<string, string> tableName)
    {
        _sql = sql;
        _tableName = tableName;
        _tokens = script.ScriptTokenStream;
        script.Accept(this);
        _sorted = _special.OrderBy(f => f.StartOffset).ThenByDescending(f => f.FragmentLength).ToList();
    }

    /// <summary>The batch's statements in SQLite, each with the temp table it creates (or null).</summary>
    public static List<(string Sql, string Created)> Translate(string sql, Func<string, string> tableName)
    {
        var script = new TSql160Parser(false).Parse(new StringReader(sql), out var errors);
        if (errors.Count > 0)
            throw new InvalidOperationException($"Incorrect syntax near '{errors[0].Message}' (line {errors[0].Line}).");
        var t = new Translator(sql, script, tableName);
        var list = new List<(string, string)>();
        foreach (var batch in ((TSqlScript)script).Batches)
            foreach (var statement in batch.Statements)
            {
                string created = null;
                if (statement is SelectStatement { Into: not null } s) created = t.Name(s.Into.BaseIdentifier);
                if (statement is CreateTableStatement c) created = t.Name(c.SchemaObjectName.BaseIdentifier);
                list.Add((t.Render(statement), created));
            }
        return list;
    }

    public override void Visit(TSqlFragment node)
    {
        switch (node)
        {
            case BinaryExpression { BinaryExpressionType: BinaryExpressionType.Add }:
            case ConvertCall:
            case StringLiteral { IsNational: true }:
            case SelectStatement { Into: not null }:
                _special.Add(node);
                break;
            case Identifier i when i.Value.StartsWith('#'):
                _special.Add(node);
                break;
            case FunctionCall f when f.FunctionName.Value.Equals("ISNULL", StringComparison.OrdinalIgnoreCase):
                _special.Add(f.FunctionName);
                break;
            case ColumnDefinition c when c.DataType is SqlDataTypeReference r && IsText(r.SqlDataTypeOption):
                _special.Add(c.DataType);
                _columnTypes.Add(c.DataType);
                break;
        }
    }

    static bool IsText(SqlDataTypeOption o) => o is SqlDataTypeOption.Char or SqlDataTypeOption.VarChar or SqlDataTypeOption.NChar
        or SqlDataTypeOption.NVarChar or SqlDataTypeOption.Text or SqlDataTypeOption.NText;

    string Name(Identifier i) => _tableName(i.Value);

    string Render(TSqlFragment f) => _special.Contains(f) ? Special(f) : Copy(f.StartOffset, f.StartOffset + f.FragmentLength);

    string Copy(int start, int end, TSqlFragment self = null)
    {
        var sb = new StringBuilder();
        int pos = start;
        foreach (var f in _sorted)
        {
            if (f == self || f.StartOffset < pos || f.StartOffset + f.FragmentLength > end) continue;
            sb.Append(_sql, pos, f.StartOffset - pos).Append(Special(f));
            pos = f.StartOffset + f.FragmentLength;
        }
        return sb.Append(_sql, pos, end - pos).ToString();
    }

    string Special(TSqlFragment f)
    {
        switch (f)
        {
            case BinaryExpression b:
                return "tsql_add(" + Render(b.FirstExpression) + ", " + Render(b.SecondExpression) + ")";
            case ConvertCall c:
                return Convert((SqlDataTypeReference)c.DataType, Render(c.Parameter));
            case StringLiteral s:
                return "'" + s.Value.Replace("'", "''") + "'";
            case Identifier i when i.Value.StartsWith('#'):
                return "\"" + _tableName(i.Value) + "\"";
            case Identifier:
                return "ifnull";
            case SqlDataTypeReference when _columnTypes.Contains(f):
                return Copy(f.StartOffset, f.StartOffset + f.FragmentLength, f) + " COLLATE NOCASE";
            case SelectStatement s:
                // SELECT ... INTO t FROM ... becomes CREATE TABLE t AS SELECT ... FROM ...
                int into = s.Into.FirstTokenIndex - 1;
                while (_tokens[into].TokenType != TSqlTokenType.Into) into--;
                int end = s.StartOffset + s.FragmentLength;
                return "CREATE TABLE \"" + Name(s.Into.BaseIdentifier) + "\" AS " + Copy(s.StartOffset, _tokens[into].Offset, s)
                    + Copy(s.Into.StartOffset + s.Into.FragmentLength, end, s);
        }
        throw new InvalidOperationException(f.GetType().Name);
    }

    // CONVERT(varchar(n), value): the text cut to n characters (30 when no length is given)
    static string Convert(SqlDataTypeReference type, string value)
    {
        string length = type.Parameters.Count > 0 ? type.Parameters[0].Value : "30";
        return "substr(CAST(" + value + " AS TEXT), 1, " + length + ")";
    }
}
