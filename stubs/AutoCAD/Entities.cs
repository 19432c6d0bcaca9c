// AutoCAD stand-in: Autodesk.AutoCAD.DatabaseServices entities, tables and table styles: they keep
// the properties the plug-in sets and reads, and the geometry it asks for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public abstract class Entity : DBObject
    {
        public string Layer { get; set; } = "0";
        public int ColorIndex { get; set; } = 256;
        public Color Color { get => Color.FromColorIndex(ColorIndex == 256 ? ColorMethod.ByLayer : ColorMethod.ByAci, (short)ColorIndex); set => ColorIndex = value.ColorIndex; }
        public string Linetype { get; set; } = "ByLayer";
        public LineWeight LineWeight { get; set; } = LineWeight.ByLayer;
        public bool Visible { get; set; } = true;
        public ObjectId BlockId => OwnerId;
        public ObjectId LayerId { get => Db.LayerTable[Layer]; set => Layer = ((LayerTableRecord)value.Obj).Name; }
        public void SetDatabaseDefaults() { Layer = ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?.Database.CurrentLayer ?? "0"; }
        public void SetDatabaseDefaults(Database db) { Layer = db.CurrentLayer; }
        public override void Erase() { base.Erase(); }
    }

    public abstract class Curve : Entity
    {
        public abstract Point3d StartPoint { get; set; }
        public abstract Point3d EndPoint { get; set; }
        internal abstract List<Point3d> Path { get; }
        public bool Closed { get; set; }
        List<Point3d> Walk => Closed && Path.Count > 1 ? Path.Concat(new[] { Path[0] }).ToList() : Path;
        public double Length { get { var p = Walk; double l = 0; for (int i = 1; i < p.Count; i++) l += p[i - 1].GetDistanceTo(p[i]); return l; } }
        public double GetDistanceAtParameter(double param)
        {
            var p = Walk; double l = 0; int i = 1;
            for (; i < p.Count && i <= param; i++) l += p[i - 1].GetDistanceTo(p[i]);
            return i < p.Count ? l + p[i - 1].GetDistanceTo(GetPointAtParameter(param)) : l;
        }
        public double EndParam => Walk.Count - 1;
        /// <summary>
        /// Parameters here are vertex indices with straight steps between vertices, so a Line runs
        /// from 0 to 1. In AutoCAD a Line's parameter is the distance from its start, so its
        /// EndParam equals its length.
        /// </summary>
        public Point3d GetPointAtParameter(double param) { var p = Walk; int i = Math.Max(0, Math.Min((int)Math.Floor(param), p.Count - 2)); double t = param - i; if (i + 1 >= p.Count) return p[i]; var v = p[i].GetVectorTo(p[i + 1]); return p[i] + new Vector3d(v.X * t, v.Y * t, v.Z * t); }
        public Point3d GetPointAtDist(double dist)
        {
            var p = Walk;
            // A distance out of range raises ArgumentException in this stub, whereas AutoCAD
            // throws its own Runtime.Exception with status eInvalidInput.
            if (dist < 0 || dist > Length + 1e-9) throw new ArgumentException("eInvalidInput");
            for (int i = 1; i < p.Count; i++)
            {
                double seg = p[i - 1].GetDistanceTo(p[i]);
                if (dist <= seg || i == p.Count - 1)
                {
                    double t = seg == 0 ? 0 : Math.Min(1, dist / seg);
                    return new Point3d(p[i - 1].X + (p[i].X - p[i - 1].X) * t, p[i - 1].Y + (p[i].Y - p[i - 1].Y) * t, p[i - 1].Z + (p[i].Z - p[i - 1].Z) * t);
                }
                dist -= seg;
            }
            return p.Count > 0 ? p[0] : Point3d.Origin;
        }
    }

    public class Line : Curve
    {
        public Line() { }
        public Line(Point3d start, Point3d end) { StartPoint = start; EndPoint = end; }
        public override Point3d StartPoint { get; set; }
        public override Point3d EndPoint { get; set; }
        internal override List<Point3d> Path => new List<Point3d> { StartPoint, EndPoint };
        public double Angle => new Point2d(StartPoint.X, StartPoint.Y).GetVectorTo(new Point2d(EndPoint.X, EndPoint.Y)).Angle;
    }

    /// <summary>Lightweight polyline: 2D vertices at one elevation.</summary>
    public class Polyline : Curve
    {
        internal readonly List<Point2d> Vertices = new List<Point2d>();
        public Polyline() { }
        public Polyline(int vertices) { }
        public double Elevation { get; set; }
        public double ConstantWidth { get; set; }
        public int NumberOfVertices => Vertices.Count;
        /// <summary>
        /// Bulge and widths are dropped, so every segment stays straight. AutoCAD keeps them, and a
        /// non-zero bulge makes that segment an arc.
        /// </summary>
        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth) => Vertices.Insert(index, pt);
        public void RemoveVertexAt(int index) => Vertices.RemoveAt(index);
        public Point2d GetPoint2dAt(int index) => Vertices[index];
        public Point3d GetPoint3dAt(int index) => new Point3d(Vertices[index].X, Vertices[index].Y, Elevation);
        public void SetPointAt(int index, Point2d pt) => Vertices[index] = pt;
        internal override List<Point3d> Path => Vertices.Select(v => new Point3d(v.X, v.Y, Elevation)).ToList();
        public override Point3d StartPoint { get => GetPoint3dAt(0); set => Vertices[0] = new Point2d(value.X, value.Y); }
        public override Point3d EndPoint { get => GetPoint3dAt(Vertices.Count - 1); set => Vertices[Vertices.Count - 1] = new Point2d(value.X, value.Y); }
    }

    public enum Poly3dType { SimplePoly = 0, QuadSplinePoly = 1, CubicSplinePoly = 2 }

    /// <summary>3D polyline ("POLYLINE"): its vertices are objects appended once it is in the database.</summary>
    public class Polyline3d : Curve, IEnumerable
    {
        internal readonly List<PolylineVertex3d> VertexList = new List<PolylineVertex3d>();
        public Polyline3d() { }
        public Polyline3d(Poly3dType type, Point3dCollection vertices, bool closed)
        {
            foreach (Point3d p in vertices) VertexList.Add(new PolylineVertex3d(p));
            Closed = closed;
        }
        public ObjectId AppendVertex(PolylineVertex3d v)
        {
            if (Db == null) throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "eNoDatabase");
            Db.Register(v);
            v.OwnerObj = this;
            VertexList.Add(v);
            return v.ObjectId;
        }
        internal override List<Point3d> Path => VertexList.Select(v => v.Position).ToList();
        public override Point3d StartPoint { get => Path.First(); set { } }
        public override Point3d EndPoint { get => Path.Last(); set { } }
        public IEnumerator GetEnumerator() => VertexList.Select(v => (object)v.ObjectId).ToList().GetEnumerator();
    }

    public class PolylineVertex3d : Entity
    {
        public PolylineVertex3d() { }
        public PolylineVertex3d(Point3d position) { Position = position; }
        public Point3d Position { get; set; }
    }

    public class Circle : Curve
    {
        public Circle() { }
        /// <summary>
        /// The normal is ignored in this stub, unlike AutoCAD, which stores it as the circle's
        /// Normal.
        /// </summary>
        public Circle(Point3d center, Vector3d normal, double radius) { Center = center; Radius = radius; }
        public Point3d Center { get; set; }
        public double Radius { get; set; }
        /// <summary>
        /// The path is the lone center, so Length is 0 and StartPoint, EndPoint and GetPointAtDist
        /// all give the center. In AutoCAD a circle's length is its circumference and its start
        /// point lies on the circle.
        /// </summary>
        internal override List<Point3d> Path => new List<Point3d> { Center };
        public override Point3d StartPoint { get => Center; set { } }
        public override Point3d EndPoint { get => Center; set { } }
    }

    public class DBPoint : Entity
    {
        public DBPoint() { }
        public DBPoint(Point3d position) { Position = position; }
        public Point3d Position { get; set; }
    }

    public enum TextHorizontalMode { TextLeft = 0, TextCenter = 1, TextRight = 2, TextAlign = 3, TextMid = 4, TextFit = 5 }
    public enum TextVerticalMode { TextBase = 0, TextBottom = 1, TextVerticalMid = 2, TextTop = 3 }
    public enum AttachmentPoint { TopLeft = 1, TopCenter = 2, TopRight = 3, MiddleLeft = 4, MiddleCenter = 5, MiddleRight = 6, BottomLeft = 7, BottomCenter = 8, BottomRight = 9 }

    public class DBText : Entity
    {
        public string TextString { get; set; } = "";
        public Point3d Position { get; set; }
        public Point3d AlignmentPoint { get; set; }
        public double Height { get; set; } = 2.5;
        public double Rotation { get; set; }
        public double WidthFactor { get; set; } = 1;
        public double Oblique { get; set; }
        public ObjectId TextStyleId { get; set; }
        public string TextStyleName => TextStyleId.IsNull ? "Standard" : ((TextStyleTableRecord)TextStyleId.Obj).Name;
        public TextHorizontalMode HorizontalMode { get; set; }
        public TextVerticalMode VerticalMode { get; set; }
        public AttachmentPoint Justify { get; set; }
        /// <summary>
        /// Empty in this stub, whereas AutoCAD recomputes the position and alignment point from the
        /// justification.
        /// </summary>
        public void AdjustAlignment(Database db) { }
    }

    public class MText : Entity
    {
        public string Contents { get; set; } = "";
        public string Text => Contents;
        public Point3d Location { get; set; }
        public double TextHeight { get; set; } = 2.5;
        public double Width { get; set; }
        public double Height { get; set; }
        public double Rotation { get; set; }
        public ObjectId TextStyleId { get; set; }
        public AttachmentPoint Attachment { get; set; } = AttachmentPoint.TopLeft;
    }

    public class AttributeDefinition : DBText
    {
        public AttributeDefinition() { }
        /// <summary>
        /// The style argument is not stored here, unlike AutoCAD, which sets TextStyleId from it.
        /// </summary>
        public AttributeDefinition(Point3d position, string text, string tag, string prompt, ObjectId style) { Position = position; TextString = text; Tag = tag; Prompt = prompt; }
        public string Tag { get; set; } = "";
        public string Prompt { get; set; } = "";
        public bool Constant { get; set; }
        public bool Invisible { get; set; }
        public bool Verifiable { get; set; }
        public bool Preset { get; set; }
    }

    public class AttributeReference : DBText
    {
        public string Tag { get; set; } = "";
        public bool Invisible { get; set; }
        public void SetAttributeFromBlock(AttributeDefinition def, Matrix3d transform)
        {
            Tag = def.Tag; TextString = def.TextString; Height = def.Height; WidthFactor = def.WidthFactor; Rotation = def.Rotation;
            TextStyleId = def.TextStyleId; HorizontalMode = def.HorizontalMode; VerticalMode = def.VerticalMode; Invisible = def.Invisible; Layer = def.Layer;
            Position = def.Position.TransformBy(transform);
            AlignmentPoint = def.AlignmentPoint.TransformBy(transform);
        }
        /// <summary>
        /// Does nothing in this stub, whereas in AutoCAD it repositions the attribute by the
        /// transform.
        /// </summary>
        public void SetAttributeFromBlock(Matrix3d transform) { }
    }

    public class AttributeCollection : IEnumerable
    {
        readonly BlockReference owner;
        internal readonly List<AttributeReference> Items = new List<AttributeReference>();
        internal AttributeCollection(BlockReference owner) { this.owner = owner; }
        public ObjectId AppendAttribute(AttributeReference att)
        {
            if (owner.Db == null) throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "eNoDatabase");
            owner.Db.Register(att);
            att.OwnerObj = owner;
            Items.Add(att);
            return att.ObjectId;
        }
        public int Count => Items.Count;
        public ObjectId this[int i] => Items[i].ObjectId;
        public IEnumerator GetEnumerator() => Items.Select(a => (object)a.ObjectId).ToList().GetEnumerator();
    }

    public class DynamicBlockReferenceProperty
    {
        public string PropertyName { get; internal set; }
        public object Value { get; set; }
        /// <summary>
        /// Every property is writable here, has no allowed values and starts at 0.0. AutoCAD
        /// reports each property's read-only state, allowed values and current value from the
        /// block.
        /// </summary>
        public bool ReadOnly => false;
        public object[] GetAllowedValues() => new object[0];
    }

    public class DynamicBlockReferencePropertyCollection : IEnumerable
    {
        internal readonly List<DynamicBlockReferenceProperty> Items = new List<DynamicBlockReferenceProperty>();
        public int Count => Items.Count;
        public DynamicBlockReferenceProperty this[int i] => Items[i];
        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public class BlockReference : Entity
    {
        DynamicBlockReferencePropertyCollection dyn;
        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            Position = position; BlockTableRecord = blockTableRecord;
            AttributeCollection = new AttributeCollection(this);
        }
        public Point3d Position { get; set; }
        public ObjectId BlockTableRecord { get; set; }
        /// <summary>
        /// Returns the reference's own block here. In AutoCAD, for a dynamic block shown through an
        /// anonymous block, it gives the dynamic definition instead.
        /// </summary>
        public ObjectId DynamicBlockTableRecord => BlockTableRecord;
        public string Name => BlockTableRecord.IsNull ? "" : ((BlockTableRecord)BlockTableRecord.Obj).Name;
        public Scale3d ScaleFactors { get; set; } = new Scale3d(1);
        public double Rotation { get; set; }
        public AttributeCollection AttributeCollection { get; }
        public Matrix3d BlockTransform => Matrix3d.Of(Position, ScaleFactors, Rotation);
        public bool IsDynamicBlock => BlockTableRecord.Obj is BlockTableRecord b && b.IsDynamicBlock;
        public DynamicBlockReferencePropertyCollection DynamicBlockReferencePropertyCollection
        {
            get
            {
                if (dyn == null)
                {
                    dyn = new DynamicBlockReferencePropertyCollection();
                    if (BlockTableRecord.Obj is BlockTableRecord b)
                        foreach (var n in b.DynamicPropertyNames) dyn.Items.Add(new DynamicBlockReferenceProperty { PropertyName = n, Value = 0.0 });
                }
                return dyn;
            }
        }
    }

    /// <summary>A subdivision mesh: vertices and a flat face list (count, indices...).</summary>
    public class SubDMesh : Entity
    {
        public Point3dCollection Vertices { get; private set; } = new Point3dCollection();
        public Int32Collection FaceArray { get; private set; } = new Int32Collection();
        public int NumberOfFaces { get { int n = 0; for (int i = 0; i < FaceArray.Count; i += FaceArray[i] + 1) n++; return n; } }
        /// <summary>
        /// The level argument is ignored here, whereas AutoCAD applies it as the mesh's smoothing
        /// level.
        /// </summary>
        public void SetSubDMesh(Point3dCollection vertices, Int32Collection faces, int level)
        {
            Vertices = new Point3dCollection(); Vertices.AddRange(vertices);
            FaceArray = new Int32Collection(); FaceArray.AddRange(faces);
        }
    }

    #region Tables

    [Flags] public enum RowType { Unknown = 0, DataRow = 1, TitleRow = 2, HeaderRow = 4 }
    public enum CellAlignment { TopLeft = 1, TopCenter = 2, TopRight = 3, MiddleLeft = 4, MiddleCenter = 5, MiddleRight = 6, BottomLeft = 7, BottomCenter = 8, BottomRight = 9 }
    public enum DataType { Unknown = 0, String = 4, Long = 1, Double = 2, CharPtr = 4, Point = 8, ObjectId = 16, Buffer = 32, ResultBuffer = 64, Date = 128, Generic = 256 }
    public enum UnitType { Unitless = 0, Distance = 1, Angle = 2, Area = 4, Volume = 8 }
    [Flags] public enum GridLineType { InvalidGridLine = 0, HorizontalTop = 1, HorizontalInside = 2, HorizontalBottom = 4, VerticalLeft = 8, VerticalInside = 16, VerticalRight = 32, HorizontalGridLines = 7, VerticalGridLines = 56, OuterGridLines = 45, InnerGridLines = 18, AllGridLines = 63 }

    public class TableStyle : DBObject
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsHeaderSuppressed { get; set; }
        public bool IsTitleSuppressed { get; set; }
        public double VerticalCellMargin { get; set; }
        public double HorizontalCellMargin { get; set; }
        public int BitFlags { get; set; }
        public FlowDirection FlowDirection { get; set; }
        internal readonly Dictionary<RowType, double> TextHeights = new Dictionary<RowType, double>();
        /// <summary>
        /// These setters keep nothing in this stub, apart from SetTextHeight, whereas AutoCAD
        /// stores each setting for the given row types.
        /// </summary>
        public void SetColor(Color color, int rowTypes) { }
        public void SetBackgroundColor(Color color, int rowTypes) { }
        public void SetAlignment(CellAlignment alignment, int rowTypes) { }
        public void SetDataType(DataType dataType, UnitType unitType, RowType rowTypes) { }
        public void SetFormat(string format, RowType rowTypes) { }
        public void SetTextStyle(ObjectId textStyle, int rowTypes) { }
        public void SetTextHeight(double height, int rowTypes)
        {
            foreach (RowType r in new[] { RowType.DataRow, RowType.TitleRow, RowType.HeaderRow }) if ((rowTypes & (int)r) != 0) TextHeights[r] = height;
        }
        public void SetGridLineWeight(LineWeight weight, int gridLineTypes, int rowTypes) { }
        public void SetGridColor(Color color, int gridLineTypes, int rowTypes) { }
        public ObjectId PostTableStyleToDatabase(Database db, string name)
        {
            Name = name;
            return db.TableStyleDictionary.SetAt(name, this);
        }
    }

    public enum FlowDirection { TopToBottom = 0, BottomToTop = 1 }

    public class CellContent
    {
        public string TextString { get; set; } = "";
        public double Rotation { get; set; }
        public double TextHeight { get; set; }
    }

    public class CellContentsCollection : IEnumerable<CellContent>
    {
        readonly List<CellContent> items = new List<CellContent>();
        public int Add() { items.Add(new CellContent()); return items.Count - 1; }
        public int Count => items.Count;
        public CellContent this[int i] => items[i];
        public IEnumerator<CellContent> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class CellMargins { public double Top { get; set; } public double Bottom { get; set; } public double Left { get; set; } public double Right { get; set; } }
    public class CellBorder { public double Margin { get; set; } public bool IsVisible { get; set; } = true; }
    public class CellBorders
    {
        public CellBorder Horizontal { get; } = new CellBorder();
        public CellBorder Vertical { get; } = new CellBorder();
        public CellBorder Top { get; } = new CellBorder();
        public CellBorder Bottom { get; } = new CellBorder();
        public CellBorder Left { get; } = new CellBorder();
        public CellBorder Right { get; } = new CellBorder();
    }

    public class Cell
    {
        public CellContentsCollection Contents { get; } = new CellContentsCollection();
        public CellBorders Borders { get; } = new CellBorders();
        public CellAlignment? Alignment { get; set; }
        public double? TextHeight { get; set; }
        public string TextString
        {
            get => Contents.Count == 0 ? "" : Contents[0].TextString;
            set { if (Contents.Count == 0) Contents.Add(); Contents[0].TextString = value; }
        }
    }

    public class Row { public double Height { get; set; } = 1; public CellAlignment? Alignment { get; set; } }
    public class Column { public double Width { get; set; } = 2.5; public CellAlignment? Alignment { get; set; } }

    public class RowsCollection : IEnumerable<Row>
    {
        internal readonly List<Row> Items = new List<Row>();
        public int Count => Items.Count;
        public Row this[int i] => Items[i];
        public IEnumerator<Row> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();
    }

    public class ColumnsCollection : IEnumerable<Column>
    {
        internal readonly List<Column> Items = new List<Column>();
        public int Count => Items.Count;
        public Column this[int i] => Items[i];
        public IEnumerator<Column> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();
    }

    public class CellRange
    {
        readonly Table table;
        internal CellRange(Table t) { table = t; }
        public Cell this[int row, int column] => table.CellList[row][column];
    }

    /// <summary>AutoCAD table ("ACAD_TABLE"): rows × columns of cells holding text.</summary>
    public class Table : BlockReference
    {
        internal List<List<Cell>> CellList = new List<List<Cell>>();
        public Table() : base(Point3d.Origin, ObjectId.Null) { Cells = new CellRange(this); }
        public ObjectId TableStyle { get; set; }
        public string TableStyleName => TableStyle.IsNull ? "Standard" : ((TableStyle)TableStyle.Obj).Name;
        public RowsCollection Rows { get; } = new RowsCollection();
        public ColumnsCollection Columns { get; } = new ColumnsCollection();
        public CellRange Cells { get; }
        public int NumRows => Rows.Count;
        public int NumColumns => Columns.Count;
        public double Width => Columns.Sum(c => c.Width);
        public double Height => Rows.Sum(r => r.Height);
        public void SetSize(int rows, int columns)
        {
            Rows.Items.Clear(); Columns.Items.Clear(); CellList.Clear();
            for (int r = 0; r < rows; r++) { Rows.Items.Add(new Row()); CellList.Add(Enumerable.Range(0, columns).Select(c => new Cell()).ToList()); }
            for (int c = 0; c < columns; c++) Columns.Items.Add(new Column());
        }
        /// <summary>
        /// Does nothing here, whereas AutoCAD recalculates the table's layout.
        /// </summary>
        public void GenerateLayout() { }
        public void SetRowHeight(double h) { foreach (var r in Rows) r.Height = h; }
        public void SetColumnWidth(double w) { foreach (var c in Columns) c.Width = w; }
    }

    #endregion
}
