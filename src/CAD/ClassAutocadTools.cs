/*
 * Registers AutoCAD commands that change drawing entities: one clears extended data, one sets text
 * width factors, one draws a labelled coordinate grid, one inserts a coordinate cross block, and
 * others build a node-and-link network that can be exported to an Excel workbook. Most commands
 * read their settings through ClassLicenseToolcaz.GetKeyRegistryWin and prompt in the editor.
 * Commands that edit the drawing then lock the active document and make all their changes in one
 * transaction that is committed at the end, so an early return or an exception leaves the drawing
 * unchanged. The network commands share private helpers. DrawNet_Exist checks block, layer and
 * linetype names before any prompt, and DrawNet_InsertNode creates a tagged node block.
 * DrawNet_NodeId and DrawNet_XData read that tag back, which is how links and the export recognise
 * nodes.
 */
#region Namespaces

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Caldaria.Toolcaz.UTILS;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Windows.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

#endregion Namespaces

namespace Caldaria.Toolcaz.CAD
{
    /// <summary>
    /// Clase ToolcazAutocad Contiene las funciones y subrutinas
    /// de apoyo en AutoCAD, mas basicas.
    /// </summary>

    public class ClassAutocadTools
    {
        /// <summary>
        /// Removes the extended data of every application from picked lines, polylines and block
        /// references. Each 1001 group in an entity's XData starts one application's section.
        /// Writing back a buffer that holds only that application name deletes the section. An
        /// entity tagged by two applications therefore takes two passes of the inner loop, one per
        /// name.
        /// </summary>
        [CommandMethod("TCAZ_REMOVE_XDATA")]
        public void RemoveXData()
        {
            ClassLicenseToolcaz.ToolcazIsLogin();
            // Every command that checks the account calls ToolcazIsLogin first, then returns
            // without any prompt when ToolcazAccountIsFree gives false.
            if (!ClassLicenseToolcaz.ToolcazAccountIsFree())
                return;
            Document doc = Application.DocumentManager.MdiActiveDocument;

            Database db = doc.Database;

            Editor ed = doc.Editor;

            try
            {
                // The <or ... or> pair lets an entity through when its type name matches any one
                // of the four. Other picked objects are dropped by the editor before the selection
                // set is built.
                TypedValue[] filterList = new TypedValue[] {
                new TypedValue((int)DxfCode.Operator, "<or"), //Options
                    new TypedValue((int)DxfCode.Start, "LWPOLYLINE"),
                    new TypedValue((int)DxfCode.Start, "POLYLINE"),
                    new TypedValue((int)DxfCode.Start, "LINE"),
                    new TypedValue((int)DxfCode.Start, "INSERT"),
                new TypedValue((int)DxfCode.Operator, "or>"), //End
            };
                SelectionFilter filter = new SelectionFilter(filterList);
                // Any status other than OK, such as a cancel, ends the command silently with
                // nothing locked or opened.
                PromptSelectionResult lres = doc.Editor.GetSelection(filter);
                // Wait for an answer
                if (lres.Status == PromptStatus.OK)
                {
                    SelectionSet ss1 = lres.Value;

                    if (ss1.Count == 0)
                    {
                        Application.ShowAlertDialog("No selecciono ningún objeto válido.");
                        return;
                    }

                    using (DocumentLock acLckDoc = doc.LockDocument())
                    {
                        using (Transaction tran = db.TransactionManager.StartTransaction())
                        {
                            foreach (SelectedObject acSSObj in ss1)
                            {
                                if (acSSObj != null)
                                {
                                    // Opened for read, so entities without extended data are never
                                    // put in write mode. The cast to Entity relies on the filter
                                    // admitting only graphical entity types.
                                    var acEnt = tran.GetObject(acSSObj.ObjectId, OpenMode.ForRead) as Entity;
                                    if (acEnt.XData != null)
                                    {
                                        // AsArray copies the values before the loop starts, so
                                        // replacing XData inside the loop does not disturb the
                                        // iteration. Code 1001 is the group that carries an
                                        // application name.
                                        foreach (var dat in acEnt.XData.AsArray().Where(or => or.TypeCode == 1001))
                                        {
                                            // The entity was opened for read, so it must be
                                            // upgraded before XData can be assigned. DowngradeOpen
                                            // returns it to read before the next pass upgrades it
                                            // again.
                                            acEnt.UpgradeOpen();
                                            acEnt.XData = new ResultBuffer(
                                            new TypedValue[] {
                                            new TypedValue((int)DxfCode.ExtendedDataRegAppName, dat.Value)
                                            });
                                            acEnt.DowngradeOpen();
                                        }
                                    }
                                }
                            }
                            // The commit writes every removal at once. An exception before this
                            // point is shown in the alert below, and the transaction is then
                            // disposed uncommitted, so no entity loses data.
                            tran.Commit();
                        }
                    }
                }
            }
            catch (System.Exception exc)
            {
                Application.ShowAlertDialog(exc.Message);
            }
        }

