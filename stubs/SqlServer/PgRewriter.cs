// Stand-in for SQL Server (T-SQL over PostgreSQL): rewrites one parsed T-SQL statement or
// expression into PostgreSQL text, with the batch's variables passed as $n parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Npgsql;
using NpgsqlTypes;

namespace SqlServer
{
    /// <summary>
    /// Emits the token stream of a fragment with edits collected from its syntax tree: an edit
    /// replaces a token range with computed text, which may emit the sub-fragments inside it.
    /// </summary>
    internal sealed class PgRewriter : TSqlFragmentVisitor
    {
        private sealed class Edit
        {
            public int End;
            public Func<string> Text;
            public bool Active;
        }

        private static readonly HashSet<string> Reserved = new HashSet<string>((
            "all analyse analyze and any array as asc asymmetric both case cast check collate column constraint create " +
            "current_catalog current_date current_role current_time current_timestamp current_user default deferrable " +
            "desc distinct do else end except false fetch for foreign from grant group having in initially intersect " +
            "into lateral leading limit localtime localtimestamp not null offset on only or order placing primary " +
            "references returning select session_user some symmetric table then to trailing true union unique user " +
            "using variadic when where window with authorization binary collation concurrently cross current_schema " +
            "freeze full ilike inner is isnull join left like natural notnull outer overlaps right similar tablesample verbose")
            .Split(' '));

        private readonly TSqlBatchRunner runner;
        private readonly IList<TSqlParserToken> tokens;
        private readonly Dictionary<int, List<Edit>> edits = new Dictionary<int, List<Edit>>();
        private readonly Dictionary<string, int> parameterIndex = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private bool inOutput;

        public readonly List<NpgsqlParameter> Parameters = new List<NpgsqlParameter>();

        public PgRewriter(TSqlBatchRunner runner, TSqlFragment root)
        {
            this.runner = runner;
            tokens = root.ScriptTokenStream;
            root.Accept(this);
        }

        // ---- Emission ----

        public string Emit(TSqlFragment fragment)
        {
            if (fragment == null)
                return "";
            int first = fragment.FirstTokenIndex;
            if (fragment is BooleanExpression && tokens[Previous(first)].TokenType == TSqlTokenType.Exists)
                first = Previous(first); // ScriptDom leaves EXISTS out of the predicate's tokens
            return Emit(first, fragment.LastTokenIndex);
        }

        public string Emit(int from, int to)
        {
            var sb = new StringBuilder();
            for (int i = from; i <= to; )
            {
                Edit best = null;
                if (edits.TryGetValue(i, out var list))
                {
                    foreach (var e in list)
                        if (!e.Active && e.End <= to && (best == null || e.End > best.End))
                            best = e;
                }
                if (best == null)
                {
                    sb.Append(tokens[i].Text);
                    if (tokens[i].TokenType == TSqlTokenType.SingleLineComment)
                        sb.Append('\n'); // text added after it must not land in the comment
                    i++;
                    continue;
                }
                best.Active = true;
                try { sb.Append(best.Text()); }
                finally { best.Active = false; }
                i = best.End + 1;
            }
            return sb.ToString();
        }

        /// <summary>The whole statement as one PostgreSQL statement (no trailing semicolon).</summary>
        public string Sql(TSqlStatement statement)
        {
            switch (statement)
            {
                case SelectStatement select when select.Into != null:
                    // SELECT INTO a # table here makes a temporary table that PostgreSQL drops
                    // when the transaction commits. SQL Server keeps a local # table until the
                    // session ends or the procedure that created it returns.
                    bool temp = select.Into.BaseIdentifier.Value.StartsWith("#");
                    return (temp ? "CREATE TEMP TABLE " + Emit(select.Into) + " ON COMMIT DROP AS "
                        : "CREATE TABLE " + Emit(select.Into) + " AS ") + Body(statement);
                case InsertStatement insert:
                    return Body(statement) + Returning(insert.InsertSpecification.OutputClause);
                case UpdateStatement update:
                    return Update(update.UpdateSpecification);
                case DeleteStatement delete:
                    return Delete(delete.DeleteSpecification);
                // A CREATE TABLE for a # name also gets ON COMMIT DROP, so the table is gone after
                // commit. In SQL Server it lasts for the session or the creating procedure.
                case CreateTableStatement create when create.SchemaObjectName.BaseIdentifier.Value.StartsWith("#"):
                    return "CREATE TEMP TABLE " + Trim(Emit(create.SchemaObjectName.FirstTokenIndex, create.LastTokenIndex))
                        + " ON COMMIT DROP";
                default:
                    return Body(statement);
            }
        }

