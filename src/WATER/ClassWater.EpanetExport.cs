/*
 * Builds an EPANET input (.inp) file for a water network from an Excel workbook, run as the
 * AutoCAD command TCAZ_EPANET. After a premium-account check and the choice of a workbook, it
 * reads a temporary copy through ClassOLEDB. Each of nine sheets is checked for existence and
 * required columns, queried with SQL into a DataRowCollection, and type-checked, and problems are
 * gathered on the connection object and tested once after the last sheet. Only then is every
 * EPANET section, from [TITLE] to [END], assembled in one StringBuilder and written to the chosen
 * text file. Failures travel as short exception message codes to a catch that deletes any created
 * file, and a finally block releases the meter, connection, copy and message filter and reports
 * the outcome.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;
using Caldaria.Toolcaz.UTILS;
using static Caldaria.Toolcaz.UTILS.ClassUtility;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;

namespace Caldaria.Toolcaz.WATER
{
    public partial class ClassWater
    {
        /// <summary>
        /// Registered as the AutoCAD command TCAZ_EPANET. It works on the active drawing's editor
        /// for command-line messages and uses Windows message boxes for dialogs.
        /// </summary>
        [CommandMethod("TCAZ_EPANET")]
        public void WaterExportEPANET()
        {   
            // The command is stopped only by the premium check on the next line. The login call
            // comes first, and nothing here tests what it returns.
            ClassLicenseToolcaz.ToolcazIsLogin();
            // This return and the two after it happen before the try block, so the finally cleanup
            // does not run for them. At these points no copy, connection, meter start or message
            // filter exists yet, so there is nothing to release.
            if (!ClassLicenseToolcaz.ToolcazAccountIsPremium()) return;

            #region -----> Open Filedialog to select excel file

            // A null path means no workbook was chosen, and the command ends without any message.
            string filepathExcel = Utilities.GetPathFile("Archivo Excel para exportar ACUEDUCTO a EPANET");
            if (filepathExcel == null) return;
 
            //----- copy file temporal
            string copyFile = Utilities.CreateCopyFile(filepathExcel);

            // All reads below go to this temporary copy, which finally deletes. The connection
            // never opens the user's own workbook.
            if (copyFile == null) return;

            //connect to excel Data Base
            var xlsDB = new ClassOLEDB(copyFile, ClassOLEDB.ModeFile.fileRead);

            #endregion

            //*********************************************************

            #region -----> Variables

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor acEd = doc.Editor;
            // This first meter only shows the loading message. A fresh meter replaces it at the
            // validation step, and that later one is the meter finally stops.
            ProgressMeter meterProgress = new ProgressMeter();

            // Sent to the metrics update in finally on every path through the try. The WaterEPANET
            // count keeps its starting value of 0 in this method.
            Dictionary<string, double> diccMetricasToolcaz = new Dictionary<string, double>()
            {
                {"WaterEPANET", 0 }
            };

            #endregion

            //----- create filters for forms
            meterProgress.Start("Cargando archivo de Excel:");
            
            // Registered with WinForms for the length of the command and removed again in finally,
            // so it does not stay active after this run.
            MyMessageFilter messageFilter = new MyMessageFilter();
            Application.AddMessageFilter(messageFilter);

            #region -----> variables para sheet excel
            // Both are reused for every sheet: SheetName names the sheet for the existence, column
            // and data checks, and sqlString holds the query about to be run.
            string sqlString, SheetName;
            
            // The whole .inp text is assembled in memory and written in a single call at the end.
            // Nothing reaches the output file until every section has been built.
            StringBuilder sbTxt = new StringBuilder();
            // Each collection stays null unless its sheet exists and passes the column check. The
            // writing stage later iterates every one of them.
            DataRowCollection wNodes_rows = null;
            DataRowCollection wReservoirs_rows = null;
            DataRowCollection wTanks_rows = null;
            DataRowCollection wPipes_rows = null;
            DataRowCollection wPumps_rows = null;
            DataRowCollection wValves_rows = null;
            DataRowCollection wPatterns_rows = null;
            DataRowCollection wSettings_rows = null;
            DataRowCollection wVertices_rows = null;
            // Each sheet sends ValidateColumns every required column set to false, plus
            // ALL_COLUMNS set to true. Only the ALL_COLUMNS flag of the returned dictionary is
            // read afterwards.
            Dictionary<string, bool> dictColumns;
            // Maps each selected column to the type label that ValidateDataSet checks the fetched
            // rows against.
            Dictionary<string, string> dictTypeValueCell;

            #endregion
            // Stays null until the output file is created. Catch and finally both test it to
            // decide whether there is a file to delete or to close.
            StreamWriter writeFile = null; //archivo txt
            
            // Codes "1" and "3" are thrown as plain message text so the catch can pick the
            // matching dialog. Any other exception raised in here reaches the default case.
            try
            {

                //****** Read data from Excel ******
                #region -----> Validations

                //verifica si OLEDB si se crea OLEDB
                if (xlsDB.IsError) throw new System.Exception("1");

                // Set by TryGetValue from each sheet's returned dictionary; it becomes false if
                // ALL_COLUMNS is missing from that dictionary.
                bool hasColumns;
                bool hasSheet = true;

                // A new meter with a limit of 10. One tick is taken before the first sheet and one
                // between each pair of sheets, so the nine sheets advance it steadily.
                meterProgress = new ProgressMeter();
                meterProgress.SetLimit(10);
                meterProgress.Start("Validando Excel:");
                meterProgress.MeterProgress();
                // Lets waiting window messages, such as the meter's repaint, be handled between
                // the sheet checks.
                Application.DoEvents();

                #region -----> EPA_NODE
                //**Valida sheet EPA_NODE
                SheetName = "EPA_NODE";
                // Sheets are handled independently and in a fixed order. A missing sheet or an
                // incomplete column set skips only that sheet's block, and the checks go on with
                // the next sheet.
                hasSheet = xlsDB.ValidateExistSheet(SheetName);

                if (hasSheet)
                {
                    //**Validar columnas de la hoja EPA_NODE
                    dictColumns = new Dictionary<string, bool>()
                    {  
                        {"ID", false},
                        {"X_COORD", false},
                        {"Y_COORD", false},
                        {"ELEVATION", false},
                        {"B_DEMAND", false},
                        {"PATTERN", false},
                        {"TAG", false},
                        {"DESCRIPTION", false},                        
                        {"ALL_COLUMNS", true },
                    };

                    // The assignment keeps whichever dictionary ValidateColumns hands back, and
                    // the ALL_COLUMNS test reads from that returned object.
                    dictColumns = xlsDB.ValidateColumns(SheetName, dictColumns);

                    dictColumns.TryGetValue("ALL_COLUMNS", out hasColumns);

                    // Without every required column the query is not run, and wNodes_rows stays
                    // null.
                    if (hasColumns)
                    {

                        //read datasheet
                        sqlString = @"SELECT
                                    NODES.ID,                                     
                                    NODES.X_COORD, 
                                    NODES.Y_COORD, 
                                    ROUND(NODES.ELEVATION,3) AS ELEVATION, 
                                    ROUND(NODES.B_DEMAND, 3) AS B_DEMAND, 
                                    NODES.PATTERN,
                                    NODES.TAG,
                                    NODES.DESCRIPTION 
                                 FROM [EPA_NODE$] NODES
                                    WHERE NODES.ID IS NOT NULL AND NODES.ID <> '';";

                        // The SELECT order fixes the row indexes used when writing: 0 ID, 1
                        // X_COORD, 2 Y_COORD, 3 ELEVATION, 4 B_DEMAND, 5 PATTERN, 6 TAG, 7
                        // DESCRIPTION. ROUND(...,3) trims elevation and demand, so 101.23456
                        // becomes 101.235. The WHERE clause drops rows whose ID is null or empty
                        // text.
                        xlsDB.CreateDataSet(sqlString);

                        // Read straight after the query, because every later sheet's query is read
                        // back through the same MyDataSet.Tables[0].
                        wNodes_rows = xlsDB.MyDataSet.Tables[0].Rows;

                        //**valida datatype de la hoja EPA_NODE
                        dictTypeValueCell = new Dictionary<string, string>()
                        {  
                            {"ID", "string"},
                            {"X_COORD", "double"},
                            {"Y_COORD", "double"},
                            {"ELEVATION", "double"},
                            {"B_DEMAND", "double"},
                            {"PATTERN", "string-null"},
                            {"TAG", "string-null"},
                            {"DESCRIPTION", "string-null"},   
                        };

                        // Its outcome is not tested here. The single IsError test after the last
                        // sheet decides whether any file is written.
                        xlsDB.ValidateDataSet(SheetName, wNodes_rows, dictTypeValueCell);

                    }
                }

                #endregion

                meterProgress.MeterProgress();
                Application.DoEvents();

                #region -----> EPA_RESERVOIR
                //**Valida sheet EPA_RESERVOIR
                SheetName = "EPA_RESERVOIR";
                // Reservoirs have no demand column, so their column list and their row indexes
                // differ from those of the junctions.
                hasSheet = xlsDB.ValidateExistSheet(SheetName);

                if (hasSheet)
                {
                    //**Validar columnas de la hoja EPA_RESERVOIR
                    dictColumns = new Dictionary<string, bool>()
                    {  
                        {"ID", false},
                        {"X_COORD", false},
                        {"Y_COORD", false},
                        {"ELEVATION", false},
                        {"PATTERN", false},
                        {"TAG", false},
                        {"DESCRIPTION", false},                        
                        {"ALL_COLUMNS", true },
                    };

                    dictColumns = xlsDB.ValidateColumns(SheetName, dictColumns);

                    dictColumns.TryGetValue("ALL_COLUMNS", out hasColumns);

                    if (hasColumns)
                    {

                        //read datasheet
                        sqlString = @"SELECT
                                    RESERV.ID,                                     
                                    RESERV.X_COORD, 
                                    RESERV.Y_COORD, 
                                    ROUND(RESERV.ELEVATION,3) AS ELEVATION, 
                                    RESERV.PATTERN,
                                    RESERV.TAG,
                                    RESERV.DESCRIPTION 
                                 FROM [EPA_RESERVOIR$] RESERV
                                    WHERE RESERV.ID IS NOT NULL AND RESERV.ID <> '';";

                        // Row indexes for writing: 0 ID, 1 X_COORD, 2 Y_COORD, 3 ELEVATION, 4
                        // PATTERN, 5 TAG, 6 DESCRIPTION. TAG sits at 5 here, not at 6 as for
                        // junctions.
                        xlsDB.CreateDataSet(sqlString);

                        wReservoirs_rows = xlsDB.MyDataSet.Tables[0].Rows;

                        //**valida datatype de la hoja EPA_RESERVOIR
                        dictTypeValueCell = new Dictionary<string, string>()
                        {  
                            {"ID", "string"},
                            {"X_COORD", "double"},
                            {"Y_COORD", "double"},
                            {"ELEVATION", "double"},
                            {"PATTERN", "string-null"},
                            {"TAG", "string-null"},
                            {"DESCRIPTION", "string-null"},   
                        };

                        xlsDB.ValidateDataSet(SheetName, wReservoirs_rows, dictTypeValueCell);

                    }

                }
                #endregion

                meterProgress.MeterProgress();
                Application.DoEvents();

                #region -----> EPA_TANK
                //**Valida sheet EPA_TANK
                SheetName = "EPA_TANK";
                // Tanks carry the largest column set, and every column but VOL_CURVE, TAG and
                // DESCRIPTION must pass as a number.
                hasSheet = xlsDB.ValidateExistSheet(SheetName);

                if (hasSheet)
                {
                    //**Validar columnas de la hoja EPA_TANK
                    dictColumns = new Dictionary<string, bool>()
                    {  
                        {"ID", false},
                        {"X_COORD", false},
                        {"Y_COORD", false},
                        {"ELEVATION", false},
                        {"INIT_LEVEL", false},
                        {"MIN_LEVEL", false},
                        {"MAX_LEVEL", false},
                        {"DIAMETER", false},
                        {"MIN_VOLUMEN", false},
                        {"VOL_CURVE", false},
                        {"TAG", false},
                        {"DESCRIPTION", false},                        
                        {"ALL_COLUMNS", true },
                    };

                    dictColumns = xlsDB.ValidateColumns(SheetName, dictColumns);

                    dictColumns.TryGetValue("ALL_COLUMNS", out hasColumns);

                    if (hasColumns)
                    {

                        //read datasheet
                        sqlString = @"SELECT
                                    TANK.ID,                                     
                                    TANK.X_COORD, 
                                    TANK.Y_COORD, 
                                    ROUND(TANK.ELEVATION,3) AS ELEVATION, 
                                    ROUND(TANK.INIT_LEVEL,3) AS INIT_LEVEL, 
                                    ROUND(TANK.MIN_LEVEL,3) AS MIN_LEVEL, 
                                    ROUND(TANK.MAX_LEVEL,3) AS MAX_LEVEL, 
                                    ROUND(TANK.DIAMETER,3) AS DIAMETER, 
                                    ROUND(TANK.MIN_VOLUMEN,3) AS MIN_VOLUMEN, 
                                    TANK.VOL_CURVE,
                                    TANK.TAG,
                                    TANK.DESCRIPTION 
                                 FROM [EPA_TANK$] TANK
                                    WHERE TANK.ID IS NOT NULL AND TANK.ID <> '';";

                        // Indexes: 0 ID, 1 and 2 the coordinates, 3 ELEVATION, 4 INIT_LEVEL, 5
                        // MIN_LEVEL, 6 MAX_LEVEL, 7 DIAMETER, 8 MIN_VOLUMEN, 9 VOL_CURVE, 10 TAG,
                        // 11 DESCRIPTION. Every level, the diameter and the volume are rounded to
                        // 3 decimals.
                        xlsDB.CreateDataSet(sqlString);

                        wTanks_rows = xlsDB.MyDataSet.Tables[0].Rows;

                        //**valida datatype de la hoja EPA_TANK
                        dictTypeValueCell = new Dictionary<string, string>()
                        {  
                            {"ID", "string"},
                            {"X_COORD", "double"},
                            {"Y_COORD", "double"},
                            {"ELEVATION", "double"},
                            {"INIT_LEVEL", "double"},
                            {"MIN_LEVEL", "double"},
                            {"MAX_LEVEL", "double"},
                            {"DIAMETER", "double"},
                            {"MIN_VOLUMEN", "double"},
                            {"VOL_CURVE", "string-null"},
                            {"TAG", "string-null"},
                            {"DESCRIPTION", "string-null"},   
                        };

                        xlsDB.ValidateDataSet(SheetName, wTanks_rows, dictTypeValueCell);

                    }
                }
                #endregion

                meterProgress.MeterProgress();
                Application.DoEvents();

                #region -----> EPA_PIPE
                //**Valida sheet EPA_PIPE
                SheetName = "EPA_PIPE";
                // Pipes are link elements. ID_FROM and ID_TO name the end nodes, and they are
                // checked only as strings, never matched against the node sheets.
                hasSheet = xlsDB.ValidateExistSheet(SheetName);


                if (hasSheet)
                {
                    //**Validar columnas de la hoja EPA_PIPE
                    dictColumns = new Dictionary<string, bool>()
                    {  
                        {"ID", false},
                        {"ID_FROM", false},
                        {"ID_TO", false},
                        {"LENGTH", false},
                        {"DIAMETER", false},
                        {"ROUGHNESS", false},
                        {"MINOR_LOSS", false},
                        {"STATUS", false},
                        {"TAG", false},
                        {"DESCRIPTION", false},                        
                        {"ALL_COLUMNS", true },
                    };

                    dictColumns = xlsDB.ValidateColumns(SheetName, dictColumns);

                    dictColumns.TryGetValue("ALL_COLUMNS", out hasColumns);

                    if (hasColumns)
                    {
                        //read datasheet
                        sqlString = @"SELECT
                                    PIPE.ID,                                     
                                    PIPE.ID_FROM, 
                                    PIPE.ID_TO, 
                                    ROUND(PIPE.LENGTH,3) AS LENGTH, 
                                    PIPE.DIAMETER, 
                                    ROUND(PIPE.ROUGHNESS,4) AS ROUGHNESS, 
                                    ROUND(PIPE.MINOR_LOSS,3) AS MINOR_LOSS, 
                                    PIPE.STATUS,
                                    PIPE.TAG,
                                    PIPE.DESCRIPTION 
                                 FROM [EPA_PIPE$] PIPE
                                    WHERE PIPE.ID IS NOT NULL AND PIPE.ID <> '';";

                        // Indexes: 0 ID, 1 ID_FROM, 2 ID_TO, 3 LENGTH, 4 DIAMETER, 5 ROUGHNESS, 6
                        // MINOR_LOSS, 7 STATUS, 8 TAG, 9 DESCRIPTION. ROUGHNESS keeps 4 decimals,
                        // so 0.00152 becomes 0.0015 and 0.000015 becomes 0. DIAMETER is read
                        // without rounding.
                        xlsDB.CreateDataSet(sqlString);

                        wPipes_rows = xlsDB.MyDataSet.Tables[0].Rows;

                        //**valida datatype de la hoja EPA_PIPE
                        dictTypeValueCell = new Dictionary<string, string>()
                        {  
                            {"ID", "string"},
                            {"ID_FROM", "string"},
                            {"ID_TO", "string"},
                            {"LENGTH", "double"},
                            {"DIAMETER", "double"},
                            {"ROUGHNESS", "double"},
                            {"MINOR_LOSS", "double"},
                            {"STATUS", "string"},
                            {"TAG", "string-null"},
                            {"DESCRIPTION", "string-null"},   
                        };

                        xlsDB.ValidateDataSet(SheetName, wPipes_rows, dictTypeValueCell);

                    }
                }
                #endregion

                meterProgress.MeterProgress();
                Application.DoEvents();

                #region -----> EPA_PUMP
                //**Valida sheet EPA_PUMP
                SheetName = "EPA_PUMP";
                // CURVE_HEAD and PATTERN carry the label "string" while POWER and SPEED carry
                // "double-null". The pump writer still tests all four cells for empty text before
                // using them.
                hasSheet = xlsDB.ValidateExistSheet(SheetName);


                if (hasSheet)
                {
                    //**Validar columnas de la hoja EPA_PUMP
                    dictColumns = new Dictionary<string, bool>()
                    {  
                        {"ID", false},
                        {"ID_FROM", false},
                        {"ID_TO", false},
                        {"CURVE_HEAD", false},
                        {"POWER", false},
                        {"SPEED", false},
                        {"PATTERN", false},
                        {"INIT_STATUS", false},
                        {"TAG", false},
                        {"DESCRIPTION", false},                        
                        {"ALL_COLUMNS", true },
                    };

                    dictColumns = xlsDB.ValidateColumns(SheetName, dictColumns);

                    dictColumns.TryGetValue("ALL_COLUMNS", out hasColumns);

                    if (hasColumns)
                    {
                        //read datasheet
                        sqlString = @"SELECT
                                    PUMP.ID,                                     
                                    PUMP.ID_FROM, 
                                    PUMP.ID_TO, 
                                    PUMP.CURVE_HEAD, 
                                    PUMP.POWER, 
                                    PUMP.SPEED, 
                                    PUMP.PATTERN, 
                                    PUMP.INIT_STATUS,
                                    PUMP.TAG,
                                    PUMP.DESCRIPTION 
                                 FROM [EPA_PUMP$] PUMP
                                    WHERE PUMP.ID IS NOT NULL AND PUMP.ID <> '';";

                        // Indexes: 0 ID, 1 ID_FROM, 2 ID_TO, 3 CURVE_HEAD, 4 POWER, 5 SPEED, 6
                        // PATTERN, 7 INIT_STATUS, 8 TAG, 9 DESCRIPTION. Nothing is rounded, and an
                        // empty cell comes back as DBNull, which ToString turns into empty text
                        // when the file is written.
                        xlsDB.CreateDataSet(sqlString);

                        wPumps_rows = xlsDB.MyDataSet.Tables[0].Rows;

                        //**valida datatype de la hoja EPA_PUMP
                        dictTypeValueCell = new Dictionary<string, string>()
                        {  
                            {"ID", "string"},
                            {"ID_FROM", "string"},
                            {"ID_TO", "string"},
                            {"CURVE_HEAD", "string"},
                            {"POWER", "double-null"},
                            {"SPEED", "double-null"},
                            {"PATTERN", "string"},
                            {"INIT_STATUS", "string"},
                            {"TAG", "string-null"},
                            {"DESCRIPTION", "string-null"},   
                        };

                        xlsDB.ValidateDataSet(SheetName, wPumps_rows, dictTypeValueCell);

                    }
                }
                #endregion

                meterProgress.MeterProgress();
                Application.DoEvents();

                #region -----> EPA_VALVE
                //**Valida sheet EPA_VALVE
                SheetName = "EPA_VALVE";
                // Valves are links like pipes, and they add a type and a numeric setting.
                hasSheet = xlsDB.ValidateExistSheet(SheetName);


                if (hasSheet)
                {
                    //**Validar columnas de la hoja EPA_VALVE
                    dictColumns = new Dictionary<string, bool>()
                    {  
                        {"ID", false},
                        {"ID_FROM", false},
                        {"ID_TO", false},
                        {"DIAMETER", false},
                        {"TYPE_VALVE", false},
                        {"SETTING_VALVE", false},
                        {"MINOR_LOSS", false},
                        {"STATUS", false},
                        {"TAG", false},
                        {"DESCRIPTION", false},                        
                        {"ALL_COLUMNS", true },
                    };

                    dictColumns = xlsDB.ValidateColumns(SheetName, dictColumns);

                    dictColumns.TryGetValue("ALL_COLUMNS", out hasColumns);

                    if (hasColumns)
                    {
                        //read datasheet
                        sqlString = @"SELECT
                                    VALVE.ID,                                     
                                    VALVE.ID_FROM, 
                                    VALVE.ID_TO, 
                                    VALVE.DIAMETER, 
                                    VALVE.TYPE_VALVE, 
                                    VALVE.SETTING_VALVE, 
                                    VALVE.MINOR_LOSS, 
                                    VALVE.STATUS,
                                    VALVE.TAG,
                                    VALVE.DESCRIPTION 
                                 FROM [EPA_VALVE$] VALVE
                                    WHERE VALVE.ID IS NOT NULL AND VALVE.ID <> '';";

                        // Indexes: 0 ID, 1 ID_FROM, 2 ID_TO, 3 DIAMETER, 4 TYPE_VALVE, 5
                        // SETTING_VALVE, 6 MINOR_LOSS, 7 STATUS, 8 TAG, 9 DESCRIPTION.
                        xlsDB.CreateDataSet(sqlString);

                        wValves_rows = xlsDB.MyDataSet.Tables[0].Rows;

                        //**valida datatype de la hoja EPA_VALVE
                        dictTypeValueCell = new Dictionary<string, string>()
                        {  
                            {"ID", "string"},
                            {"ID_FROM", "string"},
                            {"ID_TO", "string"},
                            {"DIAMETER", "double"},
                            {"TYPE_VALVE", "string"},
                            {"SETTING_VALVE", "double"},
                            {"MINOR_LOSS", "double"},
                            {"STATUS", "string"},
                            {"TAG", "string-null"},
                            {"DESCRIPTION", "string-null"},   
                        };

                        xlsDB.ValidateDataSet(SheetName, wValves_rows, dictTypeValueCell);

                    }
                }

                #endregion

                meterProgress.MeterProgress();
                Application.DoEvents();

                #region -----> EPA_PATTERN
                //**Valida sheet EPA_PATTERN
                SheetName = "EPA_PATTERN";

                // PERIOD must pass as an integer. It only orders the multipliers and is never
                // written to the file.
                hasSheet = xlsDB.ValidateExistSheet(SheetName);

                if (hasSheet)
                {
                    //**Validar columnas de la hoja EPA_PATTERN
                    dictColumns = new Dictionary<string, bool>()
                    {  
                        {"ID", false},
                        {"PERIOD", false},
                        {"MULTIPLIER", false},
                        {"ALL_COLUMNS", true },
                    };

                    dictColumns = xlsDB.ValidateColumns(SheetName, dictColumns);

                    dictColumns.TryGetValue("ALL_COLUMNS", out hasColumns);

                    if (hasColumns)
                    {
                        //read datasheet
                        sqlString = @"SELECT 
                                    PATT.ID,                                    
                                    PATT.PERIOD, 
                                    PATT.MULTIPLIER 
                                 FROM [EPA_PATTERN$] PATT
                                    WHERE PATT.ID IS NOT NULL ORDER BY PATT.ID ASC, PATT.PERIOD ASC;";

                        // ORDER BY ID then PERIOD keeps each pattern's rows together and in period
                        // order, and the [PATTERNS] writer depends on that. Unlike the other
                        // sheets, this WHERE clause drops null IDs but not IDs that are empty
                        // text.
                        xlsDB.CreateDataSet(sqlString);

                        wPatterns_rows = xlsDB.MyDataSet.Tables[0].Rows;

                        //**valida datatype de la hoja EPA_PATTERN
                        dictTypeValueCell = new Dictionary<string, string>()
                        {  
                            {"ID", "string"},
                            {"PERIOD", "integer"},
                            {"MULTIPLIER", "double"},
                        };

                        xlsDB.ValidateDataSet(SheetName, wPatterns_rows, dictTypeValueCell);

                    }
                }

                #endregion

                meterProgress.MeterProgress();
                Application.DoEvents();

                #region -----> EPA_DEFAULTS
                //**Valida sheet EPA_DEFAULTS
                SheetName = "EPA_DEFAULTS";

                // EPA_DEFAULTS supplies the free-form ENERGY, REACTIONS, TIMES, REPORT and OPTIONS
                // entries, one section/parameter/value row per entry.
                hasSheet = xlsDB.ValidateExistSheet(SheetName);

                if (hasSheet)
                {
                    //**Validar columnas de la hoja EPA_DEFAULTS
                    dictColumns = new Dictionary<string, bool>()
                    {  
                        {"EPA_SECTION", false},
                        {"EPA_PARAMETER", false},
                        {"EPA_VALUE", false},
                        {"ALL_COLUMNS", true },
                    };

                    dictColumns = xlsDB.ValidateColumns(SheetName, dictColumns);

                    dictColumns.TryGetValue("ALL_COLUMNS", out hasColumns);

                    if (hasColumns)
                    {
                        //read datasheet
                        sqlString = @"SELECT 
                                    SETTINGS.EPA_SECTION,                                    
                                    SETTINGS.EPA_PARAMETER, 
                                    SETTINGS.EPA_VALUE 
                                 FROM [EPA_DEFAULTS$] SETTINGS
                                    WHERE SETTINGS.EPA_SECTION IS NOT NULL AND SETTINGS.EPA_SECTION <> '';";

                        // Indexes: 0 EPA_SECTION, 1 EPA_PARAMETER, 2 EPA_VALUE. There is no ORDER
                        // BY, so the parameters of each settings section are written in the order
                        // the query returns them.
                        xlsDB.CreateDataSet(sqlString);

                        wSettings_rows = xlsDB.MyDataSet.Tables[0].Rows;

                        //**valida datatype de la hoja EPA_DEFAULTS
                        dictTypeValueCell = new Dictionary<string, string>()
                        {  
                            {"EPA_SECTION", "string"},
                            {"EPA_PARAMETER", "string"},
                            {"EPA_VALUE", "string-null"},
                        };

                        xlsDB.ValidateDataSet(SheetName, wSettings_rows, dictTypeValueCell);

                    }
                }

                #endregion

                meterProgress.MeterProgress();
                Application.DoEvents();

                #region -----> VERTICES
                //**Valida sheet VERTICES
                SheetName = "VERTICES";
                
                // VERTICES holds the intermediate bend points of links, keyed by the link ID.
                hasSheet = xlsDB.ValidateExistSheet(SheetName);

                if (hasSheet)
                {
                    //**Validar columnas de la hoja VERTICES
                    dictColumns = new Dictionary<string, bool>()
                    {  
                        {"ID", false},
                        {"INDEX_V", false},
                        {"X_COORD", false},
                        {"Y_COORD", false},
                        {"ALL_COLUMNS", true },
                    };

                    dictColumns = xlsDB.ValidateColumns(SheetName, dictColumns);

                    dictColumns.TryGetValue("ALL_COLUMNS", out hasColumns);

                    if (hasColumns)
                    {
                        //read datasheet
                        sqlString = @"SELECT 
                                    VERTEX.ID,                                    
                                    VERTEX.INDEX_V, 
                                    VERTEX.X_COORD,
                                    VERTEX.Y_COORD 
                                 FROM [VERTICES$] VERTEX
                                    WHERE VERTEX.ID IS NOT NULL AND VERTEX.ID <> '' ORDER BY VERTEX.ID ASC, VERTEX.INDEX_V ASC;";

                        // Sorted by link ID and then INDEX_V, so each link's points come out
                        // grouped and in index order. INDEX_V at index 1 is used only for sorting,
                        // and X and Y are read from 2 and 3.
                        xlsDB.CreateDataSet(sqlString);

                        wVertices_rows = xlsDB.MyDataSet.Tables[0].Rows;

                        //**valida datatype de la hoja VERTICES
                        dictTypeValueCell = new Dictionary<string, string>()
                        {  
                            {"ID", "string"},
                            {"INDEX_V", "integer"},
                            {"X_COORD", "double"},
                            {"Y_COORD", "double"}
                        };

                        xlsDB.ValidateDataSet(SheetName, wVertices_rows, dictTypeValueCell);

                    }
                }

                #endregion

                //verifica si oledb al finalizar la lecctura de todas las hojas dio error
                if (xlsDB.IsError) throw new System.Exception("3");

                #endregion

                //*********************************************************

                #region -----> Create file EPANET (txt)

                writeFile = ClassOLEDB.CreateTextFile("ModelWater.inp", @"TXT File | *.inp");

                // The output file is created only after the IsError test has passed, so a workbook
                // flagged with errors produces no .inp file. From here on, each section is
                // appended as a bracketed header, an optional ";" legend, data lines and a blank
                // line.
                sbTxt.Append("[TITLE]\n");
                // In an .inp file a ";" starts a comment, so this credit line and every legend
                // line below are ignored as data.
                sbTxt.Append("; Creado por TOOLCAZ (CALDARIA - COLOMBIA)\n");
                sbTxt.Append("\n");
                sbTxt.Append("\n");

                //----- [JUNCTIONS]
                sbTxt.Append("[JUNCTIONS]\n");
                // Each junction line reads "
                // ID<tab>Elevation<tab>Demand<tab>Pattern<tab>;Description". Every data line in
                // the file starts with a space, the description follows ";" as a comment, and an
                // empty pattern leaves two tabs next to each other.
                sbTxt.Append(";ID\tElevation\tDemand\tPattern\tDescription\n");

                // Numbers pass through InvariantCulture, so a value such as 1234.5 is written with
                // a decimal point even on a machine whose locale uses a comma.
                foreach (DataRow row in wNodes_rows)
                {
                    sbTxt.Append(" ");
                    // Text columns use plain ToString, which gives empty text for a DBNull cell.
                    sbTxt.Append(row[0].ToString());//ID
                    sbTxt.Append("\t");
                    sbTxt.Append(Convert.ToString(row[3], CultureInfo.InvariantCulture));//ELEVATION   
                    sbTxt.Append("\t");
                    sbTxt.Append(Convert.ToString(row[4], CultureInfo.InvariantCulture));//B_DEMAND
                    sbTxt.Append("\t");
                    sbTxt.Append(row[5].ToString());//PATTERN
                    sbTxt.Append("\t");
                    sbTxt.Append(";");
                    sbTxt.Append(row[7].ToString());//DESCRIPTION
                    sbTxt.Append("\n");
                }
                sbTxt.Append("\n");


                //----- [RESERVOIRS]
                sbTxt.Append("[RESERVOIRS]\n");
                // The reservoir head is taken from ELEVATION at index 3. The description is read
                // from index 6 because the reservoir query has no demand column.
                sbTxt.Append(";ID\tHead-Elevation\tPattern\tDescription\n");
                foreach (DataRow row in wReservoirs_rows)
                {
                    sbTxt.Append(" ");
                    sbTxt.Append(row[0].ToString());//ID
                    sbTxt.Append("\t");
                    sbTxt.Append(Convert.ToString(row[3], CultureInfo.InvariantCulture));//ELEVATION   
                    sbTxt.Append("\t");
                    sbTxt.Append(row[4].ToString());//PATTERN
                    sbTxt.Append("\t");
                    sbTxt.Append(";");
                    sbTxt.Append(row[6].ToString());//DESCRIPTION
                    sbTxt.Append("\n");
                }
                sbTxt.Append("\n");

                //----- [TANKS]
                sbTxt.Append("[TANKS]\n");
                sbTxt.Append(";ID\tElevation\tInitLevel\tMinLevel\tMaxLevel\tDiameter\tMinVol\tVolCurve\tDescription\n");
                // Tanks write nine fields in the order of the legend above, reading indexes 3 to 9
                // and the description at 11. TAG at index 10 is written later under [TAGS].
                foreach (DataRow row in wTanks_rows)
                {
                    sbTxt.Append(" ");
                    sbTxt.Append(row[0].ToString());//ID
                    sbTxt.Append("\t");
                    sbTxt.Append(Convert.ToString(row[3], CultureInfo.InvariantCulture));//ELEVATION   
                    sbTxt.Append("\t");
                    sbTxt.Append(Convert.ToString(row[4], CultureInfo.InvariantCulture));//INIT_LEVEL
                    sbTxt.Append("\t");
                    sbTxt.Append(Convert.ToString(row[5], CultureInfo.InvariantCulture));//MIN_LEVEL
                    sbTxt.Append("\t");
                    sbTxt.Append(Convert.ToString(row[6], CultureInfo.InvariantCulture));//MAX_LEVEL
                    sbTxt.Append("\t");
                    sbTxt.Append(Convert.ToString(row[7], CultureInfo.InvariantCulture));//DIAMETER
                    sbTxt.Append("\t");
                    sbTxt.Append(Convert.ToString(row[8], CultureInfo.InvariantCulture));//MIN_VOLUMEN
                    sbTxt.Append("\t");
                    // VOL_CURVE is copied as text and is empty when the cell is empty.
                    sbTxt.Append(row[9].ToString());//VOL_CURVE
                    sbTxt.Append("\t");
                    sbTxt.Append(";");
                    sbTxt.Append(row[11].ToString());//DESCRIPTION
                    sbTxt.Append("\n");
                }
                sbTxt.Append("\n");

                //----- [PIPES]
                sbTxt.Append("[PIPES]\n");
                sbTxt.Append(";ID\tID_From\tID_To\tLength\tDiameter\tRoughness\tMinorLoss\tStatus\tDescription\n");
                // STATUS at index 7 is copied as the sheet holds it. TAG at index 8 is skipped
                // here, and the description is read from index 9.
                foreach (DataRow row in wPipes_rows)
                {
                    sbTxt.Append(" ");
                    sbTxt.Append(row[0].ToString());//ID
                    sbTxt.Append("\t");
                    sbTxt.Append(row[1].ToString());//ID_FROM   
                    sbTxt.Append("\t");
                    sbTxt.Append(row[2].ToString());//ID_TO
                    sbTxt.Append("\t");
                    sbTxt.Append(Convert.ToString(row[3], CultureInfo.InvariantCulture));//LENGTH
                    sbTxt.Append("\t");
                    sbTxt.Append(Convert.ToString(row[4], CultureInfo.InvariantCulture));//DIAMETER
                    sbTxt.Append("\t");
                    sbTxt.Append(Convert.ToString(row[5], CultureInfo.InvariantCulture));//ROUGHNESS
                    sbTxt.Append("\t");
                    sbTxt.Append(Convert.ToString(row[6], CultureInfo.InvariantCulture));//MINOR_LOSS
                    sbTxt.Append("\t");
                    sbTxt.Append(row[7].ToString());//STATUS
                    sbTxt.Append("\t");
                    sbTxt.Append(";");
                    sbTxt.Append(row[9].ToString());//DESCRIPTION
                    sbTxt.Append("\n");
                }
                sbTxt.Append("\n");

                //----- [PUMPS]
                sbTxt.Append("[PUMPS]\n");
                // Pump lines carry the keyword parameters built below in place of fixed numeric
                // columns.
                sbTxt.Append(";ID\tID_From\tID_To\tParameters\tDescription\n");
                foreach (DataRow row in wPumps_rows)
                {
                    //----- get parameters
                    string parameters = "";

                    if (row[3].ToString() != "") parameters = parameters + "HEAD " + row[3].ToString();
                    // POWER and SPEED go through InvariantCulture so their decimals keep a point,
                    // while HEAD and PATTERN are IDs and are copied as text.
                    if (row[4].ToString() != "") parameters = parameters + "\tPOWER " + Convert.ToString(row[4], CultureInfo.InvariantCulture);
                    if (row[5].ToString() != "") parameters = parameters + "\tSPEED " + Convert.ToString(row[5], CultureInfo.InvariantCulture);
                    if (row[6].ToString() != "") parameters = parameters + "\tPATTERN " + row[6].ToString();

                    sbTxt.Append(" ");
                    sbTxt.Append(row[0].ToString());//ID
                    sbTxt.Append("\t");
                    sbTxt.Append(row[1].ToString());//ID_FROM   
                    sbTxt.Append("\t");
                    sbTxt.Append(row[2].ToString());//ID_TO
                    sbTxt.Append("\t");
                    // If all four cells are empty, this leaves an empty field between two tabs.
                    sbTxt.Append(parameters);//parametros
                    sbTxt.Append("\t");
                    sbTxt.Append(";");
                    sbTxt.Append(row[9].ToString());//DESCRIPTION
                    sbTxt.Append("\n");
                }
                sbTxt.Append("\n");

                //----- [VALVES]
                sbTxt.Append("[VALVES]\n");
                // Valve lines follow the legend order. STATUS is not a column here and is written
                // under [STATUS] instead.
                sbTxt.Append(";ID\tID_From\tID_To\tDiameter\tType\tSetting\tMinorLoss\tDescription\n");
                foreach (DataRow row in wValves_rows)
                {
                    sbTxt.Append(" ");
                    sbTxt.Append(row[0].ToString());//ID
                    sbTxt.Append("\t");
                    sbTxt.Append(row[1].ToString());//ID_FROM   
                    sbTxt.Append("\t");
                    sbTxt.Append(row[2].ToString());//ID_TO
                    sbTxt.Append("\t");
                    sbTxt.Append(Convert.ToString(row[3], CultureInfo.InvariantCulture));//DIAMETER
                    sbTxt.Append("\t");
                    sbTxt.Append(row[4].ToString());//TYPE_VALVE
                    sbTxt.Append("\t");
                    sbTxt.Append(Convert.ToString(row[5], CultureInfo.InvariantCulture));//SETTING_VALVE
                    sbTxt.Append("\t");
                    sbTxt.Append(Convert.ToString(row[6], CultureInfo.InvariantCulture));//MINOR_LOSS
                    sbTxt.Append("\t");
                    sbTxt.Append(";");
                    sbTxt.Append(row[9].ToString());//DESCRIPTION
                    sbTxt.Append("\n");
                }
                sbTxt.Append("\n");

                //----- [TAGS]
                sbTxt.Append("[TAGS]\n");
                //--- EPA_NODE
                foreach (DataRow row in wNodes_rows)
                {
                    // Each element with a non-empty TAG produces one " NODE<tab>ID<tab>tag" or "
                    // LINK<tab>ID<tab>tag" line. Junctions, reservoirs and tanks are written as
                    // NODE, pipes, pumps and valves as LINK, and rows with an empty TAG produce
                    // nothing.
                    if (row[6].ToString() != "")
                    {
                        sbTxt.Append(" ");
                        sbTxt.Append("NODE");
                        sbTxt.Append("\t");
                        sbTxt.Append(row[0].ToString());//ID
                        sbTxt.Append("\t");
                        sbTxt.Append(row[6].ToString());//TAG
                        sbTxt.Append("\n");
                    }
                }
                //--- EPA_RESERVOIR
                foreach (DataRow row in wReservoirs_rows)
                {
                    // TAG is index 5 in the reservoir query.
                    if (row[5].ToString() != "")
                    {
                        sbTxt.Append(" ");
                        sbTxt.Append("NODE");
                        sbTxt.Append("\t");
                        sbTxt.Append(row[0].ToString());//ID
                        sbTxt.Append("\t");
                        sbTxt.Append(row[5].ToString());//TAG
                        sbTxt.Append("\n");
                    }
                }

                //--- EPA_TANK
                foreach (DataRow row in wTanks_rows)
                {
                    // TAG is index 10 in the tank query.
                    if (row[10].ToString() != "")
                    {
                        sbTxt.Append(" ");
                        sbTxt.Append("NODE");
                        sbTxt.Append("\t");
                        sbTxt.Append(row[0].ToString());//ID
                        sbTxt.Append("\t");
                        sbTxt.Append(row[10].ToString());//TAG
                        sbTxt.Append("\n");
                    }
                }

                //--- EPA_PIPE
                foreach (DataRow row in wPipes_rows)
                {
                    // Pipes, pumps and valves all hold TAG at index 8.
                    if (row[8].ToString() != "")
                    {
                        sbTxt.Append(" ");
                        sbTxt.Append("LINK");
                        sbTxt.Append("\t");
                        sbTxt.Append(row[0].ToString());//ID
                        sbTxt.Append("\t");
                        sbTxt.Append(row[8].ToString());//TAG
                        sbTxt.Append("\n");
                    }
                }

                //--- EPA_PUMP
                foreach (DataRow row in wPumps_rows)
                {
                    if (row[8].ToString() != "")
                    {
                        sbTxt.Append(" ");
                        sbTxt.Append("LINK");
                        sbTxt.Append("\t");
                        sbTxt.Append(row[0].ToString());//ID
                        sbTxt.Append("\t");
                        sbTxt.Append(row[8].ToString());//TAG
                        sbTxt.Append("\n");
                    }
                }

                //--- EPA_VALVE
                foreach (DataRow row in wValves_rows)
                {
                    if (row[8].ToString() != "")
                    {
                        sbTxt.Append(" ");
                        sbTxt.Append("LINK");
                        sbTxt.Append("\t");
                        sbTxt.Append(row[0].ToString());//ID
                        sbTxt.Append("\t");
                        sbTxt.Append(row[8].ToString());//TAG
                        sbTxt.Append("\n");
                    }
                }

                sbTxt.Append("\n");

                //----- [DEMANDS]
                sbTxt.Append("[DEMANDS]\n");
                // Only the header and legend are written here. Base demands are carried on the
                // [JUNCTIONS] lines instead.
                sbTxt.Append(";Junction\tDemand\tPattern\tCategory\n");
                sbTxt.Append("\n");


                //----- [STATUS]
                sbTxt.Append("[STATUS]\n");
                sbTxt.Append(";ID\tStatus/Setting\n");
                // A pump can add up to two lines here: one with a positive SPEED as its setting,
                // and one "Closed" when INIT_STATUS reads CLOSED in any letter case. SPEED 0.9
                // with INIT_STATUS "closed" gives " P1<tab>0.9" and then " P1<tab>Closed".
                foreach (DataRow row in wPumps_rows)
                {
                    // An empty SPEED is skipped before the conversion is attempted, and a SPEED of
                    // 0 or less writes no setting line.
                    if (row[5].ToString() != "" && Convert.ToDouble(row[5].ToString()) > 0) {
                        sbTxt.Append(" ");
                        sbTxt.Append(row[0].ToString());//ID
                        sbTxt.Append("\t");
                        sbTxt.Append(Convert.ToString(row[5], CultureInfo.InvariantCulture));//SPEED
                        sbTxt.Append("\n");
                    }

                    // ToUpper makes the match ignore case, and the word written is always
                    // "Closed", whatever spelling the sheet uses.
                    if (row[7].ToString().ToUpper() == "CLOSED") {
                        sbTxt.Append(" ");
                        sbTxt.Append(row[0].ToString());//ID
                        sbTxt.Append("\t");
                        sbTxt.Append("Closed");
                        sbTxt.Append("\n");
                    }
                }

                // A valve whose STATUS is anything other than OPEN or CLOSED gets no line in this
                // section.
                foreach (DataRow row in wValves_rows)
                {
                    // A valve is ACTIVE at its setting unless [STATUS] fixes it OPEN or CLOSED.
                    if (row[7].ToString().ToUpper() == "OPEN" || row[7].ToString().ToUpper() == "CLOSED")
                    {
                        sbTxt.Append(" ");
                        sbTxt.Append(row[0].ToString());//ID
                        sbTxt.Append("\t");
                        // The valve status keeps the sheet's own spelling, so "open" stays
                        // lowercase, unlike the fixed "Closed" written for pumps.
                        sbTxt.Append(row[7].ToString());//STATUS
                        sbTxt.Append("\n");
                    }
                }

                sbTxt.Append("\n");

                //----- [PATTERNS]
                sbTxt.Append("[PATTERNS]\n");
                sbTxt.Append(";ID\tMultipliers\n");

                // Holds the previous row's pattern ID. Because it starts as null, the first row
                // always counts as a change, so the section opens with a ";" line whenever any
                // pattern row exists.
                string tempPattern_ID = null;
                
                foreach (DataRow row in wPatterns_rows)
                {
                    // Rows arrive sorted by ID and then PERIOD, so a change of ID marks a new
                    // pattern and gets a ";" separator line. Rows (P1,1,0.8), (P1,2,1.2),
                    // (P2,1,1.0) become ";", " P1 0.8", " P1 1.2", ";", " P2 1.0", and EPANET
                    // joins the lines of one pattern ID in order.
                    if (tempPattern_ID != row[0].ToString()) sbTxt.Append(";\n"); //ID

                    sbTxt.Append(" ");
                    sbTxt.Append(row[0].ToString());//ID
                    sbTxt.Append("\t");
                    // Only the multiplier at index 2 is written, one value per line, so the period
                    // number never appears in the file.
                    sbTxt.Append(Convert.ToString(row[2], CultureInfo.InvariantCulture));//MULTIPLIER
                    sbTxt.Append("\n");

                    tempPattern_ID = row[0].ToString();
                }
                sbTxt.Append("\n");

                //----- [CURVES]
                sbTxt.Append("[CURVES]\n");
                // Header and legend only. This method writes no curve rows, so curve IDs named in
                // pump HEAD or tank VOL_CURVE cells are not defined by this output.
                sbTxt.Append(";ID\tX-Value\tY-Value\n");
                sbTxt.Append("\n");


                //----- [CONTROLS]
                sbTxt.Append("[CONTROLS]\n");
                // CONTROLS and RULES are written with no entries.
                sbTxt.Append("\n");
                sbTxt.Append("\n");


                //----- [RULES]
                sbTxt.Append("[RULES]\n");
                sbTxt.Append("\n");
                sbTxt.Append("\n");


                //----- [ENERGY]
                sbTxt.Append("[ENERGY]\n");
                // Each settings section (ENERGY, REACTIONS, TIMES, REPORT, OPTIONS) scans every
                // row of EPA_DEFAULTS and keeps those whose EPA_SECTION matches, ignoring case. A
                // row with any other section name is written nowhere.
                foreach (DataRow row in wSettings_rows)
                {
                    if (row[0].ToString().ToUpper() == "ENERGY") {  
                        sbTxt.Append(" ");
                        sbTxt.Append(row[1].ToString());//EPA_PARAMETER
                        sbTxt.Append("\t");
                        // EPA_VALUE may be empty, and then the line holds only the parameter
                        // followed by a tab.
                        sbTxt.Append(Convert.ToString(row[2], CultureInfo.InvariantCulture));//EPA_VALUE
                        sbTxt.Append("\n");
                    }
                }
                sbTxt.Append("\n");


                //----- [EMITTERS]
                sbTxt.Append("[EMITTERS]\n");
                // EMITTERS, QUALITY and SOURCES are written as header and legend only.
                sbTxt.Append(";Junction\tCoefficient\n");
                sbTxt.Append("\n");
                sbTxt.Append("\n");


                //----- [QUALITY]
                sbTxt.Append("[QUALITY]\n");
                sbTxt.Append(";Node\tInitQual\n");
                sbTxt.Append("\n");
                sbTxt.Append("\n");


                //----- [SOURCES]
                sbTxt.Append("[SOURCES]\n");
                sbTxt.Append(";Node\tType\tQuality\tPattern\n");
                sbTxt.Append("\n");
                sbTxt.Append("\n");


                //----- [REACTIONS]
                sbTxt.Append("[REACTIONS]\n");
                sbTxt.Append(";Type\tPipe/Tank\tCoefficient\n");
                // The legend and two blank lines come before the REACTIONS settings rows, and
                // those rows still belong to this section because no new header appears until
                // [MIXING].
                sbTxt.Append("\n");
                sbTxt.Append("\n");


                foreach (DataRow row in wSettings_rows)
                {
                    if (row[0].ToString().ToUpper() == "REACTIONS")
                    {
                        sbTxt.Append(" ");
                        sbTxt.Append(row[1].ToString());//EPA_PARAMETER
                        sbTxt.Append("\t");
                        sbTxt.Append(Convert.ToString(row[2], CultureInfo.InvariantCulture));//EPA_VALUE
                        sbTxt.Append("\n");
                    }
                }
                sbTxt.Append("\n");


                //----- [MIXING]
                sbTxt.Append("[MIXING]\n");
                // MIXING is written as header and legend only.
                sbTxt.Append(";Tank\tModel\n");
                sbTxt.Append("\n");
                sbTxt.Append("\n");


                //----- [TIMES]
                sbTxt.Append("[TIMES]\n");
                // TIMES entries are copied as parameter/value text, so values such as durations
                // appear exactly as the sheet holds them.
                foreach (DataRow row in wSettings_rows)
                {
                    if (row[0].ToString().ToUpper() == "TIMES")
                    {
                        sbTxt.Append(" ");
                        sbTxt.Append(row[1].ToString());//EPA_PARAMETER
                        sbTxt.Append("\t");
                        sbTxt.Append(Convert.ToString(row[2], CultureInfo.InvariantCulture));//EPA_VALUE
                        sbTxt.Append("\n");
                    }
                }
                sbTxt.Append("\n");


                //----- [REPORT]
                sbTxt.Append("[REPORT]\n");
                foreach (DataRow row in wSettings_rows)
                {
                    if (row[0].ToString().ToUpper() == "REPORT")
                    {
                        sbTxt.Append(" ");
                        sbTxt.Append(row[1].ToString());//EPA_PARAMETER
                        sbTxt.Append("\t");
                        sbTxt.Append(Convert.ToString(row[2], CultureInfo.InvariantCulture));//EPA_VALUE
                        sbTxt.Append("\n");
                    }
                }
                sbTxt.Append("\n");


                //----- [OPTIONS]
                sbTxt.Append("[OPTIONS]\n");
                // OPTIONS comes after TIMES and REPORT here. EPANET finds each section by its
                // bracketed header, so the order of sections does not change how the file is read.
                foreach (DataRow row in wSettings_rows)
                {
                    if (row[0].ToString().ToUpper() == "OPTIONS")
                    {
                        sbTxt.Append(" ");
                        sbTxt.Append(row[1].ToString());//EPA_PARAMETER
                        sbTxt.Append("\t");
                        sbTxt.Append(Convert.ToString(row[2], CultureInfo.InvariantCulture));//EPA_VALUE
                        sbTxt.Append("\n");
                    }
                }
                sbTxt.Append("\n");


                //----- [COORDINATES]
                sbTxt.Append("[COORDINATES]\n");
                // Only junctions, reservoirs and tanks get coordinates. Links are drawn between
                // their end nodes, and their bends come from [VERTICES].
                sbTxt.Append(";ID\tX-Coord\tY-Coord\n");

                //--- EPA_NODE
                foreach (DataRow row in wNodes_rows)
                {
                    sbTxt.Append(" ");
                    sbTxt.Append(row[0].ToString());//ID
                    sbTxt.Append("\t");
                    // Coordinates are written unrounded, as the query read them.
                    sbTxt.Append(Convert.ToString(row[1], CultureInfo.InvariantCulture));//X_COORD
                    sbTxt.Append("\t");
                    sbTxt.Append(Convert.ToString(row[2], CultureInfo.InvariantCulture));//Y_COORD                    
                    sbTxt.Append("\n");
                }

                //--- EPA_RESERVOIR
                foreach (DataRow row in wReservoirs_rows)
                {
                    sbTxt.Append(" ");
                    sbTxt.Append(row[0].ToString());//ID
                    sbTxt.Append("\t");
                    sbTxt.Append(Convert.ToString(row[1], CultureInfo.InvariantCulture));//X_COORD
                    sbTxt.Append("\t");
                    sbTxt.Append(Convert.ToString(row[2], CultureInfo.InvariantCulture));//Y_COORD   
                    sbTxt.Append("\n");
                }

                //--- EPA_TANK
                foreach (DataRow row in wTanks_rows)
                {
                    sbTxt.Append(" ");
                    sbTxt.Append(row[0].ToString());//ID
                    sbTxt.Append("\t");
                    sbTxt.Append(Convert.ToString(row[1], CultureInfo.InvariantCulture));//X_COORD
                    sbTxt.Append("\t");
                    sbTxt.Append(Convert.ToString(row[2], CultureInfo.InvariantCulture));//Y_COORD  
                    sbTxt.Append("\n");
                }
                sbTxt.Append("\n");




                //----- [VERTICES]
                sbTxt.Append("[VERTICES]\n");
                sbTxt.Append(";ID_Link\tX-Coord\tY-Coord\n");
                // One line per vertex row, in the query's ID and INDEX_V order. A link with three
                // bends gives three lines with the same link ID.
                foreach (DataRow row in wVertices_rows)
                {
                    sbTxt.Append(" ");
                    sbTxt.Append(row[0].ToString());//ID
                    sbTxt.Append("\t");
                    sbTxt.Append(Convert.ToString(row[2], CultureInfo.InvariantCulture));//X_COORD
                    sbTxt.Append("\t");
                    sbTxt.Append(Convert.ToString(row[3], CultureInfo.InvariantCulture));//Y_COORD    
                    sbTxt.Append("\n");
                }

                sbTxt.Append("\n");


                //----- [LABELS]
                sbTxt.Append("[LABELS]\n");
                // LABELS is written as header and legend only.
                sbTxt.Append(";X-Coord\tY-Coord\tLabel & Anchor Node\n");
                sbTxt.Append("\n");


                //----- [BACKDROP]
                DataRowCollection ExcelData = null;
                sbTxt.Append("\n");
                sbTxt.Append("[BACKDROP]\n");

                // Starts empty and is filled from the single row that the aggregate query returns.
                string dimensions = "";

                //consulta coordenadas
                sqlString = @"SELECT 
                                MIN(NODES.X_COORD)  AS X_MIN,
                                MIN(NODES.Y_COORD)  AS Y_MIN,    
                                MAX(NODES.X_COORD)  AS X_MAX,
                                MAX(NODES.Y_COORD)  AS Y_MAX 
                            FROM [EPA_NODE$] NODES;";

                //consulta en la base de datos la hoja seleccionada
                xlsDB.CreateDataSet(sqlString);

                // The aggregate runs over the whole EPA_NODE sheet, without the ID filter used
                // earlier, and over junctions only. Reservoirs and tanks that lie outside this box
                // do not widen it.
                ExcelData = xlsDB.MyDataSet.Tables[0].Rows;

                foreach (DataRow row in ExcelData)
                {
                    // MIN and MAX yield one row, so this runs once. X from 100.5 to 900 and Y from
                    // 20 to 450 give "100.5<tab>20<tab>900<tab>450", the lower-left then
                    // upper-right corner order that DIMENSIONS uses. An empty sheet gives DBNull
                    // values, which become empty fields.
                    dimensions = Convert.ToString(row["X_MIN"], CultureInfo.InvariantCulture) + "\t" + Convert.ToString(row["Y_MIN"], CultureInfo.InvariantCulture) + "\t" + Convert.ToString(row["X_MAX"], CultureInfo.InvariantCulture) + "\t" + Convert.ToString(row["Y_MAX"], CultureInfo.InvariantCulture);
                }

                sbTxt.Append("DIMENSIONS\t" + dimensions + "\n");
                // No units, no backdrop image file and a zero offset are written as fixed values.
                sbTxt.Append("UNITS\tNone\n");
                sbTxt.Append("FILE\t\n");
                sbTxt.Append("OFFSET\t0.00\t0.00\n");
                // [END] closes the input, so anything appended after it would be ignored.
                sbTxt.Append("[END]");

                //escribe todo
                writeFile.WriteLine(sbTxt);

                #endregion

            }

            catch (System.Exception ex)
            {
                // An error after the file was created leaves no half-written file, and the finally
                // block reports the failure.
                if (writeFile != null) ClassOLEDB.DeleteTextFile(ref writeFile);
                // The message text is the code set by the throws in the try. Messages from any
                // other exception, such as a failed file or query call, fall to the default case
                // and are shown as they are.
                switch (ex.Message)
                {
                    
                    // Raised when the connection to the copied workbook reported an error as soon
                    // as it was created.
                    case "1"://no se puede leer variable Excel database
                        MessageBox.Show("Error al leer el archivo de Excel", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    case "3": //con errores
                        // Code "3": the report of the sheet problems gathered during validation is
                        // saved first, and its path is then shown in the dialog and on the command
                        // line.
                        xlsDB.SaveReport();
                        MessageBox.Show("Error en la estructura del archivo de Excel, verifique el archivo reporte de la ruta: " + "\n" + xlsDB.FilePathReport, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        acEd.WriteMessage("\nArchivo reporte: {0}", xlsDB.FilePathReport);
                        break;
                    // No throw in this method uses "4", so this case is reached only if a called
                    // method throws it.
                    case "4"://cancelado por el usuario
                        MessageBox.Show("*****Cancelado por el usuario*****", "Advertencia", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        acEd.WriteMessage("\n*****Cancelado por el usuario*****");
                        break;

                    default:
                        // Shows the raw message of any exception that carries no known code.
                        MessageBox.Show(ex.Message);
                        break;
                }

            }
            finally
            {
                //actualiza metricas
                ClassLicenseToolcaz.ToolcazUpdateMetrics_WIN(diccMetricasToolcaz);
                // The meter stopped and disposed here is the one created for validation.
                meterProgress.Stop();
                meterProgress.Dispose();
                // The connection is closed before the temporary copy is deleted, because the copy
                // is the file it reads.
                xlsDB.CloseConnection();
                Utilities.DeleteCopyFile(copyFile);
                Application.RemoveMessageFilter(messageFilter);

                // writeFile is non-null only if the whole file was built. Closing it here
                // releases the file and flushes its content.
                if (writeFile != null)
                {
                    writeFile.Close();
                    // The success message is shown only when a writer exists. Every other path
                    // ends in the error message below.
                    MessageBox.Show("Proceso terminado", "Estado", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    acEd.WriteMessage("\n{0}", "Proceso terminado...");
                }
                else
                {                    
                    // Reached with writeFile null, which follows an exception already handled by
                    // the catch, so the user sees the catch's dialog first and then this one.
                    MessageBox.Show("No se puedo generar archivo EPANET", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    acEd.WriteMessage("\n{0}", "EPANET no se pudo generar");
                }
            }
        }
    }
}
