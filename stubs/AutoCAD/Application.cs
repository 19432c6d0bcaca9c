// AutoCAD stand-in: Autodesk.AutoCAD.ApplicationServices (one document open at a time) and the
// system variables the plug-in reads.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        internal static readonly Dictionary<string, object> SystemVariables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            { "ACADVER", "23.0s (LMS Tech)" }, { "MENUNAME", "acad" }, { "CMDECHO", (short)1 }, { "PDMODE", 0 }, { "OSMODE", 0 }
        };
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
        /// <summary>
        /// An unknown name gives null here, and SetSystemVariable accepts any name, unlike AutoCAD,
        /// which throws for a system variable it does not know.
        /// </summary>
        public static object GetSystemVariable(string name) => SystemVariables.TryGetValue(name, out var v) ? v : null;
        public static void SetSystemVariable(string name, object value) => SystemVariables[name] = value;
        public static void ShowAlertDialog(string message) => Console.WriteLine(Environment.NewLine + "[Alerta] " + message);
        /// <summary>
        /// Does nothing, unlike AutoCAD, which redraws the display.
        /// </summary>
        public static void UpdateScreen() { }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;
        public static object GetSystemVariable(string name) => Core.Application.GetSystemVariable(name);
        public static void SetSystemVariable(string name, object value) => Core.Application.SetSystemVariable(name, value);
        public static void ShowAlertDialog(string message) => Core.Application.ShowAlertDialog(message);
        public static void UpdateScreen() { }
        /// <summary>The COM application object: here only its menus.</summary>
        public static object AcadApplication { get; } = new Interop.AcadApplication();
        public static string Version => "23.0";
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; set; }
        /// <summary>
        /// At most one here, unlike AutoCAD, which counts every open drawing.
        /// </summary>
        public int Count => MdiActiveDocument == null ? 0 : 1;
    }

    public class DocumentLock : IDisposable { public void Dispose() { } }

    public class Document
    {
        public Document(Database db, string name) { Database = db; Name = name; Editor = new Editor(this); }
        public Database Database { get; }
        public Editor Editor { get; }
        public string Name { get; set; }
        public DocumentLock LockDocument() => new DocumentLock();
        /// <summary>Text queued for the command line; the host runs it after the current command.</summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand) => Queued.Enqueue(command);
        internal readonly Queue<string> Queued = new Queue<string>();
    }
}
