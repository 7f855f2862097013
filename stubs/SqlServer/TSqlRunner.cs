// Stand-in for SQL Server (T-SQL over PostgreSQL): runs one T-SQL batch against PostgreSQL.
// Control flow, variables and cursors are interpreted here; each plain statement is rewritten
// by PgRewriter and sent to PostgreSQL, all inside one transaction.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Npgsql;

namespace SqlServer
{
    /// <summary>
    /// Runs a T-SQL batch by interpreting control flow, variables and cursors itself and sending
    /// every other statement, rewritten, to PostgreSQL inside one transaction that commits only if
    /// the whole batch succeeds. In SQL Server many errors outside TRY end only the failing
    /// statement and the batch goes on. Here any error undoes everything the batch did and reaches
    /// the caller.
    /// </summary>
    public static class TSqlRunner
    {
        static TSqlRunner()
        {
            // SQL Server's datetime has no time zone: every DateTime goes to and from timestamp as is.
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        }

        /// <summary>
        /// Runs one T-SQL batch on a new pooled connection inside one transaction. Returns every
        /// result set in order; rowsAffected is the total of INSERT/UPDATE/DELETE rows. On any
        /// error the transaction is rolled back and the exception thrown.
        /// </summary>
        public static List<DataTable> Execute(string connectionString, string tsql, IDictionary<string, object> parameters, out int rowsAffected)
        {
            var script = Parse(tsql);
            using (var connection = new NpgsqlConnection(connectionString))
            {
                connection.Open();
                // SQL Server's clock is the shop's local time: GETDATE() answers in this machine's time zone.
                TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
                string zone = (offset < TimeSpan.Zero ? "-" : "+") + offset.ToString(@"hh\:mm");
                using (var command = new NpgsqlCommand($"SET search_path TO dbo, public; SET TIME ZONE INTERVAL '{zone}' HOUR TO MINUTE", connection))
                    command.ExecuteNonQuery();
                using (var transaction = connection.BeginTransaction())
                {
                    var runner = new TSqlBatchRunner(connection, transaction, parameters);
                    try
                    {
                        runner.Run(script);
                        transaction.Commit();
                    }
                    catch
                    {
                        try { transaction.Rollback(); } catch { }
                        throw;
                    }
                    rowsAffected = runner.RowsAffected;
                    return runner.Results;
                }
            }
        }

        internal static TSqlScript Parse(string tsql)
        {
            var fragment = new TSql160Parser(true).Parse(new StringReader(tsql ?? ""), out IList<ParseError> errors);
            if (errors.Count > 0)
                throw new InvalidOperationException("T-SQL syntax error: "
                    + string.Join("; ", errors.Select(e => "line " + e.Line + ": " + e.Message)));
            return (TSqlScript)fragment;
        }
    }

    /// <summary>The state of one batch: variables, cursors, result sets, @@ROWCOUNT.</summary>
    internal sealed class TSqlBatchRunner
    {
        internal sealed class Var
        {
            public string Type; // PostgreSQL type; null for a caller's parameter (sent by its .NET type)
            public object Value;
        }

        private sealed class Cursor
        {
            public SelectStatement Select;
            public DataTable Rows;
            public int Position;
        }

        private enum Flow { Next, Break, Continue, Return }

        private readonly NpgsqlConnection connection;
        private readonly NpgsqlTransaction transaction;
        private readonly Dictionary<string, Var> variables = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Cursor> cursors = new Dictionary<string, Cursor>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> tableVariables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static readonly bool Trace = Environment.GetEnvironmentVariable("TSQL_TRACE") == "1";
        private int rowCount;
        private int fetchStatus = -1;
        private int savepoints;

        public readonly List<DataTable> Results = new List<DataTable>();
        public int RowsAffected;
        public string ErrorMessage;

        public TSqlBatchRunner(NpgsqlConnection connection, NpgsqlTransaction transaction, IDictionary<string, object> parameters)
        {
            this.connection = connection;
            this.transaction = transaction;
            if (parameters != null)
                foreach (var p in parameters)
                    variables["@" + p.Key.TrimStart('@')] = new Var { Value = p.Value is DBNull ? null : p.Value };
        }

        public void Run(TSqlScript script)
        {
            foreach (var batch in script.Batches)
                foreach (var statement in batch.Statements)
                    if (Execute(statement) == Flow.Return)
                        break;
        }

        // ---- What the rewriter asks for ----

