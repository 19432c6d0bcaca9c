/*
 * Reads a workbook the user picks and draws a sewer network in plan in the active AutoCAD drawing.
 * The work runs in two phases: first the BLOCKS, VERTICES, POLYLINES, ELEV_INVERT and CROSSINGS
 * sheets are queried through ClassOLEDB and checked for columns, block names, layers and cell
 * types, and their rows are kept in DataRowCollections. Then, inside a document lock and one
 * transaction, it draws link polylines with optional middle, start and end blocks, node blocks,
 * invert-elevation blocks at both ends of a link, and crossing blocks, tagging each entity with
 * XData. Errors and user cancellation are thrown as exceptions whose messages "1", "2" and "4"
 * select the dialog in the catch block. The finally block always sends the dMetrics counters,
 * closes the reader, deletes the working copy and removes the Escape message filter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;

using Caldaria.Toolcaz.CAD;
using Caldaria.Toolcaz.UTILS;
using static Caldaria.Toolcaz.UTILS.ClassUtility;

using Path = System.IO.Path;

namespace Caldaria.Toolcaz.SEWER
{
    public partial class ClassSewer
    {
        /// <summary>
        /// Flags in settings decide which optional sheets and columns are read and which elements
        /// are drawn. The result is reported only through the drawing, dialogs and command-line
        /// messages.
        /// </summary>
        public void SewerFloor(ClassSettingsSewer settings)
        {
            // OBTIENE Y CREA COPIA DE ARCHIVO /////
            string chosenFile = Utilities.GetPathFile("Archivo Excel para dibujar ALCANTARILLADO en planta");
            // Returning here, before the try block, means nothing needs cleanup yet: no reader,
            // progress meter or message filter exists at this point.
            if (chosenFile == null) { return; }
            // The reader works on a copy of the chosen workbook, not on the file itself. The
            // finally block deletes this copy, so filePath must stay the copy's path.
            string filePath = Utilities.CreateCopyFile(chosenFile);
            if (filePath == null) { return; }

            ClassOLEDB excReader = new ClassOLEDB(filePath, ClassOLEDB.ModeFile.fileRead);

            // Pause in milliseconds after each validation stage and after each drawing loop, right
            // after DoEvents has pumped the UI.
            int pu_Delay = 5;
            // Running total of the BLOCKS, POLYLINES, ELEV_INVERT and CROSSINGS rows. It becomes
            // the limit of the drawing progress meter. VERTICES rows are not counted because they
            // are never drawn one by one.
            int iCountElem = 0;

            double elevation;

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            //INICIA BARRA DE PROGRESO
            ProgressMeter pm = new ProgressMeter();
            // This first meter only covers opening the file. It is stopped and replaced with a
            // five-step meter once validation starts.
            pm.Start("Cargando archivo de Excel:");

            // The filter watches the message queue while DoEvents is pumped. The drawing loops
            // read its bCanceled flag to stop when the user presses Escape.
            MyMessageFilter mmFilt = new MyMessageFilter();
            System.Windows.Forms.Application.AddMessageFilter(mmFilt);

            string sqlString; string sheetExcel;

            // Each collection stays null when its sheet is missing, lacks a required column, or
            // (for the later sheets) is skipped because the reader already reported an error. The
            // drawing phase tests each one for null before using it.
            DataRowCollection drseBCKs = null;
            DataRowCollection drseLINKs = null;
            DataRowCollection drseVertex = null;
            DataRowCollection drseEI = null;
            DataRowCollection drseCross = null;

            bool allColumnsExist;
            Dictionary<string, bool> dColsExist;
            Dictionary<string, string> dNameDataTypes;

            // Counters for the elements actually drawn, plus the summed polyline length. They are
            // updated only after an entity is added, and the finally block sends them even when
            // the run fails or is cancelled.
            Dictionary<string, double> dMetrics = new Dictionary<string, double>
            {
                { "SFBlockNum", 0 },
                { "SFPolylineNum", 0 },
                { "SFPolylineLength", 0 },
                { "SFBlockMidNum", 0 },
                { "SFBlockStartNum", 0 },
                { "SFBlockEndNum", 0 },
                { "SFBlockElevInvertNum", 0 },
                { "SFCrossNum", 0 }
            };

            // Failures inside this block are raised as System.Exception with a short code as the
            // message: "1" means the file could not be read, "2" means validation errors were
            // found, and "4" means the user cancelled. The catch block switches on that text.
            try
            {
                // The reader failed to open the copied workbook, so no sheet is touched.
                if (excReader.IsError) { throw new System.Exception("1"); }

                // VALIDA HOJAS /////
                bool sheetExists = true;

                pm.Stop();
                pm.Dispose();
                pm = new ProgressMeter();
                // Five steps, one for each sheet stage: BLOCKS, VERTICES, POLYLINES, ELEV_INVERT
                // and CROSSINGS. Each stage calls MeterProgress once, even when its sheet is
                // absent or skipped.
                pm.SetLimit(5);
                pm.Start("Validando Excel:");

                // BLOCKS is read first because the POLYLINES and ELEV_INVERT queries join it twice
                // to get the coordinates and elevation of their from and to nodes.
                sheetExcel = "BLOCKS";
                sheetExists = excReader.ValidateExistSheet(sheetExcel);
                if (sheetExists)
                {
                    // Each required column starts as false and the ALL_COLUMNS entry starts as
                    // true. ValidateColumns returns the dictionary with the result that decides
                    // whether the sheet is queried at all.
                    dColsExist = new Dictionary<string, bool>()
                    {
                        { "ID", false },
                        { "X_COORD", false },
                        { "Y_COORD", false },
                        { "ELEVATION", false },
                        { "BCK_NAME", false },
                        { "BCK_LAYER", false },
                        { "BCK_ATTS",  false },
                        { "ALL_COLUMNS", true }
                    };

                    // VALIDA COLUMNAS
                    dColsExist = excReader.ValidateColumns(sheetExcel, dColsExist);
                    // If the key is absent, TryGetValue sets allColumnsExist to false and the sheet is
                    // skipped.
                    dColsExist.TryGetValue("ALL_COLUMNS", out allColumnsExist);

                    // TODAS LAS COLUMNAS EXISTEN
                    if (allColumnsExist)
                    {
                        // VALIDA BLOQUES Y CAPAS
                        excReader.ValidateBlocks(sheetExcel, "BCK_NAME");
                        excReader.ValidateLayers(sheetExcel, "BCK_LAYER");

                        // DATOS HOJA
                        sqlString = @"SELECT
                                    BCK.ID, 
                                    BCK.X_COORD, 
                                    BCK.Y_COORD, 
                                    BCK.ELEVATION, 
                                    BCK.BCK_NAME,
                                    BCK.BCK_LAYER, 
                                    BCK.BCK_ATTS
                                 FROM [BLOCKS$] BCK
                                    WHERE BCK.ID IS NOT NULL AND BCK.ID <> '';";

                        // Rows with a null or empty ID are filtered out in SQL, so they never
                        // reach validation, the element count or drawing.
                        excReader.CreateDataSet(sqlString);
                        // Rows are taken from the reader's data set right after each query. Every
                        // later CreateDataSet call reads MyDataSet again, so each sheet's rows
                        // must be captured before the next query runs.
                        drseBCKs = excReader.MyDataSet.Tables[0].Rows;
                        iCountElem += drseBCKs.Count;

                        // Expected type for each selected column. ValidateDataSet checks every row
                        // against these names. A plain "string" type is used where a value is
                        // required, and "string-null" is used further down for columns that may be
                        // empty.
                        dNameDataTypes = new Dictionary<string, string>
                        {
                            { "ID", "string" },
                            { "X_COORD", "double" },
                            { "Y_COORD", "double" },
                            { "ELEVATION", "double" },
                            { "BCK_NAME", "string" },
                            { "BCK_LAYER", "string" },
                            { "BCK_ATTS", "string" }
                        };

                        excReader.ValidateDataSet(sheetExcel, drseBCKs, dNameDataTypes);
                    }
                }

                // Advances the five-step meter. DoEvents lets the meter repaint and lets the
                // message filter see input between stages.
                pm.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(pu_Delay);

                ////VERTEX///
                sheetExcel = "VERTICES";
                // VERTICES holds the intermediate points of links, keyed by the same ID as a
                // POLYLINES or ELEV_INVERT row and ordered by INDEX_V.
                sheetExists = excReader.ValidateExistSheet(sheetExcel);

                if (sheetExists)
                {
                    // Vertex rows carry ELEVATION because 3D links use it for their inner points.
                    // 2D links read only X and Y.
                    dColsExist = new Dictionary<string, bool>()
                    {
                        { "ID", false },
                        { "INDEX_V", false },
                        { "X_COORD", false },
                        { "Y_COORD", false },
                        { "ELEVATION", false },
                        { "ALL_COLUMNS", true }
                    };

                    // VALIDA COLUMNAS
                    dColsExist = excReader.ValidateColumns(sheetExcel, dColsExist);
                    dColsExist.TryGetValue("ALL_COLUMNS", out allColumnsExist);

                    // TODAS LAS COLUMNAS EXISTEN
                    if (allColumnsExist)
                    {
                        // DATOS HOJA
                        sqlString = @"SELECT
                                    VERTEX.ID AS ID,
                                    VERTEX.INDEX_V AS INDEX_V,
                                    VERTEX.X_COORD AS X_COORD,
                                    VERTEX.Y_COORD AS Y_COORD,
                                    VERTEX.ELEVATION AS ELEVATION                                     
                                FROM [VERTICES$] VERTEX WHERE VERTEX.ID IS NOT NULL AND VERTEX.ID <> '';";

                        // This full read is used for validation and as an "any vertices exist"
                        // test. The drawing loops query the sheet again for each link ID rather
                        // than searching these rows.
                        excReader.CreateDataSet(sqlString);
                        drseVertex = excReader.MyDataSet.Tables[0].Rows;

                        // INDEX_V must be an integer because the per-link queries sort on it. For
                        // example, vertices with indexes 2, 1, 3 are inserted as 1, 2, 3 between
                        // the from and to points.
                        dNameDataTypes = new Dictionary<string, string>
                        {
                            { "ID", "string" },
                            { "INDEX_V", "integer" },
                            { "X_COORD", "double" },
                            { "Y_COORD", "double" },
                            { "ELEVATION", "double" }
                        };

                        excReader.ValidateDataSet(sheetExcel, drseVertex, dNameDataTypes);

                    }
                }

                pm.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(pu_Delay);

                ////ENLACES///
                sheetExcel = "POLYLINES";
                sheetExists = excReader.ValidateExistSheet(sheetExcel);

                if (sheetExists && !excReader.IsError)
                {
                    // These columns are always required. The block columns below are added only
                    // for the block kinds that the settings ask to draw, so a workbook without
                    // them still validates when those options are off.
                    dColsExist = new Dictionary<string, bool>()
                    {
                        { "ID", false },
                        { "ID_FROM", false },
                        { "ID_TO", false },
                        { "LAYER_PLAN", false },
                        { "ALL_COLUMNS", true }
                    };

                    // SI TODOS LOS CONECTORES SE VAN A DIBUJAR
                    if (settings.SBlocksMid)
                    {
                        // Middle blocks require a name, a layer and an attribute string per link.
                        dColsExist.Add("MID_BCK_NAME", false);
                        dColsExist.Add("MID_BCK_LAYER", false);
                        dColsExist.Add("MID_BCK_ATTS", false);
                    }
                    if (settings.SBlocksStart)
                    {
                        // Start and end blocks carry no attributes, so only the name and layer
                        // columns are required.
                        dColsExist.Add("START_BCK_NAME", false);
                        dColsExist.Add("START_BCK_LAYER", false);
                    }
                    if (settings.SBlocksEnd)
                    {
                        dColsExist.Add("END_BCK_NAME", false);
                        dColsExist.Add("END_BCK_LAYER", false);
                    }

                    // VALIDA COLUMNAS
                    dColsExist = excReader.ValidateColumns(sheetExcel, dColsExist);
                    dColsExist.TryGetValue("ALL_COLUMNS", out allColumnsExist);

                    // TODAS LAS COLUMNAS EXISTEN
                    if (allColumnsExist)
                    {
                        // VALIDA BLOQUES Y CAPAS
                        excReader.ValidateLayers(sheetExcel, "LAYER_PLAN");

                        // Block names and layers are checked only for the optional columns that
                        // were required above. The same flags must stay in step across column
                        // checks, block and layer checks, the SELECT list and the type map.
                        if (settings.SBlocksMid)
                        {
                            excReader.ValidateBlocks(sheetExcel, "MID_BCK_NAME");
                            excReader.ValidateLayers(sheetExcel, "MID_BCK_LAYER");
                        }
                        if (settings.SBlocksStart)
                        {
                            excReader.ValidateBlocks(sheetExcel, "START_BCK_NAME");
                            excReader.ValidateLayers(sheetExcel, "START_BCK_LAYER");
                        }
                        if (settings.SBlocksEnd)
                        {
                            excReader.ValidateBlocks(sheetExcel, "END_BCK_NAME");
                            excReader.ValidateLayers(sheetExcel, "END_BCK_LAYER");
                        }

                        // DATOS HOJA
                        sqlString = @"SELECT
                                                LINK.ID AS ID,
                                                LINK.ID_FROM AS ID_FROM,
                                                LINK.ID_TO AS ID_TO,
                                                LINK.LAYER_PLAN AS LAYER_PLAN,                                   
                                                NFROM.X_COORD AS X_COORD_FROM,
                                                NFROM.Y_COORD AS Y_COORD_FROM,
                                                NFROM.ELEVATION AS ELEVATION_FROM,
                                                NTO.X_COORD AS X_COORD_TO,
                                                NTO.Y_COORD AS Y_COORD_TO,
                                                NTO.ELEVATION AS ELEVATION_TO ";

                        // The optional columns follow the fixed list. Each fragment starts with a
                        // comma because the fixed list ends without one.
                        if (settings.SBlocksMid)
                        {
                            sqlString += @", LINK.MID_BCK_NAME AS MID_BCK_NAME
                                            , LINK.MID_BCK_LAYER AS MID_BCK_LAYER
                                            , LINK.MID_BCK_ATTS AS MID_BCK_ATTS ";
                        }

                        if (settings.SBlocksStart)
                        {
                            sqlString += @", LINK.START_BCK_NAME AS START_BCK_NAME
                                            , LINK.START_BCK_LAYER AS START_BCK_LAYER ";
                        }

                        if (settings.SBlocksEnd)
                        {
                            sqlString += @", LINK.END_BCK_NAME AS END_BCK_NAME
                                            , LINK.END_BCK_LAYER AS END_BCK_LAYER";
                        }

                        // The two INNER JOINs drop any link whose ID_FROM or ID_TO has no matching
                        // BLOCKS ID. Such links are neither counted nor drawn, and no error is
                        // recorded for them.
                        sqlString += @" FROM (([POLYLINES$] LINK 
                                                    INNER JOIN [BLOCKS$] NFROM ON LINK.ID_FROM = NFROM.ID) 
                                                    INNER JOIN [BLOCKS$] NTO ON LINK.ID_TO = NTO.ID) WHERE LINK.ID IS NOT NULL AND LINK.ID <> '';";

                        excReader.CreateDataSet(sqlString);

                        // From here on, each link row holds the planar coordinates and elevation
                        // of both end nodes as X_COORD_FROM through ELEVATION_TO.
                        drseLINKs = excReader.MyDataSet.Tables[0].Rows;
                        iCountElem += drseLINKs.Count;

                        dNameDataTypes = new Dictionary<string, string>
                        {
                            { "ID", "string" },
                            { "ID_FROM", "string" },
                            { "ID_TO", "string" },
                            { "LAYER_PLAN", "string" },
                            { "X_COORD_FROM", "double" },
                            { "Y_COORD_FROM", "double" },
                            { "ELEVATION_FROM", "double" },
                            { "X_COORD_TO", "double" },
                            { "Y_COORD_TO", "double" },
                            { "ELEVATION_TO", "double" }
                        };

                        if (settings.SBlocksMid)
                        {
                            dNameDataTypes.Add("MID_BCK_NAME", "string");
                            dNameDataTypes.Add("MID_BCK_LAYER", "string");
                            dNameDataTypes.Add("MID_BCK_ATTS", "string");
                        }
                        // With "string-null", empty start or end block names and layers pass
                        // validation. The drawing loop then skips the block for that link when
                        // either value is blank.
                        if (settings.SBlocksStart)
                        {
                            dNameDataTypes.Add("START_BCK_NAME", "string-null");
                            dNameDataTypes.Add("START_BCK_LAYER", "string-null");
                        }
                        if (settings.SBlocksEnd)
                        {
                            dNameDataTypes.Add("END_BCK_NAME", "string-null");
                            dNameDataTypes.Add("END_BCK_LAYER", "string-null");
                        }

                        // VALIDA DATA SET
                        excReader.ValidateDataSet(sheetExcel, drseLINKs, dNameDataTypes);
                    }
                }

                pm.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(pu_Delay);

                ////INVERT ELEVATION///
                sheetExcel = "ELEV_INVERT";
                // ELEV_INVERT rows describe a link whose two ends each get an invert-elevation
                // block. START_LINK picks which offset is used at the from end.
                sheetExists = excReader.ValidateExistSheet(sheetExcel);

                if (sheetExists && !excReader.IsError)
                {
                    // Unlike POLYLINES, this sheet names no block or layer. The block, layer,
                    // scale and offsets all come from settings.
                    dColsExist = new Dictionary<string, bool>()
                    {
                        { "ID", false },
                        { "ID_FROM", false },
                        { "ID_TO", false },
                        { "START_LINK", false },
                        { "FROM_BCK_ATTS", false },
                        { "TO_BCK_ATTS", false },
                        { "ALL_COLUMNS", true }
                    };

                    // VALIDA COLUMNAS
                    dColsExist = excReader.ValidateColumns(sheetExcel, dColsExist);
                    dColsExist.TryGetValue("ALL_COLUMNS", out allColumnsExist);

                    // TODAS LAS COLUMNAS EXISTEN
                    if (allColumnsExist)
                    {
                        //DATOS HOJAS
                        sqlString = @"SELECT
                                    ELEV_INVT.ID, 
                                    ELEV_INVT.ID_FROM, 
                                    ELEV_INVT.ID_TO, 
                                    ELEV_INVT.START_LINK, 
                                    ELEV_INVT.FROM_BCK_ATTS,
                                    ELEV_INVT.TO_BCK_ATTS,
                                    NFROM.X_COORD AS X_COORD_FROM,
                                    NFROM.Y_COORD AS Y_COORD_FROM,
                                    NFROM.ELEVATION AS ELEVATION_FROM,
                                    NTO.X_COORD AS X_COORD_TO,
                                    NTO.Y_COORD AS Y_COORD_TO,
                                    NTO.ELEVATION AS ELEVATION_TO 
                                 FROM (([ELEV_INVERT$] ELEV_INVT
                                    INNER JOIN [BLOCKS$] NFROM ON ELEV_INVT.ID_FROM = NFROM.ID) 
                                    INNER JOIN [BLOCKS$] NTO ON ELEV_INVT.ID_TO = NTO.ID)
                                    WHERE ELEV_INVT.ID IS NOT NULL AND ELEV_INVT.ID <> '';";

                        // Uses the same double join to BLOCKS as POLYLINES, so rows whose end IDs
                        // are not in BLOCKS are silently dropped.
                        excReader.CreateDataSet(sqlString);
                        drseEI = excReader.MyDataSet.Tables[0].Rows;
                        iCountElem += drseEI.Count;

                        // The joined coordinate columns are not listed here. They come from
                        // BLOCKS, whose X_COORD, Y_COORD and ELEVATION were type-checked when that
                        // sheet was read.
                        dNameDataTypes = new Dictionary<string, string>
                        {
                            { "ID", "string" },
                            { "ID_FROM", "string" },
                            { "ID_TO", "string" },
                            { "START_LINK", "string-null" },
                            { "FROM_BCK_ATTS", "string" },
                            { "TO_BCK_ATTS", "string" }
                        };

                        excReader.ValidateDataSet(sheetExcel, drseEI, dNameDataTypes);
                    }
                }

                pm.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(pu_Delay);

                ////CRUCES///
                if (settings.SBlockCross)
                {
                    // Crossings are neither read nor validated unless the crossing option is on.
                    // The drawing step below is gated by the same flag.
                    sheetExcel = "CROSSINGS";
                    sheetExists = excReader.ValidateExistSheet(sheetExcel);

                    if (sheetExists && !excReader.IsError)
                    {
                        // Crossing rows have their own coordinates and need no join. Block name,
                        // layer and scale come from settings.
                        dColsExist = new Dictionary<string, bool>()
                        {
                            { "ID_CROSS", false },
                            { "ID_PROFILE", false },
                            { "CROSS_X", false },
                            { "CROSS_Y", false },
                            { "BCK_CROSS_INFO_ATTS", false },
                            { "ALL_COLUMNS", true }
                        };

                        // VALIDA COLUMNAS
                        dColsExist = excReader.ValidateColumns(sheetExcel, dColsExist);
                        dColsExist.TryGetValue("ALL_COLUMNS", out allColumnsExist);

                        // TODAS LAS COLUMNAS EXISTEN
                        if (allColumnsExist)
                        {
                            //DATOS HOJAS
                            sqlString = @"SELECT
                                    CR.ID_CROSS, 
                                    CR.ID_PROFILE, 
                                    CR.CROSS_X, 
                                    CR.CROSS_Y, 
                                    CR.BCK_CROSS_INFO_ATTS 
                                 FROM [CROSSINGS$] CR 
                                    WHERE CR.ID_CROSS IS NOT NULL AND CR.ID_CROSS <> '';";

                            // Only rows with a non-empty ID_CROSS are returned.
                            excReader.CreateDataSet(sqlString);
                            drseCross = excReader.MyDataSet.Tables[0].Rows;
                            iCountElem += drseCross.Count;

                            dNameDataTypes = new Dictionary<string, string>
                            {
                                { "ID_CROSS", "string" },
                                { "ID_PROFILE", "string" },
                                { "CROSS_X", "double" },
                                { "CROSS_Y", "double" },
                                { "BCK_CROSS_INFO_ATTS", "string" }
                            };

                            excReader.ValidateDataSet(sheetExcel, drseCross, dNameDataTypes);
                        }
                    }
                }

                pm.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(pu_Delay);

                // Any problem recorded by the validation calls ends the run here, before any
                // transaction is opened. The catch block saves the reader's report for code "2".
                if (excReader.IsError) { throw new System.Exception("2"); }
                // The validation meter is stopped here but disposed only inside the lock, where it
                // is replaced by the drawing meter.
                pm.Stop();

                // LOCK OBJETOS ABIERTOS
                using (DocumentLock docLock = doc.LockDocument())
                {
                    // CARGA DATABASE
                    using (Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        // The drawing meter's limit is the sum of the counted rows. For example,
                        // 40 blocks, 35 links and 10 invert rows give a limit of 85.
                        pm.Dispose();
                        pm = new ProgressMeter();
                        pm.SetLimit(iCountElem);
                        pm.Start("Dibujando (Escape para cancelar):");

                        // The block and layer tables are opened read-only. They are only looked up
                        // to resolve block names through Has and the indexer.
                        BlockTable blkTable = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
                        LayerTable layTable = (LayerTable)trans.GetObject(db.LayerTableId, OpenMode.ForRead);
                        // Model space is the only container that entities are appended to, so it
                        // is the one record opened for write.
                        BlockTableRecord modelSpace = (BlockTableRecord)trans.GetObject(blkTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite);

                        // The registered-application table is passed to every SetXData call that
                        // tags an entity with its ID.
                        RegAppTable rat = (RegAppTable)trans.GetObject(db.RegAppTableId, OpenMode.ForRead, false);

                        // Reused for each entity right after it is appended: the object is
                        // reopened for write and then given XData and layer properties.
                        Entity ent;

                        // LINK DRAW
                        if (drseLINKs != null)
                        {
                            // Each link row yields one polyline, drawn only when SPolylines is
                            // set, plus up to three blocks. All of them are placed from the planar
                            // points gathered into points2dPoint.
                            foreach (DataRow drCur in drseLINKs)
                            {
                                //ANALISIS SPATIAL
                                Point2dCollection points2dPoint = new Point2dCollection();

                                // Trimmed layer name for the polyline. Each block kind reads its
                                // own layer column further down.
                                string nameLayer = drCur["LAYER_PLAN"].ToString().Trim();

                                // Cancelling throws out of the transaction before Commit, so
                                // nothing drawn in this run is kept. The dMetrics counters keep
                                // what they had counted.
                                if (mmFilt.bCanceled) { throw new System.Exception("4"); }

                                // Gral3D decides between a Polyline3d built with real elevations
                                // and a flat Polyline. In both modes points2dPoint collects only X
                                // and Y, so the link blocks are always placed at Z 0.
                                if (settings.Gral3D)
                                {
                                    //DIBUJA LINK 3D 
                                    Polyline3d poly = new Polyline3d();
                                    // Applies the database's current default properties to the new
                                    // polyline before it is appended.
                                    poly.SetDatabaseDefaults();

                                    Point3dCollection points3dCol = new Point3dCollection();
                                    // The from node comes first, then any vertices in INDEX_V
                                    // order, then the to node. A link with no vertex rows
                                    // therefore has exactly two points.
                                    points3dCol.Add(new Point3d(Convert.ToDouble(drCur["X_COORD_FROM"]), Convert.ToDouble(drCur["Y_COORD_FROM"]), Convert.ToDouble(drCur["ELEVATION_FROM"])));
                                    points2dPoint.Add(new Point2d(Convert.ToDouble(drCur["X_COORD_FROM"]), Convert.ToDouble(drCur["Y_COORD_FROM"])));

                                    // Vertices are looked up only when the VERTICES sheet produced
                                    // rows. Otherwise each link is drawn as a straight from-to
                                    // segment.
                                    if (drseVertex != null && drseVertex.Count > 0)
                                    {
                                        DataRowCollection drvertex = null;
                                        // A separate query runs for each link, filtered on its ID.
                                        // Doubling single quotes keeps an ID such as O'K inside
                                        // the SQL literal as 'O''K'.
                                        excReader.CreateDataSet("SELECT ID, INDEX_V, X_COORD, Y_COORD, ELEVATION FROM [VERTICES$] WHERE ID = '" + drCur["ID"].ToString().Replace("'", "''") + "' ORDER BY INDEX_V ASC;");
                                        drvertex = excReader.MyDataSet.Tables[0].Rows;
                                        foreach (DataRow vertex in drvertex)
                                        {
                                            points3dCol.Add(new Point3d(Convert.ToDouble(vertex["X_COORD"]), Convert.ToDouble(vertex["Y_COORD"]), Convert.ToDouble(vertex["ELEVATION"])));
                                            points2dPoint.Add(new Point2d(Convert.ToDouble(vertex["X_COORD"]), Convert.ToDouble(vertex["Y_COORD"])));
                                        }
                                    }
                                    // The to node closes the list, so points2dPoint always has at
                                    // least two entries. The start, middle and end blocks below
                                    // rely on that.
                                    points3dCol.Add(new Point3d(Convert.ToDouble(drCur["X_COORD_TO"]), Convert.ToDouble(drCur["Y_COORD_TO"]), Convert.ToDouble(drCur["ELEVATION_TO"])));
                                    points2dPoint.Add(new Point2d(Convert.ToDouble(drCur["X_COORD_TO"]), Convert.ToDouble(drCur["Y_COORD_TO"])));

                                    // When polylines are off, the points are still gathered,
                                    // because the block placements that follow need them.
                                    if (settings.SPolylines)
                                    {
                                        // The 3D polyline is appended to model space before its
                                        // vertices are added, because Polyline3d.AppendVertex
                                        // needs a polyline that is already in the database. Each
                                        // vertex is then registered with the transaction.
                                        modelSpace.AppendEntity(poly);
                                        trans.AddNewlyCreatedDBObject(poly, true);
                                        foreach (Point3d pt in points3dCol)
                                        {
                                            PolylineVertex3d pvertex = new PolylineVertex3d(pt);
                                            poly.AppendVertex(pvertex);
                                            trans.AddNewlyCreatedDBObject(pvertex, true);
                                        }
                                        // Reopened through the transaction for write so that XData
                                        // and layer properties can be set on it.
                                        ent = trans.GetObject(poly.ObjectId, OpenMode.ForWrite) as Entity;

                                        // XData carries the link's ID from the sheet, which ties
                                        // the drawn polyline back to its row.
                                        ClassAutocad.SetXData(trans, ent, drCur["ID"].ToString(), rat);

                                        ClassAutocad.SetLayerProperties(ent, nameLayer, settings.GralSetPropLayer);

                                        dMetrics["SFPolylineNum"] += 1;
                                        // Length is read after all vertices are appended, so it is
                                        // the full 3D length of the link.
                                        dMetrics["SFPolylineLength"] += poly.Length;
                                    }

                                }
                                else
                                {
                                    //DIBUJA LINK 2D 
                                    int count = 0;
                                    // count is the vertex index. It starts at 0 for the from node
                                    // and grows by one per vertex, so AddVertexAt always appends
                                    // at the end.
                                    Polyline polyline = new Polyline();

                                    Point2d pSt = new Point2d(Convert.ToDouble(drCur["X_COORD_FROM"]), Convert.ToDouble(drCur["Y_COORD_FROM"]));
                                    points2dPoint.Add(new Point2d(Convert.ToDouble(drCur["X_COORD_FROM"]), Convert.ToDouble(drCur["Y_COORD_FROM"])));
                                    // Zero bulge and zero start and end widths give straight
                                    // segments with no width.
                                    polyline.AddVertexAt(count, pSt, 0, 0, 0);

                                    if (drseVertex != null && drseVertex.Count > 0)
                                    {
                                        DataRowCollection drvertex = null;
                                        // The 2D query leaves out ELEVATION because a Polyline has
                                        // a single elevation rather than per-vertex Z values.
                                        excReader.CreateDataSet("SELECT ID, INDEX_V, X_COORD, Y_COORD FROM [VERTICES$] WHERE ID = '" + drCur["ID"].ToString().Replace("'", "''") + "' ORDER BY INDEX_V ASC;");
                                        drvertex = excReader.MyDataSet.Tables[0].Rows;
                                        foreach (DataRow vertex in drvertex)
                                        {
                                            count++;
                                            pSt = new Point2d(Convert.ToDouble(vertex["X_COORD"]), Convert.ToDouble(vertex["Y_COORD"]));
                                            points2dPoint.Add(new Point2d(Convert.ToDouble(vertex["X_COORD"]), Convert.ToDouble(vertex["Y_COORD"])));
                                            polyline.AddVertexAt(count, pSt, 0, 0, 0);
                                        }
                                    }
                                    count++;
                                    pSt = new Point2d(Convert.ToDouble(drCur["X_COORD_TO"]), Convert.ToDouble(drCur["Y_COORD_TO"]));
                                    points2dPoint.Add(new Point2d(Convert.ToDouble(drCur["X_COORD_TO"]), Convert.ToDouble(drCur["Y_COORD_TO"])));
                                    polyline.AddVertexAt(count, pSt, 0, 0, 0);

                                    // The 2D polyline gets database defaults only when it is
                                    // actually added to the drawing.
                                    if (settings.SPolylines)
                                    {
                                        //TREATE THE ENTITY JUST LIKE ANY OTHER (EXAMPLE: PROPERTIES "REGAPP")
                                        polyline.SetDatabaseDefaults();
                                        modelSpace.AppendEntity(polyline);
                                        trans.AddNewlyCreatedDBObject(polyline, true);

                                        ent = trans.GetObject(polyline.ObjectId, OpenMode.ForWrite) as Entity;

                                        ClassAutocad.SetXData(trans, ent, drCur["ID"].ToString(), rat);

                                        ClassAutocad.SetLayerProperties(ent, nameLayer, settings.GralSetPropLayer);

                                        dMetrics["SFPolylineNum"] += 1;
                                        dMetrics["SFPolylineLength"] += polyline.Length;
                                    }
                                }

                                // The middle block is placed on the segment nearest the middle of
                                // the link's point list. It is rotated along that segment, and its
                                // attributes are filled from MID_BCK_ATTS.
                                if (settings.SBlocksMid)
                                {
                                    string nameBlk = drCur["MID_BCK_NAME"].ToString();
                                    string nameLay = drCur["MID_BCK_LAYER"].ToString();

                                    // BLOCK MID
                                    if (blkTable.Has(nameBlk))
                                    {
                                        // Attribute values are separated by semicolons, so
                                        // "DN200;S=0.5%" gives two values. An empty cell gives one
                                        // empty value.
                                        string strAtts = drCur["MID_BCK_ATTS"].ToString().Trim();
                                        string[] arrayAtts = strAtts.Split(';');
                                        int iAtt = 0;

                                        BlockTableRecord blockTableRecord = (BlockTableRecord)trans.GetObject(blkTable[nameBlk], OpenMode.ForRead);

                                        // Integer division picks the segment that ends at index
                                        // Count/2. With 2 points it uses points 0 and 1, with 3
                                        // points it uses 0 and 1, and with 4 points it uses 1 and
                                        // 2, the true middle segment.
                                        int pt2d_Mid = Convert.ToInt32(points2dPoint.Count / 2);

                                        Point2d pt2dMid1 = points2dPoint[pt2d_Mid - 1];
                                        Point2d pt2dMid2 = points2dPoint[pt2d_Mid];
                                        // Midpoint of the chosen segment, at Z 0. For example,
                                        // (0,0) and (10,4) give (5,2).
                                        Point3d pt3dMid = new Point3d(Convert.ToDouble((pt2dMid1.X + pt2dMid2.X) / 2), Convert.ToDouble((pt2dMid1.Y + pt2dMid2.Y) / 2), 0);
                                        // Vector2d.Angle is the counterclockwise angle from the X
                                        // axis. For the vector (10,4) it is about 0.38 radians.
                                        double angRad = pt2dMid1.GetVectorTo(pt2dMid2).Angle;

                                        using (BlockReference blockReference = new BlockReference(pt3dMid, blockTableRecord.ObjectId))
                                        {
                                            modelSpace.AppendEntity(blockReference);
                                            trans.AddNewlyCreatedDBObject(blockReference, true);

                                            // Rotation and scale are set before the attributes are
                                            // created, so BlockTransform already includes them
                                            // when each attribute is positioned from its
                                            // definition.
                                            blockReference.Rotation = angRad;
                                            blockReference.ScaleFactors = new Scale3d(settings.SBlocksMid_Scale);

                                            // Non-constant attribute definitions are matched to
                                            // values in the order the block record enumerates
                                            // them. Extra values are ignored, and extra
                                            // definitions get empty text.
                                            foreach (ObjectId id in blockTableRecord)
                                            {
                                                DBObject obj = id.GetObject(OpenMode.ForRead);
                                                AttributeDefinition attDef = obj as AttributeDefinition;
                                                // Constant definitions get no attribute reference
                                                // and consume no value from the list.
                                                if (attDef != null && !attDef.Constant)
                                                {
                                                    using (AttributeReference attRef = new AttributeReference())
                                                    {
                                                        // Both branches create and append an attribute. They
                                                        // differ only in the width factor and text applied.
                                                        if (iAtt < arrayAtts.Length)
                                                        {
                                                            attRef.SetAttributeFromBlock(attDef, blockReference.BlockTransform);
                                                            attRef.WidthFactor = settings.SBlocksMid_WidthFactor;
                                                            attRef.TextString = arrayAtts[iAtt];
                                                            blockReference.AttributeCollection.AppendAttribute(attRef);
                                                            trans.AddNewlyCreatedDBObject(attRef, true);
                                                        }
                                                        else
                                                        {
                                                            attRef.SetAttributeFromBlock(attDef, blockReference.BlockTransform);
                                                            attRef.WidthFactor = settings.SBlocksMid_WidthFactor;
                                                            attRef.TextString = "";
                                                            blockReference.AttributeCollection.AppendAttribute(attRef);
                                                            trans.AddNewlyCreatedDBObject(attRef, true);
                                                        }
                                                        iAtt++;
                                                    }
                                                }
                                            }

                                            // Middle blocks get the link ID as XData, the same ID
                                            // as their polyline.
                                            ent = trans.GetObject(blockReference.ObjectId, OpenMode.ForWrite) as Entity;

                                            ClassAutocad.SetXData(trans, ent, drCur["ID"].ToString(), rat);

                                            ClassAutocad.SetLayerProperties(ent, nameLay, settings.GralSetPropLayer);

                                            dMetrics["SFBlockMidNum"] += 1;
                                        }
                                    }
                                }
                                // The start block sits on the first point and is rotated toward
                                // the second one. It has no attributes.
                                if (settings.SBlocksStart)
                                {
                                    // BLOCK START
                                    string nameBlk = drCur["START_BCK_NAME"].ToString().Trim();
                                    string nameLay = drCur["START_BCK_LAYER"].ToString().Trim();
                                    // Because these columns may be empty, a blank name or layer
                                    // skips the start block for this link only. An unknown block
                                    // name is skipped the same way through Has.
                                    if (nameBlk != "" && nameLay != "")
                                    {
                                        if (blkTable.Has(nameBlk))
                                        {
                                            BlockTableRecord blockTableRecord = (BlockTableRecord)trans.GetObject(blkTable[nameBlk], OpenMode.ForRead);
                                            // Index 1 is the first vertex, or the to node when the
                                            // link has no vertices.
                                            Point2d pt2dStart1 = points2dPoint[0];
                                            Point2d pt2dStart2 = points2dPoint[1];
                                            Point3d pt3dStart = new Point3d(pt2dStart1.X, pt2dStart1.Y, 0);
                                            double angRad = pt2dStart1.GetVectorTo(pt2dStart2).Angle;

                                            using (BlockReference blockReference = new BlockReference(pt3dStart, blockTableRecord.ObjectId))
                                            {
                                                modelSpace.AppendEntity(blockReference);
                                                trans.AddNewlyCreatedDBObject(blockReference, true);

                                                blockReference.Rotation = angRad;
                                                blockReference.ScaleFactors = new Scale3d(settings.SBlocks_Scale);

                                                ent = trans.GetObject(blockReference.ObjectId, OpenMode.ForWrite) as Entity;

                                                ClassAutocad.SetXData(trans, ent, drCur["ID"].ToString(), rat);

                                                ClassAutocad.SetLayerProperties(ent, nameLay, settings.GralSetPropLayer);

                                                dMetrics["SFBlockStartNum"] += 1;
                                            }
                                        }
                                    }
                                }
                                if (settings.SBlocksEnd)
                                {
                                    // BLOCK END
                                    string nameBlk = drCur["END_BCK_NAME"].ToString().Trim();
                                    string nameLay = drCur["END_BCK_LAYER"].ToString().Trim();
                                    if (nameBlk != "" && nameLay != "")
                                    {
                                        if (blkTable.Has(nameBlk))
                                        {
                                            BlockTableRecord blockTableRecord = (BlockTableRecord)trans.GetObject(blkTable[nameBlk], OpenMode.ForRead);
                                            // The end block uses the last two points. It is placed
                                            // on the to node and rotated along the final segment,
                                            // pointing toward the to node.
                                            Point2d pt2dEnd1 = points2dPoint[points2dPoint.Count - 2];
                                            Point2d pt2dEnd2 = points2dPoint[points2dPoint.Count - 1];
                                            Point3d pt3dEnd = new Point3d(pt2dEnd2.X, pt2dEnd2.Y, 0);
                                            double angRad = pt2dEnd1.GetVectorTo(pt2dEnd2).Angle;

                                            using (BlockReference blockReference = new BlockReference(pt3dEnd, blockTableRecord.ObjectId))
                                            {
                                                modelSpace.AppendEntity(blockReference);
                                                trans.AddNewlyCreatedDBObject(blockReference, true);

                                                blockReference.Rotation = angRad;
                                                blockReference.ScaleFactors = new Scale3d(settings.SBlocks_Scale);

                                                ent = trans.GetObject(blockReference.ObjectId, OpenMode.ForWrite) as Entity;

                                                ClassAutocad.SetXData(trans, ent, drCur["ID"].ToString(), rat);

                                                ClassAutocad.SetLayerProperties(ent, nameLay, settings.GralSetPropLayer);

                                                dMetrics["SFBlockEndNum"] += 1;
                                            }
                                        }
                                    }
                                }
                                // The meter advances once per link. DoEvents lets the filter
                                // register Escape before the next row's cancel check.
                                pm.MeterProgress();
                                System.Windows.Forms.Application.DoEvents();
                            }
                            Thread.Sleep(pu_Delay);
                        }
                        // BLOCKS DRAW
                        if (settings.SBlocks && drseBCKs != null)
                        {
                            // Node blocks are drawn only when SBlocks is on. A row whose block
                            // name is not in the drawing is skipped without an error.
                            foreach (DataRow drCur in drseBCKs)
                            {
                                if (mmFilt.bCanceled) { throw new System.Exception("4"); }

                                //GET PROPERTIES
                                string nameLayer = drCur["BCK_LAYER"].ToString().Trim();
                                string nameBlock = drCur["BCK_NAME"].ToString().Trim();

                                // BLOCK DRAW
                                if (blkTable.Has(nameBlock))
                                {
                                    string strAtts = drCur["BCK_ATTS"].ToString().Trim();
                                    string[] arrayAtts = strAtts.Split(';');
                                    int iAtt = 0;
                                    BlockTableRecord blockTableRecord = (BlockTableRecord)trans.GetObject(blkTable[nameBlock], OpenMode.ForRead);

                                    // Node blocks take the sheet's ELEVATION only in 3D mode and
                                    // sit at Z 0 otherwise.
                                    elevation = 0;
                                    if (settings.Gral3D) elevation = Convert.ToDouble(drCur["ELEVATION"]);
                                    Point3d pt3d = new Point3d(Convert.ToDouble(drCur["X_COORD"]), Convert.ToDouble(drCur["Y_COORD"]), elevation);

                                    using (BlockReference blockReference = new BlockReference(pt3d, blockTableRecord.ObjectId))
                                    {
                                        // Scale is set before the attributes are created, so each
                                        // attribute's BlockTransform includes it. Node blocks are
                                        // not rotated.
                                        blockReference.ScaleFactors = new Scale3d(settings.SBlocks_Scale);

                                        modelSpace.AppendEntity(blockReference);
                                        trans.AddNewlyCreatedDBObject(blockReference, true);

                                        // OBTIENE ATRIBUTOS
                                        foreach (ObjectId id in blockTableRecord)
                                        {
                                            // Each entry of the block record is opened read-only,
                                            // and only attribute definitions are used.
                                            DBObject obj = id.GetObject(OpenMode.ForRead);
                                            AttributeDefinition attDef = obj as AttributeDefinition;
                                            if (attDef != null && !attDef.Constant)
                                            {
                                                using (AttributeReference attRef = new AttributeReference())
                                                {
                                                    // BCK_ATTS values are assigned in definition order,
                                                    // so the order of the semicolon-separated text must
                                                    // match the block's attribute order.
                                                    if (iAtt < arrayAtts.Length)
                                                    {
                                                        attRef.SetAttributeFromBlock(attDef, blockReference.BlockTransform);
                                                        attRef.WidthFactor = settings.SBlocks_WidthFactor;
                                                        attRef.TextString = arrayAtts[iAtt];
                                                        blockReference.AttributeCollection.AppendAttribute(attRef);
                                                        trans.AddNewlyCreatedDBObject(attRef, true);
                                                    }
                                                    else
                                                    {
                                                        attRef.SetAttributeFromBlock(attDef, blockReference.BlockTransform);
                                                        attRef.WidthFactor = settings.SBlocksMid_WidthFactor;
                                                        attRef.TextString = "";
                                                        blockReference.AttributeCollection.AppendAttribute(attRef);
                                                        trans.AddNewlyCreatedDBObject(attRef, true);
                                                    }
                                                    iAtt++;
                                                }
                                            }
                                        }

                                        ent = trans.GetObject(blockReference.ObjectId, OpenMode.ForWrite) as Entity;

                                        // Node blocks are tagged with the node ID from BLOCKS.
                                        ClassAutocad.SetXData(trans, ent, drCur["ID"].ToString(), rat);

                                        ClassAutocad.SetLayerProperties(ent, nameLayer, settings.GralSetPropLayer);
                                        dMetrics["SFBlockNum"] += 1;
                                    }
                                }
                                pm.MeterProgress();
                                System.Windows.Forms.Application.DoEvents();
                            }
                            Thread.Sleep(pu_Delay);
                        }
                        // ELEVATION INVERT DRAW
                        if (settings.SElevInvert && drseEI != null && blkTable.Has(settings.SElevInvert_Name))
                        {
                            // Runs only when the option is on, the sheet produced rows, and the
                            // block named in settings exists in the drawing. Otherwise the whole
                            // step is skipped.
                            foreach (DataRow drCur in drseEI)
                            {
                                if (mmFilt.bCanceled) { throw new System.Exception("4"); }

                                // DRAW FROM
                                List<ClassSpatialAnalysis.Point> points = new List<ClassSpatialAnalysis.Point>();
                                // Invert points are planar and Z is always 0. The ELEVATION
                                // columns joined from BLOCKS are not used here.
                                ClassSpatialAnalysis.Point pointFrom = new ClassSpatialAnalysis.Point(Convert.ToDouble(drCur["X_COORD_FROM"]), Convert.ToDouble(drCur["Y_COORD_FROM"]), 0);
                                points.Add(pointFrom);

                                if (drseVertex != null && drseVertex.Count > 0)
                                {
                                    DataRowCollection drvertex = null;
                                    // Vertices are looked up by this row's ID, so an ELEV_INVERT
                                    // row shares vertices with any link whose ID it repeats.
                                    excReader.CreateDataSet("SELECT ID, INDEX_V, X_COORD, Y_COORD FROM [VERTICES$] WHERE ID = '" + drCur["ID"].ToString().Replace("'", "''") + "' ORDER BY INDEX_V ASC;");
                                    drvertex = excReader.MyDataSet.Tables[0].Rows;
                                    foreach (DataRow vertex in drvertex)
                                    {
                                        ClassSpatialAnalysis.Point pointVertex = new ClassSpatialAnalysis.Point(Convert.ToDouble(vertex["X_COORD"]), Convert.ToDouble(vertex["Y_COORD"]), 0);
                                        points.Add(pointVertex);
                                    }
                                }
                                ClassSpatialAnalysis.Point pointTo = new ClassSpatialAnalysis.Point(Convert.ToDouble(drCur["X_COORD_TO"]), Convert.ToDouble(drCur["Y_COORD_TO"]), 0);

                                points.Add(pointTo);

                                double offset = settings.SElevInvert_Offset;
                                // START_LINK of "X" (any case) or "1" switches the from-end block
                                // to the start-link offset. The to end always uses
                                // SElevInvert_Offset.
                                if (drCur["START_LINK"].ToString().Trim().ToUpper() == "X" || drCur["START_LINK"].ToString().Trim() == "1")
                                {
                                    offset = settings.SElevInvert_Offset_StartLink;
                                }

                                // Built from the from node, the first following point and the
                                // offset. Its pInterpol x and y become the insertion point of the
                                // from-end block.
                                var interpolation = new ClassSpatialAnalysis.Interpolation2D(points[0], points[1], offset);
                                var interpCoords = interpolation.pInterpol;

                                string strAtts = drCur["FROM_BCK_ATTS"].ToString().Trim();
                                string[] arrayAtts = strAtts.Split(';');
                                int iAtt = 0;

                                // One block definition, named in settings, serves both ends of
                                // every invert row.
                                BlockTableRecord blockTableRecord = (BlockTableRecord)trans.GetObject(blkTable[settings.SElevInvert_Name], OpenMode.ForRead);

                                elevation = 0;
                                // Invert blocks are never rotated, whatever the direction of the
                                // link.
                                Point3d pt3d = new Point3d(interpCoords.x, interpCoords.y, elevation);

                                using (BlockReference blockReference = new BlockReference(pt3d, blockTableRecord.ObjectId))
                                {
                                    blockReference.ScaleFactors = new Scale3d(settings.SElevInvert_Scale);

                                    modelSpace.AppendEntity(blockReference);
                                    trans.AddNewlyCreatedDBObject(blockReference, true);

                                    // OBTIENE ATRIBUTOS
                                    foreach (ObjectId id in blockTableRecord)
                                    {
                                        DBObject obj = id.GetObject(OpenMode.ForRead);
                                        AttributeDefinition attDef = obj as AttributeDefinition;
                                        if (attDef != null && !attDef.Constant)
                                        {
                                            using (AttributeReference attRef = new AttributeReference())
                                            {
                                                if (iAtt < arrayAtts.Length)
                                                {
                                                    attRef.SetAttributeFromBlock(attDef, blockReference.BlockTransform);
                                                    attRef.WidthFactor = settings.SElevInvert_WidthFactor;
                                                    attRef.TextString = arrayAtts[iAtt];
                                                    blockReference.AttributeCollection.AppendAttribute(attRef);
                                                    trans.AddNewlyCreatedDBObject(attRef, true);
                                                }
                                                else
                                                {
                                                    attRef.SetAttributeFromBlock(attDef, blockReference.BlockTransform);
                                                    attRef.WidthFactor = settings.SBlocksMid_WidthFactor;
                                                    attRef.TextString = "";
                                                    blockReference.AttributeCollection.AppendAttribute(attRef);
                                                    trans.AddNewlyCreatedDBObject(attRef, true);
                                                }
                                                iAtt++;
                                            }
                                        }
                                    }

                                    ent = trans.GetObject(blockReference.ObjectId, OpenMode.ForWrite) as Entity;

                                    // The "_FROM" suffix separates this block's XData from the
                                    // to-end block of the same row.
                                    ClassAutocad.SetXData(trans, ent, drCur["ID"].ToString() + "_FROM", rat);

                                    ClassAutocad.SetLayerProperties(ent, settings.SElevInvert_Layer, settings.GralSetPropLayer);

                                    dMetrics["SFBlockElevInvertNum"] += 1;

                                }

                                // DRAW TO
                                var interpolationTo = new ClassSpatialAnalysis.Interpolation2D(points[points.Count - 1], points[points.Count - 2], settings.SElevInvert_Offset);
                                // Mirrors the from end: the interpolation starts at the last point
                                // and runs toward the one before it, with the general offset.
                                var interpTo = interpolationTo.pInterpol;

                                // The to-end block takes its attribute values from TO_BCK_ATTS,
                                // and the attribute index restarts at zero.
                                strAtts = drCur["TO_BCK_ATTS"].ToString().Trim();
                                arrayAtts = strAtts.Split(';');
                                iAtt = 0;

                                blockTableRecord = (BlockTableRecord)trans.GetObject(blkTable[settings.SElevInvert_Name], OpenMode.ForRead);

                                elevation = 0;
                                pt3d = new Point3d(interpTo.x, interpTo.y, elevation);

                                using (BlockReference blockReference = new BlockReference(pt3d, blockTableRecord.ObjectId))
                                {
                                    blockReference.ScaleFactors = new Scale3d(settings.SElevInvert_Scale);

                                    modelSpace.AppendEntity(blockReference);
                                    trans.AddNewlyCreatedDBObject(blockReference, true);

                                    // OBTIENE ATRIBUTOS
                                    foreach (ObjectId id in blockTableRecord)
                                    {
                                        DBObject obj = id.GetObject(OpenMode.ForRead);
                                        AttributeDefinition attDef = obj as AttributeDefinition;
                                        if (attDef != null && !attDef.Constant)
                                        {
                                            using (AttributeReference attRef = new AttributeReference())
                                            {
                                                if (iAtt < arrayAtts.Length)
                                                {
                                                    attRef.SetAttributeFromBlock(attDef, blockReference.BlockTransform);
                                                    attRef.WidthFactor = settings.SElevInvert_WidthFactor;
                                                    attRef.TextString = arrayAtts[iAtt];
                                                    blockReference.AttributeCollection.AppendAttribute(attRef);
                                                    trans.AddNewlyCreatedDBObject(attRef, true);
                                                }
                                                else
                                                {
                                                    attRef.SetAttributeFromBlock(attDef, blockReference.BlockTransform);
                                                    attRef.WidthFactor = settings.SBlocksMid_WidthFactor;
                                                    attRef.TextString = "";
                                                    blockReference.AttributeCollection.AppendAttribute(attRef);
                                                    trans.AddNewlyCreatedDBObject(attRef, true);
                                                }
                                                iAtt++;
                                            }
                                        }
                                    }

                                    ent = trans.GetObject(blockReference.ObjectId, OpenMode.ForWrite) as Entity;

                                    // Tagged with the row ID plus "_TO".
                                    ClassAutocad.SetXData(trans, ent, drCur["ID"].ToString() + "_TO", rat);

                                    ClassAutocad.SetLayerProperties(ent, settings.SElevInvert_Layer, settings.GralSetPropLayer);

                                    dMetrics["SFBlockElevInvertNum"] += 1;
                                }
                            }
                        }

                        // CROSS DRAW
                        if (settings.SBlockCross && drseCross != null)
                        {
                            // Every crossing uses the block, layer and scale from settings. Only
                            // the position and attribute text come from the row.
                            foreach (DataRow drCur in drseCross)
                            {
                                if (mmFilt.bCanceled) { throw new System.Exception("4"); }

                                //GET PROPERTIES
                                string nameLayer = settings.SBlockCross_Layer;
                                // If this block is missing from the drawing, each row is skipped
                                // but still advances the meter.
                                string nameBlock = settings.SBlockCross_Name;

                                // BLOCK DRAW
                                if (blkTable.Has(nameBlock))
                                {
                                    // BCK_CROSS_INFO_ATTS is split on semicolons, just like the
                                    // other attribute strings.
                                    string strAtts = drCur["BCK_CROSS_INFO_ATTS"].ToString().Trim();
                                    string[] arrayAtts = strAtts.Split(';');
                                    int iAtt = 0;

                                    BlockTableRecord blockTableRecord = (BlockTableRecord)trans.GetObject(blkTable[nameBlock], OpenMode.ForRead);

                                    elevation = 0;
                                    Point3d pt3d = new Point3d(Convert.ToDouble(drCur["CROSS_X"]), Convert.ToDouble(drCur["CROSS_Y"]), elevation);

                                    using (BlockReference blockReference = new BlockReference(pt3d, blockTableRecord.ObjectId))
                                    {
                                        blockReference.ScaleFactors = new Scale3d(settings.SBlockCross_Scale);

                                        modelSpace.AppendEntity(blockReference);
                                        trans.AddNewlyCreatedDBObject(blockReference, true);

                                        // OBTIENE ATRIBUTOS
                                        int iTextString = 0;
                                        // iTextString ends as the length of the longest value
                                        // placed in an attribute. It is used below to size the
                                        // block's horizontal line.
                                        foreach (ObjectId id in blockTableRecord)
                                        {
                                            DBObject obj = id.GetObject(OpenMode.ForRead);
                                            AttributeDefinition attDef = obj as AttributeDefinition;
                                            if (attDef != null && !attDef.Constant)
                                            {
                                                using (AttributeReference attRef = new AttributeReference())
                                                {
                                                    if (iAtt < arrayAtts.Length)
                                                    {
                                                        attRef.SetAttributeFromBlock(attDef, blockReference.BlockTransform);
                                                        attRef.WidthFactor = settings.SBlockCross_WidthFactor;
                                                        attRef.TextString = arrayAtts[iAtt];
                                                        // Only values taken from the list count toward the
                                                        // length. Definitions left empty do not.
                                                        if (iTextString < attRef.TextString.Length) iTextString = attRef.TextString.Length;
                                                        blockReference.AttributeCollection.AppendAttribute(attRef);
                                                        trans.AddNewlyCreatedDBObject(attRef, true);
                                                    }
                                                    else
                                                    {
                                                        attRef.SetAttributeFromBlock(attDef, blockReference.BlockTransform);
                                                        attRef.WidthFactor = settings.SBlocksMid_WidthFactor;
                                                        attRef.TextString = "";
                                                        blockReference.AttributeCollection.AppendAttribute(attRef);
                                                        trans.AddNewlyCreatedDBObject(attRef, true);
                                                    }
                                                    iAtt++;
                                                }
                                            }
                                        }

                                        // SET DYNAMIC BLOCK PARAMETERS
                                        DynamicBlockReferencePropertyCollection props = blockReference.DynamicBlockReferencePropertyCollection;
                                        // Dynamic properties are matched by exact name. Properties
                                        // that the block does not have are simply not set.
                                        foreach (DynamicBlockReferenceProperty prop in props)
                                        {
                                            if (prop.PropertyName == "HorizontalLine")
                                            {
                                                // For example, a width factor of 0.8, a longest text
                                                // of 11 characters and a scale of 1 give
                                                // (0.75)(10)(1) = 7.5. If no value was placed,
                                                // iTextString is 0 and the factor (iTextString - 1)
                                                // is -1.
                                                prop.Value = (settings.SBlockCross_WidthFactor - 0.05) * (iTextString - 1) * settings.SBlockCross_Scale;
                                            }
                                            else if (prop.PropertyName == "SlopingLine")
                                            {
                                                // The sloping line length is fixed and does not
                                                // depend on the row.
                                                prop.Value = 10.0;
                                            }
                                            else if (prop.PropertyName == "AngleSlopingLine")
                                            {

                                            }
                                        }

                                        ent = trans.GetObject(blockReference.ObjectId, OpenMode.ForWrite) as Entity;

                                        // XData combines both IDs, so ID_CROSS C1 with ID_PROFILE
                                        // P2 gives "ID_CROSS:C1;ID_PROFILE:P2".
                                        ClassAutocad.SetXData(trans, ent, "ID_CROSS:" + drCur["ID_CROSS"].ToString() + ";ID_PROFILE:" + drCur["ID_PROFILE"].ToString(), rat);

                                        ClassAutocad.SetLayerProperties(ent, nameLayer, settings.GralSetPropLayer);

                                        dMetrics["SFCrossNum"] += 1;

                                    }
                                }
                                pm.MeterProgress();
                                System.Windows.Forms.Application.DoEvents();
                            }
                            Thread.Sleep(pu_Delay);
                        }
                        // Commit is the only point where the drawn entities are kept. Any
                        // exception before it leaves the transaction to be disposed without
                        // committing, which discards everything drawn in this run.
                        trans.Commit();

                        // The drawing meter is stopped before leaving the transaction. The finally
                        // block stops and disposes it again.
                        pm.Stop();
                    }
                }
            }
            catch (System.Exception e)
            {
                // Codes "1", "2" and "4" come from the throws above. Any other exception shows its
                // own text.
                switch (e.Message)
                {
                    case "1":
                        System.Windows.Forms.MessageBox.Show("Error al leer el archivo de Excel",
                            "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;

                    case "2":
                        // The report is written only for validation failures. Its path is shown in
                        // the dialog and echoed to the command line.
                        excReader.SaveReport();

                        System.Windows.Forms.MessageBox.Show("Error al dibujar el archivo de Excel, verifique el archivo reporte de la ruta: \n" + excReader.FilePathReport,
                            "Advertencia", MessageBoxButtons.OK, MessageBoxIcon.Error);

                        ed.WriteMessage("\nArchivo reporte: {0}", (object)excReader.FilePathReport);
                        break;

                    // Reached when the message filter set bCanceled and a drawing loop threw "4".
                    // Nothing from the aborted transaction remains in the drawing.
                    case "4":
                        System.Windows.Forms.MessageBox.Show("*****Cancelado por el usuario*****",
                            "Advertencia", MessageBoxButtons.OK, MessageBoxIcon.Information);

                        ed.WriteMessage("\n*****Cancelado por el usuario*****");
                        break;

                    default:
                        System.Windows.Forms.MessageBox.Show(e.Message);
                        break;
                }
            }
            finally
            {
                // Runs on success, error and cancel alike, sending whatever counts were reached
                // before the run ended.
                ClassLicenseToolcaz.ToolcazUpdateMetrics_WIN(dMetrics);

                pm.Stop();
                pm.Dispose();
                // The connection is closed before the copy is deleted, because the reader was
                // opened on that copy.
                excReader.CloseConnection();
                // Removes the working copy made at the start. The user's chosen workbook is never
                // opened or changed.
                Utilities.DeleteCopyFile(filePath);
                // The message filter added before the try is removed on every exit path, so it
                // does not stay on the application's message loop.
                System.Windows.Forms.Application.RemoveMessageFilter(mmFilt);
                ed.WriteMessage("\nReporte: {0}", (object)"Proceso terminado!!!");
            }
        }
    }
}