        /// <summary>`name(args)` for EXEC name args, or null when it is not a procedure call.</summary>
        public string ProcedureCall(ExecuteSpecification exec)
        {
            if (!(exec.ExecutableEntity is ExecutableProcedureReference proc) || proc.ProcedureReference?.ProcedureReference == null)
                return null;
            var args = proc.Parameters.Select(p =>
                (p.Variable != null ? p.Variable.Name.TrimStart('@').ToLowerInvariant() + " => " : "") + Emit(p.ParameterValue));
            return Emit(proc.ProcedureReference.ProcedureReference.Name) + "(" + string.Join(", ", args) + ")";
        }

        /// <summary>
        /// A reference to a batch variable: $n, cast to the variable's declared type. A caller's
        /// string, bool or null goes in as a literal, untyped like a T-SQL literal would be.
        /// </summary>
        public string Variable(string name)
        {
            var v = runner.Variable(name);
            if (v.Type == null && (v.Value == null || v.Value is string || v.Value is char || v.Value is bool))
                return v.Value is bool b ? (b ? "'1'" : "'0'") : Literal(v.Value?.ToString());
            if (!parameterIndex.TryGetValue(name, out int n))
            {
                var p = new NpgsqlParameter { Value = v.Value is char c ? c.ToString() : v.Value ?? DBNull.Value };
                if (v.Value == null || v.Value is string || v.Value is char)
                    p.NpgsqlDbType = NpgsqlDbType.Unknown;
                Parameters.Add(p);
                parameterIndex[name] = n = Parameters.Count;
            }
            return v.Type == null ? "$" + n : "CAST($" + n + " AS " + v.Type + ")";
        }

        private string Body(TSqlFragment f)
        {
            return Trim(Emit(f));
        }

        private static string Trim(string sql)
        {
            return sql.Trim().TrimEnd(';').TrimEnd();
        }

        private string Returning(OutputClause output)
        {
            return output == null ? "" : " RETURNING " + string.Join(", ", output.SelectColumns.Select(Emit));
        }

        // UPDATE a SET … FROM T1 a JOIN T2 b ON … → UPDATE T1 AS a SET … FROM T2 b WHERE (on) AND (where).
        private string Update(UpdateSpecification u)
        {
            var sets = string.Join(", ", u.SetClauses.Select(c =>
            {
                if (!(c is AssignmentSetClause a) || a.Column == null)
                    return Emit(c);
                var column = Emit(a.Column.MultiPartIdentifier.Identifiers.Last());
                var value = Emit(a.NewValue);
                var op = Operator(a.AssignmentKind);
                return column + " = " + (op == null ? value : column + " " + op + " (" + value + ")");
            }));
            var where = u.WhereClause?.SearchCondition == null ? null : Emit(u.WhereClause.SearchCondition);
            var target = Target(u.Target, u.FromClause, out string from, out string on);
            return "UPDATE " + target + " SET " + sets + (from == "" ? "" : " FROM " + from) + Where(on, where) + Returning(u.OutputClause);
        }

        private string Delete(DeleteSpecification d)
        {
            var where = d.WhereClause?.SearchCondition == null ? null : Emit(d.WhereClause.SearchCondition);
            var target = Target(d.Target, d.FromClause, out string from, out string on);
            return "DELETE FROM " + target + (from == "" ? "" : " USING " + from) + Where(on, where) + Returning(d.OutputClause);
        }

        private static string Where(string on, string where)
        {
            var parts = new[] { on, where }.Where(p => p != null).Select(p => "(" + p + ")").ToList();
            return parts.Count == 0 ? "" : " WHERE " + string.Join(" AND ", parts);
        }

