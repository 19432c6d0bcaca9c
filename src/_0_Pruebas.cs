/*
 * Tries out polyline distance queries and loads or builds a partial customization file for the
 * AutoCAD menu. BuildMenuCUI opens the main customization file named by MENUNAME and checks
 * whether a fixed partial file is already among its partial CUI files. If not, it loads the
 * existing file, or else creates one with a menu group, two macros and a pull-down menu, saves it
 * and loads it. Both loading branches go through LoadMyCui, which queues a command string instead
 * of loading directly.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using System.IO;
using System.Collections.Specialized;
using Autodesk.AutoCAD.Pipes;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.Customization;

namespace Caldaria.Toolcaz
{
    public class _0_Pruebas
    {

        public void ensayo()
        {
            Polyline polyline = new Polyline();
            Point2d point1 = new Point2d(0, 0);
            Point2d point2 = new Point2d(10, 10);
            polyline.AddVertexAt(0, point1, 0, 0, 0);
            polyline.AddVertexAt(1, point2, 0, 0, 0);
            Point3d acPoint3dVar;
            // The polyline is straight from (0,0) to (10,10), length about 14.14, so distance 1
            // gives about (0.707,0.707,0) and distance 2 about (1.414,1.414,0).
            acPoint3dVar = polyline.GetPointAtDist(1);
            acPoint3dVar = polyline.GetPointAtDist(2);
        }

        public void BuildMenuCUI()
        {

            Editor ed =
                   Autodesk.AutoCAD.ApplicationServices.Core.Application
                         .DocumentManager.MdiActiveDocument.Editor;

            // First we'll access our current CuiFile object, so we can access the "real" filename of our CUI file
            string currentCUIName = Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("MENUNAME") + ".cuix";
            // MENUNAME holds the main customization file path without extension, so appending
            // .cuix names the file to open; this section is only read here.
            CustomizationSection custSection = new CustomizationSection(currentCUIName);

            // Let's check the partial CUIs to see if our file is loaded
            PartialCuiFileCollection pcfc = custSection.PartialCuiFiles;

            if (pcfc.Contains("L:\\custom.cui"))
                ed.WriteMessage("\nCustomization file \"L:\\custom.cui\" already loaded.");
            else
            {
                if (File.Exists("L:\\custom.cui"))
                {
                    ed.WriteMessage("\nCustomization file \"L:\\custom.cui\" exists - loading it.");
                    // The containment check and SaveAs use backslashes, but LoadMyCui gets forward
                    // slashes because the path ends up inside an AutoLISP string, where a
                    // backslash starts an escape sequence.
                    LoadMyCui("L:/custom.cui");
                }
                else
                {
                    ed.WriteMessage(
                       "\nCustomization file \"L:\\custom.cui\" does not " +
                       "exist - building it."
                    );

                    CustomizationSection cs = new CustomizationSection();
                    cs.MenuGroupName = "Custom";
                    MacroGroup mg = new MacroGroup("Custom", cs.MenuGroup);

                    // The ^C^C prefix cancels any active command twice before the macro's own
                    // command runs; the last argument is the element ID of the macro.
                    MenuMacro mm1 =
                       new MenuMacro(
                          mg, "Cmd 1", "^C^C_TCAZ_SFLOOR", "ID_MyCmd1"
                       );

                    MenuMacro mm2 =
                       new MenuMacro(mg, "Cmd 2", "^C^CCmd2", "ID_MyCmd2");

                    StringCollection popMenuNames = new StringCollection();
                    popMenuNames.Add("POP15");

                    PopMenu popMenu =
                       new PopMenu(
                          "Custom", popMenuNames, "ID_MyPop1", cs.MenuGroup
                       );

                    // Index -1 appends each item at the end, so Pop Cmd 1 comes before Pop Cmd 2
                    // in the POP15 menu.
                    PopMenuItem pmi1 =
                       new PopMenuItem(mm1, "Pop Cmd 1", popMenu, -1);

                    PopMenuItem pmi2 =
                       new PopMenuItem(mm2, "Pop Cmd 2", popMenu, -1);

                    // The macros and menu exist only in memory until SaveAs writes them, and
                    // loading comes after the save so CUILOAD can find the file.
                    cs.SaveAs("L:\\custom.cui");
                    LoadMyCui("L:/custom.cui");
                }
            }
        }

        private void LoadMyCui(string cuiFile)
        {
            Document doc =
                   Autodesk.AutoCAD.ApplicationServices.Core.Application
                         .DocumentManager.MdiActiveDocument;

            // CMDECHO is saved before being set to 0 so CUILOAD runs without echoing its prompts
            // and the old value can be put back.
            object cmdEcho =
                   Autodesk.AutoCAD.ApplicationServices.Core.Application
                         .GetSystemVariable("CMDECHO");

            // SendStringToExecute only queues its string to run after the current command ends, so
            // the old CMDECHO is restored inside that string rather than by C# code after the
            // call. A saved value of 1 makes the string end in (setvar "CMDECHO" 1)(princ), where
            // (princ) keeps the last value off the command line. The "_." prefix calls the
            // built-in English command name. The three false arguments turn off activation,
            // wrap-up of an inactive document and echo of the string.
            Autodesk.AutoCAD.ApplicationServices.Core.Application
                   .SetSystemVariable("CMDECHO", 0);

            // Use SendStringToExecute because "CUILOAD" wants the command-line...
            doc.SendStringToExecute(
               "(command \"_.CUILOAD\" \"" + cuiFile + "\")" +
               "(setvar \"CMDECHO\" " + cmdEcho + ")" +
               "(princ) ",
               false,
               false,
               false
            );
        }

  


    }
}
