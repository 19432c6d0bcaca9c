/*
 * Two AutoCAD commands for the sewer tools. TCAZ_STEMPLATE checks the account, asks for an .xlsx
 * path and builds a workbook through ClassOLEDB. That workbook holds a HELP sheet documenting each
 * input column, plus empty or pre-filled sheets for blocks, polylines, vertices, invert
 * elevations, profiles, profile table settings, topography and crossings. Every failure is routed
 * through a thrown exception whose message picks the dialog shown, and a finally block always
 * closes the connection and reports success only when no exception occurred. TCAZ_SFLOOR checks
 * for a premium account and shows the floor form modally while the active document is locked.
 */
using System;
using System.Data.SqlClient;
using System.Data.OleDb;

using System.IO;

using System.Net.NetworkInformation;
using System.Management;

using DelaunatorSharp;

using Newtonsoft;
using Newtonsoft.Json;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;

using Microsoft.Win32;

using Caldaria.Toolcaz.UTILS;

using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Windows;
using IMsg = System.Windows.Forms.IMessageFilter;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using Keys = System.Windows.Forms.Keys;

using acadApp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Caldaria.Toolcaz.SEWER
{
    public partial class ClassSewer
    {
        
        /// <summary>
        /// Builds the input template workbook. Control runs from the account check, to the save
        /// dialog, to one SQL command per sheet or row, then to the catch/finally pair that reports
        /// the outcome. Cancelling the dialog counts as a failure and shows the same error as a
        /// failed connection.
        /// </summary>
        [CommandMethod("TCAZ_STEMPLATE")]
        public void SewerTemplate()
        {
            // The result of the login call is not tested here, so only the free-account check on
            // the next line can stop the command.
            ClassLicenseToolcaz.ToolcazIsLogin();
            // Returns silently, with no message, when ToolcazAccountIsFree reports false; nothing
            // has been opened yet, so there is nothing to close.
            if (!ClassLicenseToolcaz.ToolcazAccountIsFree()) { return; }

            // Set only in the catch block and read in finally, so the success message appears only
            // when every step in the try block completed without throwing.
            bool error = false;
            ClassOLEDB conn = new ClassOLEDB();

            try
            {
                // Suggests a default file name and limits the dialog to .xlsx files, the format
                // the OLE DB connection below is opened on.
                System.Windows.Forms.SaveFileDialog save = new System.Windows.Forms.SaveFileDialog()
                {
                    FileName = "SEWER_ToolcazTemplate.xlsx",
                    Filter = "Excel File | *.xlsx"
                };

                // Any result other than OK falls to the else branch, which throws "6" so the user
                // sees the same "not generated" error as a failed connection.
                if (save.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Deletes an existing file at the chosen path, so the tables below are created
                    // in a fresh workbook rather than added to whatever the user selected.
                    if (File.Exists(save.FileName)) { File.Delete(save.FileName); }

                    // Replaces the placeholder connection with one opened in create mode on the
                    // chosen path; from here on, finally closes this instance.
                    conn = new ClassOLEDB(save.FileName, ClassOLEDB.ModeFile.fileCreate);
                    // A connection that reports IsError is turned into the "6" exception, so no
                    // SQL command runs against a failed connection.
                    if (conn.IsError) { throw new System.Exception("6"); }
                    //-> CREATE HELP (INFO) TABLE
                    conn.ExecuteCommand("create table HELP (HOJA varchar, COLUMNA varchar, TIPO_VARIABLE varchar, DESCRIPCIÓN varchar)");
                    // Each HELP row holds four values in the order HOJA (sheet), COLUMNA (column),
                    // TIPO_VARIABLE (type), DESCRIPCIÓN (description). The sheet values match the
                    // table names created further down, so a column renamed there should be
                    // renamed in its HELP row too.
                    conn.ExecuteCommand("insert into HELP values('BLOCKS','ID','Alfanumérico','ID del bloque')");
                    // Values are written as literals inside single quotes; any description text
                    // that needs an apostrophe would have to be doubled to keep the SQL valid.
                    conn.ExecuteCommand("insert into HELP values('BLOCKS','X_COORD','Decimal','Coordenada X del bloque')");
                    conn.ExecuteCommand("insert into HELP values('BLOCKS','Y_COORD','Decimal','Coordenada Y del bloque')");
                    conn.ExecuteCommand("insert into HELP values('BLOCKS','ELEVATION','Decimal','Elevación del bloque')");
                    conn.ExecuteCommand("insert into HELP values('BLOCKS','INV_ELEVAT','Decimal','Cota fondo MH')");
                    conn.ExecuteCommand("insert into HELP values('BLOCKS','BCK_NAME','Texto','Nombre del bloque(Debe existir en el archivo de Autocad)')");
                    // List-valued cells use ';' as separator. A layer cell is either a plain layer
                    // name or four items, name;color;linetype;lineweight, for example
                    // Tubería;2;Continuous;50 as the description shows.
                    conn.ExecuteCommand("insert into HELP values('BLOCKS','BCK_LAYER','Lista (Separador lista {;})','Layer del bloque ó lista de propiedades del layer-> {NombreLayer;ColorLayer;TipoLíneaLayer;GrosorLayer} -> {Tubería;2,Continuous;50}')");
                    conn.ExecuteCommand("insert into HELP values('BLOCKS','BCK_ATTS','Lista (Separador lista {;})','Atributo del bloque ó lista de atributos del bloque')");
                    conn.ExecuteCommand("insert into HELP values('POLYLINES','ID','Alfanumérico','ID de la polilínea (Tramo)')");
                    // ID_FROM and ID_TO on POLYLINES name the upstream and downstream structures,
                    // which are the IDs of rows in the BLOCKS sheet.
                    conn.ExecuteCommand("insert into HELP values('POLYLINES','ID_FROM','Alfanumérico','ID de la estructura aguas ARRIBA del tramo')");
                    conn.ExecuteCommand("insert into HELP values('POLYLINES','ID_TO','Alfanumérico','ID de la estructura aguas ABAJO del tramo')");
                    conn.ExecuteCommand("insert into HELP values('POLYLINES','LAYER_PLAN','Lista (Separador lista {;})','Layer de la polilínea ó lista de propiedades del layer -> {NombreLayer; ColorLayer; TipoLíneaLayer; GrosorLayer} -> {Tubería; 2,Continuous; 50}')");
                    conn.ExecuteCommand("insert into HELP values('POLYLINES','MID_BCK_NAME','Texto','Nombre del bloque de la mitad de la polilínea(Debe existir en el archivo de Autocad)')");
                    conn.ExecuteCommand("insert into HELP values('POLYLINES','MID_BCK_LAYER','Lista (Separador lista {;})','Layer del bloque ó lista de propiedades del layer-> {NombreLayer; ColorLayer; TipoLíneaLayer; GrosorLayer} -> {Nodo; 1,Continuous; 35}')");
                    conn.ExecuteCommand("insert into HELP values('POLYLINES','MID_BCK_ATTS','Lista (Separador lista {;})','Atributo del bloque ó lista de atributos del bloque de la mitad de la polilínea')");
                    conn.ExecuteCommand("insert into HELP values('POLYLINES','START_BCK_NAME','Texto','Nombre del bloque arranque (Debe existir en el archivo de Autocad)')");
                    conn.ExecuteCommand("insert into HELP values('POLYLINES','START_BCK_LAYER','Lista (Separador lista {;})','Layer del bloque arranque ó lista de propiedades del layer -> {NombreLayer; ColorLayer; TipoLíneaLayer; GrosorLayer} -> {Tubería; 2,Continuous; 50}')");
                    conn.ExecuteCommand("insert into HELP values('POLYLINES','END_BCK_NAME','Texto','Nombre del bloque que representa la línea de flujo (Debe existir en el archivo de Autocad)')");
                    conn.ExecuteCommand("insert into HELP values('POLYLINES','END_BCK_LAYER','Lista(Separador lista {;})','Layer del bloque que representa la línea de flujo ó lista de propiedades del layer -> {NombreLayer; ColorLayer; TipoLíneaLayer; GrosorLayer} -> {Tubería; 2,Continuous; 50}')");
                    // VERTICES rows share the polyline ID and are ordered by INDEX_V, so one
                    // polyline is described by several vertex rows.
                    conn.ExecuteCommand("insert into HELP values('VERTICES','ID','Alfanumérico','ID de la polilínea(Tramo)')");
                    conn.ExecuteCommand("insert into HELP values('VERTICES','INDEX_V','Entero','Índice del vértice de la polilínea')");
                    conn.ExecuteCommand("insert into HELP values('VERTICES','X_COORD','Decimal','Coordenada X del vértice de la polilínea')");
                    conn.ExecuteCommand("insert into HELP values('VERTICES','Y_COORD','Decimal','Coordenada Y del vértice de la polilínea')");
                    conn.ExecuteCommand("insert into HELP values('VERTICES','ELEVATION','Decimal','Elevación del vértice de la polilínea')");
                    conn.ExecuteCommand("insert into HELP values('ELEV_INVERT','ID','Alfanumérico','ID de la polilínea (Tramo)')");
                    conn.ExecuteCommand("insert into HELP values('ELEV_INVERT','ID_FROM','Alfanumérico','ID del tramo aguas ARRIBA')");
                    conn.ExecuteCommand("insert into HELP values('ELEV_INVERT','ID_TO','Alfanumérico','ID del tramo aguas ABAJO')");
                    // START_LINK marks a reach as a starting reach; per the description, either 1
                    // or X counts as a start.
                    conn.ExecuteCommand("insert into HELP values('ELEV_INVERT','START_LINK','Entero','Representa si el tramo es un arranque -> {1 ó X es un arranque}')");
                    conn.ExecuteCommand("insert into HELP values('ELEV_INVERT','FROM_BCK_ATTS','Lista (Separador lista {;})','Atributo del bloque ó lista de atributos del bloque aguas ARRIBA')");
                    conn.ExecuteCommand("insert into HELP values('ELEV_INVERT','TO_BCK_ATTS','Lista (Separador lista {;})','Atributo del bloque ó lista de atributos del bloque aguas ABAJO')");
                    conn.ExecuteCommand("insert into HELP values('PROFILE','ID','Alfanumérico','ID de la polilínea (Tramo)')");
                    conn.ExecuteCommand("insert into HELP values('PROFILE','ID_FROM','Alfanumérico','ID de la estructura aguas ARRIBA del tramo')");
                    conn.ExecuteCommand("insert into HELP values('PROFILE','ID_TO','Alfanumérico','ID de la estructura aguas ABAJO del tramo')");
                    conn.ExecuteCommand("insert into HELP values('PROFILE','START_LINK','Entero','Representa si el tramo es un arranque -> {1 ó X es un arranque}')");
                    // PLANE and PROFILE together group profile rows: rows with the same PLANE
                    // number belong to one sheet, and PROFILE numbers the profile within it.
                    conn.ExecuteCommand("insert into HELP values('PROFILE','PLANE','Entero','Representa el número del plano (PLANE & PROFILE -> Usados para agrupar perfiles por plano')");
                    conn.ExecuteCommand("insert into HELP values('PROFILE','PROFILE','Entero','Representa el número del perfil (PLANE & PROFILE -> Usados para agrupar perfiles por plano')");
                    conn.ExecuteCommand("insert into HELP values('PROFILE','LAYER_TOPO','Lista (Separador lista {;})','Layer de la rasante (Terreno) ó lista de propiedades del layer -> {NombreLayer; ColorLayer; TipoLíneaLayer; GrosorLayer} -> {45;30;Continuous;35}')");
                    conn.ExecuteCommand("insert into HELP values('PROFILE','LAYER_PROFILE','Lista (Separador lista {;})','Layer tubería en perfil ó lista de propiedades del layer -> {NombreLayer; ColorLayer; TipoLíneaLayer; GrosorLayer} -> {45;30;Continuous;35}')");
                    conn.ExecuteCommand("insert into HELP values('PROFILE','INVERT_FROM','Decimal','Cota batea aguas ARRIBA del tramo')");
                    conn.ExecuteCommand("insert into HELP values('PROFILE','INVERT_TO','Decimal','Cota batea aguas ABAJO del tramo')");
                    conn.ExecuteCommand("insert into HELP values('PROFILE','ELEV_FROM','Decimal','Cota terreno aguas ARRIBA del tramo')");
                    conn.ExecuteCommand("insert into HELP values('PROFILE','ELEV_TO','Decimal','Cota terreno aguas ABAJO del tramo')");
                    conn.ExecuteCommand("insert into HELP values('PROFILE','RIM_ELEV_FROM','Decimal','Cota tapa de la estructura aguas ARRIBA')");
                    conn.ExecuteCommand("insert into HELP values('PROFILE','RIM_ELEV_TO','Decimal','Cota tapa de la estructura aguas ABAJO')");
                    conn.ExecuteCommand("insert into HELP values('PROFILE','DIAMETER_MM','Decimal','Diámetro de la tubería (mm)')");
                    conn.ExecuteCommand("insert into HELP values('PROFILE','LENGTH','Decimal','Longitud tramo de tubería (m)')");
                    conn.ExecuteCommand("insert into HELP values('PROFILE','INFOP_BKATTS_FROM','Lista (Separador lista {;})','Atributo del bloque ó lista de atributos del bloque (Información estructura) aguas ARRIBA')");
                    conn.ExecuteCommand("insert into HELP values('PROFILE','INFOP_BKATTS_TO','Lista (Separador lista {;})','Atributo del bloque ó lista de atributos del bloque (Información estructura) aguas ABAJO')");
                    // LENGTH_ACUM is the cumulative profile length, described with the station
                    // format k#0+###.00.
                    conn.ExecuteCommand("insert into HELP values('PROFILE','LENGTH_ACUM','Decimal','Longitud acumulada de la tubería del perfil (m) -> Formato (k#0+###.00)')");
                    // SLOPE, FLOW, TIPO_PAV and DIAMETER_TABLE are optional and only matter when a
                    // FIELDS entry in PROFILE_SETTINGS names them.
                    conn.ExecuteCommand("insert into HELP values('PROFILE','SLOPE','Decimal','Pendiente de la tubería en el tramo (Opcional y referenciado en PROFILE_SETTINGS para dibujar en la tabla perfil)')");
                    conn.ExecuteCommand("insert into HELP values('PROFILE','FLOW','Decimal','Caudal de diseño de la tubería en el tramo (Opcional y referenciado en PROFILE_SETTINGS para dibujar en la tabla perfil)')");
                    conn.ExecuteCommand("insert into HELP values('PROFILE','TIPO_PAV','Texto','Tipo de paviemento o rasante del tramo (Opcional y referenciado en PROFILE_SETTINGS para dibujar en la tabla perfil)')");
                    conn.ExecuteCommand("insert into HELP values('PROFILE','DIAMETER_TABLE','Decimal','Díametro de la tubería (Opcional y referenciado en PROFILE_SETTINGS para dibujar en la tabla perfil)')");
                    // The SWMM_ columns carry roughness, section shape and diameter for a SWMM
                    // model, with the diameter in SWMM's own units rather than the millimetres of
                    // DIAMETER_MM.
                    conn.ExecuteCommand("insert into HELP values('PROFILE','SWMM_ROUGHNESS','Decimal','Rugosidad de la tubería')");
                    conn.ExecuteCommand("insert into HELP values('PROFILE','SWMM_SHAPE','Texto','Forma geométrica de la sección transversal del tramo (CIRCULAR)')");
                    conn.ExecuteCommand("insert into HELP values('PROFILE','SWMM_DIAMETER','Decimal','Diámetro del tramo (Según unidades de SWMMM)')");
                    conn.ExecuteCommand("insert into HELP values('PROFILE_SETTINGS','ROW_PROPERTY','Alfanumérico','Nombre de la propiedad a dibujar en la tabla perfil')");
                    conn.ExecuteCommand("insert into HELP values('PROFILE_SETTINGS','ROW_1','Alfanumérico','Fila 1 a dibujar en la tabla perfil')");
                    conn.ExecuteCommand("insert into HELP values('PROFILE_SETTINGS','ROW_2','Alfanumérico','Fila 2 a dibujar en la tabla perfil')");
                    conn.ExecuteCommand("insert into HELP values('PROFILE_SETTINGS','ROW_3','Alfanumérico','Fila 3 a dibujar en la tabla perfil')");
                    conn.ExecuteCommand("insert into HELP values('PROFILE_SETTINGS','ROW_4','Alfanumérico','Fila 4 a dibujar en la tabla perfil')");
                    conn.ExecuteCommand("insert into HELP values('PROFILE_SETTINGS','ROW_5','Alfanumérico','Fila 5 a dibujar en la tabla perfil')");
                    conn.ExecuteCommand("insert into HELP values('PROFILE_SETTINGS','ROW_6','Alfanumérico','Fila 6 a dibujar en la tabla perfil')");
                    conn.ExecuteCommand("insert into HELP values('PROFILE_SETTINGS','ROW_7','Alfanumérico','Fila 7 a dibujar en la tabla perfil')");
                    // ROW_n stands for any further settings columns the user adds. Those columns
                    // must cross-reference PROFILE columns by name, as the FIELDS row does below.
                    conn.ExecuteCommand("insert into HELP values('PROFILE_SETTINGS','ROW_n','Alfanumérico','Fila n a dibujar en la tabla perfil (Se pueden configurar los campos que el usuario desee y deben ser campos referencia cruzada entre las tablas PROFILE y PROFILE_SETTINGS)')");
                    // TOPOGRAPHY points are described as the input for TIN interpolation of
                    // terrain elevations.
                    conn.ExecuteCommand("insert into HELP values('TOPOGRAPHY','ID','Alfanumérico','ID punto de topografía (Usado para interpolar con TIN)')");
                    conn.ExecuteCommand("insert into HELP values('TOPOGRAPHY','X_COORD','Decimal','Coordenada X del punto de topografía (Usado para interpolar con TIN)')");
                    conn.ExecuteCommand("insert into HELP values('TOPOGRAPHY','Y_COORD','Decimal','Coordenada Y del punto de topografía (Usado para interpolar con TIN)')");
                    conn.ExecuteCommand("insert into HELP values('TOPOGRAPHY','ELEVATION','Decimal','Elevación del punto de topografía (Usado para interpolar con TIN)')");
                    conn.ExecuteCommand("insert into HELP values('CROSSINGS','ID_CROSS','Alfanumérico','ID tubería que cruza el tramo del perfil dibujado')");
                    conn.ExecuteCommand("insert into HELP values('CROSSINGS','ID_PROFILE','Alfanumérico','ID del tramo del perfil dibujado que posee un cruce')");
                    // CROSS_DISTANCE is measured from the ID_FROM structure of the profiled reach
                    // to the crossing pipe.
                    conn.ExecuteCommand("insert into HELP values('CROSSINGS','CROSS_DISTANCE','Decimal','Distancia desde el ID_FROM a la tubería que cruza al perfil')");
                    conn.ExecuteCommand("insert into HELP values('CROSSINGS','CROSS_BCK_NAME','Alfanumérico','Nombre del bloque correspondiente al cruce -> Para la norma de EPM {CRUACU = CRUCE ACUEDUCTO ; CRUALC = CRUCE ALCANTARILLADO}')");
                    conn.ExecuteCommand("insert into HELP values('CROSSINGS','CROSS_BCK_LAYER','Lista (Separador lista {;})','Atributo del bloque ó lista de atributos del bloque que cruza al perfil')");
                    conn.ExecuteCommand("insert into HELP values('CROSSINGS','CROSS_DIAMETER_MM','Decimal','Diámetro de la tubería que cruza al perfil (mm)')");
                    conn.ExecuteCommand("insert into HELP values('CROSSINGS','CROSS_X','Decimal','Coordenada X del cruce de las redes en planta')");
                    conn.ExecuteCommand("insert into HELP values('CROSSINGS','CROSS_Y','Decimal','Coordenada Y del cruce de las redes en planta')");
                    conn.ExecuteCommand("insert into HELP values('CROSSINGS','CROSS_DEPTH','Decimal','Profundidad de la tubería que cruza al perfil (m)')");
                    conn.ExecuteCommand("insert into HELP values('CROSSINGS','BCK_CROSS_INFO_ATTS','Lista (Separador lista {;})','Atributo del bloque ó lista de atributos del bloque que cruza al perfil')");

                    //-> CREATE LISTS(TABLES)
                    conn.ExecuteCommand("create table BLOCKS(ID varchar, X_COORD number, Y_COORD number, ELEVATION number, INV_ELEVAT number, BCK_NAME varchar, BCK_LAYER varchar, BCK_ATTS varchar, PROFILE_BKNAME varchar, PROFILE_BKLAYER varchar, PROFILE_BKDIAM_M number)");
                    // Columns declared varchar, number or integer set the type each sheet column
                    // is created with; numeric columns are the ones the HELP sheet lists as
                    // Decimal or Entero.
                    conn.ExecuteCommand("create table POLYLINES (ID varchar, ID_FROM varchar, ID_TO varchar, LAYER_PLAN varchar, MID_BCK_NAME varchar, MID_BCK_LAYER varchar, MID_BCK_ATTS varchar, START_BCK_NAME varchar, START_BCK_LAYER varchar, END_BCK_NAME varchar, END_BCK_LAYER varchar)");
                    // VERTICES links to POLYLINES only through the shared ID value; there is no
                    // key constraint, so matching IDs is left to the user.
                    conn.ExecuteCommand("create table VERTICES (ID varchar, INDEX_V integer, X_COORD number, Y_COORD number, ELEVATION number)");
                    // ELEV_INVERT repeats ID, ID_FROM and ID_TO so each reach's upstream and
                    // downstream block attributes can be supplied per row.
                    conn.ExecuteCommand("create table ELEV_INVERT (ID varchar, ID_FROM varchar, ID_TO varchar,START_LINK integer, FROM_BCK_ATTS varchar, TO_BCK_ATTS varchar)");
                    // PROFILE is the widest sheet. Its column names are the ones the
                    // PROFILE_SETTINGS FIELDS row refers to, so renaming one here breaks that
                    // cross-reference unless the settings row is changed too.
                    conn.ExecuteCommand("create table PROFILE (ID varchar, ID_FROM varchar, ID_TO varchar, START_LINK integer, PLANE integer, PROFILE integer, LAYER_TOPO varchar, LAYER_PROFILE varchar, INVERT_FROM number, INVERT_TO number, ELEV_FROM number, ELEV_TO number, RIM_ELEV_FROM number, RIM_ELEV_TO number, DIAMETER_MM number, LENGTH number, INFOP_BKATTS_FROM varchar, INFOP_BKATTS_TO varchar, LENGTH_ACUM number, SLOPE number, FLOW number, TIPO_PAV varchar, DIAMETER_TABLE number, SWMM_ROUGHNESS number, SWMM_SHAPE varchar, SWMM_DIAMETER number)");
                    // Each ROW_n column describes one row of the profile table, and each inserted
                    // settings row fills one property for all seven columns. Every insert below
                    // therefore has to supply exactly eight values in column order.
                    conn.ExecuteCommand("create table PROFILE_SETTINGS (ROW_PROPERTY varchar, ROW_1 varchar, ROW_2 varchar, ROW_3 varchar, ROW_4 varchar, ROW_5 varchar, ROW_6 varchar, ROW_7 varchar)");
                    // TITLE holds the caption of each profile table row, for example ROW_1 is
                    // ground elevation at the manhole axis (m).
                    conn.ExecuteCommand("insert into PROFILE_SETTINGS values('TITLE','Cota terreno en eje de cámara (m)','Cota batea en eje de cámara (m)','Longitud (m)','Pendiente (%)','Diámetro (mm)','Caudal (l/s)','Tipo de piso o pavimento')");
                    // ORIENTATION sets how each row's text is placed: the two elevation rows are
                    // VERTICAL and the other five are HORIZONTAL.
                    conn.ExecuteCommand("insert into PROFILE_SETTINGS values('ORIENTATION','VERTICAL','VERTICAL','HORIZONTAL','HORIZONTAL','HORIZONTAL','HORIZONTAL','HORIZONTAL')");
                    // FIELDS maps each table row to PROFILE columns; ROW_1 lists ELEV_FROM;ELEV_TO
                    // and ROW_2 INVERT_FROM;INVERT_TO, using the same ';' list separator as other
                    // list cells.
                    conn.ExecuteCommand("insert into PROFILE_SETTINGS values('FIELDS','ELEV_FROM;ELEV_TO','INVERT_FROM;INVERT_TO','LENGTH','SLOPE','DIAMETER_TABLE','FLOW','TIPO_PAV')");
                    // FORMAT tells how each field is read. Only ROW_7, the pavement type TIPO_PAV,
                    // is STRING; the other six are DOUBLE.
                    conn.ExecuteCommand("insert into PROFILE_SETTINGS values('FORMAT','DOUBLE','DOUBLE','DOUBLE','DOUBLE','DOUBLE','DOUBLE','STRING')");
                    // ROW_HEIGHT gives the two elevation rows a value of 7 and the rest 1,
                    // matching the VERTICAL orientation of those two rows above.
                    conn.ExecuteCommand("insert into PROFILE_SETTINGS values('ROW_HEIGHT','7','7','1','1','1','1','1')");
                    // WIDTH_FACTOR is 1 for all rows except the pavement-type row at 0.8.
                    conn.ExecuteCommand("insert into PROFILE_SETTINGS values('WIDTH_FACTOR','1','1','1','1','1','1','0.8')");
                    conn.ExecuteCommand("create table TOPOGRAPHY (ID varchar, X_COORD number, Y_COORD number, ELEVATION number)");
                    // CROSSINGS links each crossing to a profiled reach through ID_PROFILE, which
                    // should equal a PROFILE ID.
                    conn.ExecuteCommand("create table CROSSINGS (ID_CROSS varchar, ID_PROFILE varchar, CROSS_DISTANCE number, CROSS_BCK_NAME varchar, CROSS_BCK_LAYER varchar, CROSS_DIAMETER_MM number, CROSS_X number, CROSS_Y number, CROSS_ELEVATION number, CROSS_DEPTH number, INVERT_CROSS_PROFILE number, BCK_CROSS_INFO_ATTS varchar)");
                }

                else { throw new System.Exception("6"); }
            }
            catch (System.Exception ex)
            {
                // Recording the failure here stops finally from also showing the success message.
                error = true;
                // The exception message acts as an error code: "6" is raised for a cancelled
                // dialog and for a connection error, and anything else is an exception from the
                // commands themselves.
                switch (ex.Message)
                {
                    // Shown for code "6", that is, when the user cancelled the save dialog or the
                    // connection reported IsError.
                    case "6": System.Windows.Forms.MessageBox.Show("Archivo de Excel no generado", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error); break;

                    // Any other exception, for example a failed SQL command, is shown with its raw
                    // message and no title.
                    default: System.Windows.Forms.MessageBox.Show(ex.Message); break;
                }
            }
            finally
            {
                conn.CloseConnection();

                // Shown only when the try block finished without throwing, so a cancelled dialog
                // never reports success.
                if (!error) System.Windows.Forms.MessageBox.Show("Plantilla de excel creada sin problemas", "Plantilla alcantarillado", System.Windows.Forms.MessageBoxButtons.OK);
            }
        }
        
        /// <summary>
        /// Opens the sewer floor form. A premium account is required, and the form stays modal
        /// while the active document is locked.
        /// </summary>
        [CommandMethod("TCAZ_SFLOOR")]
        public void SewerFloorForm()
        {
            // As in the template command, the login call's result is not tested; only the premium
            // check gates the command.
            ClassLicenseToolcaz.ToolcazIsLogin();
            // Returns silently when the account is not premium; no document is locked and no form
            // is created in that case.
            if (!ClassLicenseToolcaz.ToolcazAccountIsPremium()) { return; }

            // Takes the document that is active when the command runs; the lock and the form both
            // apply to this document.
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            // The lock is held for the whole time the form is open, so code run from the form can
            // write to this document's database; it is released when the using block ends.
            using (acDoc.LockDocument())
            {
                // A new form instance is created on each command run, so no state carries over
                // between runs.
                frmSewerFloor sF = new frmSewerFloor();

                // ShowDialog blocks until the form closes, which keeps the lock from being
                // released early. The form is disposed afterwards.
                sF.ShowDialog();
                sF.Dispose();
            }
        }
    }
}
