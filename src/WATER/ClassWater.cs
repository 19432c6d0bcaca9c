/*
 * Provides two AutoCAD commands for the water module. TCAZ_WTEMPLATE asks for a save path, deletes
 * any file already there, and builds a new Excel workbook through ClassOLEDB. The workbook gets a
 * HELP sheet that describes the expected columns, empty data sheets to fill in, and a
 * WPROFILE_SETTINGS sheet preloaded with sample rows. Every failure becomes an exception: the
 * message "6" maps to a fixed "file not generated" dialog, and any other message is shown as is. A
 * finally block always closes the connection and reports success only if no exception was caught.
 * TCAZ_WFLOOR locks the active drawing and shows the frmWaterFloor form modally, after its own
 * account check.
 */
using System;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Caldaria.Toolcaz.UTILS;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Exception = System.Exception;

namespace Caldaria.Toolcaz.WATER
{
    public partial class ClassWater
    {
        /// <summary>
        /// Registers the template generator as the AutoCAD command TCAZ_WTEMPLATE. It needs no open
        /// selection or drawing data, because it only writes an external workbook.
        /// </summary>
        [CommandMethod("TCAZ_WTEMPLATE")]
        public void WaterFloorTemplate()
        {
            // The login helper runs first. The command then goes on only if ToolcazAccountIsFree
            // returns true; otherwise it returns before any dialog or file work.
            ClassLicenseToolcaz.ToolcazIsLogin();
            if (!ClassLicenseToolcaz.ToolcazAccountIsFree()) return;

            // Set to true only inside the catch block. The finally block reads it to decide
            // whether to show the success message.
            bool isError = false;
            
            // Starts as a parameterless instance so the finally block always has an object to call
            // CloseConnection on. This covers a cancelled dialog or an exception thrown before the
            // real connection exists.
            var connexcel = new ClassOLEDB();
            try
            {
                // The suggested name and the filter point the user to an .xlsx file. The chosen
                // path is passed unchanged to ClassOLEDB.
                var dlgfile = new System.Windows.Forms.SaveFileDialog()
                {
                    FileName = "WATER_ToolcazTemplate.xlsx",
                    Filter = "Excel File | *.xlsx",
                };

                // Any result other than OK falls through to the else branch. That branch throws
                // "6", so a cancel shows the same error dialog as a failed workbook creation.
                if (dlgfile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // An existing file is removed first so the create-mode connection starts
                    // without a file at that path. If the file is locked or open elsewhere,
                    // File.Delete throws and the default catch branch shows that exception's
                    // message.
                    if (File.Exists(dlgfile.FileName))
                    {
                        File.Delete(dlgfile.FileName);
                    }

                    // This replaces the placeholder from above, so the finally block closes the
                    // connection to the new workbook.
                    connexcel = new ClassOLEDB(dlgfile.FileName, ClassOLEDB.ModeFile.fileCreate);
                    // Only the opening of the connection is checked here. A failed open is
                    // reported through the same code "6" as a cancelled dialog.
                    if (connexcel.IsError) throw new Exception("6");
                    // APARTADO DE AYUDA
                    connexcel.ExecuteCommand("create table HELP (HOJA varchar, COLUMNA varchar, TIPO_VARIABLE varchar, DESCRIPCIÓN varchar)");
                    
                    //BLOCKS

                    connexcel.ExecuteCommand("insert into HELP values('BLOCKS','ID','Alfanumérico','ID del bloque')");
                    // Each HELP row is (sheet, column, value type, description), written as
                    // literal SQL text. The rows are grouped by the sheet they document, in the
                    // same order the data sheets are created below.
                    connexcel.ExecuteCommand("insert into HELP values('BLOCKS','X_COORD','Decimal','Coordenada X del bloque')");
                    connexcel.ExecuteCommand("insert into HELP values('BLOCKS','Y_COORD','Decimal','Coordenada Y del bloque')");
                    connexcel.ExecuteCommand("insert into HELP values('BLOCKS','ELEVATION','Decimal','Elevación del bloque')");
                    connexcel.ExecuteCommand("insert into HELP values('BLOCKS','BCK_NAME','Texto','Nombre del bloque(Debe existir en el archivo de Autocad)')");
                    // BCK_LAYER accepts either a plain layer name or a braced list split by ";" in
                    // the order name, colour, linetype, lineweight. The same pattern is described
                    // for the other *_LAYER columns.
                    connexcel.ExecuteCommand("insert into HELP values('BLOCKS','BCK_LAYER','Lista (Separador lista {;})','Layer del bloque ó lista de propiedades del layer-> {NombreLayer;ColorLayer;TipoLíneaLayer;GrosorLayer} -> {Tubería;2,Continuous;50}')");
                    connexcel.ExecuteCommand("insert into HELP values('BLOCKS','BCK_ATTS','Lista (Separador lista {;})','Atributo del bloque ó lista de atributos del bloque')");

                    //POLYLINES (PLACEMENT_POINTS)

                    connexcel.ExecuteCommand("insert into HELP values('POLYLINES','ID','Alfanumérico','ID de la polilínea(Tramo)')");
                    // ID_FROM and ID_TO name the upstream and downstream node of a segment.
                    // POLYLINES rows therefore refer to node IDs listed elsewhere rather than to
                    // coordinates.
                    connexcel.ExecuteCommand("insert into HELP values('POLYLINES','ID_FROM','Alfanumérico','ID del nodo aguas ARRIBA del tramo')");
                    connexcel.ExecuteCommand("insert into HELP values('POLYLINES','ID_TO','Alfanumérico','ID del nodo aguas ABAJO del tramo')");
                    connexcel.ExecuteCommand("insert into HELP values('POLYLINES','LAYER_PLAN','Lista (Separador lista {;})','Layer de la polilínea ó lista de propiedades del layer -> { NombreLayer; ColorLayer; TipoLíneaLayer; GrosorLayer} -> {Tubería; 2,Continuous; 50}')");
                    connexcel.ExecuteCommand("insert into HELP values('POLYLINES','MID_BCK_NAME','Texto','Nombre del bloque de la mitad de la polilínea (Debe existir en el archivo de Autocad)')");
                    connexcel.ExecuteCommand("insert into HELP values('POLYLINES','MID_BCK_LAYER','Lista (Separador lista {;})','Layer del bloque ó lista de propiedades del layer-> { NombreLayer; ColorLayer; TipoLíneaLayer; GrosorLayer} -> {Nodo; 1,Continuous; 35}')");
                    connexcel.ExecuteCommand("insert into HELP values('POLYLINES','MID_BCK_ATTS','Lista (Separador lista {;})','Atributo del bloque ó lista de atributos del bloque de la mitad de la polilínea')");

                    //VERTICES (PLACEMENT_POINTS)

                    connexcel.ExecuteCommand("insert into HELP values('VERTICES','ID','Alfanumérico','ID de la polilínea(Tramo)')");
                    // VERTICES rows share the ID of their POLYLINES segment. INDEX_V gives each
                    // vertex's position within that polyline.
                    connexcel.ExecuteCommand("insert into HELP values('VERTICES','INDEX_V','Entero','Índice del vértice de la polilínea')");
                    connexcel.ExecuteCommand("insert into HELP values('VERTICES','X_COORD','Decimal','Coordenada X del vértice de la polilínea')");
                    connexcel.ExecuteCommand("insert into HELP values('VERTICES','Y_COORD','Decimal','Coordenada Y del vértice de la polilínea')");
                    connexcel.ExecuteCommand("insert into HELP values('VERTICES','ELEVATION','Decimal','Elevación del vértice de la polilínea')");
                    connexcel.ExecuteCommand("insert into HELP values('VERTICES','DEPTH_PIPE','Decimal','Profundida de la tubería en el vértice')");
                    connexcel.ExecuteCommand("insert into HELP values('VERTICES','GRADIENT','Decimal','Gradiente de energía en el vértice')");
                    connexcel.ExecuteCommand("insert into HELP values('VERTICES','ACCESSORY_BCK_NAME','Texto','Nombre del bloque que representa el accesorio en el vértice')");
                    connexcel.ExecuteCommand("insert into HELP values('VERTICES','ACCESSORY_BCK_LAYER','Lista (Separador lista {;})','Layer del bloque ó lista de propiedades del layer-> { NombreLayer; ColorLayer; TipoLíneaLayer; GrosorLayer} -> {Accesorio; 1,Continuous; 35}')");
                    connexcel.ExecuteCommand("insert into HELP values('VERTICES','ACCESSORY_BCK_ATTS','Lista (Separador lista {;})','Atributo del bloque ó lista de atributos del bloque que representa el accesorio en el vértice')");
                    // ACCESSORY_POSITION is a small integer code whose three values are spelled
                    // out in the description text: ground level, pipe crown, or pipe invert.
                    connexcel.ExecuteCommand("insert into HELP values('VERTICES','ACCESSORY_POSITION','Entero','Posición del accesorio en el vértice -> {1: Terreno, 2: Cota clave, 3: Cota batea}')");

                    //WPROFILE (PLACEMENT_PROFILE)

                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE','ID','Alfanumérico','ID de la polilínea (Tramo)')");
                    // WPROFILE describes each segment as it appears in a profile view. It uses
                    // upstream and downstream pairs (_FROM and _TO) for elevation, depth, invert
                    // and gradient.
                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE','ID_FROM','Alfanumérico','ID de la estructura aguas ARRIBA del tramo')");
                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE','ID_TO','Alfanumérico','ID de la estructura aguas ABAJO del tramo')");
                    // PLANE and PROFILE are integers used together to group segments into one
                    // profile drawn on one sheet.
                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE','PLANE','Entero','Representa el número del plano (PLANE & PROFILE -> Usados para agrupar perfiles por plano')");
                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE','PROFILE','Entero','Representa el número del perfil (PLANE & PROFILE -> Usados para agrupar perfiles por plano')");
                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE','LAYER_TOPO','Lista (Separador lista {;})','Layer de la rasante (Terreno) ó lista de propiedades del layer -> {NombreLayer; ColorLayer; TipoLíneaLayer; GrosorLayer} -> {45;30;Continuous;35}')");
                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE','LAYER_PROFILE','Lista (Separador lista {;})','Layer tubería en perfil ó lista de propiedades del layer -> {NombreLayer; ColorLayer; TipoLíneaLayer; GrosorLayer} -> {45;30;Continuous;35}')");
                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE','ELEV_FROM','Decimal','Cota terreno aguas ARRIBA del tramo')");
                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE','ELEV_TO','Decimal','Cota terreno aguas ABAJO del tramo')");
                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE','DEPTH_FROM','Decimal','Profundidad de la tubería aguas ARRIBA del tramo')");
                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE','DEPTH_TO','Decimal','Profundidad de la tubería aguas ABAJO del tramo')");
                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE','INVERT_FROM','Decimal','Cota batea aguas ARRIBA del tramo')");
                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE','INVERT_TO','Decimal','Cota batea aguas ABAJO del tramo')");
                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE','GRADIENT_FROM','Decimal','Gradiente de energía aguas ARRIBA del tramo')");
                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE','GRADIENT_TO','Decimal','Gradiente de energía aguas ABAJO del tramo')");
                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE','DIAMETER_MM','Decimal','Diámetro de la tubería (mm)')");
                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE','ATT_BCK_FROM','Lista (Separador lista {;})','Atributo del bloque ó lista de atributos del bloque (Información nodo) aguas ARRIBA')");
                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE','ATT_BCK_TO','Lista (Separador lista {;})','Atributo del bloque ó lista de atributos del bloque (Información nodo) aguas ABAJO')");
                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE','LENGTH','Decimal','Longitud tramo de tubería (m)')");
                    // LENGTH_ACUM is the running length along the profile. Its description gives
                    // the chainage display pattern k#0+###.00.
                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE','LENGTH_ACUM','Decimal','Longitud acumulada de la tubería del perfil (m) -> Formato (k#0+###.00)')");
                    // FLOW, TIPO_PAV and DIAMETER_TABLE are optional. They only appear in the
                    // drawn profile table when a WPROFILE_SETTINGS FIELDS entry names them.
                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE','FLOW','Decimal','Caudal de diseño de la tubería en el tramo (Opcional y referenciado en PROFILE_SETTINGS para dibujar en la tabla perfil)')");
                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE','TIPO_PAV','Textp','Tipo de paviemento o rasante del tramo (Opcional y referenciado en PROFILE_SETTINGS para dibujar en la tabla perfil)')");
                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE','DIAMETER_TABLE','Decimal','Díametro de la tubería (Opcional y referenciado en PROFILE_SETTINGS para dibujar en la tabla perfil)')");

                    //PROFILE_SETTINGS

                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE_SETTINGS','ROW_PROPERTY','Alfanumérico','Nombre de la propiedad a dibujar en la tabla perfil')");
                    // In WPROFILE_SETTINGS, each ROW_k column describes one row of the profile
                    // table. Each record, keyed by ROW_PROPERTY, sets one property of all those
                    // rows.
                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE_SETTINGS','ROW_1','Alfanumérico','Fila 1 a dibujar en la tabla perfil')");
                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE_SETTINGS','ROW_2','Alfanumérico','Fila 2 a dibujar en la tabla perfil')");
                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE_SETTINGS','ROW_3','Alfanumérico','Fila 3 a dibujar en la tabla perfil')");
                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE_SETTINGS','ROW_4','Alfanumérico','Fila 4 a dibujar en la tabla perfil')");
                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE_SETTINGS','ROW_5','Alfanumérico','Fila 5 a dibujar en la tabla perfil')");
                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE_SETTINGS','ROW_6','Alfanumérico','Fila 6 a dibujar en la tabla perfil')");
                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE_SETTINGS','ROW_7','Alfanumérico','Fila 7 a dibujar en la tabla perfil')");
                    // ROW_n documents that more ROW columns may be added. Their FIELDS values must
                    // match column names in the profile sheet.
                    connexcel.ExecuteCommand("insert into HELP values('WPROFILE_SETTINGS','ROW_n','Alfanumérico','Fila n a dibujar en la tabla perfil (Se pueden configurar los campos que el usuario desee y deben ser campos referencia cruzada entre las tablas PROFILE y PROFILE_SETTINGS)')");

                    //TOPOGRAPHY

                    connexcel.ExecuteCommand("insert into HELP values('TOPOGRAPHY','ID','Alfanumérico','ID punto de topografía (Usado para interpolar con TIN)')");
                    // TOPOGRAPHY points are described as the input for TIN interpolation of ground
                    // elevations.
                    connexcel.ExecuteCommand("insert into HELP values('TOPOGRAPHY','X_COORD','Decimal','Coordenada X del punto de topografía (Usado para interpolar con TIN)')");
                    connexcel.ExecuteCommand("insert into HELP values('TOPOGRAPHY','Y_COORD','Decimal','Coordenada Y del punto de topografía (Usado para interpolar con TIN)')");
                    connexcel.ExecuteCommand("insert into HELP values('TOPOGRAPHY','ELEVATION','Decimal','Elevación del punto de topografía (Usado para interpolar con TIN)')");

                    //CROSSINGS

                    connexcel.ExecuteCommand("insert into HELP values('CROSSINGS','ID_CROSS','Alfanumérico','ID tubería que cruza el tramo del perfil dibujado')");
                    // CROSSINGS links a crossing pipe (ID_CROSS) to the profile segment it crosses
                    // (ID_PROFILE). CROSS_DISTANCE is measured from that segment's ID_FROM end.
                    connexcel.ExecuteCommand("insert into HELP values('CROSSINGS','ID_PROFILE','Alfanumérico','ID del tramo del perfil dibujado que posee un cruce')");
                    connexcel.ExecuteCommand("insert into HELP values('CROSSINGS','CROSS_DISTANCE','Decimal','Distancia desde el ID_FROM a la tubería que cruza al perfil')");
                    // The CRUACU and CRUALC block names are given in the text only as examples for
                    // one drawing standard. Any block name present in the drawing can be entered.
                    connexcel.ExecuteCommand("insert into HELP values('CROSSINGS','CROSS_BCK_NAME','Alfanumérico','Nombre del bloque correspondiente al cruce -> Para la norma de EPM {CRUACU = CRUCE ACUEDUCTO ; CRUALC = CRUCE ALCANTARILLADO}')");
                    connexcel.ExecuteCommand("insert into HELP values('CROSSINGS','CROSS_BCK_LAYER','Lista (Separador lista {;})','Atributo del bloque ó lista de atributos del bloque que cruza al perfil')");
                    connexcel.ExecuteCommand("insert into HELP values('CROSSINGS','CROSS_DIAMETER_MM','Decimal','Diámetro de la tubería que cruza al perfil (mm)')");
                    connexcel.ExecuteCommand("insert into HELP values('CROSSINGS','CROSS_ELEVATION','Decimal','Cota terreno (m) en el cruce de las redes')");
                    connexcel.ExecuteCommand("insert into HELP values('CROSSINGS','CROSS_DEPTH','Decimal','Profundidad de la tubería que cruza al perfil (m)')");
                    connexcel.ExecuteCommand("insert into HELP values('CROSSINGS','BCK_CROSS_INFO_ATTS','Lista (Separador lista {;})','Atributo del bloque ó lista de atributos del bloque que cruza al perfil')");

                    // APARTADO DE TABLAS

                    //blocks
                    connexcel.ExecuteCommand("create table BLOCKS(ID varchar, X_COORD number, Y_COORD number, ELEVATION number, BCK_NAME varchar, BCK_LAYER varchar, BCK_ATTS varchar)");

                    //polylines 
                    connexcel.ExecuteCommand("create table POLYLINES (ID varchar, ID_FROM varchar, ID_TO varchar, LAYER_PLAN varchar, MID_BCK_NAME varchar, MID_BCK_LAYER varchar, MID_BCK_ATTS varchar)");

                    // vertex 
                    connexcel.ExecuteCommand("create table VERTICES (ID varchar, INDEX_V integer, X_COORD number, Y_COORD number, ELEVATION number, DEPTH_PIPE number, GRADIENT number, ACCESSORY_BCK_NAME varchar, ACCESSORY_BCK_LAYER varchar, ACCESSORY_BCK_ATTS varchar, ACCESSORY_POSITION integer)");

                    //profile 
                    connexcel.ExecuteCommand("create table WPROFILE (ID varchar, ID_FROM varchar, ID_TO varchar, PLANE integer, PROFILE integer, LAYER_TOPO varchar, LAYER_PROFILE varchar, ELEV_FROM number, ELEV_TO number, DEPTH_FROM number, DEPTH_TO number, INVERT_FROM number, INVERT_TO number, GRADIENT_FROM number, GRADIENT_TO number, DIAMETER_MM number, ATT_BCK_FROM varchar, ATT_BCK_TO varchar, LENGTH number, LENGTH_ACUM number, FLOW number, TIPO_PAV varchar, DIAMETER_TABLE number, MATERIAL varchar)");

                    //profile settings
                    connexcel.ExecuteCommand("create table WPROFILE_SETTINGS (ROW_PROPERTY varchar, ROW_1 varchar, ROW_2 varchar, ROW_3 varchar, ROW_4 varchar, ROW_5 varchar, ROW_6 varchar)");

                    //PROFILE SETTINGS EX
                    connexcel.ExecuteCommand("insert into WPROFILE_SETTINGS values('TITLE','Cota terreno (m)','Cota batea tubería (m)','Longitud (m)','Diámetro (mm)','Caudal (l/s)','Material')");
                    // ORIENTATION sets how each table row's values are laid out: the first two
                    // rows VERTICAL, the rest HORIZONTAL.
                    connexcel.ExecuteCommand("insert into WPROFILE_SETTINGS values('ORIENTATION','VERTICAL','VERTICAL','HORIZONTAL','HORIZONTAL','HORIZONTAL','HORIZONTAL')");
                    // FIELDS names the WPROFILE columns each row draws. A ";" joins an upstream
                    // and a downstream field, so ROW_1 draws ELEV_FROM and ELEV_TO, and ROW_6
                    // draws MATERIAL, a WPROFILE column.
                    connexcel.ExecuteCommand("insert into WPROFILE_SETTINGS values('FIELDS','ELEV_FROM;ELEV_TO','INVERT_FROM;INVERT_TO','LENGTH','DIAMETER_TABLE','FLOW','MATERIAL')");
                    // FORMAT pairs with FIELDS: the five numeric rows are DOUBLE and the material
                    // row is STRING.
                    connexcel.ExecuteCommand("insert into WPROFILE_SETTINGS values('FORMAT','DOUBLE','DOUBLE','DOUBLE','DOUBLE','DOUBLE','STRING')");
                    // ROW_HEIGHT gives the two VERTICAL rows 7 and every HORIZONTAL row 1. Traced
                    // for ROW_2: title "Cota batea tubería (m)", VERTICAL, INVERT_FROM;INVERT_TO,
                    // DOUBLE, height 7.
                    connexcel.ExecuteCommand("insert into WPROFILE_SETTINGS values('ROW_HEIGHT','7','7','1','1','1','1')");
                    // WIDTH_FACTOR is 1 for every row except Material, which gets 0.8.
                    connexcel.ExecuteCommand("insert into WPROFILE_SETTINGS values('WIDTH_FACTOR','1','1','1','1','1','0.8')");

                    //topography 
                    connexcel.ExecuteCommand("create table TOPOGRAPHY (ID varchar, X_COORD number, Y_COORD number, ELEVATION number)");

                    //crossings
                    connexcel.ExecuteCommand("create table CROSSINGS (ID_CROSS varchar, ID_PROFILE varchar, CROSS_DISTANCE number, CROSS_BCK_NAME varchar, CROSS_BCK_LAYER varchar, CROSS_DIAMETER_MM number, CROSS_ELEVATION number, CROSS_DEPTH number, BCK_CROSS_INFO_ATTS varchar)");
                }
                else
                {
                    // Reached when the save dialog is cancelled or closed. No file is created and
                    // the error dialog is shown.
                    throw new Exception("6");
                }

            }
            catch (Exception Err)
            {
                isError = true;
                // The exception message serves as an error code. "6" is the only code thrown in
                // this method; every other exception falls to the default case.
                switch (Err.Message)
                {
                    case "6":
                        System.Windows.Forms.MessageBox.Show("Archivo de Excel no generado", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        break;
                    default:
                        // Shows the raw message of unexpected exceptions, such as those raised by
                        // File.Delete or by ClassOLEDB calls.
                        System.Windows.Forms.MessageBox.Show(Err.Message);
                        break;
                }
            }
            finally
            {
                // Runs on every path, including cancel. It closes either the placeholder or the
                // real connection, whichever connexcel holds at that point.
                connexcel.CloseConnection();
                // The success dialog appears only when the catch block did not run. On a cancel
                // the user sees just the error dialog.
                if(!isError) System.Windows.Forms.MessageBox.Show("Plantilla de excel creada sin problemas", "Plantilla acueducto", System.Windows.Forms.MessageBoxButtons.OK);
            }
        }
        /// <summary>
        /// Registers TCAZ_WFLOOR, which opens the water network form.
        /// </summary>
        [CommandMethod("TCAZ_WFLOOR")]
        public void WaterFloorForm()
        {
            ClassLicenseToolcaz.ToolcazIsLogin();
            // Unlike the template command, this one returns unless ToolcazAccountIsPremium returns
            // true.
            if (!ClassLicenseToolcaz.ToolcazAccountIsPremium()) return;

            // Uses the drawing active when the command starts. The document lock is held for the
            // whole life of the modal form and released when ShowDialog returns.
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                // ShowDialog blocks until the form closes. Any drawing changes the form makes
                // therefore happen while the lock above is held.
                var start = new frmWaterFloor();
                start.ShowDialog();
            }
        }
    }
}
