// AutoCAD stand-in: the host start. It does what AutoCAD does for a plug-in: opens a drawing, loads
// the assembly, creates and initializes each exported IExtensionApplication, prints the menus it was
// given, runs typed commands by their [CommandMethod] name, answers the plug-in's dialogs from the
// console, SAVEs the drawing and calls Terminate on QUIT or at the end of input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Runtime;
using Core = Autodesk.AutoCAD.ApplicationServices.Core;

namespace Autodesk.AutoCAD.Host
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 1) { Console.WriteLine("uso: acad.exe <plug-in.dll> [dibujo.json]"); return 2; }
            var db = args.Length > 1 && File.Exists(args[1]) ? DrawingFile.Read(args[1]) : new Database();
            Core.Application.DocumentManager.MdiActiveDocument = new Document(db, args.Length > 1 ? args[1] : "Drawing1.json");
            var asm = Assembly.LoadFrom(Path.GetFullPath(args[0]));
            var types = asm.GetExportedTypes();
            var apps = types.Where(t => typeof(IExtensionApplication).IsAssignableFrom(t) && !t.IsAbstract)
                            .Select(t => (IExtensionApplication)Activator.CreateInstance(t)).ToList();
            foreach (var app in apps) Guard(app.Initialize);
            PrintMenus();
            var commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (var m in types.SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)))
                foreach (CommandMethodAttribute a in m.GetCustomAttributes(typeof(CommandMethodAttribute), false)) commands[a.GlobalName] = m;
            var instances = new Dictionary<Type, object>();
            Dialogs.Attach();
            while (true)
            {
                var doc = Core.Application.DocumentManager.MdiActiveDocument;
                string line = doc.Queued.Count > 0 ? doc.Queued.Dequeue() : Read();
                if (line == null) break;
                line = line.Trim();
                if (line.Length == 0) continue;
                string name = line.Split(' ')[0];
                if (name.Equals("QUIT", StringComparison.OrdinalIgnoreCase)) break;
                if (name.Equals("SAVE", StringComparison.OrdinalIgnoreCase))
                {
                    string file = line.Length > 5 ? line.Substring(5).Trim() : doc.Name;
                    DrawingFile.Write(doc.Database, file);
                    Console.WriteLine("Dibujo guardado en " + file);
                    continue;
                }
                if (name.Equals("COMMANDS", StringComparison.OrdinalIgnoreCase)) { Console.WriteLine(string.Join(" ", commands.Keys.OrderBy(k => k))); continue; }
                if (!commands.TryGetValue(name.TrimStart('_', '.'), out var method)) { Console.WriteLine("Comando desconocido \"" + name + "\"."); continue; }
                object target = null;
                if (!method.IsStatic && !instances.TryGetValue(method.DeclaringType, out target))
                    instances[method.DeclaringType] = target = Activator.CreateInstance(method.DeclaringType);
                Guard(() => method.Invoke(target, null));
                Console.WriteLine();
            }
            foreach (var app in apps) Guard(app.Terminate);
            Dialogs.Detach();
            PrintMenus();
            return 0;
        }

        static string Read()
        {
            Console.Write(Environment.NewLine + "Command: ");
            string line = Console.ReadLine();
            if (line != null) Console.WriteLine(line);
            return line;
        }

        static void Guard(Action a)
        {
            try { a(); }
            catch (System.Exception e)
            {
                var x = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Console.WriteLine(Environment.NewLine + "; error: " + x.GetType().Name + ": " + x.Message);
            }
        }

        /// <summary>Prints the menu bar: each pull-down menu with its items, submenus and macros.</summary>
        public static void PrintMenus()
        {
            var bar = ((AcadApplication)ApplicationServices.Application.AcadApplication).MenuBar;
            Console.WriteLine("Barra de menús: " + (bar.Count == 0 ? "(vacía)" : ""));
            for (int i = 0; i < bar.Count; i++) PrintMenu(bar.Item(i), "  ");
        }

        static void PrintMenu(AcadPopupMenu menu, string indent)
        {
            Console.WriteLine(indent + "[" + menu.Name + "]");
            for (int i = 0; i < menu.Count; i++)
            {
                var item = menu.Item(i);
                if (item.Type == AcMenuItemType.acMenuSeparator) Console.WriteLine(indent + "  ----");
                else if (item.Type == AcMenuItemType.acMenuSubMenu) PrintMenu(item.SubMenu, indent + "  ");
                else Console.WriteLine(indent + "  " + item.Label + " => " + item.Macro);
            }
        }
    }

    /// <summary>
    /// Answers the forms, message boxes and file dialogs the plug-in opens, from the console: a form
    /// is listed with its controls; "name=value" fills a box, a check or a list, a button's name or
    /// text clicks it, an empty line closes the form. A file dialog takes a path (empty cancels). A
    /// message box is printed and accepted.
    /// </summary>
    public static class Dialogs
    {
        static readonly Timer timer = new Timer { Interval = 30 };
        static readonly HashSet<Form> described = new HashSet<Form>(), busy = new HashSet<Form>(), clicking = new HashSet<Form>();

        public static void Attach()
        {
            timer.Tick -= Tick;
            timer.Tick += Tick;
            timer.Start();
        }

        public static void Detach() => timer.Stop();

        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        static object Field(object o, string name) =>
            o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(o)
            ?? o.GetType().BaseType?.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(o);

        static void Tick(object sender, EventArgs e)
        {
            var form = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
            if (form == null || busy.Contains(form) || clicking.Contains(form)) return;
            busy.Add(form);
            try { Step(form); }
            catch (System.Exception x) { Console.WriteLine("; error: " + x.Message); }
            finally { busy.Remove(form); }
        }

        static void Step(Form form)
        {
            GC.SuppressFinalize(form); // Mono's Form finalizer lays out its owner, whose fonts may be gone, and ends the process
            var type = form.GetType();
            if (type.FullName == "System.Windows.Forms.MessageBox+MessageBoxForm")
            {
                string text = type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(form)).FirstOrDefault(s => !string.IsNullOrEmpty(s) && s != form.Text);
                Console.WriteLine(Environment.NewLine + "[Mensaje] " + form.Text + ": " + text);
                form.DialogResult = DialogResult.OK;
                return;
            }
            if (Field(form, "owner") is FileDialog fd)
            {
                // Mono lists the folder on a thread that invokes the dialog when done, and ends the process if the dialog is gone by then
                if (new[] { Field(fd, "vfs"), Field(Field(fd, "mwfFileView"), "vfs") }.Any(v => v != null && Field(v, "worker") is System.Threading.Thread t && t.IsAlive)) return;
                Console.Write(Environment.NewLine + "[Archivo] " + fd.Title + " (ruta; vacío cancela): ");
                string path = Console.ReadLine();
                if (path != null) Console.WriteLine(path);
                if (string.IsNullOrWhiteSpace(path)) { form.DialogResult = DialogResult.Cancel; return; }
                ((ComboBox)Field(fd, "fileNameComboBox")).Text = Path.GetFullPath(path.Trim());
                var open = (Button)Field(fd, "openSaveButton"); // clicked after this tick, so its overwrite question is answered too
                clicking.Add(form); form.BeginInvoke((Action)(() => { try { open.PerformClick(); } finally { clicking.Remove(form); } }));
                return;
            }
            if (described.Add(form))
            {
                Console.WriteLine(Environment.NewLine + "[Formulario] " + form.Text + " (" + type.Name + ")");
                foreach (var c in All(form).Where(c => c.Visible && !(c is Label) && !(c is GroupBox) && !(c is Panel)))
                    Console.WriteLine("  " + c.Name + ": " + (c is CheckBox cb ? cb.Checked.ToString() : c is Button ? "[" + c.Text + "]" : "\"" + c.Text + "\""));
            }
            Console.Write("> ");
            string line = Console.ReadLine();
            if (line != null) Console.WriteLine(line);
            if (string.IsNullOrWhiteSpace(line)) { form.DialogResult = DialogResult.Cancel; form.Close(); described.Remove(form); return; }
            int eq = line.IndexOf('=');
            string key = (eq < 0 ? line : line.Substring(0, eq)).Trim();
            var ctl = All(form).FirstOrDefault(c => c.Name == key) ?? All(form).FirstOrDefault(c => c is ButtonBase && c.Text.Replace("&", "") == key);
            if (ctl == null) { Console.WriteLine("; no existe el control \"" + key + "\""); return; }
            // a click runs after this tick, so later ticks answer the dialogs it opens
            if (eq < 0) { if (ctl is Button b) { clicking.Add(form); form.BeginInvoke((Action)(() => { try { b.PerformClick(); } finally { clicking.Remove(form); } })); } else if (ctl is CheckBox c) c.Checked = !c.Checked; return; }
            string value = line.Substring(eq + 1);
            if (ctl is CheckBox chk) chk.Checked = bool.Parse(value.Trim());
            else if (ctl is RadioButton rb) rb.Checked = bool.Parse(value.Trim());
            else if (ctl is ComboBox cmb && cmb.DropDownStyle == ComboBoxStyle.DropDownList) cmb.SelectedItem = cmb.Items.Cast<object>().First(i => i.ToString() == value);
            else ctl.Text = value;
            if (!form.Visible) described.Remove(form);
        }
    }
}
