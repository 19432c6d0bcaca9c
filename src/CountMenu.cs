/*
 * Adds a pull-down menu with one item that runs COUNT to the end of the AutoCAD menu bar through
 * the COM interop application, and takes it off again. Both methods reach the menu through the
 * first menu group and MenuName.
 */
using Interop = Autodesk.AutoCAD.Interop;

namespace Caldaria.Toolcaz
{
    /// <summary>
    /// Pull-down menu of the COUNT example: Attach adds it to the menu bar, Detach removes it.
    /// </summary>
    public static class CountMenu
    {
        private const string MenuName = "Count Menu";

        public static void Attach()
        {
            Interop.AcadApplication acadApplication = (Interop.AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
            Interop.AcadMenuGroup acadMenuGroup = acadApplication.MenuGroups.Item(0);
            Interop.AcadPopupMenu menuCount = acadMenuGroup.Menus.Add(MenuName);
            // Char 32 appends a space, which ends the macro like Enter. Count + 1 places the item
            // after any items already in the menu.
            Interop.AcadPopupMenuItem menuItem = menuCount.AddMenuItem(menuCount.Count + 1, "Count", "COUNT" + char.ConvertFromUtf32(32));
            menuItem.HelpString = "Contar los objetos seleccionados";
            menuCount.InsertInMenuBar(acadApplication.MenuBar.Count + 1);
        }

        public static void Detach()
        {
            Interop.AcadApplication acadApplication = (Interop.AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
            Interop.AcadMenuGroup acadMenuGroup = acadApplication.MenuGroups.Item(0);
            acadMenuGroup.Menus.RemoveMenuFromMenuBar(MenuName);
        }
    }
}
