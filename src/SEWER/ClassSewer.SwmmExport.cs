/*
 * Builds a stormwater model input file (.inp) for SWMM from a user-chosen Excel workbook. All of
 * the work runs in one AutoCAD command method. The workbook is copied, and the copy is read sheet
 * by sheet through ClassOLEDB: each sheet's columns are checked, then queried, then checked value
 * by value, and every problem is collected in ExcelObj's error state. Junction rows and flagged
 * start conduits are merged into a node list (listMHs), and that list decides which junctions are
 * written and which numbered split nodes are added. Every section is built as text in
 * StringBuilders, with three side buffers spliced in later, and the file is written in a single
 * call. Failures travel as exceptions whose messages are short codes, and the catch block maps
 * each code to a message box; finally always releases the meter, the connection, the copy and the
 * message filter.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using System.Globalization;

using System;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Windows;
using ADB = Autodesk.AutoCAD.DatabaseServices;
using AcWn = Autodesk.AutoCAD.Windows;
using Caldaria.Toolcaz.UTILS;
using static Caldaria.Toolcaz.UTILS.ClassUtility;

namespace Caldaria.Toolcaz.SEWER
{
    public partial class ClassSewer
    {
        /// <summary>
        /// Registers the method as the AutoCAD command TCAZ_SWMM. The whole export, from reading
        /// the workbook to writing the file, happens inside this one call, so the local variables
        /// below carry all of the state between the reading phase and the writing phase.
        /// </summary>
        [CommandMethod("TCAZ_SWMM")]
        public void SewerExportSWMM()
        {

               // The login routine runs first, and the premium check then decides whether the
               // command continues. A non-premium account leaves here before any file, connection
               // or meter exists, so there is nothing to clean up.
               ClassLicenseToolcaz.ToolcazIsLogin();
               if (!ClassLicenseToolcaz.ToolcazAccountIsPremium()) return;
                // Asks the user for the workbook. A null result means no file was chosen, and
                // returning here is enough because nothing has been opened yet.
                var pathFile = Utilities.GetPathFile("Archivo Excel para exportar ALCANTARILLADO a SWMM");
                if (pathFile == null)
                    return;
                // Every query below reads this copy and never the chosen workbook; the finally
                // block deletes the copy. A null copy path ends the command before the try block,
                // so its cleanup never runs on a copy that does not exist.
                string pathFileCopy = Utilities.CreateCopyFile(pathFile);
                if (pathFileCopy == null)
                    return;
                

                 // Opens the copy in read mode. A failure to open is not thrown here: it is
                 // recorded in ExcelObj.IsError, which the first line of the try block turns into
                 // error code "1".
                 var ExcelObj = new ClassOLEDB(pathFileCopy, ClassOLEDB.ModeFile.fileRead);
                    
                    // Only the editor is used afterwards, for command-line messages in the catch
                    // and finally blocks.
                    Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                    Database db = doc.Database;
                    Editor ed = doc.Editor;
                    // This first meter covers only the loading step. The try block stops and
                    // disposes it, then replaces it with a stepped meter for validation; the
                    // finally block disposes whichever meter is current at that point.
                    ProgressMeter progress = new ProgressMeter();

                    progress.Start("Cargando archivo de Excel:");
                    // The filter is added before the long run of queries, which calls DoEvents
                    // between sheets, and it is removed in finally on every path that reaches the
                    // try block.
                    MyMessageFilter filter = new MyMessageFilter();
                
                    System.Windows.Forms.Application.AddMessageFilter(filter);

                    string SQLString;
                    string nameSheet;
                    // memory holds the file text in final section order. The three builders below
                    // are filled while other sections are being written and are appended later at
                    // fixed points, so their contents depend on loops that run earlier in the
                    // write phase.
                    StringBuilder memory = new StringBuilder();
                    // Receives the coordinate lines of the numbered split nodes while the
                    // JUNCTIONS section is built; it is appended at the end of the COORDINATES
                    // section.
                    StringBuilder memory_coord = new StringBuilder();
                    // Receives one inflow line per start conduit during the CONDUITS loop; it is
                    // appended right after the INFLOWS rows that come from the SWMM_INFLOWS sheet.
                    StringBuilder memory_Flows = new StringBuilder();
                    // Receives one dry-weather flow line per start conduit during the CONDUITS
                    // loop; it is appended after the DWF rows that come from the SWMM_DWF sheet.
                    StringBuilder memory_dwf = new StringBuilder();

                    // Each collection is assigned only inside its own sheet's block, after that
                    // sheet exists and passes the column check; the dimensions collection is
                    // filled only when the MAP section is written.
                    DataRowCollection row_swmm_dimensions = null;
                    DataRowCollection row_swmm_options = null;
                    DataRowCollection row_swmm_reports = null;
                    DataRowCollection row_swmm_junctions = null;
                    DataRowCollection row_swmm_outfall = null;
                    DataRowCollection row_swmm_dividers = null;
                    DataRowCollection row_swmm_conduits = null;
                    DataRowCollection row_swmm_storage = null;
                    DataRowCollection row_swmm_pump = null;
                    DataRowCollection row_swmm_inflows = null;
                    DataRowCollection row_swmm_dwf = null;
                    DataRowCollection row_swmm_startlink = null;
                    DataRowCollection row_swmm_vertices = null;
                    // Reused for every sheet. The required column names map to false, and the
                    // extra key ALL_COLUMNS starts as true. After ValidateColumns returns, only
                    // ALL_COLUMNS is read to decide whether the sheet is queried.
                    Dictionary<string, bool> columns ; // Diccionario
                    // Reused for every sheet: it pairs each selected column with a type label
                    // (string, double, integer, or one of these with -null) that ValidateDataSet
                    // checks row by row.
                    Dictionary<string, string> validateVALUEDataset;

                    // This dictionary is passed to the metrics update in finally whatever the
                    // outcome, so the update runs once per command call that gets past the license
                    // and file checks.
                    Dictionary<string,double> dicMetric = new Dictionary<string, double>() { { "SewerSWMM", 0 } };
                    // Stays null until the save dialog returns a stream. The finally block uses
                    // null or non-null to choose between the failure message and the success
                    // message.
                    StreamWriter stream = null;

                    try
                    {
                        // An error recorded while opening the copy becomes code "1", which the
                        // catch block reports as an unreadable Excel file; no sheet is inspected
                        // in that case.
                        if (ExcelObj.IsError) throw new System.Exception("1");
                        bool flagIsCorrect;
                        bool sheetExists;
                        
                        // The loading meter is replaced by a stepped meter, and MeterProgress then
                        // advances it once before each sheet.
                        progress.Stop(); progress.Dispose();
                        progress = new ProgressMeter();
                        progress.SetLimit(10);
                        progress.Start("Validando Excel:");
                        progress.MeterProgress();
                        System.Windows.Forms.Application.DoEvents();
                        
                        #region INICIO VALIDACIÓN DE EXCEL
                        //-------------------------------------------------------
                        //----------------------------- [OPTIONS] HIDRAULICA ----
                        //-------------------------------------------------------
                        nameSheet = "SWMM_DEFAULTS";
                        // The defaults sheet is optional. If it is missing or lacks a column, both
                        // the OPTIONS and the REPORT collections stay unassigned.
                        sheetExists = ExcelObj.ValidateExistSheet(nameSheet);
                        if (sheetExists)
                        {   // Verifica columnas
                            // Three columns are required; ALL_COLUMNS is the summary flag read
                            // back after the check.
                            columns = new Dictionary<string, bool>() { {"SW_SECTION", false}, {"SW_PARAMETER", false}, {"SW_VALUE", false}, { "ALL_COLUMNS", true } };
                            columns = ExcelObj.ValidateColumns(nameSheet, columns);
                            // If the returned dictionary has no ALL_COLUMNS key, TryGetValue
                            // leaves the flag false and the sheet is skipped, as when a column is
                            // missing.
                            columns.TryGetValue("ALL_COLUMNS", out flagIsCorrect);
                            if (flagIsCorrect)
                            {   //------------------ OPTIONS
                                // One sheet holds both option and report settings. The SW_SECTION
                                // value splits them, so this query keeps only rows tagged OPTIONS,
                                // in sheet order, for the [OPTIONS] section.
                                SQLString = @"SELECT
                                    SETTINGS_SW.SW_SECTION AS SW_SECTION,
                                    SETTINGS_SW.SW_PARAMETER AS SW_PARAMETER,
                                    SETTINGS_SW.SW_VALUE AS SW_VALUE
                                FROM [SWMM_DEFAULTS$] SETTINGS_SW WHERE SETTINGS_SW.SW_SECTION = 'OPTIONS';";
                                ExcelObj.CreateDataSet(SQLString);
                                // The rows are taken from the first table immediately after the
                                // query, before the next CreateDataSet call runs.
                                row_swmm_options = ExcelObj.MyDataSet.Tables[0].Rows;
                                //------------------ REPORTS
                                SQLString = @"SELECT
                                    SETTINGS_SW.SW_SECTION AS SW_SECTION,
                                    SETTINGS_SW.SW_PARAMETER AS SW_PARAMETER,
                                    SETTINGS_SW.SW_VALUE AS SW_VALUE
                                FROM [SWMM_DEFAULTS$] SETTINGS_SW WHERE SETTINGS_SW.SW_SECTION = 'REPORT';";
                                // The second query on the same sheet selects rows tagged REPORT,
                                // which are later written as the [REPORT] section.
                                ExcelObj.CreateDataSet(SQLString);
                                row_swmm_reports = ExcelObj.MyDataSet.Tables[0].Rows;
                            }
                        }
                       
                        //-------------------------------------------------------
                        //----------------------------- [JUNCTIONS] -------------
                        //-------------------------------------------------------
                        progress.MeterProgress();
                        System.Windows.Forms.Application.DoEvents();

                        // In the junction query, rows whose ID is null or empty are dropped, so
                        // blank lines at the end of the sheet never become nodes. The elevation
                        // and depth columns are rounded in SQL to three decimals (2534.56789
                        // becomes 2534.568), while X and Y are passed through unrounded.
                        nameSheet = "SWMM_JUNCTION";
                        sheetExists = ExcelObj.ValidateExistSheet(nameSheet);
                        if (sheetExists)
                        {   // Verifica columnas
                            columns = new Dictionary<string, bool>() { { "ID", false }, { "X_COORD", false }, { "Y_COORD", false }, { "INVERT_ELEV", false }, { "MAX_DEPTH", false }, { "INIT_DEPTH", false }, { "S_DEPTH", false }, { "A_PONDED", false }, { "TAG", false }, { "DESCRIPTION", false }, { "ALL_COLUMNS", true } };
                            columns = ExcelObj.ValidateColumns(nameSheet, columns);
                            columns.TryGetValue("ALL_COLUMNS", out flagIsCorrect);
                            if (flagIsCorrect)
                            {   SQLString = @"SELECT
                                    JUNCTS.ID,                                     
                                    JUNCTS.X_COORD, 
                                    JUNCTS.Y_COORD, 
                                    ROUND(JUNCTS.INVERT_ELEV, 3) AS INVERT_ELEV,
                                    ROUND(JUNCTS.MAX_DEPTH, 3) AS MAX_DEPTH,
                                    ROUND(JUNCTS.INIT_DEPTH, 3) AS INIT_DEPTH,
                                    ROUND(JUNCTS.S_DEPTH, 3) AS S_DEPTH,
                                    ROUND(JUNCTS.A_PONDED, 3) AS A_PONDED,
                                    JUNCTS.TAG,
                                    JUNCTS.DESCRIPTION 
                                 FROM [SWMM_JUNCTION$] JUNCTS
                                    WHERE JUNCTS.ID IS NOT NULL AND JUNCTS.ID <> '';";
                                // Queries the junction sheet with blank IDs filtered out and
                                // elevations and depths already rounded.
                                ExcelObj.CreateDataSet(SQLString);
                                row_swmm_junctions = ExcelObj.MyDataSet.Tables[0].Rows;
                                // Fuente verdad //
                                validateVALUEDataset = new Dictionary<string, string>()
                                    { 
                                        { "ID", "string" }, { "X_COORD", "double" }, { "Y_COORD", "double" }, 
                                        { "INVERT_ELEV", "double" }, { "MAX_DEPTH", "double" }, 
                                        { "INIT_DEPTH", "double" }, { "S_DEPTH", "double" }, { "A_PONDED", "double" }, 
                                        { "TAG", "string-null"},{ "DESCRIPTION", "string-null" } 
                                    }; // Diccionario con el tipo de datos de cada columna, si la expresion regular falla entonces es incorrecto
                                // The outcome of this check is not read here. It goes into
                                // ExcelObj's error state, so every later sheet is still checked,
                                // and the single test before writing reports all sheets together.
                                ExcelObj.ValidateDataSet(nameSheet, row_swmm_junctions, validateVALUEDataset);
                            }
                        }
                        
                        //-------------------------------------------------------
                        //----------------------------- [OUTFALLS] --------------
                        //-------------------------------------------------------
                        progress.MeterProgress();
                        System.Windows.Forms.Application.DoEvents();
                        // In the outfall query only the invert is rounded. TYPE_OUTFALL and
                        // TIDE_GATE are required, and STAGE_DATA and ROUTED_TO may be blank;
                        // STAGE_DATA is written only for the FIXED, TIDAL and TIMESERIES types.
                        nameSheet = "SWMM_OUTFALL";
                        sheetExists = ExcelObj.ValidateExistSheet(nameSheet);
                        if (sheetExists)
                        {   // Verifica columnas
                            columns = new Dictionary<string, bool>() { { "ID", false }, { "X_COORD", false }, { "Y_COORD", false }, { "INVERT_ELEV", false }, { "TYPE_OUTFALL", false }, { "STAGE_DATA", false }, { "TIDE_GATE", false }, { "ROUTED_TO", false }, { "TAG", false }, { "DESCRIPTION", false }, { "ALL_COLUMNS", true } };
                            columns = ExcelObj.ValidateColumns(nameSheet, columns);
                            columns.TryGetValue("ALL_COLUMNS", out flagIsCorrect);

                            if (flagIsCorrect)
                            {   SQLString = @"SELECT
                                    OUTFALL.ID,                                     
                                    OUTFALL.X_COORD, 
                                    OUTFALL.Y_COORD, 
                                    ROUND(OUTFALL.INVERT_ELEV,3) AS INVERT_ELEV, 
                                    OUTFALL.TYPE_OUTFALL,
                                    OUTFALL.STAGE_DATA,
                                    OUTFALL.TIDE_GATE,
                                    OUTFALL.ROUTED_TO,
                                    OUTFALL.TAG,
                                    OUTFALL.DESCRIPTION 
                                 FROM [SWMM_OUTFALL$] OUTFALL
                                    WHERE OUTFALL.ID IS NOT NULL AND OUTFALL.ID <> '';";
                                ExcelObj.CreateDataSet(SQLString);
                                row_swmm_outfall = ExcelObj.MyDataSet.Tables[0].Rows;
                                // Fuente verdad //
                                validateVALUEDataset = new Dictionary<string, string>()
                                    { 
                                        { "ID", "string" }, { "X_COORD", "double" }, { "Y_COORD", "double" }, 
                                        { "INVERT_ELEV", "double" }, { "TYPE_OUTFALL", "string" }, 
                                        { "STAGE_DATA", "string-null" }, { "TIDE_GATE", "string" }, 
                                        { "ROUTED_TO", "string-null" }, { "TAG", "string-null"},{ "DESCRIPTION", "string-null" } 
                                    }; // Diccionario con el tipo de datos de cada columna, si la expresion regular falla entonces es incorrecto
                                // Outfall values are checked against their type labels; any
                                // failure is only recorded and is acted on at the final test.
                                ExcelObj.ValidateDataSet(nameSheet, row_swmm_outfall, validateVALUEDataset);
                            }
                        }
                        
                        
                        //-------------------------------------------------------
                        //----------------------------- [DIVIDERS] --------------
                        //-------------------------------------------------------
                        progress.MeterProgress();
                        System.Windows.Forms.Application.DoEvents();
                        // The three weir columns are validated as double-null: the writer reads
                        // them only for dividers of type WEIR, so other divider types may leave
                        // them empty.
                        nameSheet = "SWMM_DIVIDER";
                        sheetExists = ExcelObj.ValidateExistSheet(nameSheet);
                        if (sheetExists)
                        {   // Verifica columnas
                            columns = new Dictionary<string, bool>() { { "ID", false }, { "X_COORD", false }, { "Y_COORD", false }, { "INVERT_ELEV", false }, { "DIVERTED_LINK", false }, { "TYPE_DIVIDER", false }, { "PARAMETER_DIVIDER", false }, { "WEIR_MIN_FLOW", false }, { "WEIR_MAX_DEPTH", false }, { "WEIR_COEFF", false }, { "TAG", false }, { "DESCRIPTION", false }, { "ALL_COLUMNS", true } };
                            columns = ExcelObj.ValidateColumns(nameSheet, columns);
                            columns.TryGetValue("ALL_COLUMNS", out flagIsCorrect);

                            if (flagIsCorrect)
                            {   SQLString = @"SELECT 
                                    DIVIDER.ID,                                    
                                    DIVIDER.X_COORD,
                                    DIVIDER.Y_COORD,
                                    ROUND(DIVIDER.INVERT_ELEV, 3) AS INVERT_ELEV,
                                    DIVIDER.DIVERTED_LINK,
                                    DIVIDER.TYPE_DIVIDER,
                                    DIVIDER.PARAMETER_DIVIDER,
                                    ROUND(DIVIDER.WEIR_MIN_FLOW, 3) AS WEIR_MIN_FLOW,
                                    ROUND(DIVIDER.WEIR_MAX_DEPTH, 3) AS WEIR_MAX_DEPTH,
                                    ROUND(DIVIDER.WEIR_COEFF, 3) AS WEIR_COEFF,
                                    DIVIDER.TAG,
                                    DIVIDER.DESCRIPTION 
                                 FROM [SWMM_DIVIDER$] DIVIDER
                                    WHERE DIVIDER.ID IS NOT NULL AND DIVIDER.ID <> '';";
                                ExcelObj.CreateDataSet(SQLString);
                                row_swmm_dividers = ExcelObj.MyDataSet.Tables[0].Rows;
                                // Fuente verdad //
                                validateVALUEDataset = new Dictionary<string, string>()
                                    { 
                                        { "ID", "string" }, { "X_COORD", "double" }, { "Y_COORD", "double" }, 
                                        { "INVERT_ELEV", "double" }, { "DIVERTED_LINK", "string-null" },
                                        { "TYPE_DIVIDER", "string" }, { "PARAMETER_DIVIDER", "string-null" }, 
                                        { "WEIR_MIN_FLOW", "double-null" }, { "WEIR_MAX_DEPTH", "double-null" }, { "WEIR_COEFF", "double-null" },
                                        { "TAG", "string-null"},{ "DESCRIPTION", "string-null" } 
                                    }; // Diccionario con el tipo de datos de cada columna, si la expresion regular falla entonces es incorrecto
                                // Divider values are checked; failures are recorded for the
                                // combined report.
                                ExcelObj.ValidateDataSet(nameSheet, row_swmm_dividers, validateVALUEDataset);                            
                            }
                        }

                        //-------------------------------------------------------
                        //----------------------------- [STORAGE] ---------------
                        //-------------------------------------------------------
                        progress.MeterProgress();
                        System.Windows.Forms.Application.DoEvents();
                        // All storage numeric columns, including the three function coefficients,
                        // are required doubles, even for tabular storage, which does not use them.
                        // Only TAB_NAME, TAG and DESCRIPTION may be blank.
                        nameSheet = "SWMM_STORAGE";
                        sheetExists = ExcelObj.ValidateExistSheet(nameSheet);
                        if (sheetExists)
                        {   // Verifica columnas
                            columns = new Dictionary<string, bool>() { { "ID", false }, { "X_COORD", false }, { "Y_COORD", false }, { "INVERT_ELEV", false }, { "MAX_DEPTH", false }, { "INIT_DEPTH", false }, { "A_PONDED", false }, { "EVAP_FACTOR", false }, { "SUCTION_HEAD", false }, { "CONDUCTIVITY", false }, { "INIT_DEFICIT", false }, { "STORAGE_CURVE", false }, { "FUNCT_COEFF", false }, { "FUNCT_EXP", false }, { "FUNCT_CONST", false }, { "TAB_NAME", false }, { "TAG", false }, { "DESCRIPTION", false }, { "ALL_COLUMNS", true } };
                            columns = ExcelObj.ValidateColumns(nameSheet, columns);
                            columns.TryGetValue("ALL_COLUMNS", out flagIsCorrect);
                            if (flagIsCorrect)
                            {   
                                SQLString = @"SELECT 
                                    STORAGE.ID,                                    
                                    STORAGE.X_COORD,
                                    STORAGE.Y_COORD,
                                    ROUND(STORAGE.INVERT_ELEV, 3) AS INVERT_ELEV,
                                    ROUND(STORAGE.MAX_DEPTH, 3) AS MAX_DEPTH,
                                    ROUND(STORAGE.INIT_DEPTH, 3) AS INIT_DEPTH,
                                    ROUND(STORAGE.A_PONDED, 3) AS A_PONDED,
                                    ROUND(STORAGE.EVAP_FACTOR, 3) AS EVAP_FACTOR,
                                    ROUND(STORAGE.SUCTION_HEAD, 3) AS SUCTION_HEAD,
                                    ROUND(STORAGE.CONDUCTIVITY, 3) AS CONDUCTIVITY,
                                    ROUND(STORAGE.INIT_DEFICIT, 3) AS INIT_DEFICIT,
                                    STORAGE.STORAGE_CURVE,
                                    ROUND(STORAGE.FUNCT_COEFF, 3) AS FUNCT_COEFF,
                                    ROUND(STORAGE.FUNCT_EXP, 3) AS FUNCT_EXP,
                                    ROUND(STORAGE.FUNCT_CONST, 3) AS FUNCT_CONST,
                                    STORAGE.TAB_NAME,
                                    STORAGE.TAG,
                                    STORAGE.DESCRIPTION 
                                 FROM [SWMM_STORAGE$] STORAGE
                                    WHERE STORAGE.ID IS NOT NULL AND STORAGE.ID <> '';";
                                // Storage rows are loaded with the three-decimal rounding applied
                                // in SQL.
                                ExcelObj.CreateDataSet(SQLString);
                                row_swmm_storage = ExcelObj.MyDataSet.Tables[0].Rows;
                                // Fuente verdad //
                                validateVALUEDataset = new Dictionary<string, string>()
                                    { 
                                        { "ID", "string" }, { "X_COORD", "double" }, { "Y_COORD", "double" }, 
                                        { "INVERT_ELEV", "double" }, { "MAX_DEPTH", "double" },
                                        { "INIT_DEPTH", "double" }, { "A_PONDED", "double" }, 
                                        { "EVAP_FACTOR", "double" }, { "SUCTION_HEAD", "double" }, { "CONDUCTIVITY", "double" },
                                        { "INIT_DEFICIT", "double" }, { "STORAGE_CURVE", "string" }, 
                                        { "FUNCT_COEFF", "double" }, { "FUNCT_EXP", "double" }, { "FUNCT_CONST", "double" },
                                        { "TAB_NAME", "string-null" }, { "TAG", "string-null"},{ "DESCRIPTION", "string-null" } 
                                    }; // Diccionario con el tipo de datos de cada columna, si la expresion regular falla entonces es incorrecto
                                ExcelObj.ValidateDataSet(nameSheet, row_swmm_storage, validateVALUEDataset); 
                            }
                        }


                        //-------------------------------------------------------
                        //----------------------------- [CONDUITS] --------------
                        //-------------------------------------------------------
                        progress.MeterProgress();
                        System.Windows.Forms.Application.DoEvents();
                        // The conduit sheet feeds three outputs: the [CONDUITS] lines, the
                        // [XSECTIONS] lines, and the start-link node logic. START_LINK and BARRELS
                        // must be integers, roughness is rounded to four decimals (0.013462
                        // becomes 0.0135), and INIT_FLOW and MAX_FLOW are not rounded.
                        nameSheet = "SWMM_CONDUIT";
                        sheetExists = ExcelObj.ValidateExistSheet(nameSheet);
                        if (sheetExists)
                        {   // Verifica columnas
                            columns = new Dictionary<string, bool>() { { "ID", false }, { "ID_FROM", false }, { "ID_TO", false }, { "START_LINK", false }, { "LENGTH", false }, { "ROUGHNESS", false }, { "INVERT_FROM", false }, { "INVERT_TO", false }, { "ELEV_FROM", false }, { "ELEV_TO", false }, { "INIT_FLOW", false }, { "MAX_FLOW", false }, { "SHAPE", false }, { "GEOMETRY_1", false }, { "GEOMETRY_2", false }, { "GEOMETRY_3", false }, { "GEOMETRY_4", false }, { "BARRELS", false }, { "TAG", false }, { "DESCRIPTION", false }, { "ALL_COLUMNS", true } };
                            columns = ExcelObj.ValidateColumns(nameSheet, columns);
                            columns.TryGetValue("ALL_COLUMNS", out flagIsCorrect);

                            if (flagIsCorrect)
                            {   SQLString = @"SELECT
                                    CONDUIT.ID,                                     
                                    CONDUIT.ID_FROM, 
                                    CONDUIT.ID_TO, 
                                    CONDUIT.START_LINK, 
                                    ROUND(CONDUIT.LENGTH, 3) AS LENGTH,
                                    ROUND(CONDUIT.ROUGHNESS, 4) AS ROUGHNESS,
                                    ROUND(CONDUIT.INVERT_FROM, 3) AS INVERT_FROM,
                                    ROUND(CONDUIT.INVERT_TO, 3) AS INVERT_TO,
                                    ROUND(CONDUIT.ELEV_FROM, 3) AS ELEV_FROM,
                                    ROUND(CONDUIT.ELEV_TO, 3) AS ELEV_TO,
                                    CONDUIT.INIT_FLOW, 
                                    CONDUIT.MAX_FLOW, 

                                    CONDUIT.SHAPE, 
                                    ROUND(CONDUIT.GEOMETRY_1, 3) AS GEOMETRY_1,
                                    ROUND(CONDUIT.GEOMETRY_2, 3) AS GEOMETRY_2,
                                    ROUND(CONDUIT.GEOMETRY_3, 3) AS GEOMETRY_3,
                                    ROUND(CONDUIT.GEOMETRY_4, 3) AS GEOMETRY_4,
                                    CONDUIT.BARRELS, 

                                    CONDUIT.TAG, 
                                    CONDUIT.DESCRIPTION 
                                 FROM [SWMM_CONDUIT$] CONDUIT
                                    WHERE CONDUIT.ID IS NOT NULL AND CONDUIT.ID <> '';";
                                ExcelObj.CreateDataSet(SQLString);
                                row_swmm_conduits = ExcelObj.MyDataSet.Tables[0].Rows;
                                // Fuente verdad //
                                validateVALUEDataset = new Dictionary<string, string>()
                                    { 
                                        { "ID", "string" }, { "ID_FROM", "string" }, { "ID_TO", "string" }, 
                                        { "START_LINK", "integer" }, { "LENGTH", "double" }, { "ROUGHNESS", "double" }, 
                                        { "INVERT_FROM", "double" }, { "INVERT_TO", "double" }, 
                                        { "ELEV_FROM", "double" }, { "ELEV_TO", "double" }, { "INIT_FLOW", "double" }, 
                                        { "MAX_FLOW", "double" }, { "SHAPE", "string" }, { "GEOMETRY_1", "double" }, 
                                        { "GEOMETRY_2", "double" }, { "GEOMETRY_3", "double" }, { "GEOMETRY_4", "double" }, 
                                        { "BARRELS", "integer" }, { "TAG", "string-null" },
                                        { "DESCRIPTION", "string-null" } 
                                    }; // Diccionario con el tipo de datos de cada columna, si la expresion regular falla entonces es incorrecto
                                // A non-integer START_LINK is caught here. This matters because
                                // the conduit loops later convert it with Convert.ToInt16.
                                ExcelObj.ValidateDataSet(nameSheet, row_swmm_conduits, validateVALUEDataset);
                            }
                        }

                        //-------------------------------------------------------
                        //----------------------------- [FLOW STARTLINK] --------
                        //-------------------------------------------------------
                        progress.MeterProgress();
                        System.Windows.Forms.Application.DoEvents();
                        // Rows are keyed by ID_LINK, which the conduit loop matches against the
                        // conduit's ID. Each row carries the inflow and dry-weather settings
                        // written at that conduit's upstream split node.
                        nameSheet = "SWMM_STARTLINK";
                        sheetExists = ExcelObj.ValidateExistSheet(nameSheet);
                        if (sheetExists)
                        {   // Verifica columnas
                            columns = new Dictionary<string, bool>() { { "ID_LINK", false }, { "INFLOW_BASELINE", false }, { "DWF_BASELINE", false }, { "INFLOW_SCALE_FACTOR", false }, { "INFLOW_BASELINE_PATT", false }, { "INFLOW_TIMESERIES", false }, { "DWF_BASELINE_PATT1", false }, { "DWF_BASELINE_PATT2", false }, { "DWF_BASELINE_PATT3", false }, { "DWF_BASELINE_PATT4", false },  { "ALL_COLUMNS", true } };
                            columns = ExcelObj.ValidateColumns(nameSheet, columns);
                            columns.TryGetValue("ALL_COLUMNS", out flagIsCorrect);

                            if (flagIsCorrect)
                            {   SQLString = @"SELECT
                                    FLOW_START.ID_LINK,    
                                    ROUND(FLOW_START.INFLOW_BASELINE,3) AS INFLOW_BASELINE,
                                    ROUND(FLOW_START.DWF_BASELINE,3) AS DWF_BASELINE,
                                    FLOW_START.INFLOW_SCALE_FACTOR, 
                                    FLOW_START.INFLOW_BASELINE_PATT, 
                                    FLOW_START.INFLOW_TIMESERIES,
                                    FLOW_START.DWF_BASELINE_PATT1,
                                    FLOW_START.DWF_BASELINE_PATT2,
                                    FLOW_START.DWF_BASELINE_PATT3,
                                    FLOW_START.DWF_BASELINE_PATT4 
                                 FROM [SWMM_STARTLINK$] FLOW_START
                                    WHERE FLOW_START.ID_LINK IS NOT NULL AND FLOW_START.ID_LINK <> '';";
                                ExcelObj.CreateDataSet(SQLString);
                                row_swmm_startlink = ExcelObj.MyDataSet.Tables[0].Rows;
                                // Fuente verdad //
                                validateVALUEDataset = new Dictionary<string, string>()
                                    { 
                                        { "ID_LINK", "string" }, { "INFLOW_BASELINE", "double" }, { "DWF_BASELINE", "double" }, 
                                        { "INFLOW_SCALE_FACTOR", "double" }, { "INFLOW_BASELINE_PATT", "string-null" },
                                        { "INFLOW_TIMESERIES", "string-null" }, { "DWF_BASELINE_PATT1", "string-null" }, 
                                        { "DWF_BASELINE_PATT2", "string-null" }, { "DWF_BASELINE_PATT3", "string-null" },
                                        { "DWF_BASELINE_PATT4", "string-null" }
                                    }; // Diccionario con el tipo de datos de cada columna, si la expresion regular falla entonces es incorrecto
                                // Checks the start-link values; the typed copies below are built
                                // only if no error has been recorded up to this point.
                                ExcelObj.ValidateDataSet(nameSheet, row_swmm_startlink, validateVALUEDataset);
                            }
                        }
                        // This block turns every SWMM_STARTLINK row into a typed object. The
                        // conduit loop then looks these objects up by conduit ID. The rows are
                        // walked only while no check has failed; the report comes at the end.
                        var startLinkFlows = new Class_SWMM_List_Flow_StartLink();
                        if (!ExcelObj.IsError) foreach (System.Data.DataRow Row in row_swmm_startlink)
                        {   Class_SWMM_Flow_StartLink _flow_startlink = new Class_SWMM_Flow_StartLink();
                            _flow_startlink.ID = Row["ID_LINK"].ToString();
                            // The numbers are parsed from the cell's text under the current
                            // culture. They are written back to the file later with
                            // InvariantCulture, so the file always carries a dot decimal
                            // separator.
                            _flow_startlink.INFLOW_BASELINE = Convert.ToDouble(Row["INFLOW_BASELINE"].ToString());
                            _flow_startlink.DWF_BASELINE = Convert.ToDouble(Row["DWF_BASELINE"].ToString());
                            _flow_startlink.INFLOW_SCALE_FACTOR = Convert.ToDouble(Row["INFLOW_SCALE_FACTOR"].ToString());
                            _flow_startlink.INFLOW_BASELINE_PATT = Row["INFLOW_BASELINE_PATT"].ToString();
                            _flow_startlink.INFLOW_TIMESERIES = Row["INFLOW_TIMESERIES"].ToString();
                            _flow_startlink.DWF_BASELINE_PATT1 = Row["DWF_BASELINE_PATT1"].ToString();
                            _flow_startlink.DWF_BASELINE_PATT2 = Row["DWF_BASELINE_PATT2"].ToString();
                            _flow_startlink.DWF_BASELINE_PATT3 = Row["DWF_BASELINE_PATT3"].ToString();
                            _flow_startlink.DWF_BASELINE_PATT4 = Row["DWF_BASELINE_PATT4"].ToString();
                            // Entries are stored by conduit ID. In the conduit loop, a start
                            // conduit with no matching entry gets no inflow or DWF line, because
                            // that loop tests the lookup result for null.
                            startLinkFlows.Add_FlowStartLink(_flow_startlink);
                        }
                        //-------------------------------------------------------
                        //----------------------------- [PUMPS] -----------------
                        //-------------------------------------------------------
                        progress.MeterProgress();
                        System.Windows.Forms.Application.DoEvents();
                        // In the pump query only the two depth columns are rounded. CURVE may be
                        // blank, and INIT_STATUS is required and written as typed.
                        nameSheet = "SWMM_PUMP";
                        sheetExists = ExcelObj.ValidateExistSheet(nameSheet);
                        if (sheetExists)
                        {   // Verifica columnas
                            columns = new Dictionary<string, bool>() { { "ID", false }, { "ID_FROM", false }, { "ID_TO", false }, { "CURVE", false }, { "INIT_STATUS", false }, { "STARTUP_DEPTH", false }, { "SHUTOFF_DEPTH", false }, { "TAG", false }, { "DESCRIPTION", false }, { "ALL_COLUMNS", true } };
                            columns = ExcelObj.ValidateColumns(nameSheet, columns);
                            columns.TryGetValue("ALL_COLUMNS", out flagIsCorrect);

                            if (flagIsCorrect)
                            {   SQLString = @"SELECT
                                    PUMP.ID,                                     
                                    PUMP.ID_FROM, 
                                    PUMP.ID_TO, 
                                    PUMP.CURVE, 
                                    PUMP.INIT_STATUS, 
                                    ROUND(PUMP.STARTUP_DEPTH, 3) AS STARTUP_DEPTH,
                                    ROUND(PUMP.SHUTOFF_DEPTH, 3) AS SHUTOFF_DEPTH, 
                                    PUMP.TAG, 
                                    PUMP.DESCRIPTION 
                                 FROM [SWMM_PUMP$] PUMP
                                    WHERE PUMP.ID IS NOT NULL AND PUMP.ID <> '';";
                                ExcelObj.CreateDataSet(SQLString);
                                row_swmm_pump = ExcelObj.MyDataSet.Tables[0].Rows;
                                // Fuente verdad //
                                validateVALUEDataset = new Dictionary<string, string>()
                                    { 
                                        { "ID", "string" }, { "ID_FROM", "string" }, { "ID_TO", "string" }, 
                                        { "CURVE", "string-null" }, { "INIT_STATUS", "string" }, { "STARTUP_DEPTH", "double" }, 
                                        { "SHUTOFF_DEPTH", "double" }, { "TAG", "string-null" },
                                        { "DESCRIPTION", "string-null" } 
                                    }; // Diccionario con el tipo de datos de cada columna, si la expresion regular falla entonces es incorrecto
                                // Pump values are checked and any failure is recorded for the
                                // combined report.
                                ExcelObj.ValidateDataSet(nameSheet, row_swmm_pump, validateVALUEDataset);
                            }
                        }
                        // INICIO DE CÓDIGO DE VALIDACIÓN   *************
                        //-------------------------------------------------------
                        //----------------------------- [STARTLINK] -------------
                        //-------------------------------------------------------
                        var listMHs = new Class_List_MH();
                        // Every junction row enters the node list with its own invert, depth and
                        // coordinates and a NumStarts of zero. The false flag separates these
                        // entries from the start-link entries added next.
                        if (!ExcelObj.IsError) foreach (System.Data.DataRow Row in row_swmm_junctions)
                        {
                            Class_SMH _mh = new Class_SMH();
                            _mh.ID = Row["ID"].ToString();
                            _mh.NumStarts = 0;
                            _mh.INVERT_Elevation = Convert.ToDouble(Row["INVERT_ELEV"].ToString());
                            _mh.MaxDepth = Convert.ToDouble(Row["MAX_DEPTH"].ToString());
                            _mh.X = Convert.ToDouble(Row["X_COORD"].ToString());
                            _mh.Y = Convert.ToDouble(Row["Y_COORD"].ToString());
                            listMHs.Add_MH(_mh, false);
                        }
                        // Only a START_LINK value of exactly 1 marks a start conduit; 0 or any
                        // other integer leaves the conduit as an ordinary link.
                        if (!ExcelObj.IsError) foreach (System.Data.DataRow Row in row_swmm_conduits)
                        {
                            if (Convert.ToInt16(Row["START_LINK"].ToString()) == 1)
                            {
                                Class_SMH _mh = new Class_SMH();
                                // The conduit's upstream node enters the list with the true flag.
                                // Whatever the list does with that flag is reflected in NumStarts,
                                // which the loop below freezes into TotalStarts.
                                _mh.ID = Row["ID_FROM"].ToString();
                                _mh.NumStarts = 0;
                                _mh.INVERT_Elevation = Convert.ToDouble(Row["INVERT_FROM"].ToString());
                                // The depth of the upstream node is derived as the conduit's top
                                // elevation minus its invert. For example, ELEV_FROM 102.5 and
                                // INVERT_FROM 100.0 give a MaxDepth of 2.5.
                                _mh.MaxDepth = Convert.ToDouble(Row["ELEV_FROM"].ToString()) - Convert.ToDouble(Row["INVERT_FROM"].ToString());
                                // Entries built from conduit rows carry no position, so any split
                                // node written from such an entry gets coordinates 0, 0.
                                _mh.X = 0;
                                _mh.Y = 0;
                                listMHs.Add_MH(_mh, true);
                            }

                        }
                        DataRowCollection row_count_links;
                        // Runs one COUNT query per node in the list, so the run time grows with
                        // the number of nodes.
                        foreach (var mh in listMHs.ListMHs)
                        {
                            // The start count is captured in TotalStarts before any writing. The
                            // junction filter in the JUNCTIONS, INFLOWS, DWF and COORDINATES
                            // sections compares against this fixed value.
                            mh.TotalStarts = mh.NumStarts;
                            // Single quotes in the node ID are doubled so the ID stays one SQL
                            // string literal; an ID of MH'1 is sent as 'MH''1'. Only conduits are
                            // counted, so pumps leaving a node do not add to NumLinksOut.
                            ExcelObj.CreateDataSet($"SELECT COUNT(*) AS NUM_LINKS FROM [SWMM_CONDUIT$] CONDUIT WHERE CONDUIT.ID_FROM = '{mh.ID?.Replace("'", "''")}';");
                            row_count_links = ExcelObj.MyDataSet.Tables[0].Rows;
                            // A COUNT query yields one row, so this guard only guards against an
                            // unexpected result. Example: two conduits with ID_FROM MH3 set
                            // NumLinksOut to 2.
                            if (row_count_links.Count == 1) mh.NumLinksOut = Convert.ToInt16(row_count_links[0]["NUM_LINKS"].ToString());
                        }
                        // FIN DE CÓDIGO DE VALIDACIÓN   *************

                        //-------------------------------------------------------
                        //----------------------------- [INFLOWS] ---------------
                        //-------------------------------------------------------
                        progress.MeterProgress();
                        System.Windows.Forms.Application.DoEvents();
                        // Inflow rows are written only for IDs found in the node list. Inflows on
                        // outfalls, dividers or storage nodes, and on junctions whose flow has
                        // moved to split nodes, never reach the file.
                        nameSheet = "SWMM_INFLOWS";
                        sheetExists = ExcelObj.ValidateExistSheet(nameSheet);
                        if (sheetExists)
                        {   // Verifica columnas
                            columns = new Dictionary<string, bool>() { { "ID", false }, { "BASELINE", false }, { "BASELINE_PATT", false }, { "TIMESERIES", false }, { "SCALE_FACTOR", false }, { "ALL_COLUMNS", true } };
                            columns = ExcelObj.ValidateColumns(nameSheet, columns);
                            columns.TryGetValue("ALL_COLUMNS", out flagIsCorrect);
                            if (flagIsCorrect)
                            {   SQLString = @"SELECT 
                                    INFLOW.ID,                                    
                                    ROUND(INFLOW.BASELINE, 3) AS BASELINE,
                                    INFLOW.BASELINE_PATT,
                                    INFLOW.TIMESERIES,
                                    INFLOW.SCALE_FACTOR
                                    FROM [SWMM_INFLOWS$] INFLOW
                                    WHERE INFLOW.ID IS NOT NULL AND INFLOW.ID <> ''";
                                // The query selects inflow rows with blank IDs dropped and the
                                // baseline rounded to three decimals.
                                ExcelObj.CreateDataSet(SQLString);
                                row_swmm_inflows = ExcelObj.MyDataSet.Tables[0].Rows;
                                
                                validateVALUEDataset = new Dictionary<string, string>()
                                    { 
                                        { "ID", "string" }, { "BASELINE", "double" }, { "BASELINE_PATT", "string-null" }, 
                                        { "TIMESERIES", "string-null" }, { "SCALE_FACTOR", "double" }
                                    }; 
                                // The baseline and scale factor must be numbers; the pattern and
                                // time-series names may be blank.
                                ExcelObj.ValidateDataSet(nameSheet, row_swmm_inflows, validateVALUEDataset);
                            }
                        }
                        
                        //-------------------------------------------------------
                        //----------------------------- [DWF] -------------------
                        //-------------------------------------------------------
                        progress.MeterProgress();
                        System.Windows.Forms.Application.DoEvents();
                        // Dry-weather flows use the same node filter as inflows. Each row has one
                        // baseline and up to four pattern names, which the writer always emits,
                        // quoted, even when they are empty.
                        nameSheet = "SWMM_DWF";
                        sheetExists = ExcelObj.ValidateExistSheet(nameSheet);
                        if (sheetExists)
                        {   // Verifica columnas
                            columns = new Dictionary<string, bool>() { { "ID", false },
                                { "BASELINE", false }, { "BASELINE_PATT1", false }, { "BASELINE_PATT2", false }, { "BASELINE_PATT3", false }, { "BASELINE_PATT4", false },
                                {"ALL_COLUMNS", true } };
                            columns = ExcelObj.ValidateColumns(nameSheet, columns);
                            columns.TryGetValue("ALL_COLUMNS", out flagIsCorrect);

                            if (flagIsCorrect)
                            {   SQLString = @"SELECT 
                                    DWF.ID,                                    
                                    ROUND(DWF.BASELINE, 3) AS BASELINE,
                                    DWF.BASELINE_PATT1,
                                    DWF.BASELINE_PATT2,
                                    DWF.BASELINE_PATT3,
                                    DWF.BASELINE_PATT4 
                                 FROM [SWMM_DWF$] DWF
                                    WHERE DWF.ID IS NOT NULL AND DWF.ID <> '';";
                                ExcelObj.CreateDataSet(SQLString);
                                // Rows are read before the next query replaces the dataset
                                // contents.
                                row_swmm_dwf = ExcelObj.MyDataSet.Tables[0].Rows;
                                validateVALUEDataset = new Dictionary<string, string>()
                                    { 
                                        { "ID", "string" }, { "BASELINE", "double" }, { "BASELINE_PATT1", "string-null" }, 
                                        { "BASELINE_PATT2", "string-null" }, { "BASELINE_PATT3", "string-null" },  { "BASELINE_PATT4", "string-null" }
                                    }; // Diccionario con el tipo de datos de cada columna, si la expresion regular falla entonces es incorrecto
                                ExcelObj.ValidateDataSet(nameSheet, row_swmm_dwf, validateVALUEDataset);

                            }
                        }
                        //-------------------------------------------------------
                        //----------------------------- [VERTICES] ---------------------------------------
                        //-------------------------------------------------------
                        progress.MeterProgress();
                        System.Windows.Forms.Application.DoEvents();
                        // The ORDER BY sorts vertices by link ID and then by INDEX_V, so each
                        // link's bend points appear together and in path order. The writer relies
                        // on this because it emits the rows exactly as returned.
                        nameSheet = "VERTICES";
                        sheetExists = ExcelObj.ValidateExistSheet(nameSheet);
                        if (sheetExists)
                        {   // Verifica columnas
                            columns = new Dictionary<string, bool>() { { "ID", false }, { "INDEX_V", false }, { "X_COORD", false }, { "Y_COORD", false }, { "ALL_COLUMNS", true } };
                            columns = ExcelObj.ValidateColumns(nameSheet, columns);
                            columns.TryGetValue("ALL_COLUMNS", out flagIsCorrect);
                            
                            if (flagIsCorrect)
                            {   SQLString = @"SELECT 
                                    VERTEX.ID,                                    
                                    VERTEX.INDEX_V, 
                                    VERTEX.X_COORD,
                                    VERTEX.Y_COORD 
                                 FROM [VERTICES$] VERTEX
                                    WHERE VERTEX.ID IS NOT NULL AND VERTEX.ID <> '' ORDER BY VERTEX.ID ASC, VERTEX.INDEX_V ASC;";
                                ExcelObj.CreateDataSet(SQLString);
                                row_swmm_vertices = ExcelObj.MyDataSet.Tables[0].Rows;
                                // Fuente verdad //
                                validateVALUEDataset = new Dictionary<string, string>()
                                    { 
                                        { "ID", "string" }, { "INDEX_V", "integer" }, { "X_COORD", "double" }, { "Y_COORD", "double" }
                                    }; // Diccionario con el tipo de datos de cada columna, si la expresion regular falla entonces es incorrecto
                                // INDEX_V must be an integer so that the SQL ordering is numeric.
                                ExcelObj.ValidateDataSet(nameSheet, row_swmm_vertices, validateVALUEDataset);
                            }
                        }

                        // This is the only validation gate. Because it comes after every sheet has
                        // been checked, one run lists all problems in the report saved under code
                        // "3".
                        if (ExcelObj.IsError) throw new System.Exception("3");
                        #endregion
                        // FIN VALIDACIÓN DE EXCEL
                        stream = ClassOLEDB.CreateTextFile("ModelSewer.inp", "TXT File | *.inp");
                        // A null stream means the save dialog, which suggests ModelSewer.inp with
                        // an .inp filter, was cancelled. Code "4" reports this as a cancellation,
                        // and because stream stays null, finally also shows the failure message.
                        if (stream == null) throw new System.Exception("4");
                        
                        #region INICIO CREACIÓN DE EXPORTACIÓN A ARCHIVO SWMM (inp)
                        
                        // The title section holds one fixed comment line; sections are separated
                        // by a blank line.
                        memory.Append("[TITLE]\n");
                        memory.Append("; Creado por TOOLCAZ (CALDARIA - COLOMBIA)\n");
                        memory.Append("\n");

                        // Each OPTIONS row becomes a tab-separated parameter and value, in the
                        // order the query returned them.
                        memory.Append("[OPTIONS]\n");
                        memory.Append(";;option\tValue\n");
                        foreach (System.Data.DataRow Row in row_swmm_options)
                        {
                            memory.Append(Row["SW_PARAMETER"].ToString());
                            memory.Append("\t");
                            // InvariantCulture keeps the decimal point as a dot; under a
                            // comma-decimal locale a plain conversion would write 0,5 instead of
                            // 0.5.
                            memory.Append(Convert.ToString(Row["SW_VALUE"], CultureInfo.InvariantCulture));
                            memory.Append("\n");
                        }
                        memory.Append("\n");
                        // Evaporation is always written as constant zero with DRY_ONLY NO; no
                        // sheet can change it.
                        memory.Append("[EVAPORATION]\n");
                        memory.Append("; ; Data Source\tParameters\n");
                        memory.Append("; ; ------------------------------\n");
                        memory.Append("CONSTANT\t0.0\n");
                        memory.Append("DRY_ONLY\tNO\n");
                        //-------------------------------------------------------
                        memory.Append("\n");
                        // Junction lines follow the column order of the header comment below; the
                        // split nodes are appended after the regular junctions.
                        memory.Append("[JUNCTIONS]\n");
                        memory.Append(";;ID_Node\tElevation\tMax_Depth\tInit_Depth\tSur_Depth\tA_ponded\n");
                        foreach (System.Data.DataRow Row in row_swmm_junctions)
                        {
                            // Matches the junction row to its node-list entry by exact,
                            // case-sensitive ID. A row with no entry is not written.
                            Class_SMH _mh = listMHs.ListMHs.FirstOrDefault(d => d.ID == Row["ID"].ToString());
                            if (_mh != null)
                            {
                                // A junction where start links begin is written only when more
                                // conduits leave it than start links begin at it. Otherwise its
                                // flow is carried by the numbered split nodes generated below. For
                                // example, 3 outgoing links with 1 start writes the junction, but
                                // 1 with 1 does not. A junction with no start link, such as a
                                // pump's wet well, is always written.
                                if (_mh.TotalStarts == 0 || _mh.NumLinksOut > _mh.TotalStarts)
                                {
                                    // A non-empty DESCRIPTION is written as its own comment line,
                                    // starting with a semicolon, directly above the node's data
                                    // line.
                                    if (Row["DESCRIPTION"].ToString() != "")
                                    {
                                        memory.Append(";");
                                        memory.Append(Row["DESCRIPTION"].ToString());
                                        memory.Append("\n");
                                    }
                                    memory.Append(Row["ID"].ToString());
                                    memory.Append("\t");
                                    // Values come from the rounded query columns and are converted
                                    // with InvariantCulture, so each written number has at most
                                    // three decimals.
                                    memory.Append(Convert.ToString(Row["INVERT_ELEV"], CultureInfo.InvariantCulture));
                                    memory.Append("\t");
                                    memory.Append(Convert.ToString(Row["MAX_DEPTH"], CultureInfo.InvariantCulture));
                                    memory.Append("\t");
                                    memory.Append(Convert.ToString(Row["INIT_DEPTH"], CultureInfo.InvariantCulture));
                                    memory.Append("\t");
                                    memory.Append(Convert.ToString(Row["S_DEPTH"], CultureInfo.InvariantCulture));
                                    memory.Append("\t");
                                    memory.Append(Convert.ToString(Row["A_PONDED"], CultureInfo.InvariantCulture));
                                    memory.Append("\n");

                                }

                            }
                        }

                        // For each list entry, one split node is written per start it holds. An
                        // entry with NumStarts 2 and ID MH7 produces MH7_1 and MH7_2, both with
                        // that entry's invert and depth.
                        for (int i = 0; i < listMHs.ListMHs.Count; i++)
                        {
                            var manhole = listMHs.ListMHs[i];
                            var j = 1;
                            // The suffix counts from 1, so an entry with NumStarts 0 produces no
                            // split node.
                            for (; j <= manhole.NumStarts; j++)
                            {
                                memory.Append(manhole.ID + "_" + j.ToString());
                                memory.Append("\t");
                                memory.Append(manhole.INVERT_Elevation.ToString(CultureInfo.InvariantCulture));
                                memory.Append("\t");
                                memory.Append(manhole.MaxDepth.ToString(CultureInfo.InvariantCulture));
                                memory.Append("\t");
                                // Initial depth, surcharge depth and ponded area of a split node
                                // are always written as zero.
                                memory.Append("0");
                                memory.Append("\t");
                                memory.Append("0");
                                memory.Append("\t");
                                memory.Append("0");
                                memory.Append("\n");
                                //----  Coordenadas ------
                                memory_coord.Append(manhole.ID + "_" + j.ToString());
                                memory_coord.Append("\t");
                                // The split node's coordinates go to the side buffer rather than
                                // to memory, because the COORDINATES section comes much later in
                                // the file.
                                memory_coord.Append(manhole.X.ToString(CultureInfo.InvariantCulture));
                                memory_coord.Append("\t");
                                memory_coord.Append(manhole.Y.ToString(CultureInfo.InvariantCulture));
                                memory_coord.Append("\n");
                            }
                        }
                        memory.Append("\n");
                        // Every outfall row is written. Outfalls are not in the node list, so the
                        // start-link filter does not apply to them.
                        memory.Append("[OUTFALLS]\n");
                        memory.Append(";;ID_Node\tElevation\tType\tStage_Data\tGated\tRoute_To\n");
                        foreach (System.Data.DataRow Row in row_swmm_outfall)
                        {

                            if (Row["DESCRIPTION"].ToString() != "")
                            {
                                memory.Append(";");
                                memory.Append(Row["DESCRIPTION"].ToString());
                                memory.Append("\n");
                            }
                            memory.Append(Row["ID"].ToString());
                            memory.Append("\t");
                            memory.Append(Convert.ToString(Row["INVERT_ELEV"], CultureInfo.InvariantCulture));
                            memory.Append("\t");
                            // The type is compared in upper case, so "free" and "Free" both match
                            // FREE; the uppercased type is what gets written.
                            switch (Row["TYPE_OUTFALL"].ToString().ToUpper())
                            {
                                case "FREE":
                                    {
                                        memory.Append(Row["TYPE_OUTFALL"].ToString().ToUpper());
                                        memory.Append("\t");
                                        // FREE and NORMAL have no stage value, so a single space
                                        // is written in the stage column to keep the tab-separated
                                        // column count.
                                        memory.Append(" ");
                                        break;
                                    }
                                case "NORMAL":
                                    {
                                        memory.Append(Row["TYPE_OUTFALL"].ToString().ToUpper());
                                        memory.Append("\t");
                                        memory.Append(" ");
                                        break;
                                    }
                                case "FIXED":
                                    {
                                        memory.Append(Row["TYPE_OUTFALL"].ToString().ToUpper());
                                        memory.Append("\t");
                                        // FIXED, TIDAL and TIMESERIES write STAGE_DATA as it
                                        // stands, whether it holds a number or a name.
                                        memory.Append(Convert.ToString(Row["STAGE_DATA"], CultureInfo.InvariantCulture));
                                        break;
                                    }
                                case "TIDAL":
                                    {
                                        memory.Append(Row["TYPE_OUTFALL"].ToString().ToUpper());
                                        memory.Append("\t");
                                        memory.Append(Convert.ToString(Row["STAGE_DATA"], CultureInfo.InvariantCulture));
                                        break;
                                    }
                                case "TIMESERIES":
                                    {
                                        memory.Append(Row["TYPE_OUTFALL"].ToString().ToUpper());
                                        memory.Append("\t");
                                        memory.Append(Convert.ToString(Row["STAGE_DATA"], CultureInfo.InvariantCulture));
                                        break;
                                    }
                                // Any unlisted type, such as a typo, is written as FREE with an
                                // empty stage, so the line still has all its columns.
                                default:
                                    {
                                        memory.Append("FREE");
                                        memory.Append("\t");
                                        memory.Append(" ");
                                        break;
                                    }
                            }
                            memory.Append("\t");
                            // The gate and route-to values are copied as typed; an empty ROUTED_TO
                            // leaves only the trailing tab.
                            memory.Append(Row["TIDE_GATE"].ToString());
                            memory.Append("\t");
                            memory.Append(Row["ROUTED_TO"].ToString());
                            memory.Append("\n");
                        }
                        memory.Append("\n");
                        // Each divider line is ID, elevation, diverted link, type, then the type's
                        // own parameters.
                        memory.Append("[DIVIDERS]\n");
                        memory.Append(";;ID_Node\tElevation\tDiverted_Link\tType_Divider\tParameters\n");
                        foreach (System.Data.DataRow Row in row_swmm_dividers)
                        {                            
                            if (Row["DESCRIPTION"].ToString() != "")
                            {
                                memory.Append(";");
                                memory.Append(Row["DESCRIPTION"].ToString());
                                memory.Append("\n");
                            }
                            memory.Append(Row["ID"].ToString());
                            memory.Append("\t");
                            memory.Append(Convert.ToString(Row["INVERT_ELEV"], CultureInfo.InvariantCulture));
                            memory.Append("\t");
                            // An empty diverted link is written as an asterisk so the column is
                            // not left blank.
                            if (Row["DIVERTED_LINK"].ToString() == "") memory.Append("*"); else memory.Append(Row["DIVERTED_LINK"].ToString());
                            memory.Append("\t");
                            switch (Row["TYPE_DIVIDER"].ToString().ToUpper())
                            {
                                case "CUTOFF":
                                    {
                                        memory.Append(Row["TYPE_DIVIDER"].ToString().ToUpper());
                                        memory.Append("\t");
                                        // CUTOFF and TABULAR take the single PARAMETER_DIVIDER
                                        // value; it is written unchanged, so it can be a number or
                                        // a curve name.
                                        memory.Append(Convert.ToString(Row["PARAMETER_DIVIDER"], CultureInfo.InvariantCulture));
                                        break;
                                    }
                                case "TABULAR":
                                    {
                                        memory.Append(Row["TYPE_DIVIDER"].ToString().ToUpper());
                                        memory.Append("\t");
                                        memory.Append(Convert.ToString(Row["PARAMETER_DIVIDER"], CultureInfo.InvariantCulture));
                                        break;
                                    }
                                // WEIR is the only type that writes the three weir columns, which
                                // is why those columns may be blank for the other types.
                                case "WEIR":
                                    {
                                        memory.Append(Row["TYPE_DIVIDER"].ToString().ToUpper());
                                        memory.Append("\t");
                                        memory.Append(Convert.ToString(Row["WEIR_MIN_FLOW"], CultureInfo.InvariantCulture));
                                        memory.Append("\t");
                                        memory.Append(Convert.ToString(Row["WEIR_MAX_DEPTH"], CultureInfo.InvariantCulture));
                                        memory.Append("\t");
                                        memory.Append(Convert.ToString(Row["WEIR_COEFF"], CultureInfo.InvariantCulture));
                                        break;
                                    }
                                case "OVERFLOW":
                                    {
                                        memory.Append(Row["TYPE_DIVIDER"].ToString().ToUpper());
                                        memory.Append("\t");
                                        memory.Append(" ");
                                        break;
                                    }
                                // An unknown type falls back to CUTOFF with a parameter of 0.
                                default:
                                    {
                                        memory.Append("CUTOFF");
                                        memory.Append("\t");
                                        memory.Append("0");
                                        break;
                                    }
                            }
                            memory.Append("\n");
                        }
                        memory.Append("\n");
                        // Each storage line is ID, elevation, maximum depth and initial depth,
                        // then the shape and its parameters, then ponded area, evaporation factor
                        // and the three infiltration values.
                        memory.Append("[STORAGE]\n");
                        memory.Append(";;ID_Node\tElevation\tMaxDepth\tInitDepth\tShape\tCurve_Name/Params\tN/A\tFevap\tPsi\tKsat\tIMD\n");
                        foreach (System.Data.DataRow Row in row_swmm_storage)
                        {
                            if (Row["DESCRIPTION"].ToString() != "")
                            {
                                memory.Append(";");
                                memory.Append(Row["DESCRIPTION"].ToString());
                                memory.Append("\n");
                            }
                            memory.Append(Row["ID"].ToString());
                            memory.Append("\t");
                            memory.Append(Convert.ToString(Row["INVERT_ELEV"], CultureInfo.InvariantCulture));
                            memory.Append("\t");
                            memory.Append(Convert.ToString(Row["MAX_DEPTH"], CultureInfo.InvariantCulture));
                            memory.Append("\t");
                            memory.Append(Convert.ToString(Row["INIT_DEPTH"], CultureInfo.InvariantCulture));
                            memory.Append("\t");
                            //------
                            switch (Row["STORAGE_CURVE"].ToString().ToUpper())
                            {
                                // FUNCTIONAL writes the coefficient, exponent and constant from
                                // the sheet.
                                case "FUNCTIONAL":
                                    {
                                        memory.Append(Row["STORAGE_CURVE"].ToString().ToUpper());
                                        memory.Append("\t");
                                        memory.Append(Convert.ToString(Row["FUNCT_COEFF"], CultureInfo.InvariantCulture));
                                        memory.Append("\t");
                                        memory.Append(Convert.ToString(Row["FUNCT_EXP"], CultureInfo.InvariantCulture));
                                        memory.Append("\t");
                                        memory.Append(Convert.ToString(Row["FUNCT_CONST"], CultureInfo.InvariantCulture));
                                        break;
                                    }
                                // TABULAR writes only the curve name from TAB_NAME, so a tabular
                                // line has fewer columns than a functional one.
                                case "TABULAR":
                                    {
                                        memory.Append(Row["STORAGE_CURVE"].ToString().ToUpper());
                                        memory.Append("\t");                                        
                                        memory.Append(Row["TAB_NAME"].ToString());
                                        break;
                                    }
                                // An unknown shape falls back to FUNCTIONAL with a coefficient of
                                // 1000 and an exponent and constant of 0, ignoring the sheet's
                                // FUNCT values.
                                default:
                                    {
                                        memory.Append("FUNCTIONAL");
                                        memory.Append("\t");
                                        memory.Append("1000");
                                        memory.Append("\t");
                                        memory.Append("0");
                                        memory.Append("\t");
                                        memory.Append("0");
                                        break;
                                    }
                            }
                            //------
                            memory.Append("\t");
                            // Ponded area goes in the column the header labels N/A, directly after
                            // the shape parameters.
                            memory.Append(Convert.ToString(Row["A_PONDED"], CultureInfo.InvariantCulture));
                            memory.Append("\t");
                            memory.Append(Convert.ToString(Row["EVAP_FACTOR"], CultureInfo.InvariantCulture));
                            memory.Append("\t");
                            memory.Append(Convert.ToString(Row["SUCTION_HEAD"], CultureInfo.InvariantCulture));
                            memory.Append("\t");
                            memory.Append(Convert.ToString(Row["CONDUCTIVITY"], CultureInfo.InvariantCulture));
                            memory.Append("\t");
                            memory.Append(Convert.ToString(Row["INIT_DEFICIT"], CultureInfo.InvariantCulture));
                            memory.Append("\n");
                        }

                        memory.Append("\n");
                        // This loop writes the conduit lines and also fills the inflow and DWF
                        // side buffers. It must therefore run before the INFLOWS and DWF sections
                        // are assembled.
                        memory.Append("[CONDUITS]\n");
                        memory.Append(";;ID_Link\tID_From\tID_To\tLength\tRoughness\tInOffset(InvertFrom)\tOutOffset(InvertTo)\tInitFlow\tMaxFlow\n");
                        foreach (System.Data.DataRow Row in row_swmm_conduits)
                        {
                            // By default the conduit keeps the upstream node named in the sheet.
                            var ID_NodeFrom_conduit = Row["ID_FROM"].ToString();
                            if (Convert.ToInt16(Row["START_LINK"].ToString()) == 1)
                            {
                                // For a start conduit, the upstream node becomes the name that
                                // Get_ID_StartLink returns for that node. The same name is used
                                // for the inflow and DWF lines below, so the flow enters at the
                                // node this conduit actually leaves.
                                ID_NodeFrom_conduit = listMHs.Get_ID_StartLink(ID_NodeFrom_conduit);
                                // The flow settings are looked up by the conduit's own ID, not by
                                // its node, so two start conduits leaving one node can carry
                                // different flows.
                                var _flowstartlink = startLinkFlows.Get_FlowStartLink(Row["ID"].ToString());
                                if (_flowstartlink != null)
                                {
                                    memory_Flows.Append(ID_NodeFrom_conduit); // Id_NodeFrom
                                    memory_Flows.Append("\t");
                                    memory_Flows.Append("FLOW");
                                    memory_Flows.Append("\t");
                                    // An empty time-series name is written as a pair of double
                                    // quotes so the column still holds a token.
                                    if (_flowstartlink.INFLOW_TIMESERIES.ToString() == "") memory_Flows.Append("\"\""); else memory_Flows.Append(_flowstartlink.INFLOW_TIMESERIES.ToString());
                                    memory_Flows.Append("\t");
                                    memory_Flows.Append("FLOW");
                                    memory_Flows.Append("\t");
                                    // The inflow type is always FLOW and the conversion factor is
                                    // always 1; the scale factor and baseline come from the
                                    // start-link row.
                                    memory_Flows.Append("1");
                                    memory_Flows.Append("\t");
                                    memory_Flows.Append(_flowstartlink.INFLOW_SCALE_FACTOR.ToString(CultureInfo.InvariantCulture));
                                    memory_Flows.Append("\t");
                                    memory_Flows.Append(_flowstartlink.INFLOW_BASELINE.ToString(CultureInfo.InvariantCulture));
                                    memory_Flows.Append("\t");
                                    memory_Flows.Append(_flowstartlink.INFLOW_BASELINE_PATT);
                                    memory_Flows.Append("\n");

                                    // DWF
                                    memory_dwf.Append(ID_NodeFrom_conduit);
                                    memory_dwf.Append("\t");
                                    memory_dwf.Append("FLOW");
                                    memory_dwf.Append("\t");
                                    memory_dwf.Append(_flowstartlink.DWF_BASELINE.ToString(CultureInfo.InvariantCulture));
                                    // The four patterns are each wrapped in double quotes, so an
                                    // empty pattern becomes a pair of quotes and the line always
                                    // has the same number of columns.
                                    memory_dwf.Append("\t\"");
                                    memory_dwf.Append(_flowstartlink.DWF_BASELINE_PATT1);
                                    memory_dwf.Append("\"\t\"");
                                    memory_dwf.Append(_flowstartlink.DWF_BASELINE_PATT2);
                                    memory_dwf.Append("\"\t\"");
                                    memory_dwf.Append(_flowstartlink.DWF_BASELINE_PATT3);
                                    memory_dwf.Append("\"\t\"");
                                    memory_dwf.Append(_flowstartlink.DWF_BASELINE_PATT4);
                                    memory_dwf.Append("\"\t"); // Pattern
                                    memory_dwf.Append("\n");
                                }
                            }
                            if (Row["DESCRIPTION"].ToString() != "")
                            {
                                memory.Append(";");
                                memory.Append(Row["DESCRIPTION"].ToString());
                                memory.Append("\n");
                            }
                            // The INVERT_FROM and INVERT_TO values go into the offset columns
                            // named in the header, directly after roughness.
                            memory.Append(Row["ID"].ToString());                            // ID
                            memory.Append("\t");                                                            
                            memory.Append(ID_NodeFrom_conduit);                             // ID_NodeFrom
                            memory.Append("\t");                                                            
                            memory.Append(Row["ID_TO"].ToString());                         // ID_NodeTo
                            memory.Append("\t");                                                            
                            memory.Append(Convert.ToString(Row["LENGTH"], CultureInfo.InvariantCulture));                        // Length
                            memory.Append("\t");                                                            
                            memory.Append(Convert.ToString(Row["ROUGHNESS"], CultureInfo.InvariantCulture));                     // Roughness
                            memory.Append("\t");                                                            
                            memory.Append(Convert.ToString(Row["INVERT_FROM"], CultureInfo.InvariantCulture));                   // Invert_from
                            memory.Append("\t");                                                            
                            memory.Append(Convert.ToString(Row["INVERT_TO"], CultureInfo.InvariantCulture));                     // Invert_to
                            memory.Append("\t");                                                            
                            memory.Append(Convert.ToString(Row["INIT_FLOW"], CultureInfo.InvariantCulture));                     // InitFlow
                            memory.Append("\t");                                                            
                            memory.Append(Convert.ToString(Row["MAX_FLOW"], CultureInfo.InvariantCulture));                      // MaxFlow
                            memory.Append("\n");
                        }
                        
                        memory.Append("\n");
                        // Pumps keep their sheet nodes as written. Pumps are not part of the
                        // start-link logic and are not counted in NumLinksOut.
                        memory.Append("[PUMPS]\n");
                        memory.Append(";;ID_Link\tID_From\tID_To\tPump_Curve\tStatus\tSartup\tShutoff\n");
                        foreach (System.Data.DataRow Row in row_swmm_pump)
                        {
                            if (Row["DESCRIPTION"].ToString() != "")
                            {
                                memory.Append(";");
                                memory.Append(Row["DESCRIPTION"].ToString());
                                memory.Append("\n");
                            }
                            memory.Append(Row["ID"].ToString());                // ID
                            memory.Append("\t");                                            
                            memory.Append(Row["ID_FROM"].ToString());           // ID_FROM
                            memory.Append("\t");                                            
                            memory.Append(Row["ID_TO"].ToString());             // ID_TO
                            memory.Append("\t");                                            
                            memory.Append(Row["CURVE"].ToString());             // PumpCurve
                            memory.Append("\t");                                            
                            memory.Append(Row["INIT_STATUS"].ToString());       // InitStatus
                            memory.Append("\t");                                            
                            memory.Append(Convert.ToString(Row["STARTUP_DEPTH"], CultureInfo.InvariantCulture));     // StarupDepth
                            memory.Append("\t");                                            
                            memory.Append(Convert.ToString(Row["SHUTOFF_DEPTH"], CultureInfo.InvariantCulture));     // ShutoffDepth
                            memory.Append("\n");
                        }                        

                        memory.Append("\n");
                        // A second pass over the same conduit rows writes the cross sections under
                        // each conduit's own ID; the start-link renaming affects only nodes, not
                        // link IDs.
                        memory.Append("[XSECTIONS]\n");
                        memory.Append(";;ID_Link\tShape\tGeometry1\tGeometry2\tGeometry3\tGeometry4\tBarrels\tCulvert\n");

                        foreach (System.Data.DataRow Row in row_swmm_conduits)
                        {
                            memory.Append(Row["ID"].ToString());
                            memory.Append("\t");
                            memory.Append(Row["SHAPE"].ToString());
                            memory.Append("\t");
                            memory.Append(Convert.ToString(Row["GEOMETRY_1"], CultureInfo.InvariantCulture));
                            memory.Append("\t");
                            memory.Append(Convert.ToString(Row["GEOMETRY_2"], CultureInfo.InvariantCulture));
                            memory.Append("\t");
                            memory.Append(Convert.ToString(Row["GEOMETRY_3"], CultureInfo.InvariantCulture));
                            memory.Append("\t");
                            memory.Append(Convert.ToString(Row["GEOMETRY_4"], CultureInfo.InvariantCulture));
                            memory.Append("\t");
                            // BARRELS comes straight from the validated integer column; the line
                            // ends with a tab before the newline.
                            memory.Append(Convert.ToString(Row["BARRELS"], CultureInfo.InvariantCulture));
                            memory.Append("");
                            memory.Append("\t");
                            memory.Append("\n");
                        }

                        memory.Append("\n");
                        // Sheet inflows come first, and the start-link inflows gathered during the
                        // conduit loop are appended below them in the same section.
                        memory.Append("[INFLOWS]\n");
                        memory.Append(";;ID_Node\tConstituent\tTime_Series\tType\tMfactor\tSfactor\tBaseline\tPattern\n");

                        foreach (System.Data.DataRow Row in row_swmm_inflows)
                        {
                            Class_SMH _mh = listMHs.ListMHs.FirstOrDefault(d => d.ID == Row["ID"].ToString());
                            if (_mh != null)
                            {
                                // This is the same junction test as in the JUNCTIONS section, so
                                // no inflow is written on a node that was left out of the file.
                                if (_mh.TotalStarts == 0 || _mh.NumLinksOut > _mh.TotalStarts)
                                {
                                    memory.Append(Row["ID"].ToString());
                                    memory.Append("\t");
                                    memory.Append("FLOW");
                                    memory.Append("\t");
                                    // An empty time series is written as a pair of quotes, as for
                                    // start-link inflows.
                                    if (Row["TIMESERIES"].ToString() == "") memory.Append("\"\""); else memory.Append(Row["TIMESERIES"].ToString());
                                    memory.Append("\t");
                                    memory.Append("FLOW");
                                    memory.Append("\t");
                                    memory.Append("1");
                                    memory.Append("\t");
                                    memory.Append(Convert.ToString(Row["SCALE_FACTOR"], CultureInfo.InvariantCulture));
                                    memory.Append("\t");
                                    memory.Append(Convert.ToString(Row["BASELINE"], CultureInfo.InvariantCulture));
                                    memory.Append("\t");
                                    memory.Append(Row["BASELINE_PATT"].ToString());

                                    memory.Append("\n");
                                }
                            }

                        }
                        // This appends the start-link inflow lines built in the conduit loop,
                        // which already use the split-node names.
                        memory.Append(memory_Flows);
                        memory.Append("\n");
                        // Dry-weather flows from the sheet come first, filtered like the
                        // junctions, followed by the start-link lines.
                        memory.Append("[DWF]\n");
                        memory.Append(";;ID_Node\tConstituent\tBaseline\tPatterns\n");

                        foreach (System.Data.DataRow Row in row_swmm_dwf)
                        {
                            Class_SMH _mh = listMHs.ListMHs.FirstOrDefault(d => d.ID == Row["ID"].ToString());
                            if (_mh != null)
                            {
                                if (_mh.TotalStarts == 0 || _mh.NumLinksOut > _mh.TotalStarts)
                                {
                                    memory.Append(Row["ID"].ToString());
                                    memory.Append("\t");
                                    memory.Append("FLOW");
                                    memory.Append("\t");
                                    memory.Append(Convert.ToString(Row["BASELINE"], CultureInfo.InvariantCulture));
                                    // The patterns are quoted as in the start-link DWF lines, so
                                    // both sources produce lines of the same shape.
                                    memory.Append("\t\"");
                                    memory.Append(Row["BASELINE_PATT1"].ToString());
                                    memory.Append("\"\t\"");
                                    memory.Append(Row["BASELINE_PATT2"].ToString());
                                    memory.Append("\"\t\"");
                                    memory.Append(Row["BASELINE_PATT3"].ToString());
                                    memory.Append("\"\t\"");
                                    memory.Append(Row["BASELINE_PATT4"].ToString());
                                    memory.Append("\"\t");
                                    memory.Append("\n");
                                }
                            }
                        }
                        // This appends the start-link DWF lines built during the conduit loop.
                        memory.Append(memory_dwf);
                        memory.Append("\n");
                        // The report settings come from the REPORT rows of the defaults sheet, in
                        // query order.
                        memory.Append("[REPORT]\n");
                        memory.Append(";;Reporting\tOptions\n");
                        foreach (System.Data.DataRow Row in row_swmm_reports)
                        {
                            memory.Append(Row["SW_PARAMETER"].ToString());
                            memory.Append("\t");
                            memory.Append(Convert.ToString(Row["SW_VALUE"], CultureInfo.InvariantCulture));
                            memory.Append("\n");
                        }

                        memory.Append("\n");
                        // Node tags come from the four node sheets and link tags from conduits and
                        // pumps; a row with an empty TAG is skipped.
                        memory.Append("[TAGS]\n");
                        foreach (System.Data.DataRow Row in row_swmm_junctions)
                        {
                            // Junction tags are taken from every junction row, without the
                            // start-link filter used in the JUNCTIONS section.
                            if (Row["TAG"].ToString() != "")
                            {
                                memory.Append("Node"); memory.Append("\t");
                                memory.Append(Row["ID"].ToString());  memory.Append("\t");
                                memory.Append(Row["TAG"].ToString());  memory.Append("\n");
                            }
                        }
                        foreach (System.Data.DataRow Row in row_swmm_outfall)
                        {
                            if (Row["TAG"].ToString() != "")
                            {
                                memory.Append("Node"); memory.Append("\t");
                                memory.Append(Row["ID"].ToString()); memory.Append("\t");
                                memory.Append(Row["TAG"].ToString()); memory.Append("\n");
                            }
                        }
                        foreach (System.Data.DataRow Row in row_swmm_dividers)
                        {   
                            if (Row["TAG"].ToString() != "")
                            {
                                memory.Append("Node"); memory.Append("\t");
                                memory.Append(Row["ID"].ToString()); memory.Append("\t");
                                memory.Append(Row["TAG"].ToString()); memory.Append("\n");
                            }
                        }
                        foreach (System.Data.DataRow Row in row_swmm_storage)
                        {
                            if (Row["TAG"].ToString() != "")
                            {
                                memory.Append("Node"); memory.Append("\t");
                                memory.Append(Row["ID"].ToString()); memory.Append("\t");
                                memory.Append(Row["TAG"].ToString()); memory.Append("\n");
                            }
                        }
                        foreach (System.Data.DataRow Row in row_swmm_conduits)
                        {
                            if (Row["TAG"].ToString() != "")
                            {
                                // Conduit tags use the conduit's ID, which the start-link renaming
                                // does not change.
                                memory.Append("Link"); memory.Append("\t");
                                memory.Append(Row["ID"].ToString()); memory.Append("\t");
                                memory.Append(Row["TAG"].ToString()); memory.Append("\n");
                            }
                        }
                        foreach (System.Data.DataRow Row in row_swmm_pump)
                        {
                            if (Row["TAG"].ToString() != "")
                            {
                                memory.Append("Link"); memory.Append("\t");
                                memory.Append(Row["ID"].ToString()); memory.Append("\t");
                                memory.Append(Row["TAG"].ToString()); memory.Append("\n");
                            }
                        }
                        memory.Append("\n");
                        //-------------------------------------------------------
                        // MAP
                        //-------------------------------------------------------
                        memory.Append("[MAP]\n");

                        // Stays empty if the query returns no row, and the DIMENSIONS line then
                        // carries no values.
                        string cornersCoord = "";
                        // The map extent is the bounding box of the junction coordinates only. The
                        // query has no ID filter, so it includes every row with coordinates;
                        // outfalls, dividers, storage and vertices are not part of the box.
                        SQLString = @"SELECT 
                                MIN(NODES.X_COORD)  AS X_MIN,
                                MIN(NODES.Y_COORD)  AS Y_MIN,    
                                MAX(NODES.X_COORD)  AS X_MAX,
                                MAX(NODES.Y_COORD)  AS Y_MAX 
                            FROM [SWMM_JUNCTION$] NODES;";
                        ExcelObj.CreateDataSet(SQLString);
                        row_swmm_dimensions = ExcelObj.MyDataSet.Tables[0].Rows;
                        // An aggregate query returns a single row, so this loop assigns the corner
                        // string once, in the order X min, Y min, X max, Y max.
                        foreach (System.Data.DataRow Row in row_swmm_dimensions)
                        {
                            cornersCoord = Convert.ToString(Row["X_MIN"], CultureInfo.InvariantCulture) + "\t" + Convert.ToString(Row["Y_MIN"], CultureInfo.InvariantCulture) + "\t" + Convert.ToString(Row["X_MAX"], CultureInfo.InvariantCulture) + "\t" + Convert.ToString(Row["Y_MAX"], CultureInfo.InvariantCulture);
                        }
                        // The map units are always written as None.
                        memory.Append("DIMENSIONS" + "\t" + cornersCoord + "\n");
                        memory.Append("UNITS" + "\t" + "None\n");
                        memory.Append("\n");
                        //-------------------------------------------------------
                        // NODES
                        //-------------------------------------------------------
                        memory.Append("[COORDINATES]\n");
                        // Node coordinates follow the same order as the node sections: junctions,
                        // outfalls, dividers, storage, then the split nodes.
                        memory.Append(";;ID_Node\tX-Coord\tY-Coord\n");
                        

                        foreach (System.Data.DataRow Row in row_swmm_junctions)
                        {
                            Class_SMH _mh = listMHs.ListMHs.FirstOrDefault(d => d.ID == Row["ID"].ToString());
                            if (_mh != null)
                            {
                                // This is the junction filter again, so coordinates are written
                                // only for junctions that appear in the JUNCTIONS section.
                                if (_mh.TotalStarts == 0 || _mh.NumLinksOut > _mh.TotalStarts)
                                {
                                    memory.Append(Row["ID"].ToString()); memory.Append("\t");
                                    memory.Append(Convert.ToString(Row["X_COORD"], CultureInfo.InvariantCulture)); memory.Append("\t");
                                    memory.Append(Convert.ToString(Row["Y_COORD"], CultureInfo.InvariantCulture));
                                    memory.Append("\n");
                                }
                            }

                        }

                        // Outfall, divider and storage coordinates are written for every row,
                        // since those sections are not filtered.
                        foreach (System.Data.DataRow Row in row_swmm_outfall)
                        {
                            memory.Append(Row["ID"].ToString()); memory.Append("\t");
                            memory.Append(Convert.ToString(Row["X_COORD"], CultureInfo.InvariantCulture)); memory.Append("\t");
                            memory.Append(Convert.ToString(Row["Y_COORD"], CultureInfo.InvariantCulture));
                            memory.Append("\n");
                        }
                        foreach (System.Data.DataRow Row in row_swmm_dividers)
                        {
                            memory.Append(Row["ID"].ToString()); memory.Append("\t");
                            memory.Append(Convert.ToString(Row["X_COORD"], CultureInfo.InvariantCulture)); memory.Append("\t");
                            memory.Append(Convert.ToString(Row["Y_COORD"], CultureInfo.InvariantCulture));
                            memory.Append("\n");
                        }
                        foreach (System.Data.DataRow Row in row_swmm_storage)
                        {
                            memory.Append(Row["ID"].ToString()); memory.Append("\t");
                            memory.Append(Convert.ToString(Row["X_COORD"], CultureInfo.InvariantCulture)); memory.Append("\t");
                            memory.Append(Convert.ToString(Row["Y_COORD"], CultureInfo.InvariantCulture));
                            memory.Append("\n");
                        }
                        // This adds the split-node coordinates collected while the JUNCTIONS
                        // section was built.
                        memory.Append(memory_coord);
                        memory.Append("\n");
                        memory.Append("[VERTICES]\n");
                        memory.Append(";;ID_Link\tX-Coord\tY-Coord\n");
                        // Rows arrive already sorted by link ID and vertex index from the query,
                        // and are written in that order.
                        foreach (System.Data.DataRow Row in row_swmm_vertices)
                        {
                            // Each vertex line starts with a single space before the link ID.
                            memory.Append(" ");
                            memory.Append(Row["ID"].ToString()); memory.Append("\t");
                            memory.Append(Convert.ToString(Row["X_COORD"], CultureInfo.InvariantCulture)); memory.Append("\t");
                            memory.Append(Convert.ToString(Row["Y_COORD"], CultureInfo.InvariantCulture));
                            memory.Append("\n");
                        }
                        // The whole file is written in one call, and only after every section has
                        // been built. After an exception during the build the catch removes the
                        // file.
                        stream.WriteLine(memory);
                        //-------------------------------------------------------
                    }
                    #endregion
                    // FIN CREACIÓN DE EXPORTACIÓN A ARCHIVO SWMM (inp)
                    catch (System.Exception ex)
                    {
                        // A file created before the error holds no model: it is closed and
                        // removed, so finally reports the failure.
                        if (stream != null) ClassOLEDB.DeleteTextFile(ref stream);
                        // The exception message is used as a code: "1" means the workbook could
                        // not be read, "3" means validation failed, and "4" means the save was
                        // cancelled. Any other message, including runtime errors from the write
                        // phase, is shown as it stands.
                        switch (ex.Message)
                        {   case "1":
                                MessageBox.Show("Error al leer el archivo de Excel", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                break;
                            case "3":
                                // The collected validation problems are saved as a report before
                                // its path is shown, in the message box and on the command line.
                                ExcelObj.SaveReport();
                                MessageBox.Show("Error en la estructura del archivo de Excel, verifique el archivo reporte de la ruta: \n" + ExcelObj.FilePathReport, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                ed.WriteMessage("\nArchivo reporte: {0}", ExcelObj.FilePathReport);
                                break;
                            case "4":
                                MessageBox.Show("*****Cancelado por el usuario*****", "Advertencia", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                ed.WriteMessage("\n*****Cancelado por el usuario*****");
                                break;
                            default:
                                // Unexpected errors show only the exception's message text.
                                MessageBox.Show(ex.Message);
                                break;
                        }
                    }
                    finally
                    {
                        // Runs on success and on every caught error, so the metrics call happens
                        // once per completed command.
                        ClassLicenseToolcaz.ToolcazUpdateMetrics_WIN(dicMetric);
                        progress.Stop();
                        progress.Dispose();
                        // The connection is closed before the copy is deleted, because the copy is
                        // the file the connection reads.
                        ExcelObj.CloseConnection();
                        Utilities.DeleteCopyFile(pathFileCopy);
                        // Removing the filter here pairs with the AddMessageFilter call before the
                        // try block.
                        System.Windows.Forms.Application.RemoveMessageFilter(filter);

                        // A non-null stream means the file was created and written, so it is
                        // closed and success is reported.
                        if (stream != null)
                        {
                            // Closing the stream completes the write started by the single
                            // WriteLine call at the end of the try block.
                            stream.Close();
                            MessageBox.Show("Proceso terminado", "Estado", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            ed.WriteMessage("\n{0}", "Proceso terminado...");
                        }
                        else
                        {
                            // Reached when no file was created, such as a cancelled save dialog,
                            // or when the catch block cleared the stream after an error.
                            MessageBox.Show("No se puedo generar archivo SWMM", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            ed.WriteMessage("\n{0}", "SWMM no se pudo generar");
                        }
                            
                    }   
              
        }
    }
}
