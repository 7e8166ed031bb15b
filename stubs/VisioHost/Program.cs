// Stand-in for Microsoft Visio with the VSTO runtime loading the VASCO add-in: creates the Visio
// stand-in's application, creates VASCO's ThisAddIn and starts it as VSTO does, creates its
// ribbon and raises its Load, then performs the user's actions read from standard input, one a
// line, printing what each did (and the add-in's log lines), or the exception that ended it.
//   click <control name>            a ribbon button, toggle button or menu item (not when disabled)
//   ribbon                          the ribbon's controls with their enabled and checked states
//   open <file> | save [<file>] | close    the active document
//   select [<shape> ...]            the active window's selection (none: deselect all)
//   drop <master> <x> <y>           a master of an open stencil onto the active page
//   glue <connector> <BeginX|EndX> <shape> <cell>   e.g. glue 12 EndX 5 Connections.ConnectionIn.X
//   idle                            Visio runs empty: raises VisioIsIdle
//   print                           the active page: its sheet, shapes, names, cells
//   quit                            shuts the add-in down
// A <shape> is a shape's ID (sub-shapes too), its name, or the start of its name.
using System;
using System.Collections.Generic;
using System.Linq;
using log4net.Appender;
using Microsoft.Office.Interop.Visio;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;

namespace VisioHost
{
    internal class Program : IServiceProvider
    {
        private static readonly string[] ObjectCells = { "PinX", "PinY", "Width", "Height", "LocPinX", "LocPinY", "BeginX", "BeginY", "EndX", "EndY", "Object.3.4" };
        private static readonly VisSectionIndices[] RowSections = { VisSectionIndices.visSectionUser, VisSectionIndices.visSectionProp, VisSectionIndices.visSectionConnectionPts };

        private static readonly Application App = new Application();
        private static RibbonBase[] _ribbons = new RibbonBase[0];
        private static IAddInExtension _addIn;

        public object GetService(Type serviceType) => serviceType == typeof(Application) ? App : null;

        private static void Main()
        {
            _addIn = new VASCO.ThisAddIn(new Factory(), new Program());
            Run("start", () =>
            {
                _addIn.Initialize(new Program());
                _addIn.InitializeDataBindings();
                _ribbons = _addIn.CreateRibbonObjects().OfType<RibbonBase>().ToArray();
                _addIn.FinishInitialization();
                var plugins = WelnoVex.Plugins.PluginManager.Instance.GetVascoPlugins();
                return "started; plug-ins found: " + string.Join(", ", plugins.Select(p => p.Name + (p.IsEnabled ? " (enabled)" : "")));
            });
            Run("load ribbon", () =>
            {
                foreach (var ribbon in _ribbons) ribbon.PerformLoad();
                return string.Join(", ", _ribbons.Select(r => r.Name));
            });
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#")) continue;
                Run(line.Trim(), () => Perform(words[0], words.Skip(1).ToArray()));
                if (words[0] == "quit") break;
            }
        }

        private static string Perform(string action, string[] args)
        {
            switch (action)
            {
                case "click":
                    var control = Controls().First(c => c.Name == args[0]);
                    if (!control.Enabled) return control.Label + " is disabled";
                    if (control is RibbonToggleButton toggle) toggle.PerformClick();
                    else ((RibbonButton)control).PerformClick();
                    return "clicked " + control.Label;
                case "ribbon":
                    return string.Join("\n", Controls().Select(c => $"{c.Name} \"{c.Label}\" enabled={c.Enabled}" + (c is RibbonToggleButton t ? $" checked={t.Checked}" : "")));
                case "open":
                    return "opened " + App.Documents.Open(args[0]).Name;
                case "save":
                    if (args.Length > 0) App.ActiveDocument.SaveAs(args[0]);
                    else App.ActiveDocument.Save();
                    return "saved " + App.ActiveDocument.FullName;
                case "close":
                    var doc = App.ActiveDocument;
                    doc.Close();
                    return "closed " + doc.Name;
                case "select":
                    App.ActiveWindow.DeselectAll();
                    foreach (var name in args) App.ActiveWindow.Select(FindShape(name), (short)VisSelectArgs.visSelect);
                    return "selected " + App.ActiveWindow.Selection.Count;
                case "drop":
                    var master = App.Documents.Cast<Document>().Where(d => d != App.ActiveDocument)
                        .SelectMany(d => d.Masters.Cast<Master>()).First(m => m.NameU == args[0]);
                    var shape = App.ActivePage.Drop(master, double.Parse(args[1]), double.Parse(args[2]));
                    return $"dropped {master.NameU} from {master.Document.Name}: now {shape.Name} (ID {shape.ID})";
                case "glue":
                    FindShape(args[0]).CellsU[args[1]].GlueTo(FindShape(args[2]).CellsU[args[3]]);
                    return $"glued {args[0]} {args[1]} to {args[2]} {args[3]}";
                case "idle":
                    App.Idle();
                    return "idle";
                case "print":
                    var page = App.ActivePage;
                    var lines = new List<string> { $"{App.ActiveDocument.Name} {page.Name}" };
                    Print(page.PageSheet, "  ", lines);
                    foreach (Shape s in page.Shapes) Print(s, "  ", lines);
                    return string.Join("\n", lines);
                case "quit":
                    _addIn.OnShutdown();
                    return "quit";
                default:
                    throw new ArgumentException("unknown action " + action);
            }
        }

