// AutoCAD stand-in: Autodesk.AutoCAD.Customization, only what _0_Pruebas compiles against; the
// CUI file format is not rebuilt (SaveAs writes the macros as plain lines).
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;

namespace Autodesk.AutoCAD.Customization
{
    public class PartialCuiFileCollection : List<string> { }
    public class MenuGroup { internal readonly List<MenuMacro> Macros = new List<MenuMacro>(); }

    public class CustomizationSection
    {
        public CustomizationSection() { }
        /// <summary>
        /// The file name is ignored and nothing is loaded, unlike AutoCAD, which reads that
        /// customization file.
        /// </summary>
        public CustomizationSection(string fileName) { }
        public PartialCuiFileCollection PartialCuiFiles { get; } = new PartialCuiFileCollection();
        public string MenuGroupName { get; set; }
        public MenuGroup MenuGroup { get; } = new MenuGroup();
        public bool SaveAs(string fileName)
        {
            var lines = new List<string> { MenuGroupName };
            foreach (var m in MenuGroup.Macros) lines.Add(m.Name + "\t" + m.Command);
            File.WriteAllLines(fileName, lines);
            return true;
        }
    }

    public class MacroGroup
    {
        internal readonly MenuGroup Group;
        public MacroGroup(string name, MenuGroup group) { Name = name; Group = group; }
        public string Name { get; }
    }

    public class MenuMacro
    {
        public MenuMacro(MacroGroup group, string name, string command, string tag) { Name = name; Command = command; group.Group.Macros.Add(this); }
        public string Name { get; }
        public string Command { get; }
    }

    public class PopMenu { public PopMenu(string name, StringCollection aliases, string tag, MenuGroup group) { Name = name; } public string Name { get; } }
    /// <summary>
    /// Adds nothing to the parent menu, unlike AutoCAD, which inserts the item at the index.
    /// </summary>
    public class PopMenuItem { public PopMenuItem(MenuMacro macro, string name, PopMenu parent, int index) { } }
}
