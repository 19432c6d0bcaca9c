/*
 * Holds one table column's settings: column key, title, format, column width and text width
 * factor. The parameterless constructor leaves them at defaults, to be set one property at a time,
 * or ClassSettingsTable_Deprecado fills them all from strings.
 */
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using static Caldaria.Toolcaz.UTILS.ClassUtility;
using System;

namespace Caldaria.Toolcaz.TABLE
{
    public class ClassSettingsTable
    {
        /// <summary>
        /// This is an ordinary void method, not a constructor, so it needs an existing instance.
        /// Both numbers are parsed with the current culture. A null string gives 0, and non-numeric
        /// text throws FormatException, leaving the remaining properties unchanged.
        /// </summary>
        public void ClassSettingsTable_Deprecado(string column, string title, string format, string column_width, string widt_factor)
        {
            Column = column;
            Title = title;
            Format = format;
            Column_width = Convert.ToDouble(column_width);
            Widt_factor = Convert.ToDouble(widt_factor);
        }

        public string Column { get; set;}
        public string Title { get; set; }
        public string Format { get; set; }
        public double Column_width { get; set; }
        public double Widt_factor { get; set; }

        public ClassSettingsTable()
        {

        }

    }
}