        /// <summary>
        /// The UPDATE/DELETE target and the rest of FROM. When FROM names the target (T1 a … UPDATE a)
        /// and it leads an inner join, it becomes `T1 AS a` and the join's ON condition moves to
        /// WHERE; elsewhere in FROM, the target is matched to its FROM entry by ctid.
        /// </summary>
        private string Target(TableReference target, FromClause fromClause, out string from, out string on)
        {
            var tables = fromClause?.TableReferences ?? new List<TableReference>();
            from = string.Join(", ", tables.Select(Emit));
            on = null;
            var name = (target as NamedTableReference)?.SchemaObject.BaseIdentifier.Value;
            var entry = Named(tables).FirstOrDefault(n => n.Alias != null
                ? string.Equals(n.Alias.Value, name, StringComparison.OrdinalIgnoreCase)
                : string.Equals(n.SchemaObject.BaseIdentifier.Value, name, StringComparison.OrdinalIgnoreCase));
            if (entry == null)
                return Emit(target);
            var asAlias = Emit(entry.SchemaObject) + (entry.Alias == null ? "" : " AS " + Emit(entry.Alias));
            if (tables[0] == entry)
            {
                from = string.Join(", ", tables.Skip(1).Select(Emit));
                return asAlias;
            }
            var join = tables[0] as QualifiedJoin;
            while (join?.FirstTableReference is QualifiedJoin inner)
                join = inner;
            var exposed = (entry.Alias ?? entry.SchemaObject.BaseIdentifier).Value;
            bool usedLater = join != null && Enumerable.Range(join.LastTokenIndex + 1, Math.Max(0, tables[0].LastTokenIndex - join.LastTokenIndex))
                .Any(i => tokens[i].Text.Trim('[', ']', '"').Equals(exposed, StringComparison.OrdinalIgnoreCase)
                    && tokens[Following(i)].TokenType == TSqlTokenType.Dot);
            if (join != null && join.FirstTableReference == entry && join.QualifiedJoinType == QualifiedJoinType.Inner && !usedLater)
            {
                var second = join.SecondTableReference;
                AddEdit(join.FirstTokenIndex, join.LastTokenIndex, () => Emit(second), true);
                on = Emit(join.SearchCondition);
                from = string.Join(", ", tables.Select(Emit));
                return asAlias;
            }
            on = "tsql_target__.ctid = " + (entry.Alias != null ? Emit(entry.Alias) : Emit(entry.SchemaObject)) + ".ctid";
            return Emit(entry.SchemaObject) + " AS tsql_target__";
        }

        private static IEnumerable<NamedTableReference> Named(IEnumerable<TableReference> refs)
        {
            foreach (var r in refs)
            {
                if (r is NamedTableReference n)
                    yield return n;
                else if (r is JoinTableReference j)
                    foreach (var x in Named(new[] { j.FirstTableReference, j.SecondTableReference }))
                        yield return x;
                else if (r is JoinParenthesisTableReference p)
                    foreach (var x in Named(new[] { p.Join }))
                        yield return x;
            }
        }

        public static string Operator(AssignmentKind kind)
        {
            switch (kind)
            {
                case AssignmentKind.AddEquals: return "+";
                case AssignmentKind.SubtractEquals: return "-";
                case AssignmentKind.MultiplyEquals: return "*";
                case AssignmentKind.DivideEquals: return "/";
                case AssignmentKind.ModEquals: return "%";
                default: return null;
            }
        }

        // ---- Names and types ----

        /// <summary>An identifier for PostgreSQL: lower case, quoted only when it has to be; #t → tmp_t.</summary>
        public static string Ident(string name)
        {
            if (name.StartsWith("#"))
                name = "tmp_" + name.TrimStart('#');
            var lower = name.ToLowerInvariant();
            bool plain = lower.Length > 0 && (char.IsLetter(lower[0]) || lower[0] == '_')
                && lower.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '$');
            return plain && !Reserved.Contains(lower) ? lower : "\"" + lower.Replace("\"", "\"\"") + "\"";
        }

        private static string Literal(string s)
        {
            return s == null ? "NULL" : "'" + s.Replace("'", "''") + "'";
        }