        public Var Variable(string name)
        {
            if (!variables.TryGetValue(name, out var v))
                throw new InvalidOperationException("Must declare the scalar variable \"" + name + "\".");
            return v;
        }

        public bool IsTableVariable(string name)
        {
            return tableVariables.Contains(name);
        }

        public static string TableVariable(string name)
        {
            return "tv_" + name.TrimStart('@').ToLowerInvariant();
        }

        public string Global(string name)
        {
            switch (name.ToUpperInvariant())
            {
                case "@@ROWCOUNT": return rowCount.ToString();
                case "@@FETCH_STATUS": return fetchStatus.ToString();
                case "@@IDENTITY": return "lastval()";
                // @@ERROR is fixed at 0 in this stub, whereas SQL Server gives the number of the
                // error raised by the previous statement.
                case "@@ERROR": return "0";
                // @@TRANCOUNT is always 1 here because BEGIN, COMMIT and ROLLBACK TRANSACTION are
                // ignored below. SQL Server counts nested BEGIN TRANSACTION statements and gives 0
                // outside a transaction.
                case "@@TRANCOUNT": return "1";
                case "@@SPID": return "pg_backend_pid()";
                case "@@VERSION": return "version()";
                default: return "NULL";
            }
        }

        // ---- Statements ----

        private Flow Execute(StatementList list)
        {
            if (list != null)
                foreach (var statement in list.Statements)
                {
                    var flow = Execute(statement);
                    if (flow != Flow.Next)
                        return flow;
                }
            return Flow.Next;
        }

        private Flow Execute(TSqlStatement statement)
        {
            switch (statement)
            {
                case BeginEndBlockStatement block:
                    return Execute(block.StatementList);
                case IfStatement ifStatement:
                    if (Test(ifStatement.Predicate))
                        return Execute(ifStatement.ThenStatement);
                    return ifStatement.ElseStatement == null ? Flow.Next : Execute(ifStatement.ElseStatement);
                case WhileStatement loop:
                    while (Test(loop.Predicate))
                    {
                        var flow = Execute(loop.Statement);
                        if (flow == Flow.Break)
                            break;
                        if (flow == Flow.Return)
                            return flow;
                    }
                    return Flow.Next;
                case BreakStatement _:
                    return Flow.Break;
                case ContinueStatement _:
                    return Flow.Continue;
                case ReturnStatement _:
                    return Flow.Return;
                case TryCatchStatement tryCatch:
                    return TryCatch(tryCatch);
                case DeclareVariableStatement declare:
                    foreach (var d in declare.Declarations)
                    {
                        var v = new Var { Type = d.DataType == null ? null : PgRewriter.PgType(d.DataType) };
                        variables[d.VariableName.Value] = v;
                        if (d.Value != null)
                            v.Value = Evaluate(d.Value, v.Type);
                    }
                    break;
                case SetVariableStatement set when set.Expression != null:
                    Assign(set);
                    break;
                case SelectStatement select:
                    Select(select);
                    break;
                case DeclareCursorStatement declareCursor:
                    // Cursor options such as SCROLL, STATIC or FORWARD_ONLY are ignored here:
                    // every cursor reads all its rows at OPEN and accepts any FETCH direction. SQL
                    // Server rejects FETCH PRIOR, FIRST, LAST, ABSOLUTE and RELATIVE on a
                    // FORWARD_ONLY cursor.
                    cursors[declareCursor.Name.Value] = new Cursor { Select = declareCursor.CursorDefinition.Select };
                    break;
                case OpenCursorStatement open:
                    var cursor = FindCursor(open.Cursor);
                    var rw = new PgRewriter(this, cursor.Select);
                    cursor.Rows = Query(rw.Sql(cursor.Select), rw.Parameters, out _);
                    cursor.Position = 0;
                    break;
                case FetchCursorStatement fetch:
                    Fetch(fetch);
                    break;
                case CloseCursorStatement close:
                    FindCursor(close.Cursor).Rows = null;
                    break;
                case DeallocateCursorStatement deallocate:
                    cursors.Remove(deallocate.Cursor.Name.Value);
                    break;
                case ExecuteStatement exec:
                    Exec(exec.ExecuteSpecification);
                    break;
                // Table variables become temporary tables inside the batch's transaction, so a
                // rollback to a TRY savepoint also undoes their rows. In SQL Server a transaction
                // rollback leaves a table variable's data in place.
                case DeclareTableVariableStatement table:
                    var name = table.Body.VariableName.Value;
                    tableVariables.Add(name);
                    Query("DROP TABLE IF EXISTS " + TableVariable(name), null, out _);
                    var definition = new PgRewriter(this, table.Body.Definition);
                    Query("CREATE TEMP TABLE " + TableVariable(name) + " (" + definition.Emit(table.Body.Definition) + ") ON COMMIT DROP",
                        definition.Parameters, out _);
                    break;
                case AlterTableTriggerModificationStatement trigger:
                    ToggleTriggers(trigger);
                    break;
                case ThrowStatement throwStatement:
                    throw new InvalidOperationException(throwStatement.Message == null ? ErrorMessage
                        : Convert.ToString(Evaluate(throwStatement.Message, null)));
                // Only the message text is used: printf-style arguments are not substituted and a
                // message number is not looked up. Severity 11 or more throws at once, while in
                // SQL Server such an error outside TRY is reported and the batch continues.
                // Severity 10 or less sends an informational message in SQL Server, which this
                // stub drops.
                case RaiseErrorStatement raise:
                    if (Convert.ToInt32(Evaluate(raise.SecondParameter, "integer")) > 10)
                        throw new InvalidOperationException(Convert.ToString(Evaluate(raise.FirstParameter, null)));
                    break;
                // PRINT, transaction statements, USE and SET options do nothing here. In SQL
                // Server ROLLBACK undoes work and USE switches database, and these statements
                // reset @@ROWCOUNT to 0, which this stub leaves unchanged.
                case PrintStatement _:
                case TransactionStatement _:
                case UseStatement _:
                case SetOnOffStatement _:
                case SetVariableStatement _:
                    break;
                default:
                    if (statement.GetType().Name.StartsWith("Set")) // SET options: NOCOUNT, DATEFORMAT, …
                        break;
                    Plain(statement);
                    break;
            }
            return Flow.Next;
        }

