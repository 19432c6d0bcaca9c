// AutoCAD stand-in: Autodesk.AutoCAD.DatabaseServices core (ObjectId, DBObject, Database, Transaction,
// symbol tables, dictionaries, XData) over an in-memory drawing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead = 0, ForWrite = 1, ForNotify = 2 }

    public struct Handle
    {
        public long Value { get; }
        public Handle(long value) { Value = value; }
        public override string ToString() => Value.ToString("X");
    }

    public struct ObjectId : IEquatable<ObjectId>
    {
        internal readonly DBObject Obj;
        internal ObjectId(DBObject obj) { Obj = obj; }
        public static ObjectId Null => default(ObjectId);
        public bool IsNull => Obj == null;
        public bool IsValid => Obj != null && !Obj.IsErased;
        public bool IsErased => Obj != null && Obj.IsErased;
        public Handle Handle => Obj == null ? default(Handle) : Obj.Handle;
        public Database Database => Obj?.Database;
        public RXClass ObjectClass => RXObject.GetClass(Obj.GetType());
        public DBObject GetObject(OpenMode mode) => GetObject(mode, true);
        /// <summary>
        /// With no open transaction this stub returns the object itself, and erased objects always
        /// open; AutoCAD's ObjectId.GetObject needs a top transaction and throws without one.
        /// </summary>
        public DBObject GetObject(OpenMode mode, bool openErased) => Obj?.Db?.TransactionManager.TopTransaction?.GetObject(this, mode, true) ?? Obj;
        public bool Equals(ObjectId o) => ReferenceEquals(Obj, o.Obj);
        public override bool Equals(object o) => o is ObjectId id && Equals(id);
        public override int GetHashCode() => Obj == null ? 0 : Obj.GetHashCode();
        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);
        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
        public override string ToString() => "(" + Handle.Value + ")";
    }

    public class ObjectIdCollection : List<ObjectId>
    {
        public ObjectIdCollection() { }
        public ObjectIdCollection(ObjectId[] ids) : base(ids) { }
    }

    public abstract class DBObject : RXObject
    {
        internal Database Db;
        internal long HandleValue;
        internal DBObject OwnerObj;
        // XData per registered application, in the order they were set
        internal readonly List<KeyValuePair<string, List<TypedValue>>> XDataByApp = new List<KeyValuePair<string, List<TypedValue>>>();

        public ObjectId ObjectId => Db == null ? ObjectId.Null : new ObjectId(this);
        public ObjectId Id => ObjectId;
        public Handle Handle => new Handle(HandleValue);
        public Database Database => Db;
        public ObjectId OwnerId => OwnerObj == null ? ObjectId.Null : OwnerObj.ObjectId;
        public bool IsErased { get; internal set; }
        /// <summary>
        /// IsWriteEnabled is always true, IsNewObject always false, and UpgradeOpen and
        /// DowngradeOpen do nothing whatever mode was used; AutoCAD tracks the open mode, and an
        /// object opened for read is not write-enabled until it is upgraded.
        /// </summary>
        public bool IsWriteEnabled => true;
        public bool IsNewObject => false;
        public void UpgradeOpen() { }
        public void DowngradeOpen() { }
        public virtual void Erase() { IsErased = true; }
        public virtual void Erase(bool erasing) { IsErased = erasing; }

        /// <summary>Setting XData replaces the data of each application the buffer names; an application with no data after its name is removed.</summary>
        public ResultBuffer XData
        {
            get
            {
                if (XDataByApp.Count == 0) return null;
                var rb = new ResultBuffer();
                foreach (var app in XDataByApp)
                {
                    rb.Add(new TypedValue(1001, app.Key));
                    foreach (var v in app.Value) rb.Add(v);
                }
                return rb;
            }
            set
            {
                if (value == null) return;
                string app = null; List<TypedValue> vals = null;
                foreach (TypedValue tv in value)
                {
                    if (tv.TypeCode == 1001) { if (app != null) SetApp(app, vals); app = Convert.ToString(tv.Value); vals = new List<TypedValue>(); }
                    else if (app != null) vals.Add(tv);
                }
                if (app != null) SetApp(app, vals);
            }
        }

        void SetApp(string app, List<TypedValue> vals)
        {
            if (Db != null && !Db.RegApps.ContainsKey(app.ToUpperInvariant()))
                throw new Runtime.Exception(ErrorStatus.InvalidInput, "eRegappIdNotFound: " + app);
            int i = XDataByApp.FindIndex(k => string.Equals(k.Key, app, StringComparison.OrdinalIgnoreCase));
            if (i >= 0) XDataByApp.RemoveAt(i);
            if (vals.Count > 0) XDataByApp.Insert(i >= 0 ? i : XDataByApp.Count, new KeyValuePair<string, List<TypedValue>>(app, vals));
        }

        public ResultBuffer GetXDataForApplication(string app)
        {
            var e = XDataByApp.FirstOrDefault(k => string.Equals(k.Key, app, StringComparison.OrdinalIgnoreCase));
            if (e.Key == null) return null;
            var rb = new ResultBuffer(new TypedValue(1001, e.Key));
            foreach (var v in e.Value) rb.Add(v);
            return rb;
        }
    }

    public enum DxfCode
    {
        Invalid = -9999, Operator = -4, Start = 0, Text = 1, XRefPath = 1, BlockName = 2, LayerName = 8, LinetypeName = 6,
        ExtendedDataAsciiString = 1000, ExtendedDataRegAppName = 1001, ExtendedDataControlString = 1002,
        ExtendedDataLayerName = 1003, ExtendedDataBinaryChunk = 1004, ExtendedDataHandle = 1005,
        ExtendedDataXCoordinate = 1010, ExtendedDataReal = 1040, ExtendedDataDist = 1041, ExtendedDataScale = 1042,
        ExtendedDataInteger16 = 1070, ExtendedDataInteger32 = 1071
    }

    public struct TypedValue
    {
        public short TypeCode { get; }
        public object Value { get; }
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
        public TypedValue(int typeCode) : this(typeCode, null) { }
        public override string ToString() => "(" + TypeCode + "," + Value + ")";
    }

    public class ResultBuffer : IEnumerable<TypedValue>, IDisposable
    {
        readonly List<TypedValue> values = new List<TypedValue>();
        public ResultBuffer() { }
        public ResultBuffer(params TypedValue[] values) { this.values.AddRange(values); }
        public void Add(TypedValue v) { values.Add(v); }
        public TypedValue[] AsArray() => values.ToArray();
        public IEnumerator<TypedValue> GetEnumerator() => values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => values.GetEnumerator();
        public void Dispose() { }
    }

    public class TransactionManager
    {
        readonly Database db;
        internal readonly Stack<Transaction> Open = new Stack<Transaction>();
        internal TransactionManager(Database db) { this.db = db; }
        public Transaction StartTransaction() { var t = new Transaction(db); Open.Push(t); return t; }
        /// <summary>
        /// AutoCAD returns an OpenCloseTransaction here; this stub gives an ordinary transaction
        /// pushed on the same stack, so it becomes TopTransaction.
        /// </summary>
        public Transaction StartOpenCloseTransaction() => StartTransaction();
        public Transaction TopTransaction => Open.Count == 0 ? null : Open.Peek();
        public int NumberOfActiveTransactions => Open.Count;
        public DBObject GetObject(ObjectId id, OpenMode mode) => id.GetObject(mode);
        /// <summary>
        /// Does nothing, unlike AutoCAD, which queues the graphics update.
        /// </summary>
        public void QueueForGraphicsFlush() { }
    }

    /// <summary>Commits, or on Abort or Dispose without Commit leaves the drawing as it found it: the objects it opened
    /// get back the state they had when it first opened them, and those it added are removed. A committed transaction
    /// inside another hands both on to it.</summary>
    public class Transaction : IDisposable
    {
        readonly Database db;
        bool done;
        internal readonly List<DBObject> Added = new List<DBObject>();
        internal readonly Dictionary<DBObject, object> Opened = new Dictionary<DBObject, object>();
        internal Transaction(Database db) { this.db = db; }
        public TransactionManager TransactionManager => db.TransactionManager;

        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false);
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => GetObject(id, mode, openErased, false);
        /// <summary>
        /// Apart from the locked-layer check, mode has no effect: an object opened for read can
        /// still be changed, unlike AutoCAD, which throws eNotOpenForWrite when such an object is
        /// modified.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            if (id.IsNull) throw new Runtime.Exception(ErrorStatus.InvalidInput, "eNullObjectId");
            if (id.Obj.IsErased && !openErased) throw new Runtime.Exception(ErrorStatus.InvalidInput, "eWasErased");
            // An entity on a locked layer opens for read only.
            if (mode == OpenMode.ForWrite && !forceOpenOnLockedLayer && id.Obj is Entity e && (db.LayerTable.Find(e.Layer) as LayerTableRecord)?.IsLocked == true)
                throw new Runtime.Exception(ErrorStatus.OnLockedLayer, "eOnLockedLayer");
            if (!Opened.ContainsKey(id.Obj)) Opened[id.Obj] = ObjectState.Copy(id.Obj, new Dictionary<object, object>());
            return id.Obj;
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (obj.Db == null) db.Register(obj);
            if (add) Added.Add(obj);
        }

        public void Commit()
        {
            done = true;
            Close();
            var outer = db.TransactionManager.TopTransaction;
            if (outer == null) return;
            outer.Added.AddRange(Added);
            foreach (var o in Opened) if (!outer.Opened.ContainsKey(o.Key)) outer.Opened[o.Key] = o.Value;
        }
        public void Abort() { Rollback(); }
        void Rollback()
        {
            if (done) return;
            done = true;
            foreach (var o in Opened) ObjectState.Restore(o.Key, o.Value);
            foreach (var o in Added) db.Remove(o);
            Close();
        }
        void Close() { if (db.TransactionManager.Open.Count > 0 && db.TransactionManager.Open.Peek() == this) db.TransactionManager.Open.Pop(); }
        public void Dispose() { Rollback(); }
    }

    /// <summary>Deep copies of an object's state for a transaction to put back; other database objects, the database
    /// and comparers are shared, not copied.</summary>
    static class ObjectState
    {
        static IEnumerable<FieldInfo> Fields(Type t)
        {
            for (; t != null; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) yield return f;
        }

        internal static object Copy(object o, Dictionary<object, object> seen)
        {
            var t = o.GetType();
            if (!t.IsValueType && seen.TryGetValue(o, out var done)) return done;
            object c = t.IsArray ? ((Array)o).Clone() : FormatterServices.GetUninitializedObject(t);
            if (!t.IsValueType) seen[o] = c;
            if (c is Array a) for (int i = 0; i < a.Length; i++) a.SetValue(Share(a.GetValue(i), seen), i);
            else foreach (var f in Fields(t)) f.SetValue(c, Share(f.GetValue(o), seen));
            return c;
        }

        static object Share(object v, Dictionary<object, object> seen) =>
            v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum || v is DBObject || v is Database ||
            v is IEqualityComparer || v is IComparer || v is Delegate || v is MemberInfo ? v : Copy(v, seen);

        internal static void Restore(DBObject o, object saved) { foreach (var f in Fields(o.GetType())) f.SetValue(o, f.GetValue(saved)); }
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
        /// <summary>
        /// Always false, unlike AutoCAD, where records brought in by an external reference are
        /// dependent.
        /// </summary>
        public bool IsDependent => false;
    }

    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        internal readonly List<SymbolTableRecord> Records = new List<SymbolTableRecord>();
        public bool Has(string name) => Find(name) != null;
        public bool Has(ObjectId id) => Records.Contains(id.Obj as SymbolTableRecord);
        internal SymbolTableRecord Find(string name) => Records.FirstOrDefault(r => !r.IsErased && string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
        public ObjectId this[string name]
        {
            get
            {
                var r = Find(name);
                if (r == null) throw new Runtime.Exception(ErrorStatus.KeyNotFound, "eKeyNotFound: " + name);
                return r.ObjectId;
            }
        }
        public ObjectId Add(SymbolTableRecord rec)
        {
            if (string.IsNullOrEmpty(rec.Name) || Has(rec.Name)) throw new Runtime.Exception(ErrorStatus.InvalidInput, "eDuplicateRecordName: " + rec.Name);
            Db.Register(rec);
            rec.OwnerObj = this;
            Records.Add(rec);
            return rec.ObjectId;
        }
        public IEnumerator<ObjectId> GetEnumerator() => Records.Where(r => !r.IsErased).Select(r => r.ObjectId).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BlockTable : SymbolTable { }
    public class LayerTable : SymbolTable { }
    public class LinetypeTable : SymbolTable { }
    public class TextStyleTable : SymbolTable { }
    public class RegAppTable : SymbolTable { }

    public class RegAppTableRecord : SymbolTableRecord { }
    public class LinetypeTableRecord : SymbolTableRecord { }

    public class TextStyleTableRecord : SymbolTableRecord
    {
        public string FileName { get; set; } = "txt";
        public double TextSize { get; set; }
        public double XScale { get; set; } = 1;
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        public Colors.Color Color { get; set; } = Colors.Color.FromColorIndex(Colors.ColorMethod.ByAci, 7);
        public string LinetypeName { get; set; } = "Continuous";
        public LineWeight LineWeight { get; set; } = LineWeight.ByLineWeightDefault;
        public ObjectId LinetypeObjectId => Db.LinetypeTable.Has(LinetypeName) ? Db.LinetypeTable[LinetypeName] : ObjectId.Null;
        public bool IsOff { get; set; }
        public bool IsFrozen { get; set; }
        public bool IsLocked { get; set; }
        public bool IsEditEnabled { get; set; } = true;
    }

    public class AttributeDefinitionInfo { }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        public const string PaperSpace = "*Paper_Space";
        internal readonly List<Entity> Entities = new List<Entity>();
        /// <summary>Names of the dynamic properties a reference to this block offers (from the drawing file).</summary>
        public List<string> DynamicPropertyNames { get; } = new List<string>();
        DrawOrderTable drawOrder;

        public ObjectId AppendEntity(Entity ent)
        {
            if (Db == null) throw new Runtime.Exception(ErrorStatus.InvalidInput, "eNoDatabase");
            Db.Register(ent);
            ent.OwnerObj = this;
            Entities.Add(ent);
            return ent.ObjectId;
        }
        public bool HasAttributeDefinitions => Entities.OfType<AttributeDefinition>().Any();
        public bool IsDynamicBlock => DynamicPropertyNames.Count > 0;
        /// <summary>
        /// Decided only by a leading '*' in the name, unlike AutoCAD, which ties it to the record
        /// belonging to a layout.
        /// </summary>
        public bool IsLayout => Name.StartsWith("*");
        /// <summary>
        /// Always false, unlike AutoCAD, where anonymous blocks give true.
        /// </summary>
        public bool IsAnonymous => false;
        public ObjectId DrawOrderTableId
        {
            get
            {
                if (drawOrder == null) { drawOrder = new DrawOrderTable(); Db.Register(drawOrder); drawOrder.OwnerObj = this; }
                return drawOrder.ObjectId;
            }
        }
        public IEnumerator<ObjectId> GetEnumerator() => Entities.Where(e => !e.IsErased).Select(e => e.ObjectId).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DrawOrderTable : DBObject
    {
        public void MoveToBottom(ObjectIdCollection ids) => Move(ids, true);
        public void MoveToTop(ObjectIdCollection ids) => Move(ids, false);
        void Move(ObjectIdCollection ids, bool bottom)
        {
            var btr = (BlockTableRecord)OwnerObj;
            foreach (ObjectId id in ids)
            {
                var e = id.Obj as Entity;
                if (e == null || !btr.Entities.Remove(e)) continue;
                if (bottom) btr.Entities.Insert(0, e); else btr.Entities.Add(e);
            }
        }
    }

    public class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
    {
        internal readonly Dictionary<string, DBObject> Items = new Dictionary<string, DBObject>(StringComparer.OrdinalIgnoreCase);
        public bool Contains(string key) => Items.ContainsKey(key);
        /// <summary>
        /// A missing key throws the .NET KeyNotFoundException here; AutoCAD throws its own
        /// Runtime.Exception.
        /// </summary>
        public ObjectId GetAt(string key) => Items[key].ObjectId;
        public ObjectId SetAt(string key, DBObject obj) { if (obj.Db == null) Db.Register(obj); Items[key] = obj; obj.OwnerObj = this; return obj.ObjectId; }
        public int Count => Items.Count;
        public IEnumerator<DBDictionaryEntry> GetEnumerator() => Items.Select(k => new DBDictionaryEntry(k.Key, k.Value.ObjectId)).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct DBDictionaryEntry
    {
        public string Key { get; }
        public ObjectId Value { get; }
        public DBDictionaryEntry(string key, ObjectId value) { Key = key; Value = value; }
    }

    public class Database : IDisposable
    {
        long nextHandle = 0x20;
        internal readonly Dictionary<long, DBObject> ByHandle = new Dictionary<long, DBObject>();
        internal readonly BlockTable BlockTable = new BlockTable();
        internal readonly LayerTable LayerTable = new LayerTable();
        internal readonly LinetypeTable LinetypeTable = new LinetypeTable();
        internal readonly TextStyleTable TextStyleTable = new TextStyleTable();
        internal readonly RegAppTable RegAppTable = new RegAppTable();
        internal readonly DBDictionary TableStyleDictionary = new DBDictionary();
        internal Dictionary<string, RegAppTableRecord> RegApps =>
            RegAppTable.Records.Where(r => !r.IsErased).GroupBy(r => r.Name.ToUpperInvariant()).ToDictionary(g => g.Key, g => (RegAppTableRecord)g.First());

        public TransactionManager TransactionManager { get; }
        public Database() : this(true, false) { }
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager(this);
            foreach (DBObject o in new DBObject[] { BlockTable, LayerTable, LinetypeTable, TextStyleTable, RegAppTable, TableStyleDictionary }) Register(o);
            if (!buildDefaultDrawing) return;
            BlockTable.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            BlockTable.Add(new BlockTableRecord { Name = BlockTableRecord.PaperSpace });
            LayerTable.Add(new LayerTableRecord { Name = "0" });
            foreach (var lt in new[] { "ByBlock", "ByLayer", "Continuous" }) LinetypeTable.Add(new LinetypeTableRecord { Name = lt });
            TextStyleTable.Add(new TextStyleTableRecord { Name = "Standard" });
            RegAppTable.Add(new RegAppTableRecord { Name = "ACAD" });
            var standard = new TableStyle { Name = "Standard" };
            TableStyleDictionary.SetAt("Standard", standard);
        }

        internal void Register(DBObject o)
        {
            if (o.Db == this) return;
            o.Db = this;
            if (o.HandleValue == 0) o.HandleValue = nextHandle++;
            else nextHandle = Math.Max(nextHandle, o.HandleValue + 1);
            ByHandle[o.HandleValue] = o;
        }

        internal void Remove(DBObject o)
        {
            ByHandle.Remove(o.HandleValue);
            if (o.OwnerObj is BlockTableRecord btr && o is Entity e) btr.Entities.Remove(e);
            else if (o.OwnerObj is SymbolTable st && o is SymbolTableRecord r) st.Records.Remove(r);
            o.IsErased = true;
        }

        public ObjectId BlockTableId => BlockTable.ObjectId;
        public ObjectId LayerTableId => LayerTable.ObjectId;
        public ObjectId LinetypeTableId => LinetypeTable.ObjectId;
        public ObjectId TextStyleTableId => TextStyleTable.ObjectId;
        public ObjectId RegAppTableId => RegAppTable.ObjectId;
        public ObjectId TableStyleDictionaryId => TableStyleDictionary.ObjectId;
        /// <summary>
        /// Always model space, unlike AutoCAD, which gives paper space while a layout is active.
        /// </summary>
        public ObjectId CurrentSpaceId => BlockTable[BlockTableRecord.ModelSpace];
        /// <summary>
        /// Both this and Textstyle always give the records named Standard, unlike AutoCAD, which
        /// gives the drawing's current table style and text style.
        /// </summary>
        public ObjectId Tablestyle => TableStyleDictionary.GetAt("Standard");
        public ObjectId Textstyle => TextStyleTable["Standard"];
        public ObjectId Clayer { get => LayerTable[CurrentLayer]; set => CurrentLayer = ((LayerTableRecord)value.Obj).Name; }
        internal string CurrentLayer = "0";
        public int Pdmode { get; set; }
        public double Pdsize { get; set; }
        public string Filename { get; internal set; } = "";

        public bool TryGetObjectId(Handle h, out ObjectId id)
        {
            id = ByHandle.TryGetValue(h.Value, out var o) && !o.IsErased ? o.ObjectId : ObjectId.Null;
            return !id.IsNull;
        }
        public ObjectId GetObjectId(bool createIfNotFound, Handle h, int reserved)
        {
            TryGetObjectId(h, out var id);
            return id;
        }
        public BlockTableRecord ModelSpaceRecord => (BlockTableRecord)BlockTable.Find(BlockTableRecord.ModelSpace);
        /// <summary>
        /// Does nothing, unlike AutoCAD, which releases the database's native resources.
        /// </summary>
        public void Dispose() { }
    }

    public enum LineWeight
    {
        ByLineWeightDefault = -3, ByBlock = -2, ByLayer = -1,
        LineWeight000 = 0, LineWeight005 = 5, LineWeight009 = 9, LineWeight013 = 13, LineWeight015 = 15, LineWeight018 = 18,
        LineWeight020 = 20, LineWeight025 = 25, LineWeight030 = 30, LineWeight035 = 35, LineWeight040 = 40, LineWeight050 = 50,
        LineWeight053 = 53, LineWeight060 = 60, LineWeight070 = 70, LineWeight080 = 80, LineWeight090 = 90, LineWeight100 = 100,
        LineWeight106 = 106, LineWeight120 = 120, LineWeight140 = 140, LineWeight158 = 158, LineWeight200 = 200, LineWeight211 = 211
    }

    public class HostApplicationServices
    {
        public static HostApplicationServices Current { get; } = new HostApplicationServices();
        public static Database WorkingDatabase => ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?.Database;
        public string UserRegistryProductRootKey => @"Software\Autodesk\AutoCAD\R23.0\ACAD-2001:409";
        /// <summary>
        /// Always false, unlike AutoCAD, which gives true once the user presses Esc, so loops that
        /// poll it never stop early here.
        /// </summary>
        public bool UserBreak() => false;
    }
}