        /// <summary>
        /// Sets one width factor on single-line texts, on attribute definitions and on the
        /// attribute references inside selected block references. The factor is asked before the
        /// selection. A value outside the open range (0, 1) ends the command before anything is
        /// picked.
        /// </summary>
        [CommandMethod("TCAZ_TEXT_WFACTOR")]
        public void WidthFactorText()
        {
            ClassLicenseToolcaz.ToolcazIsLogin();
            if (!ClassLicenseToolcaz.ToolcazAccountIsFree())
                return;
            try
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;

                Database db = doc.Database;

                Editor ed = doc.Editor;

                double widthFactor;

                // Request the width factor
                PromptDoubleOptions acPromptDoubleOpts = new PromptDoubleOptions("Digite el factor de compresión del texto (entre 0 y 1): ");
                // With arbitrary input off, the prompt takes only a number; anything else comes
                // back as a non-OK status and is handled in the else branch.
                acPromptDoubleOpts.AllowArbitraryInput = false;
                PromptDoubleResult prWidthResult = ed.GetDouble(acPromptDoubleOpts);
                if (prWidthResult.Status == PromptStatus.OK)
                {
                    widthFactor = prWidthResult.Value;
                    // The range test is strict at both ends. 0.75 passes, while 0 or 1 shows the
                    // error both in a dialog and on the command line.
                    if (!(widthFactor > 0 && widthFactor < 1))
                    {
                        MessageBox.Show("Debe digitar un factor de compresión entre 0 y 1", "Error", MessageBoxButtons.OK);
                        ed.WriteMessage("Debe digitar un factor de compresión entre 0 y 1");
                        return;
                    }
                }
                else
                {
                    MessageBox.Show("Debe digitar un factor de compresión (WidthFactor) para los textos", "Error", MessageBoxButtons.OK);
                    ed.WriteMessage("Debe digitar un factor de compresión (WidthFactor) para los textos");
                    return;
                }

                // Each <and ... and> group wraps a single type, so the filter works as a plain or
                // of block references, single-line texts and attribute definitions.
                TypedValue[] filterList = new TypedValue[] {
                new TypedValue((int)DxfCode.Operator, "<or"), //Options
                    new TypedValue((int)DxfCode.Operator, "<and"), //Options
                        new TypedValue((int)DxfCode.Start, "INSERT"), // Bloques
                    new TypedValue((int)DxfCode.Operator, "and>"), //End
                    new TypedValue((int)DxfCode.Operator, "<and"), //Options
                        new TypedValue((int)DxfCode.Start, "TEXT"), // Textos
                    new TypedValue((int)DxfCode.Operator, "and>"), //End
                    new TypedValue((int)DxfCode.Operator, "<and"), //Options
                        new TypedValue((int)DxfCode.Start, "ATTDEF"), // Texto de la definicion de bloques
                    new TypedValue((int)DxfCode.Operator, "and>"), //End
                new TypedValue((int)DxfCode.Operator, "or>"), //End
            };

                SelectionFilter filter = new SelectionFilter(filterList);
                PromptSelectionResult lres = doc.Editor.GetSelection(filter);
                // Wait for an answer
                if (lres.Status == PromptStatus.OK)
                {
                    SelectionSet ss1 = lres.Value;

                    if (ss1.Count == 0)
                    {
                        Application.ShowAlertDialog("No selecciono ningún objeto válido.");
                        return;
                    }

                    // The lock and the transaction are taken only after both prompts have
                    // succeeded, so a rejected factor or a cancelled pick never opens the
                    // database.
                    using (DocumentLock acLckDoc = doc.LockDocument())
                    {
                        using (Transaction tran = db.TransactionManager.StartTransaction())
                        {
                            foreach (SelectedObject acSSObj in ss1)
                            {
                                if (acSSObj != null)
                                {
                                    // Opened for write straight away rather than upgraded later,
                                    // since the matched types are edited in the switch below.
                                    var acEnt = tran.GetObject(acSSObj.ObjectId, OpenMode.ForWrite) as Entity;

                                    // The switch keys on the DXF class name of the runtime type,
                                    // which uses the same names as the selection filter.
                                    switch (RXObject.GetClass(acEnt.GetType()).DxfName)
                                    {
                                        case "TEXT":
                                            DBText acDBText;
                                            acDBText = acEnt as DBText;
                                            acDBText.WidthFactor = widthFactor;
                                            break;

                                        case "MTEXT":
                                            MText acMText;
                                            acMText = acEnt as MText;
                                            break;

                                        case "ATTDEF":
                                            AttributeDefinition acAttDef;
                                            acAttDef = acEnt as AttributeDefinition;
                                            acAttDef.WidthFactor = widthFactor;
                                            break;

                                        // For a block reference only its attribute references
                                        // change. The entities in the block definition keep their
                                        // own settings, and a block without attributes is left as
                                        // it was.
                                        case "INSERT":
                                            BlockReference acBlkRef = acEnt as BlockReference;
                                            AttributeCollection attCol = acBlkRef.AttributeCollection;
                                            foreach (ObjectId objAttId in attCol)
                                            {
                                                AttributeReference acAttRef = tran.GetObject(objAttId, OpenMode.ForWrite) as AttributeReference;
                                                acAttRef.WidthFactor = widthFactor;
                                            }
                                            break;
                                    }
                                }
                            }
                            tran.Commit();
                        }
                    }
                }
            }
            catch (System.Exception exc)
            {
                // Any failure from the prompts or the transaction ends here, after the transaction
                // has been disposed without a commit.
                MessageBox.Show(exc.Message, "Error", MessageBoxButtons.OK);
                System.Diagnostics.Debug.Write(exc.Message);
            }
        }

        //Coordenadas_con_Cruceta_(Configurar)
        [CommandMethod("TCAZ_GRID_XY_CONFIG")]
        public void GridXY_Config()
        {
            ClassLicenseToolcaz.ToolcazIsLogin();
            if (!ClassLicenseToolcaz.ToolcazAccountIsFree())
                return;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            // The settings form runs modally inside a document lock, and the lock is released when
            // ShowDialog returns.
            using (doc.LockDocument())
            {
                frmGridXY frmGridXY = new frmGridXY();
                frmGridXY.ShowDialog();
            }
        }