        /// <summary>The PostgreSQL type for a T-SQL type; in CAST/CONVERT a bare char means varchar.</summary>
        public static string PgType(DataTypeReference type, bool inCast = false)
        {
            if (!(type is SqlDataTypeReference s))
            {
                var name = type.Name.BaseIdentifier.Value.ToLowerInvariant();
                return name == "sysname" ? "varchar(128)" : Ident(name);
            }
            var ps = s.Parameters.Select(p => p.Value).ToList();
            var size = ps.Count > 0 && !ps[0].Equals("max", StringComparison.OrdinalIgnoreCase) ? "(" + string.Join(",", ps) + ")" : "";
            switch (s.SqlDataTypeOption)
            {
                case SqlDataTypeOption.BigInt: return "bigint";
                case SqlDataTypeOption.Int: return "integer";
                case SqlDataTypeOption.SmallInt:
                case SqlDataTypeOption.TinyInt:
                // tinyint and bit both become smallint with no range check. A bit column here
                // stores any smallint, where SQL Server turns any nonzero value into 1. A tinyint
                // column here accepts values outside SQL Server's 0 to 255.
                case SqlDataTypeOption.Bit: return "smallint";
                case SqlDataTypeOption.Decimal:
                case SqlDataTypeOption.Numeric: return ps.Count > 0 ? "numeric" + size : "numeric(18,0)";
                case SqlDataTypeOption.Money:
                case SqlDataTypeOption.SmallMoney: return "numeric(19,4)";
                // Every float becomes float8 and its precision argument is ignored. In SQL Server,
                // float(1) through float(24) is a 4-byte real.
                case SqlDataTypeOption.Float: return "float8";
                case SqlDataTypeOption.Real: return "float4";
                case SqlDataTypeOption.Char:
                // A bare char in CAST or CONVERT becomes unbounded varchar, so nothing is
                // truncated. SQL Server reads it as char(30) there and as char(1) in a
                // declaration.
                case SqlDataTypeOption.NChar: return size == "" && inCast ? "varchar" : "char" + size;
                case SqlDataTypeOption.VarChar:
                // varchar or nvarchar without a length becomes unbounded varchar. SQL Server gives
                // it length 1 in a declaration and 30 in CAST or CONVERT.
                case SqlDataTypeOption.NVarChar: return "varchar" + size;
                case SqlDataTypeOption.Text:
                case SqlDataTypeOption.NText:
                case SqlDataTypeOption.Sql_Variant: return "text";
                case SqlDataTypeOption.DateTime:
                case SqlDataTypeOption.SmallDateTime:
                case SqlDataTypeOption.DateTime2: return "timestamp";
                case SqlDataTypeOption.Date: return "date";
                case SqlDataTypeOption.Time: return "time";
                // timestamptz keeps only the instant and drops the offset that was written with
                // the value. SQL Server's datetimeoffset stores that offset and returns it.
                case SqlDataTypeOption.DateTimeOffset: return "timestamptz";
                case SqlDataTypeOption.UniqueIdentifier: return "uuid";
                case SqlDataTypeOption.Binary:
                case SqlDataTypeOption.VarBinary:
                case SqlDataTypeOption.Image:
                case SqlDataTypeOption.Timestamp:
                case SqlDataTypeOption.Rowversion: return "bytea";
                default: return s.SqlDataTypeOption.ToString().ToLowerInvariant();
            }
        }

        private static string ObjectName(string name)
        {
            var parts = name.Split('.').Where(p => p.Length > 0).Select(p => p.Trim('[', ']', '"')).ToList();
            var last = parts.Last();
            if (last.StartsWith("#"))
                return "pg_temp." + Ident(last);
            return (parts.Count > 1 ? Ident(parts[parts.Count - 2]) + "." : "") + Ident(last);
        }

        // ---- Edits ----

        private void AddEdit(int start, int end, Func<string> text, bool first = false)
        {
            if (!edits.TryGetValue(start, out var list))
                edits[start] = list = new List<Edit>();
            list.Insert(first ? 0 : list.Count, new Edit { End = end, Text = text });
        }

        /// <summary>The fragment cast to a PostgreSQL type, around the rewriting it already has.</summary>
        public void Cast(TSqlFragment f, string type)
        {
            AddEdit(f.FirstTokenIndex, f.LastTokenIndex, () => "CAST((" + Emit(f) + ") AS " + type + ")", true);
        }

        private void Replace(TSqlFragment f, Func<string> text)
        {
            AddEdit(f.FirstTokenIndex, f.LastTokenIndex, text);
        }

