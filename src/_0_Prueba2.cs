/*
 * Registers AutoCAD commands through the CommandMethod attribute, each running independently when
 * typed at the command line. programando2 writes a circle and a point into model space in one
 * transaction and changes database-wide point display settings. xx1 prompts for a selection
 * restricted to one extended-data application name and reports the count. Other commands open a
 * modal login form, call a license helper or triangulate fixed points.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Caldaria.Toolcaz.LOGIN;
using System;
using System.Windows.Forms;
using System.ComponentModel;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Windows;
using DelaunatorSharp;

namespace Caldaria.Toolcaz
{
    public class _0_Prueba2
    {

        [CommandMethod("programando3")]
        public void programando3()
        {
        }

        [CommandMethod("programando2")]
        public void programando2()
        {
            // Creates a circle with extended entity data and a point
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                Circle circ = new Circle();
                circ.SetDatabaseDefaults();
                // The point placed later at (4,3,0) is 2 units from this center (2,3), inside the
                // 4.25 radius, so it is drawn within the circle.
                circ.Center = new Point3d(2, 3, 0);
                circ.Radius = 4.25;


                // The registered-application table is opened ForRead and passed with the
                // transaction to both SetXData calls, which run while the circle is not yet in the
                // database.
                RegAppTable rat = (RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForRead, false);
                Caldaria.Toolcaz.CAD.ClassAutocad.SetXData(tr, circ, "ALGO", rat);
                Caldaria.Toolcaz.CAD.ClassAutocad.SetXData(tr, circ, "ALGO2", rat);

                Autodesk.AutoCAD.DatabaseServices.DBPoint acPoint = new Autodesk.AutoCAD.DatabaseServices.DBPoint(new Point3d(4, 3, 0));
                acPoint.SetDatabaseDefaults();
                btr.AppendEntity(acPoint);
                tr.AddNewlyCreatedDBObject(acPoint, true);



                // PDMODE and PDSIZE are database-wide, so they change how every point in the
                // drawing is displayed, not only acPoint; a positive PDSIZE is an absolute size in
                // drawing units.
                db.Pdmode =  34;
                db.Pdsize = 1 ;


                // The circle is appended after the point, and neither becomes permanent until
                // Commit.
                btr.AppendEntity(circ);
                tr.AddNewlyCreatedDBObject(circ, true);
                tr.Commit();
            }
        }


        [CommandMethod("programando1")]
        public void programando1()
        {
            Toolcaz.UTILS.ClassLicenseToolcaz.ToolcazUpdateMetrics_SERVER();
        }


        [CommandMethod("tcaz_pass")]
        public void tcaz_pass()
        {
            frmLogin frm; 

            frm = new frmLogin();
            // ShowDialog is modal, so the command does not return until the login form is closed.
            frm.ShowDialog();
        }


        [CommandMethod("xx1")]
        public void xx1()
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            TypedValue[] filterlist = new TypedValue[1];
            // Selects only entities carrying extended data under the application name "Caldaria",
            // the same value as ToolcazBase.xData.
            filterlist[0] = new TypedValue((int)DxfCode.ExtendedDataRegAppName, "Caldaria");

            SelectionFilter filter = new SelectionFilter(filterlist);


            // GetSelection prompts the user, and entities without extended data under the filtered
            // application name are left out of the result.
            PromptSelectionResult result = doc.Editor.GetSelection(filter);
            if (result.Status == PromptStatus.OK)
            {
                MessageBox.Show(result.Value.Count.ToString());
                // The count appears first in a modal message box and only after it is closed on
                // the command line, filled in through the {0} format argument.
                ed.WriteMessage("Number of MyEntities found: {0}", result.Value.Count);
            }


        }



        [CommandMethod("delaunator")]
        public void TestDelaunator()
        {
            var points = new IPoint[]
            {
    new Point(0, 4),
    new Point(0, 0),
    new Point(3, 3),
    new Point(4, 1)
            };

            // The constructor runs the triangulation over the four points, and the resulting
            // object is kept only in this local.
            var delaunator = new Delaunator(points);  // Calculations performed

        }


    }
}