        //Coordenadas_con_Cruceta_en_todo_el_Dibujo
        [CommandMethod("TCAZ_GRID_XY")]
        public void GridXY()
        {
            ClassLicenseToolcaz.ToolcazIsLogin();
            if (!ClassLicenseToolcaz.ToolcazAccountIsFree())
                return;
            Document doc = Application.DocumentManager.MdiActiveDocument;

            Database db = doc.Database;

            Editor ed = doc.Editor;

            try
            {
                // All grid settings are read before any prompt. A value that Convert cannot turn
                // into a number throws into the alert at the end before anything is drawn.
                // GridXY_NumBox goes through ToInt16, so a count above 32767 fails the same way.
                double gridXYHeightText = Convert.ToDouble(ClassLicenseToolcaz.GetKeyRegistryWin("GridXY_HText"));
                double gridXYTextWidthFactor = Convert.ToDouble(ClassLicenseToolcaz.GetKeyRegistryWin("GridXY_TextWidthFactor"));
                double gridXYGridStep = Convert.ToDouble(ClassLicenseToolcaz.GetKeyRegistryWin("GridXY_Box"));
                int gridXYGridSize = Convert.ToInt16(ClassLicenseToolcaz.GetKeyRegistryWin("GridXY_NumBox"));
                string gridXYTextFormat = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("GridXY_Format"));
                string gridXYTextPrefixX = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("GridXY_PrefixX"));
                string gridXYTextPrefixY = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("GridXY_PrefixY"));

                bool setPropLayer = Convert.ToBoolean(ClassLicenseToolcaz.GetKeyRegistryWin("GralSetPropLayer"));

                #region ValidLayer

                string msg = string.Empty;

                string layername = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("GridXY_Layer"));
                string styLayer = string.Empty;

                int counter = 0;
                // The layer setting is split on ';' and its pieces are stored as Propiedad1,
                // Propiedad2 and so on. Only the first piece (the layer) and the third (the
                // linetype) are checked. For "GRID;7;DASHED" both GRID and DASHED must exist. A
                // string with fewer than three pieces makes the Propiedad3 lookup yield null,
                // which skips the linetype check.
                string[] wrld = layername.Split(';');
                var layers_props = new System.Collections.Generic.Dictionary<string, string>();

                foreach (string wor in wrld)
                {
                    counter++;
                    layers_props.Add("Propiedad" + counter.ToString(), wor);
                }

                layers_props.TryGetValue("Propiedad1", out styLayer);
                if (!ClassAutocad.HasLayer(styLayer))
                {
                    msg = msg + "\n* El layer " + styLayer + ".";
                }

                layers_props.TryGetValue("Propiedad3", out styLayer);
                if (string.IsNullOrEmpty(styLayer) == false && !ClassAutocad.HasLineType(styLayer))
                {
                    msg = msg + "\n* El tipo de línea " + styLayer + ".";
                }

                // Both missing names are gathered before the single dialog, so the user sees every
                // problem at once and the command ends before the point prompt.
                if (msg != string.Empty)
                {
                    msg = "Los siguientes elementos no existen en el dibujo actual: \n" + msg;
                    MessageBox.Show(msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                #endregion ValidLayer

                using (DocumentLock doclock = doc.LockDocument())
                {
                    // The point is asked inside the open transaction. A cancel throws, the catch
                    // shows its message, and the disposed transaction leaves neither the text
                    // style nor the grid in the drawing.
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        // Request object to be selected in the drawing area
                        PromptPointResult pointResult;
                        PromptPointOptions ptOptions = new PromptPointOptions("");
                        ptOptions.Message = string.Format("\nEspecificar las coordenadas de la cruceta XY: ");
                        pointResult = doc.Editor.GetPoint(ptOptions);
                        Point3d ptPoint = pointResult.Value;
                        if (pointResult.Status == PromptStatus.Cancel) throw new System.Exception("Cancelado por el usuario");

                        // Both coordinates snap to the nearest multiple of 100. For X = 1234.6, it
                        // rounds to 1235, then 12.35 rounds to 12, giving 1200. Math.Round sends
                        // halves to the even neighbour, so 1250 gives 1200 and 1350 gives 1400.
                        double eX = Math.Round(Math.Round(ptPoint.X) / 100) * 100;

                        double nY = Math.Round(Math.Round(ptPoint.Y) / 100) * 100;

                        // Open the Block table for read
                        BlockTable acBlkTbl;
                        acBlkTbl = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);

                        // Open the Block table record Model space for write
                        BlockTableRecord acBlkTblRec;
                        // Model space is opened for write because every line and label of the grid
                        // is appended to it.
                        acBlkTblRec = tr.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                        // Open the Text style table for read
                        TextStyleTable textTable = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForRead);
                        // The ROMANS_2 style with the romans.shx font is created only when the
                        // drawing lacks it, so later runs reuse it. The table is upgraded to write
                        // just for that add.
                        if (!textTable.Has("ROMANS_2"))
                        {
                            textTable.UpgradeOpen();
                            TextStyleTableRecord newTextRecord = new TextStyleTableRecord
                            {
                                Name = "ROMANS_2",
                                FileName = "romans.shx"
                            };
                            textTable.Add(newTextRecord);
                            tr.AddNewlyCreatedDBObject(newTextRecord, true);
                        }
                        ObjectId fontStyleId = textTable["ROMANS_2"];

                        // The loop runs NumBox + 1 times, drawing one line more than there are
                        // boxes in each direction. With NumBox 4 and step 100 from (1200, 3400),
                        // the horizontal lines sit at Y 3400, 3500 ... 3800 and the vertical lines
                        // at X 1200 ... 1600. Each line is 400 long, so the grid covers a 400 by
                        // 400 square.
                        for (int i = 0; i < gridXYGridSize + 1; i++)
                        {
                            // Create a Polyline for horizontal line
                            Polyline acPoly = new Polyline();
                            acPoly.SetDatabaseDefaults();
                            acPoly.AddVertexAt(0, new Point2d(eX, nY + i * gridXYGridStep), 0, 0, 0);
                            acPoly.AddVertexAt(1, new Point2d(eX + gridXYGridSize * gridXYGridStep, nY + i * gridXYGridStep), 0, 0, 0);

                            // Add the new object to the block table record and the transaction
                            acBlkTblRec.AppendEntity(acPoly);
                            tr.AddNewlyCreatedDBObject(acPoly, true);

                            // Establece las propiedades del layer
                            ClassAutocad.SetLayerProperties(acPoly, layername, setPropLayer);

                            //DBText para la coordenada
                            DBText dbText = new DBText();
                            dbText.SetDatabaseDefaults();
                            dbText.TextStyleId = fontStyleId;
                            dbText.HorizontalMode = TextHorizontalMode.TextLeft;
                            // The left Y label starts one third of the text height right of the
                            // grid's left edge and one third above its line, so it touches
                            // neither.
                            dbText.Position = new Point3d(eX + gridXYHeightText / 3, nY + i * gridXYGridStep + gridXYHeightText / 3, 0);
                            dbText.Height = gridXYHeightText;
                            // The label is the prefix followed by the coordinate formatted with
                            // the .NET format string from GridXY_Format. With format "0.00" and
                            // prefix "N ", the line at 3500 reads N 3500.00.
                            dbText.TextString = gridXYTextPrefixY + (nY + i * gridXYGridStep).ToString(gridXYTextFormat);
                            dbText.WidthFactor = gridXYTextWidthFactor;

                            // Add the new object to the block table record and the transaction
                            acBlkTblRec.AppendEntity(dbText);
                            tr.AddNewlyCreatedDBObject(dbText, true);

                            // Establece las propiedades del layer
                            ClassAutocad.SetLayerProperties(dbText, layername, setPropLayer);

                            //DBText para la coordenada
                            DBText dbText2;
                            dbText2 = new DBText();
                            dbText2.SetDatabaseDefaults();
                            dbText2.TextStyleId = fontStyleId;
                            // Right-aligned text is placed by its alignment point, so Position and
                            // AlignmentPoint get the same point. The label ends one third of the
                            // text height inside the grid's right edge.
                            dbText2.HorizontalMode = TextHorizontalMode.TextRight;
                            dbText2.Position = new Point3d(eX + (gridXYGridSize * gridXYGridStep) - (gridXYHeightText / 3), nY + i * gridXYGridStep + gridXYHeightText / 3, 0);
                            dbText2.AlignmentPoint = new Point3d(eX + (gridXYGridSize * gridXYGridStep) - (gridXYHeightText / 3), nY + i * gridXYGridStep + gridXYHeightText / 3, 0);
                            dbText2.Height = gridXYHeightText;
                            dbText2.TextString = gridXYTextPrefixY + (nY + i * gridXYGridStep).ToString(gridXYTextFormat);
                            dbText2.WidthFactor = gridXYTextWidthFactor;

                            // Add the new object to the block table record and the transaction
                            acBlkTblRec.AppendEntity(dbText2);
                            tr.AddNewlyCreatedDBObject(dbText2, true);

                            // Establece las propiedades del layer
                            ClassAutocad.SetLayerProperties(dbText2, layername, setPropLayer);

                            // Create a Polyline for vertical line
                            Polyline acPoly2 = new Polyline();
                            acPoly2.SetDatabaseDefaults();
                            acPoly2.AddVertexAt(0, new Point2d(eX + i * gridXYGridStep, nY), 0, 0, 0);
                            acPoly2.AddVertexAt(1, new Point2d(eX + i * gridXYGridStep, nY + gridXYGridSize * gridXYGridStep), 0, 0, 0);

                            // Add the new object to the block table record and the transaction
                            acBlkTblRec.AppendEntity(acPoly2);
                            tr.AddNewlyCreatedDBObject(acPoly2, true);

                            // Establece las propiedades del layer
                            ClassAutocad.SetLayerProperties(acPoly2, layername, setPropLayer);

                            //DBText para la coordenada
                            DBText dbText3 = new DBText();
                            dbText3.SetDatabaseDefaults();
                            dbText3.TextStyleId = fontStyleId;
                            dbText3.HorizontalMode = TextHorizontalMode.TextLeft;
                            // X labels are turned 90 degrees so they read along their vertical
                            // line. The bottom one starts one third of the text height above the
                            // lower edge and one third to the left of its line.
                            dbText3.Position = new Point3d((eX + i * gridXYGridStep) - gridXYHeightText / 3, nY + (gridXYHeightText / 3), 0);
                            dbText3.Rotation = Math.PI / 2;
                            dbText3.Height = gridXYHeightText;
                            dbText3.TextString = gridXYTextPrefixX + (eX + i * gridXYGridStep).ToString(gridXYTextFormat);
                            dbText3.WidthFactor = gridXYTextWidthFactor;

                            // Add the new object to the block table record and the transaction
                            acBlkTblRec.AppendEntity(dbText3);
                            tr.AddNewlyCreatedDBObject(dbText3, true);

                            // Establece las propiedades del layer
                            ClassAutocad.SetLayerProperties(dbText3, layername, setPropLayer);

                            //DBText para la coordenada
                            DBText dbText4 = new DBText();
                            dbText4.SetDatabaseDefaults();
                            dbText4.TextStyleId = fontStyleId;
                            dbText4.HorizontalMode = TextHorizontalMode.TextRight;
                            // The top X label is right-aligned at one third of the text height
                            // below the upper edge, so the rotated text ends inside the grid.
                            dbText4.Position = new Point3d((eX + i * gridXYGridStep) - gridXYHeightText / 3, nY + (gridXYGridSize * gridXYGridStep) - (gridXYHeightText / 3), 0);
                            dbText4.AlignmentPoint = new Point3d((eX + i * gridXYGridStep) - gridXYHeightText / 3, nY + (gridXYGridSize * gridXYGridStep) - (gridXYHeightText / 3), 0);
                            dbText4.Rotation = Math.PI / 2;
                            dbText4.Height = gridXYHeightText;
                            dbText4.TextString = gridXYTextPrefixX + (eX + i * gridXYGridStep).ToString(gridXYTextFormat);
                            dbText4.WidthFactor = gridXYTextWidthFactor;

                            // Add the new object to the block table record and the transaction
                            acBlkTblRec.AppendEntity(dbText4);
                            tr.AddNewlyCreatedDBObject(dbText4, true);

                            // Establece las propiedades del layer
                            ClassAutocad.SetLayerProperties(dbText4, layername, setPropLayer);
                        }

                        tr.Commit();
                    }
                }
            }
            catch (System.Exception exc)
            {
                Application.ShowAlertDialog(exc.Message);
            }
        }

        //Bloque_con_Cruceta_(Configurar)
        [CommandMethod("TCAZ_CROSS_XY_CONFIG")]
        public void CrossXY_Config()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                frmCrossXY frmCrossXY = new frmCrossXY();
                frmCrossXY.ShowDialog();
            }
        }

        //Bloque_con_Cruceta
        [CommandMethod("TCAZ_CROSS_XY")]
        public void CrossXY()
        {
            ClassLicenseToolcaz.ToolcazIsLogin();
            if (!ClassLicenseToolcaz.ToolcazAccountIsFree())
                return;
            Document doc = Application.DocumentManager.MdiActiveDocument;

            Database db = doc.Database;

            Editor ed = doc.Editor;

            // The block name is read and checked first. A missing block ends the command with a
            // dialog and a command-line message before the layer check runs.
            string acBckName = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("CrossXY_BckName"));

            #region Nombre Bloque

            if (ClassAutocad.HasBlock(acBckName) == false)
            {
                MessageBox.Show("El bloque (" + acBckName + ") no existe en el archivo", "Error", MessageBoxButtons.OK);
                ed.WriteMessage("El bloque (" + acBckName + ") no existe en el archivo");
                return;
            }

            #region ValidLayer

            string msg = string.Empty;

            // This is the same check as in GridXY: the first ';' piece must name an existing
            // layer, and a non-empty third piece must name an existing linetype.
            string layername = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("CrossXY_BckLayer"));
            string styLayer = string.Empty;

            int counter = 0;
            string[] wrld = layername.Split(';');
            var layers_props = new System.Collections.Generic.Dictionary<string, string>();

            foreach (string wor in wrld)
            {
                counter++;
                layers_props.Add("Propiedad" + counter.ToString(), wor);
            }

            layers_props.TryGetValue("Propiedad1", out styLayer);
            if (!ClassAutocad.HasLayer(styLayer))
            {
                msg = msg + "\n* El layer " + styLayer + ".";
            }

            layers_props.TryGetValue("Propiedad3", out styLayer);
            if (string.IsNullOrEmpty(styLayer) == false && !ClassAutocad.HasLineType(styLayer))
            {
                msg = msg + "\n* El tipo de línea " + styLayer + ".";
            }

            if (msg != string.Empty)
            {
                msg = "Los siguientes elementos no existen en el dibujo actual: \n" + msg;
                MessageBox.Show(msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            #endregion ValidLayer

            double blockScale = Convert.ToDouble(ClassLicenseToolcaz.GetKeyRegistryWin("CrossXY_BckScale"));
            double textWidthFactor = Convert.ToDouble(ClassLicenseToolcaz.GetKeyRegistryWin("CrossXY_TextWidthFactor"));

            string textFormat = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("CrossXY_TextFormat"));

            bool setPropLayer = Convert.ToBoolean(ClassLicenseToolcaz.GetKeyRegistryWin("GralSetPropLayer"));

            #endregion Nombre Bloque

            using (doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // Request object to be selected in the drawing area
                    PromptPointResult pointResult;
                    PromptPointOptions ptOptions = new PromptPointOptions("");
                    ptOptions.Message = string.Format("\nEspecificar las coordenadas de la cruceta XY: ");
                    pointResult = doc.Editor.GetPoint(ptOptions);
                    Point3d ptPoint = pointResult.Value;
                    // Escape ends the command here; the transaction is disposed without commit.
                    if (pointResult.Status == PromptStatus.Cancel) return;

                    // Here coordinates snap to the nearest multiple of 10, not 100 as in GridXY.
                    // 1234.6 rounds to 1235, then 123.5 rounds to the even 124, giving 1240. The
                    // snapped values, not the picked point, place the block and fill its labels.
                    double eX = Math.Round(Math.Round(ptPoint.X) / 10) * 10;
                    string eXConvert = ClassUtility.Utilities.ConvertToPersonalFormat(eX.ToString(), textFormat).Item2;

                    double nY = Math.Round(Math.Round(ptPoint.Y) / 10) * 10;
                    string nYConvert = ClassUtility.Utilities.ConvertToPersonalFormat(nY.ToString(), textFormat).Item2;

                    ptPoint = new Point3d(eX, nY, 0);

                    // Open the Block table for read
                    BlockTable acBlkTbl;
                    acBlkTbl = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);

                    // Open the Block table record Model space for write
                    BlockTableRecord acBlkTblRec;
                    acBlkTblRec = tr.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                    // Get the block table record for our block
                    BlockTableRecord blockTableRecord = (BlockTableRecord)tr.GetObject(acBlkTbl[acBckName], OpenMode.ForRead);

                    // Get the RegAppTable for our XData
                    RegAppTable acRegAppTbl = (RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForRead, false);

                    using (BlockReference acBlkRef = new BlockReference(ptPoint, blockTableRecord.ObjectId))
                    {
                        // A Scale3d built from one value scales X, Y and Z alike by the
                        // CrossXY_BckScale setting.
                        acBlkRef.ScaleFactors = new Scale3d(blockScale);

                        // Add the new object to the block table record and the transaction
                        acBlkTblRec.AppendEntity(acBlkRef);
                        tr.AddNewlyCreatedDBObject(acBlkRef, true);

                        // Loop through the block's attribute defs, adding
                        // correspondings references to our block reference
                        int attributeIndex = 0;
                        Entity blockEntity;
                        // Attribute definitions are visited in the order the block definition
                        // holds them, and constant ones get no reference. The first non-constant
                        // one receives the easting with " E", and every later one the northing
                        // with " N". A block with three such attributes therefore shows X, Y, Y.
                        foreach (ObjectId id in blockTableRecord)
                        {
                            // ObjectId.GetObject opens through the transaction in progress, so the
                            // object is released when tr ends.
                            DBObject obj = id.GetObject(OpenMode.ForRead);

                            AttributeDefinition attDef = obj as AttributeDefinition;
                            if (attDef != null && !attDef.Constant)
                            {
                                using (AttributeReference attRef = new AttributeReference())
                                {
                                    // Set the location, rotation, height, etc.  from the attDef
                                    attRef.SetAttributeFromBlock(attDef, acBlkRef.BlockTransform);

                                    attRef.WidthFactor = textWidthFactor;
                                    if (attributeIndex == 0)
                                        attRef.TextString = eXConvert + " E";
                                    else
                                        attRef.TextString = nYConvert + " N";

                                    // Add the attribute reference to the block reference
                                    acBlkRef.AttributeCollection.AppendAttribute(attRef);
                                    // The attribute is added to the transaction right after it
                                    // joins the reference, so the commit keeps both together.
                                    tr.AddNewlyCreatedDBObject(attRef, true);

                                    attributeIndex++;
                                }
                            }
                        }

                        // The reference is fetched again through tr for write before its XData and
                        // layer are set by the ClassAutocad helpers.
                        blockEntity = tr.GetObject(acBlkRef.ObjectId, OpenMode.ForWrite) as Entity;

                        // Set the XData on our entity
                        ClassAutocad.SetXData(tr, blockEntity, "CruceCoord", acRegAppTbl);
                        // Establece las propiedades del layer
                        ClassAutocad.SetLayerProperties(blockEntity, layername, setPropLayer);
                    }

                    tr.Commit();
                }
            }
        }

        #region DrawNet

        // Network drawing with topology: nodes are references of the configured block tagged with
        // their ID under "Caldaria"; links are polylines tagged "ID;from=<node>;to=<node>".

        //Configuracion_dibujo_de_redes
        [CommandMethod("TCAZ_DRAWNET_SET")]
        public void DrawNet_Config()
        {
            ClassLicenseToolcaz.ToolcazIsLogin();
            if (!ClassLicenseToolcaz.ToolcazAccountIsFree())
                return;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                frmDrawNet frmDrawNet = new frmDrawNet();
                frmDrawNet.ShowDialog();
            }
        }

        //Dibujar_nodo
        [CommandMethod("TCAZ_DRAWNET_NODE")]
        public void DrawNet_Node()
        {
            ClassLicenseToolcaz.ToolcazIsLogin();
            if (!ClassLicenseToolcaz.ToolcazAccountIsFree())
                return;
            Document doc = Application.DocumentManager.MdiActiveDocument;

            Database db = doc.Database;

            Editor ed = doc.Editor;

            try
            {
                // The block name and the node layer are checked first. If either is missing,
                // DrawNet_Exist shows what is absent and the command ends before any prompt.
                if (!DrawNet_Exist(Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("DrawNet_BckName")), Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("DrawNet_BckLayer"))))
                    return;

                PromptPointResult pointResult = ed.GetPoint(new PromptPointOptions("\nEspecificar la ubicación del nodo: "));
                if (pointResult.Status != PromptStatus.OK) return;

                // Both prompts come before the lock and the transaction, so a cancel or an ID made
                // only of spaces leaves nothing to undo. Spaces inside the ID are kept and the
                // ends are trimmed. An ID already used by another node is accepted, and
                // TCAZ_DRAWNET_LINK later refuses to join two nodes that share it.
                PromptResult acId = ed.GetString(new PromptStringOptions("\nID del nodo: ") { AllowSpaces = true });
                if (acId.Status != PromptStatus.OK || acId.StringResult.Trim() == "") return;

                using (doc.LockDocument())
                {
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        DrawNet_InsertNode(tr, db, pointResult.Value, acId.StringResult.Trim());
                        tr.Commit();
                    }
                }
            }
            catch (System.Exception exc)
            {
                MessageBox.Show(exc.Message, "Error", MessageBoxButtons.OK);
            }
        }

        //Dibujar_tramo
        [CommandMethod("TCAZ_DRAWNET_LINK")]
        public void DrawNet_Link()
        {
            ClassLicenseToolcaz.ToolcazIsLogin();
            if (!ClassLicenseToolcaz.ToolcazAccountIsFree())
                return;
            Document doc = Application.DocumentManager.MdiActiveDocument;

            Database db = doc.Database;

            Editor ed = doc.Editor;

            try
            {
                // Only the link layer is validated here. The node block is recognised later
                // through DrawNet_NodeId when each end is picked.
                string layername = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("DrawNet_LinkLayer"));
                if (!DrawNet_Exist(null, layername)) return;
                bool setPropLayer = Convert.ToBoolean(ClassLicenseToolcaz.GetKeyRegistryWin("GralSetPropLayer"));

                using (doc.LockDocument())
                {
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        // Both ends must be nodes drawn by TCAZ_DRAWNET_NODE; any other pick is refused.
                        string[] ids = new string[2];
                        Point3d[] ends = new Point3d[2];
                        // Two picks are made, start then end. The start node becomes the first
                        // vertex and supplies the from= value; the end node supplies to=.
                        for (int i = 0; i < 2; i++)
                        {
                            PromptEntityResult acPick = ed.GetEntity(i == 0 ? "\nSeleccionar el nodo inicial del tramo: " : "\nSeleccionar el nodo final del tramo: ");
                            if (acPick.Status != PromptStatus.OK) return;

                            Entity acEnt = tr.GetObject(acPick.ObjectId, OpenMode.ForRead) as Entity;
                            ids[i] = DrawNet_NodeId(acEnt);
                            if (ids[i] == null)
                            {
                                MessageBox.Show("El objeto seleccionado no es un nodo dibujado con TOOLCAZ (TCAZ_DRAWNET_NODE)", "Error", MessageBoxButtons.OK);
                                return;
                            }
                            // The cast cannot fail, since DrawNet_NodeId returns an ID only for
                            // block references. The link joins the insertion points of the two
                            // blocks.
                            ends[i] = ((BlockReference)acEnt).Position;
                        }
                        // Comparing IDs rather than objects refuses both picking one node twice
                        // and joining two different blocks that carry the same ID.
                        if (ids[0] == ids[1])
                        {
                            MessageBox.Show("El tramo debe unir dos nodos distintos", "Error", MessageBoxButtons.OK);
                            return;
                        }

                        BlockTable acBlkTbl = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                        BlockTableRecord acBlkTblRec = tr.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                        RegAppTable acRegAppTbl = (RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForRead, false);

                        Polyline acPoly = new Polyline();
                        acPoly.SetDatabaseDefaults();
                        // Only X and Y of each node position are used, so the polyline runs
                        // straight between the two insertion points with no inner vertices.
                        acPoly.AddVertexAt(0, new Point2d(ends[0].X, ends[0].Y), 0, 0, 0);
                        acPoly.AddVertexAt(1, new Point2d(ends[1].X, ends[1].Y), 0, 0, 0);
                        acBlkTblRec.AppendEntity(acPoly);
                        tr.AddNewlyCreatedDBObject(acPoly, true);

                        // The link is named by its nodes, as TCAZ_CAD_TO_EPANET names links; the
                        // node IDs follow as key=value, read back with GetPropertyXData.
                        ClassAutocad.SetXData(tr, acPoly, ids[0] + "-" + ids[1], acRegAppTbl);
                        // For nodes P1 and P2, the link is tagged P1-P2, and then from=P1 and
                        // to=P2 are added through ConcatenateXData.
                        ClassAutocad.ConcatenateXData(tr, acPoly, "from=" + ids[0], acRegAppTbl);
                        ClassAutocad.ConcatenateXData(tr, acPoly, "to=" + ids[1], acRegAppTbl);
                        ClassAutocad.SetLayerProperties(acPoly, layername, setPropLayer);

                        // Any return before this line, such as a bad pick or a cancel, disposes
                        // the transaction uncommitted, so no polyline is left behind.
                        tr.Commit();
                    }
                }
            }
            catch (System.Exception exc)
            {
                MessageBox.Show(exc.Message, "Error", MessageBoxButtons.OK);
            }
        }

        //Exportar_topologia_a_Excel
        [CommandMethod("TCAZ_DRAWNET_XLS")]
        public void DrawNet_Xls()
        {
            ClassLicenseToolcaz.ToolcazIsLogin();
            if (!ClassLicenseToolcaz.ToolcazAccountIsFree())
                return;
            Document doc = Application.DocumentManager.MdiActiveDocument;

            Database db = doc.Database;

            Editor ed = doc.Editor;

            // A default ClassOLEDB is created before the try, so the finally block has an object
            // to close even when the command ends at the selection or file prompt.
            var connexcel = new ClassOLEDB();
            try
            {
                // Block references and 2D polylines tagged by TOOLCAZ; the nodes and links among
                // them are told apart below.
                TypedValue[] filterList = new TypedValue[] {
                new TypedValue((int)DxfCode.ExtendedDataRegAppName, ClassAutocad.xData),
                new TypedValue((int)DxfCode.Operator, "<or"), //Options
                    new TypedValue((int)DxfCode.Start, "INSERT"),
                    new TypedValue((int)DxfCode.Start, "LWPOLYLINE"),
                new TypedValue((int)DxfCode.Operator, "or>"), //End
            };
                // The application-name group keeps untagged objects out of the pick. A non-OK
                // status ends the command before any file is touched.
                PromptSelectionResult lres = ed.GetSelection(new SelectionFilter(filterList));
                if (lres.Status != PromptStatus.OK) return;

                var dlgfile = new SaveFileDialog()
                {
                    FileName = "DRAWNET_Toolcaz.xlsx",
                    Filter = "Excel File | *.xlsx",
                };
                if (dlgfile.ShowDialog() != DialogResult.OK) return;
                // A file already at the chosen path is deleted, so the workbook is created fresh
                // with the three sheets below.
                if (System.IO.File.Exists(dlgfile.FileName)) System.IO.File.Delete(dlgfile.FileName);

                connexcel = new ClassOLEDB(dlgfile.FileName, ClassOLEDB.ModeFile.fileCreate);
                if (connexcel.IsError) return;

                // The sheets and columns TCAZ_WFLOOR reads.
                connexcel.ExecuteCommand("create table BLOCKS (ID varchar, X_COORD number, Y_COORD number, ELEVATION number, BCK_NAME varchar, BCK_LAYER varchar, BCK_ATTS varchar)");
                connexcel.ExecuteCommand("create table POLYLINES (ID varchar, ID_FROM varchar, ID_TO varchar, LAYER_PLAN varchar, MID_BCK_NAME varchar, MID_BCK_LAYER varchar, MID_BCK_ATTS varchar)");
                connexcel.ExecuteCommand("create table VERTICES (ID varchar, INDEX_V integer, X_COORD number, Y_COORD number, ELEVATION number)");

                // These counters feed the closing message. They count rows written, not objects
                // selected, because unrecognised objects are skipped.
                int numNodes = 0, numLinks = 0;
                using (Transaction tran = db.TransactionManager.StartTransaction())
                {
                    RegAppTable acRegAppTbl = (RegAppTable)tran.GetObject(db.RegAppTableId, OpenMode.ForRead, false);
                    foreach (SelectedObject acSSObj in lres.Value)
                    {
                        // The export only reads. Each object is opened for read, and the switch
                        // uses the same DXF names as the selection filter.
                        var acEnt = tran.GetObject(acSSObj.ObjectId, OpenMode.ForRead) as Entity;
                        switch (RXObject.GetClass(acEnt.GetType()).DxfName)
                        {
                            case "INSERT":
                                // A tagged block that is not the configured node block gives a
                                // null ID and is skipped. For the others, BCK_ATTS holds every
                                // attribute text joined by ';', and ELEVATION holds the insertion
                                // Z.
                                string nodeId = DrawNet_NodeId(acEnt);
                                if (nodeId == null) break;
                                BlockReference acBlkRef = acEnt as BlockReference;
                                string atts = string.Join(";", acBlkRef.AttributeCollection.Cast<ObjectId>().Select(objAttId => ((AttributeReference)tran.GetObject(objAttId, OpenMode.ForRead)).TextString));
                                connexcel.ExecuteCommand("insert into BLOCKS values(?, ?, ?, ?, ?, ?, ?)",
                                    nodeId, acBlkRef.Position.X, acBlkRef.Position.Y, acBlkRef.Position.Z, acBlkRef.Name, acBlkRef.Layer, atts);
                                numNodes++;
                                break;

                            case "LWPOLYLINE":
                                string idFrom = ClassAutocad.GetPropertyXData(tran, acEnt, acRegAppTbl, ClassAutocad.EPAModel_Property.node_from);
                                string idTo = ClassAutocad.GetPropertyXData(tran, acEnt, acRegAppTbl, ClassAutocad.EPAModel_Property.node_to);
                                // A polyline for which either node property comes back empty is
                                // not written. The link ID is the part of its tag before the first
                                // ';'.
                                if (idFrom == "" || idTo == "") break;
                                Polyline acPoly = acEnt as Polyline;
                                string linkId = DrawNet_XData(acEnt).Split(';')[0];
                                // Only ID, ID_FROM, ID_TO and LAYER_PLAN are filled, so the
                                // MID_BCK columns stay empty. A link drawn by TCAZ_DRAWNET_LINK
                                // has two vertices and adds no VERTICES rows. A four-vertex
                                // polyline adds rows with INDEX_V 1 and 2, each at the polyline's
                                // single elevation.
                                connexcel.ExecuteCommand("insert into POLYLINES (ID, ID_FROM, ID_TO, LAYER_PLAN) values(?, ?, ?, ?)", linkId, idFrom, idTo, acPoly.Layer);
                                // The end vertices are the nodes; only the inner ones are listed.
                                for (int i = 1; i < acPoly.NumberOfVertices - 1; i++)
                                    connexcel.ExecuteCommand("insert into VERTICES values(?, ?, ?, ?, ?)",
                                        linkId, i, acPoly.GetPoint2dAt(i).X, acPoly.GetPoint2dAt(i).Y, acPoly.Elevation);
                                numLinks++;
                                break;
                        }
                    }
                    // Nothing was modified; the transaction only served to open the selected
                    // objects and the regapp table.
                    tran.Commit();
                }

                // The summary appears only when the connection reports no error after all inserts.
                if (!connexcel.IsError)
                    MessageBox.Show("Topología exportada: " + numNodes + " nodos y " + numLinks + " tramos", "Exportar topología", MessageBoxButtons.OK);
            }
            catch (System.Exception exc)
            {
                MessageBox.Show(exc.Message, "Error", MessageBoxButtons.OK);
            }
            finally
            {
                // The connection is closed on every way out of the try, including the early
                // returns.
                connexcel.CloseConnection();
            }
        }

        //Convertir_texto_a_nodo
        [CommandMethod("TCAZ_TEXT_TO_BLOCK")]
        public void TextToBlock()
        {
            ClassLicenseToolcaz.ToolcazIsLogin();
            if (!ClassLicenseToolcaz.ToolcazAccountIsFree())
                return;
            Document doc = Application.DocumentManager.MdiActiveDocument;

            Database db = doc.Database;

            Editor ed = doc.Editor;

            try
            {
                // This is the same check as in TCAZ_DRAWNET_NODE, because each converted object
                // becomes a node through DrawNet_InsertNode.
                if (!DrawNet_Exist(Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("DrawNet_BckName")), Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("DrawNet_BckLayer"))))
                    return;

                // Text, multiline text, attribute definitions and block references are accepted.
                // Each one that carries text becomes a new node at its insertion point, while the
                // source objects are only read and stay in the drawing.
                TypedValue[] filterList = new TypedValue[] {
                new TypedValue((int)DxfCode.Operator, "<or"), //Options
                    new TypedValue((int)DxfCode.Start, "INSERT"), // Bloques
                    new TypedValue((int)DxfCode.Start, "TEXT"), // Textos
                    new TypedValue((int)DxfCode.Start, "MTEXT"), // Textos múltiples
                    new TypedValue((int)DxfCode.Start, "ATTDEF"), // Texto de la definicion de bloques
                new TypedValue((int)DxfCode.Operator, "or>"), //End
            };
                PromptSelectionResult lres = ed.GetSelection(new SelectionFilter(filterList));
                if (lres.Status != PromptStatus.OK) return;

                int numNodes = 0;
                using (DocumentLock acLckDoc = doc.LockDocument())
                {
                    using (Transaction tran = db.TransactionManager.StartTransaction())
                    {
                        foreach (SelectedObject acSSObj in lres.Value)
                        {
                            var acEnt = tran.GetObject(acSSObj.ObjectId, OpenMode.ForRead) as Entity;
                            Point3d ptPoint = Point3d.Origin;
                            string id = string.Empty;

                            switch (RXObject.GetClass(acEnt.GetType()).DxfName)
                            {
                                case "TEXT":
                                    DBText acDBText = acEnt as DBText;
                                    ptPoint = acDBText.Position;
                                    id = acDBText.TextString;
                                    break;

                                case "MTEXT":
                                    MText acMText = acEnt as MText;
                                    // MText.Text gives the content without formatting codes, and
                                    // Location is its insertion point.
                                    ptPoint = acMText.Location;
                                    id = acMText.Text;
                                    break;

                                // Outside a block an attribute definition shows its tag.
                                case "ATTDEF":
                                    AttributeDefinition acAttDef = acEnt as AttributeDefinition;
                                    ptPoint = acAttDef.Position;
                                    id = acAttDef.Tag;
                                    break;

                                // A block reference gives the text of its first attribute.
                                case "INSERT":
                                    BlockReference acBlkRef = acEnt as BlockReference;
                                    ptPoint = acBlkRef.Position;
                                    foreach (ObjectId objAttId in acBlkRef.AttributeCollection)
                                    {
                                        // The inner break keeps only the first attribute's text,
                                        // and a block without attributes leaves id empty. Picking
                                        // an existing node block yields a second node with the
                                        // same ID at the same point.
                                        id = ((AttributeReference)tran.GetObject(objAttId, OpenMode.ForRead)).TextString;
                                        break;
                                    }
                                    break;
                            }

                            // Objects without text give no node.
                            if (id.Trim() == "") continue;
                            // The trimmed text becomes the node ID. All nodes go into the one
                            // transaction, so a failure on any object adds none of them.
                            DrawNet_InsertNode(tran, db, ptPoint, id.Trim());
                            numNodes++;
                        }
                        tran.Commit();
                    }
                }
                ed.WriteMessage("\n{0} nodos dibujados.", numNodes);
            }
            catch (System.Exception exc)
            {
                MessageBox.Show(exc.Message, "Error", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Tells, as TCAZ_CROSS_XY does, whether the block (null: not checked) and the layers and
        /// linetypes of the layer strings ("layer;color;linetype;weight") exist in the drawing.
        /// </summary>
        static bool DrawNet_Exist(string acBckName, params string[] layerStrings)
        {
            // Missing names are collected so one dialog lists them all, and the return value tells
            // the caller whether to go on. "NET;3;DASHED" checks the layer NET and the linetype
            // DASHED, while "NET" alone checks only the layer.
            string msg = string.Empty;
            if (acBckName != null && !ClassAutocad.HasBlock(acBckName))
                msg = msg + "\n* El bloque " + acBckName + ".";
            foreach (string layerString in layerStrings)
            {
                string[] layerFields = layerString.Split(';');
                if (!ClassAutocad.HasLayer(layerFields[0]))
                    msg = msg + "\n* El layer " + layerFields[0] + ".";
                // The length test lets a layer string with fewer than three pieces, or an empty
                // third piece, skip the linetype check.
                if (layerFields.Length > 2 && layerFields[2] != "" && !ClassAutocad.HasLineType(layerFields[2]))
                    msg = msg + "\n* El tipo de línea " + layerFields[2] + ".";
            }
            if (msg == string.Empty) return true;

            MessageBox.Show("Los siguientes elementos no existen en el dibujo actual (ver TCAZ_DRAWNET_SET): \n" + msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }

        /// <summary>
        /// Inserts the configured node block at the point with the ID in its first attribute, tags
        /// it with the ID and puts it on the node layer, as TCAZ_CROSS_XY does.
        /// </summary>
        static void DrawNet_InsertNode(Transaction tr, Database db, Point3d ptPoint, string id)
        {
            // Settings are read anew on each call, so TCAZ_TEXT_TO_BLOCK rereads them for every
            // node. The block lookup by name throws for a missing block; both callers check it
            // with DrawNet_Exist first.
            string acBckName = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("DrawNet_BckName"));
            string layername = Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("DrawNet_BckLayer"));
            double acScale = Convert.ToDouble(ClassLicenseToolcaz.GetKeyRegistryWin("DrawNet_BckScale"));
            double acTextWidthFactor = Convert.ToDouble(ClassLicenseToolcaz.GetKeyRegistryWin("DrawNet_TextWidthFactor"));
            bool setPropLayer = Convert.ToBoolean(ClassLicenseToolcaz.GetKeyRegistryWin("GralSetPropLayer"));

            BlockTable acBlkTbl = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
            BlockTableRecord acBlkTblRec = tr.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
            BlockTableRecord blockTableRecord = (BlockTableRecord)tr.GetObject(acBlkTbl[acBckName], OpenMode.ForRead);
            RegAppTable acRegAppTbl = (RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForRead, false);

            // The reference is appended before its attributes are built. Each attribute takes its
            // place from the definition through the reference's BlockTransform.
            using (BlockReference acBlkRef = new BlockReference(ptPoint, blockTableRecord.ObjectId))
            {
                acBlkRef.ScaleFactors = new Scale3d(acScale);
                acBlkTblRec.AppendEntity(acBlkRef);
                tr.AddNewlyCreatedDBObject(acBlkRef, true);

                int attributeIndex = 0;
                foreach (ObjectId objId in blockTableRecord)
                {
                    AttributeDefinition attDef = tr.GetObject(objId, OpenMode.ForRead) as AttributeDefinition;
                    if (attDef != null && !attDef.Constant)
                    {
                        using (AttributeReference attRef = new AttributeReference())
                        {
                            attRef.SetAttributeFromBlock(attDef, acBlkRef.BlockTransform);
                            attRef.WidthFactor = acTextWidthFactor;
                            // The first attribute shows the ID; the others keep their defaults.
                            if (attributeIndex == 0) attRef.TextString = id;
                            acBlkRef.AttributeCollection.AppendAttribute(attRef);
                            tr.AddNewlyCreatedDBObject(attRef, true);
                            attributeIndex++;
                        }
                    }
                }

                // The tag is the bare ID with no key=value parts, so DrawNet_NodeId reads it back
                // whole. An ID containing ';' reads back only up to its first ';'.
                ClassAutocad.SetXData(tr, acBlkRef, id, acRegAppTbl);
                ClassAutocad.SetLayerProperties(acBlkRef, layername, setPropLayer);
            }
        }

        /// <summary>
        /// The ID of a node: a reference of the configured node block tagged by TOOLCAZ; null for
        /// any other entity.
        /// </summary>
        static string DrawNet_NodeId(Entity ent)
        {
            // The name comparison is exact and case-sensitive against the current DrawNet_BckName
            // setting. Nodes drawn with a block named differently from the current setting are not
            // recognised.
            BlockReference acBlkRef = ent as BlockReference;
            if (acBlkRef == null || acBlkRef.Name != Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("DrawNet_BckName")))
                return null;
            string xdata = DrawNet_XData(ent);
            // A node block without the tag, or with an empty tag text, gives null just like a
            // non-node entity.
            return string.IsNullOrEmpty(xdata) ? null : xdata.Split(';')[0];
        }

        /// <summary>
        /// The text the entity carries under "Caldaria" (ID;key=value...), or null.
        /// </summary>
        static string DrawNet_XData(Entity ent)
        {
            // GetXDataForApplication returns null when the entity has no data under that
            // application. Otherwise the first string with code 1000 is returned and any later
            // ones are ignored.
            ResultBuffer rb = ent.GetXDataForApplication(ClassAutocad.xData);
            if (rb == null) return null;
            foreach (TypedValue v in rb)
                if (v.TypeCode == (short)DxfCode.ExtendedDataAsciiString) return v.Value.ToString();
            return null;
        }

        #endregion DrawNet
    }
}