        private void Replace(TSqlFragment f, string text)
        {
            AddEdit(f.FirstTokenIndex, f.LastTokenIndex, () => text);
        }

        private int Previous(int i)
        {
            do i--; while (i > 0 && IsSpace(tokens[i]));
            return i;
        }

        private int Following(int i)
        {
            do i++; while (i < tokens.Count - 1 && IsSpace(tokens[i]));
            return i;
        }

        private static bool IsSpace(TSqlParserToken t)
        {
            return t.TokenType == TSqlTokenType.WhiteSpace || t.TokenType == TSqlTokenType.SingleLineComment
                || t.TokenType == TSqlTokenType.MultilineComment;
        }

        // ---- Visits: each registers the edits for one T-SQL construct ----

        public override void Visit(Identifier node)
        {
            var v = node.Value;
            if (string.IsNullOrEmpty(v) || v.StartsWith("@"))
                return;
            if (node.QuoteType != QuoteType.NotQuoted || v.StartsWith("#") || Reserved.Contains(v.ToLowerInvariant()))
                Replace(node, Ident(v));
        }

        public override void Visit(SchemaObjectName node)
        {
            var b = node.BaseIdentifier;
            if (b == null)
                return;
            if (b.Value.StartsWith("#"))
                Replace(node, Ident(b.Value));
            else if (string.Equals(node.SchemaIdentifier?.Value, "information_schema", StringComparison.OrdinalIgnoreCase)
                && (b.Value.Equals("tables", StringComparison.OrdinalIgnoreCase) || b.Value.Equals("columns", StringComparison.OrdinalIgnoreCase)))
                Replace(node, "dbo.tsql_" + b.Value.ToLowerInvariant()); // views in tsql_compat.sql
            else if (node.DatabaseIdentifier != null || node.ServerIdentifier != null)
                Replace(node, () => (string.IsNullOrEmpty(node.SchemaIdentifier?.Value) ? "" : Emit(node.SchemaIdentifier) + ".") + Emit(b));
        }

        public override void Visit(DataTypeReference node)
        {
            Replace(node, PgType(node));
        }

        public override void Visit(StringLiteral node)
        {
            if (node.IsNational)
                Replace(node, Literal(node.Value));
        }

        public override void Visit(VariableReference node)
        {
            Replace(node, () => runner.IsTableVariable(node.Name) ? TSqlBatchRunner.TableVariable(node.Name) : Variable(node.Name));
        }

        public override void Visit(GlobalVariableExpression node)
        {
            Replace(node, () => runner.Global(node.Name));
        }

        public override void Visit(CastCall node)
        {
            Replace(node, () => Convert(node.DataType, node.Parameter, null));
        }

        /// <summary>
        /// TRY_CAST, and TRY_CONVERT below, become a plain CAST, so a value that cannot convert
        /// raises a PostgreSQL error. SQL Server returns NULL in that case.
        /// </summary>
        public override void Visit(TryCastCall node)
        {
            Replace(node, () => Convert(node.DataType, node.Parameter, null));
        }

        public override void Visit(ConvertCall node)
        {
            Replace(node, () => Convert(node.DataType, node.Parameter, node.Style));
        }

        public override void Visit(TryConvertCall node)
        {
            Replace(node, () => Convert(node.DataType, node.Parameter, node.Style));
        }

        private string Convert(DataTypeReference type, ScalarExpression value, ScalarExpression style)
        {
            var t = PgType(type, true);
            var v = Emit(value);
            // To a number, a blank string converts to 0 as in SQL Server (dbo.tsql_num; other types pass through).
            if (t == "integer" || t == "bigint" || t == "smallint" || t.StartsWith("numeric") || t.StartsWith("float"))
                v = "dbo.tsql_num(" + v + ")";
            if (style == null)
                return "CAST(" + v + " AS " + t + ")";
            if (t.StartsWith("varchar") || t.StartsWith("char") || t == "text")
                return "CAST(dbo.tsql_datestr(" + v + ", " + Emit(style) + ") AS " + t + ")";
            if (t == "timestamp" || t == "date" || t == "time")
                return "CAST(dbo.tsql_todate(CAST(" + v + " AS text), " + Emit(style) + ") AS " + t + ")";
            return "CAST(" + v + " AS " + t + ")";
        }

