using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms.VisualStyles;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Exception = System.Exception;

namespace Caldaria.Toolcaz.WATER
{
    /// <summary>
    /// CLASE DE SETTING PARA WATER - ACUEDUCTO
    /// </summary>

    #region ClassSettingsWater, ClassSettingsWProfileTable
        public class ClassSettingsWater
        {//Clase setting inicial de water
            public bool WBlocks { set; get; }//Dibujar los bloques
            public double WBlocks_Scale { set; get; } //Esacala del bloque para los nodos
            public double WBlocks_WidthFactor { set; get; }//Widthfactor
            public bool WBlocksMid { set; get; }//Dibujar los bloques
            public double WBlocksMid_Scale { set; get; } //Esacala del bloque para los nodos
            public double WBlocksMid_WidthFactor { set; get; }//Widthfactor
            public bool WPolylines { set; get; }//Dibujar polilineas de topo
            /// <summary>
            /// The scales, grid intervals, margins and table sizes are integers, so fractional
            /// values cannot be stored in them.
            /// </summary>
            public int WProfile_ScaleH { set; get; }//Escala horizontal
            public int WProfile_ScaleV { set; get; }//Escala Vertical
            public double WProfile_Box { set; get; }//Altura en folio
            public int WProfile_SpaceBetween { set; get; }//Espaciado entre perfiles
            public List<int> WProfile_DrawPlane { set; get; }//Dibujar tablas
            public double WProfile_ProfileTableSpace { set; get; }//Espacio entre la tabla de perfil y la grilla
            public bool WProfile_InterpolationDraw { set; get; }//Dibujar interpolacion
            public double WProfile_InterpolationDistance { set; get; }//Distancia para los puntos de interpolacion
            public bool WProfile_Cross { set; get; }//Dibujar los bloques
            public string WProfile_Cross_BckInfo { set; get; }//Segunda información bloques cruceta (NodeID)
            public string WProfile_Cross_BckInfoLayer { set; get; } //Layer de la segunda infomación
            public double WProfile_Cross_BckInfoScale { set; get; } //Esacala de la segunda información
            public double WProfile_Cross_BckInfoWFactor { set; get; }//Widthfactor de la segunda información
            public int WProfileGrid_IntervalX { set; get; }//Separacion entre X
            public string WProfileGrid_IntervalX_Format { set; get; }//Formato del texto del eje Y
            public int WProfileGrid_IntervalY { set; get; }//Separación entre Y
            public string WProfileGrid_IntervalY_Format { set; get; }//Formato del texto del eje X
            public string WProfileGrid_Layer { set; get; }//Layer del plano
            public int WProfileGrid_MarginTop { set; get; }//Margen superior
            public int WProfileGrid_MarginBottom { set; get; }//Margen Inferior
            public double WProfileGrid_HText { set; get; }//Altura de los textos
            public string WProfileGrid_TextLayer { set; get; }//Layer de los textos
            public double WProfileGrid_TextWidthFactor { set; get; }//Widthfactor de los textos
            public string WProfileBlockID_Name { set; get; } //Nombre del bloque
            public string WProfileBlockID_Layer { set; get; }//Layer del bloque
            public double WProfileBlockID_Scale { set; get; }//Escala del bloque
            public double WProfileBlockID_WidthFactor { set; get; }//Widthfactor del bloque
            public string WProfileBlockInfo_Name { set; get; } //Nombre del bloque
            public string WProfileBlockInfo_Layer { set; get; }//Layer del bloque
            public double WProfileBlockInfo_Scale { set; get; }//Escala del bloque
            public double WProfileBlockInfo_WidthFactor { set; get; }//Widthfactor del bloque
            public string WProfileTable_Layer { set; get; }//Layer del texto 
            public double WProfileTable_HText { set; get; }//Altura del texto
            public int WProfileTable_WidthMinCol { set; get; }//Ancho mínimo de la columna
            public int WProfileTable_NumRows { set; get; }//Número de filas de la tabla de información
            public int WProfileTable_WidthTitle { set; get; }//Ancho de la columna de título

