/*
 * Reads a copied sewer Excel workbook through OLE DB, turns its manholes and pipes into downstream
 * runs, and writes those runs to text files. The SEQ_BLOCKS sheet supplies manhole IDs, which
 * become the row and column indexes of a square matrix. The SEQ_POLYLINES sheet supplies pipes,
 * and queries against that same sheet mark each one as a start pipe or a continuation. Each start
 * pipe is followed downstream through continuation pipes to give one run with its summed length,
 * and the runs are written twice: in full, then with each run's tail cut where it repeats a longer
 * run. Failures travel as exceptions whose message is a code, which the catch block turns into a
 * dialog, and the finally block closes the connection and deletes the copy.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using Caldaria.Toolcaz.UTILS;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Exception = System.Exception;
using static Caldaria.Toolcaz.UTILS.ClassUtility;


namespace Caldaria.Toolcaz.SEWER
{

    /// <summary>
    /// Clase para colocar las secuencias de perfiles de bloques y/o lineas de ALCANTARILLADO 
    /// </summary>
    public partial class ClassSewer
    {

        /// <summary>
        /// Genera los archivos de texto de las secuencias de perfiles de ALCANTARILLADO
        /// </summary>
        public void SewerSequenceProfileTXT()
        {
            // The account check runs before any file is chosen; a false result from
            // ToolcazAccountIsFree ends the command at once.
            ClassLicenseToolcaz.ToolcazIsLogin();
            if (!ClassLicenseToolcaz.ToolcazAccountIsFree()) return;
            string Ruta_Archivo_Excel = Utilities.GetPathFile("Archivo Excel secuencias de perfiles de ALCANTARILLADO");
            if (Ruta_Archivo_Excel == null) return;
            // The workbook is read from a copy, which the finally block deletes. A null path from
            // either the picker or the copy ends the command before the meter, filter or
            // connection state is used.
            string Archivo_Copiar_Excel = Utilities.CreateCopyFile(Ruta_Archivo_Excel);
            if (Archivo_Copiar_Excel == null) return;
            ClassOLEDB myOLEDB = new ClassOLEDB(Archivo_Copiar_Excel, ClassOLEDB.ModeFile.fileRead);

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            ProgressMeter pm = new ProgressMeter();
            pm.Start("Cargando archivo de Excel:");
            // Registering the filter lets user input reach filter.bCanceled while the loops run.
            // Each long loop checks that flag and throws code "4", and the finally block removes
            // the filter again.
            MyMessageFilter filter = new MyMessageFilter();
            System.Windows.Forms.Application.AddMessageFilter(filter);

            //Indices de los ramales
            Dictionary<string, int> manholeIndex = new Dictionary<string, int>();
            //Enlaces por Id
            Dictionary<string, Class_SLINK> linksById = new Dictionary<string, Class_SLINK>();
            //Columnas a validar
            Dictionary<string, bool> vcolumnas;

            // Both stay null when their sheet is missing or lacks a required column, and the
            // indexing steps below skip a null collection.
            DataRowCollection ramales = null;
            DataRowCollection enlaces = null;
            try
            {
                //Valida la estructura del archivo Excel 
                if (myOLEDB.IsError) throw new Exception("1");
                Dictionary<string, string> col;

                // After each progress step, DoEvents processes pending window messages and the
                // thread then sleeps this many milliseconds, so the meter repaints and a cancel
                // can be seen.
                int pauseMs = 5;

                Boolean IsAllCol = false;
                Boolean ExisteHoja = true;


                //Validar estructura Columnas
                pm.Stop(); pm.Dispose();
                // The loading meter is replaced by one with two steps, one for each sheet
                // validated.
                pm = new ProgressMeter();
                pm.SetLimit(2);
                pm.Start("Validando Excel:");

                String Hoja = "SEQ_BLOCKS";
                ExisteHoja = myOLEDB.ValidateExistSheet(Hoja);
                if (ExisteHoja)
                {
                    // ValidateColumns hands back the map with each listed column marked, and
                    // ALL_COLUMNS tells whether every one was found; only then is the sheet
                    // queried.
                    vcolumnas = new Dictionary<string, bool>
					{
						{ "ID", false },
						{ "ALL_COLUMNS",  true}
					};
                    vcolumnas = myOLEDB.ValidateColumns(Hoja, vcolumnas);
                    vcolumnas.TryGetValue("ALL_COLUMNS", out IsAllCol);
                    if (IsAllCol)
                    {
                        // DISTINCT together with the non-empty filter gives each manhole ID once,
                        // so the index map below can add every row without a duplicate key.
                        myOLEDB.CreateDataSet(
                                            @"SELECT DISTINCT
                                    BCK.ID 
                                 FROM [SEQ_BLOCKS$] BCK
                                    WHERE BCK.ID IS NOT NULL AND BCK.ID <> '';"
                                    );
                        ramales = myOLEDB.MyDataSet.Tables[0].Rows;
                        col = new Dictionary<string, string>
						{
							{ "ID", "string" }
						};
                        // Any problem found in the rows shows up through IsError, which is tested
                        // once both sheets have been handled.
                        myOLEDB.ValidateDataSet(Hoja, ramales, col);
                    }
                }
                pm.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(pauseMs);

                //-----------------
                Hoja = "SEQ_POLYLINES";
                ExisteHoja = myOLEDB.ValidateExistSheet(Hoja);
                // The polylines sheet is read only when nothing has been flagged yet, so a bad
                // blocks sheet skips it and goes straight to the code "3" check below.
                if (ExisteHoja && !myOLEDB.IsError)
                {
                    vcolumnas = new Dictionary<string, bool>
					{
						{ "ID", false },
						{ "ID_FROM", false },
						{ "ID_TO",  false},
                        { "INVERT_FROM", false },
						{ "INVERT_TO",  false},
                        { "LENGTH", false  },
						{ "ALL_COLUMNS",  true}
					};
                    vcolumnas = myOLEDB.ValidateColumns(Hoja, vcolumnas);
                    vcolumnas.TryGetValue("ALL_COLUMNS", out IsAllCol);
                    if (IsAllCol)
                    {
                        // DISTINCT drops only rows that are identical in all six columns. Two
                        // different rows that share an ID both reach linksById.Add, which throws,
                        // and the command ends in the default message.
                        myOLEDB.CreateDataSet(
                                                @"SELECT DISTINCT
                                    LINK.ID,
                                    LINK.ID_FROM AS ID_FROM,
                                    LINK.ID_TO AS ID_TO,
                                    LINK.INVERT_FROM AS INVERT_FROM,
                                    LINK.INVERT_TO AS INVERT_TO,
                                    LINK.LENGTH AS LENGTH 
                                 FROM [SEQ_POLYLINES$] LINK 
                                    WHERE LINK.ID IS NOT NULL AND LINK.ID <> '';"
                            );
                        enlaces = myOLEDB.MyDataSet.Tables[0].Rows;
                        col = new Dictionary<string, string>
						{
							{ "ID", "string" } ,
							{ "ID_FROM", "string" }   ,
							{ "ID_TO", "string" },
                            { "INVERT_FROM", "double" }   ,
							{ "INVERT_TO", "double" },
                            { "LENGTH", "double" }
						};
                        myOLEDB.ValidateDataSet(Hoja, enlaces, col);
                    }
                }
                pm.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(pauseMs);

                //Final de error 3    "Error en la estructura del archivo de Excel" 
                if (myOLEDB.IsError) throw new Exception("3");

                pm.Stop(); pm.Dispose();

                var fileText = string.Empty;

                pm = new ProgressMeter();
                // Eight steps, one for each stage from indexing the manholes to listing the start
                // pipes.
                pm.SetLimit(8);
                pm.Start("Construyendo secuencia de perfiles");

                if (ramales != null)//Almacena los ramales como claves 
                {
                    // Each manhole ID maps to its row position, from 0 to Count-1, which is also
                    // its row and column in the adjacency matrix; for example, IDs MH1 and MH2 map
                    // to 0 and 1.
                    int Numero_Ramal = 0;
                    foreach (DataRow ramal in ramales)
                    {
                        if (filter.bCanceled) throw new Exception("4");
                        manholeIndex.Add(ramal["ID"].ToString(), Numero_Ramal);
                        Numero_Ramal++;
                    }
                }
                pm.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(pauseMs);

                if (enlaces != null)//Almacena los enlaces con clave Id 
                {
                    foreach (DataRow enlace in enlaces)
                    {
                        if (filter.bCanceled) throw new Exception("4");
                        // START_LINK begins false, and the two tests below can only set it true.
                        Class_SLINK Slink = new Class_SLINK();
                        Slink.ID = enlace["ID"].ToString();
                        Slink.ID_FROM = enlace["ID_FROM"].ToString();
                        Slink.ID_TO = enlace["ID_TO"].ToString();
                        Slink.START_LINK = false;
                        Slink.InvertFrom = Convert.ToDouble(enlace["INVERT_FROM"].ToString());
                        Slink.InvertTo = Convert.ToDouble(enlace["INVERT_TO"].ToString());
                        Slink.Length = Convert.ToDouble(enlace["LENGTH"].ToString());

                        // First test: find the lowest INVERT_FROM among all pipes that leave this
                        // pipe's upstream manhole. Single quotes are doubled so the ID stays one
                        // SQL string literal.
                        myOLEDB.CreateDataSet($"SELECT MIN(SEQ.INVERT_FROM) AS MIN_VALUE FROM [SEQ_POLYLINES$] SEQ WHERE ID_FROM = '{Slink.ID_FROM.Replace("'", "''")}';");
                        DataRowCollection rows = myOLEDB.MyDataSet.Tables[0].Rows;

                        if (rows.Count == 1)
                        {
                            var min = Convert.ToDouble(rows[0]["MIN_VALUE"]); //se necesita doble 
                            // This parameterised query returns every pipe that leaves that manhole
                            // at the lowest invert. The pipe stays a continuation only if it alone
                            // holds that invert; a tie or a lower neighbour makes it a start.
                            // Example: P1 at 10.2 and P2 at 10.5 both leave MH3, and P1 is the
                            // only row at 10.2, so P1 continues and P2 starts a new run.
                            myOLEDB.CreateDataSet("SELECT ID AS ID FROM [SEQ_POLYLINES$] SEQ WHERE SEQ.ID_FROM = ? AND SEQ.INVERT_FROM = ?;", Slink.ID_FROM, min);
                            rows = myOLEDB.MyDataSet.Tables[0].Rows;

                            if (rows.Count == 1 && rows[0]["ID"].ToString() == Slink.ID)
                            { Slink.START_LINK = false; }//Si la link from es igual es tsl link 
                            else { Slink.START_LINK = true; }//Si no, es link de arranque 
                        }
                        // Second test: when no pipe ends at this pipe's upstream manhole, nothing
                        // flows into it, so the pipe starts a run whatever the first test gave.
                        myOLEDB.CreateDataSet($"SELECT ID AS ID FROM [SEQ_POLYLINES$] SEQ WHERE SEQ.ID_TO = '{Slink.ID_FROM.Replace("'", "''")}';");
                        rows = myOLEDB.MyDataSet.Tables[0].Rows;
                        if (rows.Count == 0)
                        {
                            Slink.START_LINK = true;
                        }

                        linksById.Add(Slink.ID, Slink);
                    }
                }
                pm.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(pauseMs);




                //Valida que todas las estructuras existan en la hoja de ramales Error: No existen todas las estructuras en ramales 
                col = new Dictionary<string, string>();
                //Acumula las dependencias que no se encuentra
                foreach (KeyValuePair<string, Class_SLINK> link in linksById)
                {
                    // Every manhole named in ID_FROM or ID_TO must exist in SEQ_BLOCKS. Each
                    // missing ID is gathered once in col, which serves here only as a set of keys.
                    int x;
                    if (!manholeIndex.TryGetValue(link.Value.ID_FROM, out x))
                        if (!col.ContainsKey(link.Value.ID_FROM)) col.Add(link.Value.ID_FROM, link.Value.ID_FROM);

                    int y;
                    if (!manholeIndex.TryGetValue(link.Value.ID_TO, out y))
                        if (!col.ContainsKey(link.Value.ID_TO)) col.Add(link.Value.ID_TO, link.Value.ID_TO);
                }
                //Si hay dependencias se notifica 
                if (col.Count > 0)
                {
                    // The missing IDs are written one per line to MHsFaltantes.txt. Code "3" is
                    // then thrown, so no run is built over unknown manholes and the structure
                    // report is saved as well.
                    foreach (KeyValuePair<string, string> item in col)
                    {
                        fileText = fileText + item.Key + "\n";
                    }
                    ClassOLEDB.CreateTextFile("MHsFaltantes.txt", "Text File | *.txt", fileText);

                    throw new Exception("3");
                }
                pm.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(pauseMs);
                //Fin valida que todas las estructuras existan en la hoja de ramales


                //Crear matriz de todas las conecciones 
                string[,] matriz_adyacencia = new string[ramales.Count, ramales.Count];
                // Only continuation pipes go into the matrix, at [upstream index, downstream
                // index], so runs only follow continuations downstream. A continuation must be the
                // single lowest-invert pipe leaving its manhole, so each row holds at most one
                // pipe ID.
                foreach (KeyValuePair<string, Class_SLINK> link in linksById)
                {
                    int x = manholeIndex[link.Value.ID_FROM];
                    int y = manholeIndex[link.Value.ID_TO];
                    if (!link.Value.START_LINK)
                        matriz_adyacencia[x, y] = link.Key;

                }
                pm.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(pauseMs);


                // Comienza a construir las secuencias de perfiles 

                List<string> Secuencia = new List<string>();
                // Secuencia_Lenth maps a run's position in Lista_Secuencia to its total length.
                // Both are filled in the same order, so a key from here can index Lista_Secuencia.
                Dictionary<int, double> Secuencia_Lenth = new Dictionary<int, double>();
                int Secuencia_Número = 0;
                List<List<string>> Lista_Secuencia = new List<List<string>>();
                foreach (KeyValuePair<string, Class_SLINK> link in linksById)
                {
                    if (link.Value.START_LINK)
                    {
                        // Each start pipe opens its own run at its downstream manhole k, with the
                        // length starting at the pipe's own Length. Example: start S (4 m) runs
                        // into MH2, C1 (6 m) leads on to MH5, and C2 (5 m) ends where no
                        // continuation leaves; the run is S, C1, C2 with 15 m.
                        Secuencia = new List<string>();
                        Secuencia.Add(link.Value.ID);
                        double length = link.Value.Length;
                        int k = manholeIndex[link.Value.ID_TO];
                        int column;
                        do
                        {
                            // The first non-empty column in row k is the next pipe downstream. If
                            // the row holds no pipe the run has not taken yet (a closed loop comes
                            // back to one), column reaches the column count and the do-while ends.
                            for (column = 0; column < matriz_adyacencia.GetLength(0); column++)
                            {

                                if (matriz_adyacencia[k, column] != null && !Secuencia.Contains(matriz_adyacencia[k, column]))
                                {
                                    Secuencia.Add(matriz_adyacencia[k, column]);
                                    length += linksById[matriz_adyacencia[k, column]].Length;
                                    k = column;
                                    break;
                                }
                            }
                        } while (column < matriz_adyacencia.GetLength(1));

                        Secuencia_Lenth.Add(Secuencia_Número, length);
                        Secuencia_Número++;
                        Lista_Secuencia.Add(Secuencia);
                    }
                }
                

                pm.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(pauseMs);

                //******************Secuencias completas originales
                int numeroPerfil = 0;
                // Each pipe is written as "ID;profile number", with runs numbered from 1 in
                // Lista_Secuencia order. A pipe shared by several runs appears once for each of
                // them.
                foreach (var item in Lista_Secuencia)
                {
                    numeroPerfil = numeroPerfil + 1;
                    for (int RCont = 0; RCont < item.Count; RCont++)
                    {
                        fileText = fileText + item.ElementAt(RCont) + ";" + numeroPerfil + "\n";
                    }
                }
                // fileText holds nothing before this point, because a missing-manhole list would
                // already have thrown.
                ClassOLEDB.CreateTextFile("PerfilesCompletos.txt", "Text File | *.txt", fileText);


                //******************Trazado optimo
                pm.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(pauseMs);

                // Optima holds the same list objects as Lista_Secuencia, ordered from longest to
                // shortest, with ties kept in their original order. Trimming through Optima
                // therefore changes what is later written from Lista_Secuencia in its original
                // order.
                List<List<string>> Optima = new List<List<string>>();
                foreach (KeyValuePair<int, double> item in Secuencia_Lenth.OrderByDescending(key => key.Value))
                {
                    Optima.Add(Lista_Secuencia.ElementAt(item.Key));
                }
                // Each run B is compared with every longer run A placed before it. Walking back
                // from both ends while the pipe IDs match finds their common downstream tail.
                // Example: A = a1, a2, p, q and B = b1, p, q match on q and then p, tailB stops at
                // 0, and B is cut down to b1.
                for (int indexA = 0; indexA < Optima.Count; indexA++)
                {
                    for (int indexB = indexA + 1; indexB < Optima.Count; indexB++)
                    {
                        // A may already have lost its tail to an earlier, longer run, so B is
                        // compared only with what remains of A.
                        var A = Optima.ElementAt(indexA);
                        var B = Optima.ElementAt(indexB);

                        int tailA = A.Count - 1;
                        int lastA = A.Count - 1;
                        int tailB = B.Count - 1;
                        int lastB = B.Count - 1;

                        while (A.ElementAt(tailA) == B.ElementAt(tailB))
                        {
                            tailA = tailA - 1;
                            tailB = tailB - 1;
                        }
                        // The two indexes move in step, so both conditions hold exactly when the
                        // last pipes matched, that is, when at least one pipe is shared.
                        if (!(tailA == lastA) && !(tailB == lastB))
                        {
                            // Removing from the highest index down to tailB+1 keeps the remaining
                            // indexes valid during the loop.
                            for (int II = B.Count - 1; II > tailB; II--)
                            {
                                B.RemoveAt(II);
                            }
                        }
                    }
                }
                // The buffer is cleared so this file does not repeat the full listing, and
                // numbering restarts at 1 so each run keeps the number it has in
                // PerfilesCompletos.txt.
                fileText = string.Empty;
                numeroPerfil = 0;
                foreach (var item in Lista_Secuencia)
                {
                    numeroPerfil = numeroPerfil + 1;
                    for (int RCont = 0; RCont < item.Count; RCont++)
                    {
                        fileText = fileText + item.ElementAt(RCont) + ";" + numeroPerfil + "\n";
                    }
                }
                ClassOLEDB.CreateTextFile("PerfilesTrazadoOptimo.txt", "Text File | *.txt", fileText);



                pm.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(pauseMs);


                //******************arranques

                fileText = string.Empty;
                // Every pipe marked as a start by either test is listed here, one ID per line.
                foreach (var link in linksById)
                {
                    if (link.Value.START_LINK)
                    {
                        fileText = fileText + link.Value.ID + "\n";
                    }
                }
                ClassOLEDB.CreateTextFile("Arranques.txt", "Text File | *.txt", fileText);

                pm.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(pauseMs);

            }
            catch (System.Exception vex)
            {
                // Code "1" means the workbook could not be read, code "3" means a structure error
                // (the report is saved and its path is shown in the dialog and on the command
                // line), and code "4" means a cancel. Any other exception message is shown as it
                // is.
                switch (vex.Message)
                {
                    case "1": System.Windows.Forms.MessageBox.Show("Error al leer el archivo de Excel", "Error",
                                   MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    case "3":
                        myOLEDB.SaveReport();
                        System.Windows.Forms.MessageBox.Show("Error en la estructura del archivo de Excel, verifique el archivo reporte de la ruta: \n" +
                            myOLEDB.FilePathReport, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        ed.WriteMessage($"\nArchivo reporte: {myOLEDB.FilePathReport}");
                        break;
                    case "4": System.Windows.Forms.MessageBox.Show("*****Cancelado por el usuario*****", "Advertencia",
                                    System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Information);
                        ed.WriteMessage("\n*****Cancelado por el usuario*****");
                        break;
                    case "6": System.Windows.Forms.MessageBox.Show("Archivo de Excel no generado", "Error",
                                     MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    default: System.Windows.Forms.MessageBox.Show(vex.Message);
                        ed.WriteMessage("\n" + vex.Message);
                        break;
                }
            }
            finally
            {
                // These steps run on success, error and cancel alike. pm is whichever meter was
                // created last, and the connection is closed before the copied file is deleted.
                pm.Stop();
                pm.Dispose();
                myOLEDB.CloseConnection();
                Utilities.DeleteCopyFile(Archivo_Copiar_Excel);
                System.Windows.Forms.Application.RemoveMessageFilter(filter);
                ed.WriteMessage($"\nReporte: {"Proceso terminado!!!"}");
            }
        }
    }
}