        public override void Visit(IIfCall node)
        {
            Replace(node, () => "CASE WHEN " + Emit(node.Predicate) + " THEN " + Emit(node.ThenExpression)
                + " ELSE " + Emit(node.ElseExpression) + " END");
        }

        public override void Visit(FunctionCall node)
        {
            if (node.CallTarget != null)
                return;
            var ps = node.Parameters;
            var name = node.FunctionName.Value.ToUpperInvariant();
            if (node.FunctionName.QuoteType == QuoteType.NotQuoted)
                Replace(node.FunctionName, node.FunctionName.Value); // a function name stays as written
            switch (name)
            {
                case "DATEADD":
                    DatePart(ps, 0);
                    AsTimestamp(ps, 2);
                    break;
                case "DATEDIFF":
                    DatePart(ps, 0);
                    AsTimestamp(ps, 1);
                    AsTimestamp(ps, 2);
                    break;
                case "DATEPART":
                case "DATENAME":
                    DatePart(ps, 0);
                    AsTimestamp(ps, 1);
                    break;
                case "YEAR":
                case "MONTH":
                case "DAY":
                case "EOMONTH":
                    AsTimestamp(ps, 0);
                    break;
                case "COUNT": // int in T-SQL, bigint in PostgreSQL
                    Replace(node, () => "CAST(" + Emit(node.FirstTokenIndex, node.LastTokenIndex) + " AS integer)");
                    break;
                case "SCOPE_IDENTITY":
                // Both calls become lastval(), which gives the last value from any sequence used
                // in the session, and IDENT_CURRENT's table argument is dropped. SQL Server's
                // IDENT_CURRENT reports the named table's last identity from any session, and
                // SCOPE_IDENTITY reports only the current scope.
                case "IDENT_CURRENT":
                    Replace(node, "lastval()");
                    break;
                case "ERROR_MESSAGE":
                    Replace(node, () => Literal(runner.ErrorMessage));
                    break;
                case "OBJECT_ID":
                    if (ps.Count > 0 && ps[0] is StringLiteral s)
                        Replace(node, "CAST(CAST(to_regclass(" + Literal(ObjectName(s.Value)) + ") AS oid) AS bigint)");
                    break;
                case "LOG":
                    if (ps.Count == 1)
                        Replace(node.FunctionName, "ln");
                    break;
                case "LOG10":
                    Replace(node.FunctionName, "log");
                    break;
                case "RAND":
                    // Any seed passed to RAND is dropped, so RAND(n) does not repeat its sequence
                    // as it does in SQL Server.
                    Replace(node, "random()");
                    break;
            }
        }

        private void DatePart(IList<ScalarExpression> ps, int i)
        {
            var part = ps.Count <= i ? null : ps[i] is IdentifierLiteral l ? l.Value
                : (ps[i] as ColumnReferenceExpression)?.MultiPartIdentifier.Identifiers.Last().Value;
            if (part != null)
                Replace(ps[i], Literal(part.ToLowerInvariant()));
        }

        private void AsTimestamp(IList<ScalarExpression> ps, int i)
        {
            if (ps.Count > i)
            {
                var p = ps[i];
                Replace(p, () => "CAST(" + Emit(p) + " AS timestamp)");
            }
        }

        public override void Visit(QuerySpecification node)
        {
            var top = node.TopRowFilter;
            if (top == null)
                return;
            // The TOP clause is removed, and with PERCENT no LIMIT is added, so every row comes
            // back. SQL Server returns only that percentage of rows. WITH TIES, which sits inside
            // the TOP clause, is removed too, so tied rows past the limit are not included.
            Replace(top, "");
            if (!top.Percent)
                Replace(node, () => Emit(node.FirstTokenIndex, node.LastTokenIndex) + " LIMIT " + Emit(top.Expression));
        }

