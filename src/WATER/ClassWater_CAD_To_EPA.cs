/*
 * Exports selected lines and polylines to an EPANET input file. Each object becomes one pipe. Its
 * start and end points are passed to Class_List_WNODE.CheckNode with a 0.1 tolerance, and the
 * interior vertices of polylines are kept as drawing points for that pipe. Diameter, roughness and
 * material come from each entity's extended data via ClassAutocad.GetPropertyXData. The output is
 * opened with ClassOLEDB.CreateTextFile only after the whole selection is read; the text is then
 * built section by section in a StringBuilder and written in one call. The finally block closes
 * the file and reports success, or reports failure when no file was opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Text;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Colors;

using Caldaria.Toolcaz.UTILS;
using Caldaria.Toolcaz.CAD;
using System.IO;
using Autodesk.AutoCAD.Windows;

namespace Caldaria.Toolcaz.WATER
{
    public partial class ClassWater
    {
        /// <summary>
        /// Command name that is typed at the AutoCAD prompt to start the export.
        /// </summary>
        [CommandMethod("TCAZ_CAD_TO_EPANET")]
        public void Water_CAD_To_EPANET()
        {
            ClassLicenseToolcaz.ToolcazIsLogin();
            // The export runs only when ToolcazAccountIsFree returns true.
            if (!ClassLicenseToolcaz.ToolcazAccountIsFree()) return;

            // Declared outside try so that finally can see it. A null value there means no file
            // was created, which selects the failure message.
            StreamWriter sw = null;


            // The whole file is assembled in memory and written with a single call once every
            // section has been appended.
            System.Text.StringBuilder strbuilder = new StringBuilder();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;


            try
            {
                // Only entities whose DXF name is LWPOLYLINE, POLYLINE or LINE can be picked.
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

                // A cancelled selection skips the export. Finally still runs and reports that no
                // file was generated, because sw is still null.
                if (psr.Status == PromptStatus.OK)
                {
                    SelectionSet set = psr.Value;
                    // An empty set returns here and also ends in the failure message from finally.
                    if (set.Count == 0)
                    {
                        Application.ShowAlertDialog("No selecciono ningún objeto válido.");
                        return;
                    }

                    using (doc.LockDocument())
                    {
                        // The transaction is only read from and is never committed, so the drawing
                        // is left as it was when the transaction is disposed.
                        using (Transaction tr = db.TransactionManager.StartTransaction())
                        {
                            // Passed to every GetPropertyXData call so it can look up the extended
                            // data.
                            RegAppTable regTable = (RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForRead, false);

                            // One collection serves the whole selection, so CheckNode is given
                            // each new end point with the nodes of all earlier pipes already in
                            // it.
                            Class_List_WNODE ListNodes = new Class_List_WNODE();
                            // Pipes are stored in selection order. The LinkID helper counts
                            // entries here, so a pipe's ID depends on how many matching pipes were
                            // added before it.
                            List<Class_WLINK> ListLinks = new List<Class_WLINK>();
                            // A pipe between two junctions already joined by others takes its
                            // number among them as a suffix ("N0-N1-2"), so every pipe ID is unique.
                            Func<string, string, string> LinkID = (from, to) => { int same = ListLinks.Count(l => l.ID_FROM == from && l.ID_TO == to); return from + "-" + to + (same > 0 ? "-" + (same + 1) : ""); };
                            // Collects interior polyline points for the VERTICES section, each
                            // tagged with its pipe ID and its position along the pipe.
                            List<Class_WVERTICES> ListVertices = new List<Class_WVERTICES>();


                            foreach (SelectedObject so in set)
                            {
                                // These values are reset for every object, so nothing carries over
                                // from the previous one.
                                string item_id_from = string.Empty;
                                string item_id_to = string.Empty;
                                double item_length = 0;
                                double item_diameter = 0;
                                double item_Roughness = 0;
                                string item_material = "";

                                if (so != null)
                                {
                                    // Opened for read only; nothing is written back to the entity.
                                    Entity ent = tr.GetObject(so.ObjectId, OpenMode.ForRead) as Entity;

                                    switch (RXObject.GetClass(ent.GetType()).DxfName)
                                    {
                                        case "LWPOLYLINE":
                                        case "POLYLINE":
                                            // Read as a curve, so a 3D polyline (POLYLINE) serves
                                            // as well as a lightweight one: a vertex at each whole parameter.
                                            Curve pLINE = ent as Curve;

                                            // Z is not passed to CheckNode, so elevation plays no
                                            // part in matching ends. The 0.1 tolerance is in
                                            // drawing units.
                                            Point3d pLineFirst = pLINE.StartPoint;
                                            item_id_from = ListNodes.CheckNode(pLineFirst.X, pLineFirst.Y, 0.1);
                                            Point3d pLineLast = pLINE.EndPoint;
                                            item_id_to = ListNodes.CheckNode(pLineLast.X, pLineLast.Y, 0.1);

                                            // Example: a polyline with four vertices has EndParam
                                            // 3, so i takes the values 1 and 2. These are the two
                                            // interior points, stored with INDEX_V 0 and 1. The
                                            // first and last vertices are left out because they
                                            // become the junctions.
                                            for (int i = 1; i < pLINE.EndParam; i++)
                                            {

                                                Point3d item_vertice = pLINE.GetPointAtParameter(i);
                                                // LinkID runs before this object's pipe is added to
                                                // ListLinks, so each vertex gets the same ID the
                                                // pipe receives below. Adding the pipe earlier would
                                                // give the vertices a different suffix from the
                                                // pipe.
                                                Class_WVERTICES vertice = new Class_WVERTICES
                                                {
                                                    ID = LinkID(item_id_from, item_id_to),
                                                    INDEX_V = i - 1,
                                                    X_COORD = item_vertice.X,
                                                    Y_COORD = item_vertice.Y
                                                };
                                                ListVertices.Add(vertice);
                                            }

                                            // The distance along the curve up to its end
                                            // parameter, so arc segments count at their arc length
                                            // rather than their chord.
                                            item_length = pLINE.GetDistanceAtParameter(pLINE.EndParam);
                                            // The text from the extended data is converted with
                                            // the current culture. Text that is not a number
                                            // throws FormatException, which ends the export in the
                                            // catch block.
                                            item_diameter = Convert.ToDouble(ClassAutocad.GetPropertyXData(tr, pLINE, regTable, ClassAutocad.EPAModel_Property.diameter));
                                            item_Roughness = Convert.ToDouble(ClassAutocad.GetPropertyXData(tr, pLINE, regTable, ClassAutocad.EPAModel_Property.roughness));
                                            // The material is kept as text and written later after
                                            // the pipe row's ';'.
                                            item_material = ClassAutocad.GetPropertyXData(tr, pLINE, regTable, ClassAutocad.EPAModel_Property.material);

                                            break;
                                        case "LINE":
                                            // A line has no interior vertices, so only its two
                                            // ends and its length are used.
                                            Line ePIPE = ent as Line;

                                            Point3d lineSTART = ePIPE.StartPoint;
                                            item_id_from = ListNodes.CheckNode(lineSTART.X, lineSTART.Y, 0.1);

                                            Point3d lineEND = ePIPE.EndPoint;
                                            item_id_to = ListNodes.CheckNode(lineEND.X, lineEND.Y, 0.1);

                                            item_length = ePIPE.Length;
                                            item_diameter = Convert.ToDouble(ClassAutocad.GetPropertyXData(tr, ePIPE, regTable, ClassAutocad.EPAModel_Property.diameter));
                                            item_Roughness = Convert.ToDouble(ClassAutocad.GetPropertyXData(tr, ePIPE, regTable, ClassAutocad.EPAModel_Property.roughness));
                                            item_material = ClassAutocad.GetPropertyXData(tr, ePIPE, regTable, ClassAutocad.EPAModel_Property.material);
                                            break;
                                    }

                                    Class_WLINK item = new Class_WLINK();

                                    // Only earlier pipes with the same from and to order are
                                    // counted. So a pipe drawn from A to B and one drawn from B to
                                    // A get the distinct IDs "A-B" and "B-A".
                                    item.ID = LinkID(item_id_from, item_id_to);
                                    item.ID_FROM = item_id_from;
                                    item.ID_TO = item_id_to;
                                    item.Length = item_length;
                                    item.Diameter = item_diameter;
                                    item.Roughness = item_Roughness;
                                    item.Material = item_material;
                                    // Added last, after the vertex IDs above, so the next pipe
                                    // between the same two junctions sees this one in its count.
                                    ListLinks.Add(item);

                                }
                            }

                            // The file is opened only after every object has been read, so an
                            // error while reading leaves sw null.
                            sw = ClassOLEDB.CreateTextFile("ModelWater.inp", "TXT File | *.inp");

                            //COMIENZO DE ARCHIVO EPANET
                            strbuilder.Append("[TITLE]\n");
                            // Single comment line under [TITLE]; the blank lines that follow
                            // separate it from the next section.
                            strbuilder.Append("; Creado por TOOLCAZ (CALDARIA - COLOMBIA)\n");
                            strbuilder.Append("\n");
                            strbuilder.Append("\n");
                            // Each junction gets elevation 0, demand 0, a blank pattern and
                            // nothing after ';'. In the INP format, ';' starts comment text.
                            strbuilder.Append("[JUNCTIONS]\n");
                            strbuilder.Append(";ID\tElevation\tDemand\tPattern\tDescription\n");
                            // Junctions are written in the order the node collection stores them,
                            // with the IDs that CheckNode returned for the pipe ends.
                            foreach (Class_WNODE item in ListNodes.ListNodes)
                            {
                                strbuilder.Append(" ");
                                strbuilder.Append(item.ID.ToString());
                                strbuilder.Append("\t");
                                strbuilder.Append("0");
                                strbuilder.Append("\t");
                                strbuilder.Append("0");
                                strbuilder.Append("\t");
                                strbuilder.Append(" ");
                                strbuilder.Append("\t");
                                strbuilder.Append(";");
                                strbuilder.Append("");
                                strbuilder.Append("\n");

                            }
                            strbuilder.Append("\n");
                            // Reservoirs, tanks, pumps and valves are written as headers only, so
                            // every exported node is a junction and every link is a pipe.
                            strbuilder.Append("[RESERVOIRS]\n");
                            strbuilder.Append(";ID\tHead-Elevation\tPattern\tDescription\n");
                            strbuilder.Append("\n");
                            strbuilder.Append("[TANKS]\n");
                            strbuilder.Append(";ID\tElevation\tInitLevel\tMinLevel\tMaxLevel\tDiameter\tMinVol\tVolCurve\tDescription\n");
                            strbuilder.Append("\n");
                            strbuilder.Append("[PIPES]\n");
                            strbuilder.Append(";ID\tID_From\tID_To\tLength\tDiameter\tRoughness\tMinorLoss\tStatus\tDescription\n");
                            // One row per pipe in selection order, with minor loss 0 and status
                            // Open.
                            foreach (Class_WLINK item in ListLinks)
                            {
                                strbuilder.Append(" ");
                                strbuilder.Append(item.ID.ToString());       //ID_ELEMENT
                                strbuilder.Append("\t");
                                strbuilder.Append(item.ID_FROM.ToString());  //ID_ELEMENT_START
                                strbuilder.Append("\t");
                                strbuilder.Append(item.ID_TO.ToString());  //ID_ELEMENT_END
                                strbuilder.Append("\t");
                                // The invariant culture keeps a decimal point, so 12.5 is written
                                // as "12.5" even where the user's culture would write "12,5".
                                strbuilder.Append(item.Length.ToString(CultureInfo.InvariantCulture));  //LENGTH
                                strbuilder.Append("\t");
                                strbuilder.Append(item.Diameter.ToString(CultureInfo.InvariantCulture));  //DIAMETER
                                strbuilder.Append("\t");
                                strbuilder.Append(item.Roughness.ToString(CultureInfo.InvariantCulture));  //ROUGHNESS
                                strbuilder.Append("\t");
                                strbuilder.Append("0");  //MINORLOSS
                                strbuilder.Append("\t");
                                strbuilder.Append("Open");  //STATUS
                                strbuilder.Append("\t");
                                // The material follows ';', so EPANET reads it as comment text
                                // attached to the pipe rather than as a further field.
                                strbuilder.Append(";");
                                strbuilder.Append(item.Material);  //DESCRIPTION
                                strbuilder.Append("\n");
                            }
                            strbuilder.Append("\n");
                            strbuilder.Append("[PUMPS]\n");
                            strbuilder.Append(";ID\tID_From\tID_To\tParameters\tDescription\n");

                            strbuilder.Append("\n");
                            strbuilder.Append("[VALVES]\n");
                            strbuilder.Append(";ID\tID_From\tID_To\tDiameter\tType\tSetting\tMinorLoss\tDescription\n");
                            strbuilder.Append("\n");
                            strbuilder.Append("[TAGS]\n");
                            strbuilder.Append("\n");
                            strbuilder.Append("[DEMANDS]\n");
                            strbuilder.Append(";Junction\tDemand\tPattern\tCategory\n");
                            strbuilder.Append("\n");
                            strbuilder.Append("[STATUS]\n");
                            strbuilder.Append(";ID\tStatus/Setting\n");
                            strbuilder.Append("\n");
                            strbuilder.Append("[PATTERNS]\n");
                            strbuilder.Append(";ID\tMultipliers\n");
                            strbuilder.Append("\n");
                            strbuilder.Append("[CURVES]\n");
                            strbuilder.Append(";ID\tX-Value\tY-Value\n");
                            strbuilder.Append("\n");
                            strbuilder.Append("[CONTROLS]\n");
                            strbuilder.Append("\n");
                            strbuilder.Append("\n");
                            strbuilder.Append("[RULES]\n");
                            strbuilder.Append("\n");
                            strbuilder.Append("\n");
                            // Fixed energy defaults: 75 percent pump efficiency, with zero energy
                            // price and zero demand charge.
                            strbuilder.Append("[ENERGY]\n");
                            strbuilder.Append(" Global Efficiency\t75\n");
                            strbuilder.Append(" Global Price\t0\n");
                            strbuilder.Append(" Demand Charge\t0\n");
                            strbuilder.Append("\n");
                            strbuilder.Append("[EMITTERS]\n");
                            strbuilder.Append(";Junction\tCoefficient\n");
                            strbuilder.Append("\n");
                            strbuilder.Append("\n");
                            strbuilder.Append("[QUALITY]\n");
                            strbuilder.Append(";Node\tInitQual\n");
                            strbuilder.Append("\n");
                            strbuilder.Append("\n");
                            strbuilder.Append("[SOURCES]\n");
                            strbuilder.Append(";Node\tType\tQuality\tPattern\n");
                            strbuilder.Append("\n");
                            strbuilder.Append("\n");
                            strbuilder.Append("[REACTIONS]\n");
                            strbuilder.Append(";Type\tPipe/Tank\tCoefficient\n");
                            strbuilder.Append("\n");
                            strbuilder.Append("\n");
                            // Reaction orders of 1 with zero global bulk and wall coefficients, so
                            // no decay or growth is modelled.
                            strbuilder.Append(" Order Bulk\t1\n");
                            strbuilder.Append(" Order Tank\t1\n");
                            strbuilder.Append(" Order Wall\t1\n");
                            strbuilder.Append(" Global Bulk\t0\n");
                            strbuilder.Append(" Global Wall\t0\n");
                            strbuilder.Append(" Limiting Potential\t0\n");
                            strbuilder.Append(" Roughness Correlation\t0\n");
                            strbuilder.Append("\n");
                            strbuilder.Append("[MIXING]\n");
                            strbuilder.Append(";Tank\tModel\n");
                            strbuilder.Append("\n");
                            strbuilder.Append("\n");
                            // A duration of 0 asks EPANET for a single steady-state run; the
                            // timesteps below only matter for extended runs.
                            strbuilder.Append("[TIMES]\n");
                            strbuilder.Append(" Duration\t0\n");
                            strbuilder.Append(" Hydraulic Timestep\t1:00\n");
                            strbuilder.Append(" Quality Timestep\t0:05\n");
                            strbuilder.Append(" Pattern Timestep\t1:00\n");
                            strbuilder.Append(" Pattern Start\t0:00\n");
                            strbuilder.Append(" Report Timestep\t1:00\n");
                            strbuilder.Append(" Report Start\t0:00\n");
                            strbuilder.Append(" Start ClockTime\t12 am\n");
                            strbuilder.Append(" Statistic\tNone\n");
                            strbuilder.Append("\n");
                            strbuilder.Append("[REPORT]\n");
                            strbuilder.Append(" Status\tNo\n");
                            strbuilder.Append(" Summary\tNo\n");
                            strbuilder.Append(" Page\t0\n");
                            strbuilder.Append("\n");
                            // LPS flow units put the model in SI units. EPANET then reads lengths
                            // in meters and diameters in millimeters, so the drawing lengths and
                            // tagged diameters are taken in those units. D-W selects
                            // Darcy-Weisbach headloss, for which the roughness column is read in
                            // millimeters.
                            strbuilder.Append("[OPTIONS]\n");
                            strbuilder.Append(" Units\tLPS\n");
                            strbuilder.Append(" Headloss\tD-W\n");
                            strbuilder.Append(" Specific Gravity\t1\n");
                            strbuilder.Append(" Viscosity\t1\n");
                            strbuilder.Append(" Trials\t40\n");
                            strbuilder.Append(" Accuracy\t0.001\n");
                            strbuilder.Append(" CHECKFREQ\t2\n");
                            strbuilder.Append(" MAXCHECK\t10\n");
                            strbuilder.Append(" DAMPLIMIT\t0\n");
                            strbuilder.Append(" Unbalanced Continue\t10\n");
                            strbuilder.Append(" Pattern\t1\n");
                            strbuilder.Append(" Demand Multiplier\t1.0\n");
                            strbuilder.Append(" Emitter Exponent\t0.5\n");
                            strbuilder.Append(" Quality\tNone mg / L\n");
                            strbuilder.Append(" Diffusivity\t1\n");
                            strbuilder.Append(" Tolerance\t0.01\n");
                            strbuilder.Append("\n");
                            strbuilder.Append("[COORDINATES]\n");
                            strbuilder.Append(";ID\tX-Coord\tY-Coord\n");

                            // Each junction's plan coordinates, as stored in the node collection,
                            // place it in the EPANET map.
                            foreach (Class_WNODE item in ListNodes.ListNodes)
                            {
                                strbuilder.Append(" ");
                                strbuilder.Append(item.ID.ToString());
                                strbuilder.Append("\t");
                                // Coordinates are written with a decimal point whatever the
                                // user's culture, the same as the lengths and diameters above.
                                strbuilder.Append(item.X_COORD.ToString(CultureInfo.InvariantCulture));
                                strbuilder.Append("\t");
                                strbuilder.Append(item.Y_COORD.ToString(CultureInfo.InvariantCulture));
                                strbuilder.Append("\n");

                            }
                            strbuilder.Append("\n");
                            strbuilder.Append("[VERTICES]\n");
                            strbuilder.Append(";ID_Link\tX-Coord\tY-Coord\n");
                            // Sorting by pipe ID, then INDEX_V, groups each pipe's vertices
                            // together in the order they were drawn. For example, entries 0 and 1
                            // of one pipe come out adjacent and in that order.
                            var listSort = ListVertices.OrderBy(item => item.ID).ThenBy(item => item.INDEX_V).ToList();
                            foreach (Class_WVERTICES item in listSort)
                            {
                                strbuilder.Append(" ");
                                strbuilder.Append(item.ID.ToString());
                                strbuilder.Append("\t");
                                strbuilder.Append(item.X_COORD.ToString(CultureInfo.InvariantCulture));
                                strbuilder.Append("\t");
                                strbuilder.Append(item.Y_COORD.ToString(CultureInfo.InvariantCulture));
                                strbuilder.Append("\n");
                            }

                            strbuilder.Append("\n");
                            strbuilder.Append("[LABELS]\n");
                            strbuilder.Append(";X-Coord\tY-Coord\tLabel & Anchor Node\n");
                            strbuilder.Append("\n");
                            strbuilder.Append("\n");
                            strbuilder.Append("[BACKDROP]\n");
                            // Fixed backdrop extent from 0 to 10000 on both axes, with no image
                            // file and zero offset.
                            strbuilder.Append(" DIMENSIONS\t0.00\t0.00\t10000.00\t10000.00\n");
                            strbuilder.Append(" UNITS\tNone\n");
                            strbuilder.Append(" FILE\t\n");
                            strbuilder.Append(" OFFSET\t0.00\t0.00\n");
                            // [END] closes the INP content; WriteLine adds the final line break.
                            strbuilder.Append("[END]");




                            // WriteLine(object) writes the builder's ToString, so the whole file
                            // goes out in one call; the stream is closed in finally.
                            sw.WriteLine(strbuilder);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Two message texts are matched: "1" and "4" get their own dialogs, and any other
                // message is shown as it stands.
                switch (ex.Message)
                {
                    case "1":
                        System.Windows.Forms.MessageBox.Show("Error al leer el archivo de Excel", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                        break;
                    case "4":
                        System.Windows.Forms.MessageBox.Show("*****Cancelado por el usuario*****", "Advertencia", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);

                        ed.WriteMessage("\n*****Cancelado por el usuario*****");
                        break;
                    default:
                        System.Windows.Forms.MessageBox.Show(ex.Message);
                        break;

                }
            }
            finally
            {
                // A non-null sw means CreateTextFile returned a stream. Closing it flushes the
                // text, and the end of the process is then reported.
                if (sw != null)
                {
                    sw.Close();
                    System.Windows.Forms.MessageBox.Show("Proceso terminado", "Estado", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);

                    // The same status is also printed on the command line through the {0} format.
                    ed.WriteMessage("\n{0}", new object[] { "Proceso terminado..." });

                }
                else
                {
                    // Reached whenever no file was opened: a cancelled or empty selection, or an
                    // error before CreateTextFile returned a stream.
                    System.Windows.Forms.MessageBox.Show("No se puedo generar archivo EPANET", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    ed.WriteMessage("\n{0}", new object[] { "EPANET no se pudo generar" });
                }
            }


        }


    }
}
