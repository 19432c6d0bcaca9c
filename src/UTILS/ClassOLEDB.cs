/*
 * Opens an Excel workbook through OleDb and checks its sheets against the active AutoCAD drawing,
 * building a text report of what does not match. The constructor picks a connection string from
 * the file extension and opens the connection. CreateDataSet replaces the shared MyDataSet, and
 * ValidateColumns, ValidateBlocks and ValidateLayers each run their own query before reading
 * Tables[0]. Failures are not thrown: each step sets IsError and appends text to one of the Fail*
 * strings. CreateReport joins those strings into sections and SaveReport writes the result to a
 * file the user picks. The static CreateTextFile and DeleteTextFile methods handle other text
 * output.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data;
using System.Windows.Forms;
using System.IO;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;

using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Caldaria.Toolcaz.UTILS {
    /// <summary>
    /// Keeps state between calls: IsError and the Fail* texts are only ever set or appended to, so
    /// one instance gathers results for every sheet validated with it until CreateReport reads
    /// them.
    /// </summary>
    public class ClassOLEDB
    {
        /// <summary>
        /// Only changes the .XLSX connection string: fileCreate uses the "Excel 12.0 XML" extended
        /// property, and fileRead uses "Excel 12.0".
        /// </summary>
        public enum ModeFile {
            fileRead,
            fileCreate,
        }

        public enum SheetMAPPING {
            TOPOGRAPHY,
        }

        /// <summary>
        /// Null after the parameterless constructor. If opening fails, it holds the unopened
        /// connection, so later commands fail inside their own catch blocks.
        /// </summary>
        public OleDbConnection Connection { get; set; }
        public DataSet MyDataSet { get; set; }
        /// <summary>
        /// Filled by GetListSheets with the provider's table names, where worksheets carry a
        /// trailing "$".
        /// </summary>
        public ArrayList ListSheets { get; set; }

        /// <summary>
        /// Set by any failed step and never reset here, so it means at least one problem since
        /// construction.
        /// </summary>
        public bool IsError = false;
        public string MsgException = String.Empty;
        /// <summary>
        /// Set only when SaveReport's dialog is confirmed, and left unchanged on cancel.
        /// </summary>
        public string FilePathReport = String.Empty;
        public string FailFieldsXLS = String.Empty;
        public string FailBlocks = String.Empty;
        public string FailLayers = String.Empty;
        public string FailLinetypes = String.Empty;
        public string FailValues = String.Empty;
        public string FailGeneral = String.Empty;
        public int numError = 0;

        public ClassOLEDB() {}
        /// <summary>
        /// The extension is upper-cased, so ".xlsx" and ".XLSX" both match. HDR=YES makes the first
        /// sheet row the column names, which ValidateColumns and ValidateDataSet rely on. An
        /// unknown extension passes an empty string, whose Open fails and is reported inside
        /// CreateConnection. This catch handles exceptions raised outside it, such as a null
        /// pathFile, where GetExtension returns null and ToUpper throws.
        /// </summary>
        public ClassOLEDB(string pathFile, ModeFile myModeFile) {
            Document acDoc = AcApp.DocumentManager.MdiActiveDocument;
            try {
                switch (Path.GetExtension(pathFile).ToUpper()) {
                    case ".XLSX":
                        if (myModeFile == ModeFile.fileRead) { 
                            CreateConnection("PROVIDER=Microsoft.ACE.OLEDB.12.0;Data Source=" + pathFile + ";Extended Properties='Excel 12.0; HDR=YES;'");
                        } else { 
                            CreateConnection("PROVIDER=Microsoft.ACE.OLEDB.12.0;Data Source=" + pathFile + ";Extended Properties='Excel 12.0 XML;HDR=YES';");
                        }
                    break;
                    case ".XLS": CreateConnection("PROVIDER=Microsoft.ACE.OLEDB.12.0;Data Source=" + pathFile + ";Extended Properties='Excel 8.0;HDR=YES;'"); break;
                    case ".XLSM": CreateConnection("PROVIDER=Microsoft.ACE.OLEDB.12.0;Data Source=" + pathFile + ";Extended Properties='Excel 12.0 Macro;HDR=YES;'"); break;
                    default: CreateConnection(String.Empty); break;
                }

            } catch (System.Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK);

                acDoc.Editor.WriteMessage("\nError: {0}", ex.Message);
                IsError = true;
            }
        }

        /// <summary>
        /// Reports an open failure with a dialog and a command-line message instead of throwing,
        /// and sets IsError.
        /// </summary>
        public void CreateConnection(string strConnection) {
            try {
                Connection = new OleDbConnection(strConnection);
                Connection.Open();

            } catch (System.Exception ex) {
                Document acDoc = AcApp.DocumentManager.MdiActiveDocument;
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK);

                acDoc.Editor.WriteMessage("\nError: {0}", ex.Message);
                IsError = true;
            }
        }

        public void CloseConnection() {
            // The null check covers instances made with the parameterless constructor.
            if (Connection != null) Connection.Close();
        }

        /// <summary>
        /// Runs a statement that returns no rows. Errors are shown and flagged, not thrown. The
        /// values, if any, fill the query's '?' markers in order as parameters.
        /// </summary>
        public void ExecuteCommand(string query, params object[] values) {
            try {
                using (var cmd = new OleDbCommand()) {
                    cmd.Connection = Connection;
                    cmd.CommandText = query;
                    // OleDb binds parameters by position, so the "?" name is not used and the
                    // order of values must match the markers.
                    foreach (object value in values) cmd.Parameters.AddWithValue("?", value);
                    cmd.ExecuteNonQuery();                    
                } 
            } catch (System.Exception ex) {
                // Unlike CreateDataSet, only a dialog is shown here, with no command-line message.
                IsError = true;

                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Replaces MyDataSet on every call. After a failure MyDataSet is an empty DataSet, so
        /// Tables[0] is not available to the next step. The values, if any, fill the query's '?'
        /// markers in order as parameters.
        /// </summary>
        public void CreateDataSet(string query, params object[] values) {
            try {
                MyDataSet = new DataSet();
                var cmd = new OleDbCommand { Connection = Connection, CommandText = query };
                foreach (object value in values) cmd.Parameters.AddWithValue("?", value);
                var dataAdapter = new OleDbDataAdapter(cmd);
                // Fill adds the result as the first table, which is why callers read Tables[0].
                dataAdapter.Fill(MyDataSet);

            } catch (System.Exception ex) {
                Document acDoc = AcApp.DocumentManager.MdiActiveDocument;
                acDoc.Editor.WriteMessage("\nError: {0}", ex.Message);
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK);

                IsError = true;
            }
        }

        /// <summary>
        /// Needs an open Connection. Unlike most methods here, exceptions are not caught and reach
        /// the caller. Each call rebuilds the list.
        /// </summary>
        public void GetListSheets() {
            ListSheets = new ArrayList();
            DataTable tableSheet = Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
            foreach (DataRow row in tableSheet.Rows) {
                ListSheets.Add(row["TABLE_NAME"].ToString());
            }
        }

        public bool ExistSheet(string nameSheet) {
            GetListSheets();
            
            // Worksheet names are reported with "$", so "TOPOGRAPHY" is compared as "TOPOGRAPHY$"
            // using exact, case-sensitive string equality.
            nameSheet += "$";

            foreach (var item in ListSheets) {
                if (nameSheet == item.ToString()) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same match as ExistSheet, but also records a missing sheet in FailGeneral and
        /// sets IsError.
        /// </summary>
        public bool ValidateExistSheet(string nameSheet) {
            GetListSheets();
            
            bool existSheet = false;

            foreach (var item in ListSheets) {
                if (nameSheet + "$" == item.ToString()) {
                    existSheet = true;
                    break;
                }
            }

            if (!existSheet) {
                FailGeneral = FailGeneral + "\nHoja [" + nameSheet + "] no existe en el archivo seleccionado";
                IsError = true;
            }

            return existSheet;
        }

        /// <summary>
        /// Only the header is needed, so TOP 1 limits the read. The caller's dictionary maps
        /// expected names to false and is changed in place: found columns become true, and the same
        /// instance is returned. Example: {X:false, Y:false} against a sheet with only X appends
        /// "\n *Y" and sets "ALL_COLUMNS" to false, adding that key if absent.
        /// </summary>
        public Dictionary<string, bool> ValidateColumns(string mySheet, Dictionary<string, bool> headSheetBlock) {
            CreateDataSet($"SELECT TOP 1 * FROM [{mySheet}$];");
            
            string fail_columnsXLS = string.Empty;
            // A failed query leaves no table, and every column is then reported as missing.
            foreach (DataColumn col in (MyDataSet.Tables.Count > 0 ? MyDataSet.Tables[0] : new DataTable()).Columns) {
                if (headSheetBlock.ContainsKey(col.ColumnName)) {
                    headSheetBlock[col.ColumnName] = true;
                }
            }

            foreach (KeyValuePair<string, bool> head in headSheetBlock) {
                if (!head.Value) {
                    fail_columnsXLS = fail_columnsXLS + "\n *" + head.Key;
                }
            }

            if (fail_columnsXLS != string.Empty) {
                FailFieldsXLS = FailFieldsXLS + "\nHoja [" + mySheet + "]:" + fail_columnsXLS;
                IsError = true;
                headSheetBlock["ALL_COLUMNS"] = false;
            }

            return headSheetBlock;
        }
        
        /// <summary>
        /// numRow starts at 1 and is raised before each row is checked, so the first data row is
        /// reported as 2, its row number in the sheet below the header. Each check converts the
        /// value and throws away the result. Only InvalidCastException and FormatException are
        /// caught, so a column name missing from the rows throws ArgumentException to the caller.
        /// Format names are lower-cased first, and an unknown format checks nothing.
        /// </summary>
        public void ValidateDataSet(string mySheet, DataRowCollection myData, Dictionary<string, string> colFormat) {
            string fail_dataset = string.Empty;
            int numRow = 1;
            foreach (DataRow row in myData) {
                numRow++;
                foreach (KeyValuePair<string, string> item in colFormat) {
                    string myColumn = item.Key;
                    string myFormat = item.Value;

                    try {
                        switch (myFormat.ToLower()) {
                            case "string":
                                // An empty cell arrives as DBNull, whose ToString is "", so both
                                // empty and whitespace-only cells are reported here.
                                if (row[myColumn].ToString().Trim() == "" || row[myColumn].ToString() == null || row[myColumn].ToString() == string.Empty) fail_dataset += string.Format("\nFila {0} -> {1} es un valor nulo", numRow, myColumn);
                            break;
                            case "string-null": row[myColumn].ToString(); break;

                            // A DBNull cell makes Convert throw InvalidCastException, so the
                            // non-"-null" numeric formats reject empty cells.
                            case "double": System.Convert.ToDouble(row[myColumn]); break;
                            case "double-null": if (row[myColumn].ToString() != "") System.Convert.ToDouble(row[myColumn].ToString()); break;
                            // Convert.ToInt32 rounds a numeric cell, so 2.5 passes as 2. The
                            // "-null" variant converts the text "2.5" instead and fails with
                            // FormatException.
                            case "integer": System.Convert.ToInt32(row[myColumn]); break;
                            case "integer-null": if (row[myColumn].ToString() != "") System.Convert.ToInt32(row[myColumn].ToString()); break;
                        }
                    } catch (System.Exception ex) when (ex is System.InvalidCastException || ex is System.FormatException) {
                        fail_dataset += string.Format("\nFila {0} -> {1} no es del tipo {2} -> {3}", numRow, myColumn, myFormat, ex.Message);
                        IsError = true;
                    }
                }
            }

            if(fail_dataset != string.Empty) {
                FailValues = FailValues + "\nHoja [" + mySheet + "]:" + fail_dataset;
                IsError = true;
            }
        }
        
        /// <summary>
        /// Only "FAIL_VALUES" goes to FailValues. Any other section, including null, goes to
        /// FailGeneral.
        /// </summary>
        public void AddError(string msg_error, string section, string nameSheet) {
            switch (section) {
                case "FAIL_VALUES": FailValues = FailValues + "\nHoja [" + nameSheet + "]:" + msg_error; break;
                default: FailGeneral = FailGeneral + "\nHoja [" + nameSheet + "]:" + msg_error; break;
            }
            

            IsError = true;
        }

        public void ValidateBlocks(string mySheet, string nameField) {
            // mySheet and nameField are put into the SQL text as written, so nameField must
            // already be a valid column reference for the provider.
            string myQuery = "SELECT DISTINCT " + nameField + " FROM [" + mySheet + "$] WHERE " + nameField + " IS NOT NULL OR " + nameField + " <> '';";
            CreateDataSet(myQuery);
            // A failed query has already been shown and flagged, and leaves no table to read.
            if (MyDataSet.Tables.Count == 0) return;

            string fail_blocks = string.Empty;
            Dictionary<string, bool> checkBlocks = new Dictionary<string, bool>();
            Document acDoc = AcApp.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            
            // The transaction only reads the block table, and Commit just ends it.
            using (Transaction tr = acCurDb.TransactionManager.StartTransaction()) {
                BlockTable BlockTable = (BlockTable)tr.GetObject(acCurDb.BlockTableId, OpenMode.ForRead);
                foreach (DataRow row in MyDataSet.Tables[0].Rows) {
                    string block = row[nameField].ToString().Trim();
                    // DISTINCT can return one name twice when only surrounding spaces differ, so
                    // a name already checked after trimming is skipped.
                    if (block != "" && !checkBlocks.ContainsKey(block)) {
                        if (BlockTable.Has(block)) checkBlocks.Add(block, true);
                        else checkBlocks.Add(block, false);
                    }
                }

                tr.Commit();
            }

            foreach (KeyValuePair<string, bool> item in checkBlocks) {
                if (!item.Value) {
                    fail_blocks = fail_blocks + "\n *" + item.Key;
                }
            }

            if (fail_blocks != string.Empty) {
                FailBlocks = FailBlocks + "\nHoja [" + mySheet + "]:" + fail_blocks;
                IsError = true;
            }
        }

        /// <summary>
        /// Each cell holds ';'-separated properties: the first is checked as a layer and the third
        /// as a linetype, and the others are not checked. For example, "EJES;1;DASHED" checks layer
        /// "EJES" and linetype "DASHED". A cell with fewer than three parts checks no linetype. The
        /// parts are not trimmed, so " DASHED" would be looked up with its space.
        /// </summary>
        public void ValidateLayers(string mySheet, string nameField) {            
            string myQuery = "SELECT DISTINCT " + nameField + " FROM [" + mySheet + "$] WHERE " + nameField + " IS NOT NULL OR " + nameField + " <> '';";
            CreateDataSet(myQuery);
            if (MyDataSet.Tables.Count == 0) return;

            Dictionary<string, bool> checkLayersXLS = new Dictionary<string, bool>();
            Dictionary<string, bool> checkLinetypesXLS = new Dictionary<string, bool>();

            Document acDoc = AcApp.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            using (Transaction tr = acCurDb.TransactionManager.StartTransaction()) {
                LayerTable LayerTable = (LayerTable)tr.GetObject(acCurDb.LayerTableId, OpenMode.ForRead);
                LinetypeTable LinetypeTable = (LinetypeTable)tr.GetObject(acCurDb.LinetypeTableId, OpenMode.ForRead);

                foreach (DataRow row in MyDataSet.Tables[0].Rows) {
                    int contProp = 0;
                    string layer = row[nameField].ToString().Trim();
                    if (layer != "") {
                        string[] ListProp = layer.Split(';');

                        // Keys are built from a running position counter, so they are unique and
                        // Add cannot throw on a repeated property value.
                        Dictionary<string, string> arrayProps = new Dictionary<string, string>();
                        foreach (string prop in ListProp) {
                            contProp++;
                            arrayProps.Add("Propiedad" + contProp.ToString(), prop);
                        }

                        foreach (var prop in arrayProps) {
                            // The ContainsKey test keeps each layer name checked once across all
                            // rows.
                            if (!checkLayersXLS.ContainsKey(prop.Value) && prop.Key == "Propiedad1") { 
                                if (LayerTable.Has(prop.Value))  checkLayersXLS.Add(prop.Value, true);
                                else checkLayersXLS.Add(prop.Value, false);
                            }
                            
                            if (!checkLinetypesXLS.ContainsKey(prop.Value) && prop.Key == "Propiedad3") { 
                                if (LinetypeTable.Has(prop.Value)) checkLinetypesXLS.Add(prop.Value, true);
                                else checkLinetypesXLS.Add(prop.Value, false);
                            }
                        }
                    }
                }
                
                tr.Commit();
            }
            
            string fail_layers = string.Empty;
            foreach (KeyValuePair<string, bool> item in checkLayersXLS) {
                if (!item.Value) {
                    fail_layers = fail_layers + "\n *" + item.Key;
                }
            }

            if (fail_layers != string.Empty) {
                FailLayers = FailLayers + "\nHoja [" + mySheet + "]:" + fail_layers;
                IsError = true;
            }

            // Linetype failures are kept apart from layer failures so that CreateReport can show
            // them in their own section.
            string fail_linetypes = string.Empty;
            foreach (KeyValuePair<string, bool> item in checkLinetypesXLS) {
                if (!item.Value) {
                    fail_linetypes = fail_linetypes + "\n *" + item.Key;
                }
            }

            if (fail_linetypes != string.Empty) {                
                FailLinetypes = FailLinetypes + "\nHoja [" + mySheet + "]:" + fail_linetypes;
                IsError = true;
            }
        }

        /// <summary>
        /// Sections appear in a fixed order and only when their text is non-empty. Each Fail*
        /// string already begins with "\n", so its entries start on the line after the heading.
        /// With no failures, the result is the title and rule only.
        /// </summary>
        public string CreateReport() {
            string report = "REPORTE GENERAL:\n------------------------------------------------------------";

            if (FailGeneral != string.Empty) {
                report += "\n\n------------ ----------------------- ------------";
                report += "\n------------ OBSERVACIONES GENERALES ------------";
                report += FailGeneral;
            }
            
            if (FailFieldsXLS != string.Empty) {
                report += "\n\n------------ --------------------------- ------------";
                report += "\n------------ COLUMNAS FALTANTES EN EXCEL ------------";
                report += FailFieldsXLS;
            }

            if (FailBlocks != string.Empty) {
                report += "\n\n----------- ---------------------------- -----------";
                report += "\n----------- BLOQUES FALTANTES EN AUTOCAD -----------";
                report += FailBlocks;
            }

            if (FailLayers != string.Empty) {
                report += "\n\n----------- --------------------------- -----------";
                report += "\n----------- LAYERS FALTANTES EN AUTOCAD -----------";
                report += FailLayers;
            }

            if (FailLinetypes != string.Empty) {
                report += "\n\n---------- ------------------------------ ----------";
                report += "\n---------- LINETYPES FALTANTES EN AUTOCAD ----------";
                report += FailLinetypes;
            }

            if (FailValues != string.Empty) {
                report += "\n\n----------- ---------------------------- -----------";
                report += "\n----------- REGISTROS CON ERROR EN EXCEL -----------";
                report += FailValues;
            }

            return report;
        }

        public void SaveReport() {
            SaveFileDialog saveFileDialog1 = new SaveFileDialog {
                FileName      = "Reporte_Toolcaz.txt",
                Filter        = "Text File | *.txt"
            };

            // si el usuario selecciona presionando Aceptar o Guardar se ejecutará el siguiente código
            if (saveFileDialog1.ShowDialog() != DialogResult.OK) return;

            FilePathReport = saveFileDialog1.FileName;
            
            // Passing false overwrites an existing file rather than appending to it.
            using (StreamWriter outputFile = new StreamWriter(saveFileDialog1.FileName, false)) {
                outputFile.WriteLine(CreateReport());
                outputFile.Close();
                outputFile.Dispose();
            }
        }

        /// <summary>
        /// Returns without writing when the dialog is cancelled, and overwrites the chosen file
        /// otherwise.
        /// </summary>
        public static void CreateTextFile(string txt_filename, string txt_filter, string txt_content) {
            SaveFileDialog saveFileDialog1 = new SaveFileDialog {
                FileName      = txt_filename,
                Filter        = txt_filter
            };

            // si el usuario selecciona presionando Aceptar o Guardar se ejecutará el siguiente código
            if (saveFileDialog1.ShowDialog() != DialogResult.OK) return;
            
            using (StreamWriter outputFile = new StreamWriter(saveFileDialog1.FileName, false)) {
                outputFile.WriteLine(txt_content);
                outputFile.Close();
            }
        }

        /// <summary>
        /// Returns null on cancel. Otherwise the caller owns the returned writer and must close it.
        /// FileMode.Create truncates an existing file.
        /// </summary>
        public static StreamWriter CreateTextFile(string txt_filename, string txt_filter) {
            SaveFileDialog saveFileDialog1 = new SaveFileDialog {
                FileName      = txt_filename,
                Filter        = txt_filter
            };

            // si el usuario selecciona presionando Aceptar o Guardar se ejecutará el siguiente código
            if (saveFileDialog1.ShowDialog() != DialogResult.OK) return null;
            
            // Creamos un File, abrimos un FileStream y lo aceptamos como parámetro en el StreamWriter
            FileInfo fileInfo = new FileInfo(saveFileDialog1.FileName);
            // FileShare.ReadWrite lets other readers open the file while this writer still holds
            // it.
            FileStream fileStream = fileInfo.Open(FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);

            return new StreamWriter(fileStream);
        }

        /// <summary>
        /// Closes a writer made by CreateTextFile and removes its file, for a run that failed
        /// before writing it. The writer is left null, so the caller's finally reports the failure.
        /// </summary>
        public static void DeleteTextFile(ref StreamWriter sw) {
            // Assumes a writer over a FileStream, as CreateTextFile returns. The path is read
            // first, and Close releases the handle so that File.Delete can remove the file.
            string path = ((FileStream)sw.BaseStream).Name;
            sw.Close();
            File.Delete(path);
            sw = null;
        }
    }
}
