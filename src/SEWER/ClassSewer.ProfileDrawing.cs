/*
 * Reads a sewer network from an Excel workbook through a temporary copy and draws its profiles
 * into the active AutoCAD drawing. The PROFILE_SETTINGS, BLOCKS, PROFILE, TOPOGRAPHY and CROSSINGS
 * sheets are validated first, with problems collected on the ClassOLEDB object. SQL queries then
 * build, per requested plane, Class_SPPlane objects holding profiles, links, manholes and
 * crossings. After the user picks a point, one transaction draws each plane's grid, data table,
 * blocks, pipe lines and ground lines, the ground optionally sampled from a Delaunay surface.
 * Failures travel as exceptions whose message is a short code that the catch block maps to a user
 * message.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Windows;
using Caldaria.Toolcaz.UTILS;
using static Caldaria.Toolcaz.UTILS.ClassUtility;
using Caldaria.Toolcaz.CAD;
using System.Dynamic;
using DelaunatorSharp;

using System.Diagnostics;//para actualizar los valores del depurador

namespace Caldaria.Toolcaz.SEWER
{
    public partial class ClassSewer
    {
        /// <summary>
        /// Runs the whole command in four stages: file choice, sheet validation, building the
        /// in-memory plane model, and drawing. settings supplies the table, grid, block and layer
        /// options, and it also receives SetProfileTable, built from the PROFILE_SETTINGS sheet.
        /// Both early returns happen before the progress meter and the message filter are created,
        /// so they need no cleanup. From the try block onward, the finally block releases the
        /// meter, the connection, the file copy and the filter whatever the outcome.
        /// </summary>
        public void SewerProfile(ClassSettingsSewer settings)
        {
            string dataFile;


            // A null path ends the method here, before any copy, connection or meter exists, so
            // nothing needs releasing.
            dataFile = Utilities.GetPathFile("Archivo Excel para dibujar perfil de ALCANTARILLADO");
            if (dataFile == null)
                return;

            string filePath;
            // The workbook is read through a copy made by CreateCopyFile, and the finally block
            // deletes that copy with DeleteCopyFile. A null copy path ends the method before
            // anything is opened.
            filePath = Utilities.CreateCopyFile(dataFile);
            if (filePath == null)
                return;

            //Instanciando el objeto para leer Excel
            ClassOLEDB myOLEDB = new ClassOLEDB(filePath, ClassOLEDB.ModeFile.fileRead);

            //valiables globales
            bool isExistSheet = true;
            // Receives the ALL_COLUMNS entry of each dictionary returned by ValidateColumns. Each
            // sheet's SQL read only runs when it comes back true.
            bool validColumn = false;
            const int delayTime = 5; //tiempo en milisegundos de espera para mostrar el progreso del dibujado
            // Scratch X, Y, Z triple passed to CalculateZ. The Z slot is preset to -9999, the same
            // value the code treats as "no surface value" when CalculateZ returns it.
            double[] pointTopo;



            //Variables auxiliares
            DataRowCollection sheetRows = null;
            // Holds the BLOCKS rows after validation and is later reused for the CROSSINGS rows.
            // The manhole data needed for drawing is queried again from the sheet per link, not
            // read from this collection.
            DataRowCollection blockRows = null;
            // Stays null when neither interpolation nor crossings are enabled, because the
            // TOPOGRAPHY sheet is then skipped. It is handed to CreateDelaunator only under that
            // same condition.
            DataRowCollection topographyRows = null;
            // Holds the crossings of one link and is reloaded for every link inside the plane
            // loop.
            DataRowCollection crossRows = null;
            string mySQLString;
            string mySheet;
            // Built for the PROFILE sheet from all FIELDS column names plus the mandatory columns.
            // It is kept after validation because its keys are reused to build the SELECT list of
            // every per-profile link query.
            Dictionary<string, bool> colOption = new Dictionary<string, bool>();
            // Maps column name to type name for ValidateDataSet. It is rebuilt for every sheet and
            // for every joined link query.
            Dictionary<string, string> colOption_String;
            Dictionary<string, bool> colValue = new Dictionary<string, bool>();

            // Counters passed to ToolcazUpdateMetrics_WIN in the finally block, so counts made
            // before a failure are still reported even though the uncommitted transaction leaves
            // nothing in the drawing. SPBlockNum counts manhole blocks. SPPolylineNum and
            // SPPolylineLength count drawn links and add up their lengths. SPCrossNum counts
            // crossing blocks. SPInterpolationNum is raised once per completed run that used
            // interpolation.
            Dictionary<string, double> updateMetricsDic_SP = new Dictionary<string, double>
            {
                { "SPBlockNum", 0},
                { "SPPolylineNum", 0},
                { "SPPolylineLength", 0},
                { "SPCrossNum",0},
                { "SPInterpolationNum",0},
            };

            //Obteniendo el documento actual de Autocad y editor de objetos
            Document mdiActDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database autoCADDatabase = mdiActDoc.Database;
            Editor autoEditor = mdiActDoc.Editor;



            //Creamos el progress meter
            ProgressMeter pm = new ProgressMeter();
            // The first meter only covers opening the workbook. Each later phase disposes the
            // current meter and starts a fresh one with its own limit and caption.
            pm.Start("Cargando archivo de Excel:");

            //Instanciamos el objeto de mensajes entre programa
            MyMessageFilter myMessageFilter = new MyMessageFilter();

            //Creando filtro para mensajes globales
            System.Windows.Forms.Application.AddMessageFilter(myMessageFilter);


            //Filtrando datos del excel
           
            try
            {
                // Every planned failure throws an exception whose message is a code, read by the
                // catch block: "1" the workbook could not be read, "2" validation errors with a
                // saved report, "3" structure or value format errors with a saved report, "4" user
                // cancel, and "7" a silent stop after the user has already been told. Any other
                // message, including one from a framework exception, is shown unchanged.
                if (myOLEDB.IsError)
                    throw new System.Exception("1");

                #region LEER HOJA PROFILE_SETTINGS
                //Configurando barra de progreso
                pm.Stop();
                pm.Dispose();
                pm = new ProgressMeter();
                // Five steps follow, one MeterProgress call per sheet section: PROFILE_SETTINGS,
                // BLOCKS, PROFILE, TOPOGRAPHY and CROSSINGS. A section that is skipped still
                // advances the meter.
                pm.SetLimit(5);
                pm.Start("Validando Excel:");

                // Index 0 is never filled, so drawing table row i maps to entry i and to sheet
                // column ROW_i. The drawn table has one row per slot, and its row 0 becomes the
                // band above the data rows. With SProfileTable_NumRows = 4 the array has five
                // slots, and entries 1 to 4 are used.
                ClassSettingsSProfileTable[] mySProfileTable_ROW = new ClassSettingsSProfileTable[settings.SProfileTable_NumRows + 1];


                //Validando la existencia de la Hoja [PROFILE_SETTINGS]
                mySheet = "PROFILE_SETTINGS";
                // The sheet is transposed. Each sheet row names one property in ROW_PROPERTY, and
                // columns ROW_1 to ROW_n carry that property's value for each drawing table row.
                isExistSheet = myOLEDB.ValidateExistSheet(mySheet);
                if (isExistSheet)
                {

                    //validando las columnas
                    colValue = new Dictionary<string, bool>
                    {
                        {"ROW_PROPERTY", false},
                        {"ALL_COLUMNS", true}
                    };

                    // Requires every ROW_i column and creates the matching settings object. These
                    // objects are created only when the sheet exists.
                    for (int i = 1; i < settings.SProfileTable_NumRows + 1; i++)
                    {
                        colValue.Add("ROW_" + i.ToString(), false);
                        mySProfileTable_ROW[i] = new ClassSettingsSProfileTable();
                    }


                    // ValidateColumns returns the dictionary that is then read. Only its
                    // ALL_COLUMNS entry decides whether the sheet is queried.
                    colValue = myOLEDB.ValidateColumns(mySheet, colValue);
                    colValue.TryGetValue("ALL_COLUMNS", out validColumn);
                    if (validColumn)
                    {
                        // Selects ROW_PROPERTY and ROW_1 to ROW_n from the worksheet, using the
                        // [Name$] worksheet syntax of the OLE DB Excel provider. Rows with a null
                        // or empty property name are dropped by the WHERE clause.
                        mySQLString = @"SELECT 
                                HCAZ_TABLE.ROW_PROPERTY ";
                        for (int i = 1; i < settings.SProfileTable_NumRows + 1; i++)
                        {
                            mySQLString += ", HCAZ_TABLE.ROW_" + i.ToString();
                        }
                        mySQLString += @" FROM [PROFILE_SETTINGS$] HCAZ_TABLE 
                                             WHERE HCAZ_TABLE.ROW_PROPERTY IS NOT NULL AND HCAZ_TABLE.ROW_PROPERTY <> '';";

                        myOLEDB.CreateDataSet(mySQLString);
                        sheetRows = myOLEDB.MyDataSet.Tables[0].Rows;
                        // Every sheet row is applied to every table row, so if a property appears
                        // twice, the lower sheet row wins. Property names are matched after
                        // trimming and uppercasing, so "title" works, and unknown names fall
                        // through the switch untouched.
                        foreach (DataRow settingsRow in sheetRows)
                        {
                            for (int i = 1; i < settings.SProfileTable_NumRows + 1; i++)
                            {
                                // Row is set before the switch because it is the column name used
                                // to read this table row's value from the current sheet row.
                                mySProfileTable_ROW[i].Row = "ROW_" + i.ToString();
                                switch (settingsRow["ROW_PROPERTY"].ToString().Trim().ToUpper())
                                {
                                    case "TITLE":
                                        mySProfileTable_ROW[i].Title = settingsRow[mySProfileTable_ROW[i].Row].ToString().Trim();
                                        break;
                                    case "ORIENTATION":
                                        mySProfileTable_ROW[i].Orientation = settingsRow[mySProfileTable_ROW[i].Row].ToString().Trim();
                                        break;
                                    case "FIELDS":
                                        // FIELDS holds one PROFILE column name, or two separated
                                        // by ';'. HORIZONTAL rows print Fields[0]; VERTICAL rows
                                        // print Fields[0] and Fields[1] stacked. For example,
                                        // "INVERT_FROM;INVERT_TO" yields a two-entry array.
                                        string[] fields = settingsRow[mySProfileTable_ROW[i].Row].ToString().Trim().Split(';');
                                        mySProfileTable_ROW[i].Fields = fields;
                                        break;
                                    case "FORMAT":
                                        mySProfileTable_ROW[i].Format = settingsRow[mySProfileTable_ROW[i].Row].ToString().Trim();
                                        break;
                                    case "ROW_HEIGHT":
                                        mySProfileTable_ROW[i].Row_height = Convert.ToDouble(settingsRow[mySProfileTable_ROW[i].Row].ToString().Trim());
                                        break;
                                    case "WIDTH_FACTOR":
                                        // Used as the MText \W width factor of this row's cells. A
                                        // cell is filled only when this factor and Row_height are
                                        // both positive.
                                        mySProfileTable_ROW[i].Widt_factor = Convert.ToDouble(settingsRow[mySProfileTable_ROW[i].Row].ToString().Trim());
                                        break;
                                }
                            }
                        }
                        // The link loop later reads the field names back through
                        // settings.SetProfileTable, so this assignment must happen before the
                        // plane loop.
                        settings.SetProfileTable = mySProfileTable_ROW;
                        // Without a FIELDS row no table row has its PROFILE columns.
                        if (Array.Exists(mySProfileTable_ROW, r => r != null && r.Fields == null)) myOLEDB.AddError(" falta la fila FIELDS en la columna ROW_PROPERTY", "FAIL_GENERAL", mySheet);
                    }
                }
                // Advancing the meter, pumping pending Windows messages and pausing delayTime
                // milliseconds lets the meter repaint during this long synchronous method. The
                // same three calls close every section.
                pm.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(delayTime);
                #endregion


                #region LEER HOJA BLOCKS
                // One row per manhole: ID, plan coordinates, profile block name and layer, a
                // diameter used as the block scale, and the invert elevation. Later queries join
                // PROFILE.ID_FROM and ID_TO to BLOCKS.ID and read INV_ELEVAT by ID.
                mySheet = "BLOCKS";
                isExistSheet = myOLEDB.ValidateExistSheet(mySheet);
                if (isExistSheet)
                {
                    //validando las columnas
                    colValue = new Dictionary<string, bool>
                    {
                        {"ID", false },
                        {"X_COORD", false},
                        {"Y_COORD", false},
                        {"PROFILE_BKNAME", false},
                        {"PROFILE_BKLAYER", false},
                        {"PROFILE_BKDIAM_M", false},
                        {"INV_ELEVAT", false},
                        {"ALL_COLUMNS", true}
                    };


                    colValue = myOLEDB.ValidateColumns(mySheet, colValue);
                    colValue.TryGetValue("ALL_COLUMNS", out validColumn);
                    if (validColumn)
                    {
                        //Leemos la hoja Blocks
                        mySQLString = @"SELECT
                                        BCK.ID, 
                                        BCK.X_COORD, 
                                        BCK.Y_COORD,
                                        BCK.PROFILE_BKNAME, 
                                        BCK.PROFILE_BKLAYER, 
                                        BCK.PROFILE_BKDIAM_M,
                                        BCK.INV_ELEVAT
                                     FROM [BLOCKS$] BCK
                                        WHERE BCK.ID IS NOT NULL AND BCK.ID <> '';";


                        myOLEDB.CreateDataSet(mySQLString);
                        blockRows = myOLEDB.MyDataSet.Tables[0].Rows;

                        colOption_String = new Dictionary<string, string>
                        {
                            { "ID", "string"},
                            { "X_COORD", "double"},
                            { "Y_COORD", "double" },
                            { "PROFILE_BKNAME", "string" },
                            { "PROFILE_BKLAYER", "string" },
                            { "PROFILE_BKDIAM_M", "double" },
                            { "INV_ELEVAT", "double" },
                        };
                        // Passes the expected type name of each column. ValidateBlocks and
                        // ValidateLayers then check the named blocks and layers. Whatever these
                        // calls record is acted on at the IsError test after the CROSSINGS
                        // section.
                        myOLEDB.ValidateDataSet(mySheet, blockRows, colOption_String);

                        //Valida bloques
                        myOLEDB.ValidateBlocks(mySheet, "PROFILE_BKNAME");

                        //valida layers
                        myOLEDB.ValidateLayers(mySheet, "PROFILE_BKLAYER");
                    }
                }
                pm.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(delayTime);
                #endregion

                #region LEER HOJA PROFILE
                mySheet = "PROFILE";
                isExistSheet = myOLEDB.ValidateExistSheet(mySheet);
                // Runs only when no error is recorded yet. This block reads Fields from every
                // table row, so an error added earlier, such as the missing FIELDS row, keeps it
                // from running.
                if (isExistSheet && !myOLEDB.IsError)
                {
                    //validando las columnas
                    colOption = new Dictionary<string, bool>
                    {
                        {"ALL_COLUMNS", true}
                    };

                    // Each column named in any FIELDS entry becomes a required column. ContainsKey
                    // skips a name already added by another table row.
                    for (int i = 1; i < settings.SProfileTable_NumRows + 1; i++)
                    {
                        for (int j = 0; j < mySProfileTable_ROW[i].Fields.Length; j++)
                        {
                            if (!colOption.ContainsKey(mySProfileTable_ROW[i].Fields[j]))
                            {
                                colOption.Add(mySProfileTable_ROW[i].Fields[j], false);
                            }
                        }
                    }

                    // Mandatory columns are added only if absent, because a FIELDS entry may
                    // already name one of them and Dictionary.Add would throw on the duplicate
                    // key.
                    if (!colOption.ContainsKey("ID")) colOption.Add("ID", false);
                    if (!colOption.ContainsKey("ID_FROM")) colOption.Add("ID_FROM", false);
                    if (!colOption.ContainsKey("ID_TO")) colOption.Add("ID_TO", false);
                    if (!colOption.ContainsKey("START_LINK")) colOption.Add("START_LINK", false);
                    if (!colOption.ContainsKey("PLANE")) colOption.Add("PLANE", false);
                    if (!colOption.ContainsKey("PROFILE")) colOption.Add("PROFILE", false);
                    if (!colOption.ContainsKey("LAYER_TOPO")) colOption.Add("LAYER_TOPO", false);
                    if (!colOption.ContainsKey("LAYER_PROFILE")) colOption.Add("LAYER_PROFILE", false);
                    if (!colOption.ContainsKey("INVERT_FROM")) colOption.Add("INVERT_FROM", false);
                    if (!colOption.ContainsKey("INVERT_TO")) colOption.Add("INVERT_TO", false);
                    if (!colOption.ContainsKey("ELEV_FROM")) colOption.Add("ELEV_FROM", false);
                    if (!colOption.ContainsKey("ELEV_TO")) colOption.Add("ELEV_TO", false);
                    if (!colOption.ContainsKey("RIM_ELEV_FROM")) colOption.Add("RIM_ELEV_FROM", false);
                    if (!colOption.ContainsKey("RIM_ELEV_TO")) colOption.Add("RIM_ELEV_TO", false);
                    if (!colOption.ContainsKey("DIAMETER_MM")) colOption.Add("DIAMETER_MM", false);
                    if (!colOption.ContainsKey("LENGTH")) colOption.Add("LENGTH", false);
                    if (!colOption.ContainsKey("INFOP_BKATTS_FROM")) colOption.Add("INFOP_BKATTS_FROM", false);
                    if (!colOption.ContainsKey("INFOP_BKATTS_TO")) colOption.Add("INFOP_BKATTS_TO", false);

                    colOption = myOLEDB.ValidateColumns(mySheet, colOption);
                    colOption.TryGetValue("ALL_COLUMNS", out validColumn);
                    if (validColumn)
                    {
                        //Leemos la hoja Profile
                        mySQLString = @"SELECT PROFILE.ID AS ID ";
                        // The SELECT list is generated from the colOption keys, skipping ID, which
                        // is already first, and the ALL_COLUMNS flag. A column that is both a
                        // field and mandatory, such as LENGTH, appears once.
                        foreach (KeyValuePair<string, bool> profileColumn in colOption)
                        {
                            if (profileColumn.Key != "ID" && profileColumn.Key != "ALL_COLUMNS") mySQLString += ", PROFILE." + profileColumn.Key + " AS " + profileColumn.Key;
                        }
                        mySQLString += " FROM [PROFILE$] PROFILE WHERE PROFILE.ID IS NOT NULL AND PROFILE.ID <> '';";
                        myOLEDB.CreateDataSet(mySQLString);
                        sheetRows = myOLEDB.MyDataSet.Tables[0].Rows;

                        // Mandatory columns get explicit type names. INFOP_BKATTS_FROM and
                        // INFOP_BKATTS_TO get "string-null", and their text is later split on ';'
                        // into info block attribute values.
                        colOption_String = new Dictionary<string, string>();
                        foreach (KeyValuePair<string, bool> profileColumn in colOption)
                        {
                            switch (profileColumn.Key)
                            {
                                case "ID":
                                    colOption_String.Add("ID", "string");
                                    break;
                                case "ID_FROM":
                                    colOption_String.Add("ID_FROM", "string");
                                    break;
                                case "ID_TO":
                                    colOption_String.Add("ID_TO", "string");
                                    break;
                                case "START_LINK":
                                    colOption_String.Add("START_LINK", "string");
                                    break;
                                case "PLANE":
                                    colOption_String.Add("PLANE", "integer");
                                    break;
                                case "PROFILE":
                                    colOption_String.Add("PROFILE", "integer");
                                    break;
                                case "LAYER_TOPO":
                                    colOption_String.Add("LAYER_TOPO", "string");
                                    break;
                                case "LAYER_PROFILE":
                                    colOption_String.Add("LAYER_PROFILE", "string");
                                    break;
                                case "INVERT_FROM":
                                    colOption_String.Add("INVERT_FROM", "double");
                                    break;
                                case "INVERT_TO":
                                    colOption_String.Add("INVERT_TO", "double");
                                    break;
                                case "ELEV_FROM":
                                    colOption_String.Add("ELEV_FROM", "double");
                                    break;
                                case "ELEV_TO":
                                    colOption_String.Add("ELEV_TO", "double");
                                    break;
                                case "RIM_ELEV_FROM":
                                    colOption_String.Add("RIM_ELEV_FROM", "double");
                                    break;
                                case "RIM_ELEV_TO":
                                    colOption_String.Add("RIM_ELEV_TO", "double");
                                    break;
                                case "DIAMETER_MM":
                                    colOption_String.Add("DIAMETER_MM", "double");
                                    break;
                                case "LENGTH":
                                    colOption_String.Add("LENGTH", "double");
                                    break;
                                case "INFOP_BKATTS_FROM":
                                    colOption_String.Add("INFOP_BKATTS_FROM", "string-null");
                                    break;
                                case "INFOP_BKATTS_TO":
                                    colOption_String.Add("INFOP_BKATTS_TO", "string-null");
                                    break;
                            }
                        }

                        // Field columns without a mandatory type are validated with their table
                        // row's FORMAT as the type name. A field that is also mandatory, such as
                        // LENGTH, keeps its mandatory type. When two table rows share a field, the
                        // first row's FORMAT is kept.
                        for (int i = 1; i < settings.SProfileTable_NumRows + 1; i++)
                        {
                            for (int j = 0; j < mySProfileTable_ROW[i].Fields.Length; j++)
                            {
                                if (!colOption_String.ContainsKey(mySProfileTable_ROW[i].Fields[j])) colOption_String.Add(mySProfileTable_ROW[i].Fields[j], mySProfileTable_ROW[i].Format);
                            }
                        }

                        myOLEDB.ValidateDataSet(mySheet, sheetRows, colOption_String);

                        //valida layers
                        myOLEDB.ValidateLayers(mySheet, "LAYER_TOPO");
                        // Both layer columns of the PROFILE sheet are checked: LAYER_TOPO for
                        // ground lines and LAYER_PROFILE for pipe crown and invert lines.
                        myOLEDB.ValidateLayers(mySheet, "LAYER_PROFILE");
                    }
                }
                pm.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(delayTime);
                #endregion


                #region LEER HOJA TOPOGRAPHY
                // A terrain surface is needed for interpolated ground lines and for crossings.
                // Without either option the sheet is not read, and topographyRows stays null.
                if (settings.SProfile_InterpolationDraw || settings.SProfile_Cross)
                {
                    // Survey points with ID, X, Y and ELEVATION. CreateDelaunator later
                    // triangulates them, and CalculateZ uses the triangulation.
                    mySheet = "TOPOGRAPHY";
                    isExistSheet = myOLEDB.ValidateExistSheet(mySheet);
                    if (isExistSheet)
                    {
                        colValue = new Dictionary<string, bool>
                        {
                            {"ID", false },
                            {"X_COORD", false},
                            {"Y_COORD", false},
                            {"ELEVATION", false},
                            {"ALL_COLUMNS", true}
                        };


                        colValue = myOLEDB.ValidateColumns(mySheet, colValue);

                        colValue.TryGetValue("ALL_COLUMNS", out validColumn);
                        if (validColumn) {
                            colValue.TryGetValue("ALL_COLUMNS", out validColumn);
                            if (validColumn)
                            {
                                //Leemos la hoja Topography
                                mySQLString = @"SELECT
                                        TOPO.ID, 
                                        TOPO.X_COORD, 
                                        TOPO.Y_COORD,
                                        TOPO.ELEVATION 
                                     FROM [TOPOGRAPHY$] TOPO
                                        WHERE TOPO.ID IS NOT NULL AND TOPO.ID <> '';";

                                // The rows are kept in topographyRows, because the next
                                // CreateDataSet call replaces MyDataSet.
                                myOLEDB.CreateDataSet(mySQLString);
                                topographyRows = myOLEDB.MyDataSet.Tables[0].Rows;

                                colOption_String = new Dictionary<string, string>
                                {
                                    { "ID", "string"},
                                    { "X_COORD", "double"},
                                    { "Y_COORD", "double" },
                                    { "ELEVATION", "double" },
                                };
                                myOLEDB.ValidateDataSet(mySheet, topographyRows, colOption_String);
                            }
                        }
                    }
                }
                pm.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(delayTime);
                #endregion

                #region LEER HOJA CROSSINGS
                if (settings.SProfile_Cross)
                {
                    // Each crossing names the link it crosses in ID_PROFILE, gives its distance
                    // from that link's start, a block and layer, a diameter that is divided by
                    // 1000 when loaded, a plan position, a ground elevation, and a depth below
                    // that elevation.
                    mySheet = "CROSSINGS";
                    isExistSheet = myOLEDB.ValidateExistSheet(mySheet);
                    if (isExistSheet)
                    {
                        colValue = new Dictionary<string, bool>
                        {
                            {"ID_CROSS", false },
                            {"ID_PROFILE", false},
                            {"CROSS_DISTANCE", false},
                            {"CROSS_BCK_NAME", false},
                            {"CROSS_BCK_LAYER", false},
                            {"CROSS_DIAMETER_MM", false},
                            {"CROSS_X", false},
                            {"CROSS_Y", false},
                            {"CROSS_ELEVATION", false},
                            {"CROSS_DEPTH", false},
                            {"INVERT_CROSS_PROFILE", false},
                            {"BCK_CROSS_INFO_ATTS", false},
                            {"ALL_COLUMNS", true}
                        };


                        // Missing columns make ALL_COLUMNS false, and then no crossing data is
                        // read.
                        colValue = myOLEDB.ValidateColumns(mySheet, colValue);
                        colValue.TryGetValue("ALL_COLUMNS", out validColumn);
                        if (validColumn)
                        {
                            mySQLString = @"SELECT
                                        CR.ID_CROSS, 
                                        CR.ID_PROFILE, 
                                        CR.CROSS_DISTANCE, 
                                        CR.CROSS_BCK_NAME, 
                                        CR.CROSS_BCK_LAYER, 
                                        CR.CROSS_DIAMETER_MM,
                                        CR.CROSS_X,
                                        CR.CROSS_Y,
                                        CR.CROSS_ELEVATION,    
                                        CR.CROSS_DEPTH,
                                        CR.INVERT_CROSS_PROFILE,
                                        CR.BCK_CROSS_INFO_ATTS 
                                     FROM [CROSSINGS$] CR 
                                        WHERE CR.ID_CROSS IS NOT NULL AND CR.ID_CROSS <> '';";

                            myOLEDB.CreateDataSet(mySQLString);
                            // blockRows is reused here for the crossing rows. The BLOCKS rows
                            // are not read again through this variable, because later code queries
                            // the sheet directly.
                            blockRows = myOLEDB.MyDataSet.Tables[0].Rows;

                            colOption_String = new Dictionary<string, string>
                            {
                                { "ID_CROSS", "string"},
                                { "ID_PROFILE", "string"},
                                { "CROSS_DISTANCE", "double" },
                                { "CROSS_BCK_NAME", "string" },
                                { "CROSS_BCK_LAYER", "string" },
                                { "CROSS_DIAMETER_MM", "double" },
                                { "CROSS_X", "double" },
                                { "CROSS_Y", "double" },
                                { "CROSS_ELEVATION", "double" },
                                { "CROSS_DEPTH", "double" },
                                { "INVERT_CROSS_PROFILE", "double" },
                                { "BCK_CROSS_INFO_ATTS", "string" },
                            };
                            // Validates the crossing rows with the same ValidateDataSet,
                            // ValidateBlocks and ValidateLayers pattern as the other sheets.
                            // Per-link crossings are queried again later, filtered by ID_PROFILE.
                            myOLEDB.ValidateDataSet(mySheet, blockRows, colOption_String);

                            //Valida bloques
                            myOLEDB.ValidateBlocks(mySheet, "CROSS_BCK_NAME");
                            //valida layers
                            myOLEDB.ValidateLayers(mySheet, "CROSS_BCK_LAYER");
                        }
                    }
                }
                pm.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(delayTime);
                #endregion

                // Validation of all five sections is judged here at once, so a single report
                // covers every section's recorded problems. Code "2" saves that report and shows
                // its path.
                if (myOLEDB.IsError)
                    throw new System.Exception("2");


                pm.Stop();
                //****************************************************************************************************

                ClassTopography topography = new ClassTopography();
                // The triangulation, its points and their elevations travel together to every
                // CalculateZ call. They stay null when neither option needs a surface, and
                // CalculateZ is reached only in the interpolation branch, where they were created.
                Delaunator delaunator = null;
                IPoint[] points = null;
                double[] values = null;

                if (settings.SProfile_InterpolationDraw || settings.SProfile_Cross)
                {
                    (delaunator, points, values) = topography.CreateDelaunator(topographyRows);
                }

                pm.Dispose();
                pm = new ProgressMeter();
                // One meter step per requested plane while the in-memory model is built.
                pm.SetLimit(settings.SProfile_DrawPlane.Count);
                pm.Start("Construyendo perfiles");


                // Finished planes, in the order of settings.SProfile_DrawPlane. The drawing loop
                // lays them out from left to right in this order.
                List<Class_SPPlane> myListPlane = new List<Class_SPPlane>();

                //******************************
                //Iniciando la construccion de los perfiles
                double minInvert;
                int numMH;
                DataRowCollection queryRows;
                Class_SPPlane myPlane;
                Class_SProfile myProfile;

                // For each plane, this loop finds the grid top MaxY, lists the plane's profiles,
                // builds each profile's links with both manholes and any crossings, records table
                // column widths and profile lengths, and tracks the lowest manhole invert for
                // MinY. nPlane is an integer placed directly into the SQL text.
                foreach (int nPlane in settings.SProfile_DrawPlane)
                {
                    // Reset for each plane. minInvert tracks the lowest INV_ELEVAT among the
                    // plane's manholes and becomes MinY; numMH counts link rows and becomes
                    // NumLinks.
                    minInvert = double.MaxValue;
                    numMH = 0;
                    queryRows = myOLEDB.MyDataSet.Tables[0].Rows;
                    myPlane = new Class_SPPlane
                    {
                        NumPlane = nPlane
                    };

                    //Se determina el mayor valor en elevación con el fín de dibujar la cuadrícula
                    mySQLString = $@"SELECT MAX(Result.Y) AS MaxY FROM (
                            SELECT ELEV_FROM AS Y FROM [PROFILE$] WHERE PLANE = {nPlane} UNION 
                            SELECT ELEV_TO AS Y FROM [PROFILE$] WHERE PLANE = {nPlane} UNION  
                            SELECT RIM_ELEV_FROM AS Y FROM [PROFILE$] WHERE PLANE = {nPlane} UNION  
                            SELECT RIM_ELEV_TO AS Y FROM [PROFILE$] WHERE PLANE = {nPlane}
                            ) Result;";
                    // UNION merges the four elevation columns of the plane's rows into one list,
                    // so MaxY is the highest ground or rim elevation and sets the top of the grid.
                    // A plane with no rows returns a single row whose MaxY is DBNull.
                    myOLEDB.CreateDataSet(mySQLString);
                    queryRows = myOLEDB.MyDataSet.Tables[0].Rows;

                    //Es posible que el plano no exista
                    if (DBNull.Value.Equals(queryRows[0]["MaxY"]))
                    {
                        // The user is told by dialog and command line, and code "7" then ends the
                        // run without a second message from the catch block.
                        System.Windows.Forms.MessageBox.Show("El plano " + nPlane + " no existe, revise la hoja [PROFILE]", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        autoEditor.WriteMessage("\nEl plano {0} no existe, revise la hoja [PROFILE]", nPlane);
                        throw new System.Exception("7");
                    }
                    myPlane.MaxY = Convert.ToDouble(queryRows[0]["MaxY"]);




                    // DISTINCT profile numbers within the plane. Each one becomes a
                    // Class_SProfile, and the profiles are drawn side by side within the plane.
                    mySQLString = $@"SELECT DISTINCT PROFILE AS Profile FROM [PROFILE$] WHERE PLANE = {nPlane}";

                    myOLEDB.CreateDataSet(mySQLString);
                    queryRows = myOLEDB.MyDataSet.Tables[0].Rows;
                    myPlane.NumProfiles = Convert.ToInt16(queryRows.Count);

                    foreach (DataRow profileRow in queryRows)
                    {
                        myProfile = new Class_SProfile();

                        // Per profile, accumulateTable sums real link lengths and
                        // longTable_lastLink sums the table column widths given so far. Both
                        // restart at zero for each profile.
                        double longTable_lastLink = 0;
                        double accumulateTable = 0;
                        //Query SQL responsable de devolver los tramos a dibujar
                        mySQLString = @"SELECT PROFILE.ID AS ID ";
                        foreach (KeyValuePair<string, bool> profileColumn in colOption)
                        {
                            if (profileColumn.Key != "ID" && profileColumn.Key != "ALL_COLUMNS") mySQLString += ", PROFILE." + profileColumn.Key + " AS " + profileColumn.Key;
                        }
                        // Block name, layer and diameter of both end manholes come from BLOCKS
                        // through two aliases of the same sheet, NFROM and NTO.
                        mySQLString += @", NFROM.PROFILE_BKNAME AS PR_BKNAME_FROM 
                                            , NFROM.PROFILE_BKLAYER AS PR_BKLAYER_FROM                                                 
                                            , NFROM.PROFILE_BKDIAM_M AS PR_BKDIAM_M_FROM                                                                                                
                                            , NTO.PROFILE_BKNAME AS PR_BKNAME_TO 
                                            , NTO.PROFILE_BKLAYER AS PR_BKLAYER_TO                                                 
                                            , NTO.PROFILE_BKDIAM_M AS PR_BKDIAM_M_TO";
                        // Plan coordinates of both manholes are needed only to build the plan line
                        // that interpolation samples.
                        if (settings.SProfile_InterpolationDraw)
                        {
                            mySQLString += @", NFROM.X_COORD AS X_COORD_FROM
                                                , NFROM.Y_COORD AS Y_COORD_FROM
                                                , NTO.X_COORD AS X_COORD_TO
                                                , NTO.Y_COORD AS Y_COORD_TO";
                        }
                        // The INNER JOINs keep only links whose ID_FROM and ID_TO both exist in
                        // BLOCKS, so the later INV_ELEVAT lookups by these IDs find a row. There
                        // is no ORDER BY, so links are drawn in the order the provider returns
                        // them.
                        mySQLString += @" FROM (([PROFILE$] PROFILE 
                                                    INNER JOIN [BLOCKS$] NFROM ON PROFILE.ID_FROM = NFROM.ID) 
                                                    INNER JOIN [BLOCKS$] NTO ON PROFILE.ID_TO = NTO.ID)"
                                          + $@" WHERE (PROFILE.ID IS NOT NULL AND PROFILE.ID <> '') AND PROFILE.PLANE = {nPlane} AND PROFILE.PROFILE = {profileRow["Profile"].ToString().Trim()};";

                        myOLEDB.CreateDataSet(mySQLString);
                        queryRows = myOLEDB.MyDataSet.Tables[0].Rows;

                        // Type names for the joined columns. Plan coordinates are added to the
                        // checks only when interpolation put them in the query.
                        colOption_String = new Dictionary<string, string>
                        {
                            { "PR_BKNAME_FROM", "string"},
                            { "PR_BKLAYER_FROM", "string"},
                            { "PR_BKDIAM_M_FROM", "double" },
                            { "PR_BKNAME_TO", "string" },
                            { "PR_BKLAYER_TO", "string" },
                            { "PR_BKDIAM_M_TO", "double" },
                        };

                        if (settings.SProfile_InterpolationDraw)
                        {
                            colOption_String.Add("X_COORD_FROM", "double");
                            colOption_String.Add("Y_COORD_FROM", "double");
                            colOption_String.Add("X_COORD_TO", "double");
                            colOption_String.Add("Y_COORD_TO", "double");
                        }

                        myOLEDB.ValidateDataSet(mySheet, queryRows, colOption_String);

                        // Stops with code "3" and a saved report before any link of this profile
                        // is built.
                        if (myOLEDB.IsError)
                            throw new System.Exception("3");


                        //Construyendo la lista de tramos a dibujar
                        foreach (DataRow linkRow in queryRows)
                        {
                            // Counts link rows across all profiles of the plane. This total sizes
                            // the drawn table's columns.
                            numMH++;

                            // Diameter is DIAMETER_MM divided by 1000, so 300 becomes 0.3. That
                            // value is added directly to invert elevations when the crown line is
                            // drawn.
                            Class_SLINK myLink = new Class_SLINK
                            {
                                ID = linkRow["ID"].ToString().Trim(),
                                LayerTopo = linkRow["LAYER_TOPO"].ToString().Trim(),
                                LayerProfile = linkRow["LAYER_PROFILE"].ToString().Trim(),
                                ElevationFrom = Convert.ToDouble(linkRow["ELEV_FROM"].ToString()),
                                ElevationTo = Convert.ToDouble(linkRow["ELEV_TO"].ToString()),
                                InvertFrom = Convert.ToDouble(linkRow["INVERT_FROM"].ToString()),
                                InvertTo = Convert.ToDouble(linkRow["INVERT_TO"].ToString()),
                                Diameter = Convert.ToDouble(linkRow["DIAMETER_MM"].ToString()) / 1000,
                                Length = Convert.ToDouble(linkRow["LENGTH"].ToString())
                            };


                            // A link's table column is at least WidthMinCol × HText wide. When the
                            // real running length passes the column running total by more than
                            // that minimum, the column takes the gap, which lets the columns
                            // realign with the profile after narrow links. With a minimum of 20,
                            // lengths 50, 5 and 40 give columns 50, 20 and 25, and both running
                            // totals end at 95.
                            if (accumulateTable + myLink.Length > longTable_lastLink + (settings.SProfileTable_WidthMinCol * settings.SProfileTable_HText))
                            {
                                myLink.LengthTable = accumulateTable + myLink.Length - longTable_lastLink;
                                accumulateTable += myLink.Length;
                                longTable_lastLink += myLink.LengthTable;
                            }
                            else
                            {
                                // Short link: the column is padded to the minimum, and the table
                                // runs ahead of the profile by the difference until a later long
                                // link absorbs it.
                                myLink.LengthTable = settings.SProfileTable_WidthMinCol * settings.SProfileTable_HText;
                                accumulateTable += myLink.Length;
                                longTable_lastLink += settings.SProfileTable_WidthMinCol * settings.SProfileTable_HText;
                            }





                            //Se agrega el ancho de la celda
                            myPlane.AddLengthTable(myLink.LengthTable);
                            // The plane keeps two parallel lists: table column widths and profile
                            // lengths. Index k of the width list is drawn as table column k + 1,
                            // after the title column.
                            myPlane.AddLengthProfile(myLink.Length);

                            Class_SMH dataProfileMH = new Class_SMH();
                            // The FROM manhole takes its rim elevation from the PROFILE row, but
                            // its block, diameter and, below, its invert come from BLOCKS. A
                            // manhole shared by two consecutive links is built twice, once as TO
                            // and once as FROM.
                            dataProfileMH.ID = linkRow["ID_FROM"].ToString().Trim();
                            dataProfileMH.RIM_Elevation = Convert.ToDouble(linkRow["RIM_ELEV_FROM"].ToString());
                            dataProfileMH.DiameterMH = Convert.ToDouble(linkRow["PR_BKDIAM_M_FROM"].ToString());
                            dataProfileMH.BlockProfile_Name = linkRow["PR_BKNAME_FROM"].ToString().Trim();
                            dataProfileMH.BlockProfile_Layer = linkRow["PR_BKLAYER_FROM"].ToString().Trim();
                            dataProfileMH.BlockProfileInfo_Att = linkRow["INFOP_BKATTS_FROM"].ToString().Trim().Split(';');

                            if (settings.SProfile_InterpolationDraw)
                            {
                                dataProfileMH.X = Convert.ToDouble(linkRow["X_COORD_FROM"].ToString());
                                dataProfileMH.Y = Convert.ToDouble(linkRow["Y_COORD_FROM"].ToString());
                            }

                            //De otra consulta, se obtiene el valor minimo de la invert de tramo en elevación
                            mySQLString = @"SELECT INV_ELEVAT AS MinInvert FROM [BLOCKS$] WHERE ID = '" + dataProfileMH.ID.Replace("'", "''") + @"';";
                            myOLEDB.CreateDataSet(mySQLString);
                            queryRows = myOLEDB.MyDataSet.Tables[0].Rows;

                            dataProfileMH.INVERT_Elevation = Convert.ToDouble(queryRows[0]["MinInvert"]);

                            myLink.MH_FROM = dataProfileMH;
                            //Se actualiza el valor minimo de la invert
                            if (dataProfileMH.INVERT_Elevation < minInvert) minInvert = dataProfileMH.INVERT_Elevation;

                            // The TO manhole is built the same way. After the link loop, the last
                            // one drawn is kept so the profile's final manhole can be drawn.
                            dataProfileMH = new Class_SMH();
                            dataProfileMH.ID = linkRow["ID_TO"].ToString().Trim();
                            dataProfileMH.RIM_Elevation = Convert.ToDouble(linkRow["RIM_ELEV_TO"].ToString());
                            dataProfileMH.DiameterMH = Convert.ToDouble(linkRow["PR_BKDIAM_M_TO"].ToString());
                            dataProfileMH.BlockProfile_Name = linkRow["PR_BKNAME_TO"].ToString().Trim();
                            dataProfileMH.BlockProfile_Layer = linkRow["PR_BKLAYER_TO"].ToString().Trim();
                            dataProfileMH.BlockProfileInfo_Att = linkRow["INFOP_BKATTS_TO"].ToString().Trim().Split(';');



                            if (settings.SProfile_InterpolationDraw)
                            {
                                dataProfileMH.X = Convert.ToDouble(linkRow["X_COORD_TO"].ToString());
                                dataProfileMH.Y = Convert.ToDouble(linkRow["Y_COORD_TO"].ToString());
                            }


                            //De otra consulta, se obtiene el valor minimo de la invert de tramo en elevación
                            mySQLString = @"SELECT INV_ELEVAT AS MinInvert FROM [BLOCKS$] WHERE ID = '" + dataProfileMH.ID.Replace("'", "''") + @"';";
                            myOLEDB.CreateDataSet(mySQLString);
                            queryRows = myOLEDB.MyDataSet.Tables[0].Rows;

                            dataProfileMH.INVERT_Elevation = Convert.ToDouble(queryRows[0]["MinInvert"]);

                            myLink.MH_TO = dataProfileMH;
                            //Se actualiza el valor minimo de la invert
                            if (dataProfileMH.INVERT_Elevation < minInvert) minInvert = dataProfileMH.INVERT_Elevation;



                            // Crossings of this link, ordered by CROSS_DISTANCE. The ground lines
                            // rely on that order to add crossing vertices from left to right.
                            if (settings.SProfile_Cross)
                            {
                                mySQLString = @"SELECT
                                        CR.ID_CROSS, 
                                        CR.ID_PROFILE, 
                                        CR.CROSS_DISTANCE, 
                                        CR.CROSS_BCK_NAME, 
                                        CR.CROSS_BCK_LAYER, 
                                        CR.CROSS_DIAMETER_MM,
                                        CR.CROSS_X,
                                        CR.CROSS_Y,
                                        CR.CROSS_ELEVATION,
                                        CR.CROSS_DEPTH,
                                        CR.INVERT_CROSS_PROFILE,
                                        CR.BCK_CROSS_INFO_ATTS 
                                     FROM [CROSSINGS$] CR 
                                        WHERE CR.ID_PROFILE = '" + myLink.ID.Replace("'", "''") + @"' ORDER BY CR.CROSS_DISTANCE;";
                                myOLEDB.CreateDataSet(mySQLString);
                                crossRows = myOLEDB.MyDataSet.Tables[0].Rows;

                                foreach (DataRow crossRow in crossRows)
                                {
                                    // Distance is measured from the link's start and places the
                                    // crossing along the profile. X and Y let the surface supply a
                                    // new elevation when interpolating.
                                    Class_SCROSS myCross = new Class_SCROSS
                                    {
                                        IdCross = crossRow["ID_CROSS"].ToString(),
                                        Distance = Convert.ToDouble(crossRow["CROSS_DISTANCE"].ToString()),
                                        BlockName = crossRow["CROSS_BCK_NAME"].ToString(),
                                        BlockLayer = crossRow["CROSS_BCK_LAYER"].ToString(),
                                        Diameter = Convert.ToDouble(crossRow["CROSS_DIAMETER_MM"].ToString()) / 1000,
                                        X = Convert.ToDouble(crossRow["CROSS_X"].ToString()),
                                        Y = Convert.ToDouble(crossRow["CROSS_Y"].ToString()),
                                        Elevation = Convert.ToDouble(crossRow["CROSS_ELEVATION"].ToString()),
                                        InvertPipeProfile = Convert.ToDouble(crossRow["INVERT_CROSS_PROFILE"].ToString()),
                                        Depth = Convert.ToDouble(crossRow["CROSS_DEPTH"].ToString()),
                                        AttsBlockInfoCross = crossRow["BCK_CROSS_INFO_ATTS"].ToString(),
                                    };
                                    myLink.AddCross(myCross);
                                }
                            }

                            //Se agregan los encabezados que se dibujaran encima del tramo
                            for (int i = 1; i < mySProfileTable_ROW.Length; i++)
                            {
                                // Stores the value of each table row's first field, and of the
                                // second when FIELDS has exactly two names, keyed by column name.
                                // The table cells read them back from PropsLink. The loop starts
                                // at 1 because slot 0 of the array is empty.
                                myLink.AddPropLink(settings.SetProfileTable[i].Fields[0], linkRow[settings.SetProfileTable[i].Fields[0]].ToString().Trim());
                                if (settings.SetProfileTable[i].Fields.Length == 2) myLink.AddPropLink(settings.SetProfileTable[i].Fields[1], linkRow[settings.SetProfileTable[i].Fields[1]].ToString().Trim());
                            }

                            myProfile.AddLink(myLink);
                        }

                        //Ajustar la distancia para que quede un escudriñado
                        double extraTable = ((Math.Truncate(longTable_lastLink / settings.SProfile_Box) + settings.SProfile_SpaceBetween) * settings.SProfile_Box) - longTable_lastLink;
                        myPlane.AddLengthTable(extraTable);
                        myPlane.AddLengthProfile(extraTable);

                        myPlane.AddProfile(myProfile);
                    }//End foreach perfiles

                    // MinY sets the grid bottom through factY. MaxY came from ground and rim
                    // elevations, while MinY comes from manhole inverts.
                    myPlane.MinY = minInvert;
                    myPlane.NumLinks = numMH;

                    myListPlane.Add(myPlane);

                    pm.MeterProgress();
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(delayTime);
                }//fin de foreach (int nPlane in settings.SProfile_DrawPlane)

                pm.Stop();
                //**********************************************************************************************************




                //Validación de valores decimales
                if (myOLEDB.IsError)
                    throw new System.Exception("3");

                //******************************************************************
                //Pedimos al usuario un punto para definir donde comenzar a dibujar las redes
                PromptPointOptions ppo = new PromptPointOptions("");
                ppo.Message = string.Format("\nEspecificar coordenada perfiles de alcantarillado: ");

                // Cancel ends the run with the silent code "7". The picked point becomes the lower
                // left corner of the first plane's grid and the insertion point of its table.
                PromptPointResult ppr = mdiActDoc.Editor.GetPoint(ppo);
                Point3d inPutPoint = ppr.Value;

                //Si en el prompt, el usuario da escape, termina todo el proceso
                if (ppr.Status == PromptStatus.Cancel)
                    throw new System.Exception("7");


                // Everything below runs under one document lock and one transaction, committed
                // after the last plane. An exception disposes the transaction without Commit,
                // which discards every plane drawn so far.
                using (DocumentLock myLock = mdiActDoc.LockDocument())
                {
                    pm.Dispose();
                    pm = new ProgressMeter();
                    // One meter step per plane drawn.
                    pm.SetLimit(myListPlane.Count);
                    pm.Start("Dibujando perfiles (Escape para cancelar)");

                    using (Transaction myTrans = autoCADDatabase.TransactionManager.StartTransaction())
                    {
                        BlockTable myBlockTable;
                        LayerTable myLayerTable;
                        BlockTableRecord myBlockTableRecord;
                        Autodesk.AutoCAD.DatabaseServices.RegAppTable myRegAppTable;
                        Entity myEntity;

                        // Model space is opened for write because every grid line, text, block,
                        // polyline and table is appended to it.
                        myBlockTable = myTrans.GetObject(autoCADDatabase.BlockTableId, OpenMode.ForRead) as BlockTable;
                        myLayerTable = myTrans.GetObject(autoCADDatabase.LayerTableId, OpenMode.ForRead) as LayerTable;
                        myBlockTableRecord = myBlockTable[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForWrite) as BlockTableRecord;
                        myRegAppTable = myTrans.GetObject(autoCADDatabase.RegAppTableId, OpenMode.ForRead, false) as RegAppTable;



                        //*******************Active Table Layater
                        TextStyleTable myTextStyleTable;
                        myTextStyleTable = myTrans.GetObject(autoCADDatabase.TextStyleTableId, OpenMode.ForRead) as TextStyleTable;

                        // ROMANS_2 is created from romans.shx only when the drawing lacks it. An
                        // existing style with that name is used as it is.
                        if (!myTextStyleTable.Has("ROMANS_2"))
                        {
                            //Añadiendo objeto a la la tabla de Estilo de Texto
                            myTextStyleTable.UpgradeOpen();
                            TextStyleTableRecord myTextStyleTableRecord = new TextStyleTableRecord();
                            {
                                myTextStyleTableRecord.FileName = "romans.shx";
                                myTextStyleTableRecord.Name = "ROMANS_2";
                            }
                            myTextStyleTable.Add(myTextStyleTableRecord);
                            myTrans.AddNewlyCreatedDBObject(myTextStyleTableRecord, true);
                        }

                        ObjectId textStyleID = myTextStyleTable["ROMANS_2"];

                        //*******************Active Style Table
                        ObjectId tableStyleID = ObjectId.Null;
                        DBDictionary dDTableStyle = (DBDictionary)myTrans.GetObject(autoCADDatabase.TableStyleDictionaryId, OpenMode.ForRead);

                        // The style name embeds the text height, so "TCAZ_TABLE_PROFILE_2.5"
                        // serves only HText 2.5. A different height creates a new style and leaves
                        // older ones unchanged.
                        string tableStyleName_Profile = "TCAZ_TABLE_PROFILE_" + settings.SProfileTable_HText.ToString();
                        if (dDTableStyle.Contains(tableStyleName_Profile))
                        {
                            tableStyleID = dDTableStyle.GetAt(tableStyleName_Profile);
                        }
                        else
                        {
                            // A new style sets white text, centred cells, margins of one third of
                            // the text height, ROMANS_2 at SProfileTable_HText for title, header
                            // and data rows, and the thinnest grid line weight.
                            TableStyle myTableStyle = new TableStyle();
                            {
                                myTableStyle.IsHeaderSuppressed = false;
                                myTableStyle.IsTitleSuppressed = false;
                                myTableStyle.Description = @"Perfiles TOOLCAZ";

                                myTableStyle.SetColor(Autodesk.AutoCAD.Colors.Color.FromColorIndex(ColorMethod.ByAci, 7), (int)(RowType.DataRow | RowType.TitleRow | RowType.HeaderRow));
                                myTableStyle.SetAlignment(CellAlignment.MiddleCenter, (int)(RowType.DataRow | RowType.TitleRow | RowType.HeaderRow));
                                myTableStyle.VerticalCellMargin = settings.SProfileTable_HText / 3;
                                myTableStyle.HorizontalCellMargin = settings.SProfileTable_HText / 3;

                                myTableStyle.SetDataType(DataType.CharPtr, UnitType.Unitless, RowType.DataRow | RowType.TitleRow | RowType.HeaderRow);


                                myTableStyle.SetFormat("ROMANS_2", RowType.TitleRow);
                                myTableStyle.SetTextStyle(textStyleID, (int)RowType.TitleRow);
                                myTableStyle.SetTextHeight(settings.SProfileTable_HText, (int)RowType.TitleRow);

                                myTableStyle.SetFormat("ROMANS_2", RowType.DataRow | RowType.HeaderRow);
                                myTableStyle.SetTextStyle(textStyleID, (int)(RowType.DataRow | RowType.HeaderRow));
                                myTableStyle.SetTextHeight(settings.SProfileTable_HText, (int)(RowType.DataRow | RowType.HeaderRow));

                                myTableStyle.SetGridLineWeight(LineWeight.LineWeight000, (int)GridLineType.AllGridLines, (int)(RowType.DataRow | RowType.TitleRow | RowType.HeaderRow));
                                myTableStyle.BitFlags = 1;
                            }
                            // PostTableStyleToDatabase adds the style to the table style
                            // dictionary under the given name, and its id is used for every
                            // plane's table.
                            tableStyleID = myTableStyle.PostTableStyleToDatabase(autoCADDatabase, tableStyleName_Profile);
                            myTrans.AddNewlyCreatedDBObject(myTableStyle, true);
                        }


                        foreach (Class_SPPlane popPlane in myListPlane)
                        {
                            // The message filter is polled once per plane, so a cancel takes
                            // effect between planes. Code "4" then discards the uncommitted
                            // drawing.
                            if (myMessageFilter.bCanceled)
                                throw new System.Exception("4");

                            // The draw order table is reopened for each plane. blocksOnTop
                            // collects the manhole blocks and the final ID block and raises them
                            // above the grid and pipe lines once the plane is finished.
                            DrawOrderTable dOrder = myTrans.GetObject(myBlockTableRecord.DrawOrderTableId, OpenMode.ForWrite) as DrawOrderTable;
                            ObjectIdCollection blocksOnTop = new ObjectIdCollection();

                            // The plane's width is the title column, WidthTitle boxes wide, plus
                            // the total length rounded to whole boxes. With Box 10, WidthTitle 5
                            // and a total of 612, the grid spans 50 + 610 = 660.
                            double xInicialTable = settings.SProfileTable_WidthTitle * settings.SProfile_Box;
                            double xFinalTable = Math.Round(popPlane.TotalLenght() / settings.SProfile_Box) * settings.SProfile_Box;
                            double xFinal = xInicialTable + xFinalTable;

                            //Este valor se restará para cada plano
                            int factY = Convert.ToInt16(Math.Truncate(popPlane.MinY) - settings.SProfileGrid_MarginBottom);
                            // factY is the elevation drawn at yT and factY_Max that of the top
                            // grid line. An elevation e sits at (e − factY) × Box + yT, so heights
                            // are scaled by SProfile_Box while distances are not. With MinY 101.7,
                            // a bottom margin of 2 and Box 10, factY is 99, and elevation 102.5
                            // lands 35 units above yT. Convert.ToInt16 throws OverflowException
                            // outside -32768 to 32767.
                            int factY_Max = Convert.ToInt16(Math.Truncate(popPlane.MaxY) + settings.SProfileGrid_MarginTop);

                            //Punto par determinar las lineas de la cuadrícula y las celdas de la primera columna
                            double xT = settings.SProfileTable_WidthTitle * settings.SProfile_Box + inPutPoint.X;
                            double yT = inPutPoint.Y;

                            //xA avanza con las longitudes del perfil y xB con los anchos de la tabla
                            double xA = xT;
                            // xA follows real distances (manhole blocks, pipes, ground) and xB
                            // follows table column edges (ID blocks and leaders). They drift apart
                            // wherever a column was widened to the minimum, and the leaders
                            // connect the two.
                            double xB = xT;

                            // The plane number sits at the left edge, one box above the top grid
                            // line.
                            Point3d pointMTextY = new Point3d(inPutPoint.X, inPutPoint.Y + ((factY_Max - factY + 1) * settings.SProfile_Box), 0);

                            //Iniciando con el dibujado de la cuadrícula en Y=(Verticales)
                            int nY = factY;
                            double yOrgnY = inPutPoint.Y;

                            #region Plane Number
                            using (MText acMText = new MText())
                            {
                                acMText.SetDatabaseDefaults();
                                acMText.Location = pointMTextY;
                                // The plane number is twenty grid text heights tall and uses a
                                // fixed layer property string rather than a settings layer.
                                acMText.TextHeight = settings.SProfileGrid_HText * 20;
                                acMText.Attachment = AttachmentPoint.BottomLeft;
                                acMText.Contents = $"{popPlane.NumPlane }";
                                acMText.Width = acMText.Contents.Length * settings.SProfileTable_HText;
                                acMText.TextStyleId = textStyleID;

                                myBlockTableRecord.AppendEntity(acMText);
                                myTrans.AddNewlyCreatedDBObject(acMText, true);

                                myEntity = myTrans.GetObject(acMText.ObjectId, OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.Entity;
                                ClassAutocad.SetLayerProperties(myEntity, "0;2;Continuous;50", true);
                            }
                            #endregion Plane Number

                            // One horizontal line per whole elevation from factY to factY_Max
                            // inclusive, Box apart, each spanning xFinal. With factY 99 and
                            // factY_Max 110 that is 12 lines. A label is added when the elevation
                            // is a multiple of SProfileGrid_IntervalY.
                            do
                            {
                                Point3d mPointY = new Point3d(inPutPoint.X, yOrgnY, 0);
                                Point3d mPoint2Y = new Point3d(inPutPoint.X + xFinal, yOrgnY, 0);
                                Autodesk.AutoCAD.DatabaseServices.Line lineY = new Autodesk.AutoCAD.DatabaseServices.Line(mPointY, mPoint2Y);

                                //guarda los datos del objecto
                                lineY.SetDatabaseDefaults();
                                myBlockTableRecord.AppendEntity(lineY);
                                myTrans.AddNewlyCreatedDBObject(lineY, true);

                                myEntity = myTrans.GetObject(lineY.ObjectId, OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.Entity;
                                // Each grid line stores its elevation as XData through SetXData.
                                ClassAutocad.SetXData(myTrans, myEntity, nY.ToString(), myRegAppTable);//Actualiza el dato del xdata
                                ClassAutocad.SetLayerProperties(myEntity, settings.SProfileGrid_Layer, settings.GralSetPropLayer);//Actualiza la capa del objeto


                                if (nY % settings.SProfileGrid_IntervalY == 0)
                                {
                                    // The label is offset a third of the grid text height right of
                                    // and above the line's left end.
                                    Point3d pointMTextCaj = new Point3d(mPointY.X + (settings.SProfileGrid_HText / 3), mPointY.Y + (settings.SProfileGrid_HText / 3), 0);
                                    //Dibuja el MText
                                    using (MText acMText = new MText())
                                    {
                                        acMText.SetDatabaseDefaults();

                                        acMText.Location = pointMTextCaj;
                                        acMText.TextHeight = settings.SProfileGrid_HText;
                                        acMText.Attachment = AttachmentPoint.BottomLeft;
                                        (bool validFormat, string convFormat) = Utilities.ConvertToPersonalFormat(nY.ToString(), settings.SProfileGrid_IntervalY_Format);
                                        // Format errors are only recorded here and are acted on
                                        // once the whole loop has run.
                                        if (!validFormat) myOLEDB.AddError("Formato elevación no válido", "FAIL_VALUES", "TABLE_VALUES");
                                        // {\W<factor>;text} is MText inline formatting that
                                        // applies the width factor to the enclosed text.
                                        acMText.Contents = @"{\" + $"W{settings.SProfileGrid_TextWidthFactor};{convFormat}" + @"}";
                                        acMText.Width = acMText.Contents.Length * settings.SProfileTable_HText;
                                        acMText.TextStyleId = textStyleID;

                                        myBlockTableRecord.AppendEntity(acMText);
                                        myTrans.AddNewlyCreatedDBObject(acMText, true);

                                        myEntity = myTrans.GetObject(acMText.ObjectId, OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.Entity;
                                        ClassAutocad.SetXData(myTrans, myEntity, nY.ToString(), myRegAppTable);//Actualiza el dato del xdata
                                        ClassAutocad.SetLayerProperties(myEntity, settings.SProfileGrid_TextLayer, settings.GralSetPropLayer);//Actualiza la capa del objeto
                                    }
                                }


                                nY++;
                                yOrgnY += settings.SProfile_Box;
                            } while (!(nY > factY_Max));

                            // This message has no code, so the catch block shows it as is and no
                            // report file is saved.
                            if (myOLEDB.IsError)
                                throw new System.Exception("Configuración cuadricula: Formato de elevación no válido");

                            //Iniciando con el dibujado de la cuadrícula en X=(Horizontales)
                            double xOrgn = inPutPoint.X;
                            // Vertical lines every Box from the insertion X until past the grid's
                            // right end, each from yT up to the top grid line. The test uses <=,
                            // so a line is drawn at xFinal when xFinal is a whole number of boxes.
                            do
                            {
                                Point3d mPoint = new Point3d(xOrgn, inPutPoint.Y, 0);
                                Point3d mPoint2 = new Point3d(xOrgn, inPutPoint.Y + ((factY_Max - factY) * settings.SProfile_Box), 0);
                                Autodesk.AutoCAD.DatabaseServices.Line line = new Autodesk.AutoCAD.DatabaseServices.Line(mPoint, mPoint2);

                                //guarda los datos del objecto
                                line.SetDatabaseDefaults();
                                myBlockTableRecord.AppendEntity(line);
                                myTrans.AddNewlyCreatedDBObject(line, true);

                                myEntity = myTrans.GetObject(line.ObjectId, OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.Entity;
                                ClassAutocad.SetXData(myTrans, myEntity, nY.ToString(), myRegAppTable);//Actualiza el dato del xdata
                                ClassAutocad.SetLayerProperties(myEntity, settings.SProfileGrid_Layer, settings.GralSetPropLayer);//Actualiza la capa del objeto


                                double factX = (xOrgn - inPutPoint.X) - (settings.SProfile_Box * settings.SProfileTable_WidthTitle);
                                if (factX > 0 && factX % settings.SProfileGrid_IntervalX == 0)
                                {
                                    Point3d pointMTextX = new Point3d(mPoint2.X, mPoint2.Y + (settings.SProfileGrid_HText / 3), 0);
                                    using (MText acMText = new MText())
                                    {
                                        acMText.SetDatabaseDefaults();
                                        acMText.Location = pointMTextX;
                                        acMText.TextHeight = settings.SProfileGrid_HText;
                                        acMText.Attachment = AttachmentPoint.BottomCenter;
                                        (bool validFormat, string convFormat) = Utilities.ConvertToPersonalFormat(factX.ToString(), settings.SProfileGrid_IntervalX_Format);
                                        if (!validFormat) myOLEDB.AddError("Formato abscisado no válido", "FAIL_VALUES", "TABLE_VALUES");
                                        acMText.Contents = @"{\" + $"W{settings.SProfileGrid_TextWidthFactor};{convFormat}" + @"}";
                                        acMText.Width = acMText.Contents.Length * settings.SProfileTable_HText;
                                        acMText.TextStyleId = textStyleID;

                                        myBlockTableRecord.AppendEntity(acMText);
                                        myTrans.AddNewlyCreatedDBObject(acMText, true);

                                        myEntity = myTrans.GetObject(acMText.ObjectId, OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.Entity;
                                        ClassAutocad.SetXData(myTrans, myEntity, factX.ToString(), myRegAppTable);//Actualiza el dato del xdata
                                        ClassAutocad.SetLayerProperties(myEntity, settings.SProfileGrid_TextLayer, settings.GralSetPropLayer);//Actualiza la capa del objeto
                                    }
                                }
                                xOrgn += settings.SProfile_Box;
                            } while (xOrgn <= xFinal + inPutPoint.X);

                            if (myOLEDB.IsError)
                                throw new System.Exception("Configuración cuadricula: Formato de abscisado no válido");

                            //Dibujando la tabla
                            Autodesk.AutoCAD.DatabaseServices.Table acTable = new Autodesk.AutoCAD.DatabaseServices.Table();
                            acTable.Position = inPutPoint;
                            // Rows: one per settings array slot, with row 0 as the band above the
                            // data rows. Columns: the title column, one per link, and one per
                            // profile for its end pad, which is NumLinks + (NumProfiles − 1) + 2,
                            // one more than the number of entries in ListLengthTable.
                            acTable.SetSize(mySProfileTable_ROW.Length, (popPlane.NumLinks + (popPlane.NumProfiles - 1) + 2));
                            // Row 0 is SProfile_ProfileTableSpace tall, and the manhole ID blocks
                            // are placed half that height below yT.
                            acTable.Rows[0].Height = settings.SProfile_ProfileTableSpace;
                            acTable.TableStyle = tableStyleID;

                            //Dibujamos la primera columna
                            acTable.Columns[0].Alignment = CellAlignment.MiddleLeft;
                            // Column 0 has the same width as the title offset used for xT, so
                            // table columns and grid stations start at the same X.
                            acTable.Columns[0].Width = settings.SProfile_Box * settings.SProfileTable_WidthTitle;

                            for (int i = 1; i < mySProfileTable_ROW.Length; i++)
                            {
                                Cell cellCol = acTable.Cells[i, 0];
                                cellCol.Contents.Add();
                                // The title text is wrapped in a width factor of 1 and left
                                // aligned in the first column.
                                cellCol.Contents[0].TextString = @"{\W1;" + mySProfileTable_ROW[i].Title + @"}";

                                cellCol.Alignment = CellAlignment.MiddleLeft;
                                cellCol.Borders.Horizontal.Margin = settings.SProfileTable_HText / 2;
                                // Row heights are counted in text heights: Row_height 3 with HText
                                // 2 gives 6.
                                acTable.Rows[i].Height = mySProfileTable_ROW[i].Row_height * settings.SProfileTable_HText;
                            }

                            //**************************************************
                            //Puntos de los bloques del último MH del perfil
                            Point3d ptBlockTo = new Point3d();
                            Point3d ptBlockToID = new Point3d();
                            Point3d ptBlockToInfo = new Point3d();
                            Point3d ptBlockToCoordenates = new Point3d();

                            string lastManholeID = null;
                            // Horizontal leader length for the last manhole of the plane,
                            // refreshed after each link and read when that manhole is drawn.
                            double lastLeaderWidth = 1e-7;

                            //Guarda el último MH
                            Class_SMH dataProfileMH = new Class_SMH();
                            // Runs across all profiles of the plane with one step per link and one
                            // per profile end pad, so it indexes ListLengthTable directly and the
                            // table column at countLink + 1.
                            int countLink = 0;
                            foreach (Class_SProfile popProfile in popPlane.Profiles)
                            {
                                // Height above yT of the horizontal leg of the current leader. It
                                // restarts for each profile and rises or resets per manhole.
                                double prevPosition = 1e-7;
                                foreach (Class_SLINK popLink in popProfile.Links)
                                {
                                    // Column widths come from the list built in the plane loop, in
                                    // the same link order.
                                    acTable.Columns[countLink + 1].Width = popPlane.ListLengthTable[countLink];
                                    //******************Escribiendo y alineando las celdas

                                    for (int i = 1; i < mySProfileTable_ROW.Length; i++)
                                    {
                                        // Only rows with fields, format, orientation and positive
                                        // height and width factor are filled. Other rows keep an
                                        // empty cell.
                                        if (mySProfileTable_ROW[i].Fields != null && mySProfileTable_ROW[i].Format != null && mySProfileTable_ROW[i].Orientation != null && mySProfileTable_ROW[i].Row_height > 0 && mySProfileTable_ROW[i].Widt_factor > 0)
                                        {
                                            string valueCell = string.Empty;
                                            Cell cellCol = acTable.Cells[i, countLink + 1];
                                            cellCol.Contents.Add();

                                            // Orientation is compared exactly as read, trimmed but
                                            // not uppercased. Any other value leaves the new
                                            // content empty.
                                            switch (mySProfileTable_ROW[i].Orientation)
                                            {
                                                case "HORIZONTAL":

                                                    //Obteniendo el contenido del campo
                                                    valueCell = Utilities.GetValueDictionary(popLink.PropsLink, mySProfileTable_ROW[i].Fields[0]);
                                                    (bool validFormat, string convFormat) = Utilities.ConvertToPersonalFormat(valueCell, mySProfileTable_ROW[i].Format);
                                                    if (!validFormat) myOLEDB.AddError("Hoja [POLYLINES]: Formato no valido en la columna " + mySProfileTable_ROW[i].Fields[0] + " tramo " + popLink.ID, "FAIL_VALUES", "TABLE_VALUES");
                                                    // One formatted value with the row's width factor.
                                                    cellCol.Contents[0].TextString = @"{\" + $"W{mySProfileTable_ROW[i].Widt_factor};{convFormat}" + @"}";

                                                    break;
                                                case "VERTICAL":
                                                    valueCell = Utilities.GetValueDictionary(popLink.PropsLink, mySProfileTable_ROW[i].Fields[0]);
                                                    (bool validFormatV1, string convFormatV1) = Utilities.ConvertToPersonalFormat(valueCell, mySProfileTable_ROW[i].Format);
                                                    if (!validFormatV1) myOLEDB.AddError("Hoja [POLYLINES]: Formato no valido en la columna " + mySProfileTable_ROW[i].Fields[0] + " tramo " + popLink.ID, "FAIL_VALUES", "TABLE_VALUES");
                                                    // The two values of a VERTICAL row are formatted
                                                    // separately. Each format error is recorded with the
                                                    // field and link ID.
                                                    valueCell = convFormatV1;

                                                    string valueCell1 = Utilities.GetValueDictionary(popLink.PropsLink, mySProfileTable_ROW[i].Fields[1]);
                                                    (bool validFormatV2, string convFormatV2) = Utilities.ConvertToPersonalFormat(valueCell1, mySProfileTable_ROW[i].Format);
                                                    if (!validFormatV2) myOLEDB.AddError("Hoja [POLYLINES]: Formato no valido en la columna " + mySProfileTable_ROW[i].Fields[1] + " tramo " + popLink.ID, "FAIL_VALUES", "TABLE_VALUES");
                                                    valueCell1 = convFormatV2;

                                                    // The middle paragraph's relative height grows with
                                                    // the column width, which pushes the two rotated
                                                    // values apart. With column width 20 and HText 2: 20
                                                    // − 7.33 = 12.67, times 0.75 is 9.5, divided by 2
                                                    // gives 4.75, written as \H4.75x.
                                                    double WidthCol = (3.0 / 4) * (popPlane.ListLengthTable[countLink] - (settings.SProfileTable_HText * 11.0 / 3));
                                                    WidthCol /= settings.SProfileTable_HText;

                                                    //escribiendo la celda
                                                    valueCell = @"{\" + $"W{mySProfileTable_ROW[i].Widt_factor};{convFormatV1}" + @"}\P{\H" + WidthCol + "x;" + @"\P}{\" + $"W{mySProfileTable_ROW[i].Widt_factor};{convFormatV2}" + @"}";
                                                    // The content is turned 90 degrees, so the stacked
                                                    // values read vertically along the narrow column.
                                                    cellCol.Contents[0].Rotation = Math.PI / 2;

                                                    cellCol.Contents[0].TextString = valueCell;
                                                    break;
                                            }
                                        }
                                    }//fin for

                                    //Analizamos errores
                                    if (myOLEDB.IsError)
                                        throw new System.Exception("3");


                                    //**************Dibujando Bloque "MH anterior"
                                    countLink++;
                                    // The manhole block, the info block and the crossing positions
                                    // use xA, the manhole's real station. The pipe lines start at
                                    // ptX_bkFrom_Dia, half the manhole diameter to the right.
                                    double ptX_bkFrom = xA;
                                    double ptX_bkFrom_Dia = xA + (popLink.MH_FROM.DiameterMH / 2);
                                    double ptX_bkFrom_bkTable = xA;

                                    // Each block is drawn only when its definition exists in the
                                    // drawing. A missing definition is skipped with no message.
                                    if (myBlockTable.Has(popLink.MH_FROM.BlockProfile_Name))
                                    {
                                        //El punto es del MH, corresponde a la invert 
                                        Point3d ptBlockFrom = new Point3d(xA, (popLink.MH_FROM.INVERT_Elevation - factY) * settings.SProfile_Box + yT, 0);

                                        //Entramos al bloque tabla y obtenemos el registro
                                        BlockTableRecord blockDefinition = myTrans.GetObject(myBlockTable[popLink.MH_FROM.BlockProfile_Name], OpenMode.ForRead) as BlockTableRecord;
                                        // The block sits at the invert height, with rotation zero
                                        // and a uniform scale equal to the manhole diameter from
                                        // BLOCKS.
                                        using (BlockReference acBlkRef = new BlockReference(ptBlockFrom, blockDefinition.ObjectId))
                                        {
                                            //Se ajusta la rotación del bloque con cero radianes
                                            acBlkRef.Rotation = 0;
                                            //Se ajusta la escala del bloque por la propiedad Diameter
                                            acBlkRef.ScaleFactors = new Scale3d(popLink.MH_FROM.DiameterMH);

                                            //guarda los datos del objecto
                                            myBlockTableRecord.AppendEntity(acBlkRef);
                                            myTrans.AddNewlyCreatedDBObject(acBlkRef, true);

                                            myEntity = myTrans.GetObject(acBlkRef.ObjectId, OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.Entity;
                                            ClassAutocad.SetXData(myTrans, myEntity, popLink.MH_FROM.ID, myRegAppTable);//Actualiza el dato del xdata
                                            ClassAutocad.SetLayerProperties(myEntity, popLink.MH_FROM.BlockProfile_Layer, settings.GralSetPropLayer);//Actualiza la capa del objeto

                                            updateMetricsDic_SP["SPBlockNum"] = updateMetricsDic_SP["SPBlockNum"] + 1;

                                            //**********
                                            //recorriendo las propiedades dinámicas
                                            blocksOnTop.Add(acBlkRef.ObjectId);

                                            DynamicBlockReferencePropertyCollection pc = acBlkRef.DynamicBlockReferencePropertyCollection;
                                            // Height is set to the manhole depth in drawing units,
                                            // (rim − invert) × Box: rim 104, invert 101.5 and Box
                                            // 10 give 25. Each property met before Height prints
                                            // the "must be dynamic" message, and the loop stops at
                                            // Height.
                                            foreach (DynamicBlockReferenceProperty prop in pc)
                                            {
                                                if (prop.PropertyName == "Height")
                                                {
                                                    // A depth of zero or less leaves Height at the
                                                    // block's own value and only writes a message.
                                                    if (popLink.MH_FROM.RIM_Elevation - popLink.MH_FROM.INVERT_Elevation > 0)
                                                    {
                                                        prop.Value = (popLink.MH_FROM.RIM_Elevation - popLink.MH_FROM.INVERT_Elevation) * settings.SProfile_Box;
                                                    }
                                                    else
                                                    {
                                                        autoEditor.WriteMessage("\nLa profundidad del MH " + popLink.MH_FROM.BlockProfile_Name + " es negativa");
                                                    }
                                                    break;
                                                }
                                                else
                                                {
                                                    autoEditor.WriteMessage("\nEl bloque del MH " + popLink.MH_FROM.BlockProfile_Name + " debe ser dinámico y contar con la propiedad Height");
                                                }
                                            }
                                        }
                                    }//fin del if Block Table

                                    //**************Dibujando Bloque ID

                                    if (myBlockTable.Has(settings.SProfileBlockID_Name))
                                    {
                                        //El punto es la columna de la tabla
                                        Point3d ptBlockFromID = new Point3d(xB, yT - settings.SProfile_ProfileTableSpace / 2, 0);

                                        //Entramos al bloque tabla y obtenemos el registro
                                        BlockTableRecord blockDefinition = myTrans.GetObject(myBlockTable[settings.SProfileBlockID_Name], OpenMode.ForRead) as BlockTableRecord;
                                        // The ID block sits at the column edge xB, centred in row
                                        // 0. Only the first non-constant attribute gets the
                                        // manhole ID, then the loop breaks.
                                        using (BlockReference acBlkRef = new BlockReference(ptBlockFromID, blockDefinition.ObjectId))
                                        {
                                            //Se ajusta la escala del bloque
                                            acBlkRef.ScaleFactors = new Scale3d(settings.SProfileBlockID_Scale);

                                            //guarda los datos del objecto
                                            myBlockTableRecord.AppendEntity(acBlkRef);
                                            myTrans.AddNewlyCreatedDBObject(acBlkRef, true);

                                            foreach (ObjectId entityId in blockDefinition)
                                            {
                                                DBObject objeto = entityId.GetObject(OpenMode.ForRead);
                                                AttributeDefinition attDef = objeto as AttributeDefinition;

                                                if (attDef != null && !attDef.Constant)
                                                {
                                                    using (AttributeReference acAttRef = new AttributeReference())
                                                    {
                                                        acAttRef.SetAttributeFromBlock(attDef, acBlkRef.BlockTransform);
                                                        acAttRef.WidthFactor = settings.SProfileBlockID_WidthFactor;
                                                        acAttRef.TextString = popLink.MH_FROM.ID;
                                                        acBlkRef.AttributeCollection.AppendAttribute(acAttRef);
                                                        myTrans.AddNewlyCreatedDBObject(acAttRef, true);
                                                        break;
                                                    }
                                                }
                                            }
                                            myEntity = myTrans.GetObject(acBlkRef.ObjectId, OpenMode.ForWrite) as Entity;
                                            ClassAutocad.SetXData(myTrans, myEntity, popLink.MH_FROM.ID, myRegAppTable);//Actualiza el dato del xdata
                                            ClassAutocad.SetLayerProperties(myEntity, settings.SProfileBlockID_Layer, settings.GralSetPropLayer);//Actualiza la capa del objeto
                                        }
                                    }//fin del if de bloque de ID

                                    //**************Dibujando Bloque INFO

                                    if (myBlockTable.Has(settings.SProfileBlockInfo_Name))
                                    {
                                        //El punto es el techo del MH
                                        Point3d ptBlockFromInfo = new Point3d(xA, (popLink.MH_FROM.RIM_Elevation - factY) * settings.SProfile_Box + yT, 0);

                                        // Attributes are filled in definition order from the
                                        // ';'-separated INFOP values. Attributes beyond the
                                        // supplied values get empty text: "A;B" on a block with
                                        // three attributes gives A, B and an empty third.
                                        int attNum = 0;
                                        //Entramos al bloque tabla y obtenemos el registro
                                        BlockTableRecord blockDefinition = myTrans.GetObject(myBlockTable[settings.SProfileBlockInfo_Name], OpenMode.ForRead) as BlockTableRecord;
                                        using (BlockReference acBlkRef = new BlockReference(ptBlockFromInfo, blockDefinition.ObjectId))
                                        {
                                            //Se ajusta la escala del bloque
                                            acBlkRef.ScaleFactors = new Scale3d(settings.SProfileBlockInfo_Scale);

                                            //guarda los datos del objecto
                                            myBlockTableRecord.AppendEntity(acBlkRef);
                                            myTrans.AddNewlyCreatedDBObject(acBlkRef, true);
                                            //**********
                                            //recorriendo las propiedades dinámicas de los atributos
                                            foreach (ObjectId entityId in blockDefinition)
                                            {
                                                DBObject objeto = entityId.GetObject(OpenMode.ForRead);
                                                AttributeDefinition attDef = objeto as AttributeDefinition;

                                                if (attDef != null && !attDef.Constant)
                                                {
                                                    using (AttributeReference acAttRef = new AttributeReference())
                                                    {

                                                        if (attNum < popLink.MH_FROM.BlockProfileInfo_Att.Length)
                                                        {
                                                            acAttRef.SetAttributeFromBlock(attDef, acBlkRef.BlockTransform);
                                                            acAttRef.TextString = popLink.MH_FROM.BlockProfileInfo_Att[attNum].ToString();
                                                        }
                                                        else
                                                        {
                                                            acAttRef.SetAttributeFromBlock(attDef, acBlkRef.BlockTransform);
                                                            acAttRef.TextString = "";//Poner el campo vacio
                                                        }

                                                        acAttRef.WidthFactor = settings.SProfileBlockInfo_WidthFactor;
                                                        acBlkRef.AttributeCollection.AppendAttribute(acAttRef);
                                                        myTrans.AddNewlyCreatedDBObject(acAttRef, true);
                                                        attNum++;
                                                    }
                                                }
                                            }
                                            myEntity = myTrans.GetObject(acBlkRef.ObjectId, OpenMode.ForWrite) as Entity;
                                            ClassAutocad.SetXData(myTrans, myEntity, popLink.MH_FROM.ID, myRegAppTable);//Actualiza el dato del xdata
                                            ClassAutocad.SetLayerProperties(myEntity, settings.SProfileBlockInfo_Layer, settings.GralSetPropLayer);//Actualiza la capa del objeto
                                        }
                                    }//fin del if de bloque de Info_Att



                                    //**************Dibujando Bloque del eje de referencia
                                    if (myBlockTable.Has(settings.SProfileAxis_BlockName))
                                    {
                                        //El punto es la columna de la tabla
                                        Point3d ptBlockFromAxis = new Point3d(xB, yT, 0);

                                        //Entramos al bloque tabla y obtenemos el registro
                                        BlockTableRecord blockDefinition = myTrans.GetObject(myBlockTable[settings.SProfileAxis_BlockName], OpenMode.ForRead) as BlockTableRecord;
                                        // The axis block stands at the column edge xB on the
                                        // table's top line. Its dynamic properties stretch a
                                        // leader to the manhole invert.
                                        using (BlockReference acBlkRef = new BlockReference(ptBlockFromAxis, blockDefinition.ObjectId))
                                        {
                                            //Se ajusta la escala del bloque
                                            acBlkRef.ScaleFactors = new Scale3d(1.0);

                                            //guarda los datos del objecto
                                            myBlockTableRecord.AppendEntity(acBlkRef);
                                            myTrans.AddNewlyCreatedDBObject(acBlkRef, true);

                                            myEntity = myTrans.GetObject(acBlkRef.ObjectId, OpenMode.ForWrite) as Entity;
                                            ClassAutocad.SetXData(myTrans, myEntity, popLink.MH_FROM.ID, myRegAppTable);//Actualiza el dato del xdata
                                            ClassAutocad.SetLayerProperties(myEntity, settings.SProfileAxis_Layer, settings.GralSetPropLayer);//Actualiza la capa del objeto



                                            // Leaders are staggered upward by a third of a box
                                            // while they stay below the invert height and the
                                            // column edge differs from the station. With Box 10
                                            // and an invert 50 above yT, successive offset
                                            // manholes get 3.33, then 6.67. A manhole whose column
                                            // edge equals its station, or with no room left below
                                            // its invert, restarts the leader height at 1e-7.
                                            double roomBelowInvert = (popLink.MH_FROM.INVERT_Elevation - factY) * settings.SProfile_Box - prevPosition;
                                            if (!(roomBelowInvert > 0) || xB == xA)
                                            {
                                                prevPosition = 1e-7;
                                            }
                                            else
                                            {
                                                prevPosition += settings.SProfile_Box / 3;
                                            }

                                            // The top leg stops offSetExtra drawing units below
                                            // the invert height.
                                            double offSetExtra = 1.0;
                                            //Se incorpora la propiedad dinámica para las dimensiones del eje de referencia
                                            DynamicBlockReferencePropertyCollection pc = acBlkRef.DynamicBlockReferencePropertyCollection;

                                            foreach (DynamicBlockReferenceProperty dynProp in pc)
                                            {
                                                // The horizontal leg spans from the column edge back
                                                // to the station. The added 0.0000001 keeps it
                                                // nonzero when both coincide.
                                                if (dynProp.PropertyName == "XHorizontal")
                                                {
                                                    dynProp.Value = (xB - xA) + 0.0000001;
                                                }
                                                else if (dynProp.PropertyName == "HLowerLine")
                                                {
                                                    dynProp.Value = prevPosition;
                                                }
                                                else if (dynProp.PropertyName == "HTopLine")
                                                {
                                                    dynProp.Value = ((popLink.MH_FROM.INVERT_Elevation - factY) * settings.SProfile_Box) - offSetExtra;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Without an axis block, the same staggering rule feeds a
                                        // four-vertex polyline.
                                        double roomBelowInvert = (popLink.MH_FROM.INVERT_Elevation - factY) * settings.SProfile_Box - prevPosition;
                                        if (!(roomBelowInvert > 0) || xB == xA)
                                        {
                                            prevPosition = 1e-7;
                                        }
                                        else
                                        {
                                            prevPosition += settings.SProfile_Box / 3;
                                        }

                                        //**************Se dibujan dos lineas a las dimensiones
                                        Polyline myPolyline = new Polyline();
                                        //Empieza en el origen
                                        Point2d ptPl2d = new Point2d(xB, yT);
                                        // The vertices run up from the column edge at yT to the
                                        // leader height, across to the station xA, then up to the
                                        // invert height.
                                        myPolyline.AddVertexAt(0, ptPl2d, 0, 0, 0);

                                        ptPl2d = new Point2d(xB, yT + prevPosition);
                                        myPolyline.AddVertexAt(1, ptPl2d, 0, 0, 0);

                                        ptPl2d = new Point2d(xB - (xB - xA), yT + prevPosition);
                                        myPolyline.AddVertexAt(2, ptPl2d, 0, 0, 0);

                                        //termina en el bloque del eje de referencia
                                        ptPl2d = new Point2d(xB - (xB - xA), yT + ((popLink.MH_FROM.INVERT_Elevation - factY) * settings.SProfile_Box));
                                        myPolyline.AddVertexAt(3, ptPl2d, 0, 0, 0);

                                        myPolyline.SetDatabaseDefaults();
                                        myBlockTableRecord.AppendEntity(myPolyline);
                                        myTrans.AddNewlyCreatedDBObject(myPolyline, true);

                                        myEntity = myTrans.GetObject(myPolyline.ObjectId, OpenMode.ForWrite) as Entity;
                                        ClassAutocad.SetXData(myTrans, myEntity, popLink.MH_FROM.ID, myRegAppTable);//Actualiza el dato del xdata
                                        ClassAutocad.SetLayerProperties(myEntity, settings.SProfileAxis_Layer, settings.GralSetPropLayer);//Actualiza la capa del objeto
                                    }



//************************************************************************************************************************************************
                                    xB += popPlane.ListLengthTable[countLink - 1];
                                    // The station advances by the real link length, while xB
                                    // advanced by the column width, so their difference is the
                                    // next leader's horizontal span.
                                    xA += popLink.Length;
                                    // Kept so the final manhole after the loop gets the same
                                    // leader span as the last link's end.
                                    lastLeaderWidth = (xB - xA) + 0.0000001;


                                    //**************Se dibujan las líneas del ducto para tramos/****************
                                    double ptX_bkTo_Dia = xA - popLink.MH_TO.DiameterMH / 2;

                                    //En varibales globales guarda el último MH
                                    dataProfileMH = popLink.MH_TO;

                                    // End points of the TO manhole's blocks are saved here and
                                    // used after the loop for the profile's last manhole, since
                                    // only FROM manholes are drawn per link.
                                    ptBlockTo = new Point3d(xA, (popLink.MH_TO.INVERT_Elevation - factY) * settings.SProfile_Box + yT, 0);
                                    ptBlockToID = new Point3d(xB, yT - settings.SProfile_ProfileTableSpace / 2, 0);
                                    ptBlockToInfo = new Point3d(xA, (popLink.MH_TO.RIM_Elevation - factY) * settings.SProfile_Box + yT, 0);
                                    ptBlockToCoordenates = new Point3d(xB, yT, 0);


                                    lastManholeID = popLink.MH_TO.ID;

                                    // The crown line runs Diameter above the invert at both ends,
                                    // between the inner walls of the two manholes. With invert
                                    // 101.2, diameter 0.3, factY 99 and Box 10, its start lies 25
                                    // units above yT.
                                    Autodesk.AutoCAD.DatabaseServices.Line crownLine = new Autodesk.AutoCAD.DatabaseServices.Line(new Point3d(ptX_bkFrom_Dia, (popLink.InvertFrom - factY + popLink.Diameter) * settings.SProfile_Box + yT, 0), new Point3d(ptX_bkTo_Dia, (popLink.InvertTo - factY + popLink.Diameter) * settings.SProfile_Box + yT, 0));
                                    myBlockTableRecord.AppendEntity(crownLine);
                                    myTrans.AddNewlyCreatedDBObject(crownLine, true);

                                    myEntity = myTrans.GetObject(crownLine.ObjectId, OpenMode.ForWrite) as Entity;
                                    ClassAutocad.SetXData(myTrans, myEntity, popLink.ID, myRegAppTable);//Actualiza el dato del xdata
                                    ClassAutocad.SetLayerProperties(myEntity, popLink.LayerProfile, settings.GralSetPropLayer);//Actualiza la capa del objeto

                                    // The invert line joins the link's own invert elevations,
                                    // which may differ from the manholes' INV_ELEVAT used for
                                    // their blocks.
                                    Autodesk.AutoCAD.DatabaseServices.Line invertLine = new Autodesk.AutoCAD.DatabaseServices.Line(new Point3d(ptX_bkFrom_Dia, (popLink.InvertFrom - factY) * settings.SProfile_Box + yT, 0), new Point3d(ptX_bkTo_Dia, (popLink.InvertTo - factY) * settings.SProfile_Box + yT, 0));
                                    myBlockTableRecord.AppendEntity(invertLine);
                                    myTrans.AddNewlyCreatedDBObject(invertLine, true);

                                    myEntity = myTrans.GetObject(invertLine.ObjectId, OpenMode.ForWrite) as Entity;
                                    ClassAutocad.SetXData(myTrans, myEntity, popLink.ID, myRegAppTable);//Actualiza el dato del xdata
                                    ClassAutocad.SetLayerProperties(myEntity, popLink.LayerProfile, settings.GralSetPropLayer);//Actualiza la capa del objeto

                                    // One count per link, and the link length is added to the
                                    // running total.
                                    updateMetricsDic_SP["SPPolylineNum"] = updateMetricsDic_SP["SPPolylineNum"] + 1;
                                    updateMetricsDic_SP["SPPolylineLength"] = updateMetricsDic_SP["SPPolylineLength"] + popLink.Length;  

                                    //Si no se va a generar interpolacion
                                    if (!settings.SProfile_InterpolationDraw)
                                    {
                                        //dibuja la polylínea
                                        int z = 0;
                                        // Without interpolation, the ground line starts at the
                                        // link's ElevationFrom, passes each crossing's sheet
                                        // elevation in CROSS_DISTANCE order, and ends at
                                        // ElevationTo.
                                        Polyline myPolylineTopo = new Polyline();
                                        Point2d ptPl2dTopo = new Point2d(ptX_bkFrom, (popLink.ElevationFrom - factY) * settings.SProfile_Box + yT);
                                        myPolylineTopo.AddVertexAt(z, ptPl2dTopo, 0, 0, 0);


                                        if (settings.SProfile_Cross)
                                        {
                                            foreach (Class_SCROSS popCross in popLink.Cross)
                                            {
                                                z++;
                                                // Crossing vertices are placed Distance units right
                                                // of the FROM station.
                                                ptPl2dTopo = new Point2d(ptX_bkFrom + popCross.Distance, (popCross.Elevation - factY) * settings.SProfile_Box + yT);
                                                myPolylineTopo.AddVertexAt(z, ptPl2dTopo, 0, 0, 0);

                                                //Configurando el punto de referencia del cruzamiento
                                                double z0 = popCross.Elevation - popCross.Depth;
                                                // The crossing reference point is Depth below the
                                                // crossing's ground elevation, at its station.
                                                Point3d ptCro = new Point3d(ptX_bkFrom_bkTable + popCross.Distance, (z0 - factY) * settings.SProfile_Box + yT, 0);

                                                if (myBlockTable.Has(popCross.BlockName))
                                                {
                                                    //Entramos al bloque tabla y obtenemos el registro
                                                    BlockTableRecord blockDefinition = myTrans.GetObject(myBlockTable[popCross.BlockName], OpenMode.ForRead) as BlockTableRecord;
                                                    // The X and Z scales equal the crossing diameter,
                                                    // and the Y scale is multiplied by Box so the block
                                                    // matches the scaled heights.
                                                    using (BlockReference acBlkRef = new BlockReference(ptCro, blockDefinition.ObjectId))
                                                    {
                                                        //Se ajusta la escala del bloque por la propiedad Diameter
                                                        acBlkRef.ScaleFactors = new Scale3d(popCross.Diameter, popCross.Diameter * settings.SProfile_Box, popCross.Diameter);

                                                        //guarda los datos del objecto
                                                        myBlockTableRecord.AppendEntity(acBlkRef);
                                                        myTrans.AddNewlyCreatedDBObject(acBlkRef, true);

                                                        myEntity = myTrans.GetObject(acBlkRef.ObjectId, OpenMode.ForWrite) as Entity;
                                                        ClassAutocad.SetXData(myTrans, myEntity, popCross.IdCross, myRegAppTable);//Actualiza el dato del xdata
                                                        ClassAutocad.SetLayerProperties(myEntity, popCross.BlockLayer, settings.GralSetPropLayer);//Actualiza la capa del objeto

                                                        updateMetricsDic_SP["SPCrossNum"] = updateMetricsDic_SP["SPCrossNum"] + 1;
                                                    }
                                                }

                                                //Bloque para pintar la profundidad de los cruces
                                                Point3d ptCroBckInfo = new Point3d(ptX_bkFrom + popCross.Distance, (z0 + popCross.Diameter - factY) * settings.SProfile_Box + yT, 0);

                                                // The info block is placed one diameter above the
                                                // reference point, at the top of the crossing pipe.
                                                if (myBlockTable.Has(settings.SProfile_Cross_BckInfo))
                                                {
                                                    //atributos del bloque
                                                    string[] values_Atts_Bck = popCross.AttsBlockInfoCross.Trim().Split(';');

                                                    int posAtt = 0;
                                                    //Entramos al bloque tabla y obtenemos el registro
                                                    BlockTableRecord blockDefinition = myTrans.GetObject(myBlockTable[settings.SProfile_Cross_BckInfo], OpenMode.ForRead) as BlockTableRecord;
                                                    using (BlockReference acBlkRef = new BlockReference(ptCroBckInfo, blockDefinition.ObjectId))
                                                    {
                                                        // Length of the longest attribute text, used to size
                                                        // the info leader.
                                                        int tTextAtts = 0;
                                                        //Se ajusta la escala del bloque
                                                        acBlkRef.ScaleFactors = new Scale3d(settings.SProfile_Cross_BckInfoScale);

                                                        //guarda los datos del objecto
                                                        myBlockTableRecord.AppendEntity(acBlkRef);
                                                        myTrans.AddNewlyCreatedDBObject(acBlkRef, true);

                                                        myEntity = myTrans.GetObject(acBlkRef.ObjectId, OpenMode.ForWrite) as Entity;
                                                        ClassAutocad.SetXData(myTrans, myEntity, popCross.IdCross, myRegAppTable);//Actualiza el dato del xdata
                                                        ClassAutocad.SetLayerProperties(myEntity, settings.SProfile_Cross_BckInfoLayer, settings.GralSetPropLayer);//Actualiza la capa del objeto

                                                        //**********
                                                        //recorriendo y acomodando el textstring de los atributos
                                                        foreach (ObjectId entityId in blockDefinition)
                                                        {
                                                            DBObject objeto_Cross_BckInfo = entityId.GetObject(OpenMode.ForRead);
                                                            AttributeDefinition attDef_Cross_BckInfo = objeto_Cross_BckInfo as AttributeDefinition;

                                                            if (attDef_Cross_BckInfo != null && !attDef_Cross_BckInfo.Constant)
                                                            {
                                                                using (AttributeReference acAttRef = new AttributeReference())
                                                                {
                                                                    // Attribute values come from the ';'-separated
                                                                    // BCK_CROSS_INFO_ATTS in definition order. Extra
                                                                    // attributes get empty text, which leaves the
                                                                    // longest length unchanged.
                                                                    if (posAtt < values_Atts_Bck.Length)
                                                                    {
                                                                        acAttRef.SetAttributeFromBlock(attDef_Cross_BckInfo, acBlkRef.BlockTransform);
                                                                        acAttRef.WidthFactor = settings.SProfile_Cross_BckInfoWFactor;
                                                                        acAttRef.TextString = values_Atts_Bck[posAtt];
                                                                        if (tTextAtts < acAttRef.TextString.Length) tTextAtts = acAttRef.TextString.Length;
                                                                        acBlkRef.AttributeCollection.AppendAttribute(acAttRef);
                                                                        myTrans.AddNewlyCreatedDBObject(acAttRef, true);
                                                                    }
                                                                    else
                                                                    {
                                                                        acAttRef.SetAttributeFromBlock(attDef_Cross_BckInfo, acBlkRef.BlockTransform);
                                                                        acAttRef.WidthFactor = settings.SProfile_Cross_BckInfoWFactor;
                                                                        acAttRef.TextString = "";//Poner el campo vacio
                                                                        if (tTextAtts < acAttRef.TextString.Length) tTextAtts = acAttRef.TextString.Length;
                                                                        acBlkRef.AttributeCollection.AppendAttribute(acAttRef);
                                                                        myTrans.AddNewlyCreatedDBObject(acAttRef, true);
                                                                    }
                                                                    posAtt++;
                                                                }
                                                            }
                                                        }

                                                        //recorriendo las propiedades dinámicas
                                                        DynamicBlockReferencePropertyCollection pc = acBlkRef.DynamicBlockReferencePropertyCollection;
                                                        foreach (DynamicBlockReferenceProperty prop in pc)
                                                        {
                                                            if (prop.PropertyName == "HorizontalLine")
                                                            {
                                                                // The leader length follows the longest attribute:
                                                                // width factor 0.8, longest text 6 characters and
                                                                // scale 1 give (0.75) × 5 × 1 = 3.75.
                                                                prop.Value = (settings.SProfile_Cross_BckInfoWFactor - 0.05) * (tTextAtts - 1) * settings.SProfile_Cross_BckInfoScale;
                                                            }
                                                            else if (prop.PropertyName == "SlopingLine")
                                                            {
                                                                // The sloping line and its angle get fixed values,
                                                                // independent of the crossing.
                                                                prop.Value = 10.0;
                                                            }
                                                            else if (prop.PropertyName == "AngleSlopingLine")
                                                            {
                                                                prop.Value = 90.0;
                                                            }
                                                        }
                                                    }
                                                }//fin del if de bloque de Cross_BckInfo
                                            }
                                        }

                                        z++;
                                        // The last vertex uses the TO station, so the ground line
                                        // ends over the TO manhole.
                                        ptPl2dTopo = new Point2d(ptBlockTo.X, (popLink.ElevationTo - factY) * settings.SProfile_Box + yT);
                                        myPolylineTopo.AddVertexAt(z, ptPl2dTopo, 0, 0, 0);

                                        myBlockTableRecord.AppendEntity(myPolylineTopo);
                                        myTrans.AddNewlyCreatedDBObject(myPolylineTopo, true);

                                        myEntity = myTrans.GetObject(myPolylineTopo.ObjectId, OpenMode.ForWrite) as Entity;
                                        ClassAutocad.SetXData(myTrans, myEntity, popLink.ID, myRegAppTable);//Actualiza el dato del xdata
                                        ClassAutocad.SetLayerProperties(myEntity, popLink.LayerTopo, settings.GralSetPropLayer);//Actualiza la capa del objeto

                                    }
                                    else
                                    {
                                        // Two-vertex plan line between the manholes' BLOCKS
                                        // coordinates. Its length, not the link's LENGTH, drives
                                        // the sampling.
                                        Polyline planPolyline = new Polyline();
                                        Point2d planVertex;
                                        int z = 0;
                                        planVertex = new Point2d(popLink.MH_FROM.X, popLink.MH_FROM.Y);
                                        planPolyline.AddVertexAt(z, planVertex, 0, 0, 0);

                                        z++;
                                        planVertex = new Point2d(popLink.MH_TO.X, popLink.MH_TO.Y);
                                        planPolyline.AddVertexAt(z, planVertex, 0, 0, 0);

                                        //Creando la polylínea con referencia en superficie
                                        Polyline groundPolyline = new Polyline();

                                        // Sampling starts one step along the line. The start point
                                        // is not sampled, because the first vertex takes the
                                        // link's ElevationFrom.
                                        double distancia = settings.SProfile_InterpolationDistance;
                                        double zValue = -9999;


                                        int ptz_pl2 = 0;
                                        Point2d ptPl2d2 = new Point2d(ptX_bkFrom, (popLink.ElevationFrom - factY) * settings.SProfile_Box + yT);
                                        groundPolyline.AddVertexAt(ptz_pl2, ptPl2d2, 0, 0, 0);

                                        //*****************************************************
                                        //Inicia la interpolación.
                                        while (distancia <= (planPolyline.Length))
                                        {
                                            //Ponemos los distritos puntos de cruce en elevación
                                            if (settings.SProfile_Cross)
                                            {
                                                foreach (Class_SCROSS popCross in popLink.Cross)
                                                {
                                                    // A crossing is placed the first time sampling
                                                    // reaches its distance. IsDrawCross keeps it from
                                                    // being placed again, and its vertex goes in before
                                                    // the sample, keeping X increasing.
                                                    if (distancia >= popCross.Distance && popCross.IsDrawCross == false)
                                                    {
                                                        pointTopo = new Double[3];
                                                        pointTopo[0] = popCross.X;
                                                        pointTopo[1] = popCross.Y;
                                                        pointTopo[2] = -9999;
                                                    
                                                        // The surface elevation at the crossing's plan point
                                                        // replaces the sheet value unless CalculateZ returns
                                                        // -9999.
                                                        zValue = topography.CalculateZ(delaunator, points, values, pointTopo);
                                                        if (zValue != -9999) popCross.Elevation = zValue;


                                                        ptz_pl2++;                                                    
                                                        ptPl2d2 = new Point2d(ptX_bkFrom + popCross.Distance, (popCross.Elevation - factY) * settings.SProfile_Box + yT);                                                    
                                                        groundPolyline.AddVertexAt(ptz_pl2, ptPl2d2, 0, 0, 0);

                                                        //Configurando el punto de referencia del cruzamiento
                                                        double z0 = popCross.Elevation - popCross.Depth;
                                                        Point3d ptCro = new Point3d(ptX_bkFrom_bkTable + popCross.Distance, (z0 - factY) * settings.SProfile_Box + yT, 0);

                                                        if (myBlockTable.Has(popCross.BlockName))
                                                        {
                                                            //Entramos al bloque tabla y obtenemos el registro
                                                            BlockTableRecord blockDefinition =
                                                                myTrans.GetObject(myBlockTable[popCross.BlockName], OpenMode.ForRead) as BlockTableRecord;
                                                            using (BlockReference acBlkRef = new BlockReference(ptCro, blockDefinition.ObjectId))
                                                            {
                                                                //Se ajusta la escala del bloque por la propiedad Diameter
                                                                acBlkRef.ScaleFactors = new Scale3d(popCross.Diameter, popCross.Diameter * settings.SProfile_Box, popCross.Diameter);

                                                                //guarda los datos del objecto
                                                                myBlockTableRecord.AppendEntity(acBlkRef);
                                                                myTrans.AddNewlyCreatedDBObject(acBlkRef, true);

                                                                myEntity = myTrans.GetObject(acBlkRef.ObjectId, OpenMode.ForWrite) as Entity;
                                                                ClassAutocad.SetXData(myTrans, myEntity, popCross.IdCross, myRegAppTable);//Actualiza el dato del xdata
                                                                ClassAutocad.SetLayerProperties(myEntity, popCross.BlockLayer, settings.GralSetPropLayer);//Actualiza la capa del objeto

                                                                updateMetricsDic_SP["SPCrossNum"] = updateMetricsDic_SP["SPCrossNum"] + 1;
                                                            }
                                                        }

                                                        //Bloque para pintar la profundidad de los cruces
                                                        Point3d ptCroBckInfo = new Point3d(ptX_bkFrom + popCross.Distance, (z0 + popCross.Diameter - factY) * settings.SProfile_Box + yT, 0);

                                                        if (myBlockTable.Has(settings.SProfile_Cross_BckInfo))
                                                        {
                                                            //atributos del bloque
                                                            string[] values_Atts_Bck = popCross.AttsBlockInfoCross.Trim().Split(';');

                                                            int posAtt = 0;
                                                            //Entramos al bloque tabla y obtenemos el registro
                                                            BlockTableRecord blockDefinition = myTrans.GetObject(myBlockTable[settings.SProfile_Cross_BckInfo], OpenMode.ForRead) as BlockTableRecord;
                                                            using (BlockReference acBlkRef = new BlockReference(ptCroBckInfo, blockDefinition.ObjectId))
                                                            {
                                                                int tTextAtts = 0;
                                                                //Se ajusta la escala del bloque
                                                                acBlkRef.ScaleFactors = new Scale3d(settings.SProfile_Cross_BckInfoScale);

                                                                //guarda los datos del objecto
                                                                myBlockTableRecord.AppendEntity(acBlkRef);
                                                                myTrans.AddNewlyCreatedDBObject(acBlkRef, true);

                                                                myEntity = myTrans.GetObject(acBlkRef.ObjectId, OpenMode.ForWrite) as Entity;
                                                                ClassAutocad.SetXData(myTrans, myEntity, popCross.IdCross, myRegAppTable);//Actualiza el dato del xdata
                                                                ClassAutocad.SetLayerProperties(myEntity, settings.SProfile_Cross_BckInfoLayer, settings.GralSetPropLayer);//Actualiza la capa del objeto

                                                                //**********
                                                                //recorriendo y acomodando el textstring de los atributos
                                                                foreach (ObjectId entityId in blockDefinition)
                                                                {
                                                                    DBObject objeto_Cross_BckInfo = entityId.GetObject(OpenMode.ForRead);
                                                                    AttributeDefinition attDef_Cross_BckInfo = objeto_Cross_BckInfo as AttributeDefinition;

                                                                    if (attDef_Cross_BckInfo != null && !attDef_Cross_BckInfo.Constant)
                                                                    {
                                                                        using (AttributeReference acAttRef = new AttributeReference())
                                                                        {
                                                                            if (posAtt < values_Atts_Bck.Length)
                                                                            {
                                                                                acAttRef.SetAttributeFromBlock(attDef_Cross_BckInfo, acBlkRef.BlockTransform);
                                                                                acAttRef.WidthFactor = settings.SProfile_Cross_BckInfoWFactor;
                                                                                acAttRef.TextString = values_Atts_Bck[posAtt];
                                                                                if (tTextAtts < acAttRef.TextString.Length) tTextAtts = acAttRef.TextString.Length;
                                                                                acBlkRef.AttributeCollection.AppendAttribute(acAttRef);
                                                                                myTrans.AddNewlyCreatedDBObject(acAttRef, true);
                                                                            }
                                                                            else
                                                                            {
                                                                                acAttRef.SetAttributeFromBlock(attDef_Cross_BckInfo, acBlkRef.BlockTransform);
                                                                                acAttRef.WidthFactor = settings.SProfile_Cross_BckInfoWFactor;
                                                                                acAttRef.TextString = "";//Poner el campo vacio
                                                                                if (tTextAtts < acAttRef.TextString.Length) tTextAtts = acAttRef.TextString.Length;
                                                                                acBlkRef.AttributeCollection.AppendAttribute(acAttRef);
                                                                                myTrans.AddNewlyCreatedDBObject(acAttRef, true);
                                                                            }
                                                                            posAtt++;
                                                                        }
                                                                    }
                                                                }

                                                                //recorriendo las propiedades dinámicas
                                                                DynamicBlockReferencePropertyCollection pc = acBlkRef.DynamicBlockReferencePropertyCollection;
                                                                foreach (DynamicBlockReferenceProperty prop in pc)
                                                                {
                                                                    if (prop.PropertyName == "HorizontalLine")
                                                                    {
                                                                        prop.Value = (settings.SProfile_Cross_BckInfoWFactor - 0.05) * (tTextAtts - 1) * settings.SProfile_Cross_BckInfoScale;
                                                                    }
                                                                    else if (prop.PropertyName == "SlopingLine")
                                                                    {
                                                                        prop.Value = 10.0;
                                                                    }
                                                                    else if (prop.PropertyName == "AngleSlopingLine")
                                                                    {
                                                                        prop.Value = 90.0;
                                                                    }
                                                                }
                                                            }
                                                        }//fin del if de bloque de Cross_BckInfo
                                                         // Marks this crossing as drawn for the rest of the
                                                         // sampling of this link.
                                                         popCross.IsDrawCross = true;
                                                    }
                                                }
                                                
                                            }

                                            // The sample point is taken along the plan line in
                                            // plan coordinates.
                                            Point3d ptEnd = planPolyline.GetPointAtDist(distancia);
                                            pointTopo = new Double[3];
                                            pointTopo[0] = ptEnd.X;
                                            pointTopo[1] = ptEnd.Y;
                                            pointTopo[2] = -9999;
  //******************************************************************************************************
                                            zValue = topography.CalculateZ(delaunator, points, values, pointTopo);
  //******************************************************************************************************

                                            if (zValue != -9999)
                                            {
                                                ptz_pl2++;
                                                // A sample outside the surface, reported as -9999,
                                                // adds no vertex.
                                                ptPl2d2 = new Point2d(ptX_bkFrom + distancia, (zValue - factY) * settings.SProfile_Box + yT);
                                                groundPolyline.AddVertexAt(ptz_pl2, ptPl2d2, 0, 0, 0);
                                            }

                                            // Writes distance, plan X, plan Y and elevation of
                                            // each sample to the debug output.
                                            System.Diagnostics.Debug.WriteLine(distancia.ToString() + ";" + ptEnd.X.ToString() + ";" + ptEnd.Y.ToString() + ";" + zValue.ToString());

                                            // A remainder shorter than one step is taken as a
                                            // shorter step, so the last sample lands on the end.
                                            // Length 25 with step 10 samples at 10, 15 and 25;
                                            // length 30 samples at 10, 20 and 30.
                                            double sobra = planPolyline.Length - (distancia + settings.SProfile_InterpolationDistance);
                                            if (sobra > 0 && sobra < settings.SProfile_InterpolationDistance)
                                                distancia = distancia + sobra;
                                            else
                                                distancia = distancia + settings.SProfile_InterpolationDistance;
                                        }

                                        //Se remueve el último punto si es la muestra del final, para que quede respetado el final del polyline de punto a punto.
                                        if (ptz_pl2 > 0 && groundPolyline.GetPoint2dAt(ptz_pl2).X == ptX_bkFrom + planPolyline.Length)
                                            groundPolyline.RemoveVertexAt(ptz_pl2);
                                        else
                                            ptz_pl2++;

                                        //Se actualiza a la posición final en el MH dwg
                                        groundPolyline.AddVertexAt(ptz_pl2, new Point2d(ptBlockTo.X, (popLink.ElevationTo - factY) * settings.SProfile_Box + yT), 0, 0, 0);




             
                                        // Just before this, a final sample lying exactly at the
                                        // plan length is removed, and the link's ElevationTo is
                                        // appended at the TO station, so the ground line ends at
                                        // the manhole's sheet elevation.
                                        groundPolyline.SetDatabaseDefaults();
                                        myBlockTableRecord.AppendEntity(groundPolyline);
                                        myTrans.AddNewlyCreatedDBObject(groundPolyline, true);

                                        myEntity = myTrans.GetObject(groundPolyline.ObjectId, OpenMode.ForWrite) as Entity;
                                        ClassAutocad.SetXData(myTrans, myEntity, popLink.ID, myRegAppTable);//Actualiza el dato del xdata
                                        ClassAutocad.SetLayerProperties(myEntity, popLink.LayerTopo, settings.GralSetPropLayer);//Actualiza la capa del objeto
                                    }
                                }//fin del foreach de popLink






                                // After a profile's links, its last TO manhole gets its blocks
                                // from the points saved on the final link. The Height rule matches
                                // the one used for FROM manholes.
                                if (myBlockTable.Has(dataProfileMH.BlockProfile_Name))
                                {
                                    //Entramos al bloque tabla y obtenemos el registro
                                    BlockTableRecord blockDefinition = myTrans.GetObject(myBlockTable[dataProfileMH.BlockProfile_Name], OpenMode.ForRead) as BlockTableRecord;
                                    using (BlockReference acBlkRef = new BlockReference(ptBlockTo, blockDefinition.ObjectId))
                                    {
                                        //Se ajusta la rotación del bloque con cero radianes
                                        acBlkRef.Rotation = 0;
                                        //Se ajusta la escala del bloque por la propiedad Diameter
                                        acBlkRef.ScaleFactors = new Scale3d(dataProfileMH.DiameterMH);

                                        //guarda los datos del objecto
                                        myBlockTableRecord.AppendEntity(acBlkRef);
                                        myTrans.AddNewlyCreatedDBObject(acBlkRef, true);

                                        myEntity = myTrans.GetObject(acBlkRef.ObjectId, OpenMode.ForWrite) as Entity;
                                        ClassAutocad.SetXData(myTrans, myEntity, dataProfileMH.ID, myRegAppTable);//Actualiza el dato del xdata
                                        ClassAutocad.SetLayerProperties(myEntity, dataProfileMH.BlockProfile_Layer, settings.GralSetPropLayer);//Actualiza la capa del objeto

                                        updateMetricsDic_SP["SPBlockNum"] = updateMetricsDic_SP["SPBlockNum"] + 1;

                                        //recorriendo las propiedades dinámicas
                                        blocksOnTop.Add(acBlkRef.ObjectId);

                                        DynamicBlockReferencePropertyCollection pc = acBlkRef.DynamicBlockReferencePropertyCollection;
                                        foreach (DynamicBlockReferenceProperty prop in pc)
                                        {
                                            if (prop.PropertyName == "Height")
                                            {
                                                if (dataProfileMH.RIM_Elevation - dataProfileMH.INVERT_Elevation > 0)
                                                {
                                                    prop.Value = (dataProfileMH.RIM_Elevation - dataProfileMH.INVERT_Elevation) * settings.SProfile_Box;
                                                }
                                                else
                                                {
                                                    autoEditor.WriteMessage("\nLa profundidad del MH " + dataProfileMH.BlockProfile_Name + " es negativa");
                                                }
                                                break;
                                            }
                                            else
                                            {
                                                autoEditor.WriteMessage("\nEl bloque del MH " + dataProfileMH.BlockProfile_Name + " debe ser dinámico y contar con la propiedad Height");
                                            }
                                        }
                                    }
                                }//fin del if Block Table


                                //**************Dibujando Bloque del ID del MH
                                if (myBlockTable.Has(settings.SProfileBlockID_Name))
                                {
                                    //Entramos al bloque tabla y obtenemos el registro
                                    BlockTableRecord blockDefinition = myTrans.GetObject(myBlockTable[settings.SProfileBlockID_Name], OpenMode.ForRead) as BlockTableRecord;
                                    // The closing ID block goes at the last column edge and is the
                                    // only ID block raised to the top.
                                    using (BlockReference acBlkRef = new BlockReference(ptBlockToID, blockDefinition.ObjectId))
                                    {
                                        //Se ajusta la escala del bloque
                                        acBlkRef.ScaleFactors = new Scale3d(settings.SProfileBlockID_Scale);

                                        //guarda los datos del objecto
                                        myBlockTableRecord.AppendEntity(acBlkRef);
                                        myTrans.AddNewlyCreatedDBObject(acBlkRef, true);

                                        blocksOnTop.Add(acBlkRef.ObjectId);
                                        //**********
                                        //recorriendo los atributos
                                        foreach (ObjectId entityId in blockDefinition)
                                        {
                                            DBObject objeto = entityId.GetObject(OpenMode.ForRead);
                                            AttributeDefinition attDef = objeto as AttributeDefinition;

                                            if (attDef != null && !attDef.Constant)
                                            {
                                                using (AttributeReference acAttRef = new AttributeReference())
                                                {
                                                    acAttRef.SetAttributeFromBlock(attDef, acBlkRef.BlockTransform);
                                                    acAttRef.WidthFactor = settings.SProfileBlockID_WidthFactor;
                                                    acAttRef.TextString = dataProfileMH.ID;
                                                    acBlkRef.AttributeCollection.AppendAttribute(acAttRef);
                                                    myTrans.AddNewlyCreatedDBObject(acAttRef, true);
                                                    break;
                                                }
                                            }
                                        }
                                        myEntity = myTrans.GetObject(acBlkRef.ObjectId, OpenMode.ForWrite) as Entity;
                                        // lastManholeID and dataProfileMH.ID hold the same last TO
                                        // manhole ID.
                                        ClassAutocad.SetXData(myTrans, myEntity, lastManholeID, myRegAppTable);//Actualiza el dato del xdata
                                        ClassAutocad.SetLayerProperties(myEntity, settings.SProfileBlockID_Layer, settings.GralSetPropLayer);//Actualiza la capa del objeto
                                    }
                                }//fin del if de bloque de ID

                                //**************Dibujando Bloque INFO

                                if (myBlockTable.Has(settings.SProfileBlockInfo_Name))
                                {
                                    int attNum = 0;
                                    //Entramos al bloque tabla y obtenemos el registro
                                    BlockTableRecord blockDefinition = myTrans.GetObject(myBlockTable[settings.SProfileBlockInfo_Name], OpenMode.ForRead) as BlockTableRecord;
                                    // The closing info block fills its attributes from the last
                                    // manhole's INFOP values with the same blank padding rule.
                                    using (BlockReference acBlkRef = new BlockReference(ptBlockToInfo, blockDefinition.ObjectId))
                                    {
                                        //Se ajusta la escala del bloque
                                        acBlkRef.ScaleFactors = new Scale3d(settings.SProfileBlockInfo_Scale);

                                        //guarda los datos del objecto
                                        myBlockTableRecord.AppendEntity(acBlkRef);
                                        myTrans.AddNewlyCreatedDBObject(acBlkRef, true);
                                        //**********
                                        //recorriendo las propiedades dinámicas de los atributos
                                        foreach (ObjectId entityId in blockDefinition)
                                        {
                                            DBObject objeto = entityId.GetObject(OpenMode.ForRead);
                                            AttributeDefinition attDef = objeto as AttributeDefinition;

                                            if (attDef != null && !attDef.Constant)
                                            {
                                                using (AttributeReference acAttRef = new AttributeReference())
                                                {

                                                    if (attNum < dataProfileMH.BlockProfileInfo_Att.Length)
                                                    {
                                                        acAttRef.SetAttributeFromBlock(attDef, acBlkRef.BlockTransform);
                                                        acAttRef.TextString = dataProfileMH.BlockProfileInfo_Att[attNum].ToString();
                                                    }
                                                    else
                                                    {
                                                        acAttRef.SetAttributeFromBlock(attDef, acBlkRef.BlockTransform);
                                                        acAttRef.TextString = "";//Poner el campo vacio
                                                    }

                                                    acAttRef.WidthFactor = settings.SProfileBlockInfo_WidthFactor;
                                                    acBlkRef.AttributeCollection.AppendAttribute(acAttRef);
                                                    myTrans.AddNewlyCreatedDBObject(acAttRef, true);
                                                    attNum++;
                                                }
                                            }
                                        }
                                        myEntity = myTrans.GetObject(acBlkRef.ObjectId, OpenMode.ForWrite) as Entity;
                                        ClassAutocad.SetXData(myTrans, myEntity, dataProfileMH.ID, myRegAppTable);//Actualiza el dato del xdata
                                        ClassAutocad.SetLayerProperties(myEntity, settings.SProfileBlockInfo_Layer, settings.GralSetPropLayer);//Actualiza la capa del objeto
                                    }
                                }//fin del if de bloque de Info_Att


                                //**************Dibujando Bloque del eje de referencia
                                if (myBlockTable.Has(settings.SProfileAxis_BlockName))
                                {
                                    //Entramos al bloque tabla y obtenemos el registro
                                    BlockTableRecord blockDefinition = myTrans.GetObject(myBlockTable[settings.SProfileAxis_BlockName], OpenMode.ForRead) as BlockTableRecord;
                                    // The closing leader reuses lastLeaderWidth, because xA and xB
                                    // still hold the positions after the last link.
                                    using (BlockReference acBlkRef = new BlockReference(ptBlockToCoordenates, blockDefinition.ObjectId))
                                    {
                                        //Se ajusta la escala del bloque
                                        acBlkRef.ScaleFactors = new Scale3d(1.0);

                                        //guarda los datos del objecto
                                        myBlockTableRecord.AppendEntity(acBlkRef);
                                        myTrans.AddNewlyCreatedDBObject(acBlkRef, true);

                                        myEntity = myTrans.GetObject(acBlkRef.ObjectId, OpenMode.ForWrite) as Entity;
                                        ClassAutocad.SetXData(myTrans, myEntity, lastManholeID, myRegAppTable);//Actualiza el dato del xdata
                                        ClassAutocad.SetLayerProperties(myEntity, settings.SProfileAxis_Layer, settings.GralSetPropLayer);//Actualiza la capa del objeto

                                        // Same staggering rule as for FROM manholes, continuing
                                        // from the profile's current leader height.
                                        double roomBelowInvert = (dataProfileMH.INVERT_Elevation - factY) * settings.SProfile_Box - prevPosition;
                                        if (!(roomBelowInvert > 0) || xB == xA)
                                        {
                                            prevPosition = 1e-7;
                                        }
                                        else
                                        {
                                            prevPosition += settings.SProfile_Box / 3;
                                        }

                                        double offSetExtra = 1.0;
                                        //Se incorpora la propiedad dinámica para las dimensiones del eje de referencia
                                        DynamicBlockReferencePropertyCollection pc = acBlkRef.DynamicBlockReferencePropertyCollection;

                                        foreach (DynamicBlockReferenceProperty dynProp in pc)
                                        {
                                            if (dynProp.PropertyName == "XHorizontal")
                                            {
                                                dynProp.Value = lastLeaderWidth;
                                            }
                                            else if (dynProp.PropertyName == "HLowerLine")
                                            {
                                                dynProp.Value = prevPosition;
                                            }
                                            else if (dynProp.PropertyName == "HTopLine")
                                            {
                                                dynProp.Value = ((dataProfileMH.INVERT_Elevation - factY) * settings.SProfile_Box) - offSetExtra;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    double roomBelowInvert = (dataProfileMH.INVERT_Elevation - factY) * settings.SProfile_Box - prevPosition;
                                    if (!(roomBelowInvert > 0) || xB == xA)
                                    {
                                        prevPosition = 1e-7;
                                    }
                                    else
                                    {
                                        prevPosition += settings.SProfile_Box / 3;
                                    }

                                    //**************Se dibujan dos lineas a las dimensiones
                                    Polyline myPolyline = new Polyline();
                                    //Empieza en el origen
                                    Point2d ptPl2d = new Point2d(xB, yT);
                                    myPolyline.AddVertexAt(0, ptPl2d, 0, 0, 0);

                                    ptPl2d = new Point2d(xB, yT + prevPosition);
                                    myPolyline.AddVertexAt(1, ptPl2d, 0, 0, 0);

                                    // Without an axis block, the leader goes back by
                                    // lastLeaderWidth to reach the last station.
                                    ptPl2d = new Point2d(xB - lastLeaderWidth, yT + prevPosition);
                                    myPolyline.AddVertexAt(2, ptPl2d, 0, 0, 0);

                                    //termina en el bloque del eje de referencia
                                    ptPl2d = new Point2d(xB - lastLeaderWidth, yT + ((dataProfileMH.INVERT_Elevation - factY) * settings.SProfile_Box));
                                    myPolyline.AddVertexAt(3, ptPl2d, 0, 0, 0);

                                    myPolyline.SetDatabaseDefaults();
                                    myBlockTableRecord.AppendEntity(myPolyline);
                                    myTrans.AddNewlyCreatedDBObject(myPolyline, true);

                                    myEntity = myTrans.GetObject(myPolyline.ObjectId, OpenMode.ForWrite) as Entity;
                                    ClassAutocad.SetXData(myTrans, myEntity, dataProfileMH.ID, myRegAppTable);//Actualiza el dato del xdata
                                    ClassAutocad.SetLayerProperties(myEntity, settings.SProfileAxis_Layer, settings.GralSetPropLayer);//Actualiza la capa del objeto
                                }


                                // The extra column after the profile holds the end pad, and xA and
                                // xB both move past it so the next profile starts aligned.
                                acTable.Columns[(countLink + 1)].Width = popPlane.ListLengthTable[countLink];
                                xA += popPlane.ListLengthTable[countLink];

//************************************************************************************************************************************************

                                countLink++;
                                xB += popPlane.ListLengthTable[countLink - 1];

                            }

                            //Ancho de la última columna y se agrega la tabla al dibujo
                            countLink = popPlane.ListLengthTable.Count - 1;
                            // Sets the width of the final pad column once more through the last
                            // list index, then adds the table to model space.
                            acTable.Columns[countLink + 1].Width = popPlane.ListLengthTable[countLink];

                            myBlockTableRecord.AppendEntity(acTable);
                            myTrans.AddNewlyCreatedDBObject(acTable, true);

                            myEntity = myTrans.GetObject(acTable.ObjectId, OpenMode.ForWrite) as Entity;
                            ClassAutocad.SetXData(myTrans, myEntity, "Tabla perfil TOOLCAZ", myRegAppTable);//Actualiza el dato del xdata
                            ClassAutocad.SetLayerProperties(myEntity, settings.SProfileTable_Layer, settings.GralSetPropLayer);//Actualiza la capa del objeto

                            // Raises the collected blocks above the plane's grid and lines. The
                            // next plane then starts five boxes right of this plane's end: with
                            // Box 10 and xFinal 660, at insertion X + 710.
                            dOrder.MoveToTop(blocksOnTop);

                            //El siguiente plano se dibuja a la derecha del actual
                            inPutPoint = new Point3d(inPutPoint.X + 5 * settings.SProfile_Box + xFinal, inPutPoint.Y, 0);

                            pm.MeterProgress();
                            System.Windows.Forms.Application.DoEvents();
                            System.Threading.Thread.Sleep(delayTime);
                        }//FIN FOREACH PLANOS//****************************************************************************

                        // The only commit: every plane appears in the drawing together, or none
                        // does.
                        myTrans.Commit();
                    }
                }//Fin lock document

                // Counted once per completed run, whatever the number of links sampled.
                if (settings.SProfile_InterpolationDraw)
                    updateMetricsDic_SP["SPInterpolationNum"] = updateMetricsDic_SP["SPInterpolationNum"] + 1;


            }
            catch (System.Exception ex)
            {
                // The codes come from the throws above. Codes "2" and "3" save the report before
                // pointing the user to it.
                switch (ex.Message)
                {
                    case "1":
                        System.Windows.Forms.MessageBox.Show("Error al leer el archivo de Excel", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    case "2":
                        // SaveReport writes the recorded errors, and FilePathReport tells the user
                        // where the file is.
                        myOLEDB.SaveReport();
                        System.Windows.Forms.MessageBox.Show("Error al dibujar el archivo de Excel, verifique el archivo reporte de la ruta: \n" + myOLEDB.FilePathReport, "Advertencia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        autoEditor.WriteMessage("\nArchivo reporte: {0}", myOLEDB.FilePathReport);
                        break;
                    case "3":
                        myOLEDB.SaveReport();
                        System.Windows.Forms.MessageBox.Show("Error en la estructura del archivo de Excel, verifique el archivo reporte de la ruta: \n" + myOLEDB.FilePathReport, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        autoEditor.WriteMessage("\nArchivo reporte: {0}", myOLEDB.FilePathReport);
                        break;
                    case "4":
                        System.Windows.Forms.MessageBox.Show("*****Cancelado por el usuario*****", "Advertencia", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        autoEditor.WriteMessage("\n*****Cancelado por el usuario*****");
                        break;
                    // Silent: a missing plane was already reported, or the user cancelled the
                    // point prompt.
                    case "7":
                        break;
                    default:
                        // Uncoded exceptions, such as a parse or overflow failure or a grid format
                        // message, show only their text, and no report is saved.
                        System.Windows.Forms.MessageBox.Show(ex.Message);
                        break;
                }
            }
            finally
            {
                // Runs on success and on failure, so metrics reflect whatever was counted before
                // an exception.
                ClassLicenseToolcaz.ToolcazUpdateMetrics_WIN(updateMetricsDic_SP);

                pm.Stop();
                pm.Dispose();
                // The connection is closed before the copy is deleted.
                myOLEDB.CloseConnection();

                // Removes the copy made at the start. The workbook the user picked is only read
                // through that copy.
                Utilities.DeleteCopyFile(filePath);

                //Liberando filtrado de mesajes entre programas
                System.Windows.Forms.Application.RemoveMessageFilter(myMessageFilter);

                // Printed on every exit from the try block, including after a cancel or an error.
                autoEditor.WriteMessage("\nReporte: {0}", "Proceso terminado!!!");
            }
        }
    }
}
