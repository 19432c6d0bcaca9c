/*
 * Reads a workbook of water-pipe data through OLE DB and draws longitudinal profiles from it in
 * the active AutoCAD drawing. WaterProfile works on a copy of the chosen file and checks its
 * sheets in a fixed order: table settings, node blocks, links, optional topography, vertices and
 * optional crossings. Problems are collected in oleDB and turned into a saved report at a few
 * fixed checkpoints. For each requested plane number it then builds a Class_WPPlane of profiles
 * and links, holding plan lengths and table column widths, before anything is drawn. After the
 * user picks a base point, each plane's grid, data table, pipe lines, terrain, gradient and blocks
 * are drawn in one transaction, with planes placed left to right. Errors travel as exceptions
 * whose message is a short code read by the catch block, and the finally block always sends
 * metrics and releases the copy, the connection and the message filter.
 */
using System;
using System.Data;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using ACAP = Autodesk.AutoCAD.ApplicationServices.Application;
using Caldaria.Toolcaz.UTILS;
using Caldaria.Toolcaz.CAD;
using DelaunatorSharp;
using Utilities = Caldaria.Toolcaz.UTILS.ClassUtility.Utilities;
using MyMessageFilter = Caldaria.Toolcaz.UTILS.ClassUtility.MyMessageFilter;