        /// <summary>INSERT/UPDATE/DELETE/CREATE/DROP/…: rewritten and sent as one statement.</summary>
        private void Plain(TSqlStatement statement)
        {
            var rw = new PgRewriter(this, statement);
            var table = Query(rw.Sql(statement), rw.Parameters, out int affected);
            if (statement is InsertStatement || statement is UpdateStatement || statement is DeleteStatement)
            {
                RowsAffected += Math.Max(affected, 0);
                rowCount = affected;
            }
            if (table != null)
                Results.Add(table);
        }

        private void Select(SelectStatement select)
        {
            if (select.QueryExpression is QuerySpecification q && q.SelectElements.Count > 0
                && q.SelectElements.All(e => e is SelectSetVariable))
            {
                AssignFromSelect(select, q);
                return;
            }
            var rw = new PgRewriter(this, select);
            DataTable table;
            int affected;
            if (!(select.QueryExpression is BinaryQueryExpression union))
                table = Query(rw.Sql(select), rw.Parameters, out affected);
            else
            {
                transaction.Save("union_types");
                try { table = Query(rw.Sql(select), rw.Parameters, out affected); }
                catch (PostgresException e) when (e.SqlState == "42804")
                {
                    transaction.Rollback("union_types");
                    rw = new PgRewriter(this, select);
                    MatchUnionTypes(rw, union);
                    table = Query(rw.Sql(select), rw.Parameters, out affected);
                }
            }
            rowCount = table?.Rows.Count ?? affected;
            if (select.Into == null && table != null)
                Results.Add(table);
        }

        /// <summary>UNION branches that put text beside numbers or dates in one column: SQL Server converts the
        /// text to the type of higher precedence, PostgreSQL refuses; the text columns are cast.</summary>
        private void MatchUnionTypes(PgRewriter rw, BinaryQueryExpression union)
        {
            var leaves = new List<QuerySpecification>();
            Func<QueryExpression, bool> add = null;
            add = q => q is BinaryQueryExpression b ? add(b.FirstQueryExpression) && add(b.SecondQueryExpression)
                : q is QueryParenthesisExpression p ? add(p.QueryExpression)
                : q is QuerySpecification spec && spec.SelectElements.All(e => e is SelectScalarExpression) && spec.OrderByClause == null && Add(leaves, spec);
            if (!add(union))
                return;
            var types = leaves.Select(l => ColumnTypes(rw.Emit(l), rw.Parameters)).ToList();
            Func<string, bool> text = t => t == "text" || t.StartsWith("character");
            for (int i = 0; i < types[0].Length; i++)
            {
                var column = types.Select(t => i < t.Length ? t[i] : "text").ToList();
                string target = column.Any(t => t.StartsWith("timestamp") || t == "date") ? "timestamp"
                    : column.Any(t => t == "double precision" || t == "real") ? "float8"
                    : column.Any(t => t == "numeric" || t.EndsWith("int") || t == "integer") ? "numeric" : null;
                for (int k = 0; target != null && k < leaves.Count; k++)
                    if (text(column[k]) && i < leaves[k].SelectElements.Count)
                        rw.Cast(((SelectScalarExpression)leaves[k].SelectElements[i]).Expression, target);
            }
        }

