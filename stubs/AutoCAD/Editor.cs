// AutoCAD stand-in: Autodesk.AutoCAD.EditorInput. Prompts are asked and answered on the console:
// a point as x,y[,z], a number, a string, a keyword; a selection as ALL or entity handles; an empty line cancels.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { None = 5000, Modeless = 5027, Other = 5028, OK = 5100, Keyword = -5005, Cancel = -5002, Error = -5001 }

    public class PromptOptions
    {
        public PromptOptions(string message) { Message = message; }
        public string Message { get; set; }
        public bool AllowNone { get; set; }
        public bool AppendKeywordsToMessage { get; set; } = true;
        public KeywordCollection Keywords { get; } = new KeywordCollection();
    }

    public class Keyword { public string GlobalName { get; set; } public string LocalName { get; set; } public string DisplayName { get; set; } }

    public class KeywordCollection : IEnumerable<Keyword>
    {
        readonly List<Keyword> items = new List<Keyword>();
        public void Add(string globalName) => Add(globalName, globalName, globalName);
        public void Add(string globalName, string localName) => Add(globalName, localName, localName);
        public void Add(string globalName, string localName, string displayName) => items.Add(new Keyword { GlobalName = globalName, LocalName = localName, DisplayName = displayName });
        public string Default { get; set; }
        public int Count => items.Count;
        public IEnumerator<Keyword> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message) : base(message) { }
        public bool UseBasePoint { get; set; }
        public Point3d BasePoint { get; set; }
    }
    public class PromptNumericalOptions : PromptOptions
    {
        public PromptNumericalOptions(string message) : base(message) { }
        public bool AllowZero { get; set; } = true;
        public bool AllowNegative { get; set; } = true;
        public bool AllowArbitraryInput { get; set; }
        public bool UseDefaultValue { get; set; }
    }
    public class PromptDoubleOptions : PromptNumericalOptions { public PromptDoubleOptions(string message) : base(message) { } public double DefaultValue { get; set; } }
    public class PromptIntegerOptions : PromptNumericalOptions { public PromptIntegerOptions(string message) : base(message) { } public int DefaultValue { get; set; } }
    public class PromptStringOptions : PromptOptions { public PromptStringOptions(string message) : base(message) { } public bool AllowSpaces { get; set; } public string DefaultValue { get; set; } }
    public class PromptKeywordOptions : PromptOptions { public PromptKeywordOptions(string message) : base(message) { } public bool AllowArbitraryInput { get; set; } }
    /// <summary>
    /// SetRejectMessage and AddAllowedClass do nothing in this stub, so GetEntity returns a handle
    /// of any entity type. In AutoCAD, AddAllowedClass limits which entity classes a pick may
    /// return, and SetRejectMessage sets the text shown when a pick is rejected.
    /// </summary>
    public class PromptEntityOptions : PromptOptions { public PromptEntityOptions(string message) : base(message) { } public void SetRejectMessage(string m) { } public void AddAllowedClass(Type t, bool exact) { } }
    public class PromptSelectionOptions { public string MessageForAdding { get; set; } public bool SingleOnly { get; set; } }

    public class PromptResult
    {
        public PromptStatus Status { get; internal set; }
        public string StringResult { get; internal set; } = "";
    }
    public class PromptPointResult : PromptResult { public Point3d Value { get; internal set; } }
    public class PromptDoubleResult : PromptResult { public double Value { get; internal set; } }
    public class PromptIntegerResult : PromptResult { public int Value { get; internal set; } }
    public class PromptEntityResult : PromptResult { public ObjectId ObjectId { get; internal set; } public Point3d PickedPoint { get; internal set; } }
    public class PromptSelectionResult { public PromptStatus Status { get; internal set; } public SelectionSet Value { get; internal set; } }

    public class SelectedObject
    {
        public ObjectId ObjectId { get; }
        internal SelectedObject(ObjectId id) { ObjectId = id; }
    }

    public class SelectionSet : IEnumerable
    {
        internal readonly List<SelectedObject> Items;
        internal SelectionSet(IEnumerable<ObjectId> ids) { Items = ids.Select(i => new SelectedObject(i)).ToList(); }
        public int Count => Items.Count;
        public SelectedObject this[int i] => Items[i];
        public ObjectId[] GetObjectIds() => Items.Select(i => i.ObjectId).ToArray();
        public IEnumerator<SelectedObject> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();
    }

    public class SelectionFilter
    {
        internal readonly TypedValue[] Values;
        public SelectionFilter(TypedValue[] values) { Values = values; }
        public TypedValue[] GetFilter() => Values;

        /// <summary>
        /// Only * and ? act as wildcards here, with commas separating alternatives and case
        /// ignored. AutoCAD's wildcard matching also knows #, @, ., ~, bracketed character sets and
        /// the backquote escape, which this stub matches literally.
        /// </summary>
        static bool Like(string value, string patterns) =>
            patterns.Split(',').Any(p => Regex.IsMatch(value ?? "", "^" + Regex.Escape(p.Trim()).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase));

        /// <summary>Evaluates the filter on an entity: DXF names, layers, block names and XData applications, with the &lt;or/&lt;and/&lt;not operators.</summary>
        internal bool Matches(Entity e)
        {
            int i = 0;
            return Group(e, ref i, "and", null);
        }

        bool Group(Entity e, ref int i, string op, string end)
        {
            var results = new List<bool>();
            while (i < Values.Length)
            {
                var v = Values[i++];
                if (v.TypeCode == (int)DxfCode.Operator)
                {
                    string s = Convert.ToString(v.Value).Trim().ToLowerInvariant();
                    if (s.StartsWith("<")) results.Add(Group(e, ref i, s.Substring(1), s.Substring(1) + ">"));
                    else if (s == end) break;
                    continue;
                }
                results.Add(Test(e, v));
            }
            switch (op)
            {
                case "or": return results.Any(r => r);
                case "not": return !results.All(r => r);
                case "xor": return results.Count(r => r) == 1;
                default: return results.All(r => r);
            }
        }

        static bool Test(Entity e, TypedValue v)
        {
            switch (v.TypeCode)
            {
                case (int)DxfCode.Start: return Like(RXObject.GetClass(e.GetType()).DxfName, Convert.ToString(v.Value));
                case (int)DxfCode.LayerName: return Like(e.Layer, Convert.ToString(v.Value));
                case (int)DxfCode.BlockName: return e is BlockReference b && Like(b.Name, Convert.ToString(v.Value));
                case (int)DxfCode.ExtendedDataRegAppName: return e.XDataByApp.Any(k => Like(k.Key, Convert.ToString(v.Value)));
                // Any group code other than these four counts as a match here, so a filter item on
                // color, linetype or another property passes every entity, unlike AutoCAD, which
                // filters on those codes.
                default: return true;
            }
        }
    }

    public class Editor
    {
        readonly Document doc;
        internal Editor(Document doc) { this.doc = doc; }
        public Document Document => doc;

        public void WriteMessage(string message) => Console.Write(message.Replace("\n", Environment.NewLine));
        public void WriteMessage(string format, params object[] args) => WriteMessage(args == null || args.Length == 0 ? format : string.Format(format, args));

        /// <summary>Asks on the console; null when the answer is empty or input has ended.</summary>
        static string Ask(string message, KeywordCollection kw = null)
        {
            string m = (message ?? "").TrimStart('\n');
            // Keywords are appended whenever any exist, ignoring AppendKeywordsToMessage. In
            // AutoCAD, setting that option to false leaves them out of the prompt.
            if (kw != null && kw.Count > 0) m += " [" + string.Join("/", kw.Select(k => k.DisplayName)) + "]";
            Console.Write(Environment.NewLine + m + (m.EndsWith(" ") ? "" : " "));
            string line = Console.ReadLine();
            if (line != null) Console.WriteLine(line);
            return string.IsNullOrWhiteSpace(line) ? null : line.Trim();
        }

        static bool TryNumber(string s, out double d) => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d);

        static string MatchKeyword(KeywordCollection kw, string s) =>
            kw.FirstOrDefault(k => string.Equals(k.GlobalName, s, StringComparison.OrdinalIgnoreCase) || string.Equals(k.LocalName, s, StringComparison.OrdinalIgnoreCase))?.GlobalName
            ?? kw.FirstOrDefault(k => k.LocalName.StartsWith(s, StringComparison.OrdinalIgnoreCase))?.GlobalName;

        public PromptPointResult GetPoint(string message) => GetPoint(new PromptPointOptions(message));
        public PromptPointResult GetPoint(PromptPointOptions o)
        {
            while (true)
            {
                string s = Ask(o.Message, o.Keywords);
                if (s == null) return new PromptPointResult { Status = o.AllowNone ? PromptStatus.None : PromptStatus.Cancel };
                string k = o.Keywords.Count > 0 ? MatchKeyword(o.Keywords, s) : null;
                if (k != null) return new PromptPointResult { Status = PromptStatus.Keyword, StringResult = k };
                var parts = s.Split(',');
                var nums = new double[parts.Length];
                if (parts.Length >= 2 && parts.Length <= 3 && parts.Select((p, i) => TryNumber(p.Trim(), out nums[i])).All(b => b))
                    return new PromptPointResult { Status = PromptStatus.OK, Value = new Point3d(nums[0], nums[1], parts.Length > 2 ? nums[2] : 0) };
                WriteMessage("\nPunto no válido: escriba x,y[,z].");
            }
        }

        public PromptDoubleResult GetDouble(string message) => GetDouble(new PromptDoubleOptions(message));
        public PromptDoubleResult GetDouble(PromptDoubleOptions o)
        {
            while (true)
            {
                string s = Ask(o.Message, o.Keywords);
                if (s == null) return o.UseDefaultValue ? new PromptDoubleResult { Status = PromptStatus.OK, Value = o.DefaultValue } : new PromptDoubleResult { Status = o.AllowNone ? PromptStatus.None : PromptStatus.Cancel };
                string k = o.Keywords.Count > 0 ? MatchKeyword(o.Keywords, s) : null;
                if (k != null) return new PromptDoubleResult { Status = PromptStatus.Keyword, StringResult = k };
                if (TryNumber(s, out double d))
                {
                    if (!o.AllowZero && d == 0) { WriteMessage("\nEl valor debe ser distinto de cero."); continue; }
                    if (!o.AllowNegative && d < 0) { WriteMessage("\nEl valor debe ser positivo."); continue; }
                    return new PromptDoubleResult { Status = PromptStatus.OK, Value = d };
                }
                if (o.AllowArbitraryInput) return new PromptDoubleResult { Status = PromptStatus.Keyword, StringResult = s };
                WriteMessage("\nSe requiere un número.");
            }
        }

        /// <summary>
        /// This stub ignores keywords, AllowNone, AllowZero, AllowNegative and default values, and
        /// an empty answer always cancels. AutoCAD's GetInteger honours these options.
        /// </summary>
        public PromptIntegerResult GetInteger(PromptIntegerOptions o)
        {
            while (true)
            {
                string s = Ask(o.Message);
                if (s == null) return new PromptIntegerResult { Status = PromptStatus.Cancel };
                if (int.TryParse(s, out int n)) return new PromptIntegerResult { Status = PromptStatus.OK, Value = n };
                WriteMessage("\nSe requiere un número entero.");
            }
        }

        public PromptResult GetString(string message) => GetString(new PromptStringOptions(message));
        public PromptResult GetString(PromptStringOptions o)
        {
            string s = Ask(o.Message);
            // An empty answer cancels here and DefaultValue is never used, whereas AutoCAD's
            // GetString returns OK with an empty string when Enter is pressed.
            if (s == null) return new PromptResult { Status = PromptStatus.Cancel };
            if (!o.AllowSpaces && s.Contains(" ")) s = s.Substring(0, s.IndexOf(' '));
            return new PromptResult { Status = PromptStatus.OK, StringResult = s };
        }

        public PromptResult GetKeywords(PromptKeywordOptions o)
        {
            while (true)
            {
                string s = Ask(o.Message, o.Keywords);
                if (s == null)
                    return o.Keywords.Default != null ? new PromptResult { Status = PromptStatus.OK, StringResult = o.Keywords.Default } : new PromptResult { Status = PromptStatus.Cancel };
                string k = MatchKeyword(o.Keywords, s);
                if (k != null) return new PromptResult { Status = PromptStatus.OK, StringResult = k };
                if (o.AllowArbitraryInput) return new PromptResult { Status = PromptStatus.OK, StringResult = s };
                WriteMessage("\nOpción no válida.");
            }
        }

        public PromptEntityResult GetEntity(string message) => GetEntity(new PromptEntityOptions(message));
        public PromptEntityResult GetEntity(PromptEntityOptions o)
        {
            string s = Ask(o.Message);
            if (s == null) return new PromptEntityResult { Status = PromptStatus.Cancel };
            var id = FindHandle(s);
            // PickedPoint is never set, so it stays at the origin. In AutoCAD it holds the point
            // where the entity was picked.
            return id.IsNull ? new PromptEntityResult { Status = PromptStatus.Error } : new PromptEntityResult { Status = PromptStatus.OK, ObjectId = id };
        }

        ObjectId FindHandle(string s)
        {
            if (long.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long h) && doc.Database.TryGetObjectId(new Handle(h), out var id) && id.Obj is Entity) return id;
            return ObjectId.Null;
        }

        public PromptSelectionResult GetSelection() => GetSelection(null, null);
        public PromptSelectionResult GetSelection(SelectionFilter filter) => GetSelection(null, filter);
        public PromptSelectionResult GetSelection(PromptSelectionOptions options) => GetSelection(options, null);
        public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
        {
            // The answer is read once and SingleOnly is ignored. AutoCAD's selection prompt keeps
            // collecting objects until Enter, or stops after one pick when SingleOnly is set.
            string s = Ask(options?.MessageForAdding ?? "Designe objetos (ALL o identificadores):");
            if (s == null) return new PromptSelectionResult { Status = PromptStatus.Cancel };
            var model = doc.Database.ModelSpaceRecord;
            IEnumerable<ObjectId> ids = s.Equals("ALL", StringComparison.OrdinalIgnoreCase) || s.Equals("TODO", StringComparison.OrdinalIgnoreCase)
                ? model.Cast<ObjectId>()
                : s.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(FindHandle).Where(i => !i.IsNull);
            var list = ids.Where(i => filter == null || filter.Matches((Entity)i.Obj)).Distinct().ToList();
            WriteMessage("\n" + list.Count + " encontrado(s)");
            return list.Count == 0 ? new PromptSelectionResult { Status = PromptStatus.Error } : new PromptSelectionResult { Status = PromptStatus.OK, Value = new SelectionSet(list) };
        }

        public PromptSelectionResult SelectAll() => SelectAll(null);
        public PromptSelectionResult SelectAll(SelectionFilter filter)
        {
            var list = doc.Database.ModelSpaceRecord.Cast<ObjectId>().Where(i => filter == null || filter.Matches((Entity)i.Obj)).ToList();
            return list.Count == 0 ? new PromptSelectionResult { Status = PromptStatus.Error } : new PromptSelectionResult { Status = PromptStatus.OK, Value = new SelectionSet(list) };
        }

        /// <summary>
        /// The result is always Error here. AutoCAD returns the pickfirst set, the objects selected
        /// before the command ran, with OK when there are any.
        /// </summary>
        public PromptSelectionResult SelectImplied() => new PromptSelectionResult { Status = PromptStatus.Error };
        /// <summary>
        /// Regen and UpdateScreen do nothing here, while in AutoCAD they regenerate the drawing and
        /// refresh the display.
        /// </summary>
        public void Regen() { }
        public void UpdateScreen() { }
    }
}