            /// <summary>
            /// Unlike WProfile_DrawPlane, this array is not created in the constructor and stays
            /// null until assigned.
            /// </summary>
            public ClassSettingsWProfileTable[] SetProfileTable { set; get; }//Filas de la tabla
            public string WProfileAxis_BlockName { set; get; } //Nombre del bloque
            public string WProfileAxis_Layer { set; get; }//Layer del bloque
            public bool WProfile_Gradiente { set; get; }//Graficar el pendiente en el perfil
            public string WProfile_GradienteLayer { set; get; }//Layer del texto del gradiente
            public bool WProfile_GradienteIndependent { set; get; }//Independiente?
            public bool GralSetPropLayer { set; get; }//Propiedades de los layer
            public bool Gral3D { set; get; }//Dibujar el modelo en 3D
            /// <summary>
            /// Only WProfile_DrawPlane is created here. Every other member keeps its default: null
            /// strings and arrays, 0 for numbers, false for flags.
            /// </summary>
            public ClassSettingsWater()
            {
                WProfile_DrawPlane = new List<int>();
            }
        }
        /// <summary>
        /// One row of the profile information table. Fields stays null until assigned.
        /// </summary>
        public class ClassSettingsWProfileTable
        {//Clase para guardar información de la tabla de información
            public string Row { set; get; } //Campo
            public string Title { set; get; } //Titulo de la fila
            public string Orientation { set; get; } //Orientación
            public string[] Fields { set; get; }//Campos de la tabla a mostrar

            public string Format { set; get; } //Formato
            public double Row_height { set; get; } //Altura de la fila
            public double Widt_factor { set; get; }//Factor del ancho de letra

            public ClassSettingsWProfileTable()
            {
            }
        }

#endregion

    /// <summary>
    /// CLASE DE PROCESAMIENTO
    /// </summary>
    ///

    #region Class_WPPlane and Class_WProfile 
        /// <summary>
        /// CLASES DEL ID
        /// </summary>
    
        public class Class_WPPlane
        {
            /// <summary>
            /// ListLengthTable and ListLengthProfile are filled by separate Add methods, so nothing
            /// here keeps them the same length or in step with Profiles.
            /// </summary>
            public List<double> ListLengthTable { set; get; }//Longitud de las tablas
            public List<double> ListLengthProfile { set; get; } //Longitud reales
            public int NumPlane { set; get; }//Número del perfíl
            public int NumProfiles { set; get; }//Número de perfiles dentro del perfil
            public int NumLinks { set; get; }//Número de tramos dentro de todos los perfiles
            public double MaxY { set; get; }//Máximo Y del perfíl
            public double MinY { set; get; }//Mínimo Y del perfíl
            public double MaxY_Gradient { set; get; }//Máximo Y del gradiente
            public double MinY_Gradient { set; get; }//Mínimo Y del gradiente
            public List<Class_WProfile> Profiles { set; get; }//Lista de perfiles

            /// <summary>
            /// All three lists are created here, so the Add methods and TotalLenght never meet a
            /// null list on a new instance.
            /// </summary>
            public Class_WPPlane()
            {
                Profiles = new List<Class_WProfile>();
                ListLengthTable = new List<double>();
                ListLengthProfile = new List<double>();
            }
            public void AddLengthTable(double mLength)
            {
                ListLengthTable.Add(mLength);
            }
            public void AddLengthProfile(double mLength)
            {
                ListLengthProfile.Add(mLength);
            }
            public void AddProfile(Class_WProfile profile)
            {
                Profiles.Add(profile);
            }
            /// <summary>
            /// Sums only the table lengths, not ListLengthProfile. With entries 120.5 and 80 it
            /// returns 200.5; with none it returns 0.
            /// </summary>
            public double TotalLenght()
            {
                double total = 0;
                foreach (double item in ListLengthTable)
                {
                    total += item;
                }

                return total;
            }
        }
        /// <summary>
        /// LengthProfile and LengthTableProfile are set separately; nothing here derives one from
        /// the other.
        /// </summary>
        public class Class_WProfile
        {
            public double LengthProfile { set; get; }//Longitud real del prefíl
            public double LengthTableProfile { set; get; } //Longitud de la tabla del perfíl
            public List<Class_WLINK> Links { set; get; }//Lista de tramos

            public Class_WProfile()
            {
                Links = new List<Class_WLINK>();
            }
            public void AddLink(Class_WLINK link)
            {
                Links.Add(link);
            }
        }

        #endregion

        #region Class_WLINK, Class_WCROSS, Class_WVERTICES 

        public class Class_WLINK
        {
            public List<Class_WCROSS> Cross { set; get; }//Lista de cruces
            public List<Class_WVERTICES> Vertices { set; get; }//Lista de vértices

