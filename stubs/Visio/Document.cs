// Stand-in for Visio's Document, Pages, Page, Masters, Master and Fonts objects. Documents,
// templates and stencils are plain XML files of this stand-in's own:
//   <Document>
//     <Sheet> cells </Sheet>                                  document sheet
//     <Master Name="Process" NameU="Process"> <Shape .../>... </Master>
//     <Page Name="Page-1"> <Sheet> cells </Sheet> <Shape .../>...
//       <Connect FromSheet="3" FromCell="BeginX" ToSheet="5" ToCell="Connections.ConnectionOut.X"/>
//     </Page>
//   </Document>
// where "cells" and a <Shape ID="1" Name="Stencil" OneD="0" Text="..."> hold
//   <Cell N="PinX" F="1.5"/>                                   named cell with its formula
//   <Section N="visSectionUser"> <Row N="VASCO_VERSION" T="0"> <Cell N="0" F="&quot;1.0&quot;"/> </Row> </Section>
//   <Shape .../>                                               sub-shapes of a group
// Section numbers may be given as numbers or VisSectionIndices names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Visio
{
    /// <summary>
    /// What a page and a master share: the ids of their shapes, their connects and reading them.
    /// </summary>
    public abstract class ShapeRoot
    {
        private int _lastId;

        internal List<Connect> ConnectList { get; } = new List<Connect>();

        internal int NextId() => ++_lastId;

        internal void ReadShapes(XElement parent, Document doc, Shapes shapes)
        {
            foreach (var e in parent.Elements("Shape"))
            {
                var shape = new Shape(doc, this, this);
                shapes.List.Add(shape);
                shape.ReadXml(e);
                _lastId = Math.Max(_lastId, shape.Descendants().Max(d => d.ID));
            }
        }
    }

    public class Document
    {
        private static int _drawingCount;
        private string _fullName;
        private readonly string _untitled;

        internal Document(Application app, string fullName)
        {
            Application = app;
            _fullName = fullName;
            _untitled = "Drawing" + ++_drawingCount;
            Pages = new Pages(this);
            Masters = new Masters();
            DocumentSheet = new Shape(this, null, this);
            DocumentSheet.InitName("TheDoc");
            Fonts = new Fonts();
        }

        public Application Application { get; }
        internal Pages Pages { get; }
        public Masters Masters { get; }
        public Shape DocumentSheet { get; }
        public Fonts Fonts { get; }
        public string FullName => _fullName ?? _untitled;
        public string Name => _fullName == null ? _untitled : System.IO.Path.GetFileName(_fullName);

        internal bool IsStencil => _fullName != null && System.IO.Path.GetExtension(_fullName).ToLowerInvariant().StartsWith(".vss");

        internal void SetFullName(string fullName) => _fullName = fullName;

        public void Save()
        {
            Application.OnBeforeDocumentSave(this);
            Write(FullName);
        }

        public short SaveAs(string FileName)
        {
            Application.OnBeforeDocumentSaveAs(this);
            _fullName = System.IO.Path.GetFullPath(FileName);
            Write(_fullName);
            return 0;
        }

        public void Close()
        {
            Application.OnBeforeDocumentClose(this);
            foreach (var window in Application.Windows.List.Where(w => w.Document == this).ToList())
            {
                window.Close();
            }
            Application.Documents.List.Remove(this);
        }

        internal static Document Load(Application app, string path)
        {
            var doc = new Document(app, path);
            var root = XDocument.Load(path).Root;
            var sheet = root.Element("Sheet");
            if (sheet != null) doc.DocumentSheet.ReadXml(sheet);
            foreach (var m in root.Elements("Master"))
            {
                var master = new Master(doc, (string)m.Attribute("Name"), (string)m.Attribute("NameU"));
                master.ReadShapes(m, doc, master.Shapes);
                doc.Masters.List.Add(master);
            }
            foreach (var p in root.Elements("Page"))
            {
                var page = doc.Pages.Add();
                page.Name = (string)p.Attribute("Name") ?? page.Name;
                var pageSheet = p.Element("Sheet");
                if (pageSheet != null) page.PageSheet.ReadXml(pageSheet);
                page.ReadShapes(p, doc, page.Shapes);
                foreach (var c in p.Elements("Connect"))
                {
                    var from = page.Shapes.get_ItemFromID((int)c.Attribute("FromSheet"));
                    var to = page.Shapes.get_ItemFromID((int)c.Attribute("ToSheet"));
                    page.ConnectList.Add(new Connect(from.get_CellsU((string)c.Attribute("FromCell")), to.get_CellsU((string)c.Attribute("ToCell"))));
                }
            }
            return doc;
        }

        private void Write(string path)
        {
            var root = new XElement("Document", DocumentSheet.WriteXml("Sheet"));
            foreach (var m in Masters.List)
            {
                root.Add(new XElement("Master", new XAttribute("Name", m.Name), new XAttribute("NameU", m.NameU),
                    m.Shapes.List.Select(s => s.WriteXml("Shape"))));
            }
            foreach (var p in Pages.List)
            {
                root.Add(new XElement("Page", new XAttribute("Name", p.Name), p.PageSheet.WriteXml("Sheet"),
                    p.Shapes.List.Select(s => s.WriteXml("Shape")),
                    p.ConnectList.Select(c => new XElement("Connect",
                        new XAttribute("FromSheet", c.FromSheet.ID), new XAttribute("FromCell", c.FromCell.Name),
                        new XAttribute("ToSheet", c.ToSheet.ID), new XAttribute("ToCell", c.ToCell.Name)))));
            }
            new XDocument(root).Save(path);
        }
    }

    internal class Pages
    {
        private readonly Document _doc;
        internal readonly List<Page> List = new List<Page>();

        internal Pages(Document doc) { _doc = doc; }

        public short Count => (short)List.Count;

        public Page Add()
        {
            var page = new Page(_doc) { Name = "Page-" + (List.Count + 1) };
            List.Add(page);
            return page;
        }
    }

    public class Page : ShapeRoot
    {
        internal Page(Document doc)
        {
            Document = doc;
            Shapes = new Shapes(this);
            PageSheet = new Shape(doc, null, this);
            PageSheet.InitName("ThePage");
        }

        internal Document Document { get; }
        internal Application Application => Document.Application;
        public string Name { get; set; }
        public Shapes Shapes { get; }
        public Shape PageSheet { get; }

        /// <summary>
        /// Drops a copy of the master's shape (a group when the master has several) with its pin at
        /// x, y; a master from another document is first copied into this document's masters.
        /// </summary>
        public Shape Drop(object ObjectToDrop, double x, double y)
        {
            // Anything but a Master fails this cast, unlike Visio, which can also drop shapes,
            // selections and other objects.
            var master = (Master)ObjectToDrop;
            if (master.Document != Document)
            {
                var local = Document.Masters.List.FirstOrDefault(m => m.NameU == master.NameU);
                if (local == null)
                {
                    local = new Master(Document, master.Name, master.NameU);
                    foreach (var s in master.Shapes.List) local.Shapes.List.Add(s.Copy(local, local, Document));
                    Document.Masters.List.Add(local);
                    Application.OnMasterAdded(local);
                }
                master = local;
            }
            Shape shape;
            if (master.Shapes.List.Count == 1)
            {
                shape = master.Shapes.List[0].Copy(this, this, Document);
            }
            else
            {
                shape = new Shape(Document, this, this);
                foreach (var s in master.Shapes.List) shape.Shapes.List.Add(s.Copy(shape, this, Document));
            }
            shape.Master = master;
            shape.InitName(Shapes.List.Any(s => s.Name == master.NameU) ? master.NameU + "." + shape.ID : master.NameU);
            shape.SetNumber("PinX", x);
            shape.SetNumber("PinY", y);
            return Add(shape);
        }

        public Shape DrawRectangle(double x1, double y1, double x2, double y2)
        {
            var shape = new Shape(Document, this, this);
            shape.SetBox(Math.Min(x1, x2), Math.Min(y1, y2), Math.Abs(x2 - x1), Math.Abs(y2 - y1));
            return Add(shape);
        }

        public Shape DrawLine(double xBegin, double yBegin, double xEnd, double yEnd)
        {
            var shape = new Shape(Document, this, this) { OneD = -1 };
            shape.SetBox(Math.Min(xBegin, xEnd), Math.Min(yBegin, yEnd), Math.Abs(xEnd - xBegin), Math.Abs(yEnd - yBegin));
            shape.SetNumber("BeginX", xBegin);
            shape.SetNumber("BeginY", yBegin);
            shape.SetNumber("EndX", xEnd);
            shape.SetNumber("EndY", yEnd);
            return Add(shape);
        }

        /// <summary>A shape spanning the points of the flat x, y array.</summary>
        public Shape DrawPolyline(ref Array xyArray, short Flags)
        {
            // Only the bounding box of the points is kept and Flags is ignored, unlike Visio,
            // which draws the polyline's geometry through every point.
            var v = xyArray.Cast<object>().Select(Convert.ToDouble).ToArray();
            var xs = v.Where((_, i) => i % 2 == 0).ToArray();
            var ys = v.Where((_, i) => i % 2 == 1).ToArray();
            var shape = new Shape(Document, this, this);
            shape.SetBox(xs.Min(), ys.Min(), xs.Max() - xs.Min(), ys.Max() - ys.Min());
            return Add(shape);
        }

        public Selection CreateSelection(VisSelectionTypes SelType, VisSelectMode IterationMode = VisSelectMode.visSelModeSkipSuper, object Data = null)
        {
            var selection = new Selection(Application);
            // Only visSelTypeAll selects anything here, and IterationMode and Data are ignored;
            // every other selection type gives an empty selection, where Visio would pick shapes
            // of that type.
            if (SelType == VisSelectionTypes.visSelTypeAll) selection.List.AddRange(Shapes.List);
            return selection;
        }

        private Shape Add(Shape shape)
        {
            if (shape.Name == null) shape.InitName("Sheet." + shape.ID);
            Shapes.List.Add(shape);
            Application.OnShapeAdded(shape);
            return shape;
        }
    }

    public class Masters : IEnumerable
    {
        internal readonly List<Master> List = new List<Master>();

        internal Masters() { }

        public Master this[object index] => get_ItemU(index);

        public Master get_ItemU(object index) => index is string s
            ? List.FirstOrDefault(m => string.Equals(m.NameU, s, StringComparison.OrdinalIgnoreCase) || string.Equals(m.Name, s, StringComparison.OrdinalIgnoreCase)) ?? throw new COMException("Invalid master identifier: " + s)
            : List[Convert.ToInt32(index) - 1];

        public void GetNames(out Array localNames) => localNames = List.Select(m => m.Name).ToArray();

        public void GetNamesU(out Array NameArray) => NameArray = List.Select(m => m.NameU).ToArray();

        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();
    }

    public class Master : ShapeRoot
    {
        internal Master(Document doc, string name, string nameU)
        {
            Document = doc;
            Name = name ?? nameU;
            NameU = nameU ?? name;
            Shapes = new Shapes(this);
        }

        public Document Document { get; }
        internal string Name { get; set; }
        public string NameU { get; set; }
        internal Shapes Shapes { get; }

    }

    public class Fonts
    {
        private readonly List<string> _names = new List<string>();

        /// <summary>The font of that name; a name not yet known is added.</summary>
        public Font this[object index]
        {
            get
            {
                string name = (string)index;
                if (!_names.Contains(name)) _names.Add(name);
                return new Font((short)(_names.IndexOf(name) + 1));
            }
        }
    }

    public class Font
    {
        internal Font(short index) { Index = index; }

        public short Index { get; }
    }
}
