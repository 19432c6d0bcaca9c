using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using CadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Caldaria.Toolcaz.CAD
{
    public class ClassAutocad
    {
        /// <summary>
        /// Constante de xData
        /// </summary>
        public const string xData = "Caldaria";

        #region PROPERTYES OF OBJECTS

        /// <summary>
        /// Propriedade de desenho
        /// </summary>
        /// <param name="ent"> Linhas e poligonos</param>
        /// <param name="myLayer">variável passada com as tags</param>
        /// <param name="setProperties">Se usar é atribuido as propriedades do layer: linetype, lineweight</param>
        public static void SetLayerProperties(Entity ent, string myLayer, bool setProperties = false)
        {
            // Expects "layer;colour;linetype;weight", e.g. "PIPES;3;DASHED;25" gives layer PIPES,
            // colour 3, linetype DASHED, weight 0.25 mm. Any other count, or setProperties false,
            // applies only the first field as the layer name.
            string[] result = myLayer.Split(';');
            // Non-short-circuit &, so both sides are always evaluated; with two bools the outcome
            // is the same as &&.
            if (result.Length == 4 & setProperties)
            {
                // Instances as string
                ent.Layer = result[0];
                // Convert.ToInt32 throws FormatException on a non-numeric field, after ent.Layer
                // has already been set.
                ent.ColorIndex = Convert.ToInt32(result[1]);
                // The linetype name must already exist in the drawing's linetype table;
                // HasLineType can check that beforehand.
                ent.Linetype = result[2];
                ent.LineWeight = SetLineWeight(Convert.ToInt32(result[3]));
            }
            else
            {
                // Instances as string
                ent.Layer = result[0];
            }
        }

        /// <summary>
        /// LineWeight
        /// </summary>
        public static LineWeight SetLineWeight(int myLineWeight)
        {
            // Input is the weight in hundredths of a millimetre, e.g. 35 maps to 0.35 mm. Only
            // these standard values are accepted.
            switch (myLineWeight)
            {
                case 0: return LineWeight.LineWeight000;
                case 5: return LineWeight.LineWeight005;
                case 9: return LineWeight.LineWeight009;
                case 13: return LineWeight.LineWeight013;
                case 15: return LineWeight.LineWeight015;
                case 18: return LineWeight.LineWeight018;
                case 20: return LineWeight.LineWeight020;
                case 25: return LineWeight.LineWeight025;
                case 30: return LineWeight.LineWeight030;
                case 35: return LineWeight.LineWeight035;
                case 40: return LineWeight.LineWeight040;
                case 50: return LineWeight.LineWeight050;
                case 53: return LineWeight.LineWeight053;
                case 60: return LineWeight.LineWeight060;
                case 70: return LineWeight.LineWeight070;
                case 80: return LineWeight.LineWeight080;
                case 90: return LineWeight.LineWeight090;
                case 100: return LineWeight.LineWeight100;
                case 106: return LineWeight.LineWeight106;
                case 120: return LineWeight.LineWeight120;
                case 140: return LineWeight.LineWeight140;
                case 158: return LineWeight.LineWeight158;
                case 200: return LineWeight.LineWeight200;
                case 211: return LineWeight.LineWeight211;
                // Any value outside the list falls back to the default line weight instead of
                // failing.
                default: return LineWeight.ByLineWeightDefault; // Propriedade ByLineWeightDefault
            }
        }

        /// <summary>
        /// Set XData
        /// </summary>
        public static void SetXData(Transaction acTrans, Entity ent, string id, RegAppTable acRat)
        {
            // Check if exists
            if (acRat.Has(ClassAutocad.xData) == false)
            {
                // Get the reg apps table for read-write
                acRat.UpgradeOpen();

                // Create a record for our xdata and add it to the reg apps table
                RegAppTableRecord acRegAppTblRec = new RegAppTableRecord
                {
                    Name = ClassAutocad.xData
                };
                // The application name must be registered in the RegAppTable before it can be used
                // as a 1001 group on an entity, so this runs before ent.XData is set.
                acRat.Add(acRegAppTblRec);
                acTrans.AddNewlyCreatedDBObject(acRegAppTblRec, true);
            }

            // 1001 is the registered application name and 1000 an ASCII string. This replaces the
            // entity's XData for this application with a single string.
            ResultBuffer xDataRb = new ResultBuffer(new TypedValue(1001, ClassAutocad.xData), new TypedValue(1000, id));

            // Setting XData requires the entity to be open for write in the caller's transaction.
            ent.XData = xDataRb;
            xDataRb.Dispose();
        }

        /// <summary>
        /// Concatenate String in XData
        /// </summary>
        public static void ConcatenateXData(Transaction acTrans, Entity ent, string str_concatenate, RegAppTable acRat)
        {
            // Check if exists
            string string_xdata = "";
            // Reads the current value first so the new text is appended, e.g. ";d=200" plus
            // "r=0.1" gives ";d=200;r=0.1".
            if (acRat.Has(ClassAutocad.xData) == true)
            {
                // GET XDATA
                DBObject dbObject = acTrans.GetObject(ent.ObjectId, OpenMode.ForRead);

                ResultBuffer result = dbObject.XData;
                if (result != null)
                {
                    // If several string or real groups are present, only the last one is kept.
                    foreach (TypedValue v in result)
                    {
                        // If is a string or a real assign to value variable
                        if (v.TypeCode == (short)DxfCode.ExtendedDataAsciiString || v.TypeCode == (short)DxfCode.ExtendedDataReal)
                            string_xdata = v.Value.ToString();
                    }
                }
            }
            else
            {
                // Get the reg apps table for read-write
                acRat.UpgradeOpen();

                // Create a record for our xdata and add it to the reg apps table
                RegAppTableRecord acRegAppTblRec = new RegAppTableRecord
                {
                    Name = ClassAutocad.xData
                };
                // When the application was not registered, no XData can exist yet, so the old
                // value stays empty and the result starts with ";".
                acRat.Add(acRegAppTblRec);
                acTrans.AddNewlyCreatedDBObject(acRegAppTblRec, true);
            }

            // The ";" prefix on every pair is what GetPropertyXData splits on, e.g. ";d=".
            ResultBuffer xDataRb = new ResultBuffer(new TypedValue(1001, ClassAutocad.xData), new TypedValue(1000, string_xdata + ";" + str_concatenate));

            ent.XData = xDataRb;
            xDataRb.Dispose();
        }

        /// <summary>
        /// Enum
        /// </summary>
        public enum EPAModel_Property
        {
            diameter,
            roughness,
            material,
            node_from,
            node_to
        };

        /// <summary>
        /// Get Property XData
        /// </summary>
        public static string GetPropertyXData(Transaction acTrans, Entity ent, RegAppTable acRat, EPAModel_Property model_property)
        {
            // Declare variables
            string string_xdata = string.Empty;
            string string_result = string.Empty;
            string[] sep_model_property = null;

            // Select properties
            switch (model_property)
            {
                // Numeric properties default to "0" and material to an empty string when the tag
                // is missing.
                case EPAModel_Property.diameter:
                    sep_model_property = new string[] { ";d=" };
                    string_result = "0";
                    break;
                case EPAModel_Property.roughness:
                    sep_model_property = new string[] { ";r=" };
                    string_result = "0";
                    break;
                case EPAModel_Property.material:
                    sep_model_property = new string[] { ";m=" };
                    string_result = "";
                    break;
                // The two node IDs of a link drawn by TCAZ_DRAWNET_LINK.
                case EPAModel_Property.node_from:
                    sep_model_property = new string[] { ";from=" };
                    string_result = "";
                    break;
                case EPAModel_Property.node_to:
                    sep_model_property = new string[] { ";to=" };
                    string_result = "";
                    break;
            }

            // Check if exists the data
            if (acRat.Has(ClassAutocad.xData) == true)
            {
                // GET XDATA
                DBObject dbObject = acTrans.GetObject(ent.ObjectId, OpenMode.ForRead);

                ResultBuffer result = dbObject.XData;
                if (result != null)
                {
                    foreach (TypedValue v in result)
                    {
                        // If is a string or a real assign to value variable
                        if (v.TypeCode == (short)DxfCode.ExtendedDataAsciiString || v.TypeCode == (short)DxfCode.ExtendedDataReal)
                            string_xdata = v.Value.ToString();
                    }
                }
            }

            // Get value according its separator
            if (string_xdata != string.Empty && sep_model_property != null)
            {
                // Splits on the tag including its leading ";". With ";d=150;r=0.01", ";d=" yields
                // ["", "150;r=0.01"].
                string[] afterTag = string_xdata.Split(sep_model_property, StringSplitOptions.None);

                // A length of 1 means the tag is absent, so the default value is returned.
                if (afterTag.Length > 1)
                {
                    // Keeps text up to the next ";", so "150;r=0.01" yields "150". If a tag
                    // appears twice, the first occurrence wins.
                    string[] tagValue = afterTag[1].Split(';');
                    string_result = tagValue[0];
                }
            }

            return string_result;
        }

        #endregion

        /// <summary>
        /// Block
        /// </summary>
        public static bool HasBlock(string nameBlock)
        {
            bool result = false;
            // Works on the active document only and throws if no document is open.
            Document document = CadApp.DocumentManager.MdiActiveDocument; // Active document
            Database database = document.Database; // Active database
            using (Transaction trans = database.TransactionManager.StartTransaction())
            {
                // BlockTable object of the current document
                BlockTable bt = (BlockTable)trans.GetObject(database.BlockTableId, OpenMode.ForRead);
                // The lookup uses the table's name matching; a missing block gives false.
                if (bt.Has(nameBlock))
                {
                    // Yes has
                    result = true;
                }
                else
                {
                    // No has
                    result = false;
                }
                // Committing a read-only transaction closes it without changes.
                trans.Commit();
            }
            return result;
        }
        /// <summary>
        /// Layer
        /// </summary>
        public static bool HasLayer(string nameLayer)
        {
            bool result = false;
            Document document = CadApp.DocumentManager.MdiActiveDocument; // Active document
            Database database = document.Database; // Active database
            using (Transaction trans = database.TransactionManager.StartTransaction())
            {
                // LayerTable object of the current document
                LayerTable lt = (LayerTable)trans.GetObject(database.LayerTableId, OpenMode.ForRead);
                // Reports whether the layer exists so that ent.Layer can be set without failing.
                if (lt.Has(nameLayer))
                {
                    // Yes has
                    result = true;
                }
                else
                {
                    // No has
                    result = false;
                }
                trans.Commit();
            }
            return result;
        }

        /// <summary>
        /// LineType
        /// </summary>
        public static bool HasLineType(string nameLinetype)
        {
            bool result = false;
            Document document = CadApp.DocumentManager.MdiActiveDocument; // Active document
            Database database = document.Database; // Active database
            using (Transaction trans = database.TransactionManager.StartTransaction())
            {
                // LinetypeTable object of the current document
                LinetypeTable lt = (LinetypeTable)trans.GetObject(database.LinetypeTableId, OpenMode.ForRead);
                // Reports whether the linetype is loaded, which must be true before ent.Linetype
                // is assigned.
                if (lt.Has(nameLinetype))
                {
                    // Yes has
                    result = true;
                }
                else
                {
                    // No has
                    result = false;
                }
                trans.Commit();
            }
            return result;
        }

    }
}