        private static bool Add<T>(List<T> list, T item)
        {
            list.Add(item);
            return true;
        }

        /// <summary>The PostgreSQL type names of a query's columns (the query is described, not run).</summary>
        private string[] ColumnTypes(string sql, List<NpgsqlParameter> parameters)
        {
            using (var command = new NpgsqlCommand(sql, connection, transaction))
            {
                foreach (var p in parameters)
                    command.Parameters.Add(p.Clone());
                using (var reader = command.ExecuteReader(CommandBehavior.SchemaOnly))
                    return Enumerable.Range(0, reader.FieldCount).Select(reader.GetDataTypeName).ToArray();
            }
        }

        /// <summary>SELECT @a = e1, @b = e2 FROM …: the last row is assigned; no row leaves them unchanged.</summary>
        private void AssignFromSelect(SelectStatement select, QuerySpecification q)
        {
            var rw = new PgRewriter(this, select);
            var elements = q.SelectElements.Cast<SelectSetVariable>().ToList();
            var columns = elements.Select(e =>
            {
                var v = Variable(e.Variable.Name);
                var op = PgRewriter.Operator(e.AssignmentKind);
                var x = op == null ? rw.Emit(e.Expression) : rw.Variable(e.Variable.Name) + " " + op + " (" + rw.Emit(e.Expression) + ")";
                return v.Type == null ? x : "CAST((" + x + ") AS " + v.Type + ")";
            }).ToList();
            var sql = (select.WithCtesAndXmlNamespaces == null ? "" : rw.Emit(select.WithCtesAndXmlNamespaces) + " ")
                + "SELECT " + string.Join(", ", columns) + " " + rw.Emit(elements.Last().LastTokenIndex + 1, q.LastTokenIndex)
                + (q.TopRowFilter == null || q.TopRowFilter.Percent ? "" : " LIMIT " + rw.Emit(q.TopRowFilter.Expression));
            var table = Query(sql, rw.Parameters, out _);
            rowCount = table.Rows.Count;
            if (rowCount == 0)
                return;
            var row = table.Rows[rowCount - 1];
            for (int i = 0; i < elements.Count; i++)
                variables[elements[i].Variable.Name].Value = Value(row[i]);
        }

        private void Assign(SetVariableStatement set)
        {
            var v = Variable(set.Variable.Name);
            var op = PgRewriter.Operator(set.AssignmentKind);
            if (op == null && Literal(set.Expression, out object value))
                v.Value = value;
            else
            {
                var rw = new PgRewriter(this, set.Expression);
                var x = op == null ? rw.Emit(set.Expression) : rw.Variable(set.Variable.Name) + " " + op + " (" + rw.Emit(set.Expression) + ")";
                v.Value = Scalar("SELECT " + (v.Type == null ? x : "CAST((" + x + ") AS " + v.Type + ")"), rw.Parameters);
            }
            rowCount = 1;
        }

        private object Evaluate(ScalarExpression expression, string type)
        {
            if (expression == null)
                return null;
            if (Literal(expression, out object value))
                return value;
            var rw = new PgRewriter(this, expression);
            var x = rw.Emit(expression);
            return Scalar("SELECT " + (type == null ? x : "CAST((" + x + ") AS " + type + ")"), rw.Parameters);
        }

        /// <summary>Literals need no round trip: the value is cast to the declared type where it is used.</summary>
        private static bool Literal(ScalarExpression expression, out object value)
        {
            switch (expression)
            {
                case IntegerLiteral i when int.TryParse(i.Value, out int n):
                    value = n;
                    return true;
                case StringLiteral s:
                    value = s.Value;
                    return true;
                case NullLiteral _:
                    value = null;
                    return true;
                default:
                    value = null;
                    return false;
            }
        }

