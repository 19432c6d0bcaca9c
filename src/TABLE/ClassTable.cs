/*
 * Builds AutoCAD table entities from an Excel workbook, writes a sample workbook for that purpose,
 * and shifts coordinate values in tables already drawn. The template command writes three sheets
 * through ClassOLEDB: HELP, TABLE_SETTINGS (one row per cell property) and TABLE_VALUES (data rows
 * tagged with a PLANE number). CadTable reads a temporary copy of such a workbook and checks both
 * sheets. It then draws one Table per requested plane number in model space, placed side by side,
 * wrapping each cell's text as "{\W<factor>;<text>}". The update command parses that same wrapping
 * in table columns 1 and 2 to add an east and north offset. Failures are signalled by throwing an
 * Exception whose message is a short code string, which the catch blocks turn into user messages.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Caldaria.Toolcaz.UTILS;
using Caldaria.Toolcaz.CAD;
using Autodesk.AutoCAD.Colors;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Exception = System.Exception;
using Utilities = Caldaria.Toolcaz.UTILS.ClassUtility.Utilities;
using MyMessageFilter = Caldaria.Toolcaz.UTILS.ClassUtility.MyMessageFilter;

namespace Caldaria.Toolcaz.TABLE
{
    /// <summary>
    /// Declares no fields, so nothing is shared between the commands or between calls. Each method
    /// works only with its own locals and the active drawing.
    /// </summary>
    public class ClassTable
    {
        /// <summary>
        /// Writes a sample workbook whose sheet and column layout is the one CadTable reads, so it
        /// can be edited and fed straight back into the drawing command.
        /// </summary>
        [CommandMethod("TCAZ_TTEMPLATE")]
        public void CAD_Table_Template()
        {
            // Runs only for accounts where ToolcazAccountIsFree returns true; otherwise the
            // command returns without any message.
            ClassLicenseToolcaz.ToolcazIsLogin();
            if (!ClassLicenseToolcaz.ToolcazAccountIsFree()) return;

            // Set only in the catch block. The finally block reads it so the success message
            // appears only when no exception was raised, including a cancelled dialog.
            bool error = false;
            // Starts with a default connection object so the finally block always has something to
            // close, even when the save dialog is cancelled and the file connection below is never
            // opened.
            ClassOLEDB conect = new ClassOLEDB();

            try
            {
                SaveFileDialog svfile = new SaveFileDialog()
                {
                    FileName = "TABLE_ToolcazTemplate.xlsx",
                    Filter = "Excel File | *.xlsx"
                };

                if (svfile.ShowDialog() == DialogResult.OK)
                {
                    // Removes any existing file at the chosen path first, so the create-table
                    // statements below run against a new workbook rather than one that already
                    // holds these sheets.
                    if (System.IO.File.Exists(svfile.FileName)){System.IO.File.Delete(svfile.FileName);}

                    // Replaces the placeholder connection; from here on the finally block closes
                    // this file connection.
                    conect = new ClassOLEDB(svfile.FileName, ClassOLEDB.ModeFile.fileCreate);

                    // Code "6" is shared by a failed open and a cancelled dialog, and both lead to
                    // the same "not generated" message.
                    if (conect.IsError) throw new Exception("6");

                    //Creación del documento de ayuda
                    conect.ExecuteCommand("create table HELP (HOJA varchar, COLUMNA varchar, TIPO_VARIABLE varchar, DESCRIPCIÓN varchar)");
                    // The HELP rows only document the other two sheets for the person filling them
                    // in. CadTable never queries the HELP sheet.
                    conect.ExecuteCommand("insert into HELP values('TABLE_SETTINGS','PROPERTY','Texto','Listado de preopiedades de cada celda de la tabla')");
                    conect.ExecuteCommand("insert into HELP values('TABLE_SETTINGS','COL_1, COL_2,... COL_N','Alfanumérico','COL_# representa el nombre del número de columnas a graficar')");
                    conect.ExecuteCommand("insert into HELP values('TABLE_SETTINGS','PROPERTY','TITLE','Titulo encabezado de columna')");
                    conect.ExecuteCommand("insert into HELP values('TABLE_SETTINGS','PROPERTY','FORMAT','Tipo de formato aplicado a la celda y valido para Excel. Ejemplos {STRING, INTEGER, DOUBLE, ### ### ##0.00}')");
                    conect.ExecuteCommand("insert into HELP values('TABLE_SETTINGS','PROPERTY','COLUMN_WIDTH','Ancho de la columna en caracteres')");
                    conect.ExecuteCommand("insert into HELP values('TABLE_SETTINGS','PROPERTY','WIDTH_FACTOR','Factor de escala del ancho del texto (Propiedad nativa de Autocad)')");
                    conect.ExecuteCommand("insert into HELP values('TABLE_VALUES','PLANE','Entero','Determina cuales tablas seran graficadas (ej. 1-5;8;11-13)')");
                    conect.ExecuteCommand("insert into HELP values('TABLE_VALUES','COL_1, COL_2,... COL_N','Alfanumérico','COL_# representa el nombre del número de columnas a graficar')");
                    conect.ExecuteCommand("insert into HELP values('TABLE_SETTINGS/TABLE_VALUES','COL_1, COL_2,... COL_N','Alfanumérico','Deberán existir las mismas columnas en ambas tablas en una se encuentra las configuraciones en la otra los valores a graficar')");

                    //Creación de las tablas de trabajo
                    conect.ExecuteCommand("create table TABLE_SETTINGS(" +
                        "PROPERTY varchar, " +
                        "COL_1 varchar, " +
                        "COL_2 varchar, " +
                        "COL_3 varchar, " +
                        "COL_4 varchar, " +
                        "COL_5 varchar)");

                    // CadTable matches the PROPERTY value after trimming and upper-casing it, so
                    // "title" would also be read as the header text of each COL_n column.
                    conect.ExecuteCommand("insert into TABLE_SETTINGS values(" +
                        "'TITLE', " +
                        "'ID', " +
                        "'COORDENADA X', " +
                        "'COORDENADA Y', " +
                        "'ELEVACIÓN (m)', " +
                        "'USUARIOS')");

                    // Each FORMAT value is passed with every data cell to
                    // Utilities.ConvertToPersonalFormat. The two coordinate columns use the
                    // grouped pattern that the update command later re-applies.
                    conect.ExecuteCommand("insert into TABLE_SETTINGS values(" +
                        "'FORMAT', " +
                        "'STRING', " +
                        "'### ### ##0.00', " +
                        "'### ### ##0.00', " +
                        "'DOUBLE', " +
                        "'INTEGER')");

                    // Column widths are counted in characters. CadTable multiplies them by the
                    // text height, so 15 with a 2.5 text height gives a 37.5-unit column.
                    conect.ExecuteCommand("insert into TABLE_SETTINGS values(" +
                        "'COLUMN_WIDTH', " +
                        "'5', " +
                        "'15', " +
                        "'15', " +
                        "'10', " +
                        "'9')");
                    // Used as the \W width factor of each data cell in that column. A value of 0
                    // or below would leave that column's data cells empty when drawn.
                    conect.ExecuteCommand("insert into TABLE_SETTINGS values(" +
                        "'WIDTH_FACTOR', " +
                        "'1', " +
                        "'0.8', " +
                        "'0.8', " +
                        "'1', " +
                        "'1')");

                    // PLANE groups the data rows; each plane number listed in the drawing settings
                    // becomes one separate table.
                    conect.ExecuteCommand("create table TABLE_VALUES(" +
                        "PLANE varchar, " +
                        "COL_1 varchar, " +
                        "COL_2 varchar, " +
                        "COL_3 varchar, " +
                        "COL_4 varchar, " +
                        "COL_5 varchar)");

                    // The sample holds 5 rows for plane 1, 6 for plane 2 and 3 for plane 3.
                    // Drawing "1-3" therefore gives three tables of 7, 8 and 5 rows, counting the
                    // title and header rows. COL_2 and COL_3 land in table columns 1 and 2, which
                    // TCAZ_TABLE_UPDATE_XY shifts.
                    conect.ExecuteCommand("insert into TABLE_VALUES values(" +
                        "'1', " +
                        "'C45', " +
                        "'919021.4185', " +
                        "'1363646.103', " +
                        "'21.234', " +
                        "'5')");
                    conect.ExecuteCommand("insert into TABLE_VALUES values(" +
                        "'1', " +
                        "'C48', " +
                        "'919093.6110', " +
                        "'1363674.187', " +
                        "'22.456', " +
                        "'0')");
                    conect.ExecuteCommand("insert into TABLE_VALUES values(" +
                        "'1', " +
                        "'C49', " +
                        "'918998.4409', " +
                        "'1363683.323', " +
                        "'19.457', " +
                        "'3')");
                    conect.ExecuteCommand("insert into TABLE_VALUES values(" +
                        "'1', " +
                        "'C50', " +
                        "'919003.4179', " +
                        "'1363698.081', " +
                        "'21.876', " +
                        "'5')");
                    conect.ExecuteCommand("insert into TABLE_VALUES values(" +
                        "'1', " +
                        "'C53', " +
                        "'919013.5668', " +
                        "'1363720.781', " +
                        "'22.783', " +
                        "'7')");
                    conect.ExecuteCommand("insert into TABLE_VALUES values(" +
                        "'2', " +
                        "'C58', " +
                        "'919116.7032', " +
                        "'1363610.150', " +
                        "'20.879', " +
                        "'7')");
                    conect.ExecuteCommand("insert into TABLE_VALUES values(" +
                        "'2', " +
                        "'C59', " +
                        "'919109.4387', " +
                        "'1363658.402', " +
                        "'19.997', " +
                        "'8')");
                    conect.ExecuteCommand("insert into TABLE_VALUES values(" +
                        "'2', " +
                        "'C60', " +
                        "'919129.8781', " +
                        "'1363682.548', " +
                        "'20.023', " +
                        "'9')");
                    conect.ExecuteCommand("insert into TABLE_VALUES values(" +
                        "'2', " +
                        "'C61', " +
                        "'919159.3754', " +
                        "'1363695.391', " +
                        "'20.124', " +
                        "'2')");
                    conect.ExecuteCommand("insert into TABLE_VALUES values(" +
                        "'2', " +
                        "'C62', " +
                        "'919150.9005', " +
                        "'1363618.330', " +
                        "'20.358', " +
                        "'5')");
                    conect.ExecuteCommand("insert into TABLE_VALUES values(" +
                        "'2', " +
                        "'C63', " +
                        "'919246.6857', " +
                        "'1363731.425', " +
                        "'22.098', " +
                        "'3')");
                    conect.ExecuteCommand("insert into TABLE_VALUES values(" +
                        "'3', " +
                        "'C64', " +
                        "'919263.1174', " +
                        "'1363710.351', " +
                        "'22.432', " +
                        "'1')");
                    conect.ExecuteCommand("insert into TABLE_VALUES values(" +
                        "'3', " +
                        "'C65', " +
                        "'919311.0059', " +
                        "'1363746.822', " +
                        "'21.465', " +
                        "'8')");
                    conect.ExecuteCommand("insert into TABLE_VALUES values(" +
                        "'3', " +
                        "'C66', " +
                        "'919316.9807', " +
                        "'1363759.638', " +
                        "'20.345', " +
                        "'1')");
                }
                else
                {
                    // Treats a cancelled save dialog as a failure, so the user sees "not
                    // generated" and the success message is suppressed.
                    throw new Exception("6");
                }
            }
            catch (Exception ex)
            {
                error = true;
                // Only code "6" gets a fixed text; any other exception, such as a failed
                // ExecuteCommand that throws, shows its raw message.
                switch (ex.Message)
                {
                    case "6":
                        MessageBox.Show("Archivo de Excel no generado", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    default:
                        MessageBox.Show(ex.Message);
                        break;
                }

            }
            finally
            {
                // Runs on every path, closing either the file connection or the default
                // placeholder object.
                conect.CloseConnection();
                if (!error) MessageBox.Show("Plantilla de excel creada sin problemas", "Plantilla", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Adds a user-given east and north offset to the numbers in table columns 1 and 2 of every
        /// selected table. It relies on the "{\W&lt;factor&gt;;&lt;text&gt;}" wrapping that
        /// CadTable writes into each cell.
        /// </summary>
        [CommandMethod("TCAZ_TABLE_UPDATE_XY")]
        public void CAD_TableUpdate()
        {
            try
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Database dwg = doc.Database;
                Editor ed = doc.Editor;

                #region Barra de desplazamientos
                // One options object is reused for both prompts, with only the message changed.
                // Zero is rejected as input, but negative offsets are allowed.
                PromptDoubleOptions pdo = new PromptDoubleOptions("")
                {
                    AllowZero = false,
                    AllowNegative = true
                };

                // Confirme el valor de desplazamiento en ESTE y lo almacena en una variable
                double addEast = 0.00;
                pdo.Message = "\nDesplazaimiento ESTE (X)";
                PromptDoubleResult pdr = doc.Editor.GetDouble(pdo);
                // If the prompt is not answered with a number (for example Esc), the east offset
                // stays 0 and the command still goes on to the selection with that axis unchanged.
                if (pdr.Status == PromptStatus.OK) addEast = Convert.ToDouble(pdr.Value.ToString());

                // Confirme el valor de desplazamiento en NORTE y lo almacena en una variable
                double addNorth = 0.00;
                pdo.Message = "\nDesplazaimiento NORTE (Y)";
                pdr = doc.Editor.GetDouble(pdo);
                // Same rule for north: a prompt that is not OK leaves the shift at 0.
                if (pdr.Status == PromptStatus.OK) addNorth = Convert.ToDouble(pdr.Value.ToString());
                #endregion

                #region Seleccionar objeto
                // Restricts the selection to entities whose DXF type is ACAD_TABLE, so other
                // picked objects are dropped before the loop.
                TypedValue[] filList = { new TypedValue((int)DxfCode.Start, "ACAD_TABLE") };
                SelectionFilter filter = new SelectionFilter(filList);
                PromptSelectionResult selRes = doc.Editor.GetSelection(filter);
                if (selRes.Status == PromptStatus.OK)
                {
                    SelectionSet sSet = selRes.Value;
                    // The document lock is held for the whole edit so the table cells can be
                    // opened for write.
                    using (doc.LockDocument())
                    {
                        // One transaction covers every selected table. An exception in any cell
                        // skips Commit, and disposing the uncommitted transaction discards the
                        // edits to all tables, not just the one that failed.
                        using (Transaction AcTrans = dwg.TransactionManager.StartTransaction())
                        {
                            foreach (SelectedObject acSSObj in sSet)
                            {
                                Entity acEnt = AcTrans.GetObject(acSSObj.ObjectId, OpenMode.ForWrite) as Entity;

                                Table table;
                                int row;
                                // Checks the runtime DXF name again; any other entity type falls
                                // to the empty default case.
                                switch (RXObject.GetClass(acEnt.GetType()).DxfName)
                                {
                                    case "ACAD_TABLE":
                                        table = acEnt as Table;

                                        //comenzamos en la tercera fila porque en las primeras se encuentran el título y los encabezados de la tabla
                                        for (row = 2; row < table.Rows.Count; row++)
                                        {
                                            //ESTE
                                            Cell easting = table.Cells[row, 1];
                                            // For a cell holding "{\W0.8;919021.42}", splitting on
                                            // ';' gives "{\W0.8" and "919021.42}". A cell without
                                            // a ';' has no second part, and indexing it throws,
                                            // which ends up in the alert below.
                                            string[] cont1 = easting.Contents[0].TextString.Split(';');

                                            // Drops the final character, which is the closing
                                            // brace of the wrapping, leaving only the number text.
                                            string eastText = cont1[1].Remove(cont1[1].Length - 1, 1);
                                            // Strips all whitespace so values grouped with spaces
                                            // by the "### ### ##0.00" pattern, such as "919
                                            // 021.42", parse as one number.
                                            eastText = Regex.Replace(eastText, @"\s", "");
                                            double shiftedEast = Convert.ToDouble(eastText) + addEast;
                                            // Rebuilds the cell as the original "{\W..." prefix,
                                            // the shifted value in the same grouped two-decimal
                                            // pattern, and the closing brace. The next run can
                                            // therefore parse it again in the same way.
                                            easting.Contents[0].TextString = cont1[0] + ";" + shiftedEast.ToString("### ### ##0.00") + "}";

                                            //NORTE
                                            Cell northing = table.Cells[row, 2];
                                            // Same steps for the northing in table column 2, using
                                            // the north offset.
                                            string[] cont2 = northing.Contents[0].TextString.Split(';');

                                            string northText = cont2[1].Remove(cont2[1].Length - 1, 1);
                                            northText = Regex.Replace(northText, @"\s", "");
                                            double shiftedNorth = Convert.ToDouble(northText) + addNorth;
                                            northing.Contents[0].TextString = cont2[0] + ";" + shiftedNorth.ToString("### ### ##0.00") + "}";

                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                            // Commit is reached only if every row of every selected table parsed.
                            AcTrans.Commit();
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any failure, including a cell that does not follow the wrapping or a number that
                // will not parse, is reported in one alert with the exception text appended.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Tabla seleccionada no válida: " + ex.Message);
            }
        }

        /// <summary>
        /// Available only when ToolcazAccountIsPremium returns true. It opens the table form
        /// modally while the drawing is locked.
        /// </summary>
        [CommandMethod("TCAZ_TABLE")]
        public void CAD_Table()
        {
            ClassLicenseToolcaz.ToolcazIsLogin();
            if (!ClassLicenseToolcaz.ToolcazAccountIsPremium()) return;

            Document doc = Application.DocumentManager.MdiActiveDocument;
            // The lock is held for the whole time the modal form is open, so any drawing work
            // started from the form runs inside it.
            using (doc.LockDocument())
            {
                frmTable tb = new frmTable();
                tb.ShowDialog();
            }
        }

        /// <summary>
        /// Draws the tables. The settings dictionary supplies the plane list, text height, column
        /// count, header width factor, title, layer and layer-property flag. The user then picks
        /// the workbook and an insertion point, and every plane is drawn inside a single
        /// transaction.
        /// </summary>
        public void CadTable(Dictionary<string, string> settings)
        {
            #region Trabajo con la variable de planos a graficar
            //Identificamos los planos que se graficaran y lo asignamos a un vector
            List<int> planes = new List<int>();
            try
            {
                // "1-5;8;11-13" is split on ';' into "1-5", "8" and "11-13". Each part is split on
                // '-', giving planes 1,2,3,4,5,8,11,12,13.
                string[] text_plane = System.Convert.ToString(Utilities.GetValueDictionary(settings, "TableDrawPlane")).Trim().Split(';');

                foreach (var item in text_plane)
                {
                    string[] conj = item.ToString().Split('-');
                    // A single number is added as is; an empty part, such as from a trailing ';',
                    // is skipped.
                    if (conj.Length == 1 && conj[0] != "") planes.Add(System.Convert.ToInt16(conj[0]));
                    // A range adds every value from start to end inclusive. A reversed range like
                    // "5-3" adds nothing, and a part with two dashes or a leading minus (empty
                    // first piece) is ignored.
                    if (conj.Length == 2 && conj[0] != "" && conj[1] != "")
                    {
                        // Convert.ToInt16 throws on text that is not a number or is outside the
                        // 16-bit range, and the catch below reports it as a bad plane list.
                        for (int i = System.Convert.ToInt16(conj[0]); i <= System.Convert.ToInt16(conj[1]); i++)
                        {
                            planes.Add(i);
                        }
                    }
                }

                // Sorting fixes the left-to-right drawing order; duplicates are kept, so "2;1-2"
                // draws plane 2 twice.
                planes.Sort();
            }
            catch (Exception ex)
            {
                // The method returns here, before the workbook is chosen, so nothing has been
                // opened that needs cleanup.
                MessageBox.Show("Se definio mal el listado de tablas a dibujar", "Error", MessageBoxButtons.OK);
                System.Diagnostics.Debug.Write(ex.Message);
                return;
            }
            #endregion

            #region Seleccionamos el archivo de Excel a graficar
            // A null path, from a cancelled pick, stops the command silently.
            string FilePath = Utilities.GetPathFile("Archivo Excel para dibujar Tabla en AutoCAD");
            if (FilePath == null) { return; }

            // Works on a copy of the chosen workbook; the copy is deleted in the finally block. A
            // null result stops the command before any connection is made.
            string FileTemp = Utilities.CreateCopyFile(FilePath);
            if (FileTemp == null) { return; }

            // Opened read-only on the copy; open failures are reported through IsError and checked
            // inside the try block.
            ClassOLEDB dbcnn = new ClassOLEDB(FileTemp, ClassOLEDB.ModeFile.fileRead);
            #endregion

            #region Definición de variables de trabajo
            // Milliseconds to sleep after each progress step, together with DoEvents, so the
            // progress bar can repaint.
            int progressPause = 5;

            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor acDocEd = acDoc.Editor;
            ProgressMeter p = new ProgressMeter();

            p.Start("Cargando archivo de Excel:");
            MyMessageFilter filter = new MyMessageFilter();
            // Installed before the try block so that the finally block, which removes it, always
            // has a filter that was actually added.
            System.Windows.Forms.Application.AddMessageFilter(filter);

            DataRowCollection drparam = null;
            DataRowCollection drvalue = null;
            #endregion

            // The try starts only after the copy, the connection and the filter exist, so every
            // cleanup step in finally has a matching object.
            try
            {
                #region Pregunto si el archivo de Excel posee errores
                // Code "1" covers a workbook the connection could not read; it shows a plain error
                // and saves no report.
                if (dbcnn.IsError) throw new Exception("1");

                // This replaces the meter started above, which is stopped and disposed first. Only
                // the last meter assigned to p is stopped and disposed in finally.
                p.Stop();
                p.Dispose();
                p = new ProgressMeter();
                // Two ticks: one after the TABLE_SETTINGS checks and one after the TABLE_VALUES
                // checks.
                p.SetLimit(2);
                p.Start("Validando Excel:");

                #region Configuraciones de las hojas de excel

                // These settings are converted without checks. Any missing or non-numeric value
                // throws, and the catch's default case shows the raw exception message.
                double textHeight = System.Convert.ToDouble(Utilities.GetValueDictionary(settings, "TableHText"));

                int numCol = System.Convert.ToUInt16(Utilities.GetValueDictionary(settings, "TableNumCol"));
                string fWidth = System.Convert.ToString(Utilities.GetValueDictionary(settings, "TableWidthFactor"));
                // Sized numCol + 1 so that index c matches column name COL_c; slot 0 is never
                // used.
                var tableParam = new ClassSettingsTable[numCol + 1];

                bool setPropLayer = System.Convert.ToBoolean(Utilities.GetValueDictionary(settings, "GralSetPropLayer"));
                string tableLayer = System.Convert.ToString(Utilities.GetValueDictionary(settings, "TableLayer"));
                string tableTitle = System.Convert.ToString(Utilities.GetValueDictionary(settings, "TableTitle"));

                #region Hoja de parámetros
                var sheet = "TABLE_SETTINGS";
                if (dbcnn.ValidateExistSheet(sheet))
                {
                    // Lists the columns the sheet must have. ALL_COLUMNS is a pass flag, read back
                    // from the dictionary ValidateColumns returns.
                    Dictionary<string, bool> expeCol = new Dictionary<string, bool>
                        {
                            { "PROPERTY", false }, {"ALL_COLUMNS", true }
                        };

                    // The settings objects are created only here, so they exist only when
                    // TABLE_SETTINGS is present.
                    for (int c = 1; c < numCol + 1; c++)
                    {
                        expeCol.Add("COL_" + c.ToString(), false);
                        tableParam[c] = new ClassSettingsTable();
                    }

                    expeCol = dbcnn.ValidateColumns(sheet, expeCol);
                    expeCol.TryGetValue("ALL_COLUMNS", out bool allColumns); //Consultamos si no ocurrieron errores de columna

                    // If TABLE_SETTINGS is missing or a column check fails, no exception is raised
                    // here: IsError stops the run with code "2" below. A property row that is
                    // missing keeps its defaults: a null Title leaves the header empty, and cells
                    // with a null Format or zero width factor are skipped when drawing.
                    if (allColumns)
                    {
                        // With numCol = 3 the text becomes "SELECT HCAZ_TABLE.PROPERTY ,
                        // HCAZ_TABLE.COL_1, HCAZ_TABLE.COL_2, HCAZ_TABLE.COL_3". The "$" after the
                        // sheet name in the FROM clause is how OLE DB addresses an Excel
                        // worksheet.
                        string selectColumns = @"SELECT 
                                    HCAZ_TABLE.PROPERTY ";
                        for (int c = 1; c < numCol + 1; c++)
                        {
                            selectColumns += ", HCAZ_TABLE.COL_" + c.ToString();
                        }
                        string query = selectColumns + " FROM [TABLE_SETTINGS$] HCAZ_TABLE " +
                                                @"
                                                WHERE HCAZ_TABLE.PROPERTY IS NOT NULL OR HCAZ_TABLE.PROPERTY <> '';";
                        dbcnn.CreateDataSet(query);
                        drparam = dbcnn.MyDataSet.Tables[0].Rows;

                        // Each property row fills one field of every column's settings. If a
                        // property appears twice, the later row overwrites the earlier one.
                        foreach (DataRow item in drparam)
                        {
                            for (int c = 1; c < numCol + 1; c++)
                            {
                                tableParam[c].Column = "COL_" + c.ToString();

                                // Matched after trim and upper-casing; rows with any other
                                // PROPERTY text are ignored.
                                switch (item["PROPERTY"].ToString().Trim().ToUpper())
                                {
                                    case "TITLE":
                                        tableParam[c].Title = item[tableParam[c].Column].ToString().Trim();
                                        break;
                                    case "FORMAT":
                                        tableParam[c].Format = item[tableParam[c].Column].ToString().Trim();
                                        break;
                                    case "COLUMN_WIDTH":
                                        // A blank or non-numeric width throws here, so the whole
                                        // run ends with the raw exception message.
                                        tableParam[c].Column_width = System.Convert.ToDouble(item[tableParam[c].Column].ToString().Trim());
                                        break;
                                    case "WIDTH_FACTOR":
                                        tableParam[c].Widt_factor = System.Convert.ToDouble(item[tableParam[c].Column].ToString().Trim());
                                        break;
                                    default:
                                        break;
                                }

                            }
                        }
                    }
                }
                #endregion

                // First of the two progress ticks set by SetLimit(2).
                p.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(progressPause);

                #region Hoja de valores
                sheet = "TABLE_VALUES";
                if (dbcnn.ValidateExistSheet(sheet))
                {
                    // TABLE_VALUES must hold PLANE plus the same COL_1..COL_n columns, because the
                    // drawing loop reads both sheets by those names.
                    Dictionary<string, bool> expeCol = new Dictionary<string, bool>
                        {
                            { "PLANE", false }, {"ALL_COLUMNS", true }
                        };

                    for (int c = 1; c < numCol + 1; c++)
                    {
                        expeCol.Add("COL_" + c.ToString(), false);
                    }

                    expeCol = dbcnn.ValidateColumns(sheet, expeCol);
                    expeCol.TryGetValue("ALL_COLUMNS", out bool allColumns); //Consultamos si no ocurrieron errores de columna

                    // A column problem in TABLE_VALUES stops the run with code "3", which saves
                    // the error report.
                    if (!allColumns) throw new Exception("3");
                }

                #endregion

                p.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(progressPause);

                // Catches errors that the connection recorded during the checks, such as a missing
                // sheet, and stops before anything is drawn.
                if (dbcnn.IsError) throw new Exception("2");
                p.Stop();
                #endregion
                #endregion

                #region Dibujo de la tabla
                // Everything drawn below shares one transaction, so an exception for any plane
                // discards the tables of earlier planes too, along with any text or table style
                // created in this run.
                using (acDoc.LockDocument())
                {
                    using (Transaction trans = acCurDb.TransactionManager.StartTransaction())
                    {
                        BlockTable blkTbl = (BlockTable)trans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead);
                        BlockTableRecord blkTblRec = trans.GetObject(blkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                        #region Comprabo la existencía del estilo de texto ROMANS_2 de lo contrario lo creo
                        TextStyleTable acTextTbl = (TextStyleTable)trans.GetObject(acCurDb.TextStyleTableId, OpenMode.ForRead);
                        // Adds the ROMANS_2 text style, based on romans.shx, only when the drawing
                        // lacks it. The table style refers to this record, so it must exist first.
                        if (!acTextTbl.Has("ROMANS_2"))
                        {
                            acTextTbl.UpgradeOpen();

                            TextStyleTableRecord romansStyle = new TextStyleTableRecord();
                            romansStyle.FileName = "romans.shx";
                            romansStyle.Name = "ROMANS_2";
                            acTextTbl.Add(romansStyle);
                            trans.AddNewlyCreatedDBObject(romansStyle, true);
                        }
                        var romans_2 = acTextTbl["ROMANS_2"];
                        #endregion

                        #region Comprabo la existencía del estilo de tabla  propio de la tabla creada
                        ObjectId tableStyleId = ObjectId.Null;
                        DBDictionary acTableTbl = (DBDictionary)trans.GetObject(acCurDb.TableStyleDictionaryId, OpenMode.ForRead);
                        // One table style per text height is reused across runs; a height of 2.5
                        // gives "TCAZ_TABLE_2.5". A style that already exists keeps its settings,
                        // even if the style code here is changed.
                        var tableStyleName = "TCAZ_TABLE_" + textHeight;
                        if (acTableTbl.Contains(tableStyleName))
                        {
                            tableStyleId = acTableTbl.GetAt(tableStyleName);
                        }
                        else
                        {
                            TableStyle tSTyle = new TableStyle
                            {
                                IsHeaderSuppressed = false,
                                IsTitleSuppressed = false,
                                Description = "Estilo Tabla TOOLCAZ"
                            };
                            tSTyle.SetColor(Color.FromColorIndex(ColorMethod.ByAci, 7), (int)(RowType.DataRow | RowType.TitleRow | RowType.HeaderRow));
                            tSTyle.SetAlignment(CellAlignment.MiddleCenter, (int)(RowType.DataRow | RowType.TitleRow | RowType.HeaderRow));
                            // Cell margins scale with the text: a 2.5 height gives margins of
                            // about 0.83 on each side.
                            tSTyle.VerticalCellMargin = textHeight / 3;
                            tSTyle.HorizontalCellMargin = textHeight / 3;
                            tSTyle.SetDataType(DataType.String, UnitType.Unitless, RowType.DataRow | RowType.TitleRow | RowType.HeaderRow);
                            tSTyle.SetFormat("ROMANS_2", RowType.TitleRow);
                            tSTyle.SetTextStyle(romans_2, (int)RowType.TitleRow);
                            tSTyle.SetTextHeight(textHeight, (int)RowType.TitleRow);
                            tSTyle.SetFormat("ROMANS_2", RowType.DataRow | RowType.HeaderRow);
                            tSTyle.SetTextStyle(romans_2, (int)(RowType.DataRow | RowType.HeaderRow));
                            tSTyle.SetTextHeight(textHeight, (int)(RowType.DataRow | RowType.HeaderRow));
                            // All grid lines are drawn thin first. The next three calls then
                            // thicken the outer edges of the title, header and data rows, which
                            // together give a heavier outer frame.
                            tSTyle.SetGridLineWeight(LineWeight.LineWeight015, (int)GridLineType.AllGridLines, (int)(RowType.DataRow | RowType.TitleRow | RowType.HeaderRow));
                            tSTyle.SetGridLineWeight(LineWeight.LineWeight035, (int)(GridLineType.VerticalLeft | GridLineType.VerticalRight), (int)RowType.HeaderRow);
                            tSTyle.SetGridLineWeight(LineWeight.LineWeight035, (int)(GridLineType.HorizontalTop | GridLineType.VerticalLeft | GridLineType.VerticalRight), (int)RowType.TitleRow);
                            tSTyle.SetGridLineWeight(LineWeight.LineWeight035, (int)(GridLineType.HorizontalBottom | GridLineType.VerticalLeft | GridLineType.VerticalRight), (int)RowType.DataRow);
                            tSTyle.BitFlags = 1;
                            // Posting registers the style in the table style dictionary under the
                            // computed name; the new object must also be added to the transaction.
                            tableStyleId = tSTyle.PostTableStyleToDatabase(acCurDb, tableStyleName);
                            trans.AddNewlyCreatedDBObject(tSTyle, true);
                        }
                        #endregion

                        PromptPointOptions ppo = new PromptPointOptions("")
                        {
                            Message = string.Format("\nEspecificar las coordenadas de la tabla: ")
                        };

                        PromptPointResult ppresult = acDoc.Editor.GetPoint(ppo);

                        Point3d point = ppresult.Value;
                        // Only Cancel is handled. Code "7" ends silently, and because the
                        // transaction is not committed, a style created above is discarded.
                        if (ppresult.Status == PromptStatus.Cancel) throw new Exception("7");

                        // The meter from the checks was already stopped; it is replaced by one
                        // with one tick per plane.
                        p.Dispose();
                        p = new ProgressMeter();
                        p.SetLimit(planes.Count);
                        p.Start("Dibujando (Escape para cancelar):");

                        foreach (int plane in planes)
                        {
                            #region Configuración de la Query de extracción de datos
                            var fields = "SELECT HCAZ_TABLE.PLANE ";
                            for (int c = 1; c < numCol + 1; c++)
                            {
                                fields += ", HCAZ_TABLE.COL_" + c.ToString();
                            }
                            // For plane 2 the query ends "FROM [TABLE_VALUES$] HCAZ_TABLE WHERE
                            // HCAZ_TABLE.PLANE =2;", so each table holds only that plane's rows.
                            string condition = "FROM [TABLE_VALUES$] HCAZ_TABLE WHERE HCAZ_TABLE.PLANE =" + plane.ToString() + ";";
                            string query = fields + " " + condition;
                            #endregion

                            dbcnn.CreateDataSet(query);
                            // Each CreateDataSet call replaces MyDataSet, so drvalue always holds
                            // the current plane's rows.
                            drvalue = dbcnn.MyDataSet.Tables[0].Rows;

                            #region Creación de la tabla
                            // Rows are laid out as title in row 0, headers in row 1, and one row
                            // per Excel row from row 2 on. Plane 2 of the template (6 rows) gives
                            // an 8-row table.
                            Table table = new Table();
                            table.Position = point;

                            //Configurar independientemente número de filas y número de columnas
                            table.SetSize(drvalue.Count + 2, numCol);

                            // Apply the style to the table
                            table.TableStyle = tableStyleId;

                            Cell oCell = table.Cells[0, 0];
                            oCell.Contents.Add();
                            // The title uses the global width factor from settings: "0.9" with
                            // title "PUNTOS" gives "{\W0.9;PUNTOS}" in MText inline format.
                            oCell.Contents[0].TextString = "{\\W" + fWidth + ";" + tableTitle + "}";

                            for (int c = 1; c < numCol + 1; c++)
                            {
                                oCell = table.Cells[1, c - 1];
                                oCell.Contents.Add();
                                // Headers use the global width factor, while data cells use each
                                // column's own WIDTH_FACTOR. Table column c - 1 holds sheet column
                                // COL_c.
                                oCell.Contents[0].TextString = "{\\W" + fWidth + ";" + tableParam[c].Title + "}";

                                // A width of 0 or less keeps the width from the style; otherwise
                                // it is text height × characters, e.g. 2.5 × 10 = 25.
                                if (tableParam[c].Column_width > 0) table.Columns[c - 1].Width = textHeight * tableParam[c].Column_width;
                            }

                            // Incremented before each row is filled, so the first data row goes to
                            // table row 2. Error messages report this table row index.
                            int count = 1;
                            foreach (DataRow item in drvalue)
                            {
                                count++;
                                for (int c = 1; c < numCol + 1; c++)
                                {
                                    // Columns with no FORMAT row or a width factor of 0 or less
                                    // are left empty in every data row.
                                    if (tableParam[c].Format != null && tableParam[c].Widt_factor > 0)
                                    {
                                        var (valida, text) = Utilities.ConvertToPersonalFormat(item[tableParam[c].Column].ToString().Trim(), tableParam[c].Format);
                                        // An invalid value is recorded but still written. The
                                        // error only stops the run after this plane's rows are all
                                        // filled.
                                        if (!valida) dbcnn.AddError("Formato no valido en la fila " + count.ToString() + " columna " + c.ToString(), "FAIL_VALUES", "TABLE_VALUES");

                                        oCell = table.Cells[count, c - 1];
                                        oCell.Contents.Add();
                                        // Writes "{\W<factor>;<text>}", the exact wrapping that
                                        // TCAZ_TABLE_UPDATE_XY splits on ';' and the closing
                                        // brace.
                                        oCell.Contents[0].TextString = "{\\" + $"W{tableParam[c].Widt_factor};{text}" + "}";
                                    }
                                }
                            }

                            // Raised before the table is appended, so a format error leaves this
                            // plane's table out of the drawing and, through the uncommitted
                            // transaction, removes earlier planes' tables as well.
                            if (dbcnn.IsError) throw new Exception("3");
                            blkTblRec.AppendEntity(table);
                            trans.AddNewlyCreatedDBObject(table, true);
                            #endregion

                            #region Trabajo con datos extendidos
                            RegAppTable acRegAppTbl;
                            acRegAppTbl = (RegAppTable)trans.GetObject(acCurDb.RegAppTableId, OpenMode.ForRead, false);
                            // Reopens the appended table through its ObjectId for write, so the
                            // XData and layer helpers get an entity that is part of the database.
                            Entity acEnt = trans.GetObject(table.ObjectId, OpenMode.ForWrite) as Entity;
                            ClassAutocad.SetXData(trans, acEnt, "Tabla TOOLCAZ", acRegAppTbl);
                            ClassAutocad.SetLayerProperties(acEnt, tableLayer, setPropLayer);
                            #endregion

                            // Moves the insertion point right by the table's width plus 20 units,
                            // keeping Y and setting Z to 0. A table at (100, 200) that is 60 wide
                            // puts the next one at (180, 200, 0).
                            point = new Point3d((point.X) + table.Width + 20, point.Y, 0);

                            // One tick per plane, with a short pause so the progress bar can
                            // repaint between tables.
                            p.MeterProgress();
                            System.Windows.Forms.Application.DoEvents();
                            System.Threading.Thread.Sleep(progressPause);
                        }

                        // Reached only if every plane was drawn without an exception; this commit
                        // makes all the tables visible at once.
                        trans.Commit();
                        p.Stop();
                    }
                }
                #endregion

            }
            catch (Exception ex)
            {
                // Codes "2" and "3" save the connection's error report and show its path in a
                // dialog and on the command line.
                switch (ex.Message)
                {
                    case "1":
                        MessageBox.Show("Error al leer el archivo de Excel", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    case "2":
                        dbcnn.SaveReport();
                        MessageBox.Show("Error al dibujar el archivo de Excel, verifique el archivo reporte de la ruta: " + "\n" + dbcnn.FilePathReport, "Advertencia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        acDocEd.WriteMessage("\nArchivo reporte: {0}", dbcnn.FilePathReport);
                        break;
                    case "3":
                        dbcnn.SaveReport();
                        MessageBox.Show("Error en la estructura del archivo de Excel, verifique el archivo reporte de la ruta: " + "\n" + dbcnn.FilePathReport, "Advertencia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        acDocEd.WriteMessage("\nArchivo reporte: {0}", dbcnn.FilePathReport);
                        break;
                    // Shows the cancellation notice both in a dialog and on the command line; no
                    // line in this method throws code "4".
                    case "4":
                        MessageBox.Show("*****Cancelado por el usuario*****", "Advertencia", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        acDocEd.WriteMessage("\n*****Cancelado por el usuario*****");
                        break;
                    // A point prompt cancelled by the user ends without any message.
                    case "7":
                        break;
                    default:
                        MessageBox.Show(ex.Message);
                        break;
                }
            }
            finally
            {
                #region Finalizo el trabajo realizado
                // Stops and disposes whichever meter p holds at this point, whether the loading,
                // checking or drawing one.
                p.Stop();
                p.Dispose();

                // Closes the connection before deleting the temporary copy it was reading, and
                // removes the message filter added before the try.
                dbcnn.CloseConnection();
                Utilities.DeleteCopyFile(FileTemp);

                System.Windows.Forms.Application.RemoveMessageFilter(filter);
                acDocEd.WriteMessage("\nReporte: {0}", "Proceso terminado!!!");
                #endregion
            }
        }
    }
}
