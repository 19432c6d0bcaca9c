/*
 * Reads a sewer network from an Excel workbook and writes it as a SWMM input (.inp) text file. The
 * method works on a copy of the chosen workbook and queries its BLOCKS, VERTICES, PROFILE and
 * SWMM_DEFAULTS sheets through an OLE DB wrapper, filling DataRowCollections that the later
 * writing steps read. A node that starts more than one link is split into numbered clone
 * junctions, and a shared list of node names ties the conduit, coordinate and clone steps
 * together. The whole text is built in one StringBuilder and written in one call. Exceptions carry
 * short code strings that the catch maps to dialogs, and the finally releases the meter,
 * connection, workbook copy and message filter.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Caldaria.Toolcaz.UTILS;
using static Caldaria.Toolcaz.UTILS.ClassUtility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ApplicationAutocad = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Caldaria.Toolcaz.SEWER
{
    public partial class ClassSewer
    {

        #region FUNCIONES

        #region SWMM ALCANTARILLADO

        /// <summary>
        /// Returns nothing and reports its outcome only through message boxes and the AutoCAD
        /// command line. The order of steps matters: every sheet is read before any text is built,
        /// the clone counts exist before [CONDUITS] uses them, and the node names collected in
        /// [CONDUITS] exist before [COORDINATES] filters on them.
        /// </summary>
        public void SewerExportSWMM_Deprecado()
        {


            // The login call runs first, and a non-premium account leaves before any dialog opens
            // or any file is touched.
            ClassLicenseToolcaz.ToolcazIsLogin();
            if (!ClassLicenseToolcaz.ToolcazAccountIsPremium())
                return;

            #region INTERFAZ EXCEL - ARCHIVO Y HOJAS

            string pathFile;

            // The caption shown in the dialog is the only argument; the path it returns is used
            // only to make the working copy below.
            pathFile = ClassUtility.Utilities.GetPathFile("Archivo Excel para exportar ALCANTARILLADO a SWMM");

            ///verifica si elegio ruta
            if (pathFile == null)
                return;

            ///crea una copia del archivo xls y me retorna la ruta
            string pathFileCopy = ClassUtility.Utilities.CreateCopyFile(pathFile);
            // These early returns happen before the progress meter and message filter exist and
            // before try, so there is nothing to release and no dialog is shown.
            if (pathFileCopy == null)
                return;

            // Every query in this method goes to the copy, opened for reading; the finally closes
            // this connection and then deletes the copy on every path through the try.
            ClassOLEDB fileManager = new ClassOLEDB(
                pathFileCopy,
                ClassOLEDB.ModeFile.fileRead);

            // Milliseconds slept after each sheet step, paired with DoEvents, so the meter and the
            // window can repaint while the sheets are read.
            int delay = 5;

            //REFERENCIAS EDITORES DE AUTOCAD
            Autodesk.AutoCAD.ApplicationServices.Document acadDoc = ApplicationAutocad.DocumentManager.MdiActiveDocument;
            Database acadDatabase = acadDoc.Database;
            // The editor is used only for command-line messages in the catch and finally blocks.
            Editor acadEditor = acadDoc.Editor;

            //BARRA DE PROGRESO DE AUTOCAD
            ProgressMeter pm = new ProgressMeter();
            // This first meter covers only the opening phase; inside try it is stopped, disposed
            // and replaced by one with a step limit.
            pm.Start("Cargando archivo de Excel:");

            //MENSJE DE ESPERA A USUARIO
            ClassUtility.MyMessageFilter myfilter = new ClassUtility.MyMessageFilter();
            // Application here is System.Windows.Forms.Application, not the AutoCAD alias; the
            // filter is removed in finally, so it stays installed for the whole export even when
            // an exception ends it early.
            Application.AddMessageFilter(myfilter);
            #endregion

            #region DECLARACION DE VARIABLES

            //VARIABLES PARA EJECUTAR LAS CONSULTAS
            string query;
            // Names the sheet passed to the validation calls; it is set again before each of the
            // four sheet blocks.
            string sheet;

            //VARIABLE PARA CONSTRUIR EL ARCHIVO SWMM
            StringBuilder stringBuilderFile = new StringBuilder();

            // Each of these collections stays null unless its sheet exists and its column check
            // passes; the writing loops further down read them.
            DataRowCollection rowsSettingOptions = null;
            DataRowCollection rowsSettingReport = null;
            DataRowCollection rowsBlocks = null;
            DataRowCollection rowsJunctions = null;
            DataRowCollection rowsOutfalls = null;
            DataRowCollection rowsProfile = null;
            DataRowCollection rowsVerticeLine = null;
            // Holds one row per start node: its ID_FROM and the number of PROFILE rows with
            // START_LINK = 1 that leave it; both clone loops walk it.
            DataRowCollection rowsDistinctId_From = null;
            // Maps a start node ID to its start-link count; the [CONDUITS] step reads it to choose
            // which clone each start link leaves from.
            Dictionary<string, int> dictionaryClones = new Dictionary<string, int>();
            // Names of nodes used by written conduits, clone names included; [COORDINATES] writes
            // only BLOCKS IDs found here, and the conduit step uses it to hand out each clone
            // once. Contains is a linear scan over the names already added.
            List<string> exportNodesSWMM = new List<string>();
            // Direct and dry flows of the clone junctions, keyed by clone name; [INFLOWS] and
            // [DWF] add one row per entry after the rows taken from BLOCKS.
            Dictionary<string, double> dictionaryJunctionsFlowsDirect = new Dictionary<string, double>();
            Dictionary<string, double> dictionaryJunctionsFlowsDry = new Dictionary<string, double>();

            // ValidateColumns gets each wanted column mapped to false plus ALL_COLUMNS mapped to
            // true, and the ALL_COLUMNS value in the returned dictionary decides whether the
            // sheet's queries run.
            Dictionary<string, bool> columns;
            Dictionary<string, string> columnsTypes;

            //VARIABLE PARA DATOS DE METRICAS DE USO
            Dictionary<string, double> pairsValuesAnalytic = new Dictionary<string, double>()
            {
                { "SewerSWMM", 0 }
            };

            //VARIABLE PARA ESCRIBIR Y CREAR EL ARCHIVO
            #endregion

            StreamWriter streamWriterFile = null;
            // The exception messages act as codes read by the catch: "1" when the workbook could
            // not be opened, "3" when the sheet checks left errors, "4" when no output file was
            // created; any other message is shown as it is.
            try
            {
                //CREO UNA NUEVA CINEMATICA PARA LA BARRA DE PROGRESO

                //VALIDACIONES INICIALES DE LA HOJAS DE EXCEL

                if (fileManager.IsError)
                    throw new System.Exception("1");

                bool existSheet;
                bool allColumns;

                // The opening meter is stopped and disposed before a new one is made, so one meter
                // is active at a time; each of the four sheet blocks advances the new one once.
                pm.Stop(); pm.Dispose();
                pm = new ProgressMeter();
                pm.SetLimit(5);
                pm.Start("Validando Excel:");



                sheet = "BLOCKS";
                // A missing sheet skips its whole block; its rows stay null and nothing is thrown
                // at this point.
                existSheet = fileManager.ValidateExistSheet(sheet);
                if (existSheet)
                {
                    //DATOS DE BLOQUES

                    columns = new Dictionary<string, bool>()
                {
                    { "ID", false },
                    { "X_COORD", false },
                    { "Y_COORD", false },
                    { "ELEVATION", false },
                    { "INV_ELEVAT", false },
                    { "MAX_DEPTH", false },
                    { "SWMM_FLOW_DIRECT", false },
                    { "SWMM_FLOW_DRY", false },
                    { "SWMM_TYPE", false },

                    { "ALL_COLUMNS", true },
                };

                    // The returned dictionary replaces the one passed in; if it lacked
                    // ALL_COLUMNS, TryGetValue would leave allColumns false and the queries would
                    // be skipped.
                    columns = fileManager.ValidateColumns(sheet, columns);
                    columns.TryGetValue("ALL_COLUMNS", out allColumns);

                    if (allColumns)
                    {
                        // ROUND to 3 decimals fixes the elevation and depth values written to the
                        // file, and the filter drops rows whose ID is null or empty.
                        // SWMM_DESCRIPTION is selected and typed here but is not among the columns
                        // checked above.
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

                        fileManager.CreateDataSet(query);
                        // Each query's rows are taken from MyDataSet right after CreateDataSet and
                        // kept in their own variable, before the next query reuses MyDataSet.
                        rowsBlocks = fileManager.MyDataSet.Tables[0].Rows;

                        columnsTypes = new Dictionary<string, string>()
                        {
                            { "ID", "string" },
                            { "X_COORD", "double" },
                            { "Y_COORD", "double" },
                            { "ELEVATION", "double" },
                            { "INV_ELEVAT", "double" },
                            { "MAX_DEPTH", "double" },
                            { "SWMM_FLOW_DIRECT", "double" },
                            { "SWMM_FLOW_DRY", "double" },
                            { "SWMM_DESCRIPTION", "string" },
                            { "SWMM_TYPE", "string" },
                        };
                        // Its result is not read here; the method stops only on IsError after all
                        // four sheets, so every sheet is checked before it ends.
                        fileManager.ValidateDataSet(sheet, rowsBlocks, columnsTypes);




                        //NODOS DE TIPO JUNCTION

                        query = @"SELECT
                                    JUNCT.ID, 
                                    ROUND(JUNCT.INV_ELEVAT,3) AS INV_ELEVAT, 
                                    ROUND(JUNCT.MAX_DEPTH, 3) AS MAX_DEPTH,
                                    JUNCT.SWMM_DESCRIPTION
                                 FROM [BLOCKS$] JUNCT
                                    WHERE (JUNCT.ID IS NOT NULL AND JUNCT.ID <> '') AND UCASE(JUNCT.SWMM_TYPE) = 'JUNCTION';";
                        // UCASE lets 'junction' in any letter case match; rows of other types stay
                        // out of [JUNCTIONS] but still reach [INFLOWS], [DWF] and [COORDINATES]
                        // through rowsBlocks.
                        fileManager.CreateDataSet(query);
                        rowsJunctions = fileManager.MyDataSet.Tables[0].Rows;

                        //NODOS DE TIPO OUTFALL
                        query = @"SELECT
                                    OUTFALL.ID, 
                                    ROUND(OUTFALL.INV_ELEVAT,3) AS INV_ELEVAT,
                                    OUTFALL.SWMM_DESCRIPTION
                                 FROM [BLOCKS$] OUTFALL
                                    WHERE (OUTFALL.ID IS NOT NULL AND OUTFALL.ID <> '') AND UCASE(OUTFALL.SWMM_TYPE) = 'OUTFALL';";

                        // Outfall rows need only the ID, the invert and the description, since the
                        // rest of each outfall line is fixed text.
                        fileManager.CreateDataSet(query);
                        rowsOutfalls = fileManager.MyDataSet.Tables[0].Rows;
                    }

                }
                // DoEvents runs pending window messages between sheets, and the short sleep gives
                // the meter time to redraw.
                pm.MeterProgress();
                Application.DoEvents();
                System.Threading.Thread.Sleep(delay);


                //VALIDACION DE LA HOJAS VERTICES
                sheet = "VERTICES";
                existSheet = fileManager.ValidateExistSheet(sheet);
                if (existSheet)
                {
                    //DATOS DE VERTICES
                    columns = new Dictionary<string, bool>()
                    {
                        { "ID", false },
                        { "INDEX_V", false },
                        { "X_COORD", false },
                        { "Y_COORD", false },
                        { "ELEVATION", false },

                        { "ALL_COLUMNS", true },
                    };

                    columns = fileManager.ValidateColumns(sheet, columns);
                    columns.TryGetValue("ALL_COLUMNS", out allColumns);

                    if (allColumns)
                    {
                        // Sorted only by INDEX_V, so rows of different links interleave in
                        // [VERTICES]; the points of any one link still keep their relative order.
                        query = @"SELECT
                                    VERTEX.ID AS ID,
                                    VERTEX.INDEX_V AS INDEX_V,
                                    VERTEX.X_COORD AS X_COORD,
                                    VERTEX.Y_COORD AS Y_COORD,
                                    VERTEX.ELEVATION AS ELEVATION                                     
                                FROM [VERTICES$] VERTEX WHERE VERTEX.ID IS NOT NULL AND VERTEX.ID <> '' ORDER BY INDEX_V ASC;";
                        fileManager.CreateDataSet(query);
                        rowsVerticeLine = fileManager.MyDataSet.Tables[0].Rows;

                        columnsTypes = new Dictionary<string, string>()
                        {
                            { "ID", "string" },
                            { "INDEX_V", "integer" },
                            { "X_COORD", "double" },
                            { "Y_COORD", "double" },
                            { "ELEVATION", "double" },
                        };
                        // INDEX_V is checked as an integer column while the coordinates are
                        // checked as doubles.
                        fileManager.ValidateDataSet(sheet, rowsVerticeLine, columnsTypes);
                    }
                }
                pm.MeterProgress();
                Application.DoEvents();
                System.Threading.Thread.Sleep(delay);

                //VALIDACION DE LA HOJAS PERFIL
                sheet = "PROFILE";
                existSheet = fileManager.ValidateExistSheet(sheet);
                if (existSheet)
                {
                    columns = new Dictionary<string, bool>()
                    {
                        { "ID", false },
                        { "ID_FROM", false },
                        { "ID_TO", false },
                        { "START_LINK", false },
                        { "LENGTH", false },
                        { "SWMM_ROUGHNESS", false },
                        { "INVERT_FROM", false },
                        { "INVERT_TO", false },
                        { "SWMM_SHAPE", false },
                        { "SWMM_DIAMETER", false },

                        { "ALL_COLUMNS", true },
                    };

                    columns = fileManager.ValidateColumns(sheet, columns);
                    columns.TryGetValue("ALL_COLUMNS", out allColumns);

                    if (allColumns)
                    {
                        // Only the two invert elevations are rounded; LENGTH, SWMM_ROUGHNESS and
                        // SWMM_DIAMETER are written as stored.
                        query = @"SELECT
                                    PROFILE.ID AS ID,
                                    PROFILE.ID_FROM AS ID_FROM,
                                    PROFILE.ID_TO AS ID_TO,
                                    PROFILE.START_LINK AS START_LINK,
                                    PROFILE.LENGTH AS LENGTH,
                                    PROFILE.SWMM_ROUGHNESS AS SWMM_ROUGHNESS,
                                    ROUND(PROFILE.INVERT_FROM, 3) AS INVERT_FROM,
                                    ROUND(PROFILE.INVERT_TO, 3) AS INVERT_TO,
                                    PROFILE.SWMM_SHAPE AS SWMM_SHAPE,
                                    PROFILE.SWMM_DIAMETER AS SWMM_DIAMETER 
                                FROM [PROFILE$] PROFILE WHERE PROFILE.ID IS NOT NULL AND PROFILE.ID <> '';";

                        fileManager.CreateDataSet(query);
                        rowsProfile = fileManager.MyDataSet.Tables[0].Rows;

                        // START_LINK is checked as an integer; the conduit step converts it with
                        // Convert.ToInt16 and treats only the value 1 as a start link.
                        columnsTypes = new Dictionary<string, string>()
                        {
                            { "ID", "string" },
                            { "ID_FROM", "string" },
                            { "ID_TO", "string" },
                            { "LENGTH", "double" },
                            { "START_LINK", "integer" },
                            { "SWMM_ROUGHNESS", "double" },
                            { "INVERT_FROM", "double" },
                            { "INVERT_TO", "double" },
                            { "SWMM_SHAPE", "string" },
                            { "SWMM_DIAMETER", "double" },
                        };

                        fileManager.ValidateDataSet(sheet, rowsProfile, columnsTypes);
                    }

                }
                pm.MeterProgress();
                Application.DoEvents();
                System.Threading.Thread.Sleep(delay);


                //VALIDACION DE LA HOJA SWMM DEFAULTS
                sheet = "SWMM_DEFAULTS";
                existSheet = fileManager.ValidateExistSheet(sheet);
                if (existSheet)
                {
                    columns = new Dictionary<string, bool>()
                    {
                        { "SW_SECTION", false },
                        { "PARAMETER", false },
                        { "S_VALUE", false },

                        { "ALL_COLUMNS", true },
                    };

                    columns = fileManager.ValidateColumns(sheet, columns);
                    columns.TryGetValue("ALL_COLUMNS", out allColumns);
                    if (allColumns)
                    {
                        query = @"SELECT
                                    SETTINGS_SW.SW_SECTION AS SW_SECTION,
                                    SETTINGS_SW.PARAMETER AS PARAMETER,
                                    SETTINGS_SW.S_VALUE AS S_VALUE
                                FROM [SWMM_DEFAULTS$] SETTINGS_SW WHERE SETTINGS_SW.SW_SECTION = 'OPTIONS';";
                        // The defaults sheet is read twice by section: OPTIONS rows feed [OPTIONS]
                        // and REPORT rows feed [REPORT]; rows of any other section are never read.
                        fileManager.CreateDataSet(query);
                        rowsSettingOptions = fileManager.MyDataSet.Tables[0].Rows;


                        query = @"SELECT
                                    SETTINGS_SW.SW_SECTION AS SW_SECTION,
                                    SETTINGS_SW.PARAMETER AS PARAMETER,
                                    SETTINGS_SW.S_VALUE AS S_VALUE
                                FROM [SWMM_DEFAULTS$] SETTINGS_SW WHERE SETTINGS_SW.SW_SECTION = 'REPORT';";
                        fileManager.CreateDataSet(query);
                        rowsSettingReport = fileManager.MyDataSet.Tables[0].Rows;
                    }
                }
                // IsError is tested only after this last sheet, so problems in every sheet are
                // gathered before the method stops with code "3".
                pm.MeterProgress();
                Application.DoEvents();
                System.Threading.Thread.Sleep(delay);

                //VERIFICA ERRORES DE ESTRUCTURA
                if (fileManager.IsError)
                    throw new System.Exception("3");

                // Ends the validation meter; the finally stops it again.
                pm.Stop();

                // Counts, per ID_FROM, the PROFILE rows marked START_LINK = 1. Example: rows P1
                // and P2 both leaving M5 with START_LINK 1 give a single row M5 with NUM_ID_FROM
                // 2.
                query = @"SELECT ARRANQUES.ID_FROM AS ID_FROM, COUNT(ARRANQUES.ID_FROM) AS NUM_ID_FROM FROM [PROFILE$] ARRANQUES WHERE ARRANQUES.START_LINK = 1 GROUP BY ARRANQUES.ID_FROM;";
                fileManager.CreateDataSet(query);
                rowsDistinctId_From = fileManager.MyDataSet.Tables[0].Rows;

                //CREA ARCHIVO.INP
                // The writer only takes the text at the very end. If the user cancels the dialog it
                // stays null, and finally shows the failure message instead of the finished message.
                streamWriterFile = ClassOLEDB.CreateTextFile("ModelSewer.inp", "TXT File | *.inp");
                if (streamWriterFile == null) throw new System.Exception("4");

                #region TXT [TITULO]
                // Sections follow in the order TITLE, OPTIONS, EVAPORATION, JUNCTIONS, OUTFALLS,
                // CONDUITS, XSECTIONS, INFLOWS, DWF, REPORT, COORDINATES, VERTICES; values are
                // tab-separated, and lines starting with ';' are comments in the SWMM format.
                stringBuilderFile.Append("[TITLE]\n");
                stringBuilderFile.Append("; Creado por TOOLCAZ (CALDARIA - COLOMBIA)\n");
                stringBuilderFile.Append("\n");
                #endregion

                #region TXT [OPCIONES]
                //## 2.0 , AGREGA ESTOS VALORES POR DEFECTO
                stringBuilderFile.Append("[OPTIONS]\n");
                stringBuilderFile.Append(";;option\tValue\n");
                // One PARAMETER, tab, S_VALUE line per OPTIONS row; InvariantCulture keeps '.' as
                // the decimal separator whatever the Windows locale, and every number written
                // below is formatted the same way.
                foreach (DataRow rowsSettingOption in rowsSettingOptions)
                {
                    stringBuilderFile.Append(rowsSettingOption["PARAMETER"].ToString());
                    stringBuilderFile.Append("\t");
                    stringBuilderFile.Append(Convert.ToString(rowsSettingOption["S_VALUE"], CultureInfo.InvariantCulture));
                    stringBuilderFile.Append("\n");
                }
                stringBuilderFile.Append("\n");
                #endregion

                #region TXT [EVAPORACION]
                //## 2.1 , DATOS DE EVAPORACION POR DEFECTO
                stringBuilderFile.Append("[EVAPORATION]\n");
                stringBuilderFile.Append("; ; Data Source	Parameters\n");
                stringBuilderFile.Append("; ; ------------------------------\n");
                // A fixed evaporation rate of zero, written whatever the defaults sheet holds.
                stringBuilderFile.Append("CONSTANT	0.0\n");
                stringBuilderFile.Append("DRY_ONLY	NO\n");
                stringBuilderFile.Append("\n");
                #endregion

                #region TXT [JUNCTIONS]
                //## 2.2 ESCRIBE [JUNCTIONS], NODOS DE START
                stringBuilderFile.Append("[JUNCTIONS]\n");
                stringBuilderFile.Append(";;Name	Elevation	MaxDepth	InitDepth	SurDepth	Aponded\n");
                stringBuilderFile.Append(";;--------------	----------	----------	----------	----------	----------\n");
                // Each junction gets a comment line with its description, then its ID, INV_ELEVAT
                // as Elevation, MAX_DEPTH, and zero for InitDepth, SurDepth and Aponded.
                foreach (DataRow junctions in rowsJunctions)
                {
                    stringBuilderFile.Append(";");
                    stringBuilderFile.Append(junctions["SWMM_DESCRIPTION"].ToString());
                    stringBuilderFile.Append("\n");
                    stringBuilderFile.Append(junctions["ID"].ToString());
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append(Convert.ToString(junctions["INV_ELEVAT"], CultureInfo.InvariantCulture));
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append(Convert.ToString(junctions["MAX_DEPTH"], CultureInfo.InvariantCulture));
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append("0");
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append("0");
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append("0");
                    stringBuilderFile.Append("\n");
                }
                #endregion

                #region CLONAR LINEAS


                // Clone junctions are appended after the JUNCTIONS rows and before the [OUTFALLS]
                // header, so they fall in the same section. GROUP BY yields each ID_FROM once, so
                // the Add below never meets a repeated key from this query.
                foreach (DataRow cloneLine in rowsDistinctId_From)
                {
                    // Convert.ToInt16 throws OverflowException for a count above 32767, which ends
                    // in the default catch case.
                    dictionaryClones.Add(cloneLine["ID_FROM"].ToString(), Convert.ToInt16(cloneLine["NUM_ID_FROM"]));

                    //CONSULTA LOS DATOS DEL NODO DE CADA ARRANQUE

                    query = @"SELECT
                                    BCK.ID, 
                                    ROUND(BCK.ELEVATION,3) AS ELEVATION, 
                                    ROUND(BCK.INV_ELEVAT, 3) AS INV_ELEVAT,
                                    ROUND(BCK.MAX_DEPTH, 3) AS MAX_DEPTH, 
                                    ROUND(BCK.SWMM_FLOW_DIRECT, 3) AS SWMM_FLOW_DIRECT, 
                                    ROUND(BCK.SWMM_FLOW_DRY, 3) AS SWMM_FLOW_DRY, 
                                    BCK.SWMM_DESCRIPTION 
                                 FROM [BLOCKS$] BCK
                                    WHERE BCK.ID = '" + cloneLine["ID_FROM"].ToString().Replace("'", "''") + "';";


                    // The ID goes into a quoted SQL literal with each single quote doubled, so an
                    // ID with an apostrophe stays inside the literal. With no matching BLOCKS row,
                    // blockRows is empty and that node gets no clone junctions, although
                    // dictionaryClones still holds its count.
                    fileManager.CreateDataSet(query);
                    DataRowCollection blockRows = fileManager.MyDataSet.Tables[0].Rows;
                    foreach (DataRow block in blockRows)
                    {
                        // Example: M5 with count 2 gives junctions M5_start1 and M5_start2, each
                        // copying M5's description, invert and depth, and each registered with
                        // M5's full direct and dry flow.
                        for (int i = 1; (i <= Convert.ToInt16(cloneLine["NUM_ID_FROM"])); i++)
                        {
                            string name = block["ID"].ToString() + "_start" + i.ToString();
                            // If BLOCKS lists the same ID twice, both rows build the same clone
                            // names and the second Add throws ArgumentException, shown by the
                            // default catch case.
                            dictionaryJunctionsFlowsDirect.Add(name, Convert.ToDouble(block["SWMM_FLOW_DIRECT"]));
                            dictionaryJunctionsFlowsDry.Add(name, Convert.ToDouble(block["SWMM_FLOW_DRY"]));


                            stringBuilderFile.Append(";");
                            stringBuilderFile.Append(block["SWMM_DESCRIPTION"].ToString());
                            stringBuilderFile.Append("\n");
                            stringBuilderFile.Append(name);
                            stringBuilderFile.Append("	");
                            stringBuilderFile.Append(Convert.ToString(block["INV_ELEVAT"], CultureInfo.InvariantCulture));
                            stringBuilderFile.Append("	");
                            stringBuilderFile.Append(Convert.ToString(block["MAX_DEPTH"], CultureInfo.InvariantCulture));
                            stringBuilderFile.Append("	");
                            stringBuilderFile.Append("0");
                            stringBuilderFile.Append("	");
                            stringBuilderFile.Append("0");
                            stringBuilderFile.Append("	");
                            stringBuilderFile.Append("0");
                            stringBuilderFile.Append("\n");
                        }
                    }
                }

                #endregion

                #region TXT [OUT FALLS]
                //## 2.3 ESCRIBE [OUTFALLS], NODOS DE LLEGADA
                stringBuilderFile.Append("\n");
                stringBuilderFile.Append("[OUTFALLS]\n");
                stringBuilderFile.Append(";;Name	Elevation	Type	Stage Data	Gated	Route To\n");
                stringBuilderFile.Append(";;--------------	----------	----------	----------------	--------	----------------\n");
                // Every outfall is written as FREE with an empty Stage Data field and Gated set to
                // NO, and no Route To value.
                foreach (DataRow outFalls in rowsOutfalls)
                {
                    stringBuilderFile.Append(";");
                    stringBuilderFile.Append(outFalls["SWMM_DESCRIPTION"].ToString());
                    stringBuilderFile.Append("\n");
                    stringBuilderFile.Append(outFalls["ID"].ToString());
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append(Convert.ToString(outFalls["INV_ELEVAT"], CultureInfo.InvariantCulture));
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append("FREE");
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append("");
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append("NO");
                    stringBuilderFile.Append("\n");
                }
                #endregion

                #region TXT [CONDUCTOS]
                //## 2.4 ESCRIBE [CONDUCTOS], CONDUCTOS Y REGISTROS
                stringBuilderFile.Append("\n"); //JUMP
                stringBuilderFile.Append("[CONDUITS]\n");
                stringBuilderFile.Append(";;Name	FromNode	ToNode	Length	Roughness	InOffset	OutOffset	InitFlow	MaxFlow\n");
                stringBuilderFile.Append(";;--------------	----------------	----------------	----------	----------	----------	----------	----------	----------\n");
                // Each PROFILE row becomes one conduit; a row that is not a start link keeps
                // ID_FROM as its from node.
                foreach (DataRow rowsCon in rowsProfile)
                {
                    string node_from = rowsCon["ID_FROM"].ToString();
                    string node_to = rowsCon["ID_TO"].ToString();

                    // For a start link the loop takes the lowest-numbered clone not yet in
                    // exportNodesSWMM and records it at once, so the next start link from that
                    // node gets the next number. Example: P1 gets M5_start1, then P2 gets
                    // M5_start2.
                    if (Convert.ToInt16(rowsCon["START_LINK"]) == 1)
                    {
                        // If ID_FROM is not in dictionaryClones, n is 0, the loop does not run and
                        // the conduit keeps the plain ID_FROM.
                        dictionaryClones.TryGetValue(rowsCon["ID_FROM"].ToString(), out int n);
                        for (int i = 1; (i <= n); i++)
                        {
                            node_from = rowsCon["ID_FROM"].ToString() + "_start" + i.ToString();
                            if (!exportNodesSWMM.Contains(node_from))
                            {
                                exportNodesSWMM.Add(node_from);
                                break;
                            }
                        }
                    }

                    // Fields in order: ID, from node, to node, LENGTH, SWMM_ROUGHNESS, INVERT_FROM
                    // as InOffset, INVERT_TO as OutOffset, then zero for InitFlow and MaxFlow.
                    stringBuilderFile.Append(rowsCon["ID"].ToString());
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append(node_from);
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append(node_to);
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append(Convert.ToString(rowsCon["LENGTH"], CultureInfo.InvariantCulture));
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append(Convert.ToString(rowsCon["SWMM_ROUGHNESS"], CultureInfo.InvariantCulture));
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append(Convert.ToString(rowsCon["INVERT_FROM"], CultureInfo.InvariantCulture));
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append(Convert.ToString(rowsCon["INVERT_TO"], CultureInfo.InvariantCulture));
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append("0");
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append("0");
                    stringBuilderFile.Append("\n");

                    // Both end names are collected after the line is written; a clone chosen above
                    // is already in the list, and the Contains checks keep every name once.
                    if (!exportNodesSWMM.Contains(node_from))
                        exportNodesSWMM.Add(node_from);

                    if (!exportNodesSWMM.Contains(node_to))
                        exportNodesSWMM.Add(node_to);
                }
                #endregion

                #region TXT [SECCION]
                //##2.5 ESCRIBE [XSECTIONS], SECCION DE CADA CONDUCTO
                stringBuilderFile.Append("\n");
                stringBuilderFile.Append("[XSECTIONS]\n");
                stringBuilderFile.Append(";;Link	Shape	Geom1	Geom2	Geom3	Geom4	Barrels	Culvert\n");
                stringBuilderFile.Append(";;--------------	------------	----------------	----------	----------	----------	----------	----------\n");
                // One cross-section per PROFILE row, in the same order as [CONDUITS]: SWMM_SHAPE,
                // SWMM_DIAMETER as Geom1, zero for Geom2 to Geom4, one barrel and an empty Culvert
                // field.
                foreach (DataRow conduits in rowsProfile)
                {
                    stringBuilderFile.Append(conduits["ID"].ToString());
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append(conduits["SWMM_SHAPE"].ToString());
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append(Convert.ToString(conduits["SWMM_DIAMETER"], CultureInfo.InvariantCulture));
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append("0");
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append("0");
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append("0");
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append("1");
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append("");
                    stringBuilderFile.Append("\n");
                }
                #endregion

                #region TXT INFLOW
                //##2.5 ESCRIBE [INFLOW], SECCION CAUDALES DIRECTOS
                stringBuilderFile.Append("\n");
                stringBuilderFile.Append("[INFLOWS]\n");
                stringBuilderFile.Append(";;Node	Constituent	Time Series	Type	Mfactor	Sfactor	Baseline	Pattern\n");
                stringBuilderFile.Append(";;--------------	----------------	----------------	--------	--------	--------	--------	--------\n");
                // Every BLOCKS row gets an inflow whatever its SWMM_TYPE: constituent FLOW, an
                // empty "" time series, type FLOW, factors 1.0 and 1, and SWMM_FLOW_DIRECT as
                // Baseline, unrounded here while the clone values were rounded to 3 decimals.
                foreach (DataRow block in rowsBlocks)
                {
                    stringBuilderFile.Append(block["ID"].ToString());
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append("FLOW");
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append("\"\"");
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append("FLOW");
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append("1.0");
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append("1");
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append(Convert.ToString(block["SWMM_FLOW_DIRECT"], CultureInfo.InvariantCulture));
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append("");
                    stringBuilderFile.Append("\n");
                }

                // Then one inflow per clone name, carrying the direct flow copied from its source
                // node.
                foreach (KeyValuePair<string, double> valuePair in dictionaryJunctionsFlowsDirect)
                {
                    stringBuilderFile.Append(valuePair.Key);
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append("FLOW");
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append("\"\"");
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append("FLOW");
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append("1.0");
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append("1");
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append(valuePair.Value.ToString(CultureInfo.InvariantCulture));
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append("");
                    stringBuilderFile.Append("\n");
                }
                #endregion

                #region DEW WATERS FLOW
                //##2.6 ESCRIBE [DWF], SECCION CAUDALES DE TIEMPO SECO
                stringBuilderFile.Append("\n");
                stringBuilderFile.Append("[DWF]\n");
                stringBuilderFile.Append(";;Node	Constituent	Baseline	Patterns\n");
                stringBuilderFile.Append(";;--------------	----------------	----------	----------\n");
                // One dry-weather row per BLOCKS row with SWMM_FLOW_DRY as the baseline and three
                // "" placeholders for the patterns.
                foreach (DataRow block in rowsBlocks)
                {
                    stringBuilderFile.Append(block["ID"].ToString());
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append("FLOW");
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append(Convert.ToString(block["SWMM_FLOW_DRY"], CultureInfo.InvariantCulture));
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append("\"\"" + " " + "\"\"" + " " + "\"\"");
                    stringBuilderFile.Append("\n");
                }

                // Clone junctions follow with the dry flow copied from their source node.
                foreach (KeyValuePair<string, double> valuePair in dictionaryJunctionsFlowsDry)
                {
                    stringBuilderFile.Append(valuePair.Key);
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append("FLOW");
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append(valuePair.Value.ToString(CultureInfo.InvariantCulture));
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append("\"\"" + " " + "\"\"" + " " + "\"\"");
                    stringBuilderFile.Append("\n");
                }
                #endregion

                #region TXT REPORT
                //##2.7 ESCRIBE [REPORT], AJUSTE DEL INFORME Y SECCIONES A MOSTRAR
                stringBuilderFile.Append("\n");
                stringBuilderFile.Append("[REPORT]\n");
                stringBuilderFile.Append(";;Reporting	Options\n");
                // One PARAMETER, tab, S_VALUE line per REPORT row read from the defaults sheet.
                foreach (DataRow settingReport in rowsSettingReport)
                {
                    stringBuilderFile.Append(settingReport["PARAMETER"].ToString());
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append(Convert.ToString(settingReport["S_VALUE"], CultureInfo.InvariantCulture));
                    stringBuilderFile.Append("\n");
                }
                #endregion

                #region TXT COORDENADAS
                //##2.8 ESCRIBE [COORDINATES], COORDENADAS DE NODOS
                stringBuilderFile.Append("\n");
                stringBuilderFile.Append("[COORDINATES]\n");
                stringBuilderFile.Append(";;Node	X-Coord	Y-Coord\n");
                stringBuilderFile.Append(";;--------------	------------------	------------------\n");
                // Only BLOCKS IDs that some written conduit names as an end get a coordinate, so a
                // start node whose links all leave from clones is skipped unless another conduit
                // ends at it.
                foreach (DataRow placement in rowsBlocks)
                {
                    string name = placement["ID"].ToString();
                    if (exportNodesSWMM.Contains(name))
                    {
                        stringBuilderFile.Append(name);
                        stringBuilderFile.Append("	");
                        stringBuilderFile.Append(Convert.ToString(placement["X_COORD"], CultureInfo.InvariantCulture));
                        stringBuilderFile.Append("	");
                        stringBuilderFile.Append(Convert.ToString(placement["Y_COORD"], CultureInfo.InvariantCulture));
                        stringBuilderFile.Append("\n");
                    }
                }

                #region CFIX

                //COORDENADAS DE LOS NODOS CLONADOS DE ARRANQUE
                foreach (DataRow cloneLine in rowsDistinctId_From)
                {
                    // Clone coordinates come from a second pass that queries BLOCKS again for X
                    // and Y; each clone is placed on its source node and built with the same
                    // "_start" plus number naming as the junction step, so both steps must keep
                    // that naming in step.
                    query = @"SELECT
                                    BCK.ID, 
                                    BCK.X_COORD, 
                                    BCK.Y_COORD 
                                 FROM [BLOCKS$] BCK
                                    WHERE BCK.ID = '" + cloneLine["ID_FROM"].ToString().Replace("'", "''") + "';";

                    fileManager.CreateDataSet(query);
                    DataRowCollection rowsCoordinates = fileManager.MyDataSet.Tables[0].Rows;
                    foreach (DataRow block in rowsCoordinates)
                    {
                        for (int i = 1; (i <= Convert.ToInt16(cloneLine["NUM_ID_FROM"])); i++)
                        {
                            stringBuilderFile.Append(block["ID"].ToString() + "_start" + i.ToString());
                            stringBuilderFile.Append("	");
                            stringBuilderFile.Append(Convert.ToString(block["X_COORD"], CultureInfo.InvariantCulture));
                            stringBuilderFile.Append("	");
                            stringBuilderFile.Append(Convert.ToString(block["Y_COORD"], CultureInfo.InvariantCulture));
                            stringBuilderFile.Append("\n");
                        }
                    }
                }

                #endregion
                #endregion

                #region TXT VERTICES
                //##2.9 ESCRIBE [VERTICES], COORDENADAS DE CONDUCTOS
                stringBuilderFile.Append("\n");
                stringBuilderFile.Append("[VERTICES]\n");
                stringBuilderFile.Append(";;Link	X-Coord	Y-Coord\n");
                stringBuilderFile.Append(";;--------------	------------------	------------------\n");
                // Each vertex row is written under its link ID with its X and Y; ELEVATION is read
                // but not written.
                foreach (DataRow vertex in rowsVerticeLine)
                {
                    stringBuilderFile.Append(vertex["ID"].ToString());
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append(Convert.ToString(vertex["X_COORD"], CultureInfo.InvariantCulture));
                    stringBuilderFile.Append("	");
                    stringBuilderFile.Append(Convert.ToString(vertex["Y_COORD"], CultureInfo.InvariantCulture));
                    stringBuilderFile.Append("\n");
                }
                #endregion

                // The whole model is written in one call, so after an exception before this line
                // the catch removes the empty file.
                streamWriterFile.WriteLine(stringBuilderFile);
            }
            #region TRY CATCH EXCEPTIONS
            catch (System.Exception e) //ERRORES CONTROLADOS
            {
                // A file created before the error holds no model: it is closed and removed, so
                // finally reports the failure.
                if (streamWriterFile != null) ClassOLEDB.DeleteTextFile(ref streamWriterFile);
                // The switch reads the code strings thrown inside try; codes "1" and "4" show only
                // a dialog, plus a command-line line for "4".
                switch (e.Message)
                {
                    case "1":
                        MessageBox.Show("Error al leer el archivo de Excel", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    case "3":
                        // SaveReport runs before FilePathReport is read, so the path shown in the
                        // dialog and on the command line is that of the saved report.
                        fileManager.SaveReport();
                        MessageBox.Show("Error en la estructura del archivo de Excel, verifique el archivo reporte de la ruta: \n" + fileManager.FilePathReport, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        acadEditor.WriteMessage("\nArchivo reporte: {0}", fileManager.FilePathReport);
                        break;
                    case "4":
                        MessageBox.Show("*****Cancelado por el usuario*****", "Advertencia", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        acadEditor.WriteMessage("\n*****Cancelado por el usuario*****");
                        break;
                    default:
                        // Any other exception, such as a failed conversion or a repeated
                        // dictionary key, shows its own message.
                        MessageBox.Show(e.Message);
                        break;
                }
            }
            #endregion
            #region FINALLY
            finally // SE EJECUTARA INDEPENDIENTEMENTE DE LOS ERRORES
            {
                // The metrics call, meter release, connection close, copy deletion and filter
                // removal run on every path that reached try; the connection is closed before its
                // copy file is deleted.
                ClassLicenseToolcaz.ToolcazUpdateMetrics_WIN(pairsValuesAnalytic);
                pm.Stop(); //TERMINA LA BARRA DE PROGRESO
                pm.Dispose();
                fileManager.CloseConnection();
                ClassUtility.Utilities.DeleteCopyFile(pathFileCopy);
                Application.RemoveMessageFilter(myfilter);
                // A non-null writer means the .inp file was created and written, so it is closed
                // here before the completion message is shown.
                if (streamWriterFile != null)
                {
                    streamWriterFile.Close();
                    MessageBox.Show("Proceso terminado", "Estado", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    acadEditor.WriteMessage("\n{0}", "Proceso terminado...");
                }
                else
                {
                    // This branch also runs after a cancelled save dialog, so the user sees the
                    // cancel notice from the catch and then this error.
                    MessageBox.Show("No se puedo generar archivo SWMM", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    acadEditor.WriteMessage("\n{0}", "SWMM no se pudo generar");
                }
            }
            #endregion

        }
        #endregion

        #endregion
    }
}
