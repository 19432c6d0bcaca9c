/*
 * Tags drawn pipes with one EPANET attribute. The command asks for one of three keywords, reads a
 * number or a text for it, and builds a tag string such as "d=150". That string is then passed to
 * ClassAutocad.ConcatenateXData for each selected line or polyline. The order is keyword, then
 * value, then selection, and only then are the document locked and a transaction opened. A
 * cancelled or failed prompt ends the command before anything in the drawing is opened.
 */
using System;
using System.Text;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Colors;

using Caldaria.Toolcaz.UTILS;
using Caldaria.Toolcaz.CAD;
using Autodesk.AutoCAD.Windows;

namespace Caldaria.Toolcaz.WATER
{
    public partial class ClassWater
    {
        /// <summary>
        /// Registers the command name that is typed at the AutoCAD prompt.
        /// </summary>
        [CommandMethod("TCAZ_EPANET_ADD_INFO_MODEL")]
        public void Water_AddInfo_To_EPANET()
        {
            ClassLicenseToolcaz.ToolcazIsLogin();
            // The rest of the command runs only when ToolcazAccountIsFree returns true.
            if (!ClassLicenseToolcaz.ToolcazAccountIsFree()) return;

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            try
            {
                // Holds the tag built from the keyword and value. For example, Rugosidad with
                // 0.0015 gives "r=0.0015" in a culture whose decimal separator is a point.
                string strData = string.Empty;
                PromptKeywordOptions pko = new PromptKeywordOptions("");

                pko.Message = "\nEnter an option ";
                pko.Keywords.Add("Diámetro");
                pko.Keywords.Add("Rugosidad");
                pko.Keywords.Add("Material");
                // With AllowNone false, pressing Enter alone does not end the prompt; a keyword
                // must be picked or the prompt cancelled.
                pko.AllowNone = false;

                PromptResult pr = doc.Editor.GetKeywords(pko);
                // Only the three keyword strings reach a case. Any other result falls to default
                // and ends the command before any selection is made.
                switch (pr.StringResult)
                {
                    case "Diámetro":
                        strData = "d=";
                        PromptDoubleOptions pDouble = new PromptDoubleOptions("\nDefinir Diámetro: ");
                        // Because arbitrary input is refused, only a number or a cancel ends this
                        // prompt.
                        pDouble.AllowArbitraryInput = false;
                        PromptDoubleResult resD = ed.GetDouble(pDouble);
                        if (resD.Status == PromptStatus.OK)
                        {
                            // The double is formatted with the current culture's decimal
                            // separator. For example, 150 gives "d=150".
                            strData += resD.Value.ToString();
                        }
                        else
                        {
                            // The command returns before the selection prompt, so nothing in the
                            // drawing is opened.
                            Application.ShowAlertDialog("Debe digitar un diámetro válido");
                            return;
                        }
                        break;
                    case "Rugosidad":
                        strData = "r=";
                        // pDouble and resD were declared in the previous case. Switch sections
                        // share one scope, so here they are assigned again rather than redeclared.
                        pDouble = new PromptDoubleOptions("\nDefinir Rugosidad: ");
                        resD = ed.GetDouble(pDouble);
                        if (resD.Status == PromptStatus.OK)
                        {
                            strData += resD.Value.ToString();
                        }
                        else
                        {
                            Application.ShowAlertDialog("Debe digitar una rugosidad válido");
                            return;
                        }
                        break;
                    case "Material":
                        strData = "m=";
                        PromptStringOptions strOps = new PromptStringOptions("\nDefinir material: ");
                        // AllowSpaces lets a material name of several words be read whole instead
                        // of ending at the first space.
                        strOps.AllowSpaces = true;
                        PromptResult resS = doc.Editor.GetString(strOps);
                        if (resS.Status == PromptStatus.OK)
                        {
                            strData += resS.StringResult;
                        }
                        else
                        {
                            Application.ShowAlertDialog("Debe digitar una material válido");
                            return;
                        }

                        break;
                    default:
                        return;
                }


                // The OR filter lets only entities whose DXF name is LWPOLYLINE, POLYLINE or LINE
                // be picked.
                TypedValue[] filter = new TypedValue[]
                {
                    new TypedValue((int)DxfCode.Operator, "<or"),
                    new TypedValue((int)DxfCode.Start, "LWPOLYLINE"),
                    new TypedValue((int)DxfCode.Start, "POLYLINE"),
                    new TypedValue((int)DxfCode.Start, "LINE"),
                    new TypedValue((int)DxfCode.Operator, "or>")
                };

                SelectionFilter sf = new SelectionFilter(filter);
                PromptSelectionResult psr = doc.Editor.GetSelection(sf);

                // A cancelled selection skips the rest without any message.
                if (psr.Status == PromptStatus.OK)
                {
                    SelectionSet set = psr.Value;
                    // An empty set is reported and the command ends before the document is locked.
                    if (set.Count == 0)
                    {
                        Application.ShowAlertDialog("No selecciono ningún objeto válido.");
                        return;
                    }

                    // Entities are opened for write below, so the document stays locked for the
                    // whole transaction.
                    using (doc.LockDocument())
                    {
                        using (Transaction tr = db.TransactionManager.StartTransaction())
                        {
                            // The registered-application table is opened once and handed to every
                            // ConcatenateXData call.
                            RegAppTable regTable = (RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForRead, false);

                            foreach (SelectedObject so in set)
                            {
                                if (so != null)
                                {
                                    // The entity is opened ForWrite so ConcatenateXData can change
                                    // it inside this transaction.
                                    Entity ent = tr.GetObject(so.ObjectId, OpenMode.ForWrite) as Entity;

                                    // Each of the three DXF names that pass the filter gets the
                                    // same call, so every selected object receives the same tag.
                                    switch (RXObject.GetClass(ent.GetType()).DxfName)
                                    {
                                        case "LWPOLYLINE":
                                            ClassAutocad.ConcatenateXData(tr, ent, strData, regTable);
                                            break;
                                        case "POLYLINE":
                                            ClassAutocad.ConcatenateXData(tr, ent, strData, regTable);

                                            break;
                                        case "LINE":
                                            ClassAutocad.ConcatenateXData(tr, ent, strData, regTable);
                                            break;
                                    }


                                }
                            }
                            // Without Commit, every change made in the transaction is discarded
                            // when it is disposed.
                            tr.Commit();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // An exception before Commit leaves the transaction uncommitted, so all its
                // changes are dropped; the message is shown in an alert.
                Application.ShowAlertDialog(ex.Message);
            }


        }


    }
}
