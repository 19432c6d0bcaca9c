// Stand-in for System.Data.OleDb with the Microsoft.ACE.OLEDB.12.0 Excel provider, compiled into
// the plug-in off Windows, where Mono's System.Data.OleDb throws NotImplementedException. Only the
// members UTILS/ClassOLEDB.cs calls (plus command parameters for new code) are here.
// Open reads the workbook named by "Data Source" (.xlsx/.xlsm) with ClosedXML into an in-memory
// SQLite database: one table per sheet, named "Sheet$" as the provider names it, columns from row 1
// (HDR=YES), column types guessed as ACE does. The Jet SQL the plug-in sends is translated where
// SQLite differs. Sheets made by CREATE TABLE and rows added by INSERT are written back on Close.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    /// <summary>
    /// Commands and adapters pass their SQL and parameters to the connection. CREATE TABLE and
    /// INSERT go through NonQuery, and SELECT goes through Query. Both run against the one
    /// in-memory SQLite database that Open loads. Meanwhile _sheets keeps each sheet's columns,
    /// types and dirty flag until Close writes the changed sheets back. Open must come before any
    /// command, and the file is written only by Close.
    /// </summary>
    public static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
    }

    public sealed class OleDbConnection : IDisposable
    {
        // ACE's default TypeGuessRows: the first 8 values of a column decide its type; cells of the
        // other type come back as NULL.
        const int TypeGuessRows = 8;
        const RegexOptions Opt = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        const string Literal = @"('(?:[^']|'')*')";

        sealed class Sheet
        {
            public IXLWorksheet Ws;
            public int FirstCol = 1, NextRow = 2;
            public long Loaded;
            public bool Dirty;
            public List<string> Cols = new List<string>();
            public List<bool> Numeric = new List<bool>();
        }

        readonly string _connectionString;
        readonly Dictionary<string, Sheet> _sheets = new Dictionary<string, Sheet>(StringComparer.OrdinalIgnoreCase);
        string _path;
        XLWorkbook _book;
        SqliteConnection _db;

        public OleDbConnection(string connectionString) { _connectionString = connectionString; }

        internal bool IsOpen => _db != null;

        public void Open()
        {
            if (IsOpen) throw new InvalidOperationException("La conexión ya está abierta.");
            if (string.IsNullOrWhiteSpace(_connectionString)) throw new InvalidOperationException("La propiedad ConnectionString no se ha inicializado.");
            var csb = new DbConnectionStringBuilder { ConnectionString = _connectionString };
            // The Provider keyword is never read, so any connection string is taken as an Excel
            // workbook, while the real OleDbConnection loads whichever provider the string names.
            _path = csb.TryGetValue("Data Source", out object ds) ? ds.ToString() : "";
            string ext = Path.GetExtension(_path).ToLowerInvariant();
            if (ext == ".xls") throw new NotSupportedException("El formato Excel 97-2003 (.xls) no se puede abrir en este sistema; guarde el libro como .xlsx: " + _path);
            if (ext != ".xlsx" && ext != ".xlsm") throw new NotSupportedException("No se reconoce el formato del archivo: " + _path);
            if (File.Exists(_path)) {
                _book = new XLWorkbook(new MemoryStream(File.ReadAllBytes(_path))); // ClosedXML keeps the stream for SaveAs
            } else if (Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(_path)))) {
                _book = new XLWorkbook(); // the provider creates the file with the first CREATE TABLE
            } else throw new DirectoryNotFoundException("No se encuentra la ruta: " + _path);
            _db = new SqliteConnection("Data Source=:memory:");
            _db.Open();
            try { foreach (IXLWorksheet ws in _book.Worksheets) LoadSheet(ws); }
            catch { Discard(); throw; }
        }

        public void Close()
        {
            if (!IsOpen) return;
            try { if (_sheets.Values.Any(s => s.Dirty)) Save(); }
            finally { Discard(); }
        }

        public void Dispose() => Close();

        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            if (!IsOpen) throw new InvalidOperationException("La conexión no está abierta.");
            if (schema != OleDbSchemaGuid.Tables) throw new NotSupportedException("Esquema no soportado: " + schema);
            var table = new DataTable("Tables");
            // Only TABLE_NAME is filled and the restrictions argument is ignored; the real
            // provider's tables schema also has TABLE_CATALOG, TABLE_SCHEMA, TABLE_TYPE and other
            // columns, and filters its rows by the restrictions.
            table.Columns.Add("TABLE_NAME", typeof(string));
            // Names with spaces or symbols are quoted by the provider: 'Hoja 1$'.
            foreach (string name in _sheets.Keys.OrderBy(k => k, StringComparer.OrdinalIgnoreCase))
                table.Rows.Add(Regex.IsMatch(name, @"^\w+\$$") ? name : "'" + name + "'");
            return table;
        }

        void Discard()
        {
            _db?.Dispose(); _db = null;
            _book?.Dispose(); _book = null;
            _sheets.Clear();
        }

        #region Workbook <-> SQLite
        void LoadSheet(IXLWorksheet ws)
        {
            var sh = new Sheet { Ws = ws };
            IXLRange used = ws.RangeUsed();
            var rows = new List<object[]>();
            if (used == null) { sh.Cols.Add("F1"); sh.Numeric.Add(false); }
            else {
                int n = used.ColumnCount();
                sh.FirstCol = used.FirstColumn().ColumnNumber();
                sh.NextRow = used.LastRow().RowNumber() + 1;
                for (int c = 1; c <= n; c++) {
                    string name = used.Cell(1, c).GetString().Trim();
                    sh.Cols.Add(name == "" || sh.Cols.Contains(name, StringComparer.OrdinalIgnoreCase) ? "F" + c : name);
                }
                foreach (IXLRangeRow row in used.Rows().Skip(1))
                    rows.Add(Enumerable.Range(1, n).Select(c => Read(row.Cell(c))).ToArray());
                for (int c = 0; c < n; c++) {
                    var guess = rows.Select(r => r[c]).Where(v => v != null).Take(TypeGuessRows).ToList();
                    sh.Numeric.Add(guess.Count(v => v is double) * 2 > guess.Count);
                }
            }
            CreateTable(ws.Name + "$", sh);
            using (SqliteTransaction tr = _db.BeginTransaction())
            using (var cmd = new SqliteCommand("INSERT INTO " + Quote(ws.Name + "$") + " VALUES (" + string.Join(",", sh.Cols.Select(c => "?")) + ")", _db, tr)) {
                var ps = sh.Cols.Select(c => { var p = new SqliteParameter(); cmd.Parameters.Add(p); return p; }).ToList();
                foreach (object[] r in rows) {
                    for (int c = 0; c < ps.Count; c++)
                        ps[c].Value = r[c] != null && (r[c] is double) == sh.Numeric[c] ? r[c] : DBNull.Value;
                    cmd.ExecuteNonQuery();
                }
                tr.Commit();
            }
            sh.Loaded = rows.Count;
        }

        // A cell as the provider sees it: double for numbers, string for anything else, null if empty.
        static object Read(IXLCell cell)
        {
            object v;
            try { v = cell.Value; } catch { v = cell.CachedValue; }
            if (v is double || v is int || v is long || v is decimal || v is float) return Convert.ToDouble(v);
            string s = v is string str ? str : v == null ? "" : cell.GetFormattedString();
            return s == "" ? null : s;
        }

        // Numeric columns accept numbers only (text that converts is converted, as REAL affinity
        // does); anything else fails as the provider's type mismatch. Text compares without case, as Jet does.
        void CreateTable(string name, Sheet sh)
        {
            string cols = string.Join(", ", sh.Cols.Select((c, i) => Quote(c) + (sh.Numeric[i]
                ? " DOUBLE CHECK (typeof(" + Quote(c) + ") IN ('real','integer','null'))"
                : " TEXT COLLATE NOCASE")));
            Run("CREATE TABLE " + Quote(name) + " (" + cols + ")", null).ExecuteNonQuery();
            _sheets[name] = sh;
        }

        void Save()
        {
            foreach (KeyValuePair<string, Sheet> pair in _sheets.Where(p => p.Value.Dirty)) {
                Sheet sh = pair.Value;
                using (SqliteCommand cmd = Run("SELECT * FROM " + Quote(pair.Key) + " WHERE rowid > " + sh.Loaded + " ORDER BY rowid", null))
                using (SqliteDataReader r = cmd.ExecuteReader())
                    while (r.Read()) {
                        for (int i = 0; i < r.FieldCount; i++) {
                            object v = r.GetValue(i);
                            IXLCell cell = sh.Ws.Cell(sh.NextRow, sh.FirstCol + i);
                            if (v is double d) cell.SetValue(d);
                            else if (v is string s && s != "") cell.SetValue(s);
                        }
                        sh.NextRow++;
                    }
            }
            _book.SaveAs(_path);
        }
        #endregion

        #region SQL
        internal int NonQuery(string sql, IList<OleDbParameter> ps)
        {
            Match m = Regex.Match(sql, @"^\s*create\s+table\s+(\[[^\]]+\]|[^\s(]+)\s*\((.*)\)\s*;?\s*$", Opt);
            if (m.Success) { CreateSheet(Unbracket(m.Groups[1].Value).TrimEnd('$'), m.Groups[2].Value); return 0; }
            m = Regex.Match(sql, @"^\s*insert\s+into\s+(\[[^\]]+\]|[^\s(]+)(.*)$", Opt);
            // UPDATE, like every statement other than CREATE TABLE and INSERT, is refused here,
            // whereas the real Excel provider also runs UPDATE.
            if (!m.Success) throw new NotSupportedException("Instrucción no soportada en un libro Excel: " + sql);
            string name = Unbracket(m.Groups[1].Value);
            if (!name.EndsWith("$")) name += "$";
            if (!_sheets.TryGetValue(name, out Sheet sh)) throw NotFound(name);
            int n = Execute(() => Run("INSERT INTO " + Quote(name) + " " + Translate(m.Groups[2].Value), ps).ExecuteNonQuery());
            sh.Dirty = true;
            return n;
        }

        void CreateSheet(string name, string defs)
        {
            if (_sheets.ContainsKey(name + "$")) throw new InvalidOperationException("La tabla '" + name + "' ya existe.");
            var sh = new Sheet { Dirty = true };
            foreach (string def in defs.Split(',')) {
                Match d = Regex.Match(def.Trim(), @"^(\[[^\]]+\]|\S+)\s*(\S*)");
                sh.Cols.Add(Unbracket(d.Groups[1].Value));
                sh.Numeric.Add(Regex.IsMatch(d.Groups[2].Value, @"^(number|numeric|integer|int|long|short|smallint|byte|single|double|float|real|currency|money|decimal)", Opt));
            }
            sh.Ws = _book.AddWorksheet(name);
            try { Execute(() => { CreateTable(name + "$", sh); return 0; }); }
            catch { sh.Ws.Delete(); throw; }
            for (int i = 0; i < sh.Cols.Count; i++) sh.Ws.Cell(1, i + 1).SetValue(sh.Cols[i]);
        }

        internal DataTable Query(string sql, IList<OleDbParameter> ps)
        {
            var rows = new List<object[]>();
            var names = new List<string>();
            var decl = new List<string>();
            Execute(() => {
                using (SqliteCommand cmd = Run(Translate(sql), ps))
                using (SqliteDataReader r = cmd.ExecuteReader()) {
                    for (int i = 0; i < r.FieldCount; i++) { names.Add(r.GetName(i)); decl.Add(r.GetDataTypeName(i) ?? ""); }
                    while (r.Read()) {
                        var v = new object[r.FieldCount];
                        r.GetValues(v);
                        rows.Add(v);
                    }
                }
                return 0;
            });
            // Column type from the values (an expression has no declared type): text if any value is
            // text, Double if any is real, Int32 for counts; an all-NULL column keeps its declared type.
            var table = new DataTable();
            for (int i = 0; i < names.Count; i++) {
                var vals = rows.Select(r => r[i]).Where(v => !(v is DBNull)).ToList();
                Type t = vals.Any(v => v is string) ? typeof(string)
                       : vals.Any(v => v is double) || decl[i].ToUpperInvariant().Contains("DOUB") ? typeof(double)
                       : vals.Count > 0 && vals.All(v => v is long l && l >= int.MinValue && l <= int.MaxValue) ? typeof(int)
                       : vals.Count > 0 ? typeof(double) : typeof(string);
                string name = names[i];
                for (int k = 1; table.Columns.Contains(name); k++) name = names[i] + k;
                table.Columns.Add(name, t);
            }
            table.BeginLoadData();
            foreach (object[] r in rows)
                table.Rows.Add(r.Select((v, i) => v is DBNull ? v : Convert.ChangeType(v, table.Columns[i].DataType, CultureInfo.InvariantCulture)).ToArray());
            table.EndLoadData();
            return table;
        }

        // Jet forms SQLite lacks. Brackets ([Sheet$]) and parenthesised joins SQLite takes as written.
        internal static string Translate(string sql)
        {
            string[] parts = Regex.Split(sql, Literal);
            for (int i = 0; i < parts.Length; i += 2) {
                parts[i] = Regex.Replace(parts[i], @"\bUCASE\s*\(", "UPPER(", Opt);
                parts[i] = Regex.Replace(parts[i], @"\bLCASE\s*\(", "LOWER(", Opt);
            }
            sql = string.Concat(parts);
            Match top = Regex.Match(sql, @"^\s*SELECT\s+(DISTINCT\s+)?TOP\s+(\d+)\s", Opt);
            if (top.Success)
                sql = "SELECT " + top.Groups[1].Value + sql.Substring(top.Length).Trim().TrimEnd(';') + " LIMIT " + top.Groups[2].Value;
            return sql;
        }

        // OLE DB binds by position ('?'); named markers (@p) bind by name.
        SqliteCommand Run(string sql, IList<OleDbParameter> ps)
        {
            var cmd = new SqliteCommand(sql, _db);
            bool positional = Regex.Split(sql, Literal).Where((p, i) => i % 2 == 0).Any(p => p.Contains("?"));
            foreach (OleDbParameter p in ps ?? new OleDbParameter[0]) {
                var sp = new SqliteParameter { Value = p.Value ?? DBNull.Value };
                // Named markers are bound by name here, whereas the real OleDbCommand ignores
                // parameter names and binds only by position to '?' markers.
                if (!positional) sp.ParameterName = "@:$".IndexOf(p.ParameterName[0]) >= 0 ? p.ParameterName : "@" + p.ParameterName;
                cmd.Parameters.Add(sp);
            }
            return cmd;
        }

        static int Execute(Func<int> action)
        {
            try { return action(); }
            catch (SqliteException e) {
                Match t = Regex.Match(e.Message, @"no such table: (\S+)");
                if (t.Success) throw NotFound(t.Groups[1].Value);
                if (e.Message.Contains("CHECK constraint failed")) throw new InvalidOperationException("No coinciden los tipos de datos en la expresión de criterios.", e);
                throw new InvalidOperationException("Error en la consulta al libro Excel: " + e.Message.Replace("SQLite error", "").Trim(), e);
            }
        }

        static Exception NotFound(string name) =>
            new InvalidOperationException("El motor de base de datos no encontró el objeto '" + name + "'. Asegúrese de que el objeto existe y de que escribe su nombre correctamente.");

        static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
        static string Unbracket(string name) => name.StartsWith("[") ? name.Substring(1, name.Length - 2) : name;
        #endregion
    }

    public sealed class OleDbParameter
    {
        /// <summary>
        /// Only name and value are kept; the real OleDbParameter also has OleDbType, Size,
        /// Direction and more, which change how a value is bound.
        /// </summary>
        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public sealed class OleDbParameterCollection : Collection<OleDbParameter>
    {
        public OleDbParameter AddWithValue(string parameterName, object value)
        {
            var p = new OleDbParameter { ParameterName = parameterName, Value = value };
            Add(p);
            return p;
        }
    }

    public sealed class OleDbCommand : IDisposable
    {
        public OleDbConnection Connection { get; set; }
        public string CommandText { get; set; }
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        /// <summary>
        /// Only ExecuteNonQuery is offered, while the real OleDbCommand also has ExecuteReader and
        /// ExecuteScalar, so reads here go through OleDbDataAdapter.Fill.
        /// </summary>
        public int ExecuteNonQuery()
        {
            if (Connection == null || !Connection.IsOpen)
                throw new InvalidOperationException("ExecuteNonQuery requiere una conexión abierta y disponible.");
            return Connection.NonQuery(CommandText, Parameters);
        }

        public void Dispose() { }
    }

    public sealed class OleDbDataAdapter
    {
        readonly string _sql;
        readonly OleDbConnection _connection;
        readonly OleDbParameterCollection _parameters;

        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            _sql = selectCommandText;
            _connection = selectConnection;
        }

        public OleDbDataAdapter(OleDbCommand selectCommand) : this(selectCommand.CommandText, selectCommand.Connection)
        {
            _parameters = selectCommand.Parameters;
        }

        // As DbDataAdapter: a closed connection is opened for the fill and closed again; the result
        // goes into a table named "Table".
        public int Fill(DataSet dataSet)
        {
            if (_connection == null) throw new InvalidOperationException("Fill: la propiedad SelectCommand.Connection no se ha inicializado.");
            bool open = _connection.IsOpen;
            if (!open) _connection.Open();
            try {
                DataTable table = _connection.Query(_sql, _parameters);
                table.TableName = "Table";
                dataSet.Tables.Add(table);
                return table.Rows.Count;
            } finally { if (!open) _connection.Close(); }
        }
    }
}
