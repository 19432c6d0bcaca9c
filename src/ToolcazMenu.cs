/*
 * Sets up the TOOLCAZ plugin's start and shutdown in AutoCAD. On load it hooks assembly resolution
 * so that dependencies embedded as resources can be loaded from memory, and it records a usage
 * metric. It then reads the AutoCAD release and, only on the 2019 release, builds a TOOLCAZ
 * pull-down whose items each send a TCAZ_ command to the command line. On unload it takes that
 * pull-down off the menu bar if it is there. The two resolver handlers share one static cache
 * keyed by resource name, so either handler returns an assembly the other already loaded. A second
 * extension class defines a COUNT command that reports how many objects are selected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AutoCAD.Runtime;
using System.Diagnostics;
using Caldaria.Toolcaz.UTILS;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using Interop = Autodesk.AutoCAD.Interop;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace Caldaria.Toolcaz
{
    /// <summary>
    /// AutoCAD calls Initialize when the assembly loads and Terminate when it unloads. The class
    /// keeps no instance state, only the static cache shared by the two resolvers.
    /// </summary>
    public class ToolcazMenu : IExtensionApplication
    {
        #region INICIAR TOOLCAZ - VERSIÓN AUTOCAD

        /// <summary>
        /// INICIALIZAR TOOLCAZ - ACLARACIONES
        /// 
        /// * POR CADA NIVEL DE SUBMENU SE DEBE CREAR UNA VARIABLE ADICIONAL  (Ejemplo en este código ver ACUEDUCTO Y ALCANTARILLADO)
        /// </summary>
        
        public void Initialize()
        {
            // The resolvers are registered before anything else, so assemblies shipped as embedded
            // resources can be found by the later startup calls and by the commands. The runtime
            // asks the handlers in the order they were added, so the general handler runs before
            // the SWMM one.
            LoadExternal_DLL(); //Cargar dll externo

            Load_DLL_SWMM(); //Cargar DLL de SWMM

            ClassLicenseToolcaz license = new ClassLicenseToolcaz();
            ClassLicenseToolcaz.ToolcazUpdateMetrics_SERVER(); // ADD MÉTRICA USO TOOLCAZ

            // The switch compares only the first four characters of ACADVER, so any value starting
            // with "23.0" selects the 2019 branch whatever follows. The value must be at least
            // four characters long for Substring to succeed.
            string AcadVersion = (string)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("ACADVER");

            // Every branch below, the default included, overwrites this value, so it never reaches
            // the debug output.
            string AcadCategory = "20xx";

            switch (AcadVersion.Substring(0,4))
            {
                // The 2021 and 2020 branches only set the label. Neither builds the menu, so on
                // those releases the TCAZ_ commands have no pull-down.
                case "24.0": //AUTOCAD 2021
                    AcadCategory = "2021";
                    break;

                case "23.1": //AUTOCAD 2020
                    AcadCategory = "2020";
                    break;

                case "23.0": //AUTOCAD 2019

                    AcadCategory = "2019";
                    
                    /*INITIALIZE CODE TOOLCAZ GUI*/
                    Interop.AcadApplication acadApplication = (Interop.AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
                    // Item(0) is the first loaded menu group. Terminate looks up the same group to
                    // remove the menu.
                    Interop.AcadMenuGroup acadMenuGroup = acadApplication.MenuGroups.Item(0);

                    // The new pop-up stays invisible until InsertInMenuBar runs at the end of this
                    // branch.
                    Interop.AcadPopupMenu MenuToolcaz = acadMenuGroup.Menus.Add("TOOLCAZ");
                    // Code point 32 is a space. Appended to the macro, it ends the command name
                    // the way pressing the space bar would, so picking the item runs the command.
                    // Every item below uses the same pattern.
                    string command = "TCAZ_START_SESSION" + char.ConvertFromUtf32(32);
                    // An index of Count + 1 is past the current end, so each item is appended and
                    // items appear in the order they are added. For example, the empty menu takes
                    // this item, then Generar GUID goes after it.
                    Interop.AcadPopupMenuItem menuItemTool = MenuToolcaz.AddMenuItem(MenuToolcaz.Count + 1, "Iniciar sesión", command);
                    menuItemTool.HelpString = "Iniciar sesión TOOLCAZ";
                    /*----------------------------*/

                    /*GUID*/
                    command = "TCAZ_GUID" + char.ConvertFromUtf32(32);
                    menuItemTool = MenuToolcaz.AddMenuItem(MenuToolcaz.Count + 1, "Generar GUID", command);
                    menuItemTool.HelpString = "Generar GUID para registrar el PC en TOOLCAZ";
                    /*----------------------------*/

                    /*ACUEDUCTO*/
                    //DIBUJO EN PLANTA
                    Interop.AcadPopupMenu MenuWater = MenuToolcaz.AddSubMenu("", "Acueducto");
                    // These items go into the Acueducto submenu because they use MenuWater and its
                    // own Count, not the top menu's.
                    command = "TCAZ_WFLOOR" + char.ConvertFromUtf32(32);
                    menuItemTool = MenuWater.AddMenuItem(MenuWater.Count + 1, "Dibujo en planta", command);
                    menuItemTool.HelpString = "Dibujar planta de acueducto desde un archivo de Excel";

                    //DIBUJO PERFILES
                    command = "TCAZ_WPROFILE" + char.ConvertFromUtf32(32);
                    menuItemTool = MenuWater.AddMenuItem(MenuWater.Count + 1, "Dibujo perfiles", command);
                    menuItemTool.HelpString = "Dibujar perfiles de acueducto desde un archivo de Excel";

                    //RUTA DE DOS NODOS
                    command = "TCAZ_WSEQPROFILE" + char.ConvertFromUtf32(32);
                    menuItemTool = MenuWater.AddMenuItem(MenuWater.Count + 1, "Calcular ruta entre dos nodos", command);
                    menuItemTool.HelpString = "Calcular las 10 rutas posibles entre dos puntos definidos START y END desde un archivo de Excel (Grafo no dirigido)";

                    //EXPORTAR EPANET
                    command = "TCAZ_EPANET" + char.ConvertFromUtf32(32);
                    menuItemTool = MenuWater.AddMenuItem(MenuWater.Count + 1, "Convertir plantilla a EPANET", command);
                    menuItemTool.HelpString = "Exportar a EPANET desde un archivo de Excel";

                    /*ALCANTARILLADO*/
                    //DIBUJO EN PLANTA
                    Interop.AcadPopupMenu MenuSewer = MenuToolcaz.AddSubMenu("", "Alcantarillado");
                    // The same pattern fills the Alcantarillado submenu through MenuSewer.
                    command = "TCAZ_SFLOOR" + char.ConvertFromUtf32(32);
                    menuItemTool = MenuSewer.AddMenuItem(MenuSewer.Count + 1, "Dibujo en planta", command);
                    menuItemTool.HelpString = "Dibujar planta de alcantarillado desde un archivo de Excel";

                    //DIBUJO PERFILES
                    command = "TCAZ_SPROFILE" + char.ConvertFromUtf32(32);
                    menuItemTool = MenuSewer.AddMenuItem(MenuSewer.Count + 1, "Dibujo perfiles", command);
                    menuItemTool.HelpString = "Dibujar perfiles de alcantarillado desde un archivo de Excel";

                    //SECUENCIA PERFILES
                    command = "TCAZ_SSEQPROFILE" + char.ConvertFromUtf32(32);
                    menuItemTool = MenuSewer.AddMenuItem(MenuSewer.Count + 1, "Calcular secuencia perfiles", command);
                    menuItemTool.HelpString = "Calcular la secuencias de los perfiles de alcantarillado desde un archivo de Excel";

                    //EXPORTAR SWMM
                    command = "TCAZ_SWMM" + char.ConvertFromUtf32(32);
                    menuItemTool = MenuSewer.AddMenuItem(MenuSewer.Count + 1, "Convertir plantilla a SWMM", command);
                    menuItemTool.HelpString = "Exportar a SWMM desde un archivo de Excel";

                    /*PLANTILLAS*/
                    Interop.AcadPopupMenu MenuTemplate = MenuToolcaz.AddSubMenu("", "Plantillas");

                    //ACUEDUCTO
                    command = "TCAZ_WTEMPLATE" + char.ConvertFromUtf32(32);
                    // The template-saving commands are grouped in their own Plantillas submenu.
                    menuItemTool = MenuTemplate.AddMenuItem(MenuTemplate.Count + 1, "Acueducto planta-perfil", command);
                    menuItemTool.HelpString = "Guardar plantilla de acueducto en formato Excel";

                    //ALTANTARILLADO
                    command = "TCAZ_STEMPLATE" + char.ConvertFromUtf32(32);
                    menuItemTool = MenuTemplate.AddMenuItem(MenuTemplate.Count + 1, "Alcantarillado planta-perfil", command);
                    menuItemTool.HelpString = "Guardar plantilla de alcantarillado en formato Excel";

                    //TABLAS
                    command = "TCAZ_TTEMPLATE" + char.ConvertFromUtf32(32);
                    menuItemTool = MenuTemplate.AddMenuItem(MenuTemplate.Count + 1, "Tablas", command);
                    menuItemTool.HelpString = "Guardar plantilla para el dibujo de tablas desde Excel";

                    //SECUENCIA PERFILES ALCANTARILLADO
                    command = "TCAZ_SSQPROF_TEMP" + char.ConvertFromUtf32(32);
                    menuItemTool = MenuTemplate.AddMenuItem(MenuTemplate.Count + 1, "Secuencia perfiles alcantarillado", command);
                    menuItemTool.HelpString = "Guardar plantilla para el calculo de las secuencias de perfiles de alcantarillado desde Excel";

                    //RUTA DE DOS NODOS
                    command = "TCAZ_WSQPROF_TEMP" + char.ConvertFromUtf32(32);
                    menuItemTool = MenuTemplate.AddMenuItem(MenuTemplate.Count + 1, "Ruta entre dos nodos", command);
                    menuItemTool.HelpString = "Guardar plantilla para el calculo de rutas entre dos puntos desde un archivo de Excel (Grafo no dirigido)";

                    /*HERRAMIENTA DE DIBUJO*/
                    //DIBUJO TABLA DESDE EXCEL
                    Interop.AcadPopupMenu MenuDraw = MenuToolcaz.AddSubMenu("", "Herramientas de dibujo");
                    command = "TCAZ_TABLE" + char.ConvertFromUtf32(32);
                    menuItemTool = MenuDraw.AddMenuItem(MenuDraw.Count + 1, "Dibujo tabla desde Excel", command);
                    menuItemTool.HelpString = "Crear tabla nativa de AutoCAD desde formato Excel";

                    // A separator also takes a slot and raises Count, so the next item's Count + 1
                    // index still lands after it.
                    MenuDraw.AddSeparator(MenuDraw.Count + 1);

                    //CONFIG DRAW NETWORK
                    command = "TCAZ_DRAWNET_SET" + char.ConvertFromUtf32(32);
                    menuItemTool = MenuDraw.AddMenuItem(MenuDraw.Count + 1, "Configuración dibujo redes", command);
                    menuItemTool.HelpString = "Configurar elementos de dibujo de redes con topología";

                    //DRAW NODE
                    command = "TCAZ_DRAWNET_NODE" + char.ConvertFromUtf32(32);
                    menuItemTool = MenuDraw.AddMenuItem(MenuDraw.Count + 1, "Dibujar nodo", command);
                    menuItemTool.HelpString = "Dibujar nodo seleccionando desde pantalla su ubicación";

                    //DRAW LINK
                    command = "TCAZ_DRAWNET_LINK" + char.ConvertFromUtf32(32);
                    menuItemTool = MenuDraw.AddMenuItem(MenuDraw.Count + 1, "Dibujar tramo", command);
                    menuItemTool.HelpString = "Dibujar tramo ligandolo a dos nodos dibujados con TOOLCAZ";

                    MenuDraw.AddSeparator(MenuDraw.Count + 1);

                    //XLS DRAW NET
                    command = "TCAZ_DRAWNET_XLS" + char.ConvertFromUtf32(32);
                    menuItemTool = MenuDraw.AddMenuItem(MenuDraw.Count + 1, "Exportar topología", command);
                    menuItemTool.HelpString = "Exportar a Excel la topología de una red dibujada con TOOLCAZ";

                    MenuDraw.AddSeparator(MenuDraw.Count + 1);

                    //TEXT TO BLOCK
                    command = "TCAZ_TEXT_TO_BLOCK" + char.ConvertFromUtf32(32);
                    menuItemTool = MenuDraw.AddMenuItem(MenuDraw.Count + 1, "Convertir texto a nodo", command);
                    menuItemTool.HelpString = "Convertir objeto (TEXT, MTEXT, ATTDEF, INSERT) a nodo de coordenadas";

                    //TEXT WFACTOR
                    command = "TCAZ_TEXT_WFACTOR" + char.ConvertFromUtf32(32);
                    menuItemTool = MenuDraw.AddMenuItem(MenuDraw.Count + 1, "Contraer texto", command);
                    menuItemTool.HelpString = "Contraer texto (Widthfactor) valor entre 0 y 1";

                    MenuDraw.AddSeparator(MenuDraw.Count + 1);

                    //CROSS XY CONFIGURATION
                    command = "TCAZ_CROSS_XY_CONFIG" + char.ConvertFromUtf32(32);
                    menuItemTool = MenuDraw.AddMenuItem(MenuDraw.Count + 1, "Configurar cruceta-localización", command);
                    menuItemTool.HelpString = "Configurar bloque cruceta-localización, para la georeferenciación de planos";

                    //CROSS XY
                    command = "TCAZ_CROSS_XY" + char.ConvertFromUtf32(32);
                    menuItemTool = MenuDraw.AddMenuItem(MenuDraw.Count + 1, "Dibujar cruceta-localización", command);
                    menuItemTool.HelpString = "Dibujar bloque cruceta-localización, para la georeferenciación de planos";

                    MenuDraw.AddSeparator(MenuDraw.Count + 1);

                    //GRID XY CONFIGURATION
                    command = "TCAZ_GRID_XY_CONFIG" + char.ConvertFromUtf32(32);
                    menuItemTool = MenuDraw.AddMenuItem(MenuDraw.Count + 1, "Configurar cuadrícula-localización", command);
                    menuItemTool.HelpString = "Configurar cuadrícula-localización, para la georeferenciación de planos";

                    //GRID XY
                    command = "TCAZ_GRID_XY" + char.ConvertFromUtf32(32);
                    menuItemTool = MenuDraw.AddMenuItem(MenuDraw.Count + 1, "Dibujar cuadrícula-localización", command);
                    menuItemTool.HelpString = "Dibujar cuadrícula-localización, para la georeferenciación de planos";

                    /*MDT*/

                    //ADD Z TO POLYLINE
                    Interop.AcadPopupMenu MenuMDT = MenuToolcaz.AddSubMenu("", "MDT");
                    // MDT is another top-level submenu. It holds two items and one nested submenu.
                    command = "TCAZ_ADD_Z_POLYLINE" + char.ConvertFromUtf32(32);
                    menuItemTool = MenuMDT.AddMenuItem(MenuMDT.Count + 1, "Adicionar Z a polilínea", command);
                    menuItemTool.HelpString = "Adicionar elevación a las polilíneas seleccionadas";

                    //DELAUNAY INTERPOLATE
                    command = "TCAZ_DELAUNAY_INTERPOLATE" + char.ConvertFromUtf32(32);
                    menuItemTool = MenuMDT.AddMenuItem(MenuMDT.Count + 1, "Interpolación de cotas", command);
                    menuItemTool.HelpString = "Interpolar cotas de la hoja INTERPOLATE utilizando la topografía de la hoja TOPOGRAPHY";

                    /*MDT SUBMENU: TIN*/

                    Interop.AcadPopupMenu MenuTIN = MenuMDT.AddSubMenu("", "TIN");

                    //DELAUNAY DRAW
                    command = "TCAZ_DELAUNAY_DRAW" + char.ConvertFromUtf32(32);
                    // MenuTIN hangs inside MenuMDT, so these three items sit two levels below
                    // TOOLCAZ.
                    menuItemTool = MenuTIN.AddMenuItem(MenuTIN.Count + 1, "Dibujar Triangulación delaunay", command);
                    menuItemTool.HelpString = "Dibujar TIN desde un archivo de Excel de topografía";

                    //DELAUNAY EXPORT JSON
                    command = "TCAZ_DELAUNAY_JSON" + char.ConvertFromUtf32(32);
                    menuItemTool = MenuTIN.AddMenuItem(MenuTIN.Count + 1, "Convertir TOPO a TIN_JSON", command);
                    menuItemTool.HelpString = "Convertir topografía a TIN y luego exportarla a JSON";

                    //DELAUNAY EXPORT MYSQL
                    command = "TCAZ_DELAUNAY_MYSQL" + char.ConvertFromUtf32(32);
                    menuItemTool = MenuTIN.AddMenuItem(MenuTIN.Count + 1, "Convertir TOPO a TIN_MYSQL", command);
                    menuItemTool.HelpString = "Convertir topografía a TIN y luego exportarla a MYSQL";

                    /*END CREATE MENU*/
                    MenuToolcaz.InsertInMenuBar(acadApplication.MenuBar.Count + 1);
                    /*----------------------------*/

                    break;

                // Every ACADVER prefix not listed lands here, releases after 2021 included, and no
                // menu is built.
                default:
                    AcadCategory = "2018 or older";
                    break;
            }

            // Debug.Write is compiled in only when DEBUG is defined, so release builds drop this
            // call.
            System.Diagnostics.Debug.Write(AcadCategory);
        }

        /// <summary>
        /// CONTROLAR TERMINACIÓN DEL PROCEDIMIENTO
        /// </summary>
        
        public void Terminate()
        {
            // Runs whatever the release; the menu is removed only if it is on the menu bar, since
            // Initialize builds it only for 2019.
            Interop.AcadApplication acadApplication = (Interop.AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
            // This is the same group index Initialize used when it added the menu.
            Interop.AcadMenuGroup acadMenuGroup = acadApplication.MenuGroups.Item(0);
            // The loop walks the menu bar by position and compares each name exactly, case
            // included, with "TOOLCAZ".
            for (int i = 0; i < acadApplication.MenuBar.Count; i++)
                if (acadApplication.MenuBar.Item(i).Name == "TOOLCAZ") acadMenuGroup.Menus.RemoveMenuFromMenuBar("TOOLCAZ");
        }

        // Assemblies already loaded from the embedded resources, by resource name, so that both
        // resolvers return the same copy each time.
        private static readonly Dictionary<string, Assembly> LoadedDLL = new Dictionary<string, Assembly>();

        /// <summary>
        /// Resolves an assembly the runtime cannot find by mapping its simple name to an embedded
        /// resource. A request for "DelaunatorSharp, Version=…" looks for
        /// "Caldaria.Toolcaz.DelaunatorSharp.dll". Resource names are case-sensitive and must carry
        /// this prefix.
        /// </summary>
        private static void LoadExternal_DLL()
        {
            try
            {
                // The runtime raises this event only after its normal probing fails. The handler
                // builds the resource name from the simple name alone, so version, culture and
                // public key are ignored.
                AppDomain.CurrentDomain.AssemblyResolve += (sender, args) => {
                    string resourceName = "Caldaria.Toolcaz."+new AssemblyName(args.Name).Name + ".dll";
                    // A cache hit returns the same Assembly object, so repeated requests for one
                    // name never load a second copy from the resource.
                    if (LoadedDLL.TryGetValue(resourceName, out Assembly loaded)) return loaded;

                    using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                    {
                        // Returning null lets the runtime ask the next handler, the SWMM one, or
                        // fail the load if none answers.
                        if (stream == null) return null;
                        byte[] assemblyData = new byte[stream.Length];
                        stream.Read(assemblyData, 0, assemblyData.Length);
                        // The assembly is stored and returned in one expression. For swmm5 the key
                        // is the same as the SWMM handler's key, so both handlers see it.
                        return LoadedDLL[resourceName] = Assembly.Load(assemblyData);
                    }
                };
            }
            catch (Exception x)
            {
                // The try covers only adding the handler; an exception thrown later while the
                // handler runs is not caught here. Exception is aliased to the AutoCAD runtime
                // type, so this catch matches only that type.
                MessageBox.Show(x.Message, "Error", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Serves only requests for swmm5 (the name in any case), from the embedded swmm5.dll
        /// resource.
        /// </summary>
        private static void Load_DLL_SWMM() //Cargar DLL SWMM
        {
            try
            {
                AppDomain.CurrentDomain.AssemblyResolve += (sender, args) => {
                    string resourceName = "Caldaria.Toolcaz.swmm5.dll";
                    // Take a request for "SWMM5, Version=…". The general handler looks for
                    // "Caldaria.Toolcaz.SWMM5.dll", finds no resource and returns null. This check
                    // matches the name ignoring case, so the fixed lower-case resource is loaded.
                    if (!string.Equals(new AssemblyName(args.Name).Name, "swmm5", StringComparison.OrdinalIgnoreCase)) return null;
                    // The cache is shared with the general handler, so if that handler already
                    // loaded swmm5 under the same key, this returns that copy.
                    if (LoadedDLL.TryGetValue(resourceName, out Assembly loaded)) return loaded;

                    using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                    {
                        if (stream == null) return null;
                        byte[] assemblyData = new byte[stream.Length];
                        stream.Read(assemblyData, 0, assemblyData.Length);
                        return LoadedDLL[resourceName] = Assembly.Load(assemblyData);
                    }
                };
            }
            catch (Exception x)
            {
                // As above, only the subscription is inside the try, and only AutoCAD runtime
                // exceptions are caught.
                MessageBox.Show(x.Message, "Error", MessageBoxButtons.OK);
            }
        }
    }
        #endregion

        public class Commands : IExtensionApplication
        {
            #region EJEMPLO DEL MENÚ PROPIO CON HERRAMIENTAS DESDE VERSIONES ANTERIORES

            public void Initialize()
            {
                // Create our own pull-down menu when AutoCAD first loads:
                CountMenu.Attach();
            }

            public void Terminate()
            {
                // Remove our pull-down menu when AutoCAD quits:
                CountMenu.Detach();
            }

            /// <summary>
            /// UsePickSet lets COUNT take the objects that were selected before the command
            /// started. GetSelection returns them without prompting and prompts only when nothing
            /// was selected beforehand.
            /// </summary>
            [CommandMethod("COUNT", CommandFlags.UsePickSet)]
            public static void CountSelection()
            {
                // We'll get a reference to the current document's
                // editor and ask it to provide us with the current
                // selection set:
                Editor ed =
                    Autodesk.AutoCAD.ApplicationServices.Core
                        .Application.DocumentManager.MdiActiveDocument.Editor;
                // Any status other than OK, such as a cancelled prompt, falls through and prints
                // nothing.
                PromptSelectionResult res =
                    ed.GetSelection();

                // We'll then check whether the result is OK, and then
                // output how many entities were selected:
                if (res.Status == PromptStatus.OK)
                {
                    // Count fills the {0} slot, so three picked objects print "Selected 3
                    // entities."; the leading \n starts a fresh command-line line.
                    ed.WriteMessage(
                        "\nSelected {0} entities.",
                        res.Value.Count
                    );
                }
            }

            #endregion
        }
}