namespace Caldaria.Toolcaz.WATER
{
    public partial class ClassWater
    {
        /// <summary>
        /// Runs the whole command synchronously on the calling thread. settings supplies the number
        /// of table rows and every drawing option, and it is also written to: SetProfileTable
        /// receives the table layout read from the workbook, and WProfileTable_WidthTitle is
        /// overwritten for each plane. Nothing is returned; the outcome is shown to the user
        /// through message boxes and editor messages.
        /// </summary>
        public void WaterProfile(ClassSettingsWater settings)
        {
            string filePath = Utilities.GetPathFile("Archivo Excel para dibujar ACUEDUCTO en planta");
            // Returning here, or after a failed copy, happens before the try block, so the finally
            // cleanup does not run; at this point nothing has been opened or registered that would
            // need releasing.
            if (filePath == null) return;
            // All reading goes through a copy of the selected workbook. The finally block deletes
            // that copy, so the OLE DB connection is opened only on the copy.
            string copyFilePath = Utilities.CreateCopyFile(filePath);
            if (copyFilePath == null) return;
            // The connection object also gathers errors. Validation calls on it raise IsError and
            // record details, and the method checks IsError only at chosen points, so several
            // sheets can contribute errors to a single report.
            ClassOLEDB oleDB = new ClassOLEDB(copyFilePath, ClassOLEDB.ModeFile.fileRead);
            // Milliseconds slept after each progress step, together with DoEvents, so the progress
            // meter has time to repaint between stages.
            int mseg = 5;
            var doc = ACAP.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;
            // Shows a loading message while the connection is prepared. Once validation starts, a
            // new meter with a step limit replaces it.
            ProgressMeter progressMeter = new ProgressMeter();
            progressMeter.Start("Cargando archivo de Excel:");
            // Registering the filter with WinForms lets key presses handled during DoEvents set
            // mf.bCanceled. The drawing loop polls that flag once per plane. The filter is removed
            // again in the finally block.
            var mf = new MyMessageFilter();
            System.Windows.Forms.Application.AddMessageFilter(mf);
            string query;
            string sheetName;
            // Stays null unless interpolation is enabled and the TOPOGRAPHY sheet passes its
            // column check.
            DataRowCollection topographyRows = null;
            Dictionary<string, string> dcColumnTypes;
            // The set of WPROFILE columns the run needs. It is built once during validation and
            // enumerated again for every profile query, so the selected columns match what was
            // validated.
            Dictionary<string, bool> dcProfileColumns = new Dictionary<string, bool>();
            // Counters sent by the finally block whether the run succeeds, fails or is cancelled,
            // so partly drawn runs still report the blocks, crossings and polylines counted before
            // the stop.
            Dictionary<string, double> dcMetrics = new Dictionary<string, double>
            {
                { "WPBlockNum", 0 },
                { "WPCrossNum", 0 },
                { "WPInterpolationNum", 0 },
                { "WPPolylineLength", 0 },
                { "WPPolylineNum", 0 }
            };
            try
            {
                // Code "1" makes the catch block show the generic message that the workbook could
                // not be read.
                if (oleDB.IsError)
                    throw new System.Exception("1");
                bool isExistValue = true;
                // Receives the ALL_COLUMNS flag returned by each ValidateColumns call. Each
                // sheet's query runs only when this flag comes back true.
                bool allColumns = false;
                Dictionary<string, bool> dcTable = new Dictionary<string, bool>();
                progressMeter = new ProgressMeter();
                // Six steps, one after each sheet stage: settings, blocks, links, topography,
                // vertices and crossings. The topography and crossing steps are counted even when
                // those options are off.
                progressMeter.SetLimit(6);
                progressMeter.Start("Validando Excel:");
                DataRowCollection settingsProfileTable = null;
                // Sized NumRows + 1 so that entry i matches both the workbook column ROW_i and
                // table row i. Entry 0 is never filled and every loop starts at 1. Later steps
                // read Fields on each entry from 1 to NumRows, so they depend on this sheet being
                // present and filling every entry.
                ClassSettingsWProfileTable[] profileTable = new ClassSettingsWProfileTable[settings.WProfileTable_NumRows + 1];
                sheetName = "WPROFILE_SETTINGS";
                isExistValue = oleDB.ValidateExistSheet(sheetName);
                if (isExistValue)
                {
                    // Every key except ALL_COLUMNS is a required column marked false. The method
                    // reads ALL_COLUMNS from the dictionary ValidateColumns returns and reads the
                    // sheet only when that flag is still true.
                    dcTable = new Dictionary<string, bool>
                    {
                        { "ROW_PROPERTY", false   },
                        { "ALL_COLUMNS", true }
                    };
                    // Adds the required column names ROW_1 through ROW_N and creates the matching
                    // settings objects. For example, with NumRows 3 the sheet must have ROW_1,
                    // ROW_2 and ROW_3.
                    for (int i = 1; i < settings.WProfileTable_NumRows + 1; i++)
                    {
                        dcTable.Add($"ROW_{i}", false);
                        profileTable[i] = new ClassSettingsWProfileTable();
                    }
                    dcTable = oleDB.ValidateColumns(sheetName, dcTable);
                    dcTable.TryGetValue("ALL_COLUMNS", out allColumns);
                    if (allColumns)
                    {
                        // The query reads the property name plus one column per table row. Rows
                        // with an empty ROW_PROPERTY are filtered out in SQL, so blank lines in
                        // the sheet are ignored.
                        query = @"SELECT 
                                HCAZ_TABLE.ROW_PROPERTY ";
                        for (int i = 1; i < settings.WProfileTable_NumRows + 1; i++)
                        {
                            query = query + $", HCAZ_TABLE.ROW_{i}";
                        }
                        query += $@" FROM [WPROFILE_SETTINGS$] HCAZ_TABLE 
                                             WHERE HCAZ_TABLE.ROW_PROPERTY IS NOT NULL AND HCAZ_TABLE.ROW_PROPERTY <> '';";
                        oleDB.CreateDataSet(query);
                        settingsProfileTable = oleDB.MyDataSet.Tables[0].Rows;
                        // The sheet is transposed. Each Excel row names one property, and the
                        // value for table row i sits in column ROW_i. For example, a row with
                        // ROW_PROPERTY "TITLE" and ROW_2 "Cota terreno" sets
                        // profileTable[2].Title. Every property row is applied to every table row.
                        foreach (DataRow row in settingsProfileTable)
                        {
                            for (int i = 1; i < settings.WProfileTable_NumRows + 1; i++)
                            {
                                // Row stores the column name used to read this entry's value out
                                // of each property row. It is reassigned with the same value on
                                // every pass.
                                profileTable[i].Row = $"ROW_{i}";
                                // The property name is compared after trimming and upper-casing,
                                // so "title " matches TITLE. Names not listed in the switch are
                                // skipped without error.
                                switch (row["ROW_PROPERTY"].ToString().Trim().ToUpper())
                                {
                                    case "TITLE":
                                        profileTable[i].Title = row[profileTable[i].Row].ToString().Trim();
                                        break;
                                    case "ORIENTATION":
                                        profileTable[i].Orientation = row[profileTable[i].Row].ToString().Trim();
                                        break;
                                    case "FIELDS":
                                        // Split on semicolons. "ELEV_FROM;ELEV_TO" gives two field
                                        // names. A HORIZONTAL row uses only the first name, and a
                                        // VERTICAL row needs exactly two.
                                        profileTable[i].Fields = row[profileTable[i].Row].ToString().Trim().Split(';');
                                        break;
                                    case "FORMAT":
                                        profileTable[i].Format = row[profileTable[i].Row].ToString().Trim();
                                        break;
                                    case "ROW_HEIGHT":
                                        profileTable[i].Row_height = Convert.ToDouble(row[profileTable[i].Row].ToString().Trim());
                                        break;
                                    case "WIDTH_FACTOR":
                                        profileTable[i].Widt_factor = Convert.ToDouble(row[profileTable[i].Row].ToString().Trim());
                                        break;
                                }
                            }
                        }
                        // Publishes the table layout. When link rows are read, the values to keep
                        // are chosen through settings.SetProfileTable, while the drawing code
                        // reads the local profileTable.
                        settings.SetProfileTable = profileTable;
                    }
                }
                // Advances the meter, lets WinForms process pending messages so the meter
                // repaints, then pauses briefly. The same three steps follow every stage.
                progressMeter.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(mseg);
                DataRowCollection sheetRows = null;
                // BLOCKS holds the network nodes: ID, plan coordinates and ground elevation. Links
                // are later joined to it twice, by ID_FROM and by ID_TO, to get their end
                // coordinates.
                sheetName = "BLOCKS";
                isExistValue = oleDB.ValidateExistSheet(sheetName);
                if (isExistValue)
                {
                    dcTable = new Dictionary<string, bool>
                    {
                        { "ID", false },
                        { "X_COORD",  false },
                        { "Y_COORD", false },
                        { "ELEVATION", false },
                        { "ALL_COLUMNS", true }
                    };
                    dcTable = oleDB.ValidateColumns(sheetName, dcTable);
                    dcTable.TryGetValue("ALL_COLUMNS", out allColumns);
                    if (allColumns)
                    {
                        query = $@"SELECT
                                        BCK.ID, 
                                        BCK.X_COORD, 
                                        BCK.Y_COORD,
                                        BCK.ELEVATION 
                                     FROM [{sheetName}$] BCK
                                        WHERE BCK.ID IS NOT NULL AND BCK.ID <> '';";

                        // Every query result is taken from MyDataSet.Tables[0] right after
                        // CreateDataSet. The same pattern is used for every query in this method.
                        oleDB.CreateDataSet(query);
                        sheetRows = oleDB.MyDataSet.Tables[0].Rows;
                        dcColumnTypes = new Dictionary<string, string>
                        {
                            { "ID", "string" },
                            { "X_COORD",  "double" },
                            { "Y_COORD", "double" },
                            { "ELEVATION", "double" }
                        };
                        // The method does not check IsError here. Type errors found in BLOCKS
                        // reach the user through the single IsError check after the last sheet.
                        oleDB.ValidateDataSet(sheetName, sheetRows, dcColumnTypes);
                    }
                }
                progressMeter.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(mseg);
                DataRowCollection plansTable = null;
                sheetName = "WPROFILE";
                isExistValue = oleDB.ValidateExistSheet(sheetName);
                // WPROFILE is read only if no earlier stage has set IsError.
                if ((isExistValue) && (!oleDB.IsError))
                {
                    dcProfileColumns = new Dictionary<string, bool>
                    {
                        { "ALL_COLUMNS", true }
                    };
                    // The required column set starts with every field named in any table row. The
                    // ContainsKey guard is needed because Dictionary.Add throws on a duplicate
                    // key. If two rows both list ELEV_FROM, it is added once.
                    for (int i = 1; i < settings.WProfileTable_NumRows + 1; i++)
                        for (int j = 0; j < profileTable[i].Fields.Length; j++)
                            if (!dcProfileColumns.ContainsKey(profileTable[i].Fields[j]))
                            {
                                dcProfileColumns.Add(profileTable[i].Fields[j], false);
                            }
                    // Columns the drawing code reads from every link row, whether or not a table
                    // row shows them. Each is added only if a table row has not already added it.
                    if (!dcProfileColumns.ContainsKey("ID")) dcProfileColumns.Add("ID", false);
                    if (!dcProfileColumns.ContainsKey("ID_FROM")) dcProfileColumns.Add("ID_FROM", false);
                    if (!dcProfileColumns.ContainsKey("ID_TO")) dcProfileColumns.Add("ID_TO", false);
                    if (!dcProfileColumns.ContainsKey("PLANE")) dcProfileColumns.Add("PLANE", false);
                    if (!dcProfileColumns.ContainsKey("PROFILE")) dcProfileColumns.Add("PROFILE", false);
                    if (!dcProfileColumns.ContainsKey("LAYER_TOPO")) dcProfileColumns.Add("LAYER_TOPO", false);
                    if (!dcProfileColumns.ContainsKey("LAYER_PROFILE")) dcProfileColumns.Add("LAYER_PROFILE", false);
                    if (!dcProfileColumns.ContainsKey("ELEV_FROM")) dcProfileColumns.Add("ELEV_FROM", false);
                    if (!dcProfileColumns.ContainsKey("ELEV_TO")) dcProfileColumns.Add("ELEV_TO", false);
                    if (!dcProfileColumns.ContainsKey("DEPTH_FROM")) dcProfileColumns.Add("DEPTH_FROM", false);
                    if (!dcProfileColumns.ContainsKey("DEPTH_TO")) dcProfileColumns.Add("DEPTH_TO", false);
                    if (!dcProfileColumns.ContainsKey("INVERT_FROM")) dcProfileColumns.Add("INVERT_FROM", false);
                    if (!dcProfileColumns.ContainsKey("INVERT_TO")) dcProfileColumns.Add("INVERT_TO", false);
                    if (!dcProfileColumns.ContainsKey("GRADIENT_FROM")) dcProfileColumns.Add("GRADIENT_FROM", false);
                    if (!dcProfileColumns.ContainsKey("GRADIENT_TO")) dcProfileColumns.Add("GRADIENT_TO", false);
                    if (!dcProfileColumns.ContainsKey("DIAMETER_MM")) dcProfileColumns.Add("DIAMETER_MM", false);
                    if (!dcProfileColumns.ContainsKey("ATT_BCK_FROM")) dcProfileColumns.Add("ATT_BCK_FROM", false);
                    if (!dcProfileColumns.ContainsKey("ATT_BCK_TO")) dcProfileColumns.Add("ATT_BCK_TO", false);
                    dcProfileColumns = oleDB.ValidateColumns(sheetName, dcProfileColumns);
                    dcProfileColumns.TryGetValue("ALL_COLUMNS", out allColumns);
                    if (allColumns)
                    {
                        // ID comes first, then every other required column is aliased to its own
                        // name. ALL_COLUMNS is only a flag, so it is skipped. For example, with
                        // keys ID, ELEV_FROM and PLANE the select list becomes ID, ELEV_FROM,
                        // PLANE.
                        query = @"SELECT WPROFILE.ID AS ID ";
                        foreach (KeyValuePair<string, bool> column in dcProfileColumns)
                        {
                            if (column.Key != "ID" && column.Key != "ALL_COLUMNS") query = query + $", WPROFILE.{column.Key} AS {column.Key}";
                        }
                        query += $" FROM [{sheetName}$] WPROFILE WHERE WPROFILE.ID IS NOT NULL AND WPROFILE.ID <> '';";
                        oleDB.CreateDataSet(query);
                        plansTable = oleDB.MyDataSet.Tables[0].Rows;
                        // Maps each fixed column to the type ValidateDataSet should check. Field
                        // names that came only from table rows match no case here and are typed in
                        // the next loop.
                        dcColumnTypes = new Dictionary<string, string>();
                        foreach (KeyValuePair<string, bool> column in dcProfileColumns)
                        {
                            switch (column.Key)
                            {
                                case "ID":
                                    dcColumnTypes.Add("ID", "string");
                                    break;
                                case "ID_FROM":
                                    dcColumnTypes.Add("ID_FROM", "string");
                                    break;
                                case "ID_TO":
                                    dcColumnTypes.Add("ID_TO", "string");
                                    break;
                                case "PLANE":
                                    dcColumnTypes.Add("PLANE", "integer");
                                    break;
                                case "PROFILE":
                                    dcColumnTypes.Add("PROFILE", "integer");
                                    break;
                                case "LAYER_TOPO":
                                    dcColumnTypes.Add("LAYER_TOPO", "string");
                                    break;
                                case "LAYER_PROFILE":
                                    dcColumnTypes.Add("LAYER_PROFILE", "string");
                                    break;
                                case "ELEV_FROM":
                                    dcColumnTypes.Add("ELEV_FROM", "double");
                                    break;
                                case "ELEV_TO":
                                    dcColumnTypes.Add("ELEV_TO", "double");
                                    break;
                                case "INVERT_FROM":
                                    dcColumnTypes.Add("INVERT_FROM", "double");
                                    break;
                                case "INVERT_TO":
                                    dcColumnTypes.Add("INVERT_TO", "double");
                                    break;
                                case "DEPTH_FROM":
                                    dcColumnTypes.Add("DEPTH_FROM", "double");
                                    break;
                                case "DEPTH_TO":
                                    dcColumnTypes.Add("DEPTH_TO", "double");
                                    break;
                                case "GRADIENT_FROM":
                                    dcColumnTypes.Add("GRADIENT_FROM", "double");
                                    break;
                                case "GRADIENT_TO":
                                    dcColumnTypes.Add("GRADIENT_TO", "double");
                                    break;
                                case "DIAMETER_MM":
                                    dcColumnTypes.Add("DIAMETER_MM", "double");
                                    break;
                                case "ATT_BCK_FROM":
                                    dcColumnTypes.Add("ATT_BCK_FROM", "string-null");
                                    break;
                                case "ATT_BCK_TO":
                                    dcColumnTypes.Add("ATT_BCK_TO", "string-null");
                                    break;
                            }
                        }
                        // Fields that are not fixed columns are checked against their row's Format
                        // string. The fixed columns keep the type set above because of the
                        // ContainsKey guard. A row formatted "0.00" that lists DIAMETER_MM still
                        // checks it as "double".
                        for (int i = 1; i < settings.WProfileTable_NumRows + 1; i++)
                            for (int j = 0; j < profileTable[i].Fields.Length; j++)
                                if (!dcColumnTypes.ContainsKey(profileTable[i].Fields[j])) dcColumnTypes.Add(profileTable[i].Fields[j], profileTable[i].Format);
                        oleDB.ValidateDataSet(sheetName, plansTable, dcColumnTypes);
                        // Layer names in both layer columns are checked against the drawing before
                        // anything is drawn on them.
                        oleDB.ValidateLayers(sheetName, "LAYER_TOPO");
                        oleDB.ValidateLayers(sheetName, "LAYER_PROFILE");
                    }
                }
                progressMeter.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(mseg);
                // Terrain points are read only when interpolation is on. topographyRows stays null
                // otherwise, and it is only used in the interpolation branch.
                if (settings.WProfile_InterpolationDraw)
                {
                    sheetName = "TOPOGRAPHY";
                    isExistValue = oleDB.ValidateExistSheet(sheetName);
                    if (isExistValue)
                    {
                        dcTable = new Dictionary<string, bool>
                    {
                        { "ID", false },
                        { "X_COORD",  false },
                        { "Y_COORD", false },
                        { "ELEVATION", false },
                        { "ALL_COLUMNS", true }
                    };
                        // The column check works as for the other sheets. The rows kept here feed
                        // CreateDelaunator later.
                        dcTable = oleDB.ValidateColumns(sheetName, dcTable);
                        dcTable.TryGetValue("ALL_COLUMNS", out allColumns);
                        if (allColumns)
                        {
                            dcTable.TryGetValue("ALL_COLUMNS", out allColumns);
                            if (allColumns)
                            {
                                query = $@"SELECT
                                        TOPO.ID, 
                                        TOPO.X_COORD, 
                                        TOPO.Y_COORD,
                                        TOPO.ELEVATION 
                                     FROM [{sheetName}$] TOPO
                                        WHERE TOPO.ID IS NOT NULL AND TOPO.ID <> '';";
                                oleDB.CreateDataSet(query);
                                topographyRows = oleDB.MyDataSet.Tables[0].Rows;
                                dcColumnTypes = new Dictionary<string, string>
                                {
                                    { "ID", "string" },
                                    { "X_COORD",  "double" },
                                    { "Y_COORD", "double" },
                                    { "ELEVATION", "double" }
                                };
                                // topographyRows keeps these TOPOGRAPHY rows for the whole run. A
                                // triangulation is rebuilt from them for every link.
                                oleDB.ValidateDataSet(sheetName, topographyRows, dcColumnTypes);
                            }
                        }
                    }
                }
                progressMeter.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(mseg);
                DataRowCollection vertexsTable = null;
                // VERTICES lists the intermediate plan points of each link. Its ID matches a
                // WPROFILE ID and INDEX_V orders the points. Each point has ground elevation,
                // gradient and pipe depth, and may have an accessory block with its layer,
                // attribute values and position code.
                sheetName = "VERTICES";
                isExistValue = oleDB.ValidateExistSheet(sheetName);
                if (isExistValue)
                {
                    dcTable = new Dictionary<string, bool>
                    {
                        { "ID", false },
                        { "INDEX_V", false },
                        { "X_COORD",  false },
                        { "Y_COORD", false },
                        { "ELEVATION", false },
                        { "GRADIENT", false },
                        { "DEPTH_PIPE", false },
                        { "ACCESSORY_BCK_NAME", false },
                        { "ACCESSORY_BCK_LAYER", false },
                        { "ACCESSORY_BCK_ATTS", false },
                        { "ACCESSORY_POSITION", false },
                        { "ALL_COLUMNS", true }
                    };
                    dcTable = oleDB.ValidateColumns(sheetName, dcTable);
                    dcTable.TryGetValue("ALL_COLUMNS", out allColumns);
                    if (allColumns)
                    {
                        query = $@"SELECT
                                        VERTICE.ID, 
                                        VERTICE.INDEX_V,
                                        VERTICE.X_COORD, 
                                        VERTICE.Y_COORD,
                                        VERTICE.ELEVATION, 
                                        VERTICE.GRADIENT, 
                                        VERTICE.DEPTH_PIPE, 
                                        VERTICE.ACCESSORY_BCK_NAME,
                                        VERTICE.ACCESSORY_BCK_LAYER,
                                        VERTICE.ACCESSORY_BCK_ATTS,
                                        VERTICE.ACCESSORY_POSITION
                                     FROM [{sheetName}$] VERTICE
                                        WHERE VERTICE.ID IS NOT NULL AND VERTICE.ID <> '';";

                        oleDB.CreateDataSet(query);
                        sheetRows = oleDB.MyDataSet.Tables[0].Rows;
                        dcColumnTypes = new Dictionary<string, string>
                        {
                            { "ID", "string" },
                            { "INDEX_V", "integer" },
                            { "X_COORD",  "double" },
                            { "Y_COORD", "double" },
                            { "ELEVATION", "double" },
                            { "GRADIENT", "double" },
                            { "DEPTH_PIPE", "double" },
                            { "ACCESSORY_BCK_NAME", "string-null" },
                            { "ACCESSORY_BCK_LAYER", "string-null" },
                            { "ACCESSORY_BCK_ATTS", "string-null" },
                            { "ACCESSORY_POSITION", "integer-null" }
                        };
                        // After the type check, accessory block names are checked against the
                        // drawing's block definitions and their layers against its layers.
                        oleDB.ValidateDataSet(sheetName, sheetRows, dcColumnTypes);
                        oleDB.ValidateBlocks(sheetName, "ACCESSORY_BCK_NAME");
                        oleDB.ValidateLayers(sheetName, "ACCESSORY_BCK_LAYER");
                    }
                }
                progressMeter.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(mseg);
                // Crossings are loaded and checked only when crossing drawing is enabled.
                // Otherwise no link is given crossings.
                if (settings.WProfile_Cross)
                {
                    sheetName = "CROSSINGS";
                    isExistValue = oleDB.ValidateExistSheet(sheetName);
                    if (isExistValue)
                    {
                        // Each crossing belongs to the link whose ID equals ID_PROFILE.
                        // CROSS_DISTANCE is its plan distance from the link's start node, and
                        // elevation and depth give its ground level and burial depth.
                        dcTable = new Dictionary<string, bool>
                        {
                            { "ID_CROSS", false },
                            { "ID_PROFILE", false },
                            { "CROSS_DISTANCE", false },
                            { "CROSS_BCK_NAME", false },
                            { "CROSS_BCK_LAYER", false },
                            { "CROSS_DIAMETER_MM", false },
                            { "CROSS_ELEVATION", false },
                            { "CROSS_DEPTH", false },
                            { "BCK_CROSS_INFO_ATTS", false },
                            { "ALL_COLUMNS", true }
                        };
                        dcTable = oleDB.ValidateColumns(sheetName, dcTable);
                        dcTable.TryGetValue("ALL_COLUMNS", out allColumns);
                        if (allColumns)
                        {
                            query = $@"SELECT
                                        CR.ID_CROSS, 
                                        CR.ID_PROFILE, 
                                        CR.CROSS_DISTANCE, 
                                        CR.CROSS_BCK_NAME, 
                                        CR.CROSS_BCK_LAYER, 
                                        CR.CROSS_DIAMETER_MM, 
                                        CR.CROSS_ELEVATION,
                                        CR.CROSS_DEPTH,
                                        CR.BCK_CROSS_INFO_ATTS 
                                     FROM [{sheetName}$] CR 
                                        WHERE CR.ID_CROSS IS NOT NULL AND CR.ID_CROSS <> '';";

                            oleDB.CreateDataSet(query);
                            sheetRows = oleDB.MyDataSet.Tables[0].Rows;
                            dcColumnTypes = new Dictionary<string, string>
                            {
                                { "ID_CROSS", "string" },
                                { "ID_PROFILE", "string" },
                                { "CROSS_DISTANCE", "double" },
                                { "CROSS_BCK_NAME", "string" },
                                { "CROSS_BCK_LAYER", "string" },
                                { "CROSS_DIAMETER_MM", "double" },
                                { "CROSS_ELEVATION", "double" },
                                { "CROSS_DEPTH", "double" },
                                { "BCK_CROSS_INFO_ATTS", "string" }
                            };
                            // Type check first, then the crossing block names and layers are
                            // checked against the drawing, as for vertex accessories.
                            oleDB.ValidateDataSet(sheetName, sheetRows, dcColumnTypes);
                            oleDB.ValidateBlocks(sheetName, "CROSS_BCK_NAME");
                            oleDB.ValidateLayers(sheetName, "CROSS_BCK_LAYER");
                        }
                    }
                }
                progressMeter.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(mseg);
                // The only checkpoint for all validation stages. Code "2" makes the catch block
                // save the error report and point the user to its path.
                if (oleDB.IsError)
                    throw new System.Exception("2");
                progressMeter.Stop();
                progressMeter = new ProgressMeter();
                // One step per requested plane number, since each plane runs its own set of
                // queries.
                progressMeter.SetLimit(settings.WProfile_DrawPlane.Count);
                progressMeter.Start($"Construyendo perfiles");
                // Every plane is built in memory before anything is drawn. A data error in any
                // plane stops the run before the drawing is touched.
                List<Class_WPPlane> plansList = new List<Class_WPPlane>();
                // Plane numbers come from settings, not from the sheet. A number with no WPROFILE
                // rows is caught by the DBNull checks below.
                foreach (int planeNumber in settings.WProfile_DrawPlane)
                {
                    // Counts links across all profiles of this plane. It is later used to size the
                    // table's columns.
                    int linkNum = 0;
                    plansTable = oleDB.MyDataSet.Tables[0].Rows;
                    Class_WPPlane plane = new Class_WPPlane
                    {
                        NumPlane = planeNumber
                    };
                    // Sets the plane's vertical range in one of three ways: gradient on the main
                    // grid, gradient on a grid of its own, or no gradient.
                    if (settings.WProfile_Gradiente)
                    {
                        if (!settings.WProfile_GradienteIndependent)
                        {
                            // Shared grid: MaxY is the highest value among ground elevations and
                            // gradient values at both ends, so the gradient line fits inside the
                            // main grid. The same range is used for the ground and the pipe.
                            query = string.Format(@"SELECT MAX(Result.Y) AS MaxY FROM (
                            SELECT ELEV_FROM AS Y FROM [WPROFILE$] WHERE PLANE = {0} 
                            UNION SELECT ELEV_TO AS Y FROM [WPROFILE$] WHERE PLANE = {1} 
                            UNION SELECT GRADIENT_FROM AS Y FROM[WPROFILE$] WHERE PLANE = {2} 
                            UNION SELECT GRADIENT_TO AS Y FROM[WPROFILE$] WHERE PLANE = {3} ) Result;", planeNumber, planeNumber, planeNumber, planeNumber);
                            oleDB.CreateDataSet(query);
                            plansTable = oleDB.MyDataSet.Tables[0].Rows;
                            // MAX over no matching rows returns NULL, which arrives as DBNull, so
                            // this means the plane number has no rows in WPROFILE. The message is
                            // shown here and code "7" ends the run, which the catch block passes
                            // over without a second message.
                            if (Convert.DBNull.Equals(plansTable[0]["MaxY"]))
                            {
                                MessageBox.Show("El plano " + planeNumber.ToString() + " no existe, revise la hoja [WPROFILE]", "Error",
                                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                                ed.WriteMessage("\nEl plano {0} no existe, revise la hoja [WPROFILE]", planeNumber);
                                throw new System.Exception("7");
                            }
                            plane.MaxY = Convert.ToDouble(plansTable[0]["MaxY"]);
                            // MinY is the lowest invert at either end of any link in the plane.
                            // Ground below the pipe invert is not taken into account.
                            query = string.Format(@"SELECT MIN(Result.Y) AS MinY FROM (
                            SELECT INVERT_FROM AS Y FROM [WPROFILE$] WHERE PLANE = {0} 
                            UNION SELECT INVERT_TO AS Y FROM [WPROFILE$] WHERE PLANE = {1} ) Result;", planeNumber, planeNumber);
                            oleDB.CreateDataSet(query);
                            plansTable = oleDB.MyDataSet.Tables[0].Rows;
                            if (Convert.DBNull.Equals(plansTable[0]["MinY"]))
                            {
                                MessageBox.Show("El plano " + planeNumber.ToString() + " no existe, revise la hoja [WPROFILE]", "Error",
                                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                                ed.WriteMessage("\nEl plano {0} no existe, revise la hoja [WPROFILE]", planeNumber);
                                throw new System.Exception("7");
                            }
                            plane.MinY = Convert.ToDouble(plansTable[0]["MinY"]);
                        }
                        else
                        {
                            // Independent gradient: the main grid spans only ground elevations and
                            // inverts, and the gradient gets its own range below.
                            query = string.Format(@"SELECT MAX(Result.Y) AS MaxY FROM (
                            SELECT ELEV_FROM AS Y FROM [WPROFILE$] WHERE PLANE = {0} 
                            UNION SELECT ELEV_TO AS Y FROM [WPROFILE$] WHERE PLANE = {1} ) Result;", planeNumber, planeNumber);
                            oleDB.CreateDataSet(query);
                            plansTable = oleDB.MyDataSet.Tables[0].Rows;
                            if (Convert.DBNull.Equals(plansTable[0]["MaxY"]))
                            {
                                MessageBox.Show("El plano " + planeNumber.ToString() + " no existe, revise la hoja [WPROFILE]", "Error",
                                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                                ed.WriteMessage("\nEl plano {0} no existe, revise la hoja [WPROFILE]", planeNumber);
                                throw new System.Exception("7");
                            }
                            plane.MaxY = Convert.ToDouble(plansTable[0]["MaxY"]);
                            query = string.Format(@"SELECT MIN(Result.Y) AS MinY FROM (
                            SELECT INVERT_FROM AS Y FROM [WPROFILE$] WHERE PLANE = {0} 
                            UNION SELECT INVERT_TO AS Y FROM [WPROFILE$] WHERE PLANE = {1} ) Result;", planeNumber, planeNumber);
                            oleDB.CreateDataSet(query);
                            plansTable = oleDB.MyDataSet.Tables[0].Rows;
                            if (Convert.DBNull.Equals(plansTable[0]["MinY"]))
                            {
                                MessageBox.Show("El plano " + planeNumber.ToString() + " no existe, revise la hoja [WPROFILE]", "Error",
                                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                                ed.WriteMessage("\nEl plano {0} no existe, revise la hoja [WPROFILE]", planeNumber);
                                throw new System.Exception("7");
                            }
                            plane.MinY = Convert.ToDouble(plansTable[0]["MinY"]);
                            // The gradient range also takes in the GRADIENT values of VERTICES
                            // rows whose ID belongs to a link in this plane, because the gradient
                            // line passes through every vertex.
                            query = string.Format(@"SELECT MAX(Y) AS MaxGY FROM (
                            SELECT GRADIENT_FROM AS Y FROM [WPROFILE$] WHERE PLANE = {0} UNION
                            SELECT GRADIENT_TO AS Y FROM [WPROFILE$] WHERE PLANE = {1}  UNION
                            SELECT GRADIENT AS Y FROM [VERTICES$] WHERE ID IN ( SELECT ID FROM [WPROFILE$] WHERE PLANE = {2}));", planeNumber, planeNumber, planeNumber);
                            oleDB.CreateDataSet(query);
                            plansTable = oleDB.MyDataSet.Tables[0].Rows;
                            if (Convert.DBNull.Equals(plansTable[0]["MaxGY"]))
                            {
                                MessageBox.Show("El plano " + planeNumber.ToString() + " no existe, revise la hoja [WPROFILE]", "Error",
                                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                                ed.WriteMessage("\nEl plano {0} no existe, revise la hoja [WPROFILE]", planeNumber);
                                throw new System.Exception("7");
                            }
                            plane.MaxY_Gradient = Convert.ToDouble(plansTable[0]["MaxGY"]);
                            query = string.Format(@"SELECT MIN(Y) AS MinGY FROM (
                            SELECT GRADIENT_FROM AS Y FROM [WPROFILE$] WHERE PLANE = {0} UNION
                            SELECT GRADIENT_TO AS Y FROM [WPROFILE$] WHERE PLANE = {1}  UNION
                            SELECT GRADIENT AS Y FROM [VERTICES$] WHERE ID IN ( SELECT ID FROM [WPROFILE$] WHERE PLANE = {2}));", planeNumber, planeNumber, planeNumber);
                            oleDB.CreateDataSet(query);
                            plansTable = oleDB.MyDataSet.Tables[0].Rows;
                            if (Convert.DBNull.Equals(plansTable[0]["MinGY"]))
                            {
                                MessageBox.Show("El plano " + planeNumber.ToString() + " no existe, revise la hoja [WPROFILE]", "Error",
                                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                                ed.WriteMessage("\nEl plano {0} no existe, revise la hoja [WPROFILE]", planeNumber);
                                throw new System.Exception("7");
                            }
                            plane.MinY_Gradient = Convert.ToDouble(plansTable[0]["MinGY"]);
                        }
                    }
                    else
                    {
                        // Without gradient, only MaxY and MinY are set. MaxY_Gradient and
                        // MinY_Gradient keep whatever values a new Class_WPPlane has; the grid
                        // code reads them but uses them only for the independent gradient grid.
                        query = string.Format(@"SELECT MAX(Result.Y) AS MaxY FROM (
                            SELECT ELEV_FROM AS Y FROM [WPROFILE$] WHERE PLANE = {0} 
                            UNION SELECT ELEV_TO AS Y FROM [WPROFILE$] WHERE PLANE = {1} ) Result;", planeNumber, planeNumber);
                        oleDB.CreateDataSet(query);
                        plansTable = oleDB.MyDataSet.Tables[0].Rows;
                        if (Convert.DBNull.Equals(plansTable[0]["MaxY"]))
                        {
                            MessageBox.Show("El plano " + planeNumber.ToString() + " no existe, revise la hoja [WPROFILE]", "Error",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                            ed.WriteMessage("\nEl plano {0} no existe, revise la hoja [WPROFILE]", planeNumber);
                            throw new System.Exception("7");
                        }
                        plane.MaxY = Convert.ToDouble(plansTable[0]["MaxY"]);
                        query = string.Format(@"SELECT MIN(Result.Y) AS MinY FROM (
                            SELECT INVERT_FROM AS Y FROM [WPROFILE$] WHERE PLANE = {0} 
                            UNION SELECT INVERT_TO AS Y FROM [WPROFILE$] WHERE PLANE = {1} ) Result;", planeNumber, planeNumber);
                        oleDB.CreateDataSet(query);
                        plansTable = oleDB.MyDataSet.Tables[0].Rows;
                        if (Convert.DBNull.Equals(plansTable[0]["MinY"]))
                        {
                            MessageBox.Show("El plano " + planeNumber.ToString() + " no existe, revise la hoja [WPROFILE]", "Error",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                            ed.WriteMessage("\nEl plano {0} no existe, revise la hoja [WPROFILE]", planeNumber);
                            throw new System.Exception("7");
                        }
                        plane.MinY = Convert.ToDouble(plansTable[0]["MinY"]);
                    }
                    // Each distinct PROFILE number in the plane becomes one Class_WProfile. No
                    // ORDER BY is given, so profiles come in the order the provider returns them.
                    query = string.Format(@"SELECT DISTINCT PROFILE AS Profile FROM [WPROFILE$] WHERE PLANE = {0}", planeNumber);
                    oleDB.CreateDataSet(query);
                    plansTable = oleDB.MyDataSet.Tables[0].Rows;
                    plane.NumProfiles = Convert.ToInt16(plansTable.Count);
                    // foreach evaluates plansTable once. Reassigning the variable inside the loop
                    // for the link query does not change the profile rows being enumerated.
                    foreach (DataRow rowPlane in plansTable)
                    {
                        Class_WProfile profile = new Class_WProfile();
                        //Longitud dibujada del perfil
                        double profileDrawn = 0;
                        //Ancho de columna en la tabla
                        double profileTableLength = 0;
                        //Consultar bloques:
                        sheetName = "BLOCKS - WPROFILE";
                        // Builds one query per profile. It selects the same columns that were
                        // validated in WPROFILE, plus the plan coordinates and elevation of both
                        // end nodes from BLOCKS.
                        query = @"SELECT PROFILE.ID AS ID ";
                        foreach (KeyValuePair<string, bool> column in dcProfileColumns)
                        {
                            if (column.Key != "ID" && column.Key != "ALL_COLUMNS") query = query + $", PROFILE.{column.Key} AS {column.Key}";
                        }
                        query = query + $@", NFROM.X_COORD AS X_COORD_FROM
                                                    , NFROM.Y_COORD AS Y_COORD_FROM
                                                    , NFROM.ELEVATION AS ELEVATION_FROM
                                                    , NTO.X_COORD AS X_COORD_TO
                                                    , NTO.Y_COORD AS Y_COORD_TO
                                                    , NTO.ELEVATION AS ELEVATION_TO";
                        // Both joins are INNER, so a link whose ID_FROM or ID_TO has no row in
                        // BLOCKS is not returned and is not drawn. No ORDER BY is given, so links
                        // follow the provider's row order, and that order sets their left-to-right
                        // position in the profile.
                        query = query + $@" FROM (([WPROFILE$] PROFILE 
                                                    INNER JOIN [BLOCKS$] NFROM ON PROFILE.ID_FROM = NFROM.ID) 
                                                    INNER JOIN [BLOCKS$] NTO ON PROFILE.ID_TO = NTO.ID) WHERE (PROFILE.ID IS NOT NULL AND PROFILE.ID <> '') AND PROFILE.PLANE = {planeNumber} AND PROFILE.PROFILE = {rowPlane["Profile"].ToString().Trim()};";

                        oleDB.CreateDataSet(query);
                        plansTable = oleDB.MyDataSet.Tables[0].Rows;
                        dcColumnTypes = new Dictionary<string, string>
                        {
                                                            { "X_COORD_FROM", "double" },
                                                            { "Y_COORD_FROM", "double" },
                                                            { "ELEVATION_FROM", "double" },
                                                            { "X_COORD_TO", "double" },
                                                            { "Y_COORD_TO", "double" },
                                                            { "ELEVATION_TO", "double" }
                        };
                        // "BLOCKS - WPROFILE" only labels errors in the report. Code "3" saves the
                        // report with the structure-error message.
                        oleDB.ValidateDataSet(sheetName, plansTable, dcColumnTypes);
                        if (oleDB.IsError)
                            throw new System.Exception("3");
                        foreach (DataRow row in plansTable)
                        {
                            linkNum++;
                            // Diameter is DIAMETER_MM divided by 1000, so 200 becomes 0.2. It is
                            // added directly to elevations when drawing the pipe top. ATT_BCK_FROM
                            // and ATT_BCK_TO are split on semicolons into attribute values for the
                            // info blocks.
                            Class_WLINK link = new Class_WLINK
                            {
                                ID = row["ID"].ToString().Trim(),
                                ID_FROM = row["ID_FROM"].ToString().Trim(),
                                ID_TO = row["ID_TO"].ToString().Trim(),
                                LayerTopo = row["LAYER_TOPO"].ToString().Trim(),
                                LayerProfile = row["LAYER_PROFILE"].ToString().Trim(),
                                ElevationFrom = Convert.ToDouble(row["ELEV_FROM"].ToString()),
                                ElevationTo = Convert.ToDouble(row["ELEV_TO"].ToString()),
                                InvertFrom = Convert.ToDouble(row["INVERT_FROM"].ToString()),
                                InvertTo = Convert.ToDouble(row["INVERT_TO"].ToString()),
                                DepthFrom = Convert.ToDouble(row["DEPTH_FROM"].ToString()),
                                DepthTo = Convert.ToDouble(row["DEPTH_TO"].ToString()),
                                GradienteFrom = Convert.ToDouble(row["GRADIENT_FROM"].ToString()),
                                GradienteTo = Convert.ToDouble(row["GRADIENT_TO"].ToString()),
                                X_COORD_FROM = Convert.ToDouble(row["X_COORD_FROM"].ToString()),
                                Y_COORD_FROM = Convert.ToDouble(row["Y_COORD_FROM"].ToString()),
                                X_COORD_TO = Convert.ToDouble(row["X_COORD_TO"].ToString()),
                                Y_COORD_TO = Convert.ToDouble(row["Y_COORD_TO"].ToString()),
                                ATT_BCK_FROM = row["ATT_BCK_FROM"].ToString().Trim().Split(';'),
                                ATT_BCK_TO = row["ATT_BCK_TO"].ToString().Trim().Split(';'),
                                Diameter = Convert.ToDouble(row["DIAMETER_MM"].ToString()) / 1000,
                            };
                            // A plan-view polyline, never added to the drawing. It is used only to
                            // measure cumulative lengths along the link: start node, then each
                            // vertex, then end node.
                            Polyline lPolyline = new Polyline();
                            int iPolylineVertex = 0;
                            Point2d pointFrom = new Point2d(Convert.ToDouble(row["X_COORD_FROM"]), Convert.ToDouble(row["Y_COORD_FROM"]));
                            lPolyline.AddVertexAt(iPolylineVertex, pointFrom, 0.0, 0.0, 0.0);
                            query = $@"SELECT
                                                VERTEX.ID, 
                                                VERTEX.INDEX_V, 
                                                VERTEX.X_COORD, 
                                                VERTEX.Y_COORD, 
                                                VERTEX.ELEVATION, 
                                                VERTEX.GRADIENT, 
                                                VERTEX.DEPTH_PIPE, 
                                                VERTEX.ACCESSORY_BCK_NAME,
                                                VERTEX.ACCESSORY_BCK_LAYER,
                                                VERTEX.ACCESSORY_BCK_ATTS,
                                                VERTEX.ACCESSORY_POSITION
                                             FROM [VERTICES$] VERTEX 
                                                WHERE VERTEX.ID = '{link.ID.Replace("'", "''")}' ORDER BY INDEX_V ASC;";
                            oleDB.CreateDataSet(query);
                            vertexsTable = oleDB.MyDataSet.Tables[0].Rows;
                            // Vertices arrive sorted by INDEX_V, and each one extends the plan
                            // polyline before its cumulative length is read.
                            foreach (DataRow vertexRow in vertexsTable)
                            {
                                Class_WVERTICES vertice = new Class_WVERTICES()
                                {
                                    INDEX_V = Convert.ToInt16(vertexRow["INDEX_V"].ToString()),
                                    X_COORD = Convert.ToDouble(vertexRow["X_COORD"].ToString()),
                                    Y_COORD = Convert.ToDouble(vertexRow["Y_COORD"].ToString()),
                                    ELEVATION = Convert.ToDouble(vertexRow["ELEVATION"].ToString()),
                                    GRADIENT = Convert.ToDouble(vertexRow["GRADIENT"].ToString()),
                                    DEPTH_PIPE = Convert.ToDouble(vertexRow["DEPTH_PIPE"].ToString()),
                                    ACCESSORY_BCK_NAME = vertexRow["ACCESSORY_BCK_NAME"].ToString(),
                                    ACCESSORY_BCK_LAYER = vertexRow["ACCESSORY_BCK_LAYER"].ToString(),
                                    ACCESSORY_BCK_ATTS = vertexRow["ACCESSORY_BCK_ATTS"].ToString().Trim().Split(';'),
                                };
                                // An empty ACCESSORY_POSITION leaves the property at the value a
                                // new Class_WVERTICES has. The accessory switch then uses the
                                // ground-level default case for any value other than 1, 2 or 3.
                                if (vertexRow["ACCESSORY_POSITION"].ToString() != "")
                                    vertice.ACCESSORY_POSITION = Convert.ToInt16(vertexRow["ACCESSORY_POSITION"].ToString());
                                link.AddVertice(vertice);
                                iPolylineVertex++;
                                Point2d pointTo = new Point2d(Convert.ToDouble(vertexRow["X_COORD"]), Convert.ToDouble(vertexRow["Y_COORD"]));
                                lPolyline.AddVertexAt(iPolylineVertex, pointTo, 0.0, 0.0, 0.0);
                                // Plan distance from the start node to this vertex. Start (0,0)
                                // and a vertex at (3,4) give 5. A further vertex at (3,10) gives
                                // 11. This value is the x offset of the vertex in every profile
                                // line.
                                vertice.LENGTH_VERTICE = lPolyline.Length;
                            }
                            iPolylineVertex++;
                            Point2d pointTOV = new Point2d(Convert.ToDouble(row["X_COORD_TO"]), Convert.ToDouble(row["Y_COORD_TO"]));
                            lPolyline.AddVertexAt(iPolylineVertex, pointTOV, 0.0, 0.0, 0.0);
                            link.L_POLYLINE = lPolyline;
                            // The 2D plan length is used both as the horizontal width the link
                            // takes in the profile and as the base for crossing distances.
                            // Elevations are not included.
                            link.Length = lPolyline.Length;
                            // Keeps table columns at least WidthMinCol × HText wide while keeping
                            // them in step with the drawn length. With a minimum of 10: a 4-long
                            // first link gets a 10-wide column (drawn 4, table 10). A 25-long
                            // second link gives 29 > 20, so its column is 29 − 10 = 19 and both
                            // totals become 29.
                            if (profileDrawn + link.Length > profileTableLength + (settings.WProfileTable_WidthMinCol * settings.WProfileTable_HText))
                            {
                                link.LengthTable = profileDrawn + link.Length - profileTableLength;
                                profileDrawn += link.Length;
                                profileTableLength += link.LengthTable;
                            }
                            else
                            {
                                link.LengthTable = settings.WProfileTable_WidthMinCol * settings.WProfileTable_HText;
                                profileDrawn += link.Length;
                                profileTableLength += settings.WProfileTable_WidthMinCol * settings.WProfileTable_HText;
                            }
                            // Two parallel lists, one entry per link plus one pad entry per
                            // profile. ListLengthTable later gives the column widths and the x
                            // advance of the table axis, in the same order links are drawn.
                            plane.AddLengthTable(link.LengthTable);
                            plane.AddLengthProfile(link.Length);
                            // Crossings are sorted by distance. The terrain code inserts them in
                            // list order as it passes each one, so this order keeps the terrain
                            // vertices increasing along the link.
                            if (settings.WProfile_Cross)
                            {
                                query = $@"SELECT
                                                CR.ID_CROSS, 
                                                CR.ID_PROFILE, 
                                                CR.CROSS_DISTANCE, 
                                                CR.CROSS_BCK_NAME, 
                                                CR.CROSS_BCK_LAYER, 
                                                CR.CROSS_DIAMETER_MM, 
                                                CR.CROSS_ELEVATION,
                                                CR.CROSS_DEPTH,
                                                CR.BCK_CROSS_INFO_ATTS 
                                             FROM [CROSSINGS$] CR 
                                                WHERE CR.ID_PROFILE = '{link.ID.Replace("'", "''")}' ORDER BY CR.CROSS_DISTANCE;";
                                oleDB.CreateDataSet(query);
                                DataRowCollection crossTable = oleDB.MyDataSet.Tables[0].Rows;
                                foreach (DataRow crossRow in crossTable)
                                {
                                    // IsDrawCross starts false. The terrain code sets it once the
                                    // crossing's ground point has been inserted, so no crossing is
                                    // inserted twice.
                                    Class_WCROSS cross = new Class_WCROSS()
                                    {
                                        IsDrawCross = false,
                                        IdCross = crossRow["ID_CROSS"].ToString(),
                                        Distance = Convert.ToDouble(crossRow["CROSS_DISTANCE"].ToString()),
                                        BlockName = crossRow["CROSS_BCK_NAME"].ToString(),
                                        BlockLayer = crossRow["CROSS_BCK_LAYER"].ToString(),
                                        Diameter = Convert.ToDouble(crossRow["CROSS_DIAMETER_MM"].ToString()) / 1000,
                                        Elevation = Convert.ToDouble(crossRow["CROSS_ELEVATION"].ToString()),
                                        Depth = Convert.ToDouble(crossRow["CROSS_DEPTH"].ToString()),
                                        AttsBlockInfoCross = crossRow["BCK_CROSS_INFO_ATTS"].ToString()
                                    };
                                    link.AddCross(cross);
                                }
                            }
                            // For each table row, copies the raw text of its first field, and of
                            // its second when the row lists exactly two, into the link's
                            // properties under the field name. Formatting is applied only when the
                            // table cell is written.
                            for (int f = 1; f < profileTable.Length; f++)
                            {
                                link.AddPropLink(settings.SetProfileTable[f].Fields[0], row[settings.SetProfileTable[f].Fields[0]].ToString().Trim());
                                if (settings.SetProfileTable[f].Fields.Length == 2)
                                    link.AddPropLink(settings.SetProfileTable[f].Fields[1], row[settings.SetProfileTable[f].Fields[1]].ToString().Trim());
                            }
                            profile.AddLink(link);
                        }
                        // Pads each profile so the next one starts on a grid line with a gap. With
                        // table length 29, box 10 and SpaceBetween 1: (2 + 1) × 10 − 29 = 1. With
                        // SpaceBetween 2 the pad is 21.
                        double profilePad =
                            ((Math.Truncate(profileTableLength / settings.WProfile_Box) + settings.WProfile_SpaceBetween) * settings.WProfile_Box) -
                            profileTableLength;
                        // The pad becomes an extra table column and an extra stretch of drawn
                        // length, so both lists keep the same number of entries.
                        plane.AddLengthTable(profilePad);
                        plane.AddLengthProfile(profilePad);
                        plane.AddProfile(profile);
                    }
                    plane.NumLinks = linkNum;
                    plansList.Add(plane);
                    progressMeter.MeterProgress();
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(mseg);
                }
                // Code "3" saves the report if any plane-building query set IsError.
                if (oleDB.IsError)
                    throw new System.Exception("3");
                progressMeter.Stop();
                PromptPointOptions ptOpts = new PromptPointOptions(string.Format("\nEspecificar coordenada perfiles de acueducto: "));
                PromptPointResult ppr = doc.Editor.GetPoint(ptOpts);
                // Value is read before the status is checked. Only a cancelled prompt stops the
                // run, through code "7", which ends it without a message.
                Point3d ptSheetBase = ppr.Value;
                if (ppr.Status == PromptStatus.Cancel)
                    throw new System.Exception("7");
                // The document stays locked for every database write. Disposing the lock at the
                // end of the using block releases it even when an exception leaves early.
                using (doc.LockDocument())
                {
                    progressMeter = new ProgressMeter();
                    progressMeter.SetLimit(plansList.Count);
                    progressMeter.Start($"Dijuando perfiles (Escape para cancelar)");
                    // One transaction covers all planes. Any exception before Commit leaves it
                    // uncommitted, and disposing it discards everything drawn in this run.
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        var blockTable = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                        var lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                        // Model space is opened for write because every grid line, text, block and
                        // table is appended to it.
                        var btr = blockTable[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForWrite) as BlockTableRecord;
                        // The registered-application table is passed to SetXData each time an
                        // entity is tagged.
                        var rat = (RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForRead, false);
                        //Estilo de texto:
                        TextStyleTable styleTable = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForRead);
                        // The text style is created once per drawing from romans.shx. Later runs
                        // find it by name and reuse it unchanged.
                        if (!styleTable.Has("ROMANS_2"))
                        {
                            styleTable.UpgradeOpen();
                            TextStyleTableRecord styleTableRecord = new TextStyleTableRecord { FileName = "romans.shx", Name = "ROMANS_2" };
                            styleTable.Add(styleTableRecord);
                            tr.AddNewlyCreatedDBObject(styleTableRecord, true);
                        }
                        ObjectId textStyleRomans2 = styleTable["ROMANS_2"];
                        //Estilo de tabla:
                        ObjectId tableStyleId = ObjectId.Null;
                        DBDictionary tableStyleDictionary = (DBDictionary)tr.GetObject(db.TableStyleDictionaryId, OpenMode.ForRead);
                        // One table style per text height. HText 2.5 gives
                        // "TCAZ_TABLE_PROFILE_2.5". An existing style with that name is reused as
                        // it is, so later changes to the style code do not affect drawings that
                        // already have it.
                        string tableStyleName = $"TCAZ_TABLE_PROFILE_{settings.WProfileTable_HText}";
                        if (tableStyleDictionary.Contains(tableStyleName))
                        {
                            tableStyleId = tableStyleDictionary.GetAt(tableStyleName);
                        }
                        else
                        {
                            TableStyle tableDataRowStyle = new TableStyle
                            {
                                IsHeaderSuppressed = false,
                                IsTitleSuppressed = false,
                                Description = "Perfiles TOOLCAZ"
                            };
                            tableDataRowStyle.SetColor(Color.FromColorIndex(ColorMethod.ByAci, 7), (int)(RowType.DataRow | RowType.TitleRow | RowType.HeaderRow));
                            tableDataRowStyle.SetAlignment(CellAlignment.MiddleCenter, (int)(RowType.DataRow | RowType.TitleRow | RowType.HeaderRow));
                            // Cell margins are a third of the text height on both axes, so 2.5
                            // gives margins of about 0.83.
                            tableDataRowStyle.VerticalCellMargin = settings.WProfileTable_HText / 3;
                            tableDataRowStyle.HorizontalCellMargin = settings.WProfileTable_HText / 3;
                            tableDataRowStyle.SetDataType(DataType.String, UnitType.Unitless, RowType.DataRow | RowType.TitleRow | RowType.HeaderRow);
                            tableDataRowStyle.SetFormat("ROMANS_2", RowType.TitleRow);
                            tableDataRowStyle.SetTextStyle(textStyleRomans2, (int)RowType.TitleRow);
                            tableDataRowStyle.SetTextHeight(settings.WProfileTable_HText, (int)RowType.TitleRow);
                            tableDataRowStyle.SetFormat("ROMANS_2", RowType.DataRow | RowType.HeaderRow);
                            tableDataRowStyle.SetTextStyle(textStyleRomans2, (int)(RowType.DataRow | RowType.HeaderRow));
                            tableDataRowStyle.SetTextHeight(settings.WProfileTable_HText, (int)(RowType.DataRow | RowType.HeaderRow));
                            tableDataRowStyle.SetGridLineWeight(LineWeight.LineWeight000, (int)GridLineType.AllGridLines, (int)(RowType.DataRow | RowType.TitleRow | RowType.HeaderRow));
                            tableDataRowStyle.BitFlags = 1;
                            // PostTableStyleToDatabase adds the style to the table-style
                            // dictionary under the name built above. It must then be registered
                            // with the transaction like any new object.
                            tableStyleId = tableDataRowStyle.PostTableStyleToDatabase(db, tableStyleName);
                            tr.AddNewlyCreatedDBObject(tableDataRowStyle, true);
                        }
                        //Completado tabla de estilo

                        foreach (Class_WPPlane plane in plansList)
                        {
                            // Cancellation is checked only here, once per plane, after DoEvents
                            // lets the filter see Escape. Code "4" rolls back the whole transaction.
                            System.Windows.Forms.Application.DoEvents();
                            // Cancelling here leaves earlier planes uncommitted too, because they
                            // share the same transaction.
                            if (mf.bCanceled) throw new System.Exception("4");
                            //Desordenar el dibujador:
                            DrawOrderTable drawOrderTable = tr.GetObject(btr.DrawOrderTableId, OpenMode.ForWrite) as DrawOrderTable;
                            // The ObjectIdCollection makes it simpler to operate on multiple entities at the same time.
                            ObjectIdCollection idCol = new ObjectIdCollection();
                            // The title band is fixed at four grid boxes for every plane,
                            // replacing whatever value settings held.
                            settings.WProfileTable_WidthTitle = 4;
                            // With box 10: the title band is 40 wide. A total drawn length of 237
                            // rounds to 24 boxes, so profiles take 240 and internalWidth is 280.
                            double titleWidthCuadricula = settings.WProfileTable_WidthTitle * settings.WProfile_Box;
                            double profilesWidthCuadricula = Math.Round(plane.TotalLenght() / settings.WProfile_Box) * settings.WProfile_Box;
                            double internalWidth = titleWidthCuadricula + profilesWidthCuadricula;
                            // Each elevation unit is one box tall, with one grid line per whole
                            // unit. MinY 1502.7 and bottom margin 2 give yMin 1500. MaxY 1520.2
                            // and top margin 3 give yMax 1523, which is 24 lines spanning 23
                            // boxes. Convert.ToInt16 throws OverflowException beyond ±32767, and
                            // the catch block then shows that message.
                            int yMin = Convert.ToInt16(Math.Truncate(plane.MinY) - settings.WProfileGrid_MarginBottom);
                            int yMax = Convert.ToInt16(Math.Truncate(plane.MaxY) + settings.WProfileGrid_MarginTop);
                            double yFraction;
                            int yMinGradient = 0;
                            // Lower bound of the gradient grid. A fraction below 0.5 gives two
                            // units of room under the value, otherwise one. 12.3 gives ceil 13 − 2
                            // = 11, and 12.7 gives 13 − 1 = 12. For −3.7 the remainder is −0.7, so
                            // the result is −3 − 2 = −5.
                            yFraction = plane.MinY_Gradient % 1;
                            if (yFraction < 0.5)
                                yMinGradient = Convert.ToInt16(Math.Ceiling(plane.MinY_Gradient)) - 2;
                            else
                            if (yFraction >= 0.5)
                                yMinGradient = Convert.ToInt16(Math.Ceiling(plane.MinY_Gradient)) - 1;

                            int yMaxGradient = 0;
                            // Upper bound of the gradient grid. 12.3 rounds to 12, plus 1 gives
                            // 13. 12.7 gives ceil 13 + 1 = 14. Either way the top sits above the
                            // highest gradient value.
                            yFraction = plane.MaxY_Gradient % 1;
                            if (yFraction < 0.5)
                                yMaxGradient = Convert.ToInt16(Math.Round(plane.MaxY_Gradient)) + 1;
                            if (yFraction >= 0.5)
                                yMaxGradient = Convert.ToInt16(Math.Ceiling(plane.MaxY_Gradient)) + 1;

                            //Plano:
                            double xInserPlanePoint = settings.WProfileTable_WidthTitle * settings.WProfile_Box + ptSheetBase.X;
                            // The grid's bottom line, level yMin, sits at the picked point's Y.
                            // Every elevation e is drawn at (e − yMin) × box above it.
                            double yInserPlanePoint = ptSheetBase.Y;
                            // xCurve follows the drawn profile and advances by each link's plan
                            // length. xAxis follows the table column edges and advances by each
                            // column width. They drift apart when columns are widened, and the
                            // axis leaders drawn later join the two.
                            double xCurve = xInserPlanePoint;
                            //Punto de inserción de las columnas de la tabla
                            double xAxis = xInserPlanePoint;
                            double yInserGradientPoint = 0;
                            // One grid unless gradient drawing is on and independent. In that case
                            // a second grid for gradient values is stacked above the main one.
                            if (!settings.WProfile_Gradiente || !settings.WProfile_GradienteIndependent)
                            {
                                int iy;
                                double yGrid = ptSheetBase.Y;
                                // One horizontal line per whole elevation from yMin to yMax
                                // inclusive, each box units above the previous one.
                                for (iy = yMin; iy <= yMax; iy++)
                                {
                                    //Crear planta cuadricula
                                    Point3d ptInsertionPoint = new Point3d(ptSheetBase.X, yGrid, 0);
                                    Point3d ptInsertionPointNext = new Point3d(ptSheetBase.X + internalWidth, yGrid, 0);
                                    Line linePlaneGrid = new Line(ptInsertionPoint, ptInsertionPointNext);
                                    linePlaneGrid.SetDatabaseDefaults();
                                    btr.AppendEntity(linePlaneGrid);
                                    tr.AddNewlyCreatedDBObject(linePlaneGrid, true);
                                    Entity lPlaneGrid = tr.GetObject(linePlaneGrid.ObjectId, OpenMode.ForWrite) as Entity;
                                    // Each grid line is tagged through XData with its elevation as
                                    // text.
                                    ClassAutocad.SetXData(tr, lPlaneGrid, $"{iy}", rat);
                                    ClassAutocad.SetLayerProperties(lPlaneGrid, settings.WProfileGrid_Layer, settings.GralSetPropLayer);
                                    //Texto de la cuadricula:
                                    if (iy % settings.WProfileGrid_IntervalY == 0)
                                    {
                                        // The label sits a third of the grid text height right of
                                        // and above the line's left end.
                                        Point3d ptText = new Point3d(ptInsertionPoint.X + (settings.WProfileGrid_HText / 3), ptInsertionPoint.Y + (settings.WProfileGrid_HText / 3), 0);
                                        using (MText textYInterval = new MText())
                                        {
                                            textYInterval.SetDatabaseDefaults();
                                            textYInterval.Location = ptText;
                                            textYInterval.TextHeight = settings.WProfileGrid_HText;
                                            textYInterval.Attachment = AttachmentPoint.BottomLeft;
                                            (bool isFormatText, string resultText) = Utilities.ConvertToPersonalFormat(iy.ToString(), settings.WProfileGrid_IntervalY_Format);
                                            if (!isFormatText) oleDB.AddError($"Formato elevación no válido", "FAIL_VALUES", "TABLE_VALUES");
                                            // The MText width-factor code applies the grid text
                                            // width factor to the formatted value.
                                            textYInterval.Contents = $@"{{\W{settings.WProfileGrid_TextWidthFactor};{resultText}}}";
                                            //Ajustar ancho del texto
                                            textYInterval.Width = textYInterval.Contents.Length * settings.WProfileTable_HText;
                                            //Tipo de letra
                                            textYInterval.TextStyleId = textStyleRomans2;
                                            //Dibujar en el punto de insercion:
                                            btr.AppendEntity(textYInterval);
                                            tr.AddNewlyCreatedDBObject(textYInterval, true);
                                            Entity lPlaneGridText = tr.GetObject(textYInterval.ObjectId, OpenMode.ForWrite) as Entity;
                                            ClassAutocad.SetXData(tr, lPlaneGridText, $"{iy}", rat);
                                            ClassAutocad.SetLayerProperties(lPlaneGridText, settings.WProfileGrid_TextLayer, settings.GralSetPropLayer);
                                        }
                                    }
                                    yGrid += settings.WProfile_Box;
                                }
                                // Thrown with a readable message instead of a code. The catch
                                // block's default branch shows the text as it is.
                                if (oleDB.IsError)
                                    throw new System.Exception("Configuración cuadricula: Formato de elevación no válido");
                                // Vertical lines every box from the picked X to the far edge
                                // inclusive, each as tall as the elevation span: (yMax − yMin) ×
                                // box.
                                for (double ix = ptSheetBase.X; ix <= internalWidth + ptSheetBase.X; ix += settings.WProfile_Box)
                                {
                                    //Crear planta cuadricula
                                    Point3d ptInsertionPoint = new Point3d(ix, ptSheetBase.Y, 0);
                                    Point3d ptInsertionPointNext = new Point3d(ix, ptSheetBase.Y + ((yMax - yMin) * settings.WProfile_Box), 0);
                                    Line linePlaneGrid = new Line(ptInsertionPoint, ptInsertionPointNext);
                                    linePlaneGrid.SetDatabaseDefaults();
                                    btr.AppendEntity(linePlaneGrid);
                                    tr.AddNewlyCreatedDBObject(linePlaneGrid, true);
                                    Entity lPlaneGrid = tr.GetObject(linePlaneGrid.ObjectId, OpenMode.ForWrite) as Entity;
                                    ClassAutocad.SetXData(tr, lPlaneGrid, $"{iy}", rat);
                                    ClassAutocad.SetLayerProperties(lPlaneGrid, settings.WProfileGrid_Layer, settings.GralSetPropLayer);
                                    //Texto de la cuadricula:
                                    double internalCalc = ix - ptSheetBase.X - (settings.WProfile_Box * settings.WProfileTable_WidthTitle);
                                    // Only multiples of IntervalX are labelled, at the top end of
                                    // the line. With IntervalX 20, chainages 20, 40 and so on get
                                    // labels.
                                    if (internalCalc > 0 && internalCalc % settings.WProfileGrid_IntervalX == 0)
                                    {
                                        Point3d ptText = new Point3d(ptInsertionPointNext.X, ptInsertionPointNext.Y + (settings.WProfileGrid_HText / 3), 0);
                                        using (MText textXInterval = new MText())
                                        {
                                            textXInterval.SetDatabaseDefaults();
                                            textXInterval.Location = ptText;
                                            textXInterval.TextHeight = settings.WProfileGrid_HText;
                                            textXInterval.Attachment = AttachmentPoint.BottomCenter;
                                            (bool isFormatText, string resultText) = Utilities.ConvertToPersonalFormat(internalCalc.ToString(), settings.WProfileGrid_IntervalX_Format);
                                            if (!isFormatText) oleDB.AddError($"Formato abscisado no válido", "FAIL_VALUES", "TABLE_VALUES");
                                            textXInterval.Contents = $@"{{\W{settings.WProfileGrid_TextWidthFactor};{resultText}}}";
                                            //Ajustar ancho del texto
                                            textXInterval.Width = textXInterval.Contents.Length * settings.WProfileTable_HText;
                                            //Tipo de letra
                                            textXInterval.TextStyleId = textStyleRomans2;
                                            //Dibujar en el punto de insercion:
                                            btr.AppendEntity(textXInterval);
                                            tr.AddNewlyCreatedDBObject(textXInterval, true);
                                            Entity lPlaneGridTextAbs = tr.GetObject(textXInterval.ObjectId, OpenMode.ForWrite) as Entity;
                                            ClassAutocad.SetXData(tr, lPlaneGridTextAbs, $"{internalCalc}", rat);
                                            ClassAutocad.SetLayerProperties(lPlaneGridTextAbs, settings.WProfileGrid_TextLayer, settings.GralSetPropLayer);
                                        }
                                    }
                                }
                                if (oleDB.IsError)
                                    throw new System.Exception("Configuración cuadricula: Formato de abscisado no válido");
                            }
                            else
                            {
                                // The main elevation grid is drawn exactly as in the single-grid
                                // case. The gradient grid then follows above it.
                                int iy;
                                double yGrid = ptSheetBase.Y;
                                for (iy = yMin; iy <= yMax; iy++)
                                {
                                    //Crear planta cuadricula
                                    Point3d ptInsertionPoint = new Point3d(ptSheetBase.X, yGrid, 0);
                                    Point3d ptInsertionPointNext = new Point3d(ptSheetBase.X + internalWidth, yGrid, 0);
                                    Line linePlaneGrid = new Line(ptInsertionPoint, ptInsertionPointNext);
                                    linePlaneGrid.SetDatabaseDefaults();
                                    btr.AppendEntity(linePlaneGrid);
                                    tr.AddNewlyCreatedDBObject(linePlaneGrid, true);
                                    Entity lPlaneGrid = tr.GetObject(linePlaneGrid.ObjectId, OpenMode.ForWrite) as Entity;
                                    ClassAutocad.SetXData(tr, lPlaneGrid, $"{iy}", rat);
                                    ClassAutocad.SetLayerProperties(lPlaneGrid, settings.WProfileGrid_Layer, settings.GralSetPropLayer);
                                    //Texto de la cuadricula:
                                    if (iy % settings.WProfileGrid_IntervalY == 0)
                                    {
                                        Point3d ptText = new Point3d(ptInsertionPoint.X + (settings.WProfileGrid_HText / 3), ptInsertionPoint.Y + (settings.WProfileGrid_HText / 3), 0);
                                        using (MText textYInterval = new MText())
                                        {
                                            textYInterval.SetDatabaseDefaults();
                                            textYInterval.Location = ptText;
                                            textYInterval.TextHeight = settings.WProfileGrid_HText;
                                            textYInterval.Attachment = AttachmentPoint.BottomLeft;
                                            (bool isFormatText, string resultText) = Utilities.ConvertToPersonalFormat(iy.ToString(), settings.WProfileGrid_IntervalY_Format);
                                            if (!isFormatText) oleDB.AddError($"Formato elevación no válido", "FAIL_VALUES", "TABLE_VALUES");
                                            textYInterval.Contents = $@"{{\W{settings.WProfileGrid_TextWidthFactor};{resultText}}}";
                                            //Ajustar ancho del texto
                                            textYInterval.Width = textYInterval.Contents.Length * settings.WProfileTable_HText;
                                            //Tipo de letra
                                            textYInterval.TextStyleId = textStyleRomans2;
                                            //Dibujar en el punto de insercion:
                                            btr.AppendEntity(textYInterval);
                                            tr.AddNewlyCreatedDBObject(textYInterval, true);
                                            Entity lPlaneGridText = tr.GetObject(textYInterval.ObjectId, OpenMode.ForWrite) as Entity;
                                            ClassAutocad.SetXData(tr, lPlaneGridText, $"{iy}", rat);
                                            ClassAutocad.SetLayerProperties(lPlaneGridText, settings.WProfileGrid_TextLayer, settings.GralSetPropLayer);
                                        }
                                    }
                                    yGrid += settings.WProfile_Box;
                                }
                                if (oleDB.IsError)
                                    throw new System.Exception("Configuración cuadricula: Formato de elevación no válido");
                                for (double ix = ptSheetBase.X; ix <= internalWidth + ptSheetBase.X; ix += settings.WProfile_Box)
                                {
                                    //Crear planta cuadricula
                                    Point3d ptInsertionPoint = new Point3d(ix, ptSheetBase.Y, 0);
                                    Point3d ptInsertionPointNext = new Point3d(ix, ptSheetBase.Y + ((yMax - yMin) * settings.WProfile_Box), 0);
                                    Line linePlaneGrid = new Line(ptInsertionPoint, ptInsertionPointNext);
                                    linePlaneGrid.SetDatabaseDefaults();
                                    btr.AppendEntity(linePlaneGrid);
                                    tr.AddNewlyCreatedDBObject(linePlaneGrid, true);
                                    Entity lPlaneGrid = tr.GetObject(linePlaneGrid.ObjectId, OpenMode.ForWrite) as Entity;
                                    ClassAutocad.SetXData(tr, lPlaneGrid, $"{iy}", rat);
                                    ClassAutocad.SetLayerProperties(lPlaneGrid, settings.WProfileGrid_Layer, settings.GralSetPropLayer);
                                    //Texto de la cuadricula:
                                    double internalCalc = ix - ptSheetBase.X - (settings.WProfile_Box * settings.WProfileTable_WidthTitle);
                                    if (internalCalc > 0 && internalCalc % settings.WProfileGrid_IntervalX == 0)
                                    {
                                        Point3d ptText = new Point3d(ptInsertionPointNext.X, ptInsertionPointNext.Y + (settings.WProfileGrid_HText / 3), 0);
                                        using (MText textXInterval = new MText())
                                        {
                                            textXInterval.SetDatabaseDefaults();
                                            textXInterval.Location = ptText;
                                            textXInterval.TextHeight = settings.WProfileGrid_HText;
                                            textXInterval.Attachment = AttachmentPoint.BottomCenter;
                                            (bool isFormatText, string resultText) = Utilities.ConvertToPersonalFormat(internalCalc.ToString(), settings.WProfileGrid_IntervalX_Format);
                                            if (!isFormatText) oleDB.AddError($"Formato abscisado no válido", "FAIL_VALUES", "TABLE_VALUES");
                                            textXInterval.Contents = $@"{{\W{settings.WProfileGrid_TextWidthFactor};{resultText}}}";
                                            //Ajustar ancho del texto
                                            textXInterval.Width = textXInterval.Contents.Length * settings.WProfileTable_HText;
                                            //Tipo de letra
                                            textXInterval.TextStyleId = textStyleRomans2;
                                            //Dibujar en el punto de insercion:
                                            btr.AppendEntity(textXInterval);
                                            tr.AddNewlyCreatedDBObject(textXInterval, true);
                                            Entity lPlaneGridTextAbs = tr.GetObject(textXInterval.ObjectId, OpenMode.ForWrite) as Entity;
                                            ClassAutocad.SetXData(tr, lPlaneGridTextAbs, $"{internalCalc}", rat);
                                            ClassAutocad.SetLayerProperties(lPlaneGridTextAbs, settings.WProfileGrid_TextLayer, settings.GralSetPropLayer);
                                        }
                                    }
                                }
                                if (oleDB.IsError)
                                    throw new System.Exception("Configuración cuadricula: Formato de abscisado no válido");
                                // After the main loop yGrid is already one box above the top line.
                                // Adding one more box leaves a one-box gap before the gradient
                                // grid begins.
                                yGrid += settings.WProfile_Box;
                                yInserGradientPoint = yGrid;
                                // Gradient grid lines span yMinGradient to yMaxGradient inclusive.
                                // Gradient values are plotted relative to yMinGradient from
                                // yInserGradientPoint.
                                for (iy = yMinGradient; iy <= yMaxGradient; iy++)
                                {
                                    //Crear planta cuadricula
                                    Point3d ptInsertionPoint = new Point3d(ptSheetBase.X, yGrid, 0);
                                    Point3d ptInsertionPointNext = new Point3d(ptSheetBase.X + internalWidth, yGrid, 0);
                                    Line linePlaneGrid = new Line(ptInsertionPoint, ptInsertionPointNext);
                                    linePlaneGrid.SetDatabaseDefaults();
                                    btr.AppendEntity(linePlaneGrid);
                                    tr.AddNewlyCreatedDBObject(linePlaneGrid, true);
                                    Entity lPlaneGrid = tr.GetObject(linePlaneGrid.ObjectId, OpenMode.ForWrite) as Entity;
                                    ClassAutocad.SetXData(tr, lPlaneGrid, $"{iy}", rat);
                                    ClassAutocad.SetLayerProperties(lPlaneGrid, settings.WProfileGrid_Layer, settings.GralSetPropLayer);
                                    //Texto de la cuadricula:
                                    if (iy % settings.WProfileGrid_IntervalY == 0)
                                    {
                                        Point3d ptText = new Point3d(ptInsertionPoint.X + (settings.WProfileGrid_HText / 3), ptInsertionPoint.Y + (settings.WProfileGrid_HText / 3), 0);
                                        using (MText textYInterval = new MText())
                                        {
                                            textYInterval.SetDatabaseDefaults();
                                            textYInterval.Location = ptText;
                                            textYInterval.TextHeight = settings.WProfileGrid_HText;
                                            textYInterval.Attachment = AttachmentPoint.BottomLeft;
                                            (bool isFormatText, string resultText) = Utilities.ConvertToPersonalFormat(iy.ToString(), settings.WProfileGrid_IntervalY_Format);
                                            if (!isFormatText) oleDB.AddError($"Formato elevación no válido", "FAIL_VALUES", "TABLE_VALUES");
                                            textYInterval.Contents = $@"{{\W{settings.WProfileGrid_TextWidthFactor};{resultText}}}";
                                            //Ajustar ancho del texto
                                            textYInterval.Width = textYInterval.Contents.Length * settings.WProfileTable_HText;
                                            //Tipo de letra
                                            textYInterval.TextStyleId = textStyleRomans2;
                                            //Dibujar en el punto de insercion:
                                            btr.AppendEntity(textYInterval);
                                            tr.AddNewlyCreatedDBObject(textYInterval, true);
                                            Entity lPlaneGridText = tr.GetObject(textYInterval.ObjectId, OpenMode.ForWrite) as Entity;
                                            ClassAutocad.SetXData(tr, lPlaneGridText, $"{iy}", rat);
                                            ClassAutocad.SetLayerProperties(lPlaneGridText, settings.WProfileGrid_TextLayer, settings.GralSetPropLayer);
                                        }
                                    }
                                    yGrid += settings.WProfile_Box;
                                }
                                // Vertical lines of the gradient grid start at its base and rise
                                // (yMaxGradient − yMinGradient) boxes, with the same chainage
                                // labels as the main grid.
                                for (double ix = ptSheetBase.X; ix <= internalWidth + ptSheetBase.X; ix += settings.WProfile_Box)
                                {
                                    //Crear planta cuadricula
                                    Point3d ptInsertionPoint = new Point3d(ix, yInserGradientPoint, 0);
                                    Point3d ptInsertionPointNext = new Point3d(ix, yInserGradientPoint + ((yMaxGradient - yMinGradient) * settings.WProfile_Box), 0);
                                    Line linePlaneGrid = new Line(ptInsertionPoint, ptInsertionPointNext);
                                    linePlaneGrid.SetDatabaseDefaults();
                                    btr.AppendEntity(linePlaneGrid);
                                    tr.AddNewlyCreatedDBObject(linePlaneGrid, true);
                                    Entity lPlaneGrid = tr.GetObject(linePlaneGrid.ObjectId, OpenMode.ForWrite) as Entity;
                                    ClassAutocad.SetXData(tr, lPlaneGrid, $"{iy}", rat);
                                    ClassAutocad.SetLayerProperties(lPlaneGrid, settings.WProfileGrid_Layer, settings.GralSetPropLayer);
                                    //Texto de la cuadricula:
                                    double internalCalc = ix - ptSheetBase.X - (settings.WProfile_Box * settings.WProfileTable_WidthTitle);
                                    if (internalCalc > 0 && internalCalc % settings.WProfileGrid_IntervalX == 0)
                                    {
                                        Point3d ptText = new Point3d(ptInsertionPointNext.X, ptInsertionPointNext.Y + (settings.WProfileGrid_HText / 3), 0);
                                        using (MText textXInterval = new MText())
                                        {
                                            textXInterval.SetDatabaseDefaults();
                                            textXInterval.Location = ptText;
                                            textXInterval.TextHeight = settings.WProfileGrid_HText;
                                            textXInterval.Attachment = AttachmentPoint.BottomCenter;
                                            (bool isFormatText, string resultText) = Utilities.ConvertToPersonalFormat(internalCalc.ToString(), settings.WProfileGrid_IntervalX_Format);
                                            if (!isFormatText) oleDB.AddError($"Formato abscisado no válido", "FAIL_VALUES", "TABLE_VALUES");
                                            textXInterval.Contents = $@"{{\W{settings.WProfileGrid_TextWidthFactor};{resultText}}}";
                                            //Ajustar ancho del texto
                                            textXInterval.Width = textXInterval.Contents.Length * settings.WProfileTable_HText;
                                            //Tipo de letra
                                            textXInterval.TextStyleId = textStyleRomans2;
                                            //Dibujar en el punto de insercion:
                                            btr.AppendEntity(textXInterval);
                                            tr.AddNewlyCreatedDBObject(textXInterval, true);
                                            Entity lPlaneGridTextAbs = tr.GetObject(textXInterval.ObjectId, OpenMode.ForWrite) as Entity;
                                            ClassAutocad.SetXData(tr, lPlaneGridTextAbs, $"{internalCalc}", rat);
                                            ClassAutocad.SetLayerProperties(lPlaneGridTextAbs, settings.WProfileGrid_TextLayer, settings.GralSetPropLayer);
                                        }
                                    }
                                }
                                if (oleDB.IsError)
                                    throw new System.Exception("Configuración cuadricula: Formato de abscisado no válido");
                            }


                            //Número del plano:
                            Point3d planeNumberText;
                            // The plane number goes one box above the top line of the highest grid
                            // drawn for this plane.
                            if (!settings.WProfile_Gradiente || !settings.WProfile_GradienteIndependent)
                            {
                                planeNumberText = new Point3d(ptSheetBase.X, ptSheetBase.Y + ((yMax - yMin + 1) * settings.WProfile_Box), 0);
                            }
                            else
                            {
                                planeNumberText = new Point3d(ptSheetBase.X, yInserGradientPoint + ((yMaxGradient - yMinGradient + 1) * settings.WProfile_Box), 0);
                            }

                            using (MText planeNumberMText = new MText())
                            {
                                planeNumberMText.SetDatabaseDefaults();
                                planeNumberMText.Location = planeNumberText;
                                // The plane number text is twenty times the grid text height.
                                planeNumberMText.TextHeight = settings.WProfileGrid_HText * 20;
                                planeNumberMText.Attachment = AttachmentPoint.BottomLeft;
                                planeNumberMText.Contents = plane.NumPlane.ToString();
                                //Ajustar ancho del texto
                                planeNumberMText.Width = planeNumberMText.Contents.Length * settings.WProfileTable_HText;
                                //Tipo de letra
                                planeNumberMText.TextStyleId = textStyleRomans2;
                                //Dibujar en el punto de insercion:
                                btr.AppendEntity(planeNumberMText);
                                tr.AddNewlyCreatedDBObject(planeNumberMText, true);
                                Entity lPlaneGridTextAbs = tr.GetObject(planeNumberMText.ObjectId, OpenMode.ForWrite) as Entity;
                                // The layer properties are fixed here instead of coming from
                                // settings, and they are always applied.
                                ClassAutocad.SetLayerProperties(lPlaneGridTextAbs, "0;2;Continuous;50", true);
                            }
                            //Dibujar tabla evaluacion:
                            Table tablePlan = new Table { Position = ptSheetBase, TableStyle = tableStyleId };
                            tablePlan.SetSize(profileTable.Length, plane.NumLinks + (plane.NumProfiles - 1) + 2);
                            // Row 0 gets no text. Its height comes from
                            // WProfile_ProfileTableSpace.
                            tablePlan.Rows[0].Height = settings.WProfile_ProfileTableSpace;
                            tablePlan.Columns[0].Alignment = CellAlignment.MiddleLeft;
                            tablePlan.Columns[0].Width = settings.WProfile_Box * settings.WProfileTable_WidthTitle;
                            // Column 0 holds each row's title with width factor 1, aligned left.
                            for (int r = 1; r < profileTable.Length; r++)
                            {
                                Cell cell = tablePlan.Cells[r, 0];
                                cell.Contents.Add();
                                cell.Contents[0].TextString = $@"{{\W1;{profileTable[r].Title}}}";
                                cell.Alignment = CellAlignment.MiddleLeft;
                                cell.Borders.Horizontal.Margin = settings.WProfileTable_HText / 2;
                                // Row height is the configured multiple of text height, so
                                // Row_height 3 with HText 2.5 gives 7.5.
                                tablePlan.Rows[r].Height = profileTable[r].Row_height * settings.WProfileTable_HText;
                            }
                            //Insertion point fondos:
                            Point3d endNodePoint = new Point3d();
                            Point3d endAxisPoint = new Point3d();
                            string ID_FROM = null;
                            string[] ATT_BCK_FROM = null;
                            double elevation_BCK_FROM = 0;
                            double elevation_BCK_TO = 0;
                            //Insertion point para crear bloque
                            double XPointCurve = 0;
                            // Walks ListLengthTable and the table columns (column = cellNum + 1)
                            // across all profiles of the plane, including each profile's pad
                            // entry.
                            int cellNum = 0;
                            foreach (Class_WProfile profile in plane.Profiles)
                            {
                                // Reset for each profile. A near-zero height gives the first
                                // leader a lower segment that is not exactly zero.
                                double lowerLineHeight = 1E-07;
                                //Tabla de datos
                                foreach (Class_WLINK link in profile.Links)
                                {
                                    // Column width comes from the same list that moves xAxis, so
                                    // table columns and axis leaders line up.
                                    tablePlan.Columns[cellNum + 1].Width = plane.ListLengthTable[cellNum];
                                    for (int r = 1; r < profileTable.Length; r++)
                                    {
                                        // Rows missing fields, format or orientation, or with a
                                        // non-positive height or width factor, leave their cells
                                        // empty for every link.
                                        if (profileTable[r].Fields != null && profileTable[r].Format != null && profileTable[r].Orientation != null && profileTable[r].Row_height > 0 && profileTable[r].Widt_factor > 0)
                                        {
                                            string valueText = string.Empty;
                                            Cell cellPlan = tablePlan.Cells[r, cellNum + 1];
                                            cellPlan.Contents.Add();
                                            // The orientation must be exactly "HORIZONTAL" or
                                            // "VERTICAL". Any other text adds empty content to the
                                            // cell.
                                            switch (profileTable[r].Orientation)
                                            {
                                                case "HORIZONTAL":
                                                    // The value is looked up by the first field name in
                                                    // the link's stored properties, then formatted with
                                                    // the row's Format.
                                                    valueText = Utilities.GetValueDictionary(link.PropsLink, profileTable[r].Fields[0]);
                                                    (bool isFormatText, string resultText) = Utilities.ConvertToPersonalFormat(valueText, profileTable[r].Format);
                                                    if (!isFormatText) oleDB.AddError($"Hoja [POLYLINES]: Formato no valido en la columna {profileTable[r].Fields[0]} tramo {link.ID}", "FAIL_VALUES", "TABLE_VALUES");
                                                    cellPlan.Contents[0].TextString = $@"{{\W{profileTable[r].Widt_factor};{resultText}}}";
                                                    break;
                                                case "VERTICAL":
                                                    string valueField1 = Utilities.GetValueDictionary(link.PropsLink, profileTable[r].Fields[0]);
                                                    (bool isFormatText1, string resultText1) = Utilities.ConvertToPersonalFormat(valueField1, profileTable[r].Format);
                                                    if (!isFormatText1) oleDB.AddError($"Hoja [POLYLINES]: Formato no valido en la columna {profileTable[r].Fields[0]} tramo {link.ID}", "FAIL_VALUES", "TABLE_VALUES");
                                                    valueField1 = resultText1;
                                                    string valueField2 = Utilities.GetValueDictionary(link.PropsLink, profileTable[r].Fields[1]);
                                                    (bool isFormatText2, string resultText2) = Utilities.ConvertToPersonalFormat(valueField2, profileTable[r].Format);
                                                    if (!isFormatText2) oleDB.AddError($"Hoja [POLYLINES]: Formato no valido en la columna {profileTable[r].Fields[1]} tramo {link.ID}", "FAIL_VALUES", "TABLE_VALUES");
                                                    valueField2 = resultText2;
                                                    // Sets the height of the empty middle paragraph that
                                                    // separates the two values in the rotated cell.
                                                    // Column width 20 and HText 2 give 0.75 × (20 −
                                                    // 3.6667 × 2) = 9.5, divided by 2 is 4.75, which
                                                    // becomes the relative height code \H4.75x.
                                                    double heightTextCalc = 0.75 * (plane.ListLengthTable[cellNum] - 3.6666666666666665 * settings.WProfileTable_HText);
                                                    heightTextCalc = heightTextCalc / settings.WProfileTable_HText;
                                                    valueText = $@"{{\W{profileTable[r].Widt_factor};{valueField1}}}\P{{\H{heightTextCalc.ToString()}x;\P}}{{\W{profileTable[r].Widt_factor};{valueField2}}}";
                                                    // Rotated a quarter turn, so both values read along
                                                    // the column's height.
                                                    cellPlan.Contents[0].Rotation = Math.PI / 2;
                                                    cellPlan.Contents[0].TextString = valueText;
                                                    break;
                                            }
                                        }
                                    }

                                    // Incremented after the cells are filled. Later steps for this
                                    // link use cellNum − 1 to reach its own entry.
                                    cellNum++;
                                    //P. INsersion para texto Perfil
                                    XPointCurve = xCurve;
                                    double XPointCrossing = xCurve;
                                    //Punto de insercion fondo
                                    if (blockTable.Has(settings.WProfileBlockID_Name))
                                    {
                                        Point3d blockInsertionPoint = new Point3d(xCurve, (link.ElevationFrom - yMin) * settings.WProfile_Box + yInserPlanePoint, 0);
                                        BlockTableRecord btrInfo = blockTable[settings.WProfileBlockID_Name].GetObject(OpenMode.ForRead) as BlockTableRecord;
                                        using (BlockReference br = new BlockReference(blockInsertionPoint, btrInfo.ObjectId))
                                        {
                                            br.ScaleFactors = new Scale3d(settings.WProfileBlockID_Scale);
                                            btr.AppendEntity(br);
                                            tr.AddNewlyCreatedDBObject(br, true);

                                            // Only the first non-constant attribute gets the start
                                            // node ID. The break stops after it, so other
                                            // attributes are left out of the reference.
                                            foreach (ObjectId id in btrInfo)
                                            {
                                                DBObject obj = id.GetObject(OpenMode.ForRead);
                                                AttributeDefinition attDef = obj as AttributeDefinition;
                                                // attDef could be null if "obj" is not AttributeDefinition
                                                if (attDef != null && !attDef.Constant)
                                                {
                                                    using (AttributeReference attRef = new AttributeReference())
                                                    {
                                                        attRef.SetAttributeFromBlock(attDef, br.BlockTransform);
                                                        attRef.WidthFactor = settings.WProfileBlockID_WidthFactor;
                                                        attRef.TextString = link.ID_FROM.ToString();
                                                        br.AttributeCollection.AppendAttribute(attRef);
                                                        tr.AddNewlyCreatedDBObject(attRef, true);
                                                        break; // break out of the foreach loop
                                                    }
                                                }
                                            }
                                            Entity lPlaneGridTextInfo = tr.GetObject(br.ObjectId, OpenMode.ForWrite) as Entity;
                                            ClassAutocad.SetXData(tr, lPlaneGridTextInfo, link.ID_FROM, rat);
                                            ClassAutocad.SetLayerProperties(lPlaneGridTextInfo, settings.WProfileBlockID_Layer, settings.GralSetPropLayer);
                                            // Node, info and axis blocks are gathered so they can
                                            // be moved to the top of the draw order once the plane
                                            // is done.
                                            idCol.Add(br.ObjectId);
                                            dcMetrics["WPBlockNum"]++;
                                        }

                                    }

                                    // Non-constant attributes are filled in definition order from
                                    // ATT_BCK_FROM. With "A;B" and three attributes the values are
                                    // A, B and an empty string. Any extra values are ignored.
                                    if (blockTable.Has(settings.WProfileBlockInfo_Name))
                                    {
                                        int i = 0;
                                        Point3d blockInsertionPoint = new Point3d(xCurve, (link.ElevationFrom - yMin) * settings.WProfile_Box + yInserPlanePoint, 0);
                                        BlockTableRecord btrInfo = blockTable[settings.WProfileBlockInfo_Name].GetObject(OpenMode.ForRead) as BlockTableRecord;
                                        using (BlockReference br = new BlockReference(blockInsertionPoint, btrInfo.ObjectId))
                                        {
                                            br.ScaleFactors = new Scale3d(settings.WProfileBlockInfo_Scale);
                                            btr.AppendEntity(br);
                                            tr.AddNewlyCreatedDBObject(br, true);

                                            foreach (ObjectId id in btrInfo)
                                            {
                                                DBObject obj = id.GetObject(OpenMode.ForRead);
                                                AttributeDefinition attDef = obj as AttributeDefinition;
                                                // attDef could be null if "obj" is not AttributeDefinition
                                                if (attDef != null && !attDef.Constant)
                                                {
                                                    using (AttributeReference attRef = new AttributeReference())
                                                    {
                                                        if (i < link.ATT_BCK_FROM.Length)
                                                        {
                                                            attRef.SetAttributeFromBlock(attDef, br.BlockTransform);
                                                            attRef.TextString = link.ATT_BCK_FROM[i];
                                                        }
                                                        else
                                                        {
                                                            attRef.SetAttributeFromBlock(attDef, br.BlockTransform);
                                                            attRef.TextString = "";
                                                        }
                                                        attRef.WidthFactor = settings.WProfileBlockInfo_WidthFactor;
                                                        br.AttributeCollection.AppendAttribute(attRef);
                                                        tr.AddNewlyCreatedDBObject(attRef, true);
                                                        i++;
                                                    }
                                                }
                                            }
                                            Entity lPlaneGridTextInfo = tr.GetObject(br.ObjectId, OpenMode.ForWrite) as Entity;
                                            ClassAutocad.SetXData(tr, lPlaneGridTextInfo, link.ID, rat);
                                            ClassAutocad.SetLayerProperties(lPlaneGridTextInfo, settings.WProfileBlockInfo_Layer, settings.GralSetPropLayer);
                                            idCol.Add(br.ObjectId);
                                        }
                                    }

                                    // When the axis block exists, its dynamic properties shape the
                                    // leader. Otherwise a four-point polyline is drawn instead.
                                    if (blockTable.Has(settings.WProfileAxis_BlockName))
                                    {
                                        Point3d planeNumberLinkNode = new Point3d(xAxis, yInserPlanePoint, 0);
                                        BlockTableRecord btrInfo = blockTable[settings.WProfileAxis_BlockName].GetObject(OpenMode.ForRead) as BlockTableRecord;
                                        using (BlockReference br = new BlockReference(planeNumberLinkNode, btrInfo.ObjectId))
                                        {
                                            br.ScaleFactors = new Scale3d(1);
                                            btr.AppendEntity(br);
                                            tr.AddNewlyCreatedDBObject(br, true);
                                            Entity lPlaneGridTextInfo = tr.GetObject(br.ObjectId, OpenMode.ForWrite) as Entity;
                                            ClassAutocad.SetXData(tr, lPlaneGridTextInfo, link.ID, rat);
                                            ClassAutocad.SetLayerProperties(lPlaneGridTextInfo, settings.WProfileAxis_Layer, settings.GralSetPropLayer);
                                            idCol.Add(br.ObjectId);
                                            // Staggers leaders when columns and profile drift
                                            // apart. With box 10, an aligned link keeps 1E-07. The
                                            // next drifted links get 3.33, then 6.67. The height
                                            // resets once x values match again or once it reaches
                                            // the invert's height above the grid base.
                                            if ((link.InvertFrom - yMin) * settings.WProfile_Box - lowerLineHeight <= 0 || xAxis == xCurve)
                                            {
                                                lowerLineHeight = 1E-07;
                                            }
                                            else
                                            {
                                                lowerLineHeight += (settings.WProfile_Box / 3);
                                            }
                                            double topLine = 1;

                                            // Properties are matched by name. A block without a
                                            // given property keeps that property's default.
                                            DynamicBlockReferencePropertyCollection pc = br.DynamicBlockReferencePropertyCollection;
                                            foreach (DynamicBlockReferenceProperty prop in pc)
                                            {
                                                if (prop.PropertyName == "XHorizontal")
                                                {
                                                    // Horizontal run from the column edge to the profile
                                                    // start. Adding 1E-07 makes the value non-zero when
                                                    // the two x values are equal.
                                                    prop.Value = xAxis - xCurve + 1E-07;
                                                }
                                                else if (prop.PropertyName == "HLowerLine")
                                                {
                                                    prop.Value = lowerLineHeight;
                                                }
                                                else if (prop.PropertyName == "HTopLine")
                                                {
                                                    // The upper segment reaches one drawing unit below
                                                    // the start node's ground point.
                                                    prop.Value = (link.ElevationFrom - yMin) * settings.WProfile_Box - topLine;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if ((link.InvertFrom - yMin) * settings.WProfile_Box - lowerLineHeight <= 0 || xAxis == xCurve)
                                        {
                                            lowerLineHeight = 1E-07;
                                        }
                                        else
                                        {
                                            lowerLineHeight += (settings.WProfile_Box / 3);
                                        }
                                        // The leader goes up from the column edge on the grid
                                        // base, across at lowerLineHeight to the profile's x, then
                                        // up to the node's ground point. xAxis − (xAxis − xCurve)
                                        // is simply xCurve.
                                        Polyline polyline = new Polyline();
                                        Point2d points2D = new Point2d(xAxis, yInserPlanePoint);
                                        polyline.AddVertexAt(0, points2D, 0.0, 0.0, 0.0);
                                        points2D = new Point2d(xAxis, yInserPlanePoint + lowerLineHeight);
                                        polyline.AddVertexAt(1, points2D, 0.0, 0.0, 0.0);
                                        points2D = new Point2d(xAxis - (xAxis - xCurve), yInserPlanePoint + lowerLineHeight);
                                        polyline.AddVertexAt(2, points2D, 0.0, 0.0, 0.0);
                                        points2D = new Point2d(xAxis - (xAxis - xCurve), yInserPlanePoint + (link.ElevationFrom - yMin) * settings.WProfile_Box);
                                        polyline.AddVertexAt(3, points2D, 0.0, 0.0, 0.0);
                                        polyline.SetDatabaseDefaults();
                                        btr.AppendEntity(polyline);
                                        tr.AddNewlyCreatedDBObject(polyline, true);
                                        Entity lPlaneGrid1Cur = tr.GetObject(polyline.ObjectId, OpenMode.ForWrite) as Entity;
                                        ClassAutocad.SetXData(tr, lPlaneGrid1Cur, link.ID, rat);
                                        ClassAutocad.SetLayerProperties(lPlaneGrid1Cur, settings.WProfileAxis_Layer, settings.GralSetPropLayer);
                                        idCol.Add(polyline.ObjectId);
                                    }

                                    // Both running x values move past this link, the axis by its
                                    // column width and the profile by its plan length.
                                    xAxis += plane.ListLengthTable[cellNum - 1];
                                    xCurve += link.Length;
                                    //Punto de insercion fondos:
                                    endNodePoint = new Point3d(xCurve, (link.ElevationTo - yMin) * settings.WProfile_Box + yInserPlanePoint, 0);
                                    endAxisPoint = new Point3d(xAxis, yInserPlanePoint, 0);
                                    // Overwritten by every link, so after the loop they describe
                                    // the profile's final node: ID, info attributes, invert and
                                    // ground level.
                                    ID_FROM = link.ID_TO;
                                    ATT_BCK_FROM = link.ATT_BCK_TO;
                                    elevation_BCK_FROM = link.InvertTo;
                                    elevation_BCK_TO = link.ElevationTo;
                                    /*Polylinea*/
                                    int iPolylineVertex = 0;
                                    Polyline polylineFrom = new Polyline();
                                    // Pipe top line: invert plus diameter at each end and at every
                                    // vertex (ground minus pipe depth, plus diameter). InvertFrom
                                    // 100, diameter 0.2, yMin 95 and box 10 put the start 52 units
                                    // above the grid base.
                                    Point2d pointFrom = new Point2d(XPointCurve, (link.InvertFrom - yMin + link.Diameter) * settings.WProfile_Box + yInserPlanePoint);
                                    polylineFrom.AddVertexAt(iPolylineVertex, pointFrom, 0.0, 0.0, 0.0);
                                    foreach (Class_WVERTICES vertex in link.Vertices)
                                    {
                                        iPolylineVertex++;
                                        pointFrom = new Point2d(XPointCurve + vertex.LENGTH_VERTICE, (vertex.ELEVATION - vertex.DEPTH_PIPE + link.Diameter - yMin) * settings.WProfile_Box +
                                            yInserPlanePoint);
                                        polylineFrom.AddVertexAt(iPolylineVertex, pointFrom, 0.0, 0.0, 0.0);
                                    }
                                    iPolylineVertex++;
                                    // XPointCrossing equals XPointCurve, so this end point shares
                                    // the same x as the invert line's end.
                                    pointFrom = new Point2d(XPointCrossing + link.Length, (link.InvertTo - yMin + link.Diameter) * settings.WProfile_Box + yInserPlanePoint);
                                    polylineFrom.AddVertexAt(iPolylineVertex, pointFrom, 0.0, 0.0, 0.0);
                                    btr.AppendEntity(polylineFrom);
                                    tr.AddNewlyCreatedDBObject(polylineFrom, true);
                                    Entity plineFrom = tr.GetObject(polylineFrom.ObjectId, OpenMode.ForWrite) as Entity;
                                    ClassAutocad.SetXData(tr, plineFrom, link.ID, rat);
                                    ClassAutocad.SetLayerProperties(plineFrom, link.LayerProfile, settings.GralSetPropLayer);

                                    iPolylineVertex = 0;
                                    Polyline polylineTo = new Polyline();
                                    // Invert line along the same x positions, without the
                                    // diameter. Together with the top line it outlines the pipe at
                                    // the vertical exaggeration.
                                    Point2d pointTo = new Point2d(XPointCurve, (link.InvertFrom - yMin) * settings.WProfile_Box + yInserPlanePoint);
                                    polylineTo.AddVertexAt(iPolylineVertex, pointTo, 0.0, 0.0, 0.0);
                                    foreach (Class_WVERTICES vertex in link.Vertices)
                                    {
                                        iPolylineVertex++;
                                        pointTo = new Point2d(XPointCurve + vertex.LENGTH_VERTICE, (vertex.ELEVATION - vertex.DEPTH_PIPE - yMin) * settings.WProfile_Box + yInserPlanePoint);
                                        polylineTo.AddVertexAt(iPolylineVertex, pointTo, 0.0, 0.0, 0.0);
                                    }
                                    iPolylineVertex++;
                                    pointTo = new Point2d(XPointCurve + link.Length, (link.InvertTo - yMin) * settings.WProfile_Box + yInserPlanePoint);
                                    polylineTo.AddVertexAt(iPolylineVertex, pointTo, 0.0, 0.0, 0.0);
                                    btr.AppendEntity(polylineTo);
                                    tr.AddNewlyCreatedDBObject(polylineTo, true);
                                    Entity plineTo = tr.GetObject(polylineTo.ObjectId, OpenMode.ForWrite) as Entity;
                                    ClassAutocad.SetXData(tr, plineTo, link.ID, rat);
                                    ClassAutocad.SetLayerProperties(plineTo, link.LayerProfile, settings.GralSetPropLayer);

                                    // The gradient line passes through GRADIENT_FROM, each
                                    // vertex's GRADIENT and GRADIENT_TO, on whichever grid the
                                    // gradient mode chose.
                                    if (settings.WProfile_Gradiente)
                                    {
                                        int iPolylineVertex1 = 0;
                                        Polyline polylineGradiente = new Polyline();
                                        if (!settings.WProfile_GradienteIndependent)
                                        {
                                            // Shared mode plots gradient values on the elevation
                                            // scale relative to yMin.
                                            Point2d linePoint = new Point2d(XPointCurve, (link.GradienteFrom - yMin) * settings.WProfile_Box + yInserPlanePoint);
                                            polylineGradiente.AddVertexAt(iPolylineVertex1, linePoint, 0.0, 0.0, 0.0);
                                            foreach (Class_WVERTICES vertex in link.Vertices)
                                            {
                                                iPolylineVertex1++;
                                                linePoint = new Point2d(XPointCurve + vertex.LENGTH_VERTICE, (vertex.GRADIENT - yMin) * settings.WProfile_Box + yInserPlanePoint);
                                                polylineGradiente.AddVertexAt(iPolylineVertex1, linePoint, 0.0, 0.0, 0.0);
                                            }
                                            iPolylineVertex1++;
                                            linePoint = new Point2d(XPointCurve + link.Length, (link.GradienteTo - yMin) * settings.WProfile_Box + yInserPlanePoint);
                                            polylineGradiente.AddVertexAt(iPolylineVertex1, linePoint, 0.0, 0.0, 0.0);
                                        }
                                        else
                                        {
                                            // Independent mode plots relative to yMinGradient,
                                            // starting from the base of the gradient grid.
                                            Point2d linePoint = new Point2d(XPointCurve, yInserGradientPoint + ((link.GradienteFrom - yMinGradient) * settings.WProfile_Box));
                                            polylineGradiente.AddVertexAt(iPolylineVertex1, linePoint, 0.0, 0.0, 0.0);
                                            foreach (Class_WVERTICES vertex in link.Vertices)
                                            {
                                                iPolylineVertex1++;
                                                linePoint = new Point2d(XPointCurve + vertex.LENGTH_VERTICE, yInserGradientPoint + ((vertex.GRADIENT - yMinGradient) * settings.WProfile_Box));
                                                polylineGradiente.AddVertexAt(iPolylineVertex1, linePoint, 0.0, 0.0, 0.0);
                                            }
                                            iPolylineVertex1++;
                                            linePoint = new Point2d(XPointCurve + link.Length, yInserGradientPoint + ((link.GradienteTo - yMinGradient) * settings.WProfile_Box));
                                            polylineGradiente.AddVertexAt(iPolylineVertex1, linePoint, 0.0, 0.0, 0.0);

                                        }
                                        btr.AppendEntity(polylineGradiente);
                                        tr.AddNewlyCreatedDBObject(polylineGradiente, true);
                                        Entity plineGradiente = tr.GetObject(polylineGradiente.ObjectId, OpenMode.ForWrite) as Entity;
                                        ClassAutocad.SetXData(tr, plineGradiente, link.ID, rat);
                                        ClassAutocad.SetLayerProperties(plineGradiente, settings.WProfile_GradienteLayer, settings.GralSetPropLayer);

                                    }
                                    // Only vertices whose accessory block exists in the drawing
                                    // get a block. An empty name matches no definition.
                                    foreach (Class_WVERTICES vertex in link.Vertices)
                                    {
                                        if (blockTable.Has(vertex.ACCESSORY_BCK_NAME))
                                        {
                                            Point3d accesoryInsertionPoint;
                                            // Position 1 puts the block on the ground, 2 on the
                                            // pipe top, 3 at the invert. Any other value uses the
                                            // ground.
                                            switch (vertex.ACCESSORY_POSITION)
                                            {
                                                case 1:
                                                    accesoryInsertionPoint = new Point3d(XPointCurve + vertex.LENGTH_VERTICE, (vertex.ELEVATION - yMin) * settings.WProfile_Box + yInserPlanePoint, 0);
                                                    break;
                                                case 2:
                                                    accesoryInsertionPoint = new Point3d(XPointCurve + vertex.LENGTH_VERTICE, (vertex.ELEVATION - vertex.DEPTH_PIPE + link.Diameter - yMin) * settings.WProfile_Box + yInserPlanePoint, 0);
                                                    break;
                                                case 3:
                                                    accesoryInsertionPoint = new Point3d(XPointCurve + vertex.LENGTH_VERTICE, (vertex.ELEVATION - vertex.DEPTH_PIPE - yMin) * settings.WProfile_Box + yInserPlanePoint, 0);
                                                    break;
                                                default:
                                                    accesoryInsertionPoint = new Point3d(XPointCurve + vertex.LENGTH_VERTICE, (vertex.ELEVATION - yMin) * settings.WProfile_Box + yInserPlanePoint, 0);
                                                    break;
                                            }
                                            BlockTableRecord btrVertex = blockTable[vertex.ACCESSORY_BCK_NAME].GetObject(OpenMode.ForRead) as BlockTableRecord;
                                            using (BlockReference brVertex = new BlockReference(accesoryInsertionPoint, btrVertex.ObjectId))
                                            {
                                                // Accessory blocks use the node ID block's scale and
                                                // width factor. Their attributes are filled in order
                                                // from ACCESSORY_BCK_ATTS, with empty strings for
                                                // any extra attributes.
                                                brVertex.ScaleFactors = new Scale3d(settings.WProfileBlockID_Scale);
                                                btr.AppendEntity(brVertex);
                                                tr.AddNewlyCreatedDBObject(brVertex, true);
                                                int i = 0;
                                                foreach (ObjectId id in btrVertex)
                                                {
                                                    DBObject obj = id.GetObject(OpenMode.ForRead);
                                                    AttributeDefinition attDef = obj as AttributeDefinition;
                                                    // attDef could be null if "obj" is not AttributeDefinition
                                                    if (attDef != null && !attDef.Constant)
                                                    {
                                                        using (AttributeReference attRef = new AttributeReference())
                                                        {
                                                            attRef.SetAttributeFromBlock(attDef, brVertex.BlockTransform);
                                                            if (i < vertex.ACCESSORY_BCK_ATTS.Length)
                                                            {
                                                                attRef.TextString = vertex.ACCESSORY_BCK_ATTS[i];
                                                            }
                                                            else
                                                            {
                                                                attRef.TextString = "";
                                                            }
                                                            attRef.WidthFactor = settings.WProfileBlockID_WidthFactor;
                                                            brVertex.AttributeCollection.AppendAttribute(attRef);
                                                            tr.AddNewlyCreatedDBObject(attRef, true);
                                                            i++;
                                                        }
                                                    }
                                                }
                                                Entity lPlaneGridTextInfo = tr.GetObject(brVertex.ObjectId, OpenMode.ForWrite) as Entity;
                                                ClassAutocad.SetXData(tr, lPlaneGridTextInfo, link.ID, rat);
                                                ClassAutocad.SetLayerProperties(lPlaneGridTextInfo, vertex.ACCESSORY_BCK_LAYER, settings.GralSetPropLayer);
                                            }
                                        }
                                    }
                                    // Counted for every link drawn, whichever terrain mode
                                    // follows.
                                    dcMetrics["WPPolylineNum"]++;
                                    dcMetrics["WPPolylineLength"] += link.Length;


                                    // Without interpolation, the terrain joins the start node,
                                    // every vertex and the end node with straight segments, with
                                    // crossing ground points inserted in distance order.
                                    if (!settings.WProfile_InterpolationDraw)
                                    {
                                        int iPolylineVertex2 = 0;
                                        Polyline polylineTerrain = new Polyline();
                                        Point2d linePoint = new Point2d(XPointCurve, (link.ElevationFrom - yMin) * settings.WProfile_Box + yInserPlanePoint);
                                        polylineTerrain.AddVertexAt(iPolylineVertex2, linePoint, 0.0, 0.0, 0.0);
                                        foreach (Class_WVERTICES vertex in link.Vertices)
                                        {
                                            iPolylineVertex2++;
                                            linePoint = new Point2d(XPointCurve + vertex.LENGTH_VERTICE, (vertex.ELEVATION - yMin) * settings.WProfile_Box + yInserPlanePoint);
                                            polylineTerrain.AddVertexAt(iPolylineVertex2, linePoint, 0.0, 0.0, 0.0);
                                            if (settings.WProfile_Cross)
                                            {
                                                foreach (Class_WCROSS cross in link.Cross)
                                                {
                                                    // When the vertex lies past a crossing's distance
                                                    // along the link, the last vertex is swapped
                                                    // for the crossing's ground point and then added
                                                    // back. IsDrawCross stops a crossing from being
                                                    // inserted twice.
                                                    if (vertex.LENGTH_VERTICE > cross.Distance && !cross.IsDrawCross)
                                                    {
                                                        // RemoveVertexAt drops the vertex just added so the
                                                        // crossing point can go before it.
                                                        polylineTerrain.RemoveVertexAt(iPolylineVertex2);
                                                        polylineTerrain.AddVertexAt(iPolylineVertex2, new Point2d(XPointCurve + cross.Distance, (cross.Elevation - yMin) * settings.WProfile_Box + yInserPlanePoint), 0.0, 0.0, 0.0);
                                                        iPolylineVertex2++;
                                                        polylineTerrain.AddVertexAt(iPolylineVertex2, linePoint, 0.0, 0.0, 0.0);
                                                        cross.IsDrawCross = true;
                                                    }
                                                }
                                            }

                                        }
                                        if (settings.WProfile_Cross)
                                        {
                                            // Crossings beyond the last vertex go in before the
                                            // end point. The block code below runs for every
                                            // crossing of the link, whether it was inserted here
                                            // or during the vertex loop.
                                            foreach (Class_WCROSS cross in link.Cross)
                                            {
                                                // Crossings past the last vertex go in before the end point.
                                                if (!cross.IsDrawCross)
                                                {
                                                    iPolylineVertex2++;
                                                    polylineTerrain.AddVertexAt(iPolylineVertex2, new Point2d(XPointCurve + cross.Distance, (cross.Elevation - yMin) * settings.WProfile_Box + yInserPlanePoint), 0.0, 0.0, 0.0);
                                                    cross.IsDrawCross = true;
                                                }
                                                // Pipe invert at the crossing by linear
                                                // interpolation between the two end inverts. Length
                                                // 100, InvertFrom 10, InvertTo 8 and distance 25
                                                // give 75 × 2 / 100 + 8 = 9.5.
                                                double profileElevation = ((link.Length - cross.Distance) * (link.InvertFrom - link.InvertTo) / link.Length) + link.InvertTo;
                                                // The crossing's own invert is its ground elevation
                                                // minus its depth. Its block is inserted at that
                                                // level.
                                                double crossInvert = cross.Elevation - cross.Depth;
                                                Point3d crossInsertionPoint = new Point3d(XPointCrossing + cross.Distance, (crossInvert - yMin) * settings.WProfile_Box + yInserPlanePoint, 0);
                                                if (blockTable.Has(cross.BlockName))
                                                {
                                                    BlockTableRecord btrCross = blockTable[cross.BlockName].GetObject(OpenMode.ForRead) as BlockTableRecord;
                                                    using (BlockReference brCross = new BlockReference(crossInsertionPoint, btrCross.ObjectId))
                                                    {
                                                        // Only the Y scale is multiplied by box, matching
                                                        // the vertical exaggeration used for elevations.
                                                        // Diameter 0.3 with box 10 gives scale (0.3, 3,
                                                        // 0.3).
                                                        brCross.ScaleFactors = new Scale3d(cross.Diameter, cross.Diameter * settings.WProfile_Box, cross.Diameter);
                                                        btr.AppendEntity(brCross);
                                                        tr.AddNewlyCreatedDBObject(brCross, true);
                                                        Entity lPlaneGridTextInfoCross = tr.GetObject(brCross.ObjectId, OpenMode.ForWrite) as Entity;
                                                        ClassAutocad.SetXData(tr, lPlaneGridTextInfoCross, cross.IdCross, rat);
                                                        ClassAutocad.SetLayerProperties(lPlaneGridTextInfoCross, cross.BlockLayer, settings.GralSetPropLayer);
                                                        dcMetrics["WPCrossNum"]++;
                                                    }
                                                }

                                                // The info block sits one crossing diameter above
                                                // the crossing invert.
                                                Point3d infoCrossInsertionPoint = new Point3d(XPointCrossing + cross.Distance, (crossInvert + cross.Diameter - yMin) * settings.WProfile_Box + yInserPlanePoint, 0);
                                                if (blockTable.Has(settings.WProfile_Cross_BckInfo))
                                                {
                                                    // Semicolon-separated attribute texts for the
                                                    // crossing's info block, filled into non-constant
                                                    // attributes in order.
                                                    string[] attsBlockInfoInvert = cross.AttsBlockInfoCross.Trim().Split(';');
                                                    int i = 0;
                                                    BlockTableRecord btrInfoCross = blockTable[settings.WProfile_Cross_BckInfo].GetObject(OpenMode.ForRead) as BlockTableRecord;
                                                    using (BlockReference brInfoCross = new BlockReference(infoCrossInsertionPoint, btrInfoCross.ObjectId))
                                                    {
                                                        int numChars = 0;
                                                        brInfoCross.ScaleFactors = new Scale3d(settings.WProfile_Cross_BckInfoScale);
                                                        btr.AppendEntity(brInfoCross);
                                                        tr.AddNewlyCreatedDBObject(brInfoCross, true);
                                                        Entity lPlaneGridTextInfoCrossBck = tr.GetObject(brInfoCross.ObjectId, OpenMode.ForWrite) as Entity;
                                                        ClassAutocad.SetXData(tr, lPlaneGridTextInfoCrossBck, cross.IdCross, rat);
                                                        ClassAutocad.SetLayerProperties(lPlaneGridTextInfoCrossBck, settings.WProfile_Cross_BckInfoLayer, settings.GralSetPropLayer);
                                                        foreach (ObjectId id in btrInfoCross)
                                                        {
                                                            DBObject obj = id.GetObject(OpenMode.ForRead);
                                                            AttributeDefinition attDef = obj as AttributeDefinition;
                                                            // attDef could be null if "obj" is not AttributeDefinition
                                                            if (attDef != null && !attDef.Constant)
                                                            {
                                                                using (AttributeReference attRef = new AttributeReference())
                                                                {
                                                                    if (i < attsBlockInfoInvert.Length)
                                                                    {
                                                                        attRef.SetAttributeFromBlock(attDef, brInfoCross.BlockTransform);
                                                                        attRef.WidthFactor = settings.WProfile_Cross_BckInfoWFactor;
                                                                        string textInfo = attsBlockInfoInvert[i];
                                                                        // The tokens {CBCross} and {CBProfile} are replaced
                                                                        // by the crossing invert and the interpolated pipe
                                                                        // invert, each rounded to two decimals.
                                                                        textInfo = textInfo.Replace("{CBCross}", Math.Round(crossInvert, 2).ToString());
                                                                        textInfo = textInfo.Replace("{CBProfile}", Math.Round(profileElevation, 2).ToString());
                                                                        attRef.TextString = textInfo;
                                                                        // The longest attribute text sets the length of the
                                                                        // block's horizontal leader.
                                                                        if (numChars < textInfo.Length) numChars = textInfo.Length;
                                                                        brInfoCross.AttributeCollection.AppendAttribute(attRef);
                                                                        tr.AddNewlyCreatedDBObject(attRef, true);
                                                                    }
                                                                    else
                                                                    {
                                                                        attRef.SetAttributeFromBlock(attDef, brInfoCross.BlockTransform);
                                                                        attRef.WidthFactor = settings.WProfile_Cross_BckInfoWFactor;
                                                                        attRef.TextString = "";
                                                                        if (numChars < attRef.TextString.Length) numChars = attRef.TextString.Length;
                                                                        brInfoCross.AttributeCollection.AppendAttribute(attRef);
                                                                        tr.AddNewlyCreatedDBObject(attRef, true);
                                                                    }
                                                                    i++;
                                                                }
                                                            }
                                                        }
                                                        DynamicBlockReferencePropertyCollection pc = brInfoCross.DynamicBlockReferencePropertyCollection;
                                                        foreach (DynamicBlockReferenceProperty prop in pc)
                                                        {
                                                            if (prop.PropertyName == "HorizontalLine")
                                                            {
                                                                // Width factor 0.8, longest text of 11 characters
                                                                // and scale 1 give (0.8 − 0.05) × 10 × 1 = 7.5.
                                                                prop.Value = ((settings.WProfile_Cross_BckInfoWFactor - 0.05) * (numChars - 1)) * settings.WProfile_Cross_BckInfoScale;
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
                                                }

                                            }
                                        }
                                        iPolylineVertex2++;
                                        // Closes the terrain at the end node's ground elevation,
                                        // one link length from the start.
                                        linePoint = new Point2d(XPointCurve + link.Length, (link.ElevationTo - yMin) * settings.WProfile_Box + yInserPlanePoint);
                                        polylineTerrain.AddVertexAt(iPolylineVertex2, linePoint, 0.0, 0.0, 0.0);
                                        btr.AppendEntity(polylineTerrain);
                                        tr.AddNewlyCreatedDBObject(polylineTerrain, true);
                                        Entity plineTerrain = tr.GetObject(polylineTerrain.ObjectId, OpenMode.ForWrite) as Entity;
                                        ClassAutocad.SetXData(tr, plineTerrain, link.ID, rat);
                                        ClassAutocad.SetLayerProperties(plineTerrain, link.LayerTopo, settings.GralSetPropLayer);
                                    }
                                    else
                                    {
                                        // A fresh triangulation is built from all topography rows
                                        // for each link drawn.
                                        ClassTopography topography = new ClassTopography();
                                        (Delaunator delaunator, IPoint[] crossings, double[] values) = topography.CreateDelaunator(topographyRows);
                                        List<ClassSpatialAnalysis.Point> points3D = new List<ClassSpatialAnalysis.Point>();
                                        Polyline polyline = new Polyline();
                                        int indexU = 0;
                                        // points3D holds the plan positions with node and vertex
                                        // elevations. The polyline holds the same points in plan
                                        // only and is used for sampling along the link.
                                        points3D.Add(new ClassSpatialAnalysis.Point(link.X_COORD_FROM, link.Y_COORD_FROM, link.ElevationFrom));
                                        //Agregar punto del tramo de tubería:
                                        Point2d points2D = new Point2d(link.X_COORD_FROM, link.Y_COORD_FROM);
                                        polyline.AddVertexAt(indexU, points2D, 0.0, 0.0, 0.0);
                                        // The link's vertices are queried again in INDEX_V order
                                        // for their plan coordinates and elevations.
                                        oleDB.CreateDataSet(@"SELECT ID, INDEX_V, X_COORD, Y_COORD, ELEVATION FROM [VERTICES$] WHERE ID = '" + link.ID.Replace("'", "''") + "' ORDER BY INDEX_V ASC;");
                                        vertexsTable = oleDB.MyDataSet.Tables[0].Rows;
                                        foreach (DataRow rowVertex in vertexsTable)
                                        {
                                            points3D.Add(new ClassSpatialAnalysis.Point(Convert.ToDouble(rowVertex["X_COORD"]), Convert.ToDouble(rowVertex["Y_COORD"]), Convert.ToDouble(rowVertex["ELEVATION"])));
                                            indexU++;
                                            points2D = new Point2d(Convert.ToDouble(rowVertex["X_COORD"]), Convert.ToDouble(rowVertex["Y_COORD"]));
                                            polyline.AddVertexAt(indexU, points2D, 0.0, 0.0, 0.0);
                                        }
                                        points3D.Add(new ClassSpatialAnalysis.Point(link.X_COORD_TO, link.Y_COORD_TO, link.ElevationTo));
                                        indexU++;
                                        points2D = new Point2d(link.X_COORD_TO, link.Y_COORD_TO);
                                        polyline.AddVertexAt(indexU, points2D, 0.0, 0.0, 0.0);
                                        //Dibujar línea de terreno interpolada:
                                        Polyline polylineInterpol = new Polyline();
                                        // Walks along the plan polyline in steps of
                                        // InterpolationDistance, sampling the surface at each
                                        // step. A non-positive step would never move distanceInter
                                        // forward.
                                        double distanceInter = 0;
                                        double sampleElevation = -9999;
                                        int segmentIndex = 0;
                                        // totalLength is the running distance from the start to
                                        // the end of the current segment. It decides when a
                                        // segment end vertex is added.
                                        double totalLength = ClassSpatialAnalysis.Geometry.Distancia(points3D[segmentIndex], points3D[segmentIndex + 1]);
                                        int v = 0;
                                        polylineInterpol.AddVertexAt(v, new Point2d(XPointCurve, (link.ElevationFrom - yMin) * settings.WProfile_Box + yInserPlanePoint), 0.0, 0.0, 0.0);
                                        while (distanceInter < polyline.Length)
                                        {
                                            // When the walk passes a segment end, that vertex's
                                            // own elevation is added before the next sample. Only
                                            // one segment is advanced per step.
                                            if (distanceInter > totalLength)
                                            {
                                                v++;
                                                polylineInterpol.AddVertexAt(v, new Point2d(XPointCurve + totalLength, (points3D[segmentIndex + 1].z - yMin) * settings.WProfile_Box + yInserPlanePoint), 0.0, 0.0, 0.0);
                                                segmentIndex++;
                                                totalLength += ClassSpatialAnalysis.Geometry.Distancia(points3D[segmentIndex], points3D[segmentIndex + 1]);
                                            }
                                            if (settings.WProfile_Cross)
                                            {
                                                foreach (Class_WCROSS cross in link.Cross)
                                                {
                                                    // Crossings are inserted once the walk passes their
                                                    // distance. Their blocks and info labels are drawn
                                                    // here, as in the straight-line terrain path.
                                                    if (distanceInter > cross.Distance && !cross.IsDrawCross)
                                                    {
                                                        v++;
                                                        polylineInterpol.AddVertexAt(v, new Point2d(XPointCurve + cross.Distance, (cross.Elevation - yMin) * settings.WProfile_Box + yInserPlanePoint), 0.0, 0.0, 0.0);
                                                        double crossInvert = cross.Elevation - cross.Depth;
                                                        double profileElevation = ((link.Length - cross.Distance) * (link.InvertFrom - link.InvertTo) / link.Length) + link.InvertTo;
                                                        Point3d crossInsertionPoint = new Point3d(XPointCrossing + cross.Distance, (crossInvert - yMin) * settings.WProfile_Box + yInserPlanePoint, 0);
                                                        if (blockTable.Has(cross.BlockName))
                                                        {
                                                            BlockTableRecord btrCross = blockTable[cross.BlockName].GetObject(OpenMode.ForRead) as BlockTableRecord;
                                                            using (BlockReference brCross = new BlockReference(crossInsertionPoint, btrCross.ObjectId))
                                                            {
                                                                brCross.ScaleFactors = new Scale3d(cross.Diameter, cross.Diameter * settings.WProfile_Box, cross.Diameter);
                                                                btr.AppendEntity(brCross);
                                                                tr.AddNewlyCreatedDBObject(brCross, true);
                                                                Entity lPlaneGridTextInfoCross = tr.GetObject(brCross.ObjectId, OpenMode.ForWrite) as Entity;
                                                                ClassAutocad.SetXData(tr, lPlaneGridTextInfoCross, cross.IdCross, rat);
                                                                ClassAutocad.SetLayerProperties(lPlaneGridTextInfoCross, cross.BlockLayer, settings.GralSetPropLayer);
                                                                dcMetrics["WPCrossNum"]++;
                                                            }
                                                        }

                                                        Point3d infoCrossInsertionPoint = new Point3d(XPointCrossing + cross.Distance, (crossInvert + cross.Diameter - yMin) * settings.WProfile_Box + yInserPlanePoint, 0);
                                                        if (blockTable.Has(settings.WProfile_Cross_BckInfo))
                                                        {
                                                            string[] attsBlockInfoInvert = cross.AttsBlockInfoCross.Trim().Split(';');
                                                            int i = 0;
                                                            BlockTableRecord btrInfoCross = blockTable[settings.WProfile_Cross_BckInfo].GetObject(OpenMode.ForRead) as BlockTableRecord;
                                                            using (BlockReference brInfoCross = new BlockReference(infoCrossInsertionPoint, btrInfoCross.ObjectId))
                                                            {
                                                                int numChars = 0;
                                                                brInfoCross.ScaleFactors = new Scale3d(settings.WProfile_Cross_BckInfoScale);
                                                                btr.AppendEntity(brInfoCross);
                                                                tr.AddNewlyCreatedDBObject(brInfoCross, true);
                                                                Entity lPlaneGridTextInfoCrossBck = tr.GetObject(brInfoCross.ObjectId, OpenMode.ForWrite) as Entity;
                                                                ClassAutocad.SetXData(tr, lPlaneGridTextInfoCrossBck, cross.IdCross, rat);
                                                                ClassAutocad.SetLayerProperties(lPlaneGridTextInfoCrossBck, settings.WProfile_Cross_BckInfoLayer, settings.GralSetPropLayer);
                                                                foreach (ObjectId id in btrInfoCross)
                                                                {
                                                                    DBObject obj = id.GetObject(OpenMode.ForRead);
                                                                    AttributeDefinition attDef = obj as AttributeDefinition;
                                                                    // attDef could be null if "obj" is not AttributeDefinition
                                                                    if (attDef != null && !attDef.Constant)
                                                                    {
                                                                        using (AttributeReference attRef = new AttributeReference())
                                                                        {
                                                                            if (i < attsBlockInfoInvert.Length)
                                                                            {
                                                                                attRef.SetAttributeFromBlock(attDef, brInfoCross.BlockTransform);
                                                                                attRef.WidthFactor = settings.WProfile_Cross_BckInfoWFactor;
                                                                                string textInfo = attsBlockInfoInvert[i];
                                                                                textInfo = textInfo.Replace("{CBCross}", Math.Round(crossInvert, 2).ToString());
                                                                                textInfo = textInfo.Replace("{CBProfile}", Math.Round(profileElevation, 2).ToString());
                                                                                attRef.TextString = textInfo;
                                                                                if (numChars < textInfo.Length) numChars = textInfo.Length;
                                                                                brInfoCross.AttributeCollection.AppendAttribute(attRef);
                                                                                tr.AddNewlyCreatedDBObject(attRef, true);
                                                                            }
                                                                            else
                                                                            {
                                                                                attRef.SetAttributeFromBlock(attDef, brInfoCross.BlockTransform);
                                                                                attRef.WidthFactor = settings.WProfile_Cross_BckInfoWFactor;
                                                                                attRef.TextString = "";
                                                                                if (numChars < attRef.TextString.Length) numChars = attRef.TextString.Length;
                                                                                brInfoCross.AttributeCollection.AppendAttribute(attRef);
                                                                                tr.AddNewlyCreatedDBObject(attRef, true);
                                                                            }
                                                                            i++;
                                                                        }
                                                                    }
                                                                }
                                                                DynamicBlockReferencePropertyCollection pc = brInfoCross.DynamicBlockReferencePropertyCollection;
                                                                foreach (DynamicBlockReferenceProperty prop in pc)
                                                                {
                                                                    if (prop.PropertyName == "HorizontalLine")
                                                                    {
                                                                        prop.Value = ((settings.WProfile_Cross_BckInfoWFactor - 0.05) * (numChars - 1)) * settings.WProfile_Cross_BckInfoScale;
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
                                                        }
                                                        cross.IsDrawCross = true;
                                                    }
                                                }
                                            }
                                            // Samples the triangulated surface below the plan
                                            // point at the current distance.
                                            Point3d p0 = polyline.GetPointAtDist(distanceInter);
                                            double[] PointValue = { p0.X, p0.Y, -9999 };
                                            sampleElevation = topography.CalculateZ(delaunator, crossings, values, PointValue);
                                            // A result equal to the sentinel passed in as Z adds
                                            // no vertex at this step.
                                            if (sampleElevation != -9999)
                                            {
                                                v++;
                                                polylineInterpol.AddVertexAt(v, new Point2d(XPointCurve + distanceInter, (sampleElevation - yMin) * settings.WProfile_Box + yInserPlanePoint), 0.0, 0.0, 0.0);
                                            }
                                            distanceInter += settings.WProfile_InterpolationDistance;
                                        }
                                        // The interpolated line always ends at the end node's
                                        // ground elevation.
                                        v++;
                                        polylineInterpol.AddVertexAt(v, new Point2d(XPointCurve + polyline.Length, (link.ElevationTo - yMin) * settings.WProfile_Box + yInserPlanePoint), 0.0, 0.0, 0.0);
                                        polylineInterpol.SetDatabaseDefaults();
                                        btr.AppendEntity(polylineInterpol);
                                        tr.AddNewlyCreatedDBObject(polylineInterpol, true);
                                        Entity pInterpol = tr.GetObject(polylineInterpol.ObjectId, OpenMode.ForWrite) as Entity;
                                        ClassAutocad.SetXData(tr, pInterpol, link.ID, rat);
                                        ClassAutocad.SetLayerProperties(pInterpol, link.LayerTopo, settings.GralSetPropLayer);
                                    }
                                }

                                //Bloques en el punto final del perfil:
                                if (blockTable.Has(settings.WProfileBlockID_Name))
                                {
                                    // Drawn once per profile at the final node, using the last
                                    // link's ID_TO and ground point.
                                    BlockTableRecord btrInfo = blockTable[settings.WProfileBlockID_Name].GetObject(OpenMode.ForRead) as BlockTableRecord;
                                    using (BlockReference br = new BlockReference(endNodePoint, btrInfo.ObjectId))
                                    {
                                        br.ScaleFactors = new Scale3d(settings.WProfileBlockID_Scale);
                                        btr.AppendEntity(br);
                                        tr.AddNewlyCreatedDBObject(br, true);

                                        foreach (ObjectId id in btrInfo)
                                        {
                                            DBObject obj = id.GetObject(OpenMode.ForRead);
                                            AttributeDefinition attDef = obj as AttributeDefinition;
                                            // attDef could be null if "obj" is not AttributeDefinition
                                            if (attDef != null && !attDef.Constant)
                                            {
                                                using (AttributeReference attRef = new AttributeReference())
                                                {
                                                    attRef.SetAttributeFromBlock(attDef, br.BlockTransform);
                                                    attRef.WidthFactor = settings.WProfileBlockID_WidthFactor;
                                                    attRef.TextString = ID_FROM;
                                                    br.AttributeCollection.AppendAttribute(attRef);
                                                    tr.AddNewlyCreatedDBObject(attRef, true);
                                                    break; // break out of the foreach loop
                                                }
                                            }
                                        }
                                        Entity lPlaneGridTextInfo = tr.GetObject(br.ObjectId, OpenMode.ForWrite) as Entity;
                                        ClassAutocad.SetXData(tr, lPlaneGridTextInfo, ID_FROM, rat);
                                        ClassAutocad.SetLayerProperties(lPlaneGridTextInfo, settings.WProfileBlockID_Layer, settings.GralSetPropLayer);
                                        idCol.Add(br.ObjectId);
                                        dcMetrics["WPBlockNum"]++;
                                    }

                                }

                                if (blockTable.Has(settings.WProfileBlockInfo_Name))
                                {
                                    int i = 0;
                                    BlockTableRecord btrInfo = blockTable[settings.WProfileBlockInfo_Name].GetObject(OpenMode.ForRead) as BlockTableRecord;
                                    using (BlockReference br = new BlockReference(endNodePoint, btrInfo.ObjectId))
                                    {
                                        br.ScaleFactors = new Scale3d(settings.WProfileBlockInfo_Scale);
                                        btr.AppendEntity(br);
                                        tr.AddNewlyCreatedDBObject(br, true);

                                        foreach (ObjectId id in btrInfo)
                                        {
                                            DBObject obj = id.GetObject(OpenMode.ForRead);
                                            AttributeDefinition attDef = obj as AttributeDefinition;
                                            // attDef could be null if "obj" is not AttributeDefinition
                                            if (attDef != null && !attDef.Constant)
                                            {
                                                using (AttributeReference attRef = new AttributeReference())
                                                {
                                                    // Filled from the last link's ATT_BCK_TO, which was
                                                    // kept in ATT_BCK_FROM after the link loop.
                                                    if (i < ATT_BCK_FROM.Length)
                                                    {
                                                        attRef.SetAttributeFromBlock(attDef, br.BlockTransform);
                                                        attRef.TextString = ATT_BCK_FROM[i];
                                                    }
                                                    else
                                                    {
                                                        attRef.SetAttributeFromBlock(attDef, br.BlockTransform);
                                                        attRef.TextString = "";
                                                    }
                                                    attRef.WidthFactor = settings.WProfileBlockInfo_WidthFactor;
                                                    br.AttributeCollection.AppendAttribute(attRef);
                                                    tr.AddNewlyCreatedDBObject(attRef, true);
                                                    i++;
                                                }
                                            }
                                        }
                                        Entity lPlaneGridTextInfo = tr.GetObject(br.ObjectId, OpenMode.ForWrite) as Entity;
                                        ClassAutocad.SetXData(tr, lPlaneGridTextInfo, ID_FROM, rat);
                                        ClassAutocad.SetLayerProperties(lPlaneGridTextInfo, settings.WProfileBlockInfo_Layer, settings.GralSetPropLayer);
                                    }
                                }

                                // The closing leader starts at the column edge after the profile's
                                // last link and reaches up to the final node's ground level.
                                if (blockTable.Has(settings.WProfileAxis_BlockName))
                                {
                                    BlockTableRecord btrInfo = blockTable[settings.WProfileAxis_BlockName].GetObject(OpenMode.ForRead) as BlockTableRecord;
                                    using (BlockReference br = new BlockReference(endAxisPoint, btrInfo.ObjectId))
                                    {
                                        br.ScaleFactors = new Scale3d(1);
                                        btr.AppendEntity(br);
                                        tr.AddNewlyCreatedDBObject(br, true);
                                        Entity lPlaneGridTextInfo = tr.GetObject(br.ObjectId, OpenMode.ForWrite) as Entity;
                                        ClassAutocad.SetXData(tr, lPlaneGridTextInfo, ID_FROM, rat);
                                        ClassAutocad.SetLayerProperties(lPlaneGridTextInfo, settings.WProfileAxis_Layer, settings.GralSetPropLayer);
                                        // Uses the same stagger rule as the leaders for each link,
                                        // based on the last link's end invert.
                                        if ((elevation_BCK_FROM - yMin) * settings.WProfile_Box - lowerLineHeight <= 0 || xAxis == xCurve)
                                        {
                                            lowerLineHeight = 1E-07;
                                        }
                                        else
                                        {
                                            lowerLineHeight += (settings.WProfile_Box / 3);
                                        }
                                        double topLine = 1;
                                        DynamicBlockReferencePropertyCollection pc = br.DynamicBlockReferencePropertyCollection;
                                        foreach (DynamicBlockReferenceProperty prop in pc)
                                        {
                                            if (prop.PropertyName == "XHorizontal")
                                            {
                                                prop.Value = xAxis - xCurve + 1E-07;
                                            }
                                            else if (prop.PropertyName == "HLowerLine")
                                            {
                                                prop.Value = lowerLineHeight;
                                            }
                                            else if (prop.PropertyName == "HTopLine")
                                            {
                                                prop.Value = (elevation_BCK_TO - yMin) * settings.WProfile_Box - topLine;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if ((elevation_BCK_FROM - yMin) * settings.WProfile_Box - lowerLineHeight <= 0 || xAxis == xCurve)
                                    {
                                        lowerLineHeight = 1E-07;
                                    }
                                    else
                                    {
                                        lowerLineHeight += (settings.WProfile_Box / 3);
                                    }
                                    Polyline polyline = new Polyline();
                                    Point2d points2D = new Point2d(xAxis, yInserPlanePoint);
                                    polyline.AddVertexAt(0, points2D, 0.0, 0.0, 0.0);
                                    points2D = new Point2d(xAxis, yInserPlanePoint + lowerLineHeight);
                                    polyline.AddVertexAt(1, points2D, 0.0, 0.0, 0.0);
                                    points2D = new Point2d(xAxis - (xAxis - xCurve), yInserPlanePoint + lowerLineHeight);
                                    polyline.AddVertexAt(2, points2D, 0.0, 0.0, 0.0);
                                    points2D = new Point2d(xAxis - (xAxis - xCurve), yInserPlanePoint + (elevation_BCK_TO - yMin) * settings.WProfile_Box);
                                    polyline.AddVertexAt(3, points2D, 0.0, 0.0, 0.0);
                                    polyline.SetDatabaseDefaults();
                                    btr.AppendEntity(polyline);
                                    tr.AddNewlyCreatedDBObject(polyline, true);
                                    Entity lPlaneGrid1Cur = tr.GetObject(polyline.ObjectId, OpenMode.ForWrite) as Entity;
                                    ClassAutocad.SetXData(tr, lPlaneGrid1Cur, ID_FROM, rat);
                                    ClassAutocad.SetLayerProperties(lPlaneGrid1Cur, settings.WProfileAxis_Layer, settings.GralSetPropLayer);
                                }

                                // The profile's pad column takes the next ListLengthTable entry.
                                // Both running x values skip past it, so the next profile starts
                                // after the gap.
                                tablePlan.Columns[cellNum + 1].Width = plane.ListLengthTable[cellNum];
                                xCurve += plane.ListLengthTable[cellNum];
                                cellNum++;
                                xAxis += plane.ListLengthTable[cellNum - 1];
                            }
                            //Fin crear bloques.
                            cellNum = plane.ListLengthTable.Count - 1;
                            tablePlan.Columns[cellNum + 1].Width = plane.ListLengthTable[cellNum];
                            //Guardar texto en tabla:
                            btr.AppendEntity(tablePlan);
                            tr.AddNewlyCreatedDBObject(tablePlan, true);
                            Entity lPlaneGridResume = tr.GetObject(tablePlan.ObjectId, OpenMode.ForWrite) as Entity;
                            ClassAutocad.SetXData(tr, lPlaneGridResume, "Tabla perfil TOOLCAZ", rat);
                            ClassAutocad.SetLayerProperties(lPlaneGridResume, settings.WProfileTable_Layer, settings.GralSetPropLayer);
                            //Dibujador:
                            drawOrderTable.MoveToTop(idCol);
                            // The next plane starts five boxes to the right of this plane's grid,
                            // at the same Y.
                            ptSheetBase = new Point3d(ptSheetBase.X + (5 * settings.WProfile_Box) + internalWidth, ptSheetBase.Y, 0);
                        }
                        // Cells whose value did not fit their FORMAT were recorded above: code "2" saves the report.
                        if (oleDB.IsError) throw new System.Exception("2");
                        // The only commit. Every plane becomes part of the drawing together or not
                        // at all.
                        tr.Commit();
                    }
                }
                // Counts interpolated runs, not links, and only when the run reaches this point
                // without an exception.
                if (settings.WProfile_InterpolationDraw) dcMetrics["WPInterpolationNum"]++;
            }
            catch (System.Exception exp)
            {
                // Turns the coded exception messages into user messages. Any other message, such
                // as grid format errors or library exceptions, reaches the default branch.
                switch (exp.Message)
                {
                    case "1":
                        MessageBox.Show("Error al leer el archivo de Excel", "Error",
                                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    case "2":
                        // Validation errors collected in oleDB are written to the report file, and
                        // its path is shown in a dialog and in the editor.
                        oleDB.SaveReport();
                        MessageBox.Show("Error al dibujar el archivo de Excel, verifique el archivo reporte de la ruta: \n" + oleDB.FilePathReport, "Advertencia",
                                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        ed.WriteMessage("\nArchivo reporte: {0}", oleDB.FilePathReport);
                        break;
                    case "3":
                        oleDB.SaveReport();
                        MessageBox.Show("Error en la estructura del archivo de Excel, verifique el archivo reporte de la ruta: \n" + oleDB.FilePathReport, "Error",
                                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        ed.WriteMessage("\nArchivo reporte: {0}", oleDB.FilePathReport);
                        break;
                    case "4":
                        MessageBox.Show("*****Cancelado por el usuario*****", "Advertencia",
                                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                        ed.WriteMessage("\n*****Cancelado por el usuario*****");
                        break;
                    // Used when a message was already shown or the point prompt was cancelled, so
                    // nothing more is displayed.
                    case "7":
                        break;
                    default:
                        // Shows the exception text as it is, including the grid format errors
                        // thrown with readable messages.
                        MessageBox.Show(exp.Message);
                        break;
                }
            }
            finally
            {
                // Sends the metrics counted so far, including those from a run stopped partway.
                ClassLicenseToolcaz.ToolcazUpdateMetrics_WIN(dcMetrics);
                progressMeter.Stop();
                progressMeter.Dispose();
                // Closes the connection before deleting the copy it was reading.
                oleDB.CloseConnection();
                Utilities.DeleteCopyFile(copyFilePath);
                // Unregisters the message filter added at the start.
                System.Windows.Forms.Application.RemoveMessageFilter(mf);
                ed.WriteMessage("\nReporte: {0}", "Proceso terminado!!!");
            }
        }
    }
}
