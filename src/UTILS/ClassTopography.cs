using System;
using System.Data;
using System.Globalization;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using DelaunatorSharp;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;

namespace Caldaria.Toolcaz.UTILS
{
    public class ClassTopography
    {
        public ClassTopography()
        {
        }

        //--------DIBUJAR PLINEA CON ALTURA Z------------------------

        [CommandMethod("TCAZ_ADD_Z_POLYLINE")]
        public void Add_Z_To_Polyline()
        {
            //*****************Validar Licencia*****************************
            ClassLicenseToolcaz.ToolcazIsLogin();
            if (!ClassLicenseToolcaz.ToolcazAccountIsFree()) return;
            //--------------------------------------------------------

            //Variables del AutoCAD
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.DatabaseServices.Database acCurDb = acDoc.Database;

            // This is the AutoCAD colour index applied to every polyline that receives the new
            // elevation.
            int ColorIndex = 130;

            try
            {

                //console cota
                PromptStringOptions pStrOpts = new PromptStringOptions("" + "\n" + "indicar cota: ");
                pStrOpts.AllowSpaces = false;
                PromptResult pStrRes = acDoc.Editor.GetString(pStrOpts); //AutoCAD commandline

                // Input that is not a number throws here, the catch block shows its message, and
                // no polyline is changed.
                double Cota = Convert.ToDouble(pStrRes.StringResult);

                TypedValue[] acTypValAr = new TypedValue[1];
                // The filter allows only LWPOLYLINE entities to be selected, which is why every
                // selected object can be treated as a Polyline below.
                acTypValAr.SetValue(new TypedValue((int)DxfCode.Start, "LWPOLYLINE"), 0);

                //filtrar solo plineas
                SelectionFilter selFilter = new SelectionFilter(acTypValAr);

                PromptSelectionResult prSelRes = acDoc.Editor.GetSelection(selFilter);

                if (prSelRes.Status == PromptStatus.OK)
                {
                    SelectionSet acSSet = prSelRes.Value;

                    // Elevation and colour are set inside one transaction, so the changes to all
                    // selected polylines are committed together.
                    using (acDoc.LockDocument())
                    {
                        //iniciar transacción
                        using (Autodesk.AutoCAD.DatabaseServices.Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                        {
                            //recorrer objetos de la selección
                            foreach (var acSSObj in acSSet)
                            {

                                if (acSSObj != null)
                                {

                                    //abrir entity seleccionada
                                    Entity acEnt = acTrans.GetObject(acSSObj.ObjectId, OpenMode.ForWrite) as Entity;

                                    //convertir ese entity a polyline
                                    Polyline pol = acEnt as Polyline;

                                    //asignar valor al elevation
                                    pol.Elevation = Cota;

                                    //cambiar color a la polyline
                                    pol.ColorIndex = ColorIndex;

                                }
                            }

                            //Guardar cambios al transaction
                            acTrans.Commit();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }

        }
        //----------------CREAR INTERPOLACIÓN------------------------
        [CommandMethod("TCAZ_DELAUNAY_INTERPOLATE")]
        public void DELAUNAY_INTERPOLATE()
        {
            //*****************Validar Licencia*****************************
            ClassLicenseToolcaz.ToolcazIsLogin();
            if (!ClassLicenseToolcaz.ToolcazAccountIsFree()) return;
            //--------------------------------------------------------
            string nameFile = "Archivo Excel con topografía";
            string statusTitle = "Cargando archivo de Excel:";

            string pathFileXLS = ClassUtility.Utilities.GetPathFile(nameFile);
            //verificamos si existe el archivo
            if (pathFileXLS == null) return;

            //copiamos el archivo
            string pathFileXLSCopy = ClassUtility.Utilities.CreateCopyFile(pathFileXLS);
            //verificamos si se copió el archivo
            if (pathFileXLSCopy == null) return;

            //*****conexion del oledb en modo de lectura******
            var xls = new ClassOLEDB(pathFileXLSCopy, ClassOLEDB.ModeFile.fileRead);

            //Variables para el AutoCAD
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = acDoc.Editor;

            ProgressMeter meter = new ProgressMeter();
            meter.Start(statusTitle);

            // The filter is installed for the duration of the command and always removed in
            // finally. This pairing must be kept if the structure changes.
            ClassUtility.MyMessageFilter filter = new ClassUtility.MyMessageFilter();
            System.Windows.Forms.Application.AddMessageFilter(filter);

            DataRowCollection RowsAllTOPO = null;
            DataRowCollection RowsAllPoints = null;
            System.IO.StreamWriter outputFile = null;

            try
            {
                //*******verificamos si hubo error al conectar al archivo Excel*******
                if (xls.IsError)
                    throw new System.Exception("1");

                //columns validators*************
                Dictionary<string, bool> lsColsValidTool = new Dictionary<string, bool>();

                int millis = 5; //delay for progress bar

                //********** CARGA DE DATOS ********************
                //*******progress********
                meter.Stop(); //the loading meter gives way to the validation meter
                meter.Dispose();
                meter = new ProgressMeter();
                // The meter limit matches the number of MeterProgress calls. The limit is 3 here,
                // while the other commands load one sheet and use 2.
                meter.SetLimit(3);
                meter.Start("Validando Excel:");
                //*******************

                //*********CARGA DE DATOS TOPOGRAFÍA*******
                string SheetName = "TOPOGRAPHY";
                bool validateSheet = xls.ValidateExistSheet(SheetName);


                if (validateSheet)
                {
                    //columnas a validar
                    lsColsValidTool = new Dictionary<string, bool>()
                    {
                        {"ID", false},
                        {"X_COORD", false},
                        {"Y_COORD", false},
                        {"ELEVATION", false},
                        {"ALL_COLUMNS", true }
                    };

                    //verificar la estructura de las columnas del sheet TOPOGRAPHY
                    lsColsValidTool = xls.ValidateColumns(SheetName, lsColsValidTool);

                    //pasa la prueba de estructura???
                    lsColsValidTool.TryGetValue("ALL_COLUMNS", out bool allColumnsFound);
                    
                    if (allColumnsFound)
                    {
                        //find the variable inside dictionary
                        lsColsValidTool.TryGetValue("ALL_COLUMNS", out allColumnsFound);

                        if (allColumnsFound) //si hay estructura correcta, pasar
                        {

                            //sql query
                            string sqlQuery = @"SELECT
                                        TOPO.ID, 
                                        TOPO.X_COORD, 
                                        TOPO.Y_COORD,
                                        TOPO.ELEVATION 
                                     FROM [" + SheetName + @"$] TOPO
                                        WHERE TOPO.ID IS NOT NULL OR TOPO.ID <> '';";


                            //Ejecutamos la Consulta para guardar en dataset
                            xls.CreateDataSet(sqlQuery);
                            //Guardar la tabla del dataset en un DataTable temporal
                            RowsAllTOPO = xls.MyDataSet.Tables[0].Rows;

                            //validar tipo de datos dependiendo del nombre de la columna
                            Dictionary<string, string> colsValid = new Dictionary<string, string>()
                            {
                                {"ID","string" },
                                {"X_COORD","double" },
                                {"Y_COORD","double" },
                                {"ELEVATION","double" },
                            };

                            //valida el tipo de datos por columnas
                            xls.ValidateDataSet(SheetName, RowsAllTOPO, colsValid);
                        }

                    }
                }

                //********FIN CARGA DE DATOS TOPOGRAFÍA ********
                //*****progress********
                meter.MeterProgress();
                // DoEvents lets the progress meter repaint while the work runs on the UI thread.
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(millis);
                //*******
                meter.Stop();

                //*********CARGA DE DATOS PUNTOS A INTERPOLAR**********
                SheetName = "INTERPOLATE";
                validateSheet = xls.ValidateExistSheet(SheetName);
                if (validateSheet)
                {

                    //columnas a validar
                    lsColsValidTool = new Dictionary<string, bool>()
                    {
                        {"ID", false},
                        {"X_COORD", false},
                        {"Y_COORD", false},
                        {"ALL_COLUMNS", true },
                    };

                    //verificar la estructura de las columnas del sheet INTERPOLATE
                    lsColsValidTool = xls.ValidateColumns(SheetName, lsColsValidTool);

                    //pasa la prueba de estructura???
                    lsColsValidTool.TryGetValue("ALL_COLUMNS", out bool allColumnsFound);
                    
                    if (allColumnsFound)
                    {
                        //find the variable inside dictionary
                        lsColsValidTool.TryGetValue("ALL_COLUMNS", out allColumnsFound);

                        if (allColumnsFound) //si hay estructura correcta, pasar
                        {

                            //sql query
                            string sqlQuery = @"SELECT
                                        INTERPOL.ID, 
                                        INTERPOL.X_COORD, 
                                        INTERPOL.Y_COORD 
                                     FROM [" + SheetName + @"$] INTERPOL
                                        WHERE INTERPOL.ID IS NOT NULL OR INTERPOL.ID <> '';";


                            //Ejecutamos la Consulta para guardar en dataset
                            xls.CreateDataSet(sqlQuery);
                            //Guardar la tabla del dataset en un DataTable temporal
                            RowsAllPoints = xls.MyDataSet.Tables[0].Rows;

                            //validar tipo de datos dependiendo del nombre de la columna
                            Dictionary<string, string> colsValid = new Dictionary<string, string>()
                            {
                                {"ID","string" },
                                {"X_COORD","double" },
                                {"Y_COORD","double" }
                            };

                            //valida el tipo de datos por columnas
                            xls.ValidateDataSet(SheetName, RowsAllPoints, colsValid);
                        }

                    }
                }
                meter.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(millis);
                meter.Stop();
                //*******
                //verificar si pasó las pruebas de validación
                if (xls.IsError) throw new System.Exception("3");
                //*********FIN CARGA DE DATOS**********
                meter.Stop();

                int indexTOPO = 0;
                IPoint[] lpTOPO = new IPoint[RowsAllTOPO.Count];
                double[] lElevationTOPO = new double[RowsAllTOPO.Count];

                // lpTOPO and lElevationTOPO are filled in the same row order so that one index
                // refers to the same survey point in both.
                foreach (DataRow rowTOPO in RowsAllTOPO)
                {
                    lElevationTOPO[indexTOPO] = Convert.ToDouble(rowTOPO["ELEVATION"].ToString().Trim());
                    lpTOPO[indexTOPO] = new Point(Convert.ToDouble(rowTOPO["X_COORD"].ToString().Trim()), Convert.ToDouble(rowTOPO["Y_COORD"].ToString().Trim()));
                    indexTOPO++;
                }

                //SURFACE
                Delaunator MyDelaunator = new Delaunator(lpTOPO);

                //Creando un archivo y especificando un filtro
                outputFile = ClassOLEDB.CreateTextFile("INTERPOLATION.txt", "TXT File | *.txt");
                StringBuilder buildText = new StringBuilder();
                buildText.Append("ID;X_COORD;Y_COORD;ELEVATION" + "\n");

                //calcular elevación dependiendo del coordenadas de ID
                foreach (DataRow row in RowsAllPoints)
                {
                    double[] puntoCoord = new double[3];
                    puntoCoord[0] = Convert.ToDouble(row["X_COORD"].ToString());
                    puntoCoord[1] = Convert.ToDouble(row["Y_COORD"].ToString());
                    // -9999 is the marker for "no elevation", the same value that CalculateZ
                    // returns for points outside the surface.
                    puntoCoord[2] = -9999;

                    buildText.Append(row["ID"].ToString());
                    buildText.Append(";");
                    buildText.Append(puntoCoord[0]);
                    buildText.Append(";");
                    buildText.Append(puntoCoord[1]);
                    buildText.Append(";");
                    buildText.Append(CalculateZ(MyDelaunator, lpTOPO, lElevationTOPO, puntoCoord));
                    buildText.Append("\n");
                }

                outputFile.WriteLine(buildText);

            }
            catch (System.Exception ex)
            {
                // A failure after the output file was made leaves it empty: it is removed, and
                // finally then reports the failure instead of success.
                if (outputFile != null) ClassOLEDB.DeleteTextFile(ref outputFile);

                // Errors are routed by the exception message. "1" means the connection failed and
                // "3" means the data failed validation, and only "3" saves a report. Any other
                // exception, such as a conversion or triangulation error, shows its own text.
                switch (ex.Message)
                {
                    case "1": //Error al conectar al Excel
                        MessageBox.Show("Error al leer el archivo de Excel", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;

                    case "3": //Hubo error en los datos
                        xls.SaveReport(); //guardamos reporte al revisar datos					
                        MessageBox.Show("Error en la estructura del archivo de Excel, verifique el archivo reporte de la ruta: " + "\n" + xls.FilePathReport, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        ed.WriteMessage("\n" + "Archivo reporte: {0}", xls.FilePathReport);
                        break;

                    case "4":
                        MessageBox.Show("*****Cancelado por el usuario*****", "Advertencia", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        ed.WriteMessage("\n" + "*****Cancelado por el usuario*****");
                        break;

                    case "6":
                        MessageBox.Show("Archivo de Excel no generado", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;

                    default:
                        MessageBox.Show(ex.Message);
                        ed.WriteMessage("\n" + ex.Message);
                        break;
                }
            }
            finally //close all connections
            {

                //close the bar
                meter.Stop();
                meter.Dispose();

                //close connections
                xls.CloseConnection();
                ClassUtility.Utilities.DeleteCopyFile(pathFileXLSCopy);

                System.Windows.Forms.Application.RemoveMessageFilter(filter);

                //show messages
                if (outputFile != null)
                {
                    outputFile.Close();
                    MessageBox.Show("Proceso terminado", "Estado", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    ed.WriteMessage("\n" + "{0}", "Proceso terminado...");
                }
                else
                {
                    MessageBox.Show("TIN no se pudo exportar", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    ed.WriteMessage("\n" + "{0}", "TIN no se pudo exportar");
                }
            }
        }

        //---------ARCHIVO SQL ---------------- 
        [CommandMethod("TCAZ_DELAUNAY_MYSQL")]
        public void DELAUNAY_ConvertTOPO_MYSQL()
        {
            //*****************Validar Licencia*****************************
            ClassLicenseToolcaz.ToolcazIsLogin();
            if (!ClassLicenseToolcaz.ToolcazAccountIsFree()) return;
            //--------------------------------------------------------
            string nameFile = "Archivo Excel con topografía";
            string statusTitle = "Cargando archivo de Excel:";


            string pathFileXLS = ClassUtility.Utilities.GetPathFile(nameFile);
            //verificamos si existe el archivo
            if (pathFileXLS == null) return;

            //copiamos el archivo
            string pathFileXLSCopy = ClassUtility.Utilities.CreateCopyFile(pathFileXLS);
            //verificamos si se copió el archivo
            if (pathFileXLSCopy == null) return;

            //*****conexion del oledb en modo de lectura******
            var xls = new ClassOLEDB(pathFileXLSCopy, ClassOLEDB.ModeFile.fileRead);

            //Variables para el AutoCAD
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = acDoc.Editor;

            ProgressMeter meter = new ProgressMeter();
            meter.Start(statusTitle);

            ClassUtility.MyMessageFilter filter = new ClassUtility.MyMessageFilter();
            System.Windows.Forms.Application.AddMessageFilter(filter);

            DataRowCollection RowsAllTOPO = null;
            System.IO.StreamWriter outputFile = null;

            try
            {
                //verificamos si hubo error al conectar al archivo Excel
                if (xls.IsError)
                    throw new System.Exception("1");

                //columns validators*************
                Dictionary<string, bool> lsColsValidTool = new Dictionary<string, bool>();

                int millis = 5; //delay for progress bar

                //********** CARGA DE DATOS ********************
                //*****progress********
                meter.Stop(); //the loading meter gives way to the validation meter
                meter.Dispose();
                meter = new ProgressMeter();
                meter.SetLimit(2);
                meter.Start("Validando Excel:");
                //*******

                //***** CARGA DE DATOS TOPOGRAFÍA ***********+
                string SheetName = "TOPOGRAPHY";
                bool validateSheet = xls.ValidateExistSheet(SheetName);


                if (validateSheet)
                {
                    //columnas a validar
                    lsColsValidTool = new Dictionary<string, bool>()
                    {
                        {"ID", false},
                        {"X_COORD", false},
                        {"Y_COORD", false},
                        {"ELEVATION", false},
                        {"ALL_COLUMNS", true }
                    };

                    //verificar la estructura de las columnas del sheet TOPOGRAPHY
                    lsColsValidTool = xls.ValidateColumns(SheetName, lsColsValidTool);

                    //pasa la prueba de estructura???
                    lsColsValidTool.TryGetValue("ALL_COLUMNS", out bool allColumnsFound);
                    
                    if (allColumnsFound)
                    {
                        //find the variable inside dictionary
                        lsColsValidTool.TryGetValue("ALL_COLUMNS", out allColumnsFound);

                        if (allColumnsFound) //si hay estructura correcta, pasar
                        {

                            //sql query
                            string sqlQuery = @"SELECT
                                        TOPO.ID, 
                                        TOPO.X_COORD, 
                                        TOPO.Y_COORD,
                                        TOPO.ELEVATION 
                                     FROM [" + SheetName + @"$] TOPO
                                        WHERE TOPO.ID IS NOT NULL OR TOPO.ID <> '';";


                            //Ejecutamos la Consulta para guardar en dataset
                            xls.CreateDataSet(sqlQuery);
                            //Guardar la tabla del dataset en un DataTable temporal
                            RowsAllTOPO = xls.MyDataSet.Tables[0].Rows;

                            //validar tipo de datos dependiendo del nombre de la columna
                            Dictionary<string, string> colsValid = new Dictionary<string, string>()
                            {
                                {"ID","string" },
                                {"X_COORD","double" },
                                {"Y_COORD","double" },
                                {"ELEVATION","double" },
                            };

                            //valida el tipo de datos por columnas
                            xls.ValidateDataSet(SheetName, RowsAllTOPO, colsValid);
                        }

                    }
                }

                //********FIN CARGA DE DATOS TOPOGRAFÍA ********
				//*****progress********
                meter.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(millis);
                meter.Stop();
                //*******

                //continuar si hay puntos con elevación
                if (xls.IsError) throw new System.Exception("3");
                //*********FIN CARGA DE DATOS**********
                meter.Stop();

                int indexTOPO = 0;
                IPoint[] lpTOPO = new IPoint[RowsAllTOPO.Count];
                double[] lElevationTOPO = new double[RowsAllTOPO.Count];

                foreach (DataRow rowTOPO in RowsAllTOPO)
                {
                    lElevationTOPO[indexTOPO] = Convert.ToDouble(rowTOPO["ELEVATION"].ToString().Trim());
                    lpTOPO[indexTOPO] = new Point(Convert.ToDouble(rowTOPO["X_COORD"].ToString().Trim()), Convert.ToDouble(rowTOPO["Y_COORD"].ToString().Trim()));
                    indexTOPO++;
                }

                //SURFACE
                var TINs = new Delaunator(lpTOPO);

                //Creando un archivo y especificando un filtro
                outputFile = ClassOLEDB.CreateTextFile("TIN_SQL.sql", "SQL File | *.sql");
                StringBuilder buildText = new StringBuilder();
                // Triangles is a flat array of three vertex indices per triangle, so the loop
                // steps by 3.
                for (int i = 0; i < TINs.Triangles.Length; i += 3)
                {
                    int Ia = TINs.Triangles[i];
                    int Ib = TINs.Triangles[i + 1];
                    int Ic = TINs.Triangles[i + 2];

                    //lineas de codigo para .SQL
                    buildText.Append("INSERT INTO `topo_tin` (`TRIANGLE`,`ZA`,`ZB`,`ZC`) VALUES");
                    // The WKT ring repeats the first vertex at the end because a polygon ring must
                    // be closed. The 0 passed after the text is the SRID.
                    buildText.Append("(GeomFromText('POLYGON((");
                    //punto a
                    buildText.Append(lpTOPO[Ia].X.ToString(CultureInfo.InvariantCulture));
                    buildText.Append(" ");
                    buildText.Append(lpTOPO[Ia].Y.ToString(CultureInfo.InvariantCulture));
                    //coma para iniciar punto b
                    buildText.Append(",");
                    buildText.Append(lpTOPO[Ib].X.ToString(CultureInfo.InvariantCulture));
                    buildText.Append(" ");
                    buildText.Append(lpTOPO[Ib].Y.ToString(CultureInfo.InvariantCulture));
                    //coma para iniciar punto c
                    buildText.Append(",");
                    buildText.Append(lpTOPO[Ic].X.ToString(CultureInfo.InvariantCulture));
                    buildText.Append(" ");
                    buildText.Append(lpTOPO[Ic].Y.ToString(CultureInfo.InvariantCulture));
                    //coma para cerrar en el punto a
                    buildText.Append(",");
                    buildText.Append(lpTOPO[Ia].X.ToString(CultureInfo.InvariantCulture));
                    buildText.Append(" ");
                    buildText.Append(lpTOPO[Ia].Y.ToString(CultureInfo.InvariantCulture));
                    //cerrar cordenadas
                    buildText.Append("))', 0),");
                    buildText.Append(lElevationTOPO[Ia].ToString(CultureInfo.InvariantCulture));
                    buildText.Append(",");
                    buildText.Append(lElevationTOPO[Ib].ToString(CultureInfo.InvariantCulture));
                    buildText.Append(",");
                    buildText.Append(lElevationTOPO[Ic].ToString(CultureInfo.InvariantCulture));
                    buildText.Append(");\n");
                }

                outputFile.WriteLine(buildText);

            }
            catch (System.Exception ex)
            {
                switch (ex.Message)
                {
                    case "1": //Error al conectar al Excel
                        MessageBox.Show("Error al leer el archivo de Excel", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;

                    case "3": //Hubo error en los datos
                        xls.SaveReport(); //guardamos reporte al revisar datos					
                        MessageBox.Show("Error en la estructura del archivo de Excel, verifique el archivo reporte de la ruta: " + "\n" + xls.FilePathReport, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        ed.WriteMessage("\n" + "Archivo reporte: {0}", xls.FilePathReport);
                        break;

                    case "4":
                        MessageBox.Show("*****Cancelado por el usuario*****", "Advertencia", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        ed.WriteMessage("\n" + "*****Cancelado por el usuario*****");
                        break;

                    case "6":
                        MessageBox.Show("Archivo de Excel no generado", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;

                    default:
                        MessageBox.Show(ex.Message);
                        ed.WriteMessage("\n" + ex.Message);
                        break;
                }
            }
            finally //close all connections
            {

                //close the bar
                meter.Stop();
                meter.Dispose();

                //close connections
                xls.CloseConnection();
                ClassUtility.Utilities.DeleteCopyFile(pathFileXLSCopy);

                System.Windows.Forms.Application.RemoveMessageFilter(filter);

                //show messages
                if (outputFile != null)
                {
                    outputFile.Close();
                    MessageBox.Show("Proceso terminado", "Estado", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    ed.WriteMessage("\n" + "{0}", "Proceso terminado...");
                }
                else
                {
                    MessageBox.Show("TIN no se pudo exportar", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    ed.WriteMessage("\n" + "{0}", "TIN no se pudo exportar");
                }
            }
        }

        //------------FORMATO JSON ------

        [CommandMethod("TCAZ_DELAUNAY_JSON")]
        public void DELAUNAY_ConvertTOPO_JSON()
        {
            //*****************Validar Licencia*****************************
            ClassLicenseToolcaz.ToolcazIsLogin();
            if (!ClassLicenseToolcaz.ToolcazAccountIsFree()) return;
            //--------------------------------------------------------
            string nameFile = "Archivo Excel con topografía";
            string statusTitle = "Cargando archivo de Excel:";


            string pathFileXLS = ClassUtility.Utilities.GetPathFile(nameFile);
            //verificamos si existe el archivo
            if (pathFileXLS == null) return;

            //copiamos el archivo
            string pathFileXLSCopy = ClassUtility.Utilities.CreateCopyFile(pathFileXLS);
            //verificamos si se copió el archivo
            if (pathFileXLSCopy == null) return;

            //*****conexion del oledb en modo de lectura******
            var xls = new ClassOLEDB(pathFileXLSCopy, ClassOLEDB.ModeFile.fileRead);

            //Variables para el AutoCAD
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = acDoc.Editor;

            ProgressMeter meter = new ProgressMeter();
            meter.Start(statusTitle);

            ClassUtility.MyMessageFilter filter = new ClassUtility.MyMessageFilter();
            System.Windows.Forms.Application.AddMessageFilter(filter);

            DataRowCollection RowsAllTOPO = null;
            System.IO.StreamWriter outputFile = null;

            try
            {
                //verificamos si hubo error al conectar al archivo Excel
                if (xls.IsError)
                    throw new System.Exception("1");

                //columns validators*************
                Dictionary<string, bool> lsColsValidTool = new Dictionary<string, bool>();

                int millis = 5; //delay for progress bar

                //********** CARGA DE DATOS ********************
                meter.Stop(); //the loading meter gives way to the validation meter
                meter.Dispose();
                meter = new ProgressMeter();
                meter.SetLimit(2);
                meter.Start("Validando Excel:");
                //*******

                //********* CARGA DE DATOS TOPOGRAFÍA*******
                string SheetName = "TOPOGRAPHY";
                bool validateSheet = xls.ValidateExistSheet(SheetName);


                if (validateSheet)
                {
                    //columnas a validar
                    lsColsValidTool = new Dictionary<string, bool>()
                    {
                        {"ID", false},
                        {"X_COORD", false},
                        {"Y_COORD", false},
                        {"ELEVATION", false},
                        {"ALL_COLUMNS", true }
                    };

                    //verificar la estructura de las columnas del sheet TOPOGRAPHY
                    lsColsValidTool = xls.ValidateColumns(SheetName, lsColsValidTool);

                    //pasa la prueba de estructura???
                    lsColsValidTool.TryGetValue("ALL_COLUMNS", out bool allColumnsFound);
                    
                    if (allColumnsFound)
                    {
                        //find the variable inside dictionary
                        lsColsValidTool.TryGetValue("ALL_COLUMNS", out allColumnsFound);

                        if (allColumnsFound) //si hay estructura correcta, pasar
                        {

                            //sql query
                            string sqlQuery = @"SELECT
                                        TOPO.ID, 
                                        TOPO.X_COORD, 
                                        TOPO.Y_COORD,
                                        TOPO.ELEVATION 
                                     FROM [" + SheetName + @"$] TOPO
                                        WHERE TOPO.ID IS NOT NULL OR TOPO.ID <> '';";


                            //Ejecutamos la Consulta para guardar en dataset
                            xls.CreateDataSet(sqlQuery);
                            //Guardar la tabla del dataset en un DataTable temporal
                            RowsAllTOPO = xls.MyDataSet.Tables[0].Rows;

                            //validar tipo de datos dependiendo del nombre de la columna
                            Dictionary<string, string> colsValid = new Dictionary<string, string>()
                            {
                                {"ID","string" },
                                {"X_COORD","double" },
                                {"Y_COORD","double" },
                                {"ELEVATION","double" },
                            };

                            //valida el tipo de datos por columnas
                            xls.ValidateDataSet(SheetName, RowsAllTOPO, colsValid);
                        }

                    }
                }

                //********FIN CARGA DE DATOS TOPOGRAFÍA ********
				//*****progress********
                meter.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(millis);
                meter.Stop();
                //*******

                //continuar si hay puntos con elevación
                if (xls.IsError) throw new System.Exception("3");
                //*********FIN CARGA DE DATOS**********
                meter.Stop();

                int indexTOPO = 0;
                IPoint[] lpTOPO = new IPoint[RowsAllTOPO.Count];
                double[] lElevationTOPO = new double[RowsAllTOPO.Count];

                foreach (DataRow rowTOPO in RowsAllTOPO)
                {
                    lElevationTOPO[indexTOPO] = Convert.ToDouble(rowTOPO["ELEVATION"].ToString().Trim());
                    lpTOPO[indexTOPO] = new Point(Convert.ToDouble(rowTOPO["X_COORD"].ToString().Trim()), Convert.ToDouble(rowTOPO["Y_COORD"].ToString().Trim()));
                    indexTOPO++;
                }

                //SURFACE
                var TINs = new Delaunator(lpTOPO);

                //Creando un archivo y especificando un filtro
                outputFile = ClassOLEDB.CreateTextFile("TIN_JSON.json", "JSON File | *.json");
                StringBuilder buildText = new StringBuilder();
                //inicio cadena json
                buildText.Append("[");
                for (int i = 0; i < TINs.Triangles.Length; i += 3)
                {
                    int Ia = TINs.Triangles[i];
                    int Ib = TINs.Triangles[i + 1];
                    int Ic = TINs.Triangles[i + 2];

                    //lineas de codigo JSON
                    buildText.Append("{");
                    buildText.Append("\"a\":"); //punto a
                    buildText.Append("{\"x\":" + lpTOPO[Ia].X.ToString(CultureInfo.InvariantCulture) + ",\"y\":" + lpTOPO[Ia].Y.ToString(CultureInfo.InvariantCulture) + ",\"z\":" + lElevationTOPO[Ia].ToString(CultureInfo.InvariantCulture) + "}");
                    //coma de inicio
                    buildText.Append(",");
                    buildText.Append("\"b\":"); //punto b
                    buildText.Append("{\"x\":" + lpTOPO[Ib].X.ToString(CultureInfo.InvariantCulture) + ",\"y\":" + lpTOPO[Ib].Y.ToString(CultureInfo.InvariantCulture) + ",\"z\":" + lElevationTOPO[Ib].ToString(CultureInfo.InvariantCulture) + "}");
                    //coma de inicio
                    buildText.Append(",");
                    buildText.Append("\"c\":"); //punto c
                    buildText.Append("{\"x\":" + lpTOPO[Ic].X.ToString(CultureInfo.InvariantCulture) + ",\"y\":" + lpTOPO[Ic].Y.ToString(CultureInfo.InvariantCulture) + ",\"z\":" + lElevationTOPO[Ic].ToString(CultureInfo.InvariantCulture) + "}");
                    //cerrar json
                    buildText.Append("}");

                    //verificamos si esta cerca del final
                    if (i + 2 < TINs.Triangles.Length - 1)
                        buildText.Append(",");
                }
                //fin cadena json
                buildText.Append("]");

                outputFile.WriteLine(buildText);

            }
            catch (System.Exception ex)
            {
                switch (ex.Message)
                {
                    case "1": //Error al conectar al Excel
                        MessageBox.Show("Error al leer el archivo de Excel", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;

                    case "3": //Hubo error en los datos
                        xls.SaveReport(); //guardamos reporte al revisar datos					
                        MessageBox.Show("Error en la estructura del archivo de Excel, verifique el archivo reporte de la ruta: " + "\n" + xls.FilePathReport, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        ed.WriteMessage("\n" + "Archivo reporte: {0}", xls.FilePathReport);
                        break;

                    case "4":
                        MessageBox.Show("*****Cancelado por el usuario*****", "Advertencia", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        ed.WriteMessage("\n" + "*****Cancelado por el usuario*****");
                        break;

                    case "6":
                        MessageBox.Show("Archivo de Excel no generado", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;

                    default:
                        MessageBox.Show(ex.Message);
                        ed.WriteMessage("\n" + ex.Message);
                        break;
                }
            }
            finally //close all connections
            {

                //close the bar
                meter.Stop();
                meter.Dispose();

                //close connections
                xls.CloseConnection();
                ClassUtility.Utilities.DeleteCopyFile(pathFileXLSCopy);

                System.Windows.Forms.Application.RemoveMessageFilter(filter);

                //show messages
                if (outputFile != null)
                {
                    outputFile.Close();
                    MessageBox.Show("Proceso terminado", "Estado", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    ed.WriteMessage("\n" + "{0}", "Proceso terminado...");
                }
                else
                {
                    MessageBox.Show("TIN no se pudo exportar", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    ed.WriteMessage("\n" + "{0}", "TIN no se pudo exportar");
                }
            }
        }


        //-------DIBUJAR TIN -------- 

        [CommandMethod("TCAZ_DELAUNAY_DRAW")]
        public void DELAUNAY_TOPO_Draw()
        {
            //*****************Validar Licencia*****************************
            ClassLicenseToolcaz.ToolcazIsLogin();
            if (!ClassLicenseToolcaz.ToolcazAccountIsFree()) return;
            //--------------------------------------------------------
            string nameFile = "Archivo Excel con topografía";
            string statusTitle = "Cargando archivo de Excel:";


            string pathFileExcel = ClassUtility.Utilities.GetPathFile(nameFile);
            //verificamos si existe el archivo
            if (pathFileExcel == null) return;

            //copiamos el archivo
            string pathFileExcelCopy = ClassUtility.Utilities.CreateCopyFile(pathFileExcel);
            //verificamos si se copió el archivo
            if (pathFileExcelCopy == null) return;

            //*****conexion del oledb en modo de lectura******
            var xls = new ClassOLEDB(pathFileExcelCopy, ClassOLEDB.ModeFile.fileRead);

            //Variables para el AutoCAD
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.DatabaseServices.Database acCurDb = acDoc.Database;
            Editor ed = acDoc.Editor;

            ProgressMeter meter = new ProgressMeter();
            meter.Start(statusTitle);

            ClassUtility.MyMessageFilter filter = new ClassUtility.MyMessageFilter();
            System.Windows.Forms.Application.AddMessageFilter(filter);

            DataRowCollection RowsAllTOPO = null;
            bool isDrawn = false;

            try
            {
                //verificamos si hubo error al conectar al archivo Excel
                if (xls.IsError)
                    throw new System.Exception("1");

                //columns validators*************
                Dictionary<string, bool> lsColsValidTool = new Dictionary<string, bool>();

                int millis = 5; //delay for progress bar

                //********** CARGA DE DATOS ********************
                meter.Stop(); //the loading meter gives way to the validation meter
                meter.Dispose();
                meter = new ProgressMeter();
                meter.SetLimit(2);
                meter.Start("Validando Excel:");
                //*******

                //***** CARGA DE DATOS TOPOGRAFÍA ***********+
                string SheetName = "TOPOGRAPHY";
                bool validateSheet = xls.ValidateExistSheet(SheetName);


                if (validateSheet)
                {
                    //columnas a validar
                    lsColsValidTool = new Dictionary<string, bool>()
                    {
                        {"ID", false},
                        {"X_COORD", false},
                        {"Y_COORD", false},
                        {"ELEVATION", false},
                        {"ALL_COLUMNS", true }
                    };

                    //verificar la estructura de las columnas del sheet TOPOGRAPHY
                    lsColsValidTool = xls.ValidateColumns(SheetName, lsColsValidTool);

                    //pasa la prueba de estructura???
                    lsColsValidTool.TryGetValue("ALL_COLUMNS", out bool allColumnsFound);
                    
                    if (allColumnsFound)
                    {
                        //find the variable inside dictionary
                        lsColsValidTool.TryGetValue("ALL_COLUMNS", out allColumnsFound);

                        if (allColumnsFound) //si hay estructura correcta, pasar
                        {

                            //sql query
                            string sqlQuery = @"SELECT
                                        TOPO.ID, 
                                        TOPO.X_COORD, 
                                        TOPO.Y_COORD,
                                        TOPO.ELEVATION 
                                     FROM [" + SheetName + @"$] TOPO
                                        WHERE TOPO.ID IS NOT NULL OR TOPO.ID <> '';";


                            //Ejecutamos la Consulta para guardar en dataset
                            xls.CreateDataSet(sqlQuery);
                            //Guardar la tabla del dataset en un DataTable temporal
                            RowsAllTOPO = xls.MyDataSet.Tables[0].Rows;

                            //validar tipo de datos dependiendo del nombre de la columna
                            Dictionary<string, string> colsValid = new Dictionary<string, string>()
                            {
                                {"ID","string" },
                                {"X_COORD","double" },
                                {"Y_COORD","double" },
                                {"ELEVATION","double" }
                            };

                            //valida el tipo de datos por columnas
                            xls.ValidateDataSet(SheetName, RowsAllTOPO, colsValid);
                        }

                    }
                }

                //********FIN CARGA DE DATOS TOPOGRAFÍA ********
                meter.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(millis);
                meter.Stop();

                //continuar si hay puntos con elevación
                if (xls.IsError) throw new System.Exception("3");
                //*********FIN CARGA DE DATOS**********
                meter.Stop();

                int indexTOPO = 0;
                IPoint[] lpTOPO = new IPoint[RowsAllTOPO.Count];
                double[] lElevationTOPO = new double[RowsAllTOPO.Count];

                foreach (DataRow rowTOPO in RowsAllTOPO)
                {
                    lElevationTOPO[indexTOPO] = Convert.ToDouble(rowTOPO["ELEVATION"].ToString().Trim());
                    lpTOPO[indexTOPO] = new Point(Convert.ToDouble(rowTOPO["X_COORD"].ToString().Trim()), Convert.ToDouble(rowTOPO["Y_COORD"].ToString().Trim()));
                    indexTOPO++;
                }

                //SURFACE
                var TINs = new Delaunator(lpTOPO);

                //DIBUJAR EN EL AUTOCAD
                using (acDoc.LockDocument())
                {
                    meter = new ProgressMeter();
                    meter.SetLimit(TINs.Triangles.Length);
                    meter.Start("Dibujando triángulos");

                    //iniciar transacción
                    using (Autodesk.AutoCAD.DatabaseServices.Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                    {

                        // Open the Block table for read
                        BlockTable acBlkTbl;
                        acBlkTbl = acTrans.GetObject(acCurDb.BlockTableId,
                                                           OpenMode.ForRead) as BlockTable;

                        // Open the Block table record Model space for write
                        BlockTableRecord acBlkTblRec;
                        // Model space is opened for write because every triangle is appended to it
                        // inside this one transaction. Nothing is saved unless Commit is reached.
                        acBlkTblRec = acBlkTbl[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForWrite) as BlockTableRecord;

                        for (int i = 0; i < TINs.Triangles.Length; i += 3)
                        {
                            int Ia = TINs.Triangles[i];
                            int Ib = TINs.Triangles[i + 1];
                            int Ic = TINs.Triangles[i + 2];

                            Autodesk.AutoCAD.DatabaseServices.Polyline acPoly = new Autodesk.AutoCAD.DatabaseServices.Polyline();

                            //dibujar puntos por triangulo 2D
                            acPoly.AddVertexAt(0, new Point2d(lpTOPO[Ia].X, lpTOPO[Ia].Y), 0, 0, 0);
                            acPoly.AddVertexAt(1, new Point2d(lpTOPO[Ib].X, lpTOPO[Ib].Y), 0, 0, 0);
                            acPoly.AddVertexAt(2, new Point2d(lpTOPO[Ic].X, lpTOPO[Ic].Y), 0, 0, 0);
                            acPoly.AddVertexAt(3, new Point2d(lpTOPO[Ia].X, lpTOPO[Ia].Y), 0, 0, 0);
                            acPoly.SetDatabaseDefaults();

                            //add the object to the model space
                            acBlkTblRec.AppendEntity(acPoly);
                            acTrans.AddNewlyCreatedDBObject(acPoly, true);

                        }

                        acTrans.Commit();
                        isDrawn = true;
                    }
                }

            }
            catch (System.Exception ex)
            {
                switch (ex.Message)
                {
                    case "1": //Error al conectar al Excel
                        MessageBox.Show("Error al leer el archivo de Excel", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;

                    case "3": //Hubo error en los datos
                        xls.SaveReport(); //guardamos reporte al revisar datos					
                        MessageBox.Show("Error en la estructura del archivo de Excel, verifique el archivo reporte de la ruta: " + "\n" + xls.FilePathReport, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        ed.WriteMessage("\n" + "Archivo reporte: {0}", xls.FilePathReport);
                        break;

                    case "4":
                        MessageBox.Show("*****Cancelado por el usuario*****", "Advertencia", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        ed.WriteMessage("\n" + "*****Cancelado por el usuario*****");
                        break;

                    case "6":
                        MessageBox.Show("Archivo de Excel no generado", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;

                    default:
                        MessageBox.Show(ex.Message);
                        ed.WriteMessage("\n" + ex.Message);
                        break;
                }
            }
            finally //close all connections
            {

                //close the bar
                meter.Stop();
                meter.Dispose();
                //close connections
                xls.CloseConnection();
                ClassUtility.Utilities.DeleteCopyFile(pathFileExcelCopy);

                System.Windows.Forms.Application.RemoveMessageFilter(filter);

                //show messages, only when the triangles were drawn: a failure has shown its own
                if (isDrawn)
                {
                    MessageBox.Show("Proceso terminado", "Estado", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    ed.WriteMessage("\n" + "{0}", "Proceso terminado...");
                }
            }
        }


        /// <summary>
        /// Builds the triangulation from the TOPOGRAPHY rows. It returns the points and elevations
        /// as parallel arrays, so the indices in Delaunator.Triangles address both arrays.
        /// </summary>
        public (Delaunator, IPoint[], double[]) CreateDelaunator(DataRowCollection rowsTopo)
        {

            int indexTOPO = 0;
            IPoint[] lpTOPO = new IPoint[rowsTopo.Count];
            double[] lElevationTOPO = new double[rowsTopo.Count];

            foreach (DataRow rowTOPO in rowsTopo)
            {
                lElevationTOPO[indexTOPO] = Convert.ToDouble(rowTOPO["ELEVATION"].ToString().Trim());
                lpTOPO[indexTOPO] = new Point(Convert.ToDouble(rowTOPO["X_COORD"].ToString().Trim()), Convert.ToDouble(rowTOPO["Y_COORD"].ToString().Trim()));
                indexTOPO++;
            }

            //SURFACE
            var MyDelaunator = new Delaunator(lpTOPO);

            return (MyDelaunator, lpTOPO, lElevationTOPO);
        }

        /// <summary>
        /// Returns the elevation of the surface at the XY point in ptoInterpolate[0..1], or -9999
        /// when no triangle contains it. The elevation comes from the plane through the three
        /// vertices of the containing triangle. ptoInterpolate[2] is not read. lpuntos and
        /// lElevation must be parallel arrays indexed the same way as mdtDelaunator.Triangles.
        /// </summary>
        public double CalculateZ(Delaunator mdtDelaunator, IPoint[] lpuntos, double[] lElevation, double[] ptoInterpolate)
        {
            double[] newPuntoCoord = new double[3];
            newPuntoCoord[0] = ptoInterpolate[0];
            newPuntoCoord[1] = ptoInterpolate[1];
            newPuntoCoord[2] = -9999;

            //perform to find the triangle of the point sended to calculate Z
            int indexExistPto = FindTriangleOfPoint2D(mdtDelaunator, lpuntos, ptoInterpolate);

            // FindTriangleOfPoint2D returns -9999 when nothing contains the point, so any
            // negative result is rejected here before it is used as an index.
            if (indexExistPto > mdtDelaunator.Triangles.Length || indexExistPto < 0) return -9999;

            //variables de los puntos
            int IaTOPO = mdtDelaunator.Triangles[indexExistPto * 3 - 3];
            int IbTOPO = mdtDelaunator.Triangles[indexExistPto * 3 - 2];
            int IcTOPO = mdtDelaunator.Triangles[indexExistPto * 3 - 1];
            //variables para los vertices del triangulo

            double[] p0 = { lpuntos[IaTOPO].X, lpuntos[IaTOPO].Y, lElevation[IaTOPO] };
            double[] p1 = { lpuntos[IbTOPO].X, lpuntos[IbTOPO].Y, lElevation[IbTOPO] };
            double[] p2 = { lpuntos[IcTOPO].X, lpuntos[IcTOPO].Y, lElevation[IcTOPO] };


            //Se determina la normal de la superficie triangular (producto vectorial). =  N = 𝒂 × 𝒃  
            double[] s1 = new double[3];  //s1 = 𝑃1 - 𝑃0
            for (int i = 0; i < s1.Length; ++i) s1[i] = p1[i] - p0[i];
            double[] s2 = new double[3];  //s2 = 𝑃2 - 𝑃0
            for (int i = 0; i < s1.Length; ++i) s2[i] = p2[i] - p0[i];
            double[] normal = new double[3];

            // Producto Vectorial
            normal[0] = s1[1] * s2[2] - s2[1] * s1[2];
            normal[1] = -(s1[0] * s2[2] - s2[0] * s1[2]);
            normal[2] = s1[0] * s2[1] - s2[0] * s1[1];


            // Con el punto Q en el plano, los vectores 𝑷𝟎- 𝑸  y N, son perpendiculares
            double[] p0q = new double[3];
            //calculo de 𝑷𝟎- 𝑸
            p0q[0] = newPuntoCoord[0] - p0[0];
            p0q[1] = newPuntoCoord[1] - p0[1];

            // Con esto se obtiene Z, "Ecuación del plano" ax + by + cz + d = 0
            double termX = p0q[0] * normal[0];
            double termY = p0q[1] * normal[1];
            double elevation = (-termX - termY + normal[2] * p0[2]) / normal[2];
            newPuntoCoord[2] = elevation;

            return elevation;
        }

        /// <summary>
        /// Scans the triangles in order and returns the 1-based number of the first one containing
        /// the XY point, or -9999 if none does. The cost is linear in the number of triangles for
        /// every point queried.
        /// </summary>
        public int FindTriangleOfPoint2D(Delaunator mdtDelaunator, IPoint[] lpuntos, double[] ptoInterpolate)
        {
            int indexTriangle = 0;

            for (int i = 0; i < mdtDelaunator.Triangles.Length; i += 3)
            {
                // The counter is incremented before the test, which makes the first triangle 1
                // rather than 0. CalculateZ depends on this offset.
                indexTriangle += 1;
                int IaTOPO = mdtDelaunator.Triangles[i];
                int IbTOPO = mdtDelaunator.Triangles[i + 1];
                int IcTOPO = mdtDelaunator.Triangles[i + 2];

                double[] A = new double[2] { lpuntos[IaTOPO].X, lpuntos[IaTOPO].Y };
                double[] B = new double[2] { lpuntos[IbTOPO].X, lpuntos[IbTOPO].Y };
                double[] C = new double[2] { lpuntos[IcTOPO].X, lpuntos[IcTOPO].Y };

                double[] P = new double[2] { ptoInterpolate[0], ptoInterpolate[1] };


                //which side of each edge P lies on (a cross product per edge)
                var sideA = (P[0] - A[0]) * (A[1] - B[1]) + (P[1] - A[1]) * (B[0] - A[0]);
                var sideB = (P[0] - B[0]) * (B[1] - C[1]) + (P[1] - B[1]) * (C[0] - B[0]);
                var sideC = (P[0] - C[0]) * (C[1] - A[1]) + (P[1] - C[1]) * (A[0] - C[0]);

                // compute if they are all negative or all positive
                bool isPositiveA = (sideA > 0);
                bool isPositiveB = (sideB > 0);
                bool isPositiveC = (sideC > 0);

                // P counts as inside when all three edge tests agree, either all strictly positive
                // or all not positive. This accepts the point whichever winding the triangle has.
                // A point lying exactly on an edge gives zero, which falls into the "not positive"
                // group.
                if (isPositiveA == isPositiveB && isPositiveB == isPositiveC)
                {
                    return indexTriangle;
                }
            }

            return -9999;
        }

    }
}