        private bool Test(BooleanExpression predicate)
        {
            var rw = new PgRewriter(this, predicate);
            return Convert.ToInt32(Scalar("SELECT CASE WHEN " + rw.Emit(predicate) + " THEN 1 ELSE 0 END", rw.Parameters)) == 1;
        }

        private Flow TryCatch(TryCatchStatement statement)
        {
            var savepoint = "tsql_try_" + ++savepoints;
            Query("SAVEPOINT " + savepoint, null, out _);
            try
            {
                var flow = Execute(statement.TryStatements);
                Query("RELEASE SAVEPOINT " + savepoint, null, out _);
                return flow;
            }
            catch (Exception e)
            {
                ErrorMessage = (e as PostgresException)?.MessageText ?? e.Message;
                // Rolling back to the savepoint undoes every change made in the TRY block before
                // CATCH runs. SQL Server keeps the changes of TRY statements that completed unless
                // the transaction itself is rolled back.
                Query("ROLLBACK TO SAVEPOINT " + savepoint, null, out _);
                return Execute(statement.CatchStatements);
            }
        }

        // ---- Cursors: the rows are read on OPEN, FETCH moves a position over them ----

        private Cursor FindCursor(CursorId id)
        {
            if (!cursors.TryGetValue(id.Name.Value, out var cursor))
                throw new InvalidOperationException("A cursor with the name '" + id.Name.Value + "' does not exist.");
            return cursor;
        }

        private void Fetch(FetchCursorStatement fetch)
        {
            var cursor = FindCursor(fetch.Cursor);
            if (cursor.Rows == null)
                throw new InvalidOperationException("The cursor " + fetch.Cursor.Name.Value + " is not open.");
            int count = cursor.Rows.Rows.Count;
            int offset = fetch.FetchType?.RowOffset == null ? 0 : Convert.ToInt32(Evaluate(fetch.FetchType.RowOffset, "integer"));
            int position;
            switch (fetch.FetchType?.Orientation ?? FetchOrientation.Next)
            {
                case FetchOrientation.First: position = 1; break;
                case FetchOrientation.Last: position = count; break;
                case FetchOrientation.Prior: position = cursor.Position - 1; break;
                case FetchOrientation.Absolute: position = offset >= 0 ? offset : count + offset + 1; break;
                case FetchOrientation.Relative: position = cursor.Position + offset; break;
                default: position = cursor.Position + 1; break;
            }
            cursor.Position = Math.Max(0, Math.Min(count + 1, position));
            if (position < 1 || position > count)
            {
                fetchStatus = -1;
                return;
            }
            fetchStatus = 0;
            var row = cursor.Rows.Rows[position - 1];
            if (fetch.IntoVariables.Count == 0)
            {
                var table = cursor.Rows.Clone();
                table.ImportRow(row);
                Results.Add(table);
            }
            for (int i = 0; i < fetch.IntoVariables.Count; i++)
                Variable(fetch.IntoVariables[i].Name).Value = Value(row[i]);
        }

        // ---- EXEC: a procedure is a function returning its result set (void: none; refcursors: several) ----

        private void Exec(ExecuteSpecification exec)
        {
            // Dynamic SQL runs with this batch's variables and table variables, and a RETURN
            // inside it is ignored. In SQL Server, EXEC of a string runs in its own scope and
            // cannot see the caller's variables.
            if (exec.ExecutableEntity is ExecutableStringList strings)
            {
                var text = string.Concat(strings.Strings.Select(s => Convert.ToString(Evaluate(s, null))));
                foreach (var batch in TSqlRunner.Parse(text).Batches)
                    Execute(ToList(batch));
                return;
            }
            var rw = new PgRewriter(this, exec);
            var call = rw.ProcedureCall(exec) ?? throw new NotSupportedException("Unsupported EXEC form.");
            var table = Query("SELECT * FROM " + call, rw.Parameters, out _);
            rowCount = table.Rows.Count;
            var type = table.Columns.Count == 1 ? (string)table.Columns[0].ExtendedProperties["pgtype"] : null;
            if (type == "void")
                return;
            if (type != "refcursor")
            {
                Results.Add(table);
                return;
            }
            foreach (DataRow row in table.Rows)
                Results.Add(Query("FETCH ALL FROM \"" + Convert.ToString(row[0]).Replace("\"", "\"\"") + "\"", null, out _));
        }

