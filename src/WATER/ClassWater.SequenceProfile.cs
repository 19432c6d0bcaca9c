/*
 * Builds an Excel input template and turns a network of nodes and links read from Excel into
 * numbered profile sequences between two nodes. The template command writes a workbook with three
 * sample sheets: SEQ_BLOCKS for nodes, SEQ_POLYLINES for links between nodes, and SEQ_PATH for the
 * start and end node. The main command reads a temporary copy of such a workbook, validates each
 * sheet and loads nodes and links into a Graph. It then checks that every named node exists and
 * asks FindAllPaths for the routes, writing each route to a new workbook as consecutive node pairs
 * that share one profile number. Errors travel as exceptions whose message is a short code, and
 * each command's catch block turns that code into a dialog. Enumerate and Vecinos form a separate
 * depth-first route search over an adjacency matrix, working through the class fields path,
 * visited, pathFinal and the counters.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;

using System.IO;
using System.Windows.Forms;
using Caldaria.Toolcaz.UTILS;
using static Caldaria.Toolcaz.UTILS.ClassUtility;
 
using AcColor = Autodesk.AutoCAD.Colors.Color;
using DColor = System.Drawing.Color;

namespace Caldaria.Toolcaz.WATER
{
    public partial class ClassWater
    {
        /// <summary>
        /// Writes a sample workbook for the user to fill in. Its rows describe four nodes where B
        /// reaches C both directly and through D, so the sample start A and end C give two routes,
        /// A-B-C and A-B-D-C.
        /// </summary>
        [CommandMethod("TCAZ_WSQPROF_TEMP")]
        public void WaterSequenceProfileTemplate()
        {
            ClassLicenseToolcaz.ToolcazIsLogin();
            // The command stops here, with nothing written, when ToolcazAccountIsFree returns
            // false.
            if (!ClassLicenseToolcaz.ToolcazAccountIsFree()) return;

            //Data del libro de excel

            ClassOLEDB objOleDB = new ClassOLEDB();

            // bError is set only in the catch block, and finally uses it to decide whether the
            // success message appears.
            bool bError = false;
            try
            {

                SaveFileDialog sfd = new SaveFileDialog()
                {
                    FileName = "WaterSequence_ToolcazTemplate.xlsx",
                    Filter = "Excel File | *.xlsx"
                };

                // Cancelling the dialog counts as a failure: the else branch throws code 6, so the
                // user is told that no workbook was generated.
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    //Borrando el archivo si existe
                    if (File.Exists(sfd.FileName))
                    {
                        // Any existing file is removed first, so the create table commands below
                        // start from an empty workbook.
                        File.Delete(sfd.FileName);
                    }

                    // In create mode each create table below becomes a worksheet, and each insert
                    // adds one row under its header columns.
                    objOleDB = new ClassOLEDB(sfd.FileName, ClassOLEDB.ModeFile.fileCreate);
                    // Code 6 is the only code this method's catch maps to its own message; any
                    // other exception text is shown as it is.
                    if (objOleDB.IsError) throw new System.Exception("6");

                    //Creando la hoja de los blocks
                    objOleDB.ExecuteCommand("create table SEQ_BLOCKS(ID varchar)");

                    //Insertando el Id de los bocks
                    objOleDB.ExecuteCommand("insert into SEQ_BLOCKS values('A')");
                    objOleDB.ExecuteCommand("insert into SEQ_BLOCKS values('B')");
                    objOleDB.ExecuteCommand("insert into SEQ_BLOCKS values('C')");
                    objOleDB.ExecuteCommand("insert into SEQ_BLOCKS values('D')");

                    //Creando la hoja de los enlaces
                    objOleDB.ExecuteCommand("create table SEQ_POLYLINES (ID varchar, ID_FROM varchar, ID_TO varchar)");

                    //Insertando el Id de las polilíneas
                    objOleDB.ExecuteCommand("insert into SEQ_POLYLINES values('T1','A','B')");
                    // Each link row names the link and its two end nodes, and those ends must
                    // match IDs in SEQ_BLOCKS for the main command to accept the workbook.
                    objOleDB.ExecuteCommand("insert into SEQ_POLYLINES values('T2','B','C')");
                    objOleDB.ExecuteCommand("insert into SEQ_POLYLINES values('T3','B','D')");
                    objOleDB.ExecuteCommand("insert into SEQ_POLYLINES values('T4','D','C')");

                    //Creando la hoja del path
                    objOleDB.ExecuteCommand("create table SEQ_PATH (P_START varchar, P_END varchar)");

                    //Insertando los nodos de inicio y fin de la ruta
                    objOleDB.ExecuteCommand("insert into SEQ_PATH values('A', 'C')");

                }
                else
                {
                    throw new System.Exception("6");
                }


            }
            catch (System.Exception e)
            {

                bError = true;
                switch (e.Message)
                {
                    case "6":
                        MessageBox.Show("Archivo de Excel no generado", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    default:
                        MessageBox.Show(e.Message);
                        break;
                }

            }
            finally
            {
                // Runs on every exit, including a cancelled dialog. objOleDB was first built with
                // the parameterless constructor, so there is an object to close even when no
                // workbook was opened.
                objOleDB.CloseConnection();
                if (!bError) MessageBox.Show("Plantilla de excel creada sin problemas", "Plantilla acueducto", MessageBoxButtons.OK);
            }

        }

        /// <summary>
        /// Busca rutas entre dos nodos, está limitado por numero de iteraciones y número de rutas máximas encontradas.
        /// </summary>
        private void Enumerate(int[,] G, int from, int to)
        {
            //Guardando le nodo de inicio en la ruta.
            path.Add(from);

            //Agregando el nodo de inicio en los nodos visitados.
            visited.Add(from);

            //Se llegó al nodo de destino.
            if (from == to)
            {
                // output the path
                numPath++;

                //Creando la lista final de rutas.
                List<int> pathCopy = new List<int>(path);

                // A copy is stored because path keeps changing as the search backtracks. Storing
                // path itself would leave every entry pointing at one list, which is empty once
                // the search ends.
                pathFinal.Add(pathCopy);
            }
            else // internal node
            {

                //Recorriendo los nodo vecinos.
                List<int> neighbors = Vecinos(G,from);
                // Vecinos returns neighbors in ascending index order, so routes are found in that
                // order, and each stored route raises numPath toward numMaxPaths.
                foreach (int i in neighbors)
                {
                    //Terminando las busquedas: once the maximum of routes is stored, each open
                    // call leaves its loop and still takes its node off path and visited.
                    if (numPath >= numMaxPaths) break;
                    // numIterations grows once per neighbor examined, whether visited or not,
                    // across the whole recursion. It therefore bounds the total work rather than
                    // the depth.
                    numIterations++;
                    // Skipping nodes already on the current path keeps each route free of repeated
                    // nodes and stops the search from cycling over two-way edges.
                    if (!visited.Contains(i)) Enumerate(G, i, to);
                    // Once the count passes numMaxIterations, this call shows the warning and
                    // returns at once, without reaching the removal steps below.
                    if (numIterations > numMaxIterations)
                    {
                        MessageBox.Show("Se ha superado el número de interacciones máxima, intente con una red más simplificada.",
                                        "Ruta entre dos nodos", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                }
            }

            // remove the current node and mark it unvisited
            // so that it can be used in other pathFinal traversals
            path.RemoveAt(path.Count - 1);
            // Together with RemoveAt, this undoes the two additions made on entry, so after a
            // normal return path and visited are as the caller left them. For example, after
            // reaching C along A-B-C, C is removed and B can go on to try D.
            visited.Remove(from);

        }

        /// <summary>
        /// Returns the indices in row nodo of G that hold exactly 1; any other value counts as no
        /// edge. The scan runs to G.GetLength(0), so G is expected to be square. For example, a row
        /// 1 of {1,0,1,1} gives [0,2,3].
        /// </summary>
        private List<int> Vecinos(int[,] G, int nodo)
        {
            List<int> neighbors = new List<int>();

            for (int i = 0; i < G.GetLength(0); i++)
            {
                if (G[nodo, i] == 1)
                {
                    neighbors.Add(i);
                }
            }

            return neighbors;
        }

        [CommandMethod("TCAZ_WSEQPROFILE")]
        public void WaterSequenceProfileExcel()
        {
            ClassLicenseToolcaz.ToolcazIsLogin();
            // The command ends here unless ToolcazAccountIsPremium returns true.
            if (!ClassLicenseToolcaz.ToolcazAccountIsPremium()) return;

            string pFile = Utilities.GetPathFile("Archivo Excel ruta entre dos nodos");
            // A null path means no file was chosen, so the command ends before anything is opened.
            if (pFile == null) return;

            // The workbook is read from this copy, and finally deletes the copy however the
            // command ends.
            string destFile = Utilities.CreateCopyFile(pFile);
            if (destFile == null) return;

            // The connection is opened before the try, so a failure to open is seen only through
            // the IsError test at the start of the try, which throws code 1.
            ClassOLEDB objOleDB = new ClassOLEDB(destFile, ClassOLEDB.ModeFile.fileRead);

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor eds = doc.Editor;

            ProgressMeter prg = new ProgressMeter();

            prg.Start("Cargando archivo de Excel:");
            MyMessageFilter fltr = new MyMessageFilter();
            // The filter is registered before the try and removed in finally. The loops below poll
            // its bCanceled flag and throw code 4 to stop.
            System.Windows.Forms.Application.AddMessageFilter(fltr);

            // Links are keyed by their ID. Dictionary.Add throws on a second link with the same
            // ID, and that exception's text reaches the default branch of the catch.
            Dictionary<string, Class_WLINK> relationList = new Dictionary<string, Class_WLINK>();

            Dictionary<string, bool> columns;
            // Each set is filled only when its sheet exists and ValidateColumns reports that all
            // of the sheet's columns are present.
            DataRowCollection rBlocks = null, rLinks = null, rPath = null;
            /**
             * [SEQ_BLOCKS$]: ID = id del bloque
             *
             * [SEQ_POLYLINES$]: ID = id de la poli-line, ID_FROM = nodo de inicio 
             *                   ID_TO = nodo de final
             *
             * [SEQ_PATH$]: P_START = Nodo de inicio, P_END = Nodo de fin
             */

            try
            {

                if (objOleDB.IsError) throw new System.Exception("1");

                Dictionary<string, string> columsType;


                //Consultando las hoja de Excel  SEQ_BLOCKS
                int wait = 5;
                bool isAllColumns = false;
                bool hasSheet = true;

                prg.Stop();
                prg = new ProgressMeter();
                // The loading meter is replaced by one with three steps, one per sheet validated
                // below.
                prg.SetLimit(3);
                prg.Start("Validando Excel:");

                string strSheetName = "SEQ_BLOCKS";

                //Validando si existe la hoja.
                hasSheet = objOleDB.ValidateExistSheet(strSheetName);


                if (hasSheet)
                {

                    //Validando si existe los nombre de los campos
                    columns = new Dictionary<string, bool>()
                    {
                        { "ID", false },
                        { "ALL_COLUMNS", true }
                    };

                    // ALL_COLUMNS is seeded true and read back after ValidateColumns, which
                    // reports in it whether every listed column was found; the column entries
                    // start false.
                    columns = objOleDB.ValidateColumns(strSheetName, columns);

                    columns.TryGetValue("ALL_COLUMNS", out isAllColumns);

                    //Validando si existe todas las columnas.
                    if (isAllColumns)
                    {

                        // DISTINCT drops repeated IDs and the filter drops empty cells, so each
                        // node appears once. The $ suffix is how the OLE DB Excel provider names a
                        // worksheet.
                        string commandSQL = @"SELECT DISTINCT
                                    BCK.ID 
                                 FROM [SEQ_BLOCKS$] BCK
                                    WHERE BCK.ID IS NOT NULL AND BCK.ID <> '';";

                        // Nothing is checked straight after the type validation below; the next
                        // decision on errors is the IsError test after the third sheet.
                        objOleDB.CreateDataSet(commandSQL);
                        rBlocks = objOleDB.MyDataSet.Tables[0].Rows;

                        columsType = new Dictionary<string, string>()
                        {
                            { "ID", "string" }
                        };

                        //Validando si los campos son del tipo correspondiente
                        objOleDB.ValidateDataSet(strSheetName, rBlocks, columsType);

                    }

                }

                prg.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                // DoEvents lets queued window messages run, which repaints the meter and gives the
                // message filter a chance to see input. The 5 ms sleep adds a short pause at each
                // step.
                System.Threading.Thread.Sleep(wait);

                //Consultando las hoja de Excel  SEQ_POLYLINES
                strSheetName = "SEQ_POLYLINES";

                //Validando si existe la hoja.
                hasSheet = objOleDB.ValidateExistSheet(strSheetName);
 
                if (hasSheet)
                {

                    //Validando si existe los nombre de los campos
                    columns = new Dictionary<string, bool>()
                    {
                        { "ID", false },
                        { "ID_FROM", false },
                        { "ID_TO", false },
                        { "ALL_COLUMNS", true }
                    };

                    columns = objOleDB.ValidateColumns(strSheetName, columns);

                    columns.TryGetValue("ALL_COLUMNS", out isAllColumns);

                    //Validando si existe todas las columnas.
                    if (isAllColumns)
                    {

                        // DISTINCT removes only rows that are identical in all three columns. Two
                        // rows that share an ID but have different ends both pass and later meet
                        // relationList.Add.
                        string commandSQL = @"SELECT DISTINCT
                                    LINK.ID,
                                    LINK.ID_FROM AS ID_FROM,
                                    LINK.ID_TO AS ID_TO 
                                 FROM [SEQ_POLYLINES$] LINK 
                                    WHERE LINK.ID IS NOT NULL AND LINK.ID <> '';";

                        objOleDB.CreateDataSet(commandSQL);
                        rLinks = objOleDB.MyDataSet.Tables[0].Rows;

                        columsType = new Dictionary<string, string>()
                        {
                            { "ID", "string" },
                            { "ID_FROM", "string" },
                            { "ID_TO", "string" }
                        };

                        //Validando si los campos son del tipo correspondiente
                        objOleDB.ValidateDataSet(strSheetName, rLinks, columsType);

                    }

                }

                prg.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(wait);

                //Consultando las hoja de Excel  SEQ_PATH
                strSheetName = "SEQ_PATH";

                //Validando si existe la hoja.
                hasSheet = objOleDB.ValidateExistSheet(strSheetName);


                if (hasSheet)
                {

                    //Validando si existe los nombre de los campos
                    columns = new Dictionary<string, bool>
                    {
                        { "P_START", false },
                        { "P_END", false },
                        { "ALL_COLUMNS", true }
                    };

                    columns = objOleDB.ValidateColumns(strSheetName, columns);

                    columns.TryGetValue("ALL_COLUMNS", out isAllColumns);

                    //Validando si existe todas las columnas.
                    if (isAllColumns)
                    {

                        // TOP 1 keeps only the first matching row, so one start node and one end
                        // node are used even if the sheet lists more.
                        string commandSQL = @"SELECT TOP 1 
                                    PATH.P_START AS P_START,
                                    PATH.P_END AS P_END  
                                 FROM [SEQ_PATH$] PATH 
                                    WHERE PATH.P_START IS NOT NULL OR PATH.P_START <> '' OR PATH.P_END IS NOT NULL OR PATH.P_END <> '';";

                        objOleDB.CreateDataSet(commandSQL);
                        rPath = objOleDB.MyDataSet.Tables[0].Rows;

                        columsType = new Dictionary<string, string>()
                        {
                            { "P_START", "string" },
                            { "P_END", "string" }
                        };

                        //Validando si los campos son del tipo correspondiente
                        objOleDB.ValidateDataSet(strSheetName, rPath, columsType);

                    }

                }

                prg.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(wait);

                //Si existe error en el archivo termina el proceso.
                if (objOleDB.IsError) throw new System.Exception("3");

                prg.Stop();

                //Comenzando la creación del grafo perfil hidraulico.
                prg = new ProgressMeter();
                // The limit grows with the link count because the link loop advances the meter
                // once per link.
                prg.SetLimit(8 + rLinks.Count);
                prg.Start("Construyendo secuencia de perfiles");

                //Creación del grafo.
                Graph grafo = new Graph(rBlocks.Count)
                {
                    //Número máximo de rutas encontradas.
                    numMaxPath = numMaxPaths
                };

                // Vertex indices follow row order from 0, so the first block is vertex 0. mapeo is
                // used below to turn a block ID back into that index.
                if (rBlocks != null)
                {
                    //Recorrido de los blocks.
                    int i = 0;
                    foreach (DataRow row in rBlocks)
                    {
                        
                        // Cancel is checked on each row so a long sheet can be stopped part way;
                        // code 4 leads to the cancel message.
                        if (fltr.bCanceled) throw new System.Exception("4");
                        grafo.AddVertex(row["ID"].ToString(), i);
                
                        i++;
                    }

                }

                prg.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(wait);

                if (rLinks != null)
                {
                    //Recorrido de los links.
                    foreach (DataRow row in rLinks)
                    {

                        if (fltr.bCanceled)  throw new System.Exception("4");

                        // ToString turns every cell into text, so link ends are compared with
                        // block IDs as text.
                        Class_WLINK relation = new Class_WLINK()
                        {
                            ID = row["ID"].ToString(),
                            ID_FROM = row["ID_FROM"].ToString(),
                            ID_TO = row["ID_TO"].ToString()
                        };

                        relationList.Add(relation.ID, relation);

                        prg.MeterProgress();
                        System.Windows.Forms.Application.DoEvents();
                        System.Threading.Thread.Sleep(wait);

                    }
                }

                prg.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(wait);

                //Validando los nombres
                Dictionary<string,string> missingNode = new Dictionary<string, string>();
                // Every link end not found among the block IDs is gathered once, keyed by itself
                // so that repeats are ignored.
                foreach (KeyValuePair<string, Class_WLINK> pair in relationList)
                {
                    if (!grafo.mapeo.TryGetValue(pair.Value.ID_FROM, out int value))
                        if (!missingNode.ContainsKey(pair.Value.ID_FROM)) missingNode.Add(pair.Value.ID_FROM, pair.Value.ID_FROM);
                    if (!grafo.mapeo.TryGetValue(pair.Value.ID_TO, out int value2))
                        if (!missingNode.ContainsKey(pair.Value.ID_TO)) missingNode.Add(pair.Value.ID_TO, pair.Value.ID_TO);
                }

                bool addFatalError;

                string STARTNODE, ENDNODE;

                addFatalError = false;
                // Only the first row of SEQ_PATH was read, so rPath[0] holds the start and end
                // nodes.
                STARTNODE = rPath[0]["P_START"].ToString();
                ENDNODE = rPath[0]["P_END"].ToString();



                //Validado los nodos de inicio y fin
                if (!grafo.mapeo.TryGetValue(STARTNODE, out int valueMapeo)) addFatalError = true;
                if (!grafo.mapeo.TryGetValue(ENDNODE, out int valueMapeo2)) addFatalError = true;

                // Any unknown node stops the command here, before the edges are built from mapeo
                // lookups.
                if (missingNode.Count > 0 || addFatalError)
                {
                    string consoleMessage = string.Empty;

                    if (addFatalError)
                    {
                        consoleMessage += $"El nodo inicial {STARTNODE} y final {ENDNODE} " +
                                         "de la hoja [SEQ_PATH], no existen en [SEQ_BLOCKS]\n\n";
                    }


                    //Guardando los nodos que menciona links, pero no existe en la hoja de inicio.

                    foreach (KeyValuePair<string, string> pair in missingNode)
                    {
                        consoleMessage += pair.Key + "\n";
                    }

                    // The list of names is offered as a text file before code 3 is thrown. The
                    // user therefore gets both the missing names and the structure report.
                    ClassOLEDB.CreateTextFile("NodosFaltantes.txt", "Text File | *.txt", consoleMessage);

                    throw new System.Exception("3");
                }

                prg.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(wait);

                //Creando las relaciones en el grafo.
                foreach (KeyValuePair<string, Class_WLINK> pair in relationList)
                {
                    // Each link is added in both directions, so a link can be walked either way.
                    // For T4 from D to C, both D to C and C to D become edges.
                    grafo.AddEdge(grafo.mapeo[pair.Value.ID_FROM], grafo.mapeo[pair.Value.ID_TO]);
                    grafo.AddEdge(grafo.mapeo[pair.Value.ID_TO], grafo.mapeo[pair.Value.ID_FROM]);

                }

                // FindAllPaths fills grafo.rutas, which is read below as lists of block IDs;
                // numMaxPath, set at construction, passes the class limit numMaxPaths to the
                // graph.
                grafo.FindAllPaths(grafo.mapeo[STARTNODE], grafo.mapeo[ENDNODE]);

                SaveFileDialog sfd = new SaveFileDialog()
                {
                    FileName = "WaterSequenceProfiles.xlsx",
                    Filter = "Excel File | *.xlsx"
                };

                // Cancelling this dialog skips writing without raising an error, so only the
                // finally messages appear.
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    //Eliminando el libro de excel si existe.
                    if (File.Exists(sfd.FileName)) File.Delete(sfd.FileName);

                    //Creando el libro de excel.
                    ClassOLEDB objOleDB2 = new ClassOLEDB(sfd.FileName, ClassOLEDB.ModeFile.fileCreate);
                    if (objOleDB2.IsError) throw new System.Exception("6");

                    //Creando la hoja de excel
                    int profile = 0;

                    // Each row is one step of a route: the two node IDs it joins and the route's
                    // profile number.
                    objOleDB2.ExecuteCommand("create table SEQ_PROFILE (ID_FROM varchar, ID_TO varchar, PROFILE number)");

                    foreach (List<string> ruta in grafo.rutas)
                    {
                        // Profile numbers start at 1 and follow the order of grafo.rutas.
                        profile++;
                        int index = 0;

                        foreach (string nodo in ruta)
                        {
                            // The last node has no successor, so a route of n nodes gives n-1
                            // rows. For example, A, B, D, C as profile 2 gives (A,B,2), (B,D,2)
                            // and (D,C,2).
                            if (index < (ruta.Count - 1))
                            {
                                // Single quotes are doubled so that an ID containing a quote stays
                                // inside its SQL string literal.
                                objOleDB2.ExecuteCommand($"insert into SEQ_PROFILE values('{ruta[index].Replace("'", "''")}'," +
                                                        $"'{ruta[index + 1].Replace("'", "''")}',{profile})");
                            }

                            index++;
                        }

                    }

                    // Closes the output workbook once every route has been written.
                    objOleDB2.CloseConnection();
                }

            }
            catch (System.Exception e)
            {
                // The codes mean: 1 unreadable input, 3 structure errors with a saved report, 4
                // cancelled by the user, 6 output not created. Any other message is shown and also
                // written to the command line.
                switch (e.Message)
                {
                    case "1":
                        MessageBox.Show("Error al leer el archivo de Excel", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    case "3":
                        // SaveReport writes what objOleDB recorded during validation, and
                        // FilePathReport gives its location for the dialog and the command line.
                        objOleDB.SaveReport();
                        MessageBox.Show("Error en la estructura del archivo de Excel, verifique el archivo reporte de la ruta: \n" + objOleDB.FilePathReport,
                                        "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        eds.WriteMessage("\nArchivo reporte: {0}", objOleDB.FilePathReport);
                        break;
                    case "4":
                        MessageBox.Show("*****Cancelado por el usuario*****", "Advertencia",
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        eds.WriteMessage("\n*****Cancelado por el usuario*****");
                        break;
                    case "6":
                        MessageBox.Show("Archivo de Excel no generado", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    default:
                        MessageBox.Show(e.Message);
                        eds.WriteMessage("\n" + e.Message);
                        break;
                }

            }
            finally
            {
                // Runs on every exit. The meter, the input connection, the temporary copy and the
                // message filter are all released, and the closing message prints even after an
                // error.
                prg.Stop();
                prg.Dispose();
                objOleDB.CloseConnection();

                ClassUtility.Utilities.DeleteCopyFile(destFile);

                System.Windows.Forms.Application.RemoveMessageFilter(fltr);

                eds.WriteMessage("\nReporte: {0}", "Proceso terminado!!!");

            }

        }

        /* Se puede ignorar el estos métodos, son para prubas*/

        public void PathCalculate()
        {
            // Create a Graph

            Graph g = new Graph(4);
            // A four-vertex test graph searched from vertex 0 to vertex 2. Unlike the command,
            // each edge is added in one direction only, with 0 to 2 and 2 to 0 given separately.
            g.AddEdge(0, 1);
            g.AddEdge(0, 2);
            g.AddEdge(0, 3);
            g.AddEdge(2, 0);
            g.AddEdge(2, 1);
            g.AddEdge(1, 3);

            // Arbitrary vertices m and n
            int from = 0;
            int to = 2;


            System.Diagnostics.Debug.Write("Following are all different paths from " + from.ToString() + " to " + to.ToString() + "\n");
            // Only the heading goes to the debug output; this method does not read the routes that
            // are found.
            g.FindAllPaths(from, to);
        }


    }
}
