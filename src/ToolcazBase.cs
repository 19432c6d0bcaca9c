/*
 * Reads name lists out of the active drawing's symbol tables, opens a settings form and a menu,
 * and draws a sample line. GetLayers, GetLinetypes and GetTextStyles share one pattern. Each takes
 * the active document's database and opens a transaction. It opens the table and each record
 * ForRead and collects each record's Name into an ArrayList. The using block then disposes the
 * transaction without Commit, which leaves the drawing unchanged. DrawTestLine instead opens model
 * space ForWrite and commits, so its line persists.
 */
using System;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using System.Collections;
using Autodesk.AutoCAD.Pipes;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.Customization;

namespace Caldaria.Toolcaz
{
    public class ToolcazBase
    {
        /// <summary>
        /// Public constant string; xx1 filters selections on the same literal value as the
        /// extended-data application name instead of referencing this field.
        /// </summary>
        public const string xData = "Caldaria";

        public void FormSettings()
        {
            // Show opens the form modeless, so this method returns at once while the form stays
            // open, unlike the ShowDialog call used for the login form.
            frmSetting frm = new frmSetting();
            frm.Show();
        }

        public ArrayList GetLayers()
        {
            ArrayList array = new ArrayList();

            // Each call works on whichever document is active at that moment; with no document
            // open MdiActiveDocument is null and reading Database throws.
            Document doc =
                Autodesk.AutoCAD.ApplicationServices.Core.Application.
                    DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                LayerTable lt =
                    tr.GetObject(db.LayerTableId, OpenMode.ForRead) as
                    LayerTable;
                // Names are added in the table's enumeration order; the list holds only strings,
                // but callers must cast its items because ArrayList is untyped.
                foreach (ObjectId id in lt)
                {
                    LayerTableRecord ltr =
                        tr.GetObject(id, OpenMode.ForRead) as
                        LayerTableRecord;
                    array.Add(ltr.Name);
                }
            }

            return array;
        }

        public ArrayList GetLinetypes()
        {
            ArrayList array = new ArrayList();

            Document doc =
                Autodesk.AutoCAD.ApplicationServices.Core.Application.
                    DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                LinetypeTable lt =
                    tr.GetObject(db.LinetypeTableId, OpenMode.ForRead) as
                    LinetypeTable;
                foreach (ObjectId id in lt)
                {
                    LinetypeTableRecord ltr =
                        tr.GetObject(id, OpenMode.ForRead) as
                        LinetypeTableRecord;
                    array.Add(ltr.Name);
                }
            }

            return array;
        }

        public ArrayList GetTextStyles()
        {
            ArrayList array = new ArrayList();

            Document doc =
                Autodesk.AutoCAD.ApplicationServices.Core.Application.
                    DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                TextStyleTable styleTable =
                    tr.GetObject(db.TextStyleTableId, OpenMode.ForRead) as
                    TextStyleTable;
                foreach (ObjectId id in styleTable)
                {
                    TextStyleTableRecord styleRecord =
                        tr.GetObject(id, OpenMode.ForRead) as
                        TextStyleTableRecord;
                    array.Add(styleRecord.Name);
                }
            }

            return array;
        }

        public void menu()
        {
            ToolcazMenu toolcazMenu = new ToolcazMenu();

            // Initialize runs straight after construction; the ToolcazMenu instance is only a
            // local and is not stored in this class.
            toolcazMenu.Initialize();
        }

        public void DrawTestLine()
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
            {
                try
                {
                    BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;

                    // Open model space for write
                    BlockTableRecord btr =
                        tr.GetObject(
                        bt[BlockTableRecord.ModelSpace],
                        OpenMode.ForWrite) as BlockTableRecord;

                    ed.WriteMessage("\nDibujar línea");
                    // The line runs from the origin to (100,100,0), a 45-degree diagonal of length
                    // about 141.42 in the XY plane.
                    Autodesk.AutoCAD.Geometry.Point3d pt1 = new Autodesk.AutoCAD.Geometry.Point3d(0, 0, 0);
                    Autodesk.AutoCAD.Geometry.Point3d pt2 = new Autodesk.AutoCAD.Geometry.Point3d(100, 100, 0);
                    Autodesk.AutoCAD.DatabaseServices.Line line = new Autodesk.AutoCAD.DatabaseServices.Line(pt1, pt2);
                    // Color index 1 is red in the AutoCAD Color Index, and setting it overrides
                    // the ByLayer color for this entity only.
                    line.ColorIndex = 1;
                    // AppendEntity gives the line its owner in model space first;
                    // AddNewlyCreatedDBObject then hands it to the transaction so Commit writes it
                    // and Abort discards it.
                    btr.AppendEntity(line);
                    tr.AddNewlyCreatedDBObject(line, true);
                    tr.Commit();
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage("Error: " + ex.Message);
                    // Abort rolls back the model space change, and the bare throw rethrows with
                    // the original stack so the caller still sees the failure after the
                    // command-line message.
                    tr.Abort();
                    throw;
                }
            }
        }


    }
}