            public Polyline L_POLYLINE { set; get; }//Polilinea
            public string[] ATT_BCK_FROM { set; get; }//Todos los atributos del bloque from
            public string[] ATT_BCK_TO { set; get; } //Todos los atributos del bloque to
            public string ID { set; get; }//ID del tramo
            public string ID_FROM { set; get; }//ID del Nodo inicial del tramo
            public string ID_TO { set; get; } //ID del Nodo Final del tramo
            public bool START_LINK { set; get; }//Es el nodo inicio del levantamiento planialtimetrico
            public string LayerTopo { set; get; }//Layer Topografía
            public string LayerProfile { set; get; }//Layer Dibujado
            public double ElevationFrom { set; get; }//Elevación del nodo inicial del tramo
            public double ElevationTo { set; get; }//Elevación del Nodo Final del tramo
            public double DepthFrom { set; get; }//Profundidad inicial desde el layout
            public double DepthTo { set; get; }//Profundidad final desde el layout
            public double GradienteFrom { set; get; }//Gradiente del nodo inicial del tramo
            public double GradienteTo { set; get; }//Gradiente del Nodo Final del tramo
            public double InvertFrom { set; get; }
            public double InvertTo { set; get; }
            public double Diameter { set; get; }
            public double Length { set; get; }
            public string Material { set; get; }
            public double Roughness { set; get; }
            public double X_COORD_FROM { set; get; }
            public double Y_COORD_FROM { set; get; }

            public double X_COORD_TO { set; get; }

            public double Y_COORD_TO { set; get; }
            public double LengthTable { set; get; }
            public Dictionary<string, string> PropsLink { set; get; }//Propiedades del tramo

            /// <summary>
            /// PropsLink, Cross and Vertices start empty, so the Add methods can be called at once.
            /// </summary>
            public Class_WLINK() { PropsLink = new Dictionary<string, string>();Cross = new List<Class_WCROSS>();Vertices = new List<Class_WVERTICES>(); }
            /// <summary>
            /// Dictionary.Add throws ArgumentException when the key is already present, so each
            /// property name may be added only once per link.
            /// </summary>
            public void AddPropLink(string mKey, string mValue) { PropsLink.Add(mKey, mValue); }

            public void AddCross(Class_WCROSS cross)
            {
                Cross.Add(cross);
            }
            public void AddVertice(Class_WVERTICES vertex)
            {
                Vertices.Add(vertex);
            }
        }
        public class Class_WCROSS
        {
            public bool IsDrawCross { set; get; }
            public string IdCross { set; get; }//Id de los bloques dibujados
            public double Distance { set; get; }
            public string BlockName { set; get; }
            public string BlockLayer { set; get; }
            public double Diameter { set; get; }
            public double Elevation { set; get; }//Elevación desde la depresión inicial del tramo
            public double Depth { set; get; }//Profundidad desde la línea de tierra
            public string AttsBlockInfoCross { set; get; }

            public Class_WCROSS()
            {

            }
        }
        public class Class_WVERTICES
        {
            public string ID { set; get; }
            public int INDEX_V { set; get; }
            public double X_COORD { set; get; }
            public double Y_COORD { set; get; }
            public double ELEVATION { set; get; }
            public double GRADIENT { set; get; }
            public double DEPTH_PIPE { set; get; }
            public string ACCESSORY_BCK_NAME { set; get; }
            public string ACCESSORY_BCK_LAYER { set; get; }
            public string[] ACCESSORY_BCK_ATTS { set; get; }
            public int ACCESSORY_POSITION { set; get; }
            public double LENGTH_VERTICE { set; get; }

            public Class_WVERTICES()
            {
            }
        }
        public class Class_WNODE
        {
            public string ID { set; get; }
            public double X_COORD { set; get; }
            public double Y_COORD { set; get; }
            public double ELEVATION { set; get; }
            public Class_WNODE()
            {
            }
        }

        public class Class_List_WNODE
        {
            public List<Class_WNODE> ListNodes { get; set; }
            public Class_List_WNODE()
            {
                ListNodes = new List<Class_WNODE>();
            }
            /// <summary>
            /// Returns the ID of the first stored node within tolerance of (X, Y); otherwise it
            /// stores a new node there and returns the new ID. Distance is measured in the XY plane
            /// only, and a new node keeps ELEVATION at 0.
            /// </summary>
            public string CheckNode(double X, double Y, double tolerance = 0.1)
            {
                // The first match in list order wins, not the nearest, and the test is inclusive.
                // With the default 0.1, a node at (10, 10) matches a query at (10.03, 10.04),
                // whose distance is 0.05.
                Class_WNODE NODE = ListNodes.FirstOrDefault((item) => System.Math.Sqrt(System.Math.Pow(item.X_COORD - X, 2) + System.Math.Pow(item.Y_COORD - Y, 2)) <= tolerance);

                if (NODE != null) { return NODE.ID; }

                // IDs come from the current count: with three nodes the next is "N3". They stay
                // unique only while nodes are added solely through this method, since ListNodes
                // has a public setter and can be changed from outside.
                string mId = "N" + ListNodes.Count.ToString();
                Class_WNODE newNODE = new Class_WNODE() { ID = mId, X_COORD = X, Y_COORD = Y };
                ListNodes.Add(newNODE);
                return mId;
            }
        }

        #endregion
}
