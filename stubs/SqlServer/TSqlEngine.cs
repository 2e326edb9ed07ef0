// Stand-in for SQL Server (see README): runs T-SQL batches on SQLite, one file per database.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    internal class ResultSet
    {
        public string[] Names;
        public Type[] Types;
        public string[] DbTypes;
        public List<object[]> Rows = new List<object[]>();
    }

    internal class ReturnSignal : Exception { public object Value; }

    internal class TSqlEngine
    {
        const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        const string NowSql = "strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime')";
        const string NowUtcSql = "strftime('%Y-%m-%d %H:%M:%f', 'now')";
        static readonly string[] Catalogs = { "SYSOBJECTS", "SYSCOLUMNS", "SYSINDEXES", "SYS.TABLES", "SYS.INDEXES", "INFORMATION_SCHEMA.COLUMNS" };

        public SqliteConnection Db;
        public string ServerDir;
        public string MainDb;
        public List<string> Databases = new List<string>();
        public List<ResultSet> Results;
        public int RowsAffected;
        int mRowCount;
        string mAfterCreate;
        bool mInDdl;
        Dictionary<string, object> mVars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> mVarTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        HashSet<string> mTableVars = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, (int id, string type, string db)> mObjects = new Dictionary<string, (int, string, string)>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<int, string> mObjectTypes = new Dictionary<int, string>();

        public static string DataRoot => Environment.GetEnvironmentVariable("PACS_SQL_DATA") ?? Path.Combine(Directory.GetCurrentDirectory(), "sqldata");
        static string SchemaDir => Path.Combine(AppContext.BaseDirectory, "schema");

        public void Open(string server, string database)
        {
            ServerDir = Path.Combine(DataRoot, server.Replace('\\', '_').Replace('/', '_'));
            Directory.CreateDirectory(ServerDir);
            lock (typeof(TSqlEngine))
            {
                using (var fileLock = AcquireLock())
                {
                    if (Directory.Exists(SchemaDir))
                    {
                        foreach (var f in Directory.GetFiles(SchemaDir, "*.sql"))
                        {
                            string name = Path.GetFileNameWithoutExtension(f);
                            if (!File.Exists(Path.Combine(ServerDir, name + ".db")))
                                CreateDatabase(name, File.ReadAllText(f));
                        }
                    }
                    if (!File.Exists(Path.Combine(ServerDir, database + ".db")))
                        CreateDatabase(database, "");
                }
            }
            Connect(database);
        }

        FileStream AcquireLock()
        {
            for (int i = 0; ; i++)
            {
                try { return new FileStream(Path.Combine(ServerDir, ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
                catch (IOException) when (i < 200) { System.Threading.Thread.Sleep(50); }
            }
        }

        void CreateDatabase(string name, string schema)
        {
            string tmp = Path.Combine(ServerDir, name + ".db.tmp");
            File.Delete(tmp);
            var e = new TSqlEngine { ServerDir = ServerDir, MainDb = name };
            e.Db = new SqliteConnection("Data Source=" + tmp + ";Pooling=False");
            e.Db.Open();
            e.Databases.Add(name);
            e.RegisterFunctions();
            e.NonQuery("create table __procs (name text primary key collate nocase, kind text, params text, body text)");
            foreach (var batch in System.Text.RegularExpressions.Regex.Split(schema, @"^\s*GO\s*$", System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                e.Execute(batch, null);
            e.Db.Close();
            e.Db.Dispose();
            File.Move(tmp, Path.Combine(ServerDir, name + ".db"));
        }

        public void Connect(string database)
        {
            Db?.Dispose();
            MainDb = database;
            Db = new SqliteConnection("Data Source=" + Path.Combine(ServerDir, database + ".db") + ";Pooling=False;Default Timeout=60");
            Db.Open();
            Databases = new List<string> { database };
            NonQuery("pragma busy_timeout = 60000");
            foreach (var f in Directory.GetFiles(ServerDir, "*.db"))
            {
                string name = Path.GetFileNameWithoutExtension(f);
                if (string.Equals(name, database, StringComparison.OrdinalIgnoreCase)) continue;
                NonQuery("attach database '" + f.Replace("'", "''") + "' as \"" + name + "\"");
                Databases.Add(name);
            }
            RegisterFunctions();
        }

        public void Close() { Db?.Dispose(); Db = null; }

        int NonQuery(string sql)
        {
            using (var c = Db.CreateCommand()) { c.CommandText = sql; return c.ExecuteNonQuery(); }
        }

        string Schema(string db) => db == null || string.Equals(db, MainDb, StringComparison.OrdinalIgnoreCase) ? "main" : "\"" + db + "\"";

        string FindDb(string name) => Databases.FirstOrDefault(d => string.Equals(d, name, StringComparison.OrdinalIgnoreCase));

        // ---------------------------------------------------------------- execution

        /// <summary>Runs a batch; parameters become the batch's variables and receive output values.</summary>
        public void Execute(string text, SqlParameterCollection parameters)
        {
            Results = Results ?? new List<ResultSet>();
            // variables live for one batch
            mVars.Clear();
            mVarTypes.Clear();
            mTableVars.Clear();
            if (parameters != null)
                foreach (SqlParameter prm in parameters)
                    mVars[prm.ParameterName.TrimStart('@')] = ToDb(prm.Value);
            try
            {
                foreach (var s in new Parser(text).ParseAll())
                    Run(s);
            }
            catch (ReturnSignal) { }
            if (parameters != null)
                foreach (SqlParameter prm in parameters)
                    if (prm.Direction != ParameterDirection.Input && mVars.TryGetValue(prm.ParameterName.TrimStart('@'), out object v))
                        prm.Value = FromDb(v, prm.SqlDbType);
        }

        public void ExecuteProcedure(string name, SqlParameterCollection parameters)
        {
            Results = Results ?? new List<ResultSet>();
            var args = new List<(string name, object value)>();
            foreach (SqlParameter prm in parameters)
                if (prm.Direction != ParameterDirection.ReturnValue)
                    args.Add((prm.ParameterName.TrimStart('@'), ToDb(prm.Value)));
            object ret = CallProcedure(Lexer.Tokenize(name), args, out var outputs);
            foreach (SqlParameter prm in parameters)
            {
                if (prm.Direction == ParameterDirection.ReturnValue) prm.Value = ret ?? 0;
                else if (prm.Direction != ParameterDirection.Input && outputs.TryGetValue(prm.ParameterName.TrimStart('@'), out object v))
                    prm.Value = FromDb(v, prm.SqlDbType);
            }
        }

        void Run(Stmt s)
        {
            switch (s)
            {
                case BlockStmt b:
                    foreach (var x in b.Body) Run(x);
                    break;
                case IfStmt i:
                    if (i.Loop)
                    {
                        while (Truth(i.Cond)) Run(i.Then);
                    }
                    else if (Truth(i.Cond)) Run(i.Then);
                    else if (i.Else != null) Run(i.Else);
                    break;
                case DeclareStmt d:
                    if (d.TableCols != null)
                    {
                        mTableVars.Add(d.Name);
                        NonQuery("drop table if exists temp.\"tv_" + d.Name + "\"");
                        NonQuery("create temp table \"tv_" + d.Name + "\" " + Translate(d.TableCols));
                    }
                    else
                    {
                        mVarTypes[d.Name] = string.Join("", d.Type.Select(x => x.Text)).ToLowerInvariant();
                        mVars[d.Name] = d.Init != null ? Convert(Scalar(d.Init), mVarTypes[d.Name]) : null;
                    }
                    break;
                case SetStmt st:
                    {
                        object v = Scalar(st.Expr);
                        // A compound assignment here treats a NULL variable as 0. For example,
                        // with @n NULL, SET @n += 5 gives 5. SQL Server keeps @n NULL, because
                        // NULL plus anything is NULL.
                        if (st.Op == "+=") v = mVars.TryGetValue(st.Name, out object old) && old is string ? (string)old + v : (object)(System.Convert.ToDouble(old ?? 0) + System.Convert.ToDouble(v ?? 0));
                        mVars[st.Name] = mVarTypes.TryGetValue(st.Name, out string type) ? Convert(v, type) : v;
                        break;
                    }
                case ExecStmt e:
                    RunExec(e.T);
                    break;
                case UseStmt u:
                    Connect(FindDb(u.Db) ?? u.Db);
                    break;
                case ReturnStmt r:
                    throw new ReturnSignal { Value = r.Expr.Count > 0 ? Scalar(r.Expr) : null };
                case CreateProcStmt cp:
                    {
                        var (db, name) = SplitName(cp.Name, 0, cp.Name.Count);
                        using (var c = Db.CreateCommand())
                        {
                            // Insert or replace silently overwrites a procedure or function of the
                            // same name. In SQL Server, CREATE PROCEDURE or CREATE FUNCTION fails
                            // when an object with that name already exists, unless CREATE OR ALTER
                            // is used.
                            c.CommandText = "insert or replace into " + Schema(db) + ".__procs (name, kind, params, body) values (@n, @k, @p, @b)";
                            c.Parameters.AddWithValue("@n", name);
                            c.Parameters.AddWithValue("@k", cp.Kind);
                            c.Parameters.AddWithValue("@p", cp.Params);
                            c.Parameters.AddWithValue("@b", cp.Body);
                            c.ExecuteNonQuery();
                        }
                        if (cp.Kind == "F") RegisterFunctions();
                        break;
                    }
                case SqlStmt q:
                    RunSql(q.T);
                    break;
            }
        }

        bool Truth(List<Tok> cond)
        {
            var t = new List<Tok>(Lexer.Tokenize("case when"));
            t.AddRange(cond);
            t.AddRange(Lexer.Tokenize("then 1 else 0 end"));
            return System.Convert.ToInt64(Scalar(t)) == 1;
        }

        object Scalar(List<Tok> expr)
        {
            var t = new List<Tok>(Lexer.Tokenize("select"));
            t.AddRange(expr);
            var rs = Query(Translate(t), t);
            return rs.Rows.Count > 0 ? rs.Rows[0][0] : null;
        }

        void RunExec(List<Tok> t)
        {
            if (t.Count > 0 && t[0].Kind == TokKind.LParen)
            {
                var text = Scalar(t.GetRange(1, t.Count - 2)) as string;
                var inner = new TSqlEngine { Db = Db, ServerDir = ServerDir, MainDb = MainDb, Databases = Databases, Results = Results };
                inner.Execute(text, null);
                RowsAffected += inner.RowsAffected;
                return;
            }
            string retVar = null;
            if (t.Count > 2 && t[0].Kind == TokKind.Var && t[1].IsOp("=")) { retVar = t[0].Text.Substring(1); t = t.GetRange(2, t.Count - 2); }
            int i = 0;
            while (i < t.Count && (t[i].Kind == TokKind.Word || t[i].Kind == TokKind.Quoted || t[i].Kind == TokKind.Dot)) i++;
            var nameToks = t.GetRange(0, i);
            var args = new List<(string name, object value)>();
            var outMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            int pos = 0;
            foreach (var part in SplitTop(t, i, t.Count))
            {
                var a = part;
                string pname = null;
                if (a.Count > 2 && a[0].Kind == TokKind.Var && a[1].IsOp("=")) { pname = a[0].Text.Substring(1); a = a.GetRange(2, a.Count - 2); }
                bool isOut = a.Count > 1 && (a[a.Count - 1].Is("OUTPUT") || a[a.Count - 1].Is("OUT"));
                if (isOut) a = a.GetRange(0, a.Count - 1);
                string key = pname ?? "#" + pos;
                args.Add((key, Scalar(a)));
                if (isOut && a.Count == 1 && a[0].Kind == TokKind.Var) outMap[key] = a[0].Text.Substring(1);
                pos++;
            }
            object ret = CallProcedure(nameToks, args, out var outputs);
            foreach (var kv in outMap)
                if (outputs.TryGetValue(kv.Key, out object v)) mVars[kv.Value] = v;
            if (retVar != null) mVars[retVar] = ret ?? 0L;
        }

        object CallProcedure(List<Tok> nameToks, List<(string name, object value)> args, out Dictionary<string, object> outputs)
        {
            var (db, name) = SplitName(nameToks, 0, nameToks.Count);
            string prms, body;
            using (var c = Db.CreateCommand())
            {
                c.CommandText = "select params, body from " + Schema(db) + ".__procs where name = @n and kind = 'P'";
                c.Parameters.AddWithValue("@n", name);
                using (var r = c.ExecuteReader())
                {
                    if (!r.Read()) throw new SqlException("Could not find stored procedure '" + name + "'.");
                    prms = r.GetString(0); body = r.GetString(1);
                }
            }
            var inner = new TSqlEngine { Db = Db, ServerDir = ServerDir, MainDb = MainDb, Databases = Databases, Results = Results };
            var pt = Lexer.Tokenize(prms);
            if (pt.Count > 0 && pt[0].Kind == TokKind.LParen) pt = pt.GetRange(1, pt.Count - 2);
            var names = new List<string>();
            int index = 0;
            foreach (var part in SplitTop(pt, 0, pt.Count))
            {
                string pn = part[0].Text.Substring(1);
                int eq = part.FindIndex(x => x.IsOp("="));
                var typeToks = part.GetRange(1, (eq < 0 ? part.Count : eq) - 1).Where(x => !x.Is("OUTPUT") && !x.Is("OUT") && !x.Is("AS")).ToList();
                string type = string.Join("", typeToks.Select(x => x.Text)).ToLowerInvariant();
                object v = null;
                int ai = args.FindIndex(a => string.Equals(a.name, pn, StringComparison.OrdinalIgnoreCase) || a.name == "#" + index);
                // A parameter that has no argument and no default is set to NULL here, and the
                // body still runs. SQL Server refuses the call with an error that the expected
                // parameter was not supplied.
                if (ai >= 0) v = args[ai].value;
                else if (eq >= 0) v = Scalar(part.GetRange(eq + 1, part.Count - eq - 1).Where(x => !x.Is("OUTPUT") && !x.Is("OUT")).ToList());
                inner.mVars[pn] = Convert(v, type);
                inner.mVarTypes[pn] = type;
                names.Add(pn);
                index++;
            }
            object ret = null;
            try
            {
                foreach (var s in new Parser(body).ParseAll()) inner.Run(s);
            }
            catch (ReturnSignal r) { ret = r.Value; }
            RowsAffected += inner.RowsAffected;
            outputs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int k = 0; k < names.Count; k++)
            {
                outputs[names[k]] = inner.mVars[names[k]];
                outputs["#" + k] = inner.mVars[names[k]];
            }
            if (inner.Db != Db) Connect(MainDb);
            return ret;
        }

        static List<List<Tok>> SplitTop(List<Tok> t, int from, int to)
        {
            var parts = new List<List<Tok>>();
            var cur = new List<Tok>();
            int depth = 0;
            for (int i = from; i < to; i++)
            {
                if (t[i].Kind == TokKind.LParen) depth++;
                if (t[i].Kind == TokKind.RParen) depth--;
                if (depth == 0 && t[i].Kind == TokKind.Comma) { parts.Add(cur); cur = new List<Tok>(); continue; }
                cur.Add(t[i]);
            }
            if (cur.Count > 0) parts.Add(cur);
            return parts;
        }

        static int Match(List<Tok> t, int open)
        {
            int depth = 0;
            for (int i = open; i < t.Count; i++)
            {
                if (t[i].Kind == TokKind.LParen) depth++;
                if (t[i].Kind == TokKind.RParen && --depth == 0) return i;
            }
            return t.Count - 1;
        }

        static int FindTop(List<Tok> t, int from, params string[] words)
        {
            int depth = 0;
            for (int i = from; i < t.Count; i++)
            {
                if (t[i].Kind == TokKind.LParen) depth++;
                if (t[i].Kind == TokKind.RParen) depth--;
                if (depth == 0 && t[i].Kind == TokKind.Word && words.Any(w => t[i].Is(w))) return i;
            }
            return -1;
        }

        void RunSql(List<Tok> t)
        {
            string kind = t[0].U;
            if (kind == "SELECT" && t.Count > 2 && t[1].Kind == TokKind.Var && t[2].IsOp("="))
            {
                // select @a = x, @b = y from ...: assign from the last row
                int fromIdx = FindTop(t, 1, "FROM", "WHERE", "ORDER", "GROUP");
                var items = SplitTop(t, 1, fromIdx < 0 ? t.Count : fromIdx);
                var q = new List<Tok> { t[0] };
                var targets = new List<string>();
                foreach (var item in items)
                {
                    if (q.Count > 1) q.Add(new Tok { Kind = TokKind.Comma, Text = "," });
                    targets.Add(item[0].Text.Substring(1));
                    q.AddRange(item.GetRange(2, item.Count - 2));
                }
                if (fromIdx >= 0) q.AddRange(t.GetRange(fromIdx, t.Count - fromIdx));
                var rs = Query(Translate(q), q);
                if (rs.Rows.Count > 0)
                {
                    var row = rs.Rows[rs.Rows.Count - 1];
                    for (int k = 0; k < targets.Count; k++)
                        mVars[targets[k]] = mVarTypes.TryGetValue(targets[k], out string type) ? Convert(row[k], type) : row[k];
                }
                mRowCount = rs.Rows.Count;
                return;
            }
            if (kind == "TRUNCATE")
            {
                // TRUNCATE becomes a plain delete, so identity numbering carries on from the old
                // highest value. This holds both for the SQLite autoincrement sequence and for the
                // __identity counter. SQL Server's TRUNCATE TABLE resets the identity column to
                // its seed.
                t = new List<Tok>(Lexer.Tokenize("delete from")).Concat(t.Skip(2)).ToList();
                kind = "DELETE";
            }
            string into = null;
            string sql;
            mAfterCreate = null;
            if (kind == "DELETE") sql = TranslateDelete(t);
            else if (kind == "UPDATE" && FindTop(t, 1, "FROM") >= 0) sql = TranslateUpdateFrom(t);
            else if (kind == "UPDATE")
            {
                int setIdx = FindTop(t, 1, "SET"), whereIdx = FindTop(t, setIdx, "WHERE");
                sql = Translate(t, 0, setIdx) + " set " + SetList(t, setIdx + 1, whereIdx < 0 ? t.Count : whereIdx) + (whereIdx < 0 ? "" : " " + Translate(t, whereIdx, t.Count));
            }
            else if (kind == "INSERT" && FindTop(t, 1, "OUTPUT") >= 0) sql = TranslateInsertOutput(t, out into);
            else if (kind == "INSERT")
            {
                int body = FindTop(t, 1, "SELECT", "VALUES", "DEFAULT", "EXEC");
                sql = TranslateInsertHead(t.GetRange(0, body)) + " " + Translate(t, body, t.Count);
            }
            else if (kind == "CREATE" && t.Count > 1 && t[1].Is("TABLE")) sql = TranslateCreateTable(t);
            else if ((kind == "CREATE" && FindTop(t, 1, "INDEX") >= 0) || (kind == "DROP" && t.Count > 1 && t[1].Is("INDEX"))) sql = TranslateIndex(t);
            else sql = Translate(t);

            bool rows = kind == "SELECT" || kind == "WITH" || sql.Contains(" returning ");
            if (rows)
            {
                var rs = Query(sql, t);
                mRowCount = rs.Rows.Count;
                if (kind == "INSERT") RowsAffected += rs.Rows.Count;
                if (into != null)
                {
                    foreach (var row in rs.Rows)
                    {
                        using (var c = Db.CreateCommand())
                        {
                            c.CommandText = "insert into " + into + " values (" + string.Join(",", row.Select((v, k) => "@p" + k)) + ")";
                            for (int k = 0; k < row.Length; k++) c.Parameters.AddWithValue("@p" + k, row[k] ?? DBNull.Value);
                            c.ExecuteNonQuery();
                        }
                    }
                }
                else Results.Add(rs);
            }
            else
            {
                using (var c = Command(sql, t))
                {
                    int n = c.ExecuteNonQuery();
                    if (mAfterCreate != null) NonQuery(mAfterCreate);
                    mRowCount = n;
                    if (kind == "INSERT" || kind == "UPDATE" || kind == "DELETE") RowsAffected += n;
                }
            }
        }

        SqliteCommand Command(string sql, List<Tok> source)
        {
            RefreshCatalog(source);
            if (source.Any(x => x.Is("object_id") || x.Is("objectproperty"))) LoadObjects();
            var c = Db.CreateCommand();
            c.CommandText = sql;
            foreach (var x in source)
            {
                if (x.Kind != TokKind.Var || x.Text.StartsWith("@@") || mTableVars.Contains(x.Text.Substring(1)) || c.Parameters.Contains(x.Text)) continue;
                if (!mVars.TryGetValue(x.Text.Substring(1), out object v))
                    throw new SqlException("Must declare the scalar variable \"" + x.Text + "\".");
                c.Parameters.AddWithValue(x.Text, v ?? DBNull.Value);
            }
            return c;
        }

        ResultSet Query(string sql, List<Tok> source)
        {
            using (var c = Command(sql, source))
            using (var r = c.ExecuteReader())
            {
                var rs = new ResultSet { Names = new string[r.FieldCount], Types = new Type[r.FieldCount], DbTypes = new string[r.FieldCount] };
                for (int i = 0; i < r.FieldCount; i++)
                {
                    rs.Names[i] = r.GetName(i);
                    try { rs.DbTypes[i] = r.GetDataTypeName(i); } catch (Exception) { rs.DbTypes[i] = null; }
                }
                while (r.Read())
                {
                    var row = new object[r.FieldCount];
                    for (int i = 0; i < r.FieldCount; i++)
                    {
                        if (rs.DbTypes[i] == null) rs.DbTypes[i] = r.GetDataTypeName(i);
                        row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                    }
                    rs.Rows.Add(row);
                }
                for (int i = 0; i < r.FieldCount; i++)
                {
                    string dt = rs.DbTypes[i];
                    for (int k = 0; k < rs.Rows.Count; k++)
                        rs.Rows[k][i] = ClrValue(rs.Rows[k][i], dt);
                    object first = rs.Rows.Select(row => row[i]).FirstOrDefault(v => v != null);
                    rs.Types[i] = first?.GetType() ?? ClrType(dt);
                }
                return rs;
            }
        }

        // ---------------------------------------------------------------- types

        static string BaseType(string t)
        {
            if (t == null) return "";
            int p = t.IndexOf('(');
            return (p < 0 ? t : t.Substring(0, p)).Trim().ToLowerInvariant();
        }

        static Type ClrType(string dbType)
        {
            switch (BaseType(dbType))
            {
                case "bigint": return typeof(long);
                case "smallint": return typeof(short);
                case "tinyint": return typeof(byte);
                case "bit": return typeof(bool);
                case "datetime": case "datetime2": case "date": case "smalldatetime": return typeof(DateTime);
                case "uniqueidentifier": return typeof(Guid);
                case "decimal": case "numeric": case "money": return typeof(decimal);
                case "float": case "real": return typeof(double);
                case "varbinary": case "binary": case "image": case "blob": return typeof(byte[]);
                case "varchar": case "nvarchar": case "char": case "nchar": case "text": case "ntext": case "xml": case "sysname": return typeof(string);
                default: return typeof(int);
            }
        }

        /// <summary>Turns a SQLite value into the CLR type SQL Server gives for the declared column type.</summary>
        static object ClrValue(object v, string dbType)
        {
            if (v == null) return DBNull.Value;
            string bt = BaseType(dbType);
            try
            {
                switch (bt)
                {
                    case "bigint": return System.Convert.ToInt64(v);
                    case "smallint": return System.Convert.ToInt16(v);
                    case "tinyint": return System.Convert.ToByte(v);
                    case "bit": return System.Convert.ToInt64(v) != 0;
                    case "datetime": case "datetime2": case "date": case "smalldatetime":
                        return v is string s ? DateTime.Parse(s, CultureInfo.InvariantCulture) : v;
                    case "uniqueidentifier": return v is byte[] b && b.Length == 16 ? new Guid(b) : Guid.Parse(v.ToString());
                    case "decimal": case "numeric": case "money": return System.Convert.ToDecimal(v);
                    case "float": return System.Convert.ToDouble(v);
                    case "real": return System.Convert.ToSingle(v);
                    case "varchar": case "nvarchar": case "char": case "nchar": case "text": case "ntext": case "xml": case "sysname":
                        return v is byte[] ? v : v.ToString();
                }
            }
            catch (FormatException) { }
            if (v is long l && l >= int.MinValue && l <= int.MaxValue) return (int)l;
            return v;
        }

        /// <summary>Turns a CLR value into what SQLite stores.</summary>
        public static object ToDb(object v)
        {
            switch (v)
            {
                case null: return null;
                case DBNull _: return null;
                case bool b: return b ? 1L : 0L;
                case DateTime d: return d.ToString(DateFormat, CultureInfo.InvariantCulture);
                case Guid g: return g.ToString().ToUpperInvariant();
                case decimal m: return decimal.Truncate(m) == m && Math.Abs(m) < long.MaxValue ? (object)(long)m : (double)m;
                case float f: return (double)f;
                case Enum e: return System.Convert.ToInt64(e);
                case char ch: return ch.ToString();
                case int _: case short _: case byte _: case uint _: case ushort _: case sbyte _: return System.Convert.ToInt64(v);
                default: return v;
            }
        }

        public static object FromDb(object v, SqlDbType type)
        {
            if (v == null) return DBNull.Value;
            switch (type)
            {
                case SqlDbType.Int: return System.Convert.ToInt32(v);
                case SqlDbType.BigInt: return System.Convert.ToInt64(v);
                case SqlDbType.SmallInt: return System.Convert.ToInt16(v);
                case SqlDbType.TinyInt: return System.Convert.ToByte(v);
                case SqlDbType.Bit: return System.Convert.ToInt64(v) != 0;
                case SqlDbType.DateTime: case SqlDbType.DateTime2: case SqlDbType.Date: return DateTime.Parse(v.ToString(), CultureInfo.InvariantCulture);
                case SqlDbType.UniqueIdentifier: return Guid.Parse(v.ToString());
                case SqlDbType.VarChar: case SqlDbType.NVarChar: case SqlDbType.Char: case SqlDbType.NChar: case SqlDbType.Text: case SqlDbType.NText: return v.ToString();
                case SqlDbType.Decimal: case SqlDbType.Money: return System.Convert.ToDecimal(v);
                case SqlDbType.Float: return System.Convert.ToDouble(v);
                default: return v;
            }
        }

        /// <summary>T-SQL conversion to a declared type, as convert/cast and typed variables do.</summary>
        static object Convert(object v, string type, object style = null)
        {
            if (v == null || v is DBNull) return null;
            string bt = BaseType(type);
            switch (bt)
            {
                // Integer targets are all returned as a 64-bit long, with no range check. So
                // CAST(300 AS tinyint) gives 300 here. SQL Server raises an arithmetic overflow
                // error for it, and likewise for int values past 2147483647.
                case "int": case "bigint": case "smallint": case "tinyint": case "integer":
                    if (v is string s) return long.Parse(s.Trim(), CultureInfo.InvariantCulture);
                    if (v is double d) return (long)Math.Truncate(d);
                    return System.Convert.ToInt64(v);
                // Only numeric text converts to bit here. A string such as 'TRUE' or 'FALSE' makes
                // System.Convert throw a FormatException. SQL Server converts those two strings to
                // 1 and 0.
                case "bit": return System.Convert.ToInt64(v is string bs ? (object)bs.Trim() : v) != 0 ? 1L : 0L;
                // Exact numeric types become a double, and precision and scale are ignored.
                // CAST(2.5 AS decimal(10,0)) gives 2.5 here, while SQL Server rounds it to 3.
                // Digits beyond double precision are also lost, where SQL Server keeps the exact
                // decimal.
                case "float": case "real": case "decimal": case "numeric": case "money": return System.Convert.ToDouble(v, CultureInfo.InvariantCulture);
                case "datetime": case "datetime2": case "date": case "smalldatetime":
                    if (v is string ds)
                        return (DateTime.TryParseExact(ds.Trim(), new[] { "yyyyMMdd", "yyyyMMdd HH:mm", "yyyyMMdd HH:mm:ss", "yyyyMMdd HH:mm:ss.FFF" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime compact)
                            ? compact : DateTime.Parse(ds, CultureInfo.InvariantCulture)).ToString(DateFormat, CultureInfo.InvariantCulture);
                    return v;
                case "uniqueidentifier":
                    if (v is byte[] gb && gb.Length == 16) return new Guid(gb).ToString().ToUpperInvariant();
                    return Guid.Parse(v.ToString()).ToString().ToUpperInvariant();
                // Only styles 112, 121 and 108 reformat a date string; any other style, such as
                // 103, returns the text unchanged. A type without a length, such as plain varchar,
                // is never cut here. SQL Server's CAST and CONVERT default that length to 30.
                case "varchar": case "nvarchar": case "char": case "nchar": case "text": case "ntext": case "sysname":
                    {
                        string r;
                        if (style != null && v is string date && DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dt))
                        {
                            switch (System.Convert.ToInt32(style))
                            {
                                case 112: r = dt.ToString("yyyyMMdd", CultureInfo.InvariantCulture); break;
                                case 121: r = dt.ToString(DateFormat, CultureInfo.InvariantCulture); break;
                                case 108: r = dt.ToString("HH:mm:ss", CultureInfo.InvariantCulture); break;
                                default: r = date; break;
                            }
                        }
                        else if (v is byte[] bytes) r = Encoding.UTF8.GetString(bytes);
                        else if (v is double dv) r = dv.ToString(CultureInfo.InvariantCulture);
                        else r = v.ToString();
                        int open = type.IndexOf('(');
                        if (open > 0 && int.TryParse(type.Substring(open + 1).TrimEnd(')'), out int len) && r.Length > len) r = r.Substring(0, len);
                        return r;
                    }
                case "varbinary": case "binary":
                    return v is string str ? Encoding.UTF8.GetBytes(str) : v;
                default: return v;
            }
        }

        static string Now(bool utc) => (utc ? DateTime.UtcNow : DateTime.Now).ToString(DateFormat, CultureInfo.InvariantCulture);

        void RegisterFunctions()
        {
            Db.CreateFunction("tsql_now", () => Now(false), false);
            Db.CreateFunction("tsql_utcnow", () => Now(true), false);
            Db.CreateFunction("tsql_newid", () => Guid.NewGuid().ToString().ToUpperInvariant(), false);
            Db.CreateFunction("tsql_convert", (string type, object v) => Convert(v, type), true);
            Db.CreateFunction("tsql_convert", (string type, object v, object style) => Convert(v, type, style), true);
            Db.CreateFunction("tsql_isnumeric", (object v) => v is long || v is double || (v is string s && double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out _)) ? 1L : 0L, true);
            Db.CreateFunction("tsql_right", (string s, long n) => s == null ? null : s.Length <= n ? s : s.Substring(s.Length - (int)n), true);
            Db.CreateFunction("tsql_left", (string s, long n) => s == null ? null : s.Length <= n ? s : s.Substring(0, (int)n), true);
            // The algorithm name picks MD5 or SHA1; every other name hashes with SHA-256. So 'SHA'
            // gives SHA-256 here, where SQL Server gives SHA-1, and 'SHA2_512' gives SHA-256 here,
            // where SQL Server gives SHA-512. Text is hashed as UTF-8, while SQL Server hashes
            // nvarchar values as UTF-16 bytes.
            Db.CreateFunction("tsql_hashbytes", (string alg, object v) =>
            {
                if (v == null) return null;
                byte[] data = v as byte[] ?? Encoding.UTF8.GetBytes(v.ToString());
                switch (alg.ToUpperInvariant())
                {
                    case "MD5": return MD5.HashData(data);
                    case "SHA1": return SHA1.HashData(data);
                    default: return SHA256.HashData(data);
                }
            }, true);
            // Unit names not listed here, including quarter (qq) and dayofyear, add milliseconds.
            // SQL Server adds a quarter as three months and a dayofyear as one day.
            Db.CreateFunction("tsql_dateadd", (string unit, long n, string d) =>
            {
                if (d == null) return null;
                DateTime dt = DateTime.Parse(d, CultureInfo.InvariantCulture);
                switch (unit.ToLowerInvariant())
                {
                    case "year": case "yy": case "yyyy": dt = dt.AddYears((int)n); break;
                    case "month": case "mm": case "m": dt = dt.AddMonths((int)n); break;
                    case "day": case "dd": case "d": dt = dt.AddDays(n); break;
                    case "week": case "wk": dt = dt.AddDays(7 * n); break;
                    case "hour": case "hh": dt = dt.AddHours(n); break;
                    case "minute": case "mi": case "n": dt = dt.AddMinutes(n); break;
                    case "second": case "ss": case "s": dt = dt.AddSeconds(n); break;
                    default: dt = dt.AddMilliseconds(n); break;
                }
                return dt.ToString(DateFormat, CultureInfo.InvariantCulture);
            }, true);
            // The result is the whole number of elapsed units, truncated. SQL Server counts unit
            // boundaries crossed instead: from 23:59 to 00:01 on the next day, DATEDIFF(day, …) is
            // 0 here and 1 in SQL Server. Months and years fall to the milliseconds branch here,
            // unlike SQL Server.
            Db.CreateFunction("tsql_datediff", (string unit, string a, string b) =>
            {
                if (a == null || b == null) return (long?)null;
                TimeSpan span = DateTime.Parse(b, CultureInfo.InvariantCulture) - DateTime.Parse(a, CultureInfo.InvariantCulture);
                switch (unit.ToLowerInvariant())
                {
                    case "day": case "dd": case "d": return (long)span.TotalDays;
                    case "hour": case "hh": return (long)span.TotalHours;
                    case "minute": case "mi": case "n": return (long)span.TotalMinutes;
                    case "second": case "ss": case "s": return (long)span.TotalSeconds;
                    default: return (long)span.TotalMilliseconds;
                }
            }, true);
            Db.CreateFunction("tsql_object_id", (string name) => ObjectId(name), false);
            // The type argument is ignored, so OBJECT_ID('x', 'P') finds a table named x too. SQL
            // Server returns NULL when the object is not of the requested type.
            Db.CreateFunction("tsql_object_id", (string name, string type) => ObjectId(name), false);
            // Only IsProcedure and IsUserTable can give 1; any other property of a known object
            // gives 0. SQL Server answers the other properties too, so for example IsView gives 1
            // for a view there.
            Db.CreateFunction("tsql_objectproperty", (long id, string prop) =>
                mObjectTypes.TryGetValue((int)id, out string type) ? (object)((prop.ToLowerInvariant() == "isprocedure" && type == "P") || (prop.ToLowerInvariant() == "isusertable" && type == "U") ? 1L : 0L) : null, false);
            // user functions (kind 'F' in __procs): "returns T as begin return <expr> end"
            foreach (var db in Databases)
            {
                var funcs = new List<(string, string, string)>();
                using (var c = Db.CreateCommand())
                {
                    c.CommandText = "select name, params, body from " + Schema(db) + ".__procs where kind = 'F'";
                    try
                    {
                        using (var r = c.ExecuteReader())
                            while (r.Read()) funcs.Add((r.GetString(0), r.GetString(1), r.GetString(2)));
                    }
                    catch (SqliteException) { }
                }
                // A user function here takes only its first parameter. Its body must be a single
                // return expression, the tokens between the first RETURN and the last END. That
                // expression runs on a private in-memory connection with no database attached, so
                // it cannot read the databases' tables. SQL Server scalar functions can take
                // several parameters, run statements and query tables.
                foreach (var (name, prms, body) in funcs)
                {
                    var pt = Lexer.Tokenize(prms);
                    string pn = pt.First(x => x.Kind == TokKind.Var).Text;
                    var bt = Lexer.Tokenize(body);
                    int ret = bt.FindIndex(x => x.Is("RETURN"));
                    int end = bt.FindLastIndex(x => x.Is("END"));
                    var q = new List<Tok>(Lexer.Tokenize("select"));
                    q.AddRange(bt.GetRange(ret + 1, end - ret - 1));
                    // the body's expression runs on one in-memory connection of its own, set up once
                    var scratch = new SqliteConnection("Data Source=:memory:");
                    scratch.Open();
                    var inner = new TSqlEngine { Db = scratch, ServerDir = ServerDir, MainDb = MainDb };
                    inner.RegisterFunctions();
                    Db.CreateFunction(name, (object arg) =>
                    {
                        inner.mVars[pn.Substring(1)] = arg;
                        var rs = inner.Query(inner.Translate(q), q);
                        object v = rs.Rows[0][0];
                        return v is int i ? (long)i : v is DBNull ? null : v;
                    }, true);
                }
            }
        }

        // ---------------------------------------------------------------- catalog

        static int StableId(string s)
        {
            int h = 17;
            foreach (char c in s.ToLowerInvariant()) h = unchecked(h * 31 + c);
            return (h & 0x3fffffff) + 100;
        }

        object ObjectId(string name)
        {
            var parts = Lexer.Tokenize(name).Where(x => x.Kind == TokKind.Word || x.Kind == TokKind.Quoted).Select(x => x.Text).ToList();
            if (parts.Count == 0) return null;
            string db = parts.Count >= 3 ? parts[0] : MainDb;
            string obj = parts[parts.Count - 1];
            if (obj.StartsWith("#")) db = "temp";
            return mObjects.TryGetValue(db + "." + obj, out var o) ? (object)(long)o.id : null;
        }

        void LoadObjects()
        {
            mObjects.Clear();
            mObjectTypes.Clear();
            foreach (var db in Databases.Concat(new[] { "temp" }))
            {
                using (var c = Db.CreateCommand())
                {
                    string s = db == "temp" ? "temp" : Schema(db);
                    c.CommandText = "select type, name, tbl_name from " + s + ".sqlite_master where name not like 'sqlite_%' and name not like '__procs%'"
                        + (db == "temp" ? "" : " union all select case kind when 'F' then 'function' else 'procedure' end, name, name from " + s + ".__procs");
                    try
                    {
                        using (var r = c.ExecuteReader())
                            while (r.Read())
                            {
                                string type = r.GetString(0) == "table" ? "U" : r.GetString(0) == "index" ? "I" : r.GetString(0) == "view" ? "V" : r.GetString(0) == "function" ? "FN" : r.GetString(0) == "procedure" ? "P" : "X";
                                string nm = r.GetString(1);
                                if (db == "temp" && nm.StartsWith("h_")) nm = "#" + nm.Substring(2);
                                int id = StableId(db + "." + nm);
                                mObjects[db + "." + nm] = (id, type, r.GetString(2));
                                mObjectTypes[id] = type;
                            }
                    }
                    catch (SqliteException) { }
                }
            }
        }

        void RefreshCatalog(List<Tok> source)
        {
            var needed = new List<(string db, string cat)>();
            for (int i = 0; i < source.Count; i++)
            {
                var (db, name, next) = ReadChain(source, i);
                if (next == i) continue;
                string cat = Catalogs.FirstOrDefault(c => c == name.ToUpperInvariant());
                if (cat != null) needed.Add((db ?? MainDb, cat));
                i = next - 1;
            }
            if (needed.Count == 0) return;
            LoadObjects();
            foreach (var (db, cat) in needed.Distinct())
            {
                string table = "temp.\"" + CatalogTable(db, cat) + "\"";
                NonQuery("drop table if exists " + table);
                var objs = mObjects.Where(o => o.Key.StartsWith(db + ".", StringComparison.OrdinalIgnoreCase)).ToList();
                var rows = new List<object[]>();
                string cols;
                switch (cat)
                {
                    case "SYSOBJECTS":
                        cols = "id int, name text, xtype text, type text";
                        foreach (var o in objs) if (o.Value.type != "I") rows.Add(new object[] { o.Value.id, o.Key.Substring(db.Length + 1), o.Value.type, o.Value.type });
                        break;
                    case "SYS.TABLES":
                        cols = "object_id int, name text";
                        foreach (var o in objs) if (o.Value.type == "U") rows.Add(new object[] { o.Value.id, o.Key.Substring(db.Length + 1) });
                        break;
                    case "SYSINDEXES":
                    case "SYS.INDEXES":
                        cols = cat == "SYSINDEXES" ? "id int, name text" : "object_id int, name text";
                        foreach (var o in objs) if (o.Value.type == "I") rows.Add(new object[] { mObjects.TryGetValue(db + "." + o.Value.db, out var tb) ? tb.id : 0, o.Key.Substring(db.Length + 1) });
                        break;
                    default:
                        cols = cat == "SYSCOLUMNS" ? "id int, name text, colid int"
                            : "TABLE_CATALOG text, TABLE_SCHEMA text, TABLE_NAME text, COLUMN_NAME text, ORDINAL_POSITION int, DATA_TYPE text, CHARACTER_MAXIMUM_LENGTH int, IS_NULLABLE text";
                        foreach (var o in objs)
                        {
                            if (o.Value.type != "U") continue;
                            string tname = o.Key.Substring(db.Length + 1);
                            using (var c = Db.CreateCommand())
                            {
                                c.CommandText = "select name, type, \"notnull\", cid from " + (db == "temp" ? "temp" : Schema(db)) + ".pragma_table_info('" + tname.Replace("'", "''") + "')";
                                using (var r = c.ExecuteReader())
                                    while (r.Read())
                                    {
                                        string type = r.GetString(1);
                                        if (cat == "SYSCOLUMNS") rows.Add(new object[] { o.Value.id, r.GetString(0), r.GetInt32(3) + 1 });
                                        else
                                        {
                                            int open = type.IndexOf('(');
                                            object len = open > 0 && int.TryParse(type.Substring(open + 1).TrimEnd(')'), out int n) ? (object)n : (BaseType(type).Contains("char") ? -1 : null);
                                            string dt = type == "INTEGER" ? "int" : BaseType(type);
                                            rows.Add(new object[] { db, "dbo", tname, r.GetString(0), r.GetInt32(3) + 1, dt, len, r.GetInt32(2) == 1 ? "NO" : "YES" });
                                        }
                                    }
                            }
                        }
                        break;
                }
                NonQuery("create temp table \"" + CatalogTable(db, cat) + "\" (" + cols + ")");
                foreach (var row in rows)
                {
                    using (var c = Db.CreateCommand())
                    {
                        c.CommandText = "insert into " + table + " values (" + string.Join(",", row.Select((v, k) => "@p" + k)) + ")";
                        for (int k = 0; k < row.Length; k++) c.Parameters.AddWithValue("@p" + k, row[k] ?? DBNull.Value);
                        c.ExecuteNonQuery();
                    }
                }
            }
        }

        static string CatalogTable(string db, string cat) => "cat_" + db + "_" + cat.Replace('.', '_').ToLowerInvariant();

        // ---------------------------------------------------------------- translation

        /// <summary>Reads a dotted name at i: returns its database (if named), its last part and the index after it.</summary>
        (string db, string name, int next) ReadChain(List<Tok> t, int i)
        {
            if (t[i].Kind != TokKind.Word && t[i].Kind != TokKind.Quoted) return (null, null, i);
            var parts = new List<string> { t[i].Text };
            int j = i + 1;
            while (j + 1 < t.Count && t[j].Kind == TokKind.Dot)
            {
                if (t[j + 1].Kind == TokKind.Dot) { parts.Add("dbo"); j++; continue; }
                if (t[j + 1].Kind != TokKind.Word && t[j + 1].Kind != TokKind.Quoted && !(t[j + 1].IsOp("*"))) break;
                parts.Add(t[j + 1].Text);
                j += 2;
            }
            string db = null;
            if (parts.Count >= 2 && FindDb(parts[0]) != null) { db = FindDb(parts[0]); parts.RemoveAt(0); }
            parts.RemoveAll(x => x.Equals("dbo", StringComparison.OrdinalIgnoreCase) && parts.Count > 1);
            string name = string.Join(".", parts);
            return (db, name, j);
        }

        (string db, string name) SplitName(List<Tok> t, int from, int to)
        {
            var (db, name, _) = ReadChain(t, from);
            return (db, name);
        }

        /// <summary>
        /// LEN maps to SQLite's length, which counts trailing spaces, while SQL Server's LEN
        /// ignores them. SCOPE_IDENTITY maps to last_insert_rowid, which returns the SQLite rowid.
        /// For a bigint identity column, numbered by its trigger, that rowid can differ from the
        /// identity value that SQL Server would return.
        /// </summary>
        static readonly Dictionary<string, string> Funcs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "getdate", "tsql_now" }, { "sysdatetime", "tsql_now" }, { "sysutcdatetime", "tsql_utcnow" }, { "getutcdate", "tsql_utcnow" },
            { "isnull", "ifnull" }, { "len", "length" }, { "substring", "substr" }, { "newid", "tsql_newid" },
            { "scope_identity", "last_insert_rowid" }, { "isnumeric", "tsql_isnumeric" }, { "right", "tsql_right" }, { "left", "tsql_left" },
            { "hashbytes", "tsql_hashbytes" }, { "object_id", "tsql_object_id" }, { "objectproperty", "tsql_objectproperty" },
            { "dateadd", "tsql_dateadd" }, { "datediff", "tsql_datediff" }
        };

        static readonly HashSet<string> ExprEnd = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "FROM", "WHERE", "AND", "OR", "WHEN", "THEN", "ELSE", "END", "AS", "SET", "ON", "VALUES", "ORDER", "GROUP", "BY", "HAVING", "JOIN", "LIKE", "IN", "IS", "NOT", "CASE", "INTO", "UNION"
        };

        /// <summary>
        /// A plus sign becomes string concatenation only when a token next to it in its chain is a
        /// string literal, or a variable that currently holds a string. Two varchar columns joined
        /// with a plus sign alone therefore stay a numeric addition in SQLite. SQL Server
        /// concatenates them.
        /// </summary>
        bool IsStringOperand(Tok x) =>
            x.Kind == TokKind.String || (x.Kind == TokKind.Var && !x.Text.StartsWith("@@") && mVars.TryGetValue(x.Text.Substring(1), out object v) && v is string);

        HashSet<int> ConcatPluses(List<Tok> t, int from, int to)
        {
            var result = new HashSet<int>();
            for (int i = from; i < to; i++)
            {
                if (!t[i].IsOp("+") || result.Contains(i)) continue;
                bool str = (i > from && IsStringOperand(t[i - 1])) || (i + 1 < to && IsStringOperand(t[i + 1]));
                if (!str) continue;
                // the whole +-chain at this depth concatenates
                int depth = 0;
                int a = i;
                for (int k = i - 1; k >= from; k--)
                {
                    if (t[k].Kind == TokKind.RParen) depth++;
                    else if (t[k].Kind == TokKind.LParen) { if (depth == 0) break; depth--; }
                    else if (depth == 0 && (t[k].Kind == TokKind.Comma || t[k].Kind == TokKind.Semi || (t[k].Kind == TokKind.Op && !t[k].IsOp("+")) || (t[k].Kind == TokKind.Word && ExprEnd.Contains(t[k].Text)))) break;
                    if (depth == 0 && t[k].IsOp("+")) a = k;
                }
                depth = 0;
                int b = i;
                for (int k = i + 1; k < to; k++)
                {
                    if (t[k].Kind == TokKind.LParen) depth++;
                    else if (t[k].Kind == TokKind.RParen) { if (depth == 0) break; depth--; }
                    else if (depth == 0 && (t[k].Kind == TokKind.Comma || t[k].Kind == TokKind.Semi || (t[k].Kind == TokKind.Op && !t[k].IsOp("+")) || (t[k].Kind == TokKind.Word && ExprEnd.Contains(t[k].Text)))) break;
                    if (depth == 0 && t[k].IsOp("+")) b = k;
                }
                depth = 0;
                for (int k = a; k <= b; k++)
                {
                    if (t[k].Kind == TokKind.LParen) depth++;
                    if (t[k].Kind == TokKind.RParen) depth--;
                    if (depth == 0 && t[k].IsOp("+")) result.Add(k);
                }
            }
            return result;
        }

        /// <summary>Ends of "alias.column" select items: SQL Server lets ORDER BY name them by column.</summary>
        static HashSet<int> SelectColumnAliases(List<Tok> t, int from, int to)
        {
            var result = new HashSet<int>();
            for (int s = from; s < to; s++)
            {
                if (!t[s].Is("SELECT")) continue;
                int depth = 0, start = s + 1;
                if (start < to && t[start].Is("DISTINCT")) start++;
                if (start < to && t[start].Is("TOP")) start = t[start + 1].Kind == TokKind.LParen ? Match(t, start + 1) + 1 : start + 2;
                for (int k = start; k <= to; k++)
                {
                    bool end = k == to || (depth == 0 && (t[k].Kind == TokKind.RParen || (t[k].Kind == TokKind.Word && (t[k].Is("FROM") || t[k].Is("INTO") || t[k].Is("WHERE") || t[k].Is("UNION") || t[k].Is("ORDER") || t[k].Is("GROUP")))));
                    if (end || (depth == 0 && t[k].Kind == TokKind.Comma))
                    {
                        int n = k - start;
                        if ((n == 3 || n == 5) && Enumerable.Range(start, n).All(j => (j - start) % 2 == 1 ? t[j].Kind == TokKind.Dot : t[j].Kind == TokKind.Word || t[j].Kind == TokKind.Quoted))
                            result.Add(k - 1);
                        start = k + 1;
                        if (end) break;
                        continue;
                    }
                    if (t[k].Kind == TokKind.LParen) depth++;
                    if (t[k].Kind == TokKind.RParen) depth--;
                }
            }
            return result;
        }

        static string Quote(string s) => "'" + s.Replace("'", "''") + "'";

        string Translate(List<Tok> t) => Translate(t, 0, t.Count);

        /// <summary>Rewrites T-SQL tokens into SQLite text.</summary>
        string Translate(List<Tok> t, int from, int to)
        {
            var sb = new StringBuilder();
            var concat = ConcatPluses(t, from, to);
            var aliases = SelectColumnAliases(t, from, to);
            var limits = new Stack<(int depth, string limit)>();
            int depth = 0;
            for (int i = from; i < to; i++)
            {
                Tok x = t[i];
                Tok next = i + 1 < to ? t[i + 1] : null;
                switch (x.Kind)
                {
                    case TokKind.String: sb.Append(Quote(x.Text)); break;
                    // A hex literal of up to 15 digits is written as 0x…, which SQLite reads as an
                    // integer. Longer ones become a blob. In SQL Server every 0x literal is
                    // varbinary.
                    case TokKind.Hex: sb.Append(x.Text.Length > 0 && x.Text.Length <= 15 ? "0x" + x.Text : "X'" + (x.Text.Length % 2 == 1 ? "0" : "") + x.Text + "'"); break;
                    case TokKind.Number: sb.Append(x.Text); break;
                    case TokKind.Comma: sb.Append(", "); continue;
                    case TokKind.Semi: break;
                    case TokKind.LParen: depth++; sb.Append("("); continue;
                    case TokKind.RParen:
                        while (limits.Count > 0 && limits.Peek().depth == depth) sb.Append(" limit " + limits.Pop().limit);
                        depth--;
                        sb.Append(")");
                        break;
                    case TokKind.Op:
                        sb.Append(x.IsOp("+") && concat.Contains(i) ? "||" : x.Text);
                        break;
                    case TokKind.Var:
                        // Only @@IDENTITY and @@ROWCOUNT carry values. Any other @@ name, such as
                        // @@TRANCOUNT or @@ERROR, reads as 0 here, while SQL Server reports the
                        // actual state.
                        if (x.Text.Equals("@@identity", StringComparison.OrdinalIgnoreCase)) sb.Append("last_insert_rowid()");
                        else if (x.Text.Equals("@@rowcount", StringComparison.OrdinalIgnoreCase)) sb.Append(mRowCount);
                        else if (x.Text.StartsWith("@@")) sb.Append("0");
                        else if (mTableVars.Contains(x.Text.Substring(1))) sb.Append("temp.\"tv_" + x.Text.Substring(1) + "\"");
                        else sb.Append(x.Text);
                        break;
                    default:
                        {
                            string u = x.Kind == TokKind.Word ? x.U : null;
                            if (u == "SELECT")
                            {
                                sb.Append("select ");
                                int k = i + 1;
                                if (k < to && (t[k].Is("DISTINCT") || t[k].Is("ALL"))) { sb.Append(t[k].Text + " "); k++; }
                                if (k < to && t[k].Is("TOP"))
                                {
                                    string lim;
                                    if (t[k + 1].Kind == TokKind.LParen) { int m = Match(t, k + 1); lim = Translate(t, k + 1, m + 1); k = m + 1; }
                                    else { lim = t[k + 1].Kind == TokKind.Var ? t[k + 1].Text : t[k + 1].Text; k += 2; }
                                    limits.Push((depth, lim));
                                }
                                i = k - 1;
                                continue;
                            }
                            if (u == "WITH" && next != null && next.Kind == TokKind.LParen) { i = Match(t, i + 1); continue; }
                            if (u == "CLUSTERED" || u == "NONCLUSTERED") continue;
                            if (u == "ON" && next != null && next.Text.Equals("PRIMARY", StringComparison.OrdinalIgnoreCase) && (next.Kind == TokKind.Quoted || i + 2 >= to || t[i + 2].Kind != TokKind.Word)) { i++; continue; }
                            if (u == "CURRENT_TIMESTAMP") { sb.Append(mInDdl ? "CURRENT_TIMESTAMP" : NowSql); break; }
                            if (u == "N" && next != null && next.Kind == TokKind.String) continue;
                            if ((u == "CAST" || u == "CONVERT" || u == "TRY_CONVERT" || u == "TRY_CAST") && next != null && next.Kind == TokKind.LParen)
                            {
                                int m = Match(t, i + 1);
                                var args = SplitTop(t, i + 2, m);
                                if (u.EndsWith("CAST"))
                                {
                                    int asIdx = -1, d2 = 0;
                                    for (int k = i + 2; k < m; k++)
                                    {
                                        if (t[k].Kind == TokKind.LParen) d2++;
                                        if (t[k].Kind == TokKind.RParen) d2--;
                                        if (d2 == 0 && t[k].Is("AS")) asIdx = k;
                                    }
                                    string type = string.Join("", t.GetRange(asIdx + 1, m - asIdx - 1).Select(z => z.Text));
                                    sb.Append("tsql_convert(" + Quote(type) + ", " + Translate(t, i + 2, asIdx) + ")");
                                }
                                else
                                {
                                    string type = string.Join("", args[0].Select(z => z.Text));
                                    int c1 = i + 2 + args[0].Count + 1;
                                    int c2 = args.Count > 2 ? c1 + args[1].Count : m;
                                    sb.Append("tsql_convert(" + Quote(type) + ", " + Translate(t, c1, c2));
                                    if (args.Count > 2) sb.Append(", " + Translate(t, c2 + 1, m));
                                    sb.Append(")");
                                }
                                i = m;
                                break;
                            }
                            if ((u == "DATEADD" || u == "DATEDIFF") && next != null && next.Kind == TokKind.LParen)
                            {
                                int m = Match(t, i + 1);
                                sb.Append(Funcs[u] + "(" + Quote(t[i + 2].Text) + ", " + Translate(t, i + 4, m) + ")");
                                i = m;
                                break;
                            }
                            var (db, name, after) = ReadChain(t, i);
                            if (after > to) after = to;
                            string prevWord = i > from ? t[i - 1].U : null;
                            bool tablePos = prevWord == "INTO" || prevWord == "TABLE" || prevWord == "FROM" || prevWord == "JOIN" || prevWord == "UPDATE" || prevWord == "REFERENCES" || x.Kind == TokKind.Quoted;
                            if (after < to && t[after].Kind == TokKind.LParen && !tablePos)
                            {
                                string fn = name.Contains('.') ? name.Substring(name.LastIndexOf('.') + 1) : name;
                                if (fn.Equals("getdate", StringComparison.OrdinalIgnoreCase) || fn.Equals("sysdatetime", StringComparison.OrdinalIgnoreCase)
                                    || fn.Equals("sysutcdatetime", StringComparison.OrdinalIgnoreCase) || fn.Equals("getutcdate", StringComparison.OrdinalIgnoreCase))
                                {
                                    // Inside a table definition, GETDATE becomes SQLite's
                                    // CURRENT_TIMESTAMP. That value is UTC with whole seconds. A
                                    // SQL Server GETDATE default gives local server time with
                                    // milliseconds.
                                    sb.Append(mInDdl ? "CURRENT_TIMESTAMP" : fn.ToLowerInvariant().Contains("utc") ? NowUtcSql : NowSql);
                                    i = Match(t, after);
                                    break;
                                }
                                sb.Append(Funcs.TryGetValue(fn, out string f) ? f : fn);
                                i = after - 1;
                                continue;
                            }
                            string cat = Catalogs.FirstOrDefault(c => c == name.ToUpperInvariant());
                            if (cat != null)
                                sb.Append("temp.\"" + CatalogTable(db ?? MainDb, cat) + "\"");
                            else
                            {
                                var parts = name.Split('.');
                                if (parts[0].StartsWith("#")) { parts[0] = "h_" + parts[0].Substring(1); db = "temp"; }
                                if (db != null) sb.Append(db == "temp" ? "temp." : Schema(db) + ".");
                                sb.Append(string.Join(".", parts.Select(p => p == "*" ? p : x.Kind == TokKind.Quoted || after > i + 1 ? "\"" + p + "\"" : p)));
                            }
                            i = after - 1;
                            if (aliases.Contains(i)) sb.Append(" as \"" + t[i].Text + "\"");
                            break;
                        }
                }
                sb.Append(' ');
            }
            while (limits.Count > 0) sb.Append(" limit " + limits.Pop().limit);
            return sb.ToString();
        }

        string TranslateDelete(List<Tok> t)
        {
            int i = 1;
            if (t[i].Is("FROM")) i++;
            int fromIdx = FindTop(t, i, "FROM");
            if (fromIdx < 0)
            {
                // delete T where ... / delete from T where ...
                return "delete from " + Translate(t, i, t.Count);
            }
            // delete alias from T alias join ... where ...
            string alias = t[i].Text;
            var (db, name, after) = ReadChain(t, fromIdx + 1);
            string target = Translate(t, fromIdx + 1, after);
            return "delete from " + target + " where rowid in (select " + alias + ".rowid " + Translate(t, fromIdx, t.Count) + ")";
        }

        string TranslateUpdateFrom(List<Tok> t)
        {
            // update A set ... from T A join U B on cond ... where w  ->  update T as A set ... from U B ... where cond and w
            int setIdx = FindTop(t, 1, "SET");
            int fromIdx = FindTop(t, setIdx, "FROM");
            int whereIdx = FindTop(t, fromIdx, "WHERE");
            int end = whereIdx < 0 ? t.Count : whereIdx;
            string alias = t[1].Text;
            var (db, name, after) = ReadChain(t, fromIdx + 1);
            string table = Translate(t, fromIdx + 1, after);
            int k = after;
            string tableAlias = null;
            if (k < end && t[k].Is("AS")) k++;
            if (k < end && (t[k].Kind == TokKind.Word || t[k].Kind == TokKind.Quoted) && !t[k].Is("JOIN") && !t[k].Is("INNER") && !t[k].Is("LEFT")) tableAlias = t[k++].Text;
            string sets = SetList(t, setIdx + 1, fromIdx);
            // the joins become a plain FROM list; their ON conditions move to WHERE
            var fromItems = new List<string>();
            var conds = new List<string>();
            while (k < end)
            {
                while (k < end && (t[k].Is("INNER") || t[k].Is("JOIN") || t[k].Is("CROSS"))) k++;
                int on = FindTop(t, k, "ON");
                int nextJoin = FindTop(t, k, "JOIN", "INNER", "CROSS");
                if (nextJoin < 0 || nextJoin > end) nextJoin = end;
                if (on < 0 || on > nextJoin) on = nextJoin;
                fromItems.Add(Translate(t, k, on));
                if (on < nextJoin) conds.Add("(" + Translate(t, on + 1, nextJoin) + ")");
                k = nextJoin;
            }
            string rest = fromItems.Count > 0 ? " from " + string.Join(", ", fromItems) : "";
            string cond = conds.Count > 0 ? string.Join(" and ", conds) : null;
            string where = whereIdx < 0 ? null : Translate(t, whereIdx + 1, t.Count);
            string w = cond != null && where != null ? "(" + cond + ") and (" + where + ")" : cond ?? where;
            return "update " + table + " as " + (tableAlias ?? alias) + " set " + sets + rest + (w != null ? " where " + w : "");
        }

        /// <summary>a.b.col = expr, ...: SQLite takes the column name alone.</summary>
        string SetList(List<Tok> t, int from, int to)
        {
            var sets = new StringBuilder();
            foreach (var item in SplitTop(t, from, to))
            {
                int eq = item.FindIndex(z => z.IsOp("="));
                if (sets.Length > 0) sets.Append(", ");
                sets.Append("\"" + item[eq - 1].Text + "\" = " + Translate(item, eq + 1, item.Count));
            }
            return sets.ToString();
        }

        string TranslateInsertOutput(List<Tok> t, out string into)
        {
            int outIdx = FindTop(t, 1, "OUTPUT");
            int end = FindTop(t, outIdx, "SELECT", "VALUES", "DEFAULT");
            int intoIdx = FindTop(t, outIdx, "INTO");
            into = null;
            int colsEnd = end;
            if (intoIdx > 0 && intoIdx < end)
            {
                into = Translate(t, intoIdx + 1, end);
                colsEnd = intoIdx;
            }
            var head = t.GetRange(0, outIdx);
            if (t[outIdx + 1].Kind == TokKind.LParen && Match(t, outIdx + 1) == colsEnd - 1) { outIdx++; colsEnd--; }
            var cols = SplitTop(t, outIdx + 1, colsEnd).Select(c => c[c.Count - 1].Text == "*" ? "*" : "\"" + c[c.Count - 1].Text + "\"");
            return TranslateInsertHead(head) + " " + Translate(t, end, t.Count) + " returning " + string.Join(", ", cols);
        }

        /// <summary>insert into T (a.b.col, ...): column names without qualifiers.</summary>
        string TranslateInsertHead(List<Tok> head)
        {
            if (!head[1].Is("INTO")) head = new List<Tok> { head[0], new Tok { Kind = TokKind.Word, Text = "into" } }.Concat(head.Skip(1)).ToList();
            int open = head.FindIndex(z => z.Kind == TokKind.LParen);
            if (open < 0) return Translate(head);
            var cols = SplitTop(head, open + 1, Match(head, open)).Select(c => "\"" + c[c.Count - 1].Text + "\"");
            return Translate(head, 0, open) + " (" + string.Join(", ", cols) + ")";
        }

        string TranslateCreateTable(List<Tok> t)
        {
            int open = t.FindIndex(z => z.Kind == TokKind.LParen);
            int close = Match(t, open);
            var body = t.GetRange(open + 1, close - open - 1);
            // a table constraint written without its comma
            for (int k = 1; k < body.Count; k++)
            {
                if (body[k].Is("CONSTRAINT") && body[k - 1].Kind != TokKind.Comma && k + 3 < body.Count
                    && (body[k + 2].Is("PRIMARY") || body[k + 2].Is("UNIQUE") || body[k + 2].Is("FOREIGN")) && body.Skip(k + 3).Take(3).Any(z => z.Kind == TokKind.LParen))
                    body.Insert(k++, new Tok { Kind = TokKind.Comma, Text = "," });
            }
            var items = SplitTop(body, 0, body.Count);
            string identity = null;
            var outItems = new List<string>();
            var (db, table, _) = ReadChain(t, 2);
            foreach (var item in items)
            {
                int id = item.FindIndex(z => z.Is("IDENTITY"));
                // The seed and increment of IDENTITY(seed, step) are ignored. An int column
                // numbers from 1 by SQLite autoincrement, and a bigint column takes the highest
                // value so far plus 1. SQL Server starts at the seed and steps by the increment,
                // so IDENTITY(1000, 10) gives 1000, 1010 and so on.
                if (id > 0 && (item[1].Is("int") || item[1].Is("integer")))
                {
                    identity = item[0].Text;
                    outItems.Add("\"" + identity + "\" INTEGER PRIMARY KEY AUTOINCREMENT");
                }
                else if (id > 0)
                {
                    // a bigint identity keeps its type; a trigger numbers it from a counter that, like
                    // SQL Server's, never hands out a number twice
                    string col = "\"" + item[0].Text + "\"";
                    outItems.Add(col + " " + item[1].Text);
                    mAfterCreate = "create table if not exists " + Schema(db) + ".__identity (tbl text primary key, last integer); "
                        + "insert or replace into " + Schema(db) + ".__identity values ('" + table + "', 0); "
                        + "create trigger " + Schema(db) + ".\"identity_" + table + "\" after insert on \"" + table + "\" when new." + col + " is null begin "
                        + "update __identity set last = max(last, coalesce((select max(" + col + ") from \"" + table + "\"), 0)) + 1 where tbl = '" + table + "'; "
                        + "update \"" + table + "\" set " + col + " = (select last from __identity where tbl = '" + table + "') where rowid = new.rowid; end";
                }
            }
            foreach (var item in items)
            {
                if (item.Any(z => z.Is("IDENTITY"))) continue;
                if (item[0].Is("INDEX")) continue;
                var it = new List<Tok>(item);
                // nvarchar(max) -> nvarchar
                for (int k = 0; k + 2 < it.Count; k++)
                    if (it[k].Kind == TokKind.LParen && it[k + 1].Is("max") && it[k + 2].Kind == TokKind.RParen) it.RemoveRange(k, 3);
                int pk = it.FindIndex(z => z.Is("PRIMARY"));
                bool tableConstraint = it[0].Is("CONSTRAINT") || it[0].Is("PRIMARY") || it[0].Is("UNIQUE");
                if (identity != null && pk >= 0 && tableConstraint)
                {
                    var pcols = it.Where(z => z.Kind == TokKind.Word || z.Kind == TokKind.Quoted).Select(z => z.Text).ToList();
                    if (pcols.Count(c => !new[] { "CONSTRAINT", "PRIMARY", "KEY", "CLUSTERED", "NONCLUSTERED", "ASC", "DESC" }.Contains(c.ToUpperInvariant())) <= 2
                        && pcols.Contains(identity)) continue;
                    it[pk] = new Tok { Kind = TokKind.Word, Text = "UNIQUE" };
                    it.RemoveAt(pk + 1);
                }
                mInDdl = true;
                outItems.Add(Translate(it));
                mInDdl = false;
            }
            // text written into a datetime column is converted as SQL Server converts it
            var dates = items.Where(item => item.Count > 1 && ClrType(item[1].Text) == typeof(DateTime)).Select(item => "\"" + item[0].Text + "\"").ToList();
            if (dates.Count > 0)
            {
                string set = " begin update \"" + table + "\" set " + string.Join(", ", dates.Select(c => c + " = tsql_convert('datetime', " + c + ")")) + " where rowid = new.rowid; end";
                mAfterCreate = (mAfterCreate == null ? "" : mAfterCreate + "; ") + "create trigger " + Schema(db) + ".\"datetime_" + table + "\" after insert on \"" + table + "\"" + set
                    + "; create trigger " + Schema(db) + ".\"datetime_" + table + "_u\" after update of " + string.Join(", ", dates) + " on \"" + table + "\"" + set;
            }
            return Translate(t, 0, open) + " (" + string.Join(", ", outItems) + ")";
        }

        string TranslateIndex(List<Tok> t)
        {
            if (t[0].Is("DROP"))
            {
                int onIdx = FindTop(t, 2, "ON");
                var (db, _, _) = onIdx > 0 ? ReadChain(t, onIdx + 1) : (null, null, 0);
                var (_, ix, _) = ReadChain(t, 2);
                // An index that does not exist is dropped silently because of "if exists". SQL
                // Server raises an error when DROP INDEX names a missing index.
                return "drop index if exists " + Schema(db) + ".\"" + ix + "\"";
            }
            int idx = FindTop(t, 1, "INDEX");
            int on = FindTop(t, idx, "ON");
            var (tdb, table, after) = ReadChain(t, on + 1);
            var (_, name, _) = ReadChain(t, idx + 1);
            bool unique = t.Take(idx).Any(z => z.Is("UNIQUE"));
            int open = after;
            int close = Match(t, open);
            return "create " + (unique ? "unique " : "") + "index " + Schema(tdb) + ".\"" + name + "\" on \"" + table + "\" " + Translate(t, open, close + 1);
        }
    }
}
