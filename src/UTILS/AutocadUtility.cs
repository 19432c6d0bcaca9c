using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;

namespace Caldaria.Toolcaz.UTILS
{
    public static class AutocadUtility
    {
        /// <summary>
        /// This must run inside an open transaction. If a layer id appears twice, Dictionary.Add
        /// throws.
        /// </summary>
        public static Dictionary<ObjectId, bool> CheckLayerEdit(Transaction trx, ObjectIdCollection layers)
        {
            Dictionary<ObjectId, bool> listLayerInfo = new Dictionary<ObjectId, bool>();

            //Recorrido para generar la lista de información de Layers
            foreach (ObjectId id in layers)
            {
                // Get data layer info
                LayerTableRecord layertr = (LayerTableRecord)trx.GetObject(id, OpenMode.ForRead);

                //Add data to listlayer
                listLayerInfo.Add(layertr.ObjectId, layertr.IsEditEnabled);
            }

            return listLayerInfo;
        }

        public static void LayerSetEditAuthorization(Transaction trx, ObjectIdCollection layers, bool edit)
        {
            // Iterate over the layers and set IsEditEnabled propertie
            foreach (ObjectId id in layers)
            {
                // Opening for write needs an open transaction, and the change is kept only if the
                // caller commits it.
                LayerTableRecord ltr = (LayerTableRecord)trx.GetObject(id, OpenMode.ForWrite);
                ltr.IsEditEnabled = edit;
            }
        }

        public static double[] RandomNumberPoint(int count, double min, double max)
        {
            // The array holds two values per point, so a count of 0 gives an empty array and a
            // negative count throws. Because NextDouble is below 1, each value lies in [min, max).
            double[] list = new double[count * 2];
            Random generator = new Random();

            for (int i = 0; i < list.Length; i++)
            {
                list[i] = generator.NextDouble() * (max - min) + min;
            }

            return list;
        }

        public static string NameClass(ObjectId id)
        {
            // This is the runtime class name, for example AcDbLine for a line.
            return id.ObjectClass.Name;

        }

        /// <summary>
        /// Método que retorna el ángulo de un Mtext.
        /// </summary>
        /// <param name="mtext"></param>
        /// <returns></returns>
        public static double GetAngleMtext(MText mtext)
        {
            // Rotation is in radians. Above π it is treated as negative, so 3π/2 gives -90. A
            // rotation of 0 returns 0.
            double angle = 0;

            /*Si existe rotación*/
            if (mtext.Rotation > 0)
            {

                /*Es negativo*/
                if (mtext.Rotation > Math.PI)
                {
                    /*Lo negativizamos y lo convertimos a Grados*/
                    double rotation = -(2 * Math.PI - mtext.Rotation);
                    angle = rotation * (180 / Math.PI);
                }
                else
                { /*Es positivo*/
                    angle = mtext.Rotation * (180 / Math.PI);
                }

            }
            else
            {
                angle = mtext.Rotation;
            }

            // Se agregó por si el mtext está invertido
            if (angle >= 90)
            {
                // Angles of 90 or more are turned by 180, so 120 becomes -60. Results fall in
                // (-180, 90).
                angle -= 180;
            }

            return angle;
        }

        /// <summary>
        /// Método que realiza la conversión del ángulo azimut.
        /// </summary>
        /// <param name="azimut"></param>
        /// <returns></returns>
        public static double AzimutConversion(double azimut)
        {
            // This turns a clockwise-from-north azimut into a counterclockwise-from-east angle in
            // degrees. For example, 0 gives 90, 180 gives 270, and 90 gives 360, which stays 360.
            double ang = (450 - azimut);
            // Only one 360 is added, so an azimut above 810 still returns a negative value.
            if (ang < 0)
            {
                ang += 360;
            }

            while (ang > 360)
            {
                ang -= 360;
            }

            return ang;
        }


    }
}
