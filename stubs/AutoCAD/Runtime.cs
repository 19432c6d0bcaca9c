// AutoCAD stand-in: Autodesk.AutoCAD.Runtime (the members the plug-in calls).
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Runtime
{
    public interface IExtensionApplication { void Initialize(); void Terminate(); }

    [Flags] public enum CommandFlags { Modal = 0, Transparent = 1, UsePickSet = 2, Redraw = 4, Session = 0x200000 }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class CommandMethodAttribute : Attribute
    {
        public string GlobalName { get; }
        public CommandFlags Flags { get; }
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        public CommandMethodAttribute(string globalName, CommandFlags flags) { GlobalName = globalName; Flags = flags; }
    }

    public enum ErrorStatus { OK = 0, UserBreak = 75, InvalidInput = 5, KeyNotFound = 52, OnLockedLayer = 68 }

    public class Exception : System.Exception
    {
        public ErrorStatus ErrorStatus { get; }
        public Exception(ErrorStatus status) : base(status.ToString()) { ErrorStatus = status; }
        public Exception(ErrorStatus status, string message) : base(message) { ErrorStatus = status; }
    }

    public class RXClass
    {
        public string Name { get; internal set; }
        public string DxfName { get; internal set; }
    }

    public class RXObject : IDisposable
    {
        static readonly Dictionary<string, string> dxf = new Dictionary<string, string> {
            { "Polyline", "LWPOLYLINE" }, { "Polyline3d", "POLYLINE" }, { "Polyline2d", "POLYLINE" }, { "BlockReference", "INSERT" },
            { "DBText", "TEXT" }, { "MText", "MTEXT" }, { "AttributeDefinition", "ATTDEF" }, { "AttributeReference", "ATTRIB" },
            { "DBPoint", "POINT" }, { "Table", "ACAD_TABLE" }, { "SubDMesh", "MESH" }, { "PolylineVertex3d", "VERTEX" } };
        /// <summary>
        /// Each call builds a new RXClass here, whereas AutoCAD returns the one registered object
        /// per class, so comparing two results with == is false in this stub.
        /// </summary>
        public static RXClass GetClass(Type type)
        {
            string name = type.Name;
            return new RXClass { Name = "AcDb" + name, DxfName = dxf.TryGetValue(name, out var d) ? d : name.ToUpperInvariant() };
        }
        public virtual void Dispose() { }
    }

    /// <summary>Progress shown on the console.</summary>
    public class ProgressMeter : IDisposable
    {
        int limit, pos;
        public void Start(string text) { Console.WriteLine(text); pos = 0; }
        public void SetLimit(int max) { limit = max; }
        public void MeterProgress() { pos++; }
        public void Stop() { Console.WriteLine("[" + pos + "/" + limit + "]"); }
        public void Dispose() { }
    }
}
