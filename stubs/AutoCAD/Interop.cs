// AutoCAD stand-in: the COM menu objects of Autodesk.AutoCAD.Interop, recording their items.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AutoCAD.Interop
{
    public class AcadApplication
    {
        public AcadMenuGroups MenuGroups { get; } = new AcadMenuGroups();
        public AcadMenuBar MenuBar { get; } = new AcadMenuBar();
    }

    public class AcadMenuGroups
    {
        readonly List<AcadMenuGroup> groups = new List<AcadMenuGroup> { new AcadMenuGroup("ACAD") };
        public int Count => groups.Count;
        /// <summary>
        /// This stub holds only the single group "ACAD", whereas AutoCAD lists every menu group it
        /// has loaded, so looking up any other name throws here.
        /// </summary>
        public AcadMenuGroup Item(object index) => index is string s ? groups.First(g => g.Name == s) : groups[Convert.ToInt32(index)];
    }

    public class AcadMenuGroup
    {
        internal AcadMenuGroup(string name) { Name = name; Menus = new AcadPopupMenus(this); }
        public string Name { get; }
        public AcadPopupMenus Menus { get; }
    }

    public class AcadPopupMenus
    {
        readonly AcadMenuGroup group;
        internal readonly List<AcadPopupMenu> Items = new List<AcadPopupMenu>();
        internal AcadPopupMenus(AcadMenuGroup group) { this.group = group; }
        public int Count => Items.Count;
        public AcadPopupMenu Item(object index) => index is string s ? Items.First(m => m.Name == s) : Items[Convert.ToInt32(index)];
        public AcadPopupMenu Add(string name) { var m = new AcadPopupMenu(name); Items.Add(m); return m; }
        public void RemoveMenuFromMenuBar(object index)
        {
            var bar = ((AcadApplication)ApplicationServices.Application.AcadApplication).MenuBar;
            var m = index is string s ? bar.Items.FirstOrDefault(x => x.Name == s) : bar.Items.ElementAtOrDefault(Convert.ToInt32(index));
            if (m != null) bar.Items.Remove(m);
        }
    }

    public class AcadMenuBar
    {
        internal readonly List<AcadPopupMenu> Items = new List<AcadPopupMenu>();
        public int Count => Items.Count;
        /// <summary>
        /// AutoCAD's MenuBar.Item also accepts a menu name; here the index always goes through
        /// Convert.ToInt32, so a name that is not numeric throws FormatException.
        /// </summary>
        public AcadPopupMenu Item(object index) => Items[Convert.ToInt32(index)];
    }

    public enum AcMenuItemType { acMenuItem = 0, acMenuSeparator = 1, acMenuSubMenu = 2 }

    public class AcadPopupMenuItem
    {
        public string Label { get; set; }
        public string Macro { get; set; }
        public string HelpString { get; set; }
        public AcMenuItemType Type { get; internal set; }
        public AcadPopupMenu SubMenu { get; internal set; }
    }

    public class AcadPopupMenu
    {
        internal readonly List<AcadPopupMenuItem> Items = new List<AcadPopupMenuItem>();
        internal AcadPopupMenu(string name) { Name = name; }
        public string Name { get; set; }
        public int Count => Items.Count;
        public AcadPopupMenuItem Item(object index) => Items[Convert.ToInt32(index)];
        public bool OnMenuBar => ((AcadApplication)ApplicationServices.Application.AcadApplication).MenuBar.Items.Contains(this);

        AcadPopupMenuItem Insert(object index, AcadPopupMenuItem item)
        {
            int i = index is string ? Items.Count : Convert.ToInt32(index);
            Items.Insert(Math.Max(0, Math.Min(i, Items.Count)), item);
            return item;
        }
        public AcadPopupMenuItem AddMenuItem(object index, string label, string macro) => Insert(index, new AcadPopupMenuItem { Label = label, Macro = macro });
        public AcadPopupMenuItem AddSeparator(object index) => Insert(index, new AcadPopupMenuItem { Type = AcMenuItemType.acMenuSeparator });
        public AcadPopupMenu AddSubMenu(object index, string label)
        {
            var sub = new AcadPopupMenu(label);
            Insert(index, new AcadPopupMenuItem { Label = label, Type = AcMenuItemType.acMenuSubMenu, SubMenu = sub });
            return sub;
        }
        public void InsertInMenuBar(object index)
        {
            var bar = ((AcadApplication)ApplicationServices.Application.AcadApplication).MenuBar;
            bar.Items.Insert(Math.Max(0, Math.Min(Convert.ToInt32(index), bar.Items.Count)), this);
        }
        public void RemoveFromMenuBar() => ((AcadApplication)ApplicationServices.Application.AcadApplication).MenuBar.Items.Remove(this);
    }
}
