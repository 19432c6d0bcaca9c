// AutoCAD stand-in: the drawing file, the stand-in's own plain JSON format (not DWG): layers,
// linetypes, text styles, registered applications, table styles, block definitions and entities.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.AutoCAD.Host
{
    public static class DrawingFile
    {
        static readonly Type[] EntityTypes = {
            typeof(Line), typeof(Polyline), typeof(Polyline3d), typeof(Circle), typeof(DBPoint), typeof(DBText), typeof(MText),
            typeof(AttributeDefinition), typeof(BlockReference), typeof(Table), typeof(SubDMesh) };
        static readonly Type[] Plain = { typeof(double), typeof(int), typeof(short), typeof(string), typeof(bool) };

        public static Database Read(string path)
        {
            var db = new Database();
            var j = JObject.Parse(File.ReadAllText(path));
            foreach (JObject l in j["layers"] ?? new JArray())
            {
                var rec = (LayerTableRecord)(db.LayerTable.Find((string)l["name"]) ?? Add(db.LayerTable, new LayerTableRecord { Name = (string)l["name"] }));
                rec.Color = Colors.Color.FromColorIndex(Colors.ColorMethod.ByAci, (short)((int?)l["color"] ?? 7));
                rec.LinetypeName = (string)l["linetype"] ?? "Continuous";
                rec.LineWeight = (LineWeight)((int?)l["lineweight"] ?? -3);
                rec.IsLocked = (bool?)l["locked"] ?? false;
            }
            foreach (var n in j["linetypes"] ?? new JArray()) if (!db.LinetypeTable.Has((string)n)) db.LinetypeTable.Add(new LinetypeTableRecord { Name = (string)n });
            foreach (var t in j["textStyles"] ?? new JArray())
            {
                string name = t is JObject o ? (string)o["name"] : (string)t;
                if (!db.TextStyleTable.Has(name)) db.TextStyleTable.Add(new TextStyleTableRecord { Name = name, FileName = t is JObject o2 ? (string)o2["font"] ?? "txt" : "txt" });
            }
            foreach (var n in j["regApps"] ?? new JArray()) if (!db.RegAppTable.Has((string)n)) db.RegAppTable.Add(new RegAppTableRecord { Name = (string)n });
            foreach (var n in j["tableStyles"] ?? new JArray()) if (!db.TableStyleDictionary.Contains((string)n)) new TableStyle().PostTableStyleToDatabase(db, (string)n);
            foreach (JObject b in j["blocks"] ?? new JArray())
            {
                var btr = new BlockTableRecord { Name = (string)b["name"] };
                db.BlockTable.Add(btr);
                foreach (var n in b["dynamicProperties"] ?? new JArray()) btr.DynamicPropertyNames.Add((string)n);
                foreach (JObject e in b["entities"] ?? new JArray()) ReadEntity(db, btr, e);
            }
            foreach (JObject e in j["entities"] ?? new JArray()) ReadEntity(db, db.ModelSpaceRecord, e);
            db.Filename = path;
            return db;
        }

        static SymbolTableRecord Add(SymbolTable t, SymbolTableRecord r) { t.Add(r); return r; }

        static void ReadEntity(Database db, BlockTableRecord owner, JObject j)
        {
            string dxf = (string)j["type"];
            var type = EntityTypes.FirstOrDefault(t => RXObject.GetClass(t).DxfName == dxf) ?? throw new InvalidDataException("Tipo de entidad desconocido: " + dxf);
            Entity e = type == typeof(BlockReference)
                ? new BlockReference(Point3d.Origin, db.BlockTable[(string)j["block"]])
                : (Entity)Activator.CreateInstance(type);
            if (j["handle"] != null) e.HandleValue = long.Parse((string)j["handle"], NumberStyles.HexNumber);
            foreach (var p in Props(type))
            {
                var v = j[p.Name];
                if (v == null || e is Polyline && (p.Name == "StartPoint" || p.Name == "EndPoint")) continue;
                if (p.PropertyType == typeof(Point3d)) p.SetValue(e, new Point3d(v.ToObject<double[]>()));
                else if (p.PropertyType == typeof(Point2d)) { var a = v.ToObject<double[]>(); p.SetValue(e, new Point2d(a[0], a[1])); }
                else if (p.PropertyType == typeof(Scale3d)) { var a = v.ToObject<double[]>(); p.SetValue(e, new Scale3d(a[0], a[1], a[2])); }
                else p.SetValue(e, v.ToObject(p.PropertyType));
            }
            owner.AppendEntity(e);
            if (j["textStyle"] != null && e is DBText dt) dt.TextStyleId = db.TextStyleTable[(string)j["textStyle"]];
            if (j["textStyle"] != null && e is MText mt) mt.TextStyleId = db.TextStyleTable[(string)j["textStyle"]];
            switch (e)
            {
                case Polyline pl: foreach (var v in j["vertices"] ?? new JArray()) pl.AddVertexAt(pl.NumberOfVertices, new Point2d((double)v[0], (double)v[1]), 0, 0, 0); break;
                case Polyline3d p3: foreach (var v in j["vertices"] ?? new JArray()) p3.AppendVertex(new PolylineVertex3d(new Point3d(v.ToObject<double[]>()))); break;
                case Table tb:
                    var cells = j["cells"] as JArray ?? new JArray();
                    tb.SetSize(cells.Count, cells.Count == 0 ? 0 : cells[0].Count());
                    for (int r = 0; r < cells.Count; r++) for (int c = 0; c < cells[r].Count(); c++) if ((string)cells[r][c] != null) tb.Cells[r, c].TextString = (string)cells[r][c];
                    var widths = j["columnWidths"]?.ToObject<double[]>() ?? new double[0];
                    for (int c = 0; c < widths.Length && c < tb.Columns.Count; c++) tb.Columns[c].Width = widths[c];
                    var heights = j["rowHeights"]?.ToObject<double[]>() ?? new double[0];
                    for (int r = 0; r < heights.Length && r < tb.Rows.Count; r++) tb.Rows[r].Height = heights[r];
                    if (j["tableStyle"] != null) tb.TableStyle = db.TableStyleDictionary.GetAt((string)j["tableStyle"]);
                    break;
                case BlockReference br:
                    foreach (JObject a in j["attributes"] ?? new JArray())
                    {
                        var ar = new AttributeReference();
                        foreach (var p in Props(typeof(AttributeReference))) if (a[p.Name] != null) p.SetValue(ar, p.PropertyType == typeof(Point3d) ? new Point3d(a[p.Name].ToObject<double[]>()) : a[p.Name].ToObject(p.PropertyType));
                        br.AttributeCollection.AppendAttribute(ar);
                    }
                    foreach (var d in (j["dynamic"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                    {
                        var prop = br.DynamicBlockReferencePropertyCollection.Items.FirstOrDefault(x => x.PropertyName == d.Name);
                        if (prop != null) prop.Value = d.Value.ToObject<object>();
                    }
                    break;
                case SubDMesh m:
                    var verts = new Point3dCollection(); verts.AddRange((j["meshVertices"] ?? new JArray()).Select(v => new Point3d(v.ToObject<double[]>())));
                    var faces = new Int32Collection(); faces.AddRange(j["faces"]?.ToObject<int[]>() ?? new int[0]);
                    m.SetSubDMesh(verts, faces, 0);
                    break;
            }
            foreach (var x in j["xdata"] ?? new JArray())
            {
                if (!db.RegAppTable.Has((string)x[0])) db.RegAppTable.Add(new RegAppTableRecord { Name = (string)x[0] });
                var rb = new ResultBuffer(new TypedValue(1001, (string)x[0]));
                foreach (var v in x.Skip(1)) rb.Add(new TypedValue((int)v[0], v[1].Type == JTokenType.Float || v[1].Type == JTokenType.Integer && (int)v[0] >= 1040 && (int)v[0] < 1060 ? (object)(double)v[1] : v[1].ToObject<object>()));
                e.XData = rb;
            }
        }

        static IEnumerable<PropertyInfo> Props(Type t) => t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.CanWrite && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0 &&
                        (Plain.Contains(p.PropertyType) || p.PropertyType.IsEnum || p.PropertyType == typeof(Point3d) || p.PropertyType == typeof(Point2d) || p.PropertyType == typeof(Scale3d)));

        static JToken Value(object v) =>
            v is Point3d p ? new JArray(p.X, p.Y, p.Z) : v is Point2d q ? new JArray(q.X, q.Y) : v is Scale3d s ? new JArray(s.X, s.Y, s.Z) :
            v is Enum ? new JValue(Convert.ToInt32(v)) : v == null ? JValue.CreateNull() : new JValue(v);

        public static JObject EntityToJson(Entity e)
        {
            var j = new JObject { ["handle"] = e.Handle.ToString(), ["type"] = RXObject.GetClass(e.GetType()).DxfName };
            if (e is BlockReference b && !(e is Table)) j["block"] = b.Name;
            foreach (var p in Props(e.GetType())) j[p.Name] = Value(p.GetValue(e));
            if (e is DBText t && !t.TextStyleId.IsNull) j["textStyle"] = t.TextStyleName;
            if (e is MText m && !m.TextStyleId.IsNull) j["textStyle"] = ((TextStyleTableRecord)m.TextStyleId.Obj).Name;
            switch (e)
            {
                case Polyline pl: j["vertices"] = new JArray(pl.Vertices.Select(v => new JArray(v.X, v.Y))); break;
                case Polyline3d p3: j["vertices"] = new JArray(p3.VertexList.Select(v => new JArray(v.Position.X, v.Position.Y, v.Position.Z))); break;
                case Table tb:
                    j["tableStyle"] = tb.TableStyleName;
                    j["cells"] = new JArray(tb.CellList.Select(r => new JArray(r.Select(c => c.TextString))));
                    j["columnWidths"] = new JArray(tb.Columns.Select(c => c.Width));
                    j["rowHeights"] = new JArray(tb.Rows.Select(r => r.Height));
                    break;
                case BlockReference br:
                    j["attributes"] = new JArray(br.AttributeCollection.Items.Select(a => { var o = new JObject(); foreach (var p in Props(typeof(AttributeReference))) o[p.Name] = Value(p.GetValue(a)); return o; }));
                    if (br.DynamicBlockReferencePropertyCollection.Count > 0)
                        j["dynamic"] = new JObject(br.DynamicBlockReferencePropertyCollection.Items.Select(d => new JProperty(d.PropertyName, d.Value)));
                    break;
                case SubDMesh sm:
                    j["meshVertices"] = new JArray(sm.Vertices.Select(v => new JArray(v.X, v.Y, v.Z)));
                    j["faces"] = new JArray(sm.FaceArray);
                    break;
            }
            if (e.XDataByApp.Count > 0)
                j["xdata"] = new JArray(e.XDataByApp.Select(a => new JArray(new JToken[] { a.Key }.Concat(a.Value.Select(v => (JToken)new JArray(v.TypeCode, v.Value))))));
            return j;
        }

        public static void Write(Database db, string path)
        {
            var j = new JObject
            {
                ["layers"] = new JArray(db.LayerTable.Records.Cast<LayerTableRecord>().Select(l => new JObject { ["name"] = l.Name, ["color"] = l.Color.ColorIndex, ["linetype"] = l.LinetypeName, ["lineweight"] = (int)l.LineWeight, ["locked"] = l.IsLocked })),
                ["linetypes"] = new JArray(db.LinetypeTable.Records.Select(r => r.Name)),
                ["textStyles"] = new JArray(db.TextStyleTable.Records.Cast<TextStyleTableRecord>().Select(t => new JObject { ["name"] = t.Name, ["font"] = t.FileName })),
                ["regApps"] = new JArray(db.RegAppTable.Records.Select(r => r.Name)),
                ["tableStyles"] = new JArray(db.TableStyleDictionary.Items.Keys),
                ["blocks"] = new JArray(db.BlockTable.Records.Cast<BlockTableRecord>().Where(b => !b.IsLayout).Select(b => new JObject
                {
                    ["name"] = b.Name,
                    ["dynamicProperties"] = new JArray(b.DynamicPropertyNames),
                    ["entities"] = new JArray(b.Entities.Where(e => !e.IsErased).Select(EntityToJson))
                })),
                ["entities"] = new JArray(db.ModelSpaceRecord.Entities.Where(e => !e.IsErased).Select(EntityToJson)),
            };
            File.WriteAllText(path, j.ToString(Formatting.Indented));
        }
    }
}
