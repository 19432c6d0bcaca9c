/*
 * Reads an Excel workbook through an OLE DB wrapper and draws its rows into the model space of the
 * active AutoCAD drawing. Links from the POLYLINES sheet become 2D or 3D polylines, an optional
 * block can sit at the middle of each link, and point blocks come from the BLOCKS sheet.
 * WaterFloor runs in two phases. First it checks each sheet's existence, columns, value types,
 * block names and layers, keeping the row sets and a record count. Then, under a document lock and
 * a single transaction, it walks those rows to create entities and tags each one with its row ID
 * as XData. Failures and user cancellation are raised as exceptions whose message is a short code;
 * one outer handler turns each code into a message, and a finally block reports metrics and
 * releases the file copy, the connection and the message filter. WaterProfileForm is a separate
 * command that opens a profile dialog.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;


using Caldaria.Toolcaz.CAD;
using Caldaria.Toolcaz.UTILS;
using static Caldaria.Toolcaz.UTILS.ClassUtility;

using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Windows.Forms;

namespace Caldaria.Toolcaz.WATER
{
    public partial class ClassWater
    {
        /// <summary>
        /// Draws the chosen workbook according to settings. Gral3D selects 3D polylines and block
        /// elevations, WPolylines and WBlocks switch each entity kind on, and WBlocksMid adds a
        /// block on the middle segment of every link. The scale, width-factor and layer-property
        /// options are passed on to the created entities. The method returns before touching the
        /// drawing when no file is chosen or the copy cannot be made.
        /// </summary>
        public void WaterFloor(ClassSettingsWater settings)
        {
            string FilePathExcel = Utilities.GetPathFile("Archivo Excel para dibujar ACUEDUCTO en planta");
            if (FilePathExcel == null) return;
            // All reading below goes through this copy, which the outer finally deletes on every
            // exit path after this point.
            string FilePathExcelCopy = Utilities.CreateCopyFile(FilePathExcel);
            if (FilePathExcelCopy == null) return;

            //Conexion con el archivo de Excel
            ClassOLEDB oOLEDB = new ClassOLEDB(FilePathExcelCopy, ClassOLEDB.ModeFile.fileRead);
            // Milliseconds passed to Thread.Sleep after each validation step and after each
            // drawing loop, so each pause lasts 5 ms.
            int delayTime = 5;
            // Progress limit for the drawing phase: BLOCKS rows plus POLYLINES rows, with vertices
            // not counted. Example: 40 block rows and 25 link rows give a limit of 65.
            int NumRegisters = 0;

            //Referencias de AutoCAD
            Double blockZ;
            // Document, database and editor that are active when the command starts; every entity
            // goes into this database and every command-line message goes to this editor.
            Autodesk.AutoCAD.ApplicationServices.Document MyDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.DatabaseServices.Database MyDb = MyDoc.Database;
            Autodesk.AutoCAD.EditorInput.Editor MyEd = MyDoc.Editor;

            //Barra de progreso
            Autodesk.AutoCAD.Runtime.ProgressMeter Progreso = new Autodesk.AutoCAD.Runtime.ProgressMeter();
            Progreso.Start("Cargando archivo de Excel:");

            // The filter exposes bCanceled, which both drawing loops poll at the start of each
            // row. It is registered here and removed in the outer finally, and the DoEvents calls
            // in the loops pump pending window messages so the filter sees them while the loops
            // run.
            MyMessageFilter messageFilter = new MyMessageFilter();
            System.Windows.Forms.Application.AddMessageFilter(messageFilter);

            //Tablas del archivo de Excel
            String SQLDataSource;
            String SheetName;
            // Each of these row sets stays null when its sheet is missing or lacks a required
            // column. The drawing phase skips a null set, so a workbook may hold only some of the
            // sheets.
            DataRowCollection DrcRowsPolylines = null;
            DataRowCollection DrcRowsVertex = null;
            DataRowCollection DrcRowsBlocks = null;
            Dictionary<string, bool> CCValidationResult;
            Dictionary<string, string> ListDataTypesExcel;
            // Counters sent to the metrics call in the outer finally, whichever path the method
            // leaves by. Each one grows only when an entity of its kind is appended.
            Dictionary<string, double> MetricsUpdateValues = new Dictionary<string, double>() {
                     { "WFBlockNum" , 0}, 
                     { "WFPolylineNum" , 0},
                     { "WFPolylineLength" , 0},
                     { "WFBlockMidNum" , 0}
                 };

            // Failures below are turned into exceptions whose message is a code for the final
            // catch: "1" for a failed connection, "2" for errors the wrapper reports after
            // validation, and "4" for cancellation. An exception with any other message is shown
            // as it is.
            try
            {
                //Verifica si la conexion a sido exitosa
                if (oOLEDB.IsError) throw new System.Exception("1");
                // hasAllColumns is overwritten by TryGetValue for each sheet, and isExist by
                // ValidateExistSheet, so neither value carries over from one sheet to the next.
                bool hasAllColumns = false;
                bool isExist = true;

                //Progreso Validacion archivo Excel
                Progreso = new Autodesk.AutoCAD.Runtime.ProgressMeter();
                // Three steps, one for each sheet checked in turn: BLOCKS, VERTICES and POLYLINES.
                Progreso.SetLimit(3);
                Progreso.Start("Validando Excel:");
                try
                {
                    //Verifica si existe la hoja
                    SheetName = "BLOCKS";
                    // BLOCKS is checked first because the POLYLINES query joins it twice to get
                    // the coordinates of each link's end points.
                    isExist = oOLEDB.ValidateExistSheet(SheetName);

                    if (isExist)
                    {
                        // Each required column starts as false and ALL_COLUMNS starts as true. The
                        // ALL_COLUMNS entry of the returned dictionary alone decides whether the
                        // sheet is read.
                        CCValidationResult = new Dictionary<string, bool>() {
                             { "ID" , false}, 
                             { "X_COORD" , false}, 
                             { "Y_COORD" , false},
                             { "ELEVATION" , false},
                             { "BCK_NAME" , false},
                             { "BCK_LAYER" , false},
                             { "BCK_ATTS" , false},
                             { "ALL_COLUMNS" , true}
                         };
                        //Verifica si existen las columnas en la hoja
                        CCValidationResult = oOLEDB.ValidateColumns(SheetName, CCValidationResult);
                        CCValidationResult.TryGetValue("ALL_COLUMNS", out hasAllColumns);

                        if (hasAllColumns)
                        {
                            // Rows with a null or empty ID are dropped here, so they are neither
                            // counted for progress nor drawn.
                            SQLDataSource = @"SELECT
                                    BCK.ID, 
                                    BCK.X_COORD, 
                                    BCK.Y_COORD, 
                                    BCK.ELEVATION, 
                                    BCK.BCK_NAME,
                                    BCK.BCK_LAYER, 
                                    BCK.BCK_ATTS
                                 FROM [BLOCKS$] BCK
                                    WHERE BCK.ID IS NOT NULL AND BCK.ID <> '';";
                            oOLEDB.CreateDataSet(SQLDataSource);

                            //Se obtienen los resultado en filas que contiene la tabla que se envio al metodo del SQL
                            DrcRowsBlocks = oOLEDB.MyDataSet.Tables[0].Rows;
                            NumRegisters = NumRegisters + DrcRowsBlocks.Count;

                            ListDataTypesExcel = new Dictionary<string, string>() {
                             { "ID" , "string"},
                             { "X_COORD" , "double"},
                             { "Y_COORD" , "double"},
                             { "ELEVATION" , "double"},
                             { "BCK_NAME" , "string"},
                             { "BCK_LAYER" , "string"},
                             { "BCK_ATTS" , "string"}
                         };

                            // Checks the values against the type map, then the BCK_NAME and
                            // BCK_LAYER columns against the drawing's blocks and layers. Whatever
                            // state these calls leave in IsError is what skips the POLYLINES step
                            // and raises code "2" after the third sheet.
                            oOLEDB.ValidateDataSet(SheetName, DrcRowsBlocks, ListDataTypesExcel);
                            oOLEDB.ValidateBlocks(SheetName, "BCK_NAME");
                            oOLEDB.ValidateLayers(SheetName, "BCK_LAYER");

                        }
                    }
                    // After each sheet the meter advances one step, DoEvents lets the interface
                    // process waiting messages, and the thread pauses briefly.
                    Progreso.MeterProgress();
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(delayTime);

                    //Verifica si existe la hoja VERTICES
                    SheetName = "VERTICES";
                    // Each VERTICES row holds an intermediate point of a link, keyed by the link
                    // ID, with INDEX_V giving its order.
                    isExist = oOLEDB.ValidateExistSheet(SheetName);

                    if (isExist)
                    {
                        CCValidationResult = new Dictionary<string, bool>() {
                             { "ID" , false},
                             { "INDEX_V", false},
                             { "X_COORD" , false},
                             { "Y_COORD" , false},
                             { "ELEVATION" , false},
                             { "ALL_COLUMNS" , true}
                         };
                        //Verifica si existen las columnas en la hoja
                        CCValidationResult = oOLEDB.ValidateColumns(SheetName, CCValidationResult);
                        CCValidationResult.TryGetValue("ALL_COLUMNS", out hasAllColumns);

                        if (hasAllColumns)
                        {
                            // This full read is used in the drawing phase only as a non-empty
                            // check. The vertices of each link are queried again, one link at a
                            // time, sorted by INDEX_V.
                            SQLDataSource = @"SELECT
                                    VERTEX.ID AS ID,
                                    VERTEX.INDEX_V AS INDEX_V,
                                    VERTEX.X_COORD AS X_COORD,
                                    VERTEX.Y_COORD AS Y_COORD,
                                    VERTEX.ELEVATION AS ELEVATION                                     
                                FROM [VERTICES$] VERTEX 
                                    WHERE VERTEX.ID IS NOT NULL AND VERTEX.ID <> '';";
                            oOLEDB.CreateDataSet(SQLDataSource);

                            //Se obtienen los resultado en filas que contiene la tabla que se envio al metodo del SQL
                            DrcRowsVertex = oOLEDB.MyDataSet.Tables[0].Rows;
                            // INDEX_V is checked as an integer because it sets the vertex order in
                            // the per-link queries.
                            ListDataTypesExcel = new Dictionary<string, string>() {
                             { "ID" , "string"},
                             { "INDEX_V" , "integer"},
                             { "X_COORD" , "double"},
                             { "Y_COORD" , "double"},
                             { "ELEVATION" , "double"}
                         };
                            oOLEDB.ValidateDataSet(SheetName, DrcRowsVertex, ListDataTypesExcel);
                        }
                    }
                    Progreso.MeterProgress();
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(delayTime);

                    //Verifica si existe la hoja POLYLINES
                    SheetName = "POLYLINES";
                    isExist = oOLEDB.ValidateExistSheet(SheetName);
                    // POLYLINES is skipped when the wrapper already reports an error, so a faulty
                    // BLOCKS sheet never reaches the join below.
                    if (isExist && !oOLEDB.IsError)
                    {
                        CCValidationResult = new Dictionary<string, bool>() {
                             { "ID" , false},
                             { "ID_FROM" , false},
                             { "ID_TO" , false},
                             { "LAYER_PLAN" , false},
                             { "ALL_COLUMNS" , true}
                         };

                        // The three mid-block columns are required only when mid blocks are
                        // enabled. The same flag also adds them to the query, the type map and the
                        // block and layer checks below, and these four places must stay in step.
                        if (settings.WBlocksMid)
                        {
                            CCValidationResult.Add("MID_BCK_NAME", false);
                            CCValidationResult.Add("MID_BCK_LAYER", false);
                            CCValidationResult.Add("MID_BCK_ATTS", false);
                        }

                        //Verifica si existen las columnas en la hoja
                        CCValidationResult = oOLEDB.ValidateColumns(SheetName, CCValidationResult);
                        CCValidationResult.TryGetValue("ALL_COLUMNS", out hasAllColumns);
                        if (hasAllColumns)
                        {
                            // The end-point coordinates come from BLOCKS rows, not from POLYLINES.
                            // Example: a link from a block at (0,0) to a block at (100,50) gets
                            // X_COORD_FROM 0, Y_COORD_FROM 0, X_COORD_TO 100 and Y_COORD_TO 50.
                            string SQLSelectColumns = @"SELECT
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
                            // The leading comma joins these columns onto the select list above;
                            // the FROM clause is appended after them.
                            if (settings.WBlocksMid)
                                SQLSelectColumns = SQLSelectColumns + @", LINK.MID_BCK_NAME AS MID_BCK_NAME
                                                , LINK.MID_BCK_LAYER AS MID_BCK_LAYER
                                                , LINK.MID_BCK_ATTS AS MID_BCK_ATTS ";


                            // The two INNER JOINs drop any link whose ID_FROM or ID_TO matches no
                            // ID in BLOCKS, so such a link is neither counted nor drawn. The
                            // nested parentheses are the form the Access SQL dialect used by OLE
                            // DB for Excel requires when a query has more than one join.
                            SQLDataSource = SQLSelectColumns +
                                @" FROM (([POLYLINES$] LINK 
                                                    INNER JOIN [BLOCKS$] NFROM ON LINK.ID_FROM = NFROM.ID) 
                                                    INNER JOIN [BLOCKS$] NTO ON LINK.ID_TO = NTO.ID) WHERE LINK.ID IS NOT NULL AND LINK.ID <> '';";

                            oOLEDB.CreateDataSet(SQLDataSource);

                            //Se obtienen los resultado en filas que contiene la tabla que se envio al metodo del SQL
                            DrcRowsPolylines = oOLEDB.MyDataSet.Tables[0].Rows;
                            // Only links that survived the joins are added to the progress limit.
                            NumRegisters = NumRegisters + DrcRowsPolylines.Count;

                            ListDataTypesExcel = new Dictionary<string, string>() {
                             { "ID" , "string"},
                             { "ID_FROM" , "string"},
                             { "ID_TO" , "string"},
                             { "LAYER_PLAN" , "string"},
                             { "X_COORD_FROM" , "double"},
                             { "Y_COORD_FROM" , "double"},
                             { "ELEVATION_FROM" , "double"},
                             { "X_COORD_TO" , "double"},
                             { "Y_COORD_TO" , "double"},
                             { "ELEVATION_TO" , "double"}
                         };

                            if (settings.WBlocksMid)
                            {
                                ListDataTypesExcel.Add("MID_BCK_NAME", "string");
                                ListDataTypesExcel.Add("MID_BCK_LAYER", "string");
                                ListDataTypesExcel.Add("MID_BCK_ATTS", "string");
                            }

                            // The expected types cover the joined coordinate columns as well, so a
                            // block row with a bad coordinate also shows up when it is used as a
                            // link end.
                            oOLEDB.ValidateDataSet(SheetName, DrcRowsPolylines, ListDataTypesExcel);

                            oOLEDB.ValidateLayers(SheetName, "LAYER_PLAN");

                            if (settings.WBlocksMid)
                            {
                                oOLEDB.ValidateBlocks(SheetName, "MID_BCK_NAME");
                                oOLEDB.ValidateLayers(SheetName, "MID_BCK_LAYER");
                            }
                        }
                    }
                    Progreso.MeterProgress();
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(delayTime);

                    // Raised only after all three sheets have been checked, so the report saved
                    // under code "2" can cover problems from every sheet.
                    if (oOLEDB.IsError) throw new System.Exception("2");
                }
                catch
                {
                    throw;
                }
                // Closes the validation meter before the drawing meter is created.
                Progreso.Stop();

                //Bloquea el archivo de AutoCAD
                DocumentLock Lock = MyDoc.LockDocument();
                // The finally of this try releases the lock whether the transaction commits or an
                // exception, a cancel included, leaves it.
                try
                {
                    // Every entity is created in this one transaction, which is committed only
                    // after both loops finish. Any exception, a cancel included, disposes it
                    // uncommitted, and then none of the entities drawn so far stays in the
                    // drawing.
                    using (Autodesk.AutoCAD.DatabaseServices.Transaction Tr = MyDb.TransactionManager.StartTransaction())
                    {
                        //Barra de progreso dibujar el archivo de Excel
                        Progreso = new Autodesk.AutoCAD.Runtime.ProgressMeter();
                        // The polyline loop advances the meter once per link, and the block loop
                        // once per block row, but only when WBlocks is on.
                        Progreso.SetLimit(NumRegisters);
                        Progreso.Start("Dibujando (Escape para cancelar):");

                        //Abre la tabla de Bloques en lectura
                        BlockTable BlkTbl = (BlockTable)Tr.GetObject(MyDb.BlockTableId, OpenMode.ForRead);

                        //Abre la tabla de las capas en lectura
                        LayerTable MyLayers = (LayerTable)Tr.GetObject(MyDb.LayerTableId, OpenMode.ForRead);

                        //Abre el Bloque ModelSpace en escritura para agregar entidades
                        BlockTableRecord BlkTblRcd;
                        // Model space is the only record opened for write; every new polyline and
                        // block reference is appended to it.
                        BlkTblRcd = (Tr.GetObject(BlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord);

                        // The registered-application table is passed to SetXData together with
                        // each row ID.
                        RegAppTable RegAppTb = (RegAppTable)Tr.GetObject(MyDb.RegAppTableId, OpenMode.ForRead);

                        Entity MyEnt;
                        // PtColl gathers the plan points (X, Y) of each link in both branches, so
                        // the mid block is placed the same way for 2D and 3D output.
                        Point2dCollection PtColl;

                        if (DrcRowsPolylines != null)
                        {
                            //Itera las tablas del archivo de Excel y obtiene cada registro                
                            foreach (DataRow DRwRow in DrcRowsPolylines)
                            {
                                PtColl = new Point2dCollection();
                                //Nombre de la capa donde se dibujara la linea
                                string CurrentLayerPlan = DRwRow["LAYER_PLAN"].ToString().Trim();
                                // Raises code "4" before anything is built for this row; the outer
                                // catch reports it, and the transaction is left uncommitted.
                                if(messageFilter.bCanceled) throw new System.Exception("4");

                                //Mide la polilinea 3D y asigna las propiedades de la capa
                                if (settings.Gral3D)
                                {
                                    //Crea una nueva polilinea 3D
                                    Polyline3d Polyline3DCurrent = new Polyline3d();
                                    Polyline3DCurrent.SetDatabaseDefaults();
                                    //Creo coleccion y agrego los puntos de la polilinea 3d
                                    Point3dCollection PtColl3d = new Point3dCollection();
                                    // Each point goes into both collections: PtColl3d builds the
                                    // polyline, and PtColl only holds the plan positions for the
                                    // mid block.
                                    PtColl3d.Add(new Point3d(Convert.ToDouble(DRwRow["X_COORD_FROM"]), Convert.ToDouble(DRwRow["Y_COORD_FROM"]), Convert.ToDouble(DRwRow["ELEVATION_FROM"])));
                                    PtColl.Add(new Point2d(Convert.ToDouble(DRwRow["X_COORD_FROM"]), Convert.ToDouble(DRwRow["Y_COORD_FROM"])));

                                    //Se obtienen los resultado en filas que contiene la tabla que se envio al metodo del SQL
                                    if (DrcRowsVertex != null && DrcRowsVertex.Count > 0)
                                    {
                                        DataRowCollection DrcRowsVertexTmp = null;
                                        // The ID is put into the SQL text with every single quote
                                        // doubled, so an ID such as O'B stays one string literal.
                                        // ORDER BY sets the order of the intermediate points: rows
                                        // with INDEX_V 2, 1 and 3 are added as 1, 2, 3.
                                        oOLEDB.CreateDataSet("SELECT ID, INDEX_V, X_COORD, Y_COORD, ELEVATION FROM [VERTICES$] " +
                                            "WHERE ID = '" + DRwRow["ID"].ToString().Replace("'", "''") + "' ORDER BY INDEX_V ASC;");
                                        DrcRowsVertexTmp = oOLEDB.MyDataSet.Tables[0].Rows;

                                        foreach (DataRow DRwVertex in DrcRowsVertexTmp)
                                        {

                                            PtColl3d.Add(new Point3d(Convert.ToDouble(DRwVertex["X_COORD"]), Convert.ToDouble(DRwVertex["Y_COORD"]), Convert.ToDouble(DRwVertex["ELEVATION"])));
                                            PtColl.Add(new Point2d(Convert.ToDouble(DRwVertex["X_COORD"]), Convert.ToDouble(DRwVertex["Y_COORD"])));
                                        }
                                    }

                                    //Punto Final
                                    PtColl3d.Add(new Point3d(Convert.ToDouble(DRwRow["X_COORD_TO"]), Convert.ToDouble(DRwRow["Y_COORD_TO"]), Convert.ToDouble(DRwRow["ELEVATION_TO"])));
                                    // Adding the end point last gives the vertex order FROM, then
                                    // the intermediate points in INDEX_V order, then TO.
                                    PtColl.Add(new Point2d(Convert.ToDouble(DRwRow["X_COORD_TO"]), Convert.ToDouble(DRwRow["Y_COORD_TO"])));

                                    // The points are gathered even when WPolylines is off, so the
                                    // mid block can be placed.
                                    if (settings.WPolylines)
                                    {
                                        // The 3D polyline has to belong to the database before
                                        // AppendVertex can add vertices, so it is appended ahead of them.
                                        BlkTblRcd.AppendEntity(Polyline3DCurrent);
                                        Tr.AddNewlyCreatedDBObject(Polyline3DCurrent, true);
                                        foreach (Point3d Pt3d in PtColl3d)
                                        {
                                            PolylineVertex3d PtVertex = new PolylineVertex3d(Pt3d);
                                            Polyline3DCurrent.AppendVertex(PtVertex);
                                            // Each vertex joins the transaction right after it is
                                            // appended to the polyline.
                                            Tr.AddNewlyCreatedDBObject(PtVertex, true);
                                        }
                                        MyEnt = Tr.GetObject(Polyline3DCurrent.ObjectId, OpenMode.ForWrite) as Entity;
                                        // The row ID stored as XData ties the polyline back to its
                                        // workbook row.
                                        ClassAutocad.SetXData(Tr, MyEnt, DRwRow["ID"].ToString(), RegAppTb);
                                        ClassAutocad.SetLayerProperties(MyEnt, CurrentLayerPlan, settings.GralSetPropLayer);

                                        //Actualiza las metricas
                                        MetricsUpdateValues["WFPolylineNum"] = MetricsUpdateValues["WFPolylineNum"] + 1;
                                        // Polyline3d.Length includes the changes in elevation.
                                        // Example: from (0,0,0) to (30,40,120) adds 130, where the
                                        // plan distance would be 50.
                                        MetricsUpdateValues["WFPolylineLength"] = MetricsUpdateValues["WFPolylineLength"] + Polyline3DCurrent.Length;
                                    }
                                }
                                else
                                {
                                    //Mide la polyline 2 y asigna las propiedades de la capa
                                    //Renombra el contador a 0 para asignar vertices
                                    int i = 0;

                                    //Crea una nueva polilinea 2D
                                    Polyline PolylineCurrent = new Polyline();

                                    //Inicio de polilinea 2D
                                    Point2d Pt2d = new Point2d(Convert.ToDouble(DRwRow["X_COORD_FROM"]), Convert.ToDouble(DRwRow["Y_COORD_FROM"]));
                                    // i is the AddVertexAt index. It goes up by one before each
                                    // later point, so every vertex is inserted at the end, with
                                    // zero bulge and zero widths, which makes every segment
                                    // straight.
                                    PtColl.Add(new Point2d(Convert.ToDouble(DRwRow["X_COORD_FROM"]), Convert.ToDouble(DRwRow["Y_COORD_FROM"])));
                                    PolylineCurrent.AddVertexAt(i, Pt2d, 0, 0, 0);

                                    //Se obtienen los resultado en filas que contiene la tabla que se envio al metodo del SQL
                                    if (DrcRowsVertex != null && DrcRowsVertex.Count > 0)
                                    {
                                        DataRowCollection DrcRowsVertexTmp = null;
                                        // Same per-link query as in the 3D branch but without
                                        // ELEVATION, because plan polylines ignore all elevations.
                                        oOLEDB.CreateDataSet("SELECT ID, INDEX_V, X_COORD, Y_COORD FROM [VERTICES$] " +
                                            "WHERE ID = '" + DRwRow["ID"].ToString().Replace("'", "''") + "' ORDER BY INDEX_V ASC;");
                                        DrcRowsVertexTmp = oOLEDB.MyDataSet.Tables[0].Rows;
                                        foreach (DataRow DRwVertex in DrcRowsVertexTmp)
                                        {
                                            //Aumenta el contador en uno
                                            i = i + 1;
                                            //Dibuja los vertices de la polilinea                                            
                                            Pt2d = new Point2d(Convert.ToDouble(DRwVertex["X_COORD"]), Convert.ToDouble(DRwVertex["Y_COORD"]));
                                            PtColl.Add(new Point2d(Convert.ToDouble(DRwVertex["X_COORD"]), Convert.ToDouble(DRwVertex["Y_COORD"])));
                                            PolylineCurrent.AddVertexAt(i, Pt2d, 0, 0, 0);
                                        }

                                    }
                                    //Aumenta el contador en uno
                                    i = i + 1;

                                    //Fin de polilinea 2D
                                    Pt2d = new Point2d(Convert.ToDouble(DRwRow["X_COORD_TO"]), Convert.ToDouble(DRwRow["Y_COORD_TO"]));
                                    PtColl.Add(new Point2d(Convert.ToDouble(DRwRow["X_COORD_TO"]), Convert.ToDouble(DRwRow["Y_COORD_TO"])));
                                    // A link without intermediate points gets indexes 0 and 1; a
                                    // link with three intermediate points ends at index 4.
                                    PolylineCurrent.AddVertexAt(i, Pt2d, 0, 0, 0);

                                    if (settings.WPolylines)
                                    {
                                        // Unlike the 3D polyline, the lightweight polyline takes
                                        // its vertices before it enters the database.
                                        PolylineCurrent.SetDatabaseDefaults();
                                        BlkTblRcd.AppendEntity(PolylineCurrent);
                                        Tr.AddNewlyCreatedDBObject(PolylineCurrent, true);

                                        MyEnt = Tr.GetObject(PolylineCurrent.ObjectId, OpenMode.ForWrite) as Entity;
                                        ClassAutocad.SetXData(Tr, MyEnt, DRwRow["ID"].ToString(), RegAppTb);
                                        ClassAutocad.SetLayerProperties(MyEnt, CurrentLayerPlan, settings.GralSetPropLayer);

                                        //Actualiza las metricas
                                        MetricsUpdateValues["WFPolylineNum"] = MetricsUpdateValues["WFPolylineNum"] + 1;
                                        // Plan length only. Example: from (0,0) to (30,40) adds
                                        // 50, whatever the elevations are.
                                        MetricsUpdateValues["WFPolylineLength"] = MetricsUpdateValues["WFPolylineLength"] + PolylineCurrent.Length;
                                    }
                                }
                                // The mid block is placed from PtColl whether or not WPolylines is
                                // on.
                                if (settings.WBlocksMid)
                                {
                                    //Dibuja un bloque en medio de la polilinea
                                    string BlockMidName = DRwRow["MID_BCK_NAME"].ToString();
                                    string BlockMidLayer = DRwRow["MID_BCK_LAYER"].ToString();

                                    // A mid-block name that is not defined in the drawing is
                                    // skipped without any message, and the meter still advances
                                    // for the row.
                                    if (BlkTbl.Has(BlockMidName))
                                    {
                                        //Bloque de atributos en medio de la polilinea
                                        string[] ArrMidBlockAtts = DRwRow["MID_BCK_ATTS"].ToString().Trim().Split(';');
                                        int IdxMidBlockAtt = 0;
                                        BlockTableRecord BlkMidRecord = BlkTbl[BlockMidName].GetObject(OpenMode.ForRead) as BlockTableRecord;
                                        // Picks the segment between points Count/2 − 1 and
                                        // Count/2. PtColl always holds at least the start and end
                                        // points, so the index is at least 1. Examples: 2 points
                                        // use segment 0–1, 4 points use 1–2, and 5 points also use
                                        // 1–2, the second of four segments.
                                        int AvgIndexCoords = PtColl.Count / 2;
                                        Point2d Pt2dAvgStart = PtColl[AvgIndexCoords - 1];
                                        Point2d Pt2dAvgEnd = PtColl[AvgIndexCoords];
                                        // Midpoint of that segment, always at Z 0, even when
                                        // Gral3D is on. Example: start (0,0) and end (10,10) give
                                        // (5,5,0).
                                        Point3d Pt3dInterpolate = new Point3d((Pt2dAvgStart.X + Pt2dAvgEnd.X) / 2, (Pt2dAvgStart.Y + Pt2dAvgEnd.Y) / 2, 0);
                                        // Direction of the segment from the X axis in radians,
                                        // between 0 and 2π; the example segment gives π/4.
                                        double AngleInterpolate = Pt2dAvgStart.GetVectorTo(Pt2dAvgEnd).Angle;
                                        using (BlockReference BrcMidBlock = new BlockReference(Pt3dInterpolate, BlkMidRecord.ObjectId))
                                        {
                                            // Add BlockReference
                                            BlkTblRcd.AppendEntity(BrcMidBlock);
                                            Tr.AddNewlyCreatedDBObject(BrcMidBlock, true);
                                            // Rotation and scale are set before any attribute is
                                            // created, so SetAttributeFromBlock places each
                                            // attribute with the final BlockTransform.
                                            BrcMidBlock.Rotation = AngleInterpolate;
                                            BrcMidBlock.ScaleFactors = new Scale3d(settings.WBlocksMid_Scale);


                                            // Walks the definition's entities in stored order.
                                            // Each non-constant attribute definition takes the
                                            // next value from the split list, and constant ones
                                            // consume none.
                                            foreach (ObjectId OId in BlkMidRecord)
                                            {
                                                DBObject DBObjLoop = OId.GetObject(OpenMode.ForRead);
                                                AttributeDefinition SourceAttDef = DBObjLoop as AttributeDefinition;
                                                if ((SourceAttDef != null) && (!SourceAttDef.Constant))
                                                {
                                                    using (AttributeReference AttRefNew = new AttributeReference())
                                                    {
                                                        // Definitions beyond the supplied values get empty
                                                        // text. Example: "D=100;PVC" against three
                                                        // definitions gives D=100, PVC and an empty third
                                                        // attribute.
                                                        if (IdxMidBlockAtt < ArrMidBlockAtts.Length)
                                                        {
                                                            AttRefNew.SetAttributeFromBlock(SourceAttDef, BrcMidBlock.BlockTransform);
                                                            AttRefNew.WidthFactor = settings.WBlocksMid_WidthFactor;
                                                            AttRefNew.TextString = ArrMidBlockAtts[IdxMidBlockAtt];
                                                            BrcMidBlock.AttributeCollection.AppendAttribute(AttRefNew);
                                                            Tr.AddNewlyCreatedDBObject(AttRefNew, true);
                                                        }
                                                        else
                                                        {
                                                            AttRefNew.SetAttributeFromBlock(SourceAttDef, BrcMidBlock.BlockTransform);
                                                            AttRefNew.WidthFactor = settings.WBlocksMid_WidthFactor;
                                                            AttRefNew.TextString = "";
                                                            BrcMidBlock.AttributeCollection.AppendAttribute(AttRefNew);
                                                            Tr.AddNewlyCreatedDBObject(AttRefNew, true);
                                                        }
                                                        IdxMidBlockAtt++;
                                                    }
                                                }
                                            }
                                            MyEnt = Tr.GetObject(BrcMidBlock.ObjectId, OpenMode.ForWrite) as Entity;
                                            // The mid block carries the link's row ID and is put
                                            // on the MID_BCK_LAYER layer, not on the polyline's
                                            // layer.
                                            ClassAutocad.SetXData(Tr, MyEnt, DRwRow["ID"].ToString(), RegAppTb);
                                            ClassAutocad.SetLayerProperties(MyEnt, BlockMidLayer, settings.GralSetPropLayer);


                                            //Actualiza las metricas
                                            MetricsUpdateValues["WFBlockMidNum"] = MetricsUpdateValues["WFBlockMidNum"] + 1;

                                        }
                                    }
                                }
                                // Advances once per link, including links whose polyline or mid
                                // block was not drawn.
                                Progreso.MeterProgress();
                                System.Windows.Forms.Application.DoEvents();
                            }
                            // The pause comes once after the whole loop, not once per row.
                            Thread.Sleep(delayTime);
                        }

                        // Blocks are drawn after all links and only when WBlocks is on, although
                        // BLOCKS rows were counted in NumRegisters either way.
                        if (settings.WBlocks && DrcRowsBlocks != null)
                        {
                            //Itera las tablas del archivo de Excel y obtiene cada registro                
                            foreach (DataRow DRwRowBlock in DrcRowsBlocks)
                            {
                                // Same cancellation check as in the link loop, made once per block
                                // row.
                                if (messageFilter.bCanceled) throw new System.Exception("4");
                                //Nombre de la capa donde se dibujara el bloque

                                string CurrentLayerBlock = DRwRowBlock["BCK_LAYER"].ToString().Trim();

                                //Nombre del bloque
                                string BlockName = DRwRowBlock["BCK_NAME"].ToString();
                                //Carga el bloque
                                if (BlkTbl.Has(BlockName))
                                {
                                    //Atributos del bloque
                                    string[] ArrBlockAtts = DRwRowBlock["BCK_ATTS"].ToString().Trim().Split(';');
                                    // Same attribute scheme as the mid block: each non-constant
                                    // definition, in order, takes the next semicolon-separated
                                    // value, or empty text when none remain.
                                    int IdxBlockAtt = 0;
                                    BlockTableRecord BlkRecord = BlkTbl[BlockName].GetObject(OpenMode.ForRead) as BlockTableRecord;
                                    blockZ = 0;
                                    // Z comes from ELEVATION only in 3D mode; otherwise the block
                                    // sits at Z 0.
                                    if (settings.Gral3D) blockZ = Convert.ToDouble(DRwRowBlock["ELEVATION"]);

                                    Point3d Pt = new Point3d(Convert.ToDouble(DRwRowBlock["X_COORD"]), Convert.ToDouble(DRwRowBlock["Y_COORD"]), blockZ);
                                    using (BlockReference BrcBlock = new BlockReference(Pt, BlkRecord.ObjectId))
                                    {
                                        //Asigno la escala
                                        BrcBlock.ScaleFactors = new Scale3d(settings.WBlocks_Scale);

                                        // Add the block to the Model Space and the transaction       
                                        BlkTblRcd.AppendEntity(BrcBlock);
                                        // The reference is in model space before its attributes
                                        // are created, so BlockTransform already includes the
                                        // scale set above.
                                        Tr.AddNewlyCreatedDBObject(BrcBlock, true);

                                        foreach (ObjectId OId in BlkRecord)
                                        {
                                            DBObject DBObjLoop = OId.GetObject(OpenMode.ForRead);
                                            AttributeDefinition SourceAttDef = DBObjLoop as AttributeDefinition;
                                            if ((SourceAttDef != null) && (!SourceAttDef.Constant))
                                            {
                                                using (AttributeReference AttRefNew = new AttributeReference())
                                                {
                                                    if (IdxBlockAtt < ArrBlockAtts.Length)
                                                    {
                                                        AttRefNew.SetAttributeFromBlock(SourceAttDef, BrcBlock.BlockTransform);
                                                        AttRefNew.WidthFactor = settings.WBlocks_WidthFactor;
                                                        AttRefNew.TextString = ArrBlockAtts[IdxBlockAtt];
                                                        BrcBlock.AttributeCollection.AppendAttribute(AttRefNew);
                                                        Tr.AddNewlyCreatedDBObject(AttRefNew, true);
                                                    }
                                                    else
                                                    {
                                                        AttRefNew.SetAttributeFromBlock(SourceAttDef, BrcBlock.BlockTransform);
                                                        AttRefNew.WidthFactor = settings.WBlocks_WidthFactor;
                                                        AttRefNew.TextString = "";
                                                        BrcBlock.AttributeCollection.AppendAttribute(AttRefNew);
                                                        Tr.AddNewlyCreatedDBObject(AttRefNew, true);
                                                    }
                                                    IdxBlockAtt++;
                                                }
                                            }
                                        }

                                        MyEnt = Tr.GetObject(BrcBlock.ObjectId, OpenMode.ForWrite) as Entity;
                                        // The XData holds the block's own row ID, the same ID that
                                        // links name in ID_FROM and ID_TO.
                                        ClassAutocad.SetXData(Tr, MyEnt, DRwRowBlock["ID"].ToString(), RegAppTb);
                                        ClassAutocad.SetLayerProperties(MyEnt, CurrentLayerBlock, settings.GralSetPropLayer);

                                        //Actualiza las metricas
                                        MetricsUpdateValues["WFBlockNum"] = MetricsUpdateValues["WFBlockNum"] + 1;

                                    }
                                }
                                // Advances once per block row, including rows whose block name is
                                // not defined.
                                Progreso.MeterProgress();
                                System.Windows.Forms.Application.DoEvents();
                            }
                            Thread.Sleep(delayTime);
                        }
                        // The drawing keeps the created entities only when this commit is reached.
                        Tr.Commit();
                        Progreso.Stop();                        
                    }
                }
                catch
                {
                    // Passes the exception, untouched, to the catch that reads its code.
                    throw;
                }
                finally
                {
                    //Desbloquea el archivo de AutoCAD
                    if (Lock != null) Lock.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                //Acciones para cerrar la aplicacion
                switch (ex.Message)
                {
                    // Code "1": the connection to the copied workbook reported an error.
                    case "1":
                        //Mensaje si el archivo no es .xlsx
                        MessageBox.Show("Error al leer el archivo de Excel",
                                        "Error",
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                        break;
                    // Code "2": SaveReport writes the validation report, and its path,
                    // FilePathReport, is shown in the box and on the command line.
                    case "2":
                        //Creacion del reporte
                        oOLEDB.SaveReport();
                        MessageBox.Show("Error al dibujar el archivo de Excel, verifique el archivo reporte de la ruta: \n" + oOLEDB.FilePathReport,
                                        "Advertencia",
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                        //Comando escribir comando
                        MyEd.WriteMessage("\nArchivo reporte: {0}", oOLEDB.FilePathReport);
                        break;
                    // Code "4": cancellation seen through the message filter; nothing from the
                    // uncommitted transaction stays in the drawing.
                    case "4":
                        //Mensaje de cancelacion de usuario
                        MessageBox.Show("*****Cancelado por el usuario*****",
                                        "Advertencia",
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Information);
                        //Comando escribir comando
                        MyEd.WriteMessage("\n*****Cancelado por el usuario*****");
                        break;
                    default:
                        //Mensaje de alerta generica
                        MessageBox.Show(ex.Message);
                        break;
                }
            }
            finally
            {
                //Actualiza las metricas con cada uso
                ClassLicenseToolcaz.ToolcazUpdateMetrics_WIN(MetricsUpdateValues);
                // These cleanup steps run on every exit path after the copy was made; the metrics
                // call above them sends the counts reached before the exit.
                Progreso.Stop();
                Progreso.Dispose();
                oOLEDB.CloseConnection();
                Utilities.DeleteCopyFile(FilePathExcelCopy);
                System.Windows.Forms.Application.RemoveMessageFilter(messageFilter);
                MyEd.WriteMessage("\nReporte: {0}", "Proceso terminado!!!");
            }
        }
        /// <summary>
        /// Command TCAZ_WPROFILE opens the profile dialog only for a premium account.
        /// </summary>
        [Autodesk.AutoCAD.Runtime.CommandMethod("TCAZ_WPROFILE")]
        public void WaterProfileForm()
        {
            ClassLicenseToolcaz.ToolcazIsLogin();
            // Returns without showing the form unless the account is premium; the result of the
            // login check is not used.
            if (!ClassLicenseToolcaz.ToolcazAccountIsPremium()) return;
            Autodesk.AutoCAD.ApplicationServices.Document MyDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // The document stays locked while the modal dialog is open, and the lock is released
            // when ShowDialog returns.
            using (MyDoc.LockDocument())
            {
                frmWaterProfile frm = new frmWaterProfile();
                frm.ShowDialog();
            }

        }

    }
}
