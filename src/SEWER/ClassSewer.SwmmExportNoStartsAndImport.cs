/*
 * Converts sewer network data between an Excel workbook and a SWMM .inp text file, in both
 * directions. SewerExportSWMM_SinArranques reads the BLOCKS, VERTICES, PROFILE and SWMM_DEFAULTS
 * sheets from a copy of the workbook through ClassOLEDB and checks their columns and value types.
 * It then builds the whole .inp text in one StringBuilder and writes it to a file the user picks.
 * SewerImportSWMM, bound to the TCAZ_SWMM_CONVERT_XLS command, goes the other way: it parses five
 * .inp sections into node and link lists and writes them as BLOCKS and POLYLINES tables to a new
 * workbook. In both directions every read happens before any writing, and each method reports its
 * outcome only through message boxes and editor messages.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using System.Collections.Generic;
using Caldaria.Toolcaz.UTILS;

namespace Caldaria.Toolcaz.SEWER
{
    #region SEWER_DLL
    public partial class ClassSewer
    {
        /// <summary>
        /// Has no return value; every outcome is reported to the user. The three early returns
        /// below come before the try, so on those paths none of the clean-up or status messages in
        /// finally run.
        /// </summary>
        public void SewerExportSWMM_SinArranques()
        {
            UTILS.ClassLicenseToolcaz.ToolcazIsLogin();

            // Only premium accounts go on. This return happens before the progress meter, message
            // filter or copy file exist, so it needs no clean-up.
            if (!UTILS.ClassLicenseToolcaz.ToolcazAccountIsPremium())
                return;
            string fullFilePath = UTILS.ClassUtility.Utilities.GetPathFile("Archivo Excel para exportar ALCANTARILLADO a SWMM");
            if (fullFilePath == null) return;
            // Reading goes against a copy of the chosen file, not the file itself. Finally closes
            // the OLEDB connection first and then deletes the copy, so the copy is no longer held
            // open when it is removed.
            string filePathTemp = ClassUtility.Utilities.CreateCopyFile(fullFilePath);
            if (filePathTemp == null) return;
            // A failure here is not thrown at once; it is detected by the IsError test at the top
            // of the try, so it goes through the catch as code "1".
            ClassOLEDB OLEDBFile = new ClassOLEDB(filePathTemp, ClassOLEDB.ModeFile.fileRead);
            int nMiliSeconds = 5;
            Document dwg = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = dwg.Database;
            Editor ed = dwg.Editor;
            ProgressMeter progressBar = new ProgressMeter();
            progressBar.Start("Cargando archivo de Excel:");
            // The filter stays installed for the whole run and is removed in finally, whatever the
            // outcome.
            UTILS.ClassUtility.MyMessageFilter filter = new UTILS.ClassUtility.MyMessageFilter();
            System.Windows.Forms.Application.AddMessageFilter(filter);
            string query;
            string sheet;
            System.Text.StringBuilder inp_file = new System.Text.StringBuilder();
            // Passed to the metrics update in finally, which runs on success and failure alike.
            Dictionary<string, double> toolcaz = new Dictionary<string, double>
            {
                { "SewerSWMM",0}
            };
            // Each row collection stays null unless its sheet exists and has every required
            // column. The writing stage below enumerates all of them, so a full export needs all
            // four sheets complete.
            DataRowCollection dr_options = null;
            DataRowCollection dr_report = null;
            DataRowCollection dr_blocks = null;
            DataRowCollection dr_profile = null;
            DataRowCollection dr_junct = null;
            DataRowCollection dr_outfall = null;
            DataRowCollection dr_vertices = null;
            // The ALL_COLUMNS entry starts true and is read back after ValidateColumns to decide
            // whether the sheet is queried at all.
            Dictionary<string, bool> dCols;
            bool All_Cols;
            StreamWriter MyFile = null;
            try
            {                
                // Code "1" is the only path that reports a failed workbook read; the catch maps it
                // to its own message.
                if (OLEDBFile.IsError)
                    throw new System.Exception("1");
                bool sheetExists;
                // The loading meter is replaced by a new one for validation. One MeterProgress
                // call follows each of the four sheets.
                progressBar.Stop(); progressBar.Dispose();
                progressBar = new ProgressMeter();
                progressBar.SetLimit(5);
                progressBar.Start("Validando Excel:");
                //Read file blocks
                sheet = "BLOCKS";
                // A missing sheet is skipped without any message here, leaving its rows null.
                sheetExists = OLEDBFile.ValidateExistSheet(sheet);
                if (sheetExists)
                {
                    dCols = new Dictionary<string, bool>
                    {
                        { "ID",false },
                        { "X_COORD",false }, 
                        { "Y_COORD",false }, 
                        { "ELEVATION",false }, 
                        { "INV_ELEVAT",false }, 
                        { "MAX_DEPTH",false }, 
                        { "SWMM_FLOW_DIRECT",false }, 
                        { "SWMM_FLOW_DRY", false },
                        { "SWMM_TYPE", false },
                        { "ALL_COLUMNS",true }
                    };
                    dCols = OLEDBFile.ValidateColumns(sheet, dCols);
                    dCols.TryGetValue("ALL_COLUMNS", out All_Cols);
                    if (All_Cols)
                    {
                        // Rows with a null or empty ID are dropped. Elevations are rounded to
                        // three decimals in the query itself, so 101.23456 reaches the .inp as
                        // 101.235.
                        query = @"SELECT
                                    BCK.ID,                                     
                                    BCK.X_COORD, 
                                    BCK.Y_COORD, 
                                    ROUND(BCK.ELEVATION,3) AS ELEVATION, 
                                    ROUND(BCK.INV_ELEVAT, 3) AS INV_ELEVAT,
                                    ROUND(BCK.MAX_DEPTH, 3) AS MAX_DEPTH, 
                                    BCK.SWMM_FLOW_DIRECT,
                                    BCK.SWMM_FLOW_DRY,
                                    BCK.SWMM_DESCRIPTION,
                                    BCK.SWMM_TYPE
                                 FROM [BLOCKS$] BCK
                                    WHERE BCK.ID IS NOT NULL AND BCK.ID <> '';";
                        // Rows are taken from Tables[0] right after each CreateDataSet call,
                        // before the next query runs.
                        OLEDBFile.CreateDataSet(query);
                        dr_blocks = OLEDBFile.MyDataSet.Tables[0].Rows;

                        // Expected type of each selected column, for ValidateDataSet. The only
                        // check of its outcome is the IsError test after all four sheets.
                        Dictionary<string, string> dStructBCK = new Dictionary<string, string>
                        {
                            { "ID","string" },
                            { "X_COORD","double" }, 
                            { "Y_COORD","double" }, 
                            { "ELEVATION","double" }, 
                            { "INV_ELEVAT","double" }, 
                            { "MAX_DEPTH","double" }, 
                            { "SWMM_FLOW_DIRECT","double" }, 
                            { "SWMM_FLOW_DRY","double" },
                            { "SWMM_DESCRIPTION","string" },
                            { "SWMM_TYPE","string" }
                        };
                        OLEDBFile.ValidateDataSet(sheet, dr_blocks, dStructBCK);

                        // UCASE makes the type match ignore case, so "junction" and "Junction"
                        // both qualify. Rows whose type is neither JUNCTION nor OUTFALL stay in
                        // dr_blocks, so they still get INFLOWS, DWF and COORDINATES lines but
                        // appear in neither node section.
                        query = @"SELECT
                                    JUNCT.ID, 
                                    ROUND(JUNCT.INV_ELEVAT,3) AS INV_ELEVAT, 
                                    ROUND(JUNCT.MAX_DEPTH, 3) AS MAX_DEPTH,
                                    JUNCT.SWMM_DESCRIPTION
                                 FROM [BLOCKS$] JUNCT
                                    WHERE (JUNCT.ID IS NOT NULL AND JUNCT.ID <> '') AND UCASE(JUNCT.SWMM_TYPE) = 'JUNCTION';";
                        OLEDBFile.CreateDataSet(query);
                        dr_junct = OLEDBFile.MyDataSet.Tables[0].Rows;
                        // Outfalls need no MAX_DEPTH, because their .inp line carries only an
                        // elevation.
                        query = @"SELECT
                                    OUTFALL.ID, 
                                    ROUND(OUTFALL.INV_ELEVAT,3) AS INV_ELEVAT,
                                    OUTFALL.SWMM_DESCRIPTION
                                 FROM [BLOCKS$] OUTFALL
                                    WHERE (OUTFALL.ID IS NOT NULL AND OUTFALL.ID <> '') AND UCASE(OUTFALL.SWMM_TYPE) = 'OUTFALL';";
                        OLEDBFile.CreateDataSet(query);
                        dr_outfall = OLEDBFile.MyDataSet.Tables[0].Rows;
                    }
                }
                progressBar.MeterProgress();
                // DoEvents runs pending window messages so the meter can repaint between sheets.
                // The pause lasts nMiliSeconds, 5 ms.
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(nMiliSeconds);
                //Read file vertices
                sheet = "VERTICES";
                sheetExists = OLEDBFile.ValidateExistSheet(sheet);
                if (sheetExists)
                {
                    dCols = new Dictionary<string, bool>
                    {
                        { "ID",false }, 
                        { "INDEX_V",false },
                        { "X_COORD",false }, 
                        { "Y_COORD",false }, 
                        { "ELEVATION",false }, 
                        { "ALL_COLUMNS",true }
                    };
                    dCols = OLEDBFile.ValidateColumns(sheet, dCols);
                    dCols.TryGetValue("ALL_COLUMNS", out All_Cols);
                    if (All_Cols)
                    {
                        // The ORDER BY applies to the whole sheet, not to each ID. Each link's
                        // points come out in ascending INDEX_V, but they can be interleaved with
                        // other links whose indexes fall between them.
                        query = @"SELECT
                                    VERTEX.ID AS ID,
                                    VERTEX.INDEX_V AS INDEX_V,
                                    VERTEX.X_COORD AS X_COORD,
                                    VERTEX.Y_COORD AS Y_COORD,
                                    VERTEX.ELEVATION AS ELEVATION                                     
                                FROM [VERTICES$] VERTEX WHERE VERTEX.ID IS NOT NULL AND VERTEX.ID <> '' ORDER BY INDEX_V ASC;";
                        OLEDBFile.CreateDataSet(query);
                        dr_vertices = OLEDBFile.MyDataSet.Tables[0].Rows;
                        Dictionary<string, string> dStructVertex = new Dictionary<string, string>
                        {
                            { "ID","string" },
                            { "INDEX_V","integer" },
                            { "X_COORD","double" }, 
                            { "Y_COORD","double" }, 
                            { "ELEVATION","double" }
                        };
                        // INDEX_V is the only column checked as an integer.
                        OLEDBFile.ValidateDataSet(sheet, dr_vertices, dStructVertex);
                    }
                }
                progressBar.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(nMiliSeconds);
                //Read file profile
                sheet = "PROFILE";
                sheetExists = OLEDBFile.ValidateExistSheet(sheet);
                if (sheetExists)
                {
                    dCols = new Dictionary<string, bool>
                    {
                        { "ID",false }, 
                        { "ID_FROM",false }, 
                        { "ID_TO",false }, 
                        { "LENGTH",false }, 
                        { "SWMM_ROUGHNESS",false }, 
                        { "INVERT_FROM",false }, 
                        { "INVERT_TO",false }, 
                        { "SWMM_SHAPE",false }, 
                        { "SWMM_DIAMETER",false }, 
                        { "ALL_COLUMNS",true }
                    };
                    dCols = OLEDBFile.ValidateColumns(sheet, dCols);
                    dCols.TryGetValue("ALL_COLUMNS", out All_Cols);
                    if (All_Cols)
                    {
                        // Only the two inverts are rounded. LENGTH, SWMM_ROUGHNESS and
                        // SWMM_DIAMETER reach the .inp exactly as read.
                        query = @"SELECT
                                    PROFILE.ID AS ID,
                                    PROFILE.ID_FROM AS ID_FROM,
                                    PROFILE.ID_TO AS ID_TO,
                                    PROFILE.LENGTH AS LENGTH,
                                    PROFILE.SWMM_ROUGHNESS AS SWMM_ROUGHNESS,
                                    ROUND(PROFILE.INVERT_FROM, 3) AS INVERT_FROM,
                                    ROUND(PROFILE.INVERT_TO, 3) AS INVERT_TO,
                                    PROFILE.SWMM_SHAPE AS SWMM_SHAPE,
                                    PROFILE.SWMM_DIAMETER AS SWMM_DIAMETER 
                                FROM [PROFILE$] PROFILE WHERE PROFILE.ID IS NOT NULL AND PROFILE.ID <> '';";
                        OLEDBFile.CreateDataSet(query);
                        dr_profile = OLEDBFile.MyDataSet.Tables[0].Rows;
                        Dictionary<string, string> dStructPROFILE = new Dictionary<string, string>
                        {
                            { "ID","string" },
                            { "ID_FROM","string" }, 
                            { "ID_TO","string" }, 
                            { "LENGTH","double" }, 
                            { "SWMM_ROUGHNESS","double" }, 
                            { "INVERT_FROM","double" }, 
                            { "INVERT_TO","double" }, 
                            { "SWMM_SHAPE","string" }, 
                            { "SWMM_DIAMETER","double" },
                        };
                        OLEDBFile.ValidateDataSet(sheet, dr_profile, dStructPROFILE);
                    }
                }
                progressBar.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(nMiliSeconds);
                //Read file swmm defaults
                sheet = "SWMM_DEFAULTS";
                sheetExists = OLEDBFile.ValidateExistSheet(sheet);
                if (sheetExists)
                {
                    dCols = new Dictionary<string, bool>
                    {
                        { "SW_SECTION",false }, 
                        { "PARAMETER",false }, 
                        { "S_VALUE",false }, 
                        { "ALL_COLUMNS",true }
                    };
                    dCols = OLEDBFile.ValidateColumns(sheet, dCols);
                    dCols.TryGetValue("ALL_COLUMNS", out All_Cols);
                    if (All_Cols)
                    {
                        // The same sheet is queried twice, once per section value. OPTIONS rows
                        // feed [OPTIONS] and REPORT rows feed [REPORT]; rows with any other
                        // section are never read.
                        query = @"SELECT
                                    SETTINGS_SW.SW_SECTION AS SW_SECTION,
                                    SETTINGS_SW.PARAMETER AS PARAMETER,
                                    SETTINGS_SW.S_VALUE AS S_VALUE
                                FROM [SWMM_DEFAULTS$] SETTINGS_SW WHERE SETTINGS_SW.SW_SECTION = 'OPTIONS';";
                        OLEDBFile.CreateDataSet(query);
                        dr_options = OLEDBFile.MyDataSet.Tables[0].Rows;
                        query = @"SELECT
                                    SETTINGS_SW.SW_SECTION AS SW_SECTION,
                                    SETTINGS_SW.PARAMETER AS PARAMETER,
                                    SETTINGS_SW.S_VALUE AS S_VALUE
                                FROM [SWMM_DEFAULTS$] SETTINGS_SW WHERE SETTINGS_SW.SW_SECTION = 'REPORT';";
                        OLEDBFile.CreateDataSet(query);
                        dr_report = OLEDBFile.MyDataSet.Tables[0].Rows;
                    }
                }
                progressBar.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(nMiliSeconds);
                // This test comes after all four sheets, so an error recorded while reading any of
                // them stops the run before the output file is created. The catch then saves the
                // report.
                if (OLEDBFile.IsError)
                    throw new System.Exception("3");
                // The meter is stopped before the file dialog opens.
                progressBar.Stop();                
                // A null writer is treated as a cancelled dialog and thrown as code "4".
                MyFile = ClassOLEDB.CreateTextFile("ModelSewer.inp", "TXT File | *.inp");
                if (MyFile == null) throw new System.Exception("4");
                // Every line ends in a bare "\n". The import splits on that character.
                inp_file.Append("[TITLE]\n");
                inp_file.Append("; Creado por TOOLCAZ (CALDARIA - COLOMBIA)" + "\n");
                inp_file.Append("\n");
                #region OPTIONS
                inp_file.Append("[OPTIONS]\n");
                inp_file.Append(";;option\tValue\n");
                // InvariantCulture writes numeric values with a point in any locale. For example,
                // 0.5 comes out as "0.5", never "0,5"; the import parses the same way.
                foreach (DataRow item in dr_options)
                {
                    inp_file.Append(item["PARAMETER"].ToString());
                    inp_file.Append("\t");
                    inp_file.Append(Convert.ToString(item["S_VALUE"], CultureInfo.InvariantCulture));
                    inp_file.Append("\n");
                }
                inp_file.Append("\n");
                #endregion
                #region EVAPORATION
                inp_file.Append("[EVAPORATION]\n");
                inp_file.Append("; ; Data Source\tParameters\n");
                inp_file.Append("; ; ------------------------------\n");
                // Evaporation is always written as a constant 0.0, whatever the workbook holds.
                inp_file.Append("CONSTANT\t0.0\n");
                inp_file.Append("DRY_ONLY\tNO\n");
                inp_file.Append("\n");
                #endregion
                #region JUNCTION
                inp_file.Append("[JUNCTIONS]\n");
                inp_file.Append(";;Name\tElevation\tMaxDepth\tInitDepth\tSurDepth\tAponded\n");
                inp_file.Append(";;--------------\t----------\t----------\t----------\t----------\t----------\n");
                // Each junction gets a ";" description line, which SWMM reads as a comment and the
                // import skips. INV_ELEVAT goes in the Elevation column, and InitDepth, SurDepth
                // and Aponded are fixed at 0. For example, MH1 with invert 98.2 and depth 1.5
                // gives "MH1\t98.2\t1.5\t0\t0\t0".
                foreach (DataRow item in dr_junct)
                {
                    inp_file.Append(";");
                    inp_file.Append(item["SWMM_DESCRIPTION"].ToString());
                    inp_file.Append("\n");
                    inp_file.Append(item["ID"].ToString());
                    inp_file.Append("\t");
                    inp_file.Append(Convert.ToString(item["INV_ELEVAT"], CultureInfo.InvariantCulture));
                    inp_file.Append("\t");
                    inp_file.Append(Convert.ToString(item["MAX_DEPTH"], CultureInfo.InvariantCulture));
                    inp_file.Append("\t");
                    inp_file.Append("0");
                    inp_file.Append("\t");
                    inp_file.Append("0");
                    inp_file.Append("\t");
                    inp_file.Append("0");
                    inp_file.Append("\n");
                }
                inp_file.Append("\n");
                #endregion
                #region OUTFALLS
                inp_file.Append("[OUTFALLS]\n");
                inp_file.Append(";;Name\tElevation\tType\tStage Data\tGated\tRoute To\n");
                inp_file.Append(";;--------------\t----------\t----------\t----------------\t--------\t----------------\n");
                // Every outfall is FREE and not gated. The empty Stage Data leaves two tabs
                // between FREE and NO.
                foreach (DataRow item in dr_outfall)
                {
                    inp_file.Append(";");
                    inp_file.Append(item["SWMM_DESCRIPTION"].ToString());
                    inp_file.Append("\n");
                    inp_file.Append(item["ID"].ToString());
                    inp_file.Append("\t");
                    inp_file.Append(Convert.ToString(item["INV_ELEVAT"], CultureInfo.InvariantCulture));
                    inp_file.Append("\t");
                    inp_file.Append("FREE");
                    inp_file.Append("\t");
                    inp_file.Append("");
                    inp_file.Append("\t");
                    inp_file.Append("NO");
                    inp_file.Append("\n");
                }
                inp_file.Append("\n");
                #endregion
                #region CONDUITS
                inp_file.Append("[CONDUITS]\n");
                inp_file.Append(";;Name\tFromNode\tToNode\tLength\tRoughness\tInOffset\tOutOffset\tInitFlow\tMaxFlow\n");
                inp_file.Append(";;--------------\t----------------\t----------------\t----------\t----------\t----------\t----------\t----------\t----------\n");
                // INVERT_FROM and INVERT_TO fill the InOffset and OutOffset columns, the fifth and
                // sixth fields after the name. The import reads the inverts back from those same
                // positions. InitFlow and MaxFlow are fixed at 0.
                foreach (DataRow item in dr_profile)
                {
                    inp_file.Append(item["ID"].ToString());
                    inp_file.Append("\t");
                    inp_file.Append(item["ID_FROM"].ToString());
                    inp_file.Append("\t");
                    inp_file.Append(item["ID_TO"].ToString());
                    inp_file.Append("\t");
                    inp_file.Append(Convert.ToString(item["LENGTH"], CultureInfo.InvariantCulture));
                    inp_file.Append("\t");
                    inp_file.Append(Convert.ToString(item["SWMM_ROUGHNESS"], CultureInfo.InvariantCulture));
                    inp_file.Append("\t");
                    inp_file.Append(Convert.ToString(item["INVERT_FROM"], CultureInfo.InvariantCulture));
                    inp_file.Append("\t");
                    inp_file.Append(Convert.ToString(item["INVERT_TO"], CultureInfo.InvariantCulture));
                    inp_file.Append("\t");
                    inp_file.Append("0");
                    inp_file.Append("\t");
                    inp_file.Append("0");
                    inp_file.Append("\n");
                }
                inp_file.Append("\n");
                #endregion
                #region XSECTIONS
                inp_file.Append("[XSECTIONS]\n");
                inp_file.Append(";;Link\tShape\tGeom1\tGeom2\tGeom3\tGeom4\tBarrels\tCulvert\n");
                inp_file.Append(";;--------------\t------------\t----------------\t----------\t----------\t----------\t----------\t----------\n");
                // Makes a second pass over the same PROFILE rows in the same order, one line per
                // conduit. Geom1 is the diameter, Geom2 to Geom4 are 0, Barrels is 1 and the
                // Culvert code is left empty.
                foreach (DataRow item in dr_profile)
                {
                    inp_file.Append(item["ID"].ToString());
                    inp_file.Append("\t");
                    inp_file.Append(item["SWMM_SHAPE"].ToString());
                    inp_file.Append("\t");
                    inp_file.Append(Convert.ToString(item["SWMM_DIAMETER"], CultureInfo.InvariantCulture));
                    inp_file.Append("\t");
                    inp_file.Append("0");
                    inp_file.Append("\t");
                    inp_file.Append("0");
                    inp_file.Append("\t");
                    inp_file.Append("0");
                    inp_file.Append("\t");
                    inp_file.Append("1");
                    inp_file.Append("\t");
                    inp_file.Append("");
                    inp_file.Append("\n");
                }
                inp_file.Append("\n");
                #endregion
                #region INFLOWS
                inp_file.Append("[INFLOWS]\n");
                inp_file.Append(";;Node\tConstituent\tTime Series\tType\tMfactor\tSfactor\tBaseline\tPattern\n");
                inp_file.Append(";;--------------\t----------------\t----------------\t--------\t--------\t--------\t--------\t--------\n");
                // Every BLOCKS row gets an inflow, not only junctions and outfalls. The time
                // series is an empty quoted name, both factors are 1, and the baseline is
                // SWMM_FLOW_DIRECT.
                foreach (DataRow item in dr_blocks)
                {
                    inp_file.Append(item["ID"].ToString());
                    inp_file.Append("\t");
                    inp_file.Append("FLOW");
                    inp_file.Append("\t");
                    inp_file.Append("\"\"");
                    inp_file.Append("\t");
                    inp_file.Append("FLOW");
                    inp_file.Append("\t");
                    inp_file.Append("1.0");
                    inp_file.Append("\t");
                    inp_file.Append("1");
                    inp_file.Append("\t");
                    inp_file.Append(Convert.ToString(item["SWMM_FLOW_DIRECT"], CultureInfo.InvariantCulture));
                    inp_file.Append("\t");
                    inp_file.Append("");
                    inp_file.Append("\n");
                }
                inp_file.Append("\n");
                #endregion
                #region DWF
                inp_file.Append("[DWF]\n");
                inp_file.Append(";;Node\tConstituent\tBaseline\tPatterns\n");
                inp_file.Append(";;--------------\t----------------\t----------\t----------\n");
                // The dry-weather baseline comes from SWMM_FLOW_DRY. It is followed by three empty
                // quoted pattern names.
                foreach (DataRow item in dr_blocks)
                {
                    inp_file.Append(item["ID"].ToString());
                    inp_file.Append("\t");
                    inp_file.Append("FLOW");
                    inp_file.Append("\t");
                    inp_file.Append(Convert.ToString(item["SWMM_FLOW_DRY"], CultureInfo.InvariantCulture));
                    inp_file.Append("\t");
                    inp_file.Append("\"\" \"\" \"\"");
                    inp_file.Append("\n");
                }
                inp_file.Append("\n");
                #endregion
                #region REPORT OPTIONS
                inp_file.Append("[REPORT]\n");
                inp_file.Append(";;Reporting\tOptions\n");
                // Same PARAMETER/S_VALUE layout as [OPTIONS], fed from the REPORT rows.
                foreach (DataRow item in dr_report)
                {
                    inp_file.Append(item["PARAMETER"].ToString());
                    inp_file.Append("\t");
                    inp_file.Append(Convert.ToString(item["S_VALUE"], CultureInfo.InvariantCulture));
                    inp_file.Append("\n");
                }
                inp_file.Append("\n");
                #endregion
                #region COORDINATES
                inp_file.Append("[COORDINATES]\n");
                inp_file.Append(";;Node\tX-Coord\tY-Coord\n");
                inp_file.Append(";;--------------\t------------------\t------------------\n");
                // The import uses this section to set X and Y on the nodes it built from
                // [JUNCTIONS] and [OUTFALLS].
                foreach(DataRow item in dr_blocks)
                {
                    inp_file.Append(item["ID"].ToString());
                    inp_file.Append("\t");
                    inp_file.Append(Convert.ToString(item["X_COORD"], CultureInfo.InvariantCulture));
                    inp_file.Append("\t");
                    inp_file.Append(Convert.ToString(item["Y_COORD"], CultureInfo.InvariantCulture));
                    inp_file.Append("\n");
                }
                inp_file.Append("\n");
                #endregion
                #region VERTICES
                inp_file.Append("[VERTICES]\n");
                inp_file.Append(";;Link\tX-Coord\tY-Coord\n");
                inp_file.Append(";;--------------\t------------------\t------------------\n");
                // This last section gets no closing blank line. WriteLine ends the text with a
                // line break.
                foreach(DataRow item in dr_vertices)
                {
                    inp_file.Append(item["ID"].ToString());
                    inp_file.Append("\t");
                    inp_file.Append(Convert.ToString(item["X_COORD"], CultureInfo.InvariantCulture));
                    inp_file.Append("\t");
                    inp_file.Append(Convert.ToString(item["Y_COORD"], CultureInfo.InvariantCulture));
                    inp_file.Append("\n");
                }
                #endregion
                // The whole file is built in memory and written in a single call. After an
                // exception before this point the catch removes the file the writer created.
                MyFile.WriteLine(inp_file);
            }
            catch (System.Exception err)
            {
                // A file created before the error holds no model: it is closed and removed, so
                // finally reports the failure.
                if (MyFile != null) ClassOLEDB.DeleteTextFile(ref MyFile);
                // The try throws only "1", "3" and "4" as codes. Any other exception, such as one
                // from a section loop, shows its own message.
                switch (err.Message)
                {
                    case "1":
                        MessageBox.Show("Error al leer el archivo de Excel",
                            "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        break;
                    case "3":
                        // The report is saved before its path is shown in the message box and in
                        // the editor.
                        OLEDBFile.SaveReport();
                        MessageBox.Show("Error en la estructura del archivo de Excel, verifique el archivo reporte de la ruta: \n" + OLEDBFile.FilePathReport,
                            "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        ed.WriteMessage("\nArchivo reporte: {0}", OLEDBFile.FilePathReport);
                        break;
                    case "4":
                        MessageBox.Show("*****Cancelado por el usuario*****",
                            "Advertencia", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        ed.WriteMessage("\n*****Cancelado por el usuario*****");
                        break;
                    default:
                        MessageBox.Show(err.Message);
                        break;
                }
            }
            finally
            {
                // Runs after success and after every error inside the try. Metrics are updated and
                // resources released before the final status is chosen.
                UTILS.ClassLicenseToolcaz.ToolcazUpdateMetrics_WIN(toolcaz);
                progressBar.Stop();
                progressBar.Dispose();
                OLEDBFile.CloseConnection();
                ClassUtility.Utilities.DeleteCopyFile(filePathTemp);
                System.Windows.Forms.Application.RemoveMessageFilter(filter);
                // A non-null MyFile means the file was created and written, so it is reported as
                // finished.
                if (MyFile != null)
                {
                    // Closing the writer flushes the text written in the try.
                    MyFile.Close();
                    MessageBox.Show("Proceso terminado","Estado", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    ed.WriteMessage("\n{0}","Proceso terminado...");
                }
                else
                {
                    // Reached after a cancelled dialog or any error, so this follows the message
                    // the catch already showed.
                    MessageBox.Show("No se puedo generar archivo SWMM", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    ed.WriteMessage("\n{0}","SWMM no se pudo exportar");
                }
            }
        }
        /// <summary>
        /// Reads only [JUNCTIONS], [OUTFALLS], [CONDUITS], [XSECTIONS] and [COORDINATES]; every
        /// other .inp section is ignored. The nodes and links are then written to a new workbook.
        /// </summary>
        [CommandMethod("TCAZ_SWMM_CONVERT_XLS")]
        public void SewerImportSWMM()
        {
            // A default instance exists from the start so finally can call CloseConnection on
            // every path. Even the return below for a null path runs finally and shows the closing
            // message.
            ClassOLEDB OLE_SWMM = new ClassOLEDB();
            try
            {
                string filePath = ClassUtility.Utilities.GetPathFileINP("Archivo de datos (INP)");
                if (filePath == null) return;
                // The whole file is read into one string before parsing.
                string s_data = File.ReadAllText(filePath);
                // Runs of spaces and tabs are collapsed to a single space, the separator the loops
                // below split on.
                s_data = System.Text.RegularExpressions.Regex.Replace(s_data, @"[ \t]{1,}", " ");
                // Removes the space left at the start of an indented line, so the first token
                // after Split is the name, not an empty string.
                s_data = System.Text.RegularExpressions.Regex.Replace(s_data, @"\n {1,}", "\n");
                // For files with "\r\n" endings, each line keeps a trailing "\r" and a blank line
                // becomes "\r". That is why every loop tests for both "" and "\r".
                string[] LinesFile = s_data.Split('\n');
                string Line = String.Empty;
                int Counter;
                Class_List_MH _LIST_MH = new Class_List_MH();
                Class_SLINK_List _LIST_LINK = new Class_SLINK_List();
                //ALMACENO LOS NODOS DE BAJADAS JUNCTION
                Counter = Array.FindIndex(LinesFile, row => row.Contains("[JUNCTIONS]")) + 1;
                // Starts on the line after the header and stops after the first blank line, which
                // ends the section; the blank line itself fails the if and is skipped. Lines
                // starting with ";" are skipped too. If the header is absent, FindIndex gives -1
                // and scanning starts at the file's first line.
                do
                {
                    Line = LinesFile[Counter];
                    // The && stops evaluation at an empty line, so Substring is only called on
                    // lines with at least one character.
                    if (Line != "" && Line.Substring(0, 1) != ";" && Line != "\r")
                    {
                        string[] values = Line.Split(' ');
                        Class_SMH _MH = new Class_SMH();
                        _MH.ID = values[0];
                        _MH.Type_Element = "JUNCTION";
                        // Fields are name, invert elevation and maximum depth, the order the
                        // export writes.
                        _MH.INVERT_Elevation = Convert.ToDouble(values[1], CultureInfo.InvariantCulture);
                        _MH.MaxDepth = Convert.ToDouble(values[2], CultureInfo.InvariantCulture);
                        // For example, invert 98.2 and depth 1.5 give a rim of 99.7. The rim
                        // becomes the ELEVATION column and the end elevations of connected links.
                        _MH.RIM_Elevation = _MH.INVERT_Elevation + _MH.MaxDepth;                        
                        _LIST_MH.Add_MH(_MH);
                    }
                    Counter++;
                } while (Line != "" && Line != "\r");
                //ALMACENO LOS NODOS DE SALIDAS OUTFALL
                Counter = Array.FindIndex(LinesFile, row => row.Contains("[OUTFALLS]")) + 1;
                do
                {
                    Line = LinesFile[Counter];
                    if (Line != "" && Line.Substring(0, 1) != ";" && Line != "\r")
                    {
                        string[] values = Line.Split(' ');
                        Class_SMH _MH = new Class_SMH();
                        _MH.ID = values[0];
                        _MH.Type_Element = "OUTFALL";
                        // For outfalls the single elevation field is the invert; the rim is the
                        // same, and MaxDepth stays 0.
                        _MH.INVERT_Elevation = _MH.RIM_Elevation = Convert.ToDouble(values[1], CultureInfo.InvariantCulture);
                        _LIST_MH.Add_MH(_MH);
                    }
                    Counter++;
                } while (Line != "" && Line != "\r");
                //ALMACENO LOS TUBOS
                Counter = Array.FindIndex(LinesFile, row => row.Contains("[CONDUITS]")) + 1;
                do
                {
                    Line = LinesFile[Counter];
                    if (Line != "" && Line.Substring(0, 1) != ";" && Line != "\r")
                    {
                        string[] values = Line.Split(' ');
                        Class_SLINK _LINK = new Class_SLINK();
                        _LINK.ID = values[0];
                        _LINK.ID_FROM = values[1];
                        _LINK.ID_TO = values[2];
                        // Field 4, the roughness, and the fields after the out offset are not
                        // kept.
                        _LINK.Length = Convert.ToDouble(values[3], CultureInfo.InvariantCulture);
                        _LINK.InvertFrom = Convert.ToDouble(values[5], CultureInfo.InvariantCulture);
                        _LINK.InvertTo = Convert.ToDouble(values[6], CultureInfo.InvariantCulture);
                        _LIST_LINK.Add_Link(_LINK);
                    }
                    Counter++;
                } while (Line != "" && Line != "\r");
                //ALMACENO LOS DIAMETROS DE LOS TUBOS
                Counter = Array.FindIndex(LinesFile, row => row.Contains("[XSECTIONS]")) + 1;
                do
                {
                    Line = LinesFile[Counter];
                    if (Line != "" && Line.Substring(0, 1) != ";" && Line != "\r")
                    {
                        string[] values = Line.Split(' ');
                        // XSECTIONS and COORDINATES only update objects created by the earlier
                        // sections, so those sections must be read first.
                        Class_SLINK _LINK = _LIST_LINK.GetLINK_By_ID(values[0]);
                        // Field 1 is the shape name; field 2, Geom1, is taken as the diameter.
                        _LINK.Diameter = Convert.ToDouble(values[2], CultureInfo.InvariantCulture);
                    }
                    Counter++;
                } while (Line != "" && Line != "\r");
                //ALMACENO LOS X Y DE LOS NODOS
                Counter = Array.FindIndex(LinesFile, row => row.Contains("[COORDINATES]")) + 1;
                do
                {
                    Line = LinesFile[Counter];
                    if (Line != "" && Line.Substring(0, 1) != ";" && Line != "\r")
                    {
                        string[] values = Line.Split(' ');
                        Class_SMH _MH = _LIST_MH.GetMH_By_ID(values[0]);
                        _MH.X = Convert.ToDouble(values[1], CultureInfo.InvariantCulture);
                        _MH.Y = Convert.ToDouble(values[2], CultureInfo.InvariantCulture);
                    }
                    Counter++;
                } while (Line != "" && Line != "\r");
                // If the dialog is cancelled, no workbook is created and finally still runs.
                SaveFileDialog FileXLS = new SaveFileDialog { FileName = "SWMM_Convert.xlsx", Filter = "Excel File | *.xlsx" };
                if (FileXLS.ShowDialog() == DialogResult.OK)
                {
                    // An existing file is deleted first, so fileCreate always starts from an empty
                    // workbook.
                    if (File.Exists(FileXLS.FileName))
                        File.Delete(FileXLS.FileName);
                    OLE_SWMM = new ClassOLEDB(FileXLS.FileName, ClassOLEDB.ModeFile.fileCreate);
                    if (!OLE_SWMM.IsError)
                    {
                        // Defines 14 columns. Only ID, coordinates, elevations, depth and type
                        // receive values from the .inp.
                        OLE_SWMM.ExecuteCommand("create table BLOCKS (ID varchar, X_COORD number, Y_COORD number, ELEVATION number,\tBCK_NAME varchar, BCK_LAYER varchar, BCK_ATTS varchar, PROFILE_BKNAME varchar, PROFILE_BKLAYER varchar, PROFILE_BKDIAM_M number, INV_ELEVAT number, MAX_DEPTH number, TYPE varchar, TYPE_NET varchar)");
                        // One row per node, in list order. For example, MH1 gives (MH1, X, Y,
                        // 99.7, five empty strings, null, 98.2, 1.5, JUNCTION, '').
                        foreach (Class_SMH row in _LIST_MH.ListMHs)
                        {
                            // Values go in as parameters, so quotes in an ID and the culture's
                            // decimal separator leave the SQL as written.
                            OLE_SWMM.ExecuteCommand("insert into BLOCKS values(?,?,?,?,'','','','','',null,?,?,?,'')", row.ID, row.X, row.Y, row.RIM_Elevation, row.INVERT_Elevation, row.MaxDepth, row.Type_Element);
                        }
                        // Defines 17 columns: three IDs, eight layer and block name columns left
                        // empty, then six numbers.
                        OLE_SWMM.ExecuteCommand("create table POLYLINES (ID varchar, ID_FROM varchar, ID_TO varchar, LAYER_PLAN varchar, MID_BCK_NAME varchar, MID_BCK_LAYER varchar, MID_BCK_ATTS varchar, START_BCK_NAME varchar, START_BCK_LAYER varchar, END_BCK_NAME varchar, END_BCK_LAYER varchar, LENGTH number, INV_FROM number, INV_TO number, DIAMETER number, ELEV_FROM number, ELEV_TO number)");
                        foreach (Class_SLINK row in _LIST_LINK.ListLINKS)
                        {
                            // ELEV_FROM and ELEV_TO are the rims of the end nodes, found by ID in
                            // the node list. For an outfall the rim equals its invert.
                            double _elev_from, _elev_to;
                            Class_SMH _MH;
                            _MH = _LIST_MH.GetMH_By_ID(row.ID_FROM);
                            _elev_from = _MH.RIM_Elevation;
                            _MH = _LIST_MH.GetMH_By_ID(row.ID_TO);
                            _elev_to = _MH.RIM_Elevation;
                            // Binds nine parameters: the three IDs, then length, both inverts,
                            // diameter and both end elevations, around the eight empty strings.
                            OLE_SWMM.ExecuteCommand("insert into POLYLINES values(?,?,?,'','','','','','','','',?,?,?,?,?,?)", row.ID, row.ID_FROM, row.ID_TO, row.Length, row.InvertFrom, row.InvertTo, row.Diameter, _elev_from, _elev_to);
                        }

                    }
                }
                
            }
            catch (System.Exception err)
            {
                // Any parse, lookup or write failure stops the whole import. Rows already inserted
                // stay in the workbook.
                MessageBox.Show(err.Message);
            }
            finally
            {
                OLE_SWMM.CloseConnection();
                // Shown on every path, including a cancelled dialog and after an error message.
                MessageBox.Show("Proceso finalizado!!!");
            }
        }
    }
    #endregion
}