        private static StatementList ToList(TSqlBatch batch)
        {
            var list = new StatementList();
            foreach (var s in batch.Statements)
                list.Statements.Add(s);
            return list;
        }

        /// <summary>ALTER TABLE … ENABLE/DISABLE TRIGGER: only triggers PostgreSQL has are touched.</summary>
        private void ToggleTriggers(AlterTableTriggerModificationStatement statement)
        {
            var rw = new PgRewriter(this, statement);
            var table = rw.Emit(statement.SchemaObjectName);
            var action = " " + statement.TriggerEnforcement.ToString().ToUpperInvariant() + " TRIGGER ";
            if (statement.All)
            {
                Query("ALTER TABLE " + table + action + "USER", null, out _);
                return;
            }
            foreach (var trigger in statement.TriggerNames.Select(t => PgRewriter.Ident(t.Value)))
            {
                var exists = new List<NpgsqlParameter> { new NpgsqlParameter { Value = table }, new NpgsqlParameter { Value = trigger.Trim('"') } };
                if (Convert.ToInt64(Scalar("SELECT count(*) FROM pg_trigger WHERE tgrelid = to_regclass($1) AND tgname = $2", exists)) > 0)
                    Query("ALTER TABLE " + table + action + trigger, null, out _);
            }
        }

        // ---- PostgreSQL ----

        private object Scalar(string sql, List<NpgsqlParameter> parameters)
        {
            var table = Query(sql, parameters, out _);
            return table == null || table.Rows.Count == 0 ? null : Value(table.Rows[0][0]);
        }

        private static object Value(object o)
        {
            return o is DBNull ? null : o;
        }

        /// <summary>Runs one statement; returns its rows (null when it returns none).</summary>
        private DataTable Query(string sql, List<NpgsqlParameter> parameters, out int affected)
        {
            if (Trace)
                Console.Error.WriteLine("[tsql] " + sql);
            using (var command = new NpgsqlCommand(sql, connection, transaction))
            {
                if (parameters != null)
                    foreach (var p in parameters)
                        command.Parameters.Add(p);
                using (var reader = command.ExecuteReader())
                {
                    var table = reader.FieldCount > 0 ? Read(reader) : null;
                    while (reader.NextResult()) { }
                    affected = reader.RecordsAffected;
                    return table;
                }
            }
        }

        // PostgreSQL's binary numeric (ndigits, weight, sign, dscale, base-10000 digits), cut to the 28 places of System.Decimal.
        private static decimal WideNumeric(System.IO.Stream stream)
        {
            var r = new System.IO.BinaryReader(stream);
            Func<int> next = () => (r.ReadByte() << 8) | r.ReadByte();
            int ndigits = next(), weight = (short)next(), sign = next();
            next();
            decimal value = 0;
            for (int k = 0; k < ndigits && weight - k >= -7; k++)
            {
                decimal d = next();
                for (int e = weight - k; e > 0; e--) d *= 10000;
                for (int e = weight - k; e < 0; e++) d /= 10000;
                value += d;
            }
            return sign == 0x4000 ? -value : value;
        }

        private static DataTable Read(NpgsqlDataReader reader)
        {
            var table = new DataTable();
            int unnamed = 0;
            for (int i = 0; i < reader.FieldCount; i++)
            {
                var name = reader.GetName(i);
                if (name == "?column?" || name.Length == 0)
                    name = "Column" + ++unnamed;
                var unique = name;
                for (int k = 1; table.Columns.Contains(unique); k++)
                    unique = name + k;
                Type type;
                try { type = reader.GetFieldType(i); }
                catch (Exception) { type = typeof(object); }
                var column = table.Columns.Add(unique, type == typeof(DBNull) ? typeof(object) : type);
                column.ExtendedProperties["pgtype"] = reader.GetDataTypeName(i);
            }
            var values = new object[reader.FieldCount];
            table.BeginLoadData();
            while (reader.Read())
            {
                for (int i = 0; i < values.Length; i++)
                {
                    try { values[i] = reader.GetValue(i); }
                    // A numeric quotient with more digits than System.Decimal holds (SQL Server caps them at 38).
                    catch (OverflowException) { values[i] = WideNumeric(reader.GetStream(i)); }
                }
                table.Rows.Add(values);
            }
            table.EndLoadData();
            return table;
        }
    }
}
