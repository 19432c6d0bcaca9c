/*
 * Reads topography points (ID, X, Y, elevation) from an Excel worksheet, builds a Delaunay
 * triangulation of them in the XY plane and adds the result to model space as a subdivision mesh.
 * TriangulatePoints stores each triangle as a point triple in Triangles, and FindTriangleOfPoint2D
 * and CalculateZ read that list afterwards, so triangulation must run before any lookup or
 * interpolation. Two more commands walk the faces of meshes the user selects: one writes them as
 * SQL INSERT statements with one polygon per face, the other as a JSON array of vertex triples.
 * Errors and warnings collect in the message properties, and the Excel command shows them at the
 * end.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Globalization;
using System.Windows.Forms;
using System.Collections.Generic;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

using static Caldaria.Toolcaz.UTILS.ClassUtility;

namespace Caldaria.Toolcaz.UTILS
{
    internal class ClassTopographyDeprecado
    {
        #region "Variables globales"

        /// <summary>
        /// Upper limit on input points. TriangulatePoints rejects larger sets and sizes all of its
        /// working arrays from this value, whatever the real point count: maxpoints + 3 vertex
        /// slots, where the extra three hold the supertriangle corners, and maxpoints * 2 + 1 slots
        /// for triangles and for edges.
        /// </summary>
        private int maxpoints = 10000;
        
        /// <summary>
        /// Triangles from triangulation runs, each a list of three Point3d that carry their
        /// elevations. TriangulatePoints appends to this list without clearing it, and
        /// FindTriangleOfPoint2D and CalculateZ read it by position, so an index they return points
        /// into this list.
        /// </summary>
        public List<List<Point3d>> Triangles
        {
            get { return _triangles; }
            set { _triangles = value; }
        }


        #endregion

        #region "Propiedades"

        /// <summary>
        /// Error text built up by TriangulatePoints, with each message added after a leading
        /// newline. The concatenation works when the property is null because string + null yields
        /// the other operand, and CreateTIN treats null as no errors.
        /// </summary>
        public string MsgError { get; set; }
        /// <summary>
        /// Warnings about dropped duplicate points and thin triangles, appended with += and shown
        /// by CreateTIN under a Warnings heading.
        /// </summary>
        public string MsgWarning { get; set; }
        private List<List<Point3d>> _triangles = new List<List<Point3d>>();
        /// <summary>
        /// Set to true by TriangulatePoints when the point count is below 3 or above maxpoints;
        /// nothing in this class sets it back to false.
        /// </summary>
        public bool IsError = false;

        #endregion

        /// <summary>
        /// Finds the circumcentre of three XY points where the perpendicular bisectors of p1p2 and
        /// p2p3 cross, and writes it to xc and yc. On success r receives the squared circumradius,
        /// which the triangulation compares directly with squared distances. Returns false, with
        /// the centre at p1, when the points are collinear within a 1e-6 tolerance;
        /// TriangulatePoints counts such triangles as thin.
        /// </summary>
        public bool circum(double x1, double y1, double x2, double y2, double x3, double y3, ref double xc, ref double yc, ref double r)
        {
            bool result = true;
            double m1, m2;
            double xc21, yc21, xc32, yc32;
            // All three y values are equal within 1e-6, so both bisectors are vertical and never
            // meet.
            if (Math.Abs(y1 - y2) < 0.000001 && Math.Abs(y2 - y3) < 0.000001)
            {
                result = false;
                xc = x1;
                yc = y1;
                r = 1e+12;
            }
            else
            {
                // p1 and p2 share y, so their bisector is the vertical line x = (x1 + x2) / 2, and
                // the centre is where the bisector of p2p3 (slope m2 through its midpoint) crosses
                // it. Example: p1 (0,0), p2 (2,0), p3 (0,2) give m2 = 1 and midpoint (1,1), so xc
                // = 1, yc = 1, and the last step sets r = 2.
                if (Math.Abs(y2 - y1) < 0.000001)
                {
                    m2 = -(x3 - x2) / (y3 - y2);
                    xc32 = (x2 + x3) / 2.0;
                    yc32 = (y2 + y3) / 2.0;
                    xc = (x2 + x1) / 2.0;
                    yc = m2 * (xc - xc32) + yc32;
                }
                else if (Math.Abs(y3 - y2) < .000001)
                {
                    // Mirror case: p2 and p3 share y, so xc is their middle x and yc comes from
                    // the bisector of p1p2. The earlier checks ensure y2 - y1 is not near zero
                    // here, so m1 is finite.
                    m1 = -(x2 - x1) / (y2 - y1);
                    xc21 = (x1 + x2) / 2.0;
                    yc21 = (y1 + y2) / 2.0;
                    xc = (x3 + x2) / 2.0;
                    yc = m1 * (xc - xc21) + yc21;
                }

                else
                {
                    // No pair shares y. m1 and m2 are the slopes of the two bisectors, each the
                    // negative reciprocal of its edge's slope.
                    m1 = -(x2 - x1) / (y2 - y1);
                    m2 = -(x3 - x2) / (y3 - y2);
                    // Equal bisector slopes mean the bisectors are parallel, which happens when
                    // the points lie on one line, for example (0,0), (0,1), (0,2), where both
                    // slopes are 0.
                    if (Math.Abs(m1 - m2) < .000001)
                    {
                        result = false;
                        xc = x1;
                        yc = y1;
                        r = 1e+12;
                    }
                    else
                    {
                        xc21 = (x1 + x2) / 2.0;
                        xc32 = (x2 + x3) / 2.0;
                        yc21 = (y1 + y2) / 2.0;
                        yc32 = (y2 + y3) / 2.0;
                        // Solves m1 (x - xc21) + yc21 = m2 (x - xc32) + yc32 for x, then takes y
                        // from the first bisector. Example: p1 (0,0), p2 (4,2), p3 (2,4) give m1 =
                        // -2, m2 = 1 and midpoints (2,1) and (3,3), so xc = (-4 - 3 + 3 - 1) / -3
                        // = 5/3, yc = 5/3, and r later becomes 50/9.
                        xc = (m1 * xc21 - m2 * xc32 + yc32 - yc21) / (m1 - m2);
                        yc = m1 * (xc - xc21) + yc21;
                    }
                }
            }
            // Unless the points are nearly collinear, r is the squared distance from p2 to the
            // centre. Collinear points keep the 1e12 radius, so any later point removes them.
            double dx = x2 - xc;
            double dy = y2 - yc;
            if (result) r = dx * dx + dy * dy;
            return result;
        }


        /// <summary>
        /// Command TCAZ_TIN asks for an Excel file and reads the TOPOGRAPHY sheet from the path
        /// CreateCopyFile returns. It checks the columns and cell types, turns each row into a
        /// Point3d and triangulates the points into a drawn mesh. Any validation failure saves a
        /// report and stops before drawing, and the finally block writes the outcome line in every
        /// case that reaches the try.
        /// </summary>
        [CommandMethod("TCAZ_TIN")]
        public void CreateTIN()
        {
            string mPathFileExcel = Utilities.GetPathFile("Archivo Excel con topografía");
            if (mPathFileExcel == null) return;
            // ClassOLEDB opens the path returned here, and DeleteCopyFile receives the same path
            // in the catch and finally blocks. A null result ends the command before anything is
            // opened.
            string mTempFileExcel = Utilities.CreateCopyFile(mPathFileExcel);
            if (mTempFileExcel == null) return;

            // Instancia de conexion a excel
            ClassOLEDB mOLEDB = new ClassOLEDB(mTempFileExcel, ClassOLEDB.ModeFile.fileRead);
            // This check comes before the try block, so returning here skips the finally cleanup;
            // the meter and the message filter have not been created yet.
            if (mOLEDB.IsError == true)
            {
                MessageBox.Show("Error al leer el archivo de Excel", "Advertencia",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            bool _isFailed = false;
            // Contador de ticks de tiempo de carga
            int mThreadSleepTime = 5;
            Document mDocument = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database mDatabase = mDocument.Database;
            Editor mEditor = mDocument.Editor;

            ProgressMeter mProgress = new ProgressMeter();
            mProgress.Start("Cargando archivo de Excel:");

            MyMessageFilter message_filter = new MyMessageFilter();
            // The filter is registered before the try and removed in both the catch and the
            // finally blocks.
            System.Windows.Forms.Application.AddMessageFilter(message_filter);

            DataRowCollection mRowsCol = null;
            Dictionary<string, bool> mFields = new Dictionary<string, bool>();

            try
            {

                // A new meter with a limit of 2 takes the variable's place, and the cleanup calls
                // Stop and Dispose on this second meter.
                mProgress = new ProgressMeter();
                mProgress.SetLimit(2);
                mProgress.Start("Validando Excel:");

                // Validar datos de excel en DataSet:
                // Alimentar DataSet con los datos de Excel
                // Validación de campos existentes en la hoja de Excel
                // Validación de campos vacíos en la hoja Excel
                Dictionary<string, string> mSchemaTopo;
                // nameof yields the enum member name itself, TOPOGRAPHY. It is used as the sheet
                // name to validate and, with the $ suffix that OLE DB uses for worksheets, in the
                // query below.
                string dataSheetName = nameof(ClassOLEDB.SheetMAPPING.TOPOGRAPHY);
                bool exist = mOLEDB.ValidateExistSheet(dataSheetName);
                if (exist)
                {
                    // The four required columns start as false and ALL_COLUMNS starts as true; the
                    // ALL_COLUMNS value in the dictionary that ValidateColumns returns decides
                    // whether any data is read.
                    mFields = new Dictionary<string, bool>
                    {
                        { "ID", false },
                        { "X_COORD", false },
                        { "Y_COORD", false },
                        { "ELEVATION", false },
                        { "ALL_COLUMNS", true }
                    };
                    mFields = mOLEDB.ValidateColumns(dataSheetName, mFields);
                    // If the key were absent, TryGetValue would leave allColumnsFound false, so a
                    // missing entry is treated the same as missing columns.
                    mFields.TryGetValue("ALL_COLUMNS", out bool allColumnsFound);

                    if (allColumnsFound)
                    {
                        mFields.TryGetValue("ALL_COLUMNS", out  allColumnsFound);
                        if (allColumnsFound)
                        {
                            // Extración de datos
                            string sqlSelect = @"SELECT
                                        TOPO.ID, 
                                        TOPO.X_COORD, 
                                        TOPO.Y_COORD,
                                        TOPO.ELEVATION 
                                     FROM [" + nameof(ClassOLEDB.SheetMAPPING.TOPOGRAPHY) + @"$] TOPO
                                        WHERE TOPO.ID IS NOT NULL OR TOPO.ID <> '';";
                            // The WHERE clause drops rows whose ID cell is null, and the remaining
                            // rows land in the first table of MyDataSet, one row per point.
                            mOLEDB.CreateDataSet(sqlSelect);
                            mRowsCol = mOLEDB.MyDataSet.Tables[0].Rows;
                            // Validación de tipos de datos
                            mSchemaTopo = new Dictionary<string, string>
                            {
                                ["ID"] = "string",
                                ["X_COORD"] = "double",
                                ["Y_COORD"] = "double",
                                ["ELEVATION"] = "double"
                            };
                            
                            // The outcome of this check is read through mOLEDB.IsError after the
                            // meter step. X_COORD, Y_COORD and ELEVATION must parse as double for
                            // the conversion loop below to succeed.
                            mOLEDB.ValidateDataSet(dataSheetName, mRowsCol, mSchemaTopo);
                        }
                    }
                }

                mProgress.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(mThreadSleepTime);
                mProgress.Stop();
                // IsError reflects all of the checks above. The return still passes through
                // finally, which closes the connection, deletes the copy and prints the not-drawn
                // message because _isFailed is now true.
                if (mOLEDB.IsError)
                {
                    // Generar reporte
                    mOLEDB.SaveReport();
                    mEditor.WriteMessage("\nArchivo reporte: {0}", mOLEDB.FilePathReport);
                    _isFailed = true;
                    mProgress.Stop();
                    // Abortar proceso
                    return;
                }

                // Construccion de la malla 3D
                // Preparando lista de puntos 3D
                int _numRowsCol = mRowsCol.Count;
                // z fills mPoints3D in the order the rows are enumerated, one point per row, with
                // ELEVATION as the Z coordinate.
                int z = 0;
                // Convertir los datos ordenados en objetos 3D tipo punto
                Point3d[] mPoints3D = new Point3d[_numRowsCol];
                foreach (DataRow row in mRowsCol)
                {
                    Point3d nPoint = new Point3d(Convert.ToDouble(row["X_COORD"].ToString().Trim()),
                                                 Convert.ToDouble(row["Y_COORD"].ToString().Trim()),
                                                 Convert.ToDouble(row["ELEVATION"].ToString().Trim()));
                    mPoints3D[z] = nPoint;
                    z++;
                }

                // Triangulation also draws the mesh. Its own problems, such as fewer than 3 or
                // more than maxpoints points, come back only through MsgError and MsgWarning.
                TriangulatePoints(mPoints3D, true);

                // Muestra los mensajes de error y warnings
                string message = string.Empty;
                // Errors come first and warnings follow after a newline; the dialog and the editor
                // message appear only when at least one of them is set.
                if (MsgError != null)
                {
                    message = "Errores: \n" + MsgError;
                }
                if (MsgWarning != null)
                {
                    message += (message != string.Empty ? "\n" : "") + "Warnings: \n" + MsgWarning;
                }

                if (message != string.Empty)
                {
                    mEditor.WriteMessage("\n{0}", message);
                    MessageBox.Show(message, "Reporte",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (System.Exception ex)
            {
                // Cleanup runs here and again in finally, which still executes after this block.
                mProgress.Stop();
                mProgress.Dispose();
                mOLEDB.CloseConnection();
                Utilities.DeleteCopyFile(mTempFileExcel);
                System.Windows.Forms.Application.RemoveMessageFilter(message_filter);
                MessageBox.Show(ex.Message);
            }
            finally
            {
                mProgress.Stop();
                mProgress.Dispose();
                mOLEDB.CloseConnection();
                Utilities.DeleteCopyFile(mTempFileExcel);
                System.Windows.Forms.Application.RemoveMessageFilter(message_filter);

                // The status depends only on _isFailed and mOLEDB.IsError; messages from
                // TriangulatePoints were already shown above.
                if (_isFailed || mOLEDB.IsError)
                {
                    mEditor.WriteMessage("\n{0}", "Error: Archivo no dibujado!!!");
                }
                else
                {
                    mEditor.WriteMessage("\nReporte: {0}", "Proceso terminado!!!");
                }
            }
        }
        /// <summary>
        /// Command TCAZ_TIN_MYSQL lets the user select meshes and writes one SQL INSERT per face
        /// into the topo_tin table. Each row holds the face outline as a WKT polygon passed to
        /// GeomFromText with SRID 0, and the Z of the face's first three vertices in ZA, ZB and ZC.
        /// </summary>
        [CommandMethod("TCAZ_TIN_MYSQL")]
        public void ExportTIN_To_MYSQL()
        {
            Document mDocument = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database mDatabase = mDocument.Database;
            ProgressMeter mProgress = new ProgressMeter();
            StringBuilder mStructure = new StringBuilder();
            StringBuilder mStructurePoly = new StringBuilder();
            StreamWriter outputFile = null;
            try
            {
                using (DocumentLock mDocumentLock = mDocument.LockDocument())
                {
                    // The transaction is only read from and is never committed; disposing it ends
                    // it.
                    using (Transaction mTx = mDatabase.TransactionManager.StartTransaction())
                    {
                        // Seleccionar todos los TIN en el plano
                        TypedValue[] mFilterType = new TypedValue[1] { new TypedValue((int)DxfCode.Start, "MESH") };
                        SelectionFilter mFilter = new SelectionFilter(mFilterType);
                        // The DXF start filter MESH limits the pick to mesh entities. outputFile
                        // is created only when the selection succeeds, so it stays null if the
                        // user cancels, and the finally block then reports a failed export.
                        PromptSelectionResult selMeshes = mDocument.Editor.GetSelection(mFilter);
                        if (selMeshes.Status == PromptStatus.OK)
                        {
                            // Crear archivo SQL
                            outputFile = ClassOLEDB.CreateTextFile("TIN_SQL.sql", "SQL File | *.sql");
                            int numOfTIN = 0;
                            SelectionSet curSel = selMeshes.Value;
                            foreach (SelectedObject selObject in curSel)
                            {
                                if (selObject != null)
                                {
                                    // Objects that do not cast to SubDMesh give null through as
                                    // and are skipped; each mesh gets its own meter sized to its
                                    // face count.
                                    SubDMesh mMesh = mTx.GetObject(selObject.ObjectId, OpenMode.ForRead)
                                     as SubDMesh;
                                    if (mMesh != null)
                                    {
                                        mProgress = new ProgressMeter();
                                        mProgress.SetLimit(mMesh.NumberOfFaces);
                                        numOfTIN++;
                                        mProgress.Start("Analizando TIN: " + numOfTIN);

                                        // FaceArray is a flat list in which each face is its
                                        // vertex count followed by that many vertex indices, for
                                        // example 3,0,1,2,3,2,1,3 for two triangles; i jumps by
                                        // count + 1 to reach the next face's count.
                                        int[] mListTopology = mMesh.FaceArray.ToArray();
                                        int faceVertexCount = 0;
                                        int mPolys = 0;
                                        double mZA = 0;
                                        double mZB = 0;
                                        double mZC = 0;
                                        for (int i = 0; i < mListTopology.Length; i += faceVertexCount + 1)
                                        {
                                            mPolys++;
                                            mStructure.Append("INSERT INTO `topo_tin` (`TRIANGLE`,`ZA`,`ZB`,`ZC`) VALUES(GeomFromText('POLYGON((");
                                            faceVertexCount = mListTopology[i];
                                            // vertexLetter is an int that holds a char code. A, B
                                            // and C label the first three vertices of the face;
                                            // any later vertex matches no case and sets no Z.
                                            int vertexLetter = 'A';
                                            for (int j = i + 1; j <= i + faceVertexCount; j++)
                                            {
                                                switch (vertexLetter)
                                                {
                                                    // The first vertex's X and Y are saved in
                                                    // mStructurePoly so they can be repeated at the end,
                                                    // which closes the WKT ring as the format requires.
                                                    case 'A':
                                                        mZA = mMesh.Vertices[mListTopology[j]].Z;
                                                        mStructurePoly.Clear();
                                                        mStructurePoly.Append(mMesh.Vertices[mListTopology[j]].X.ToString(CultureInfo.InvariantCulture) + " " +
                                                                                 mMesh.Vertices[mListTopology[j]].Y.ToString(CultureInfo.InvariantCulture));
                                                        break;
                                                    case 'B':
                                                        mZB = mMesh.Vertices[mListTopology[j]].Z;
                                                        break;
                                                    case 'C':
                                                        mZC = mMesh.Vertices[mListTopology[j]].Z;
                                                        break;
                                                }

                                                // InvariantCulture keeps a dot as the decimal
                                                // separator whatever the system locale is, which SQL
                                                // and WKT text need.
                                                mStructure.Append(mMesh.Vertices[mListTopology[j]].X.ToString(CultureInfo.InvariantCulture) + " " + 
                                                                     mMesh.Vertices[mListTopology[j]].Y.ToString(CultureInfo.InvariantCulture) + " ,");
                                                vertexLetter++;
                                            }
                                            // Closes the ring and appends the three elevations.
                                            // For a triangle (0,0,5), (1,0,6), (0,1,7) the
                                            // statement ends with VALUES(GeomFromText('POLYGON((0
                                            // 0 ,1 0 ,0 1 ,0 0))', 0),5,6,7);
                                            mStructure.Append(mStructurePoly + "))', 0),");
                                            mStructure.Append(mZA.ToString(CultureInfo.InvariantCulture));
                                            mStructure.Append(",");
                                            mStructure.Append(mZB.ToString(CultureInfo.InvariantCulture));
                                            mStructure.Append(",");
                                            mStructure.Append(mZC.ToString(CultureInfo.InvariantCulture));
                                            mStructure.Append(");");

                                            mProgress.MeterProgress();
                                            System.Windows.Forms.Application.DoEvents();
                                            // UserBreak reports that the user cancelled. The throw
                                            // sends control to the catch, and the statements
                                            // gathered for the current mesh are never written.
                                            if (HostApplicationServices.Current.UserBreak()) throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.UserBreak, "Cancelado por el usuario");
                                        }
                                        // All statements for one mesh go out as a single line,
                                        // separated only by their closing semicolons, and the
                                        // buffer is cleared for the next mesh.
                                        outputFile.WriteLine(mStructure);
                                        mStructure.Clear();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // finally still runs after this return; if the file had been created, it is closed
                // and the finished message is shown as well.
                mProgress.Stop();
                mProgress.Dispose();
                MessageBox.Show(ex.Message);
                mDocument.Editor.WriteMessage("\n{0}", ex.Message);
                return;
            }
            finally
            {
                mProgress.Stop();
                mProgress.Dispose();
                if (outputFile != null)
                {
                    outputFile.Close();
                    MessageBox.Show("Proceso terminado", "Estado",
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                    mDocument.Editor.WriteMessage("\n{0}", "Proceso terminado...");
                }
                else
                {
                    MessageBox.Show("TIN no se pudo exportar", "Error",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    mDocument.Editor.WriteMessage("\n{0}", "TIN no se pudo exportar");
                }
            }
        }
        /// <summary>
        /// Command TCAZ_TIN_JSON writes the faces of the selected meshes into one JSON array. Each
        /// face becomes an object with keys a, b and c for its first three vertices, each holding
        /// x, y and z.
        /// </summary>
        [CommandMethod("TCAZ_TIN_JSON")]
        public void ExportTIN_To_JSON()
        {
            Document mDocument = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database mDatabase = mDocument.Database;
            ProgressMeter mProgress = new ProgressMeter();
            StringBuilder mStructure = new StringBuilder();
            StreamWriter outputFile = null;
            try
            {
                using (DocumentLock mDocumentLock = mDocument.LockDocument())
                {
                    using (Transaction mTx = mDatabase.TransactionManager.StartTransaction())
                    {
                        // Seleccionar todos los TIN en el plano
                        TypedValue[] mFilterType = new TypedValue[1] { new TypedValue((int)DxfCode.Start, "MESH") };
                        SelectionFilter mFilter = new SelectionFilter(mFilterType);
                        PromptSelectionResult selMeshes = mDocument.Editor.GetSelection(mFilter);
                        if (selMeshes.Status == PromptStatus.OK)
                        {
                            // Crear archivo JSON
                            outputFile = ClassOLEDB.CreateTextFile("TIN_JSON.json", "JSON File | *.json");
                            // The whole array is built in memory and written in one call after the
                            // last mesh, so a cancel leaves the created file without this content.
                            mStructure.Append("[");
                            int numOfTIN = 0;
                            SelectionSet curSel = selMeshes.Value;
                            foreach (SelectedObject selObject in curSel)
                            {
                                if (selObject != null)
                                {
                                    SubDMesh mMesh = mTx.GetObject(selObject.ObjectId, OpenMode.ForRead)
                                     as SubDMesh;
                                    if (mMesh != null)
                                    {
                                        mProgress = new ProgressMeter();
                                        mProgress.SetLimit(mMesh.NumberOfFaces);
                                        numOfTIN++;
                                        mProgress.Start("Analizando TIN: " + numOfTIN);

                                        int[] mListTopology = mMesh.FaceArray.ToArray();
                                        int faceVertexCount = 0;
                                        int mPolys = 0;
                                        for (int i = 0; i < mListTopology.Length; i += faceVertexCount + 1)
                                        {
                                            mStructure.Append("{");
                                            mPolys++;
                                            faceVertexCount = mListTopology[i];
                                            int vertexLetter = 'A';
                                            for (int j = i + 1; j <= i + faceVertexCount; j++)
                                            {
                                                switch (vertexLetter)
                                                {
                                                    case 'A':
                                                        mStructure.Append("\"a\":");
                                                        break;
                                                    case 'B':
                                                        mStructure.Append("\"b\":");
                                                        break;
                                                    case 'C':
                                                        mStructure.Append("\"c\":");
                                                        break;
                                                }
                                                mStructure.Append("{");
                                                mStructure.Append("\"x\":");
                                                mStructure.Append(mMesh.Vertices[mListTopology[j]].X.ToString(CultureInfo.InvariantCulture));
                                                mStructure.Append(",");
                                                mStructure.Append("\"y\":");
                                                mStructure.Append(mMesh.Vertices[mListTopology[j]].Y.ToString(CultureInfo.InvariantCulture));
                                                mStructure.Append(",");
                                                mStructure.Append("\"z\":");
                                                mStructure.Append(mMesh.Vertices[mListTopology[j]].Z.ToString(CultureInfo.InvariantCulture));
                                                mStructure.Append("}");
                                                // The comma separates vertices and is left out after
                                                // c, so a triangle yields
                                                // {"a":{...},"b":{...},"c":{...}}.
                                                if (vertexLetter != 'C') mStructure.Append(",");
                                                vertexLetter++;
                                            }
                                            mStructure.Append("}");
                                            // Every face gets a trailing comma except the last
                                            // face of the last mesh. With two meshes of two faces
                                            // each, faces 1 to 3 get one because mPolys or
                                            // numOfTIN differs from its total; the fourth has
                                            // mPolys = 2 and numOfTIN = 2 = curSel.Count and gets
                                            // none. numOfTIN counts only objects that opened as
                                            // SubDMesh.
                                            if (mPolys != mMesh.NumberOfFaces || numOfTIN != curSel.Count) mStructure.Append(",");
                                            

                                            mProgress.MeterProgress();
                                            System.Windows.Forms.Application.DoEvents();

                                            if (HostApplicationServices.Current.UserBreak()) throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.UserBreak, "Cancelado por el usuario");
                                        }                                        
                                    }
                                }
                            }
                            mStructure.Append("]");
                            // Write sends the whole array without a trailing newline; the file is
                            // closed in finally.
                            outputFile.Write(mStructure);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // As in the SQL export, finally runs after this return and still closes a file
                // that was created.
                mProgress.Stop();
                mProgress.Dispose();
                MessageBox.Show(ex.Message);
                mDocument.Editor.WriteMessage("\n{0}", ex.Message);
                return;
            }
            finally
            {
                mProgress.Stop();
                mProgress.Dispose();
                if (outputFile != null)
                {
                    outputFile.Close();
                    MessageBox.Show("Proceso terminado", "Estado",
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                    mDocument.Editor.WriteMessage("\n{0}", "Proceso terminado...");
                }
                else
                {
                    MessageBox.Show("TIN no se pudo exportar", "Error",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    mDocument.Editor.WriteMessage("\n{0}", "TIN no se pudo exportar");
                }
            }
        }

        /// <summary>
        /// Triangula los puntos de topografía (Delaunay), crea la malla en el espacio modelo
        /// y almacena los triángulos resultantes.
        /// </summary>
        /// <param name="mPoints"></param>
        /// <param name="drawTriangles"></param>
        public void TriangulatePoints(Point3d[] mPoints, bool drawTriangles = true)
        {
                // nv is the working vertex count. It shrinks as duplicates are dropped, every
                // later loop uses it, and indices nv to nv + 2 become the supertriangle corners.
                int nv = mPoints.Length;
                if (nv < 3)
                {
                    IsError = true;
                    MsgError = MsgError+"\nSe debe definir mínimo 3 puntos de topografía para realizar una interpolación";
                    return;
                }
                if (nv > maxpoints)
                {
                    IsError = true;
                    MsgError = MsgError+string.Format("\nEl número de puntos de topografía no puede ser superior a {0}", maxpoints);
                    return;
                }

                int cur_dv; //number of vertices in triangulation

                // Variable que almacena la cuenta de puntos repetidos
                int pointOnPoint = 0;

                //current triangulation
                double[] vc_x = new double[maxpoints + 3];  //vertex coordinates
                double[] vc_y = new double[maxpoints + 3];
                double[] vc_z = new double[maxpoints + 3];

                // Triangle j is spread across v_a, v_b and v_c, which hold vertex indices into
                // vc_*, and v_xc, v_yc and v_r, which hold its circumcentre and squared radius.
                // Only the first cur_dv entries are live, and a removal copies the last live entry
                // into the freed slot.
                int[] v_a = new int[(maxpoints * 2 + 1)];        //triangle vertex indices
                int[] v_b = new int[(maxpoints * 2 + 1)];
                int[] v_c = new int[(maxpoints * 2 + 1)];

                double[] v_xc = new double[(maxpoints * 2 + 1)]; //triangle circumcenters
                double[] v_yc = new double[(maxpoints * 2 + 1)];
                double[] v_r = new double[(maxpoints * 2 + 1)]; //triangle circumradii squared


                //arrays to contain the x and y locations
                double xmin;
                double xmax;
                double ymax;
                double ymin;
                double dx;
                double dy;
                double xmid;
                double ymid;

                int edge_count;

                // Edge buffer for one insertion, holding the three directed edges of every
                // triangle removed for the current point; edge_count is reset for each point.
                int[] edge_from = new int[(maxpoints * 2 + 1)];
                int[] edge_to = new int[(maxpoints * 2 + 1)];


                //COPIAR TOPOGRAFIA
                int j = 0;
                // Copies the points and drops any whose X and Y equal those of an earlier kept
                // point, so the first point's Z wins. On a match, i and nv both drop by one and
                // the next source point overwrites that slot. Example: (0,0), (1,0), (0,0) end
                // with nv = 2 and pointOnPoint = 1.
                for (int i = 0; i < nv; i++)
                {
                    vc_x[i] = mPoints[j].X;
                    vc_y[i] = mPoints[j].Y;
                    vc_z[i] = mPoints[j].Z;
                    int k = 0;
                    while (k < i)
                    {
                        if (vc_x[i] == vc_x[k] && vc_y[i] == vc_y[k])
                        {
                            i--;
                            nv--;
                            pointOnPoint++;
                        }
                        k++;
                    }
                    j++;
                }
                if (pointOnPoint > 0)
                {
                    MsgWarning += string.Format("{0} punto(s) no fueron tenidos en cuenta porque se repetían espacialmente.", pointOnPoint);
                }

                #region "Triángulo envolvente"
                //find the maximum and minimum vertex bounds.
                //This is to allow calculation of the bounding triangle
                xmin = vc_x[0];
                xmax = xmin;
                ymin = vc_y[0];
                ymax = ymin;
                j = 0;
                for (int i = 0; i < nv; i++)
                {
                    if (vc_x[i] < xmin) xmin = vc_x[i];
                    if (vc_x[i] > xmax) xmax = vc_x[i];
                    if (vc_y[i] < ymin) ymin = vc_y[i];
                    if (vc_y[i] > ymax) ymax = vc_y[i];
                }

                // dx + dy and the midpoint size the supertriangle, whose corners sit far outside
                // the bounding box so that every point lies inside its circumcircle. Example:
                // bounds 0 to 10 on both axes give dx + dy = 20 and mid (5,5), so the corners are
                // (-1895,-1095), (1905,-1095) and (5,2105), all at Z 0, in counter-clockwise
                // order.
                dx = xmax - xmin;
                dy = ymax - ymin;
                xmid = (xmax + xmin) / 2.0;
                ymid = (ymax + ymin) / 2.0;

                //set up the supertriangle
                //This is a triangle which encompasses all the sample points.
                //The supertriangle coordinates are added to the end of the
                //vertex list. The supertriangle is the first triangle in
                //the triangle list.
                vc_x[nv + 0] = xmid - 90 * (dx + dy) - 100;
                vc_y[nv + 0] = ymid - 50 * (dx + dy) - 100;
                vc_z[nv + 0] = 0.0;
                v_a[0] = nv + 0;
                vc_x[nv + 1] = xmid + 90 * (dx + dy) + 100;
                vc_y[nv + 1] = ymid - 50 * (dx + dy) - 100;
                vc_z[nv + 1] = 0.0;
                v_b[0] = nv + 1;
                vc_x[nv + 2] = xmid;
                vc_y[nv + 2] = ymid + 100 * (dx + dy + 1);
                vc_z[nv + 2] = 0.0;
                v_c[0] = nv + 2;
                // The supertriangle is the only live triangle at the start, and its circumcircle
                // is computed next like any other.
                cur_dv = 1;

                //find all perpendicular vectors and distances for the initial triangle
                circum(vc_x[v_a[0]], vc_y[v_a[0]], vc_x[v_b[0]], vc_y[v_b[0]], vc_x[v_c[0]], vc_y[v_c[0]], ref v_xc[0], ref v_yc[0], ref v_r[0]);
                #endregion

                // Counts new triangles whose points circum found collinear; the count is reported
                // as thin triangles once the mesh is built.
                int localWarningCount = 0;
                // Calcula la triangulación
                for (int i = 0; i < nv; i++) //go through Points from begining to end
                {
                    // Bowyer-Watson insertion: each point removes every triangle whose
                    // circumcircle contains it, then fills the hole with triangles that join the
                    // hole's boundary edges to the point.
                    double xp = vc_x[i];
                    double yp = vc_y[i];
                    edge_count = 0;//the edge buffer is cleared for use
                    for (j = 0; j < cur_dv; j++) //go through Delaunay Triangles checking coordinates
                    {
                        double dist_x = v_xc[j] - xp;
                        double dist_y = v_yc[j] - yp;
                        // The test is strict and works on squared values, so a point lying exactly
                        // on a circumcircle leaves that triangle in place.
                        if (dist_x * dist_x + dist_y * dist_y - v_r[j] < 0) // add Point to forming list of ts not containing point
                        {
                            //3 new edges are added and the triangle is flagged for deletion
                            edge_from[edge_count] = v_a[j];
                            edge_to[edge_count] = v_b[j];
                            edge_count++; // Actualiza contador de lados
                            edge_from[edge_count] = v_b[j];
                            edge_to[edge_count] = v_c[j];
                            edge_count++;
                            edge_from[edge_count] = v_c[j];
                            edge_to[edge_count] = v_a[j];
                            edge_count++;
                            // Removal moves the last live triangle into slot j, and j-- makes the
                            // loop test the moved triangle as well, so none is skipped.
                            cur_dv--;//triangle no longer added as hasn't been cleared of Points yet
                            v_a[j] = v_a[cur_dv];//the triangle equivilant in the list is then shifted to where the deleted triangle was
                            v_b[j] = v_b[cur_dv];
                            v_c[j] = v_c[cur_dv];
                            v_xc[j] = v_xc[cur_dv];
                            v_yc[j] = v_yc[cur_dv];
                            v_r[j] = v_r[cur_dv];
                            j--;
                        }
                    }

                    //delete duplicate edges
                    // Compara punto contra punto los lados encontrados
                    for (j = 0; j < (edge_count - 1); j++)
                    {
                        // An edge shared by two removed triangles lies inside the hole. The match
                        // looks for the reversed edge, from[j] = to[k] and to[j] = from[k], which
                        // is the direction a shared edge has in two neighbours with the same
                        // winding; both copies are set to -1, leaving only the boundary of the
                        // hole.
                        int k = j + 1;
                        while (k < edge_count)
                        {
                            if (edge_from[j] == edge_to[k] && edge_to[j] == edge_from[k])
                            {
                                edge_from[j] = -1;
                                edge_to[j] = -1;
                                edge_from[k] = -1;
                                edge_to[k] = -1;
                            }
                            k++;
                        }
                    }

                    // Each remaining edge plus point i becomes a new triangle written at cur_dv,
                    // so a hole bounded by k edges is refilled with k triangles.
                    for (j = 0; j < edge_count; j++)// create the new Triangles
                    {
                        if (edge_from[j] < 0 || edge_to[j] < 0) continue; // Se continua si los puntos fueron eliminados de edge_from o edge_to

                        v_a[cur_dv] = edge_from[j];
                        v_b[cur_dv] = edge_to[j];
                        v_c[cur_dv] = i;

                        // circum stores the new triangle's centre and squared radius in the same
                        // slot. A false result still keeps the triangle, with radius 1e12.
                        bool isWellShaped = circum(vc_x[v_a[cur_dv]], vc_y[v_a[cur_dv]], vc_x[v_b[cur_dv]], vc_y[v_b[cur_dv]], vc_x[v_c[cur_dv]], vc_y[v_c[cur_dv]],
                                                   ref v_xc[cur_dv], ref v_yc[cur_dv], ref v_r[cur_dv]);
                        //find the circumcenters of the new Triangles
                        if (!isWellShaped)  // Cuenta los triángulos muy delgados
                        {
                            localWarningCount++;
                        }
                        cur_dv++;
                    }
                }
                #region "Limpiar triángulos"
                // Eliminar triángulos
                for (int i = 0; i < cur_dv; i++)
                {
                    // Triangles that touch any supertriangle corner (index nv or above) are
                    // dropped with the same swap-and-recheck step as during insertion, so what
                    // remains covers only the input points.
                    if (v_a[i] >= nv || v_b[i] >= nv || v_c[i] >= nv) // Elimina el triangulo que no sea en la topografia
                    {
                        cur_dv--;
                        v_a[i] = v_a[cur_dv];
                        v_b[i] = v_b[cur_dv];
                        v_c[i] = v_c[cur_dv];
                        v_xc[i] = v_xc[cur_dv];
                        v_yc[i] = v_yc[cur_dv];
                        v_r[i] = v_r[cur_dv];
                        i--;
                    }
                }

                //// importa solo la triangulación y no todo mesh
                SubDMesh mAuxMesh = new SubDMesh();
                // Only the first nv vertices go into the mesh, so the supertriangle corners are
                // left out. The face indices refer to these same positions. Triangles is filled
                // from these lists below, once the mesh is closed with the transaction.
                Point3dCollection mVertexs = new Point3dCollection();
                Int32Collection mFaces = new Int32Collection();
                // The active document is locked for the write to model space, and the mesh is
                // built inside the transaction even when it is not drawn.
                Document mDocument = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                Database mDatabase = mDocument.Database;
                using (DocumentLock mDocumentLock = mDocument.LockDocument())
                {
                    using (Transaction mTx = mDatabase.TransactionManager.StartTransaction())
                    {
                        BlockTable mBlockTable = (BlockTable)mTx.GetObject(mDatabase.BlockTableId, OpenMode.ForRead);
                        BlockTableRecord mModelo = mTx.GetObject(mBlockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite)
                         as BlockTableRecord;

                        for (int i = 0; i < nv; i++)
                        {
                            // Agregar los puntos de la topografía
                            mVertexs.Add(new Point3d(vc_x[i], vc_y[i], vc_z[i]));
                        }
                        // Each face is written as the count 3 followed by its three vertex
                        // indices, the layout SetSubDMesh reads and the export commands walk.
                        for (int i = 0; i < cur_dv; i++) // actual TIN
                        {
                            mFaces.Add(3);
                            mFaces.Add(v_a[i]);
                            mFaces.Add(v_b[i]);
                            mFaces.Add(v_c[i]);
                        }
                        mAuxMesh.SetDatabaseDefaults();
                        // The last argument is the smoothing level; 0 keeps the faces flat,
                        // exactly as triangulated.
                        mAuxMesh.SetSubDMesh(mVertexs, mFaces, 0);
                        //---------------------
                        if (drawTriangles)
                        {
                            // When drawTriangles is false the mesh is never added to the drawing.
                            mModelo.AppendEntity(mAuxMesh);
                            mTx.AddNewlyCreatedDBObject(mAuxMesh, true);
                        }
                        // The commit happens whether or not the mesh was appended.
                        mTx.Commit();
                    }
                }


                if (localWarningCount > 0)
                    MsgWarning += string.Format("{0} triángulos delgados encontrados que pueden generar problemas con la interpolación de cotas", localWarningCount);

                // Refreshes the AutoCAD display so the new mesh shows before the method returns.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.UpdateScreen();

                // Almacenar triángulos
                int[] mListFaces = mFaces.ToArray();
                int faceVertexCount = 0;
                // Walks mFaces the same way the exports walk FaceArray, turning each face into a
                // list of its three vertices taken from mVertexs and appending that list to
                // Triangles.
                for (int i = 0; i < mListFaces.Length; i += faceVertexCount + 1)
                {
                    faceVertexCount = mListFaces[i];
                    List<Point3d> _triangle = new List<Point3d>();
                    for (j = i + 1; j <= i + faceVertexCount; j++)
                    {
                        Point3d _point = new Point3d(mVertexs[mListFaces[j]].X,
                                                     mVertexs[mListFaces[j]].Y,
                                                     mVertexs[mListFaces[j]].Z);
                        _triangle.Add(_point);
                    }
                    Triangles.Add(_triangle);
                }

                #endregion


        }
        /// <summary>
        /// Returns the index in Triangles of the first triangle that contains the XY point given in
        /// Interpol[0] and Interpol[1], or -9999 if none does. Only X and Y are compared.
        /// </summary>
        public int FindTriangleOfPoint2D(double[] Interpol)
        {
            int triangleIndex = -1;
            foreach (List<Point3d> _triangle in Triangles)
            {
                triangleIndex++;
                // Puntos del triángulo actual
                double[] p0 = new double[2];
                p0[0] = _triangle[0].X;
                p0[1] = _triangle[0].Y;

                double[] p1 = new double[2];
                p1[0] = _triangle[1].X;
                p1[1] = _triangle[1].Y;

                double[] p2 = new double[2];
                p2[0] = _triangle[2].X;
                p2[1] = _triangle[2].Y;

                //p is the point to test
                double[] p = new double[2];
                // Valor del punto a interpolar
                p[0] = Interpol[0];
                p[1] = Interpol[1];


                double d1, d2, d3;
                bool b1, b2, b3;

                // Each d is a 2D cross product that tells which side of one edge the point lies
                // on. Example: triangle (0,0), (2,0), (0,2) with point (0.5,0.5) gives d1 = 1, d2
                // = 2, d3 = 1, all positive, so the point is inside; point (3,3) gives d1 = 6 but
                // d2 = -8 and is rejected.
                d1 = (p[0] - p0[0]) * (p0[1] - p1[1]) + (p[1] - p0[1]) * (p1[0] - p0[0]);
                d2 = (p[0] - p1[0]) * (p1[1] - p2[1]) + (p[1] - p1[1]) * (p2[0] - p1[0]);
                d3 = (p[0] - p2[0]) * (p2[1] - p0[1]) + (p[1] - p2[1]) * (p0[0] - p2[0]);

                // Requiring all three flags to be true or all false works for either winding. A d
                // of exactly 0 counts as false, so a point on an edge matches only when the other
                // two d values are not positive.
                b1 = d1 > 0;
                b2 = d2 > 0;
                b3 = d3 > 0;
                // Validar si es el triángulo correspondiente
                if (b1 == b2 && b2 == b3)
                    return triangleIndex;
                
            }
            return -9999;
        }
        /// <summary>
        /// Interpolates the elevation at the XY point in Interpol from the plane through the three
        /// vertices of the triangle that contains it. Returns -9999 when FindTriangleOfPoint2D
        /// finds no triangle, so callers must test for that value.
        /// </summary>
        public double CalculateZ(double[] Interpol)
        {
            double[] vertexInterpolation = new double[3];
            vertexInterpolation[0] = Interpol[0];
            vertexInterpolation[1] = Interpol[1];
            vertexInterpolation[2] = -9999;

            int _index = FindTriangleOfPoint2D(Interpol);
            if (_index > Triangles.Count || _index < 0) return -9999;

            List<Point3d> _triangle = Triangles[_index];

            // Puntos del triángulo actual
            double[] p0 = new double[3];
            p0[0] = _triangle[0].X;
            p0[1] = _triangle[0].Y;
            p0[2] = _triangle[0].Z;

            double[] p1 = new double[3];
            p1[0] = _triangle[1].X;
            p1[1] = _triangle[1].Y;
            p1[2] = _triangle[1].Z;

            double[] p2 = new double[3];
            p2[0] = _triangle[2].X;
            p2[1] = _triangle[2].Y;
            p2[2] = _triangle[2].Z;

            // PLANE EQUATION - algebra from MathWorld: http://mathworld.wolfram.com/Plane.html

            // Calcular dos vectores desde la posición p1 a p2 y de p1 a p3
            double[] vector01 = new double[3];
            // vector01 and vector02 run from the first vertex to the other two, and their cross
            // product below is the plane's normal.
            for (int i = 0; i < vector01.Length; i++)
            {
                vector01[i] = p1[i] - p0[i];
            }
            double[] vector02 = new double[3];
            for (int i = 0; i < vector01.Length; i++)
            {
                vector02[i] = p2[i] - p0[i];
            }
            // Hallar el vector normal de los dos vectores anteriores
            double[] normalVector = new double[3];
            // Cross product vector01 × vector02, with the y component written as the negated
            // minor.
            normalVector[0] = (vector01[1] * vector02[2]) - (vector02[1] * vector01[2]);
            normalVector[1] = -((vector01[0] * vector02[2]) - (vector02[0] * vector01[2]));
            normalVector[2] = (vector01[0] * vector02[1]) - (vector02[0] * vector01[1]);

            // Calcular vector del punto a ser interpolado
            double[] vectorInterpol = new double[3];
            vectorInterpol[0] = vertexInterpolation[0] - p0[0];
            vectorInterpol[1] = vertexInterpolation[1] - p0[1];

            // Calculando Z en base de los planos.
            double termX = vectorInterpol[0] * normalVector[0];
            double termY = vectorInterpol[1] * normalVector[1];
            // From n·(P - p0) = 0 it follows that z = z0 - (nx dx + ny dy) / nz. Example: vertices
            // (0,0,5), (2,0,6), (0,2,7) give n = (-2,-4,4), and at (0.5,0.5) the result is (1 + 2
            // + 20) / 4 = 5.75. nz is zero only when the triangle has no area in XY, and double
            // division then yields infinity or NaN instead of throwing.
            double elevation = (-termX - termY + normalVector[2] * p0[2]) / normalVector[2];

            //Asignar Z
            vertexInterpolation[2] = elevation;
            return elevation;

        }
        /// <summary>
        /// Tests containment by solving p = p0 + a·v0 + b·v1 for a and b. The point is inside when
        /// a ≥ 0, b ≥ 0 and a + b ≤ 1, a test that also accepts points lying on the edges. Returns
        /// the first matching index, or -9999 when no triangle matches.
        /// </summary>
        public int Deprecado_FindTriangleOfPoint2D(double[] Interpol)
        {
            int triangleIndex = -1;
            foreach (List<Point3d> _triangle in Triangles)
            {
                triangleIndex++;
                // Puntos del triángulo actual
                double[] p0 = new double[2];
                p0[0] = _triangle[0].X;
                p0[1] = _triangle[0].Y;

                double[] p1 = new double[2];
                p1[0] = _triangle[1].X;
                p1[1] = _triangle[1].Y;

                double[] p2 = new double[2];
                p2[0] = _triangle[2].X;
                p2[1] = _triangle[2].Y;

                //p is the point to test
                double[] p = new double[2];
                // Valor del punto a interpolar
                p[0] = Interpol[0];
                p[1] = Interpol[1];


                // Algoritmo 1 ---------------------------------------------------------------
                double[] v0 = new double[2];
                for (int i = 0; i < p0.Length; i++)
                {
                    v0[i] = p1[i] - p0[i];
                }

                double[] v1 = new double[2];
                for (int i = 0; i < p0.Length; i++)
                {
                    v1[i] = p2[i] - p0[i];
                }
                try
                {
                    // a comes from crossing (p - p0) with v1, which cancels the b term; the
                    // denominator v0 × v1 is twice the signed area. Example: triangle (0,0),
                    // (2,0), (0,2) and p (0.5,0.5) give v0 = (2,0), v1 = (0,2) and a = 1 / 4 =
                    // 0.25.
                    double a = ((v1[0]) * (p0[1] - p[1]) + v1[1] * (p[0] - p0[0])) / (v0[0] * v1[1] - v0[1] * v1[0]);
                    // b is then taken from the y equation, (0.5 - 0 - 0.25·0) / 2 = 0.25, so a + b
                    // = 0.5 and the point is inside.
                    double b = (p[1] - p0[1] - a * v0[1]) / v1[1];
                    // Validar si es el triángulo correspondiente
                    if (a >= 0 && b >= 0 && (a + b) <= 1)
                    {
                        return triangleIndex;
                    }
                }
                catch (DivideByZeroException)
                {
                    Console.WriteLine("Division by zero.");
                    return -666;
                }

            }
            return -9999;
        }
    }
}