        private static void Run(string action, Func<string> perform)
        {
            Console.WriteLine("> " + action);
            try
            {
                Console.WriteLine("  " + perform().Replace("\n", "\n  "));
            }
            catch (Exception e)
            {
                var inner = e is System.Reflection.TargetInvocationException ? e.InnerException : e;
                var frames = (inner.StackTrace ?? "").Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("at ") && !l.StartsWith("at VisioHost")).ToList();
                var at = frames.FirstOrDefault(l => !l.StartsWith("at Microsoft.Office.Interop.Visio")) ?? frames.FirstOrDefault();
                Console.WriteLine($"  ! {inner.GetType().Name}: {inner.Message}" + (at == null ? "" : $" ({at.Split(new[] { " [0x", " in <" }, StringSplitOptions.None)[0]})"));
            }
            // The add-in's log lines of the action, from the memory appender LOG.Setup adds.
            foreach (var memory in log4net.LogManager.GetRepository().GetAppenders().OfType<MemoryAppender>())
            {
                foreach (var e in memory.PopAllEvents()) Console.WriteLine($"  log {e.Level}: {e.RenderedMessage}");
            }
        }

        private static IEnumerable<RibbonControl> Controls()
        {
            IEnumerable<RibbonControl> Items(IEnumerable<RibbonControl> items) =>
                items.SelectMany(c => new[] { c }.Concat(c is RibbonMenu m ? Items(m.Items) : Enumerable.Empty<RibbonControl>()));
            return _ribbons.SelectMany(r => r.Tabs).SelectMany(t => t.Groups).SelectMany(g => Items(g.Items));
        }

        private static Shape FindShape(string name)
        {
            var shapes = App.ActivePage.Shapes;
            if (int.TryParse(name, out int id)) return shapes.ItemFromID[id];
            return shapes.Cast<Shape>().FirstOrDefault(s => s.Name == name) ?? shapes.Cast<Shape>().First(s => s.Name.StartsWith(name));
        }

        private static void Print(Shape shape, string indent, List<string> lines)
        {
            lines.Add($"{indent}{shape.ID} {shape.Name}" + (shape.Master != null ? $" master={shape.Master.NameU}" : "") + (shape.OneD != 0 ? " 1-D" : "") + (shape.Text != "" ? $" text=\"{shape.Text}\"" : ""));
            var cells = ObjectCells.Where(n => shape.CellExistsU[n, 0] != 0).Select(n => shape.CellsU[n]).ToList();
            foreach (short section in RowSections)
            {
                for (short row = 0; shape.CellsSRCExists[section, row, 0, 0] != 0; row++)
                {
                    for (short column = 0; column < (section == (short)VisSectionIndices.visSectionConnectionPts ? 2 : 1); column++)
                        cells.Add(shape.CellsSRC[section, row, column]);
                }
            }
            foreach (var cell in cells) lines.Add($"{indent}  {cell.Name} = {cell.FormulaU}");
            foreach (Shape child in shape.Shapes) Print(child, indent + "  ", lines);
        }
    }
}