        /// <summary>
        /// ORDER BY of a UNION naming a column of the first SELECT by its table (OC.CANCEL_DATE):
        /// SQL Server matches it to that select item; PostgreSQL takes only output columns, so
        /// it becomes the item's position.
        /// </summary>
        public override void Visit(BinaryQueryExpression node)
        {
            if (node.OrderByClause == null)
                return;
            QueryExpression first = node;
            while (first is BinaryQueryExpression b)
                first = b.FirstQueryExpression;
            var items = (first as QuerySpecification)?.SelectElements;
            if (items == null)
                return;
            string Key(ScalarExpression e) => (e as ColumnReferenceExpression)?.MultiPartIdentifier?.Identifiers.Count > 1
                ? string.Join(".", ((ColumnReferenceExpression)e).MultiPartIdentifier.Identifiers.Select(i => i.Value.ToLowerInvariant())) : null;
            foreach (var order in node.OrderByClause.OrderByElements)
            {
                string key = Key(order.Expression);
                int at = key == null ? -1 : items.ToList().FindIndex(s => s is SelectScalarExpression x && Key(x.Expression) == key);
                if (at >= 0)
                    Replace(order.Expression, (at + 1).ToString());
            }
        }

        public override void Visit(SelectStatement node)
        {
            if (node.Into != null)
                AddEdit(Previous(node.Into.FirstTokenIndex), node.Into.LastTokenIndex, () => "");
        }

        public override void Visit(SelectScalarExpression node)
        {
            var a = node.ColumnName;
            var alias = a?.Identifier?.Value ?? (a?.ValueExpression as StringLiteral)?.Value;
            if (alias == null)
                return;
            var text = "AS " + Ident(alias);
            if (a.FirstTokenIndex < node.Expression.FirstTokenIndex) // alias = expression
                Replace(node, () => Emit(node.Expression) + " " + text);
            else
            {
                int before = Previous(a.FirstTokenIndex);
                AddEdit(tokens[before].TokenType == TSqlTokenType.As ? before : a.FirstTokenIndex, a.LastTokenIndex, () => text);
            }
        }

        public override void Visit(NamedTableReference node)
        {
            if (node.TableHints.Count == 0)
                return;
            int start = Previous(node.TableHints[0].FirstTokenIndex);
            if (tokens[Previous(start)].TokenType == TSqlTokenType.With)
                start = Previous(start);
            // Table hints such as NOLOCK are removed with their WITH and parentheses, so they have
            // no effect on locking or on the plan, as they would in SQL Server.
            AddEdit(start, Following(node.TableHints.Last().LastTokenIndex), () => "");
        }

        public override void Visit(PrimaryExpression node)
        {
            if (node.Collation != null)
                AddEdit(Previous(node.Collation.FirstTokenIndex), node.Collation.LastTokenIndex, () => "");
        }

        public override void ExplicitVisit(OutputClause node)
        {
            inOutput = true;
            base.ExplicitVisit(node);
            inOutput = false;
        }

        public override void Visit(ColumnReferenceExpression node)
        {
            var ids = node.MultiPartIdentifier?.Identifiers;
            if (inOutput && ids != null && ids.Count > 1
                && (ids[0].Value.Equals("inserted", StringComparison.OrdinalIgnoreCase) || ids[0].Value.Equals("deleted", StringComparison.OrdinalIgnoreCase)))
                Replace(node, () => string.Join(".", ids.Skip(1).Select(Emit)));
        }

        public override void Visit(SelectStarExpression node)
        {
            if (inOutput)
                Replace(node, "*");
        }

        public override void Visit(InsertSpecification node)
        {
            int insert = node.FirstTokenIndex;
            if (tokens[insert].TokenType == TSqlTokenType.Insert && tokens[Following(insert)].TokenType != TSqlTokenType.Into)
                AddEdit(insert, insert, () => "INSERT INTO");
            if (node.OutputClause != null)
                Replace(node.OutputClause, "");
            if (node.InsertSource is ExecuteInsertSource exec)
                Replace(exec, () => "SELECT * FROM " + ProcedureCall(exec.Execute));
        }

        public override void Visit(ColumnDefinition node)
        {
            if (node.IdentityOptions != null)
                Replace(node.IdentityOptions, "GENERATED BY DEFAULT AS IDENTITY");
        }

        public override void Visit(UniqueConstraintDefinition node)
        {
            for (int i = node.FirstTokenIndex; i <= node.LastTokenIndex; i++)
            {
                var text = tokens[i].Text.ToUpperInvariant();
                if (text == "CLUSTERED" || text == "NONCLUSTERED")
                    AddEdit(i, i, () => "");
            }
        }
    }
}
