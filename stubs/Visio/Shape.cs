// Stand-in for Visio's Shape and Shapes objects. A shape keeps its named cells (PinX, Width,
// ...) and its sections of rows (User, Prop, Connections, Actions, ...); cells are found by name
// (User.X, Prop.X.Label, Connections.Row.X) or by section, row and column.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Visio
{
    public class Shape
    {
        private string _name;
        private string _text = "";
        private readonly Dictionary<string, Cell> _cells = new Dictionary<string, Cell>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<short, List<Row>> Sections = new Dictionary<short, List<Row>>();
        internal readonly Document Doc;
        internal readonly ShapeRoot Root;
        internal object ParentObject;

        internal Shape(Document doc, ShapeRoot root, object parent)
        {
            Doc = doc;
            Root = root;
            ParentObject = parent;
            ID = root?.NextId() ?? 0;
            Shapes = new Shapes(root);
            Characters = new Characters(this);
            Cells = new Indexer<string, Cell>(get_Cells);
            CellsU = new Indexer<string, Cell>(get_CellsU);
            CellsSRC = new Indexer<short, short, short, Cell>(get_CellsSRC);
            CellExists = new Indexer<string, short, short>(get_CellExists);
            CellExistsU = new Indexer<string, short, short>(get_CellExistsU);
            SectionExists = new Indexer<short, short, short>(get_SectionExists);
            CellsSRCExists = new Indexer<short, short, short, short, short>(get_CellsSRCExists);
        }

        internal Application Application => Doc.Application;
        public int ID { get; private set; }
        public string NameID => ID == 0 ? "ThePage" : "Sheet." + ID;
        public Master Master { get; internal set; }
        public Shapes Shapes { get; }
        public Characters Characters { get; }
        /// <summary>The group, page or master holding the shape.</summary>
        public dynamic Parent => ParentObject;
        public short OneD { get; set; }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                if (Root != null) Application.OnShapeChanged(this);
            }
        }

        /// <summary>
        /// NameU reads and writes the same name as Name in this stub, while Visio keeps the
        /// universal name apart from the local one.
        /// </summary>
        public string NameU { get => Name; set => Name = value; }

        public string Text
        {
            get => _text;
            set => _text = value ?? "";
        }

        public Indexer<string, Cell> Cells { get; }
        public Indexer<string, Cell> CellsU { get; }
        public Indexer<short, short, short, Cell> CellsSRC { get; }
        public Indexer<string, short, short> CellExists { get; }
        public Indexer<string, short, short> CellExistsU { get; }
        public Indexer<short, short, short> SectionExists { get; }
        public Indexer<short, short, short, short, short> CellsSRCExists { get; }

        /// <summary>
        /// Cells takes the same universal names as CellsU in this stub, while Visio's Cells expects
        /// names in the user interface language.
        /// </summary>
        public Cell get_Cells(string localeSpecificCellName) => get_CellsU(localeSpecificCellName);

        /// <summary>
        /// An Object-section name that no cell has yet, such as "Foo", gets a new empty cell here,
        /// while Visio raises an error for a name it does not define; a missing row of the User,
        /// Prop, Connections or Actions section still throws.
        /// </summary>
        internal Cell get_CellsU(string CellName) => FindCell(CellName, true) ?? throw new COMException("Unexpected end of file. Cell not found: " + CellName);

        private short get_CellExists(string localeSpecificCellName, short fExistsLocally) => get_CellExistsU(localeSpecificCellName, fExistsLocally);

        /// <summary>
        /// fExistsLocally is ignored and no cell is looked up in the master, so only cells set on
        /// this shape count, while Visio with visExistsAnywhere also counts cells the master
        /// supplies.
        /// </summary>
        public short get_CellExistsU(string CellName, short fExistsLocally) => (short)(FindCell(CellName, false) != null ? -1 : 0);

        public Cell get_CellsSRC(short Section, short Row, short Column)
        {
            if (Section == (short)VisSectionIndices.visSectionObject)
            {
                // For the Object section the row and column only form a name such as "Object.1.0",
                // so this is a separate cell made on first use, not the PinX, Width or other named
                // cell Visio returns for those indices.
                return ObjectCell($"Object.{Row}.{Column}", true);
            }
            var rows = RowsOf(Section, Row);
            if (rows == null || Row < 0 || Row >= rows.Count) throw new COMException($"Unexpected end of file. No row {Row} in section {Section}");
            return rows[Row].Cell(Column);
        }

        /// <summary>
        /// fExistsLocally is ignored here, and sections a master would supply are not counted,
        /// unlike Visio.
        /// </summary>
        public short get_SectionExists(short Section, short fExistsLocally) =>
            (short)(Section == (short)VisSectionIndices.visSectionObject || Sections.ContainsKey(Section) ? -1 : 0);

        /// <summary>
        /// As in SectionExists, fExistsLocally is ignored, and any row and column of the Object
        /// section is reported as present.
        /// </summary>
        private short get_CellsSRCExists(short Section, short Row, short Column, short fExistsLocally) =>
            (short)(Section == (short)VisSectionIndices.visSectionObject || Sections.TryGetValue(Section, out var rows) && Row >= 0 && Row < rows.Count ? -1 : 0);

        public short AddSection(short Section)
        {
            if (!Sections.ContainsKey(Section)) Sections[Section] = new List<Row>();
            return Section;
        }

        /// <summary>Adds a row at Row, or at the end for visRowLast; returns its index.</summary>
        public short AddRow(short Section, short Row, short RowTag) => Insert(Section, Row, new Row(this, Section, null, RowTag));

        public short AddNamedRow(short Section, string RowName, short RowTag) => Insert(Section, (short)VisRowIndices.visRowLast, new Row(this, Section, RowName, RowTag));

        /// <summary>IDs of the shapes glued to this one (or, for a 1-D shape, those it is glued to).</summary>
        public Array GluedShapes(VisGluedShapesFlags Flags, string CategoryFilter, object pOtherConnectedShape = null)
        {
            // CategoryFilter and pOtherConnectedShape are ignored, so nothing is filtered by
            // category as in Visio; any flag but visGluedShapesIncoming1D, the 2-D flags included,
            // is answered as visGluedShapesOutgoing1D.
            var connects = Root?.ConnectList ?? new List<Connect>();
            var ids = Flags == VisGluedShapesFlags.visGluedShapesIncoming1D
                ? connects.Where(c => c.ToSheet == this && c.FromCell.Name.StartsWith("End")).Select(c => c.FromSheet.ID)
                : connects.Where(c => c.ToSheet == this && c.FromCell.Name.StartsWith("Begin")).Select(c => c.FromSheet.ID);
            return ids.Distinct().ToArray();
        }

        public void Delete() => DeleteEx(0);

        /// <summary>Removes the glue to and from the shape and its sub-shapes, then the shape.</summary>
        public void DeleteEx(int DelFlags)
        {
            // DelFlags is ignored, so Visio options such as healing connectors have no effect
            // here.
            var all = Descendants().ToList();
            var connects = Root.ConnectList.Where(c => all.Contains(c.FromSheet) || all.Contains(c.ToSheet)).ToList();
            connects.ForEach(c => Root.ConnectList.Remove(c));
            if (connects.Count > 0) Application.OnConnectionsDeleted(new Connects(connects));
            Application.OnBeforeShapeDelete(this);
            ContainerList.Remove(this);
            foreach (Window window in Application.Windows) all.ForEach(window.Forget);
        }

        /// <summary>
        /// Empty in this stub: Visio resizes the alignment box to the shape's geometry.
        /// </summary>
        public void UpdateAlignmentBox()
        {
        }

        public void SendToBack()
        {
            ContainerList.Remove(this);
            ContainerList.Insert(0, this);
        }

        public void BringToFront()
        {
            ContainerList.Remove(this);
            ContainerList.Add(this);
        }

        internal List<Shape> ContainerList => ParentObject is Shape group ? group.Shapes.List : ParentObject is Page page ? page.Shapes.List : ((Master)ParentObject).Shapes.List;

        internal IEnumerable<Shape> Descendants() => new[] { this }.Concat(Shapes.List.SelectMany(s => s.Descendants()));

        internal Cell FindCell(string name, bool create)
        {
            int dot = name.IndexOf('.');
            short section = dot > 0 ? Row.SectionOfPrefix(name.Substring(0, dot)) : (short)0;
            if (section == 0)
            {
                return ObjectCell(name, create);
            }
            string rest = name.Substring(dot + 1);
            string rowName = rest;
            short column = 0;
            int last = rest.LastIndexOf('.');
            if (last > 0)
            {
                int found = Array.FindIndex(Row.ColumnNames(section), c => string.Equals(c, rest.Substring(last + 1), StringComparison.OrdinalIgnoreCase));
                if (found >= 0)
                {
                    column = (short)found;
                    rowName = rest.Substring(0, last);
                }
            }
            if (!Sections.TryGetValue(section, out var rows)) return null;
            var row = rows.FirstOrDefault(r => string.Equals(r.DisplayName, rowName, StringComparison.OrdinalIgnoreCase));
            return row?.Cell(column);
        }

        private Cell ObjectCell(string name, bool create)
        {
            if (!_cells.TryGetValue(name, out var cell) && create)
            {
                cell = new Cell(this, null, 0, name);
                _cells[name] = cell;
            }
            return cell;
        }

        /// <summary>Rows of a section; the text sections always have their first row, as in Visio.</summary>
        private List<Row> RowsOf(short section, short row)
        {
            if ((section == (short)VisSectionIndices.visSectionCharacter || section == (short)VisSectionIndices.visSectionParagraph) && row == 0)
            {
                AddSection(section);
                if (Sections[section].Count == 0) AddRow(section, 0, 0);
            }
            return Sections.TryGetValue(section, out var rows) ? rows : null;
        }

        private short Insert(short section, short index, Row row)
        {
            AddSection(section);
            var rows = Sections[section];
            if (index < 0 || index > rows.Count) index = (short)rows.Count;
            rows.Insert(index, row);
            return index;
        }

        internal double Number(string name) => _cells.TryGetValue(name, out var cell) ? cell.ResultIU : 0;

        internal double Left => Number("PinX") - (_cells.ContainsKey("LocPinX") ? Number("LocPinX") : Number("Width") / 2);
        internal double Bottom => Number("PinY") - (_cells.ContainsKey("LocPinY") ? Number("LocPinY") : Number("Height") / 2);

        internal void MoveInto(Shape group)
        {
            ContainerList.Remove(this);
            ParentObject = group;
            group.Shapes.List.Add(this);
            Offset("PinX", group.Left);
            Offset("PinY", group.Bottom);
        }

        private void Offset(string name, double origin)
        {
            if (_cells.TryGetValue(name, out var cell) && cell.Value is double v) cell.SetFormula((v - origin).ToString("R", System.Globalization.CultureInfo.InvariantCulture));
        }

        internal void SetNumber(string name, double value) => ObjectCell(name, true).SetFormula(value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));

        internal void InitName(string name) => _name = name;

        internal void SetBox(double left, double bottom, double width, double height)
        {
            SetNumber("Width", width);
            SetNumber("Height", height);
            SetNumber("PinX", left + width / 2);
            SetNumber("PinY", bottom + height / 2);
            SetNumber("LocPinX", width / 2);
            SetNumber("LocPinY", height / 2);
        }

        internal Shape Copy(object parent, ShapeRoot root, Document doc)
        {
            var copy = new Shape(doc, root, parent) { _name = _name, _text = _text, OneD = OneD, Master = Master };
            foreach (var cell in _cells.Values) copy.ObjectCell(cell.Name, true).SetFormula(cell.FormulaU);
            foreach (var section in Sections)
            {
                copy.Sections[section.Key] = section.Value.Select(r => r.Copy(copy)).ToList();
            }
            foreach (var s in Shapes.List) copy.Shapes.List.Add(s.Copy(copy, root, doc));
            return copy;
        }

        internal void ReadXml(XElement e)
        {
            if (Root != null && e.Attribute("ID") != null) ID = (int)e.Attribute("ID");
            _name = (string)e.Attribute("Name") ?? (string)e.Attribute("NameU") ?? (Root != null ? "Sheet." + ID : _name);
            _text = (string)e.Attribute("Text") ?? "";
            OneD = (short?)e.Attribute("OneD") ?? 0;
            foreach (var c in e.Elements("Cell")) ObjectCell((string)c.Attribute("N"), true).SetFormula((string)c.Attribute("F"));
            foreach (var s in e.Elements("Section"))
            {
                short section = (short)(VisSectionIndices)Enum.Parse(typeof(VisSectionIndices), (string)s.Attribute("N"));
                AddSection(section);
                foreach (var r in s.Elements("Row"))
                {
                    var row = new Row(this, section, (string)r.Attribute("N"), (short?)r.Attribute("T") ?? 0);
                    Sections[section].Add(row);
                    foreach (var c in r.Elements("Cell")) row.Cell((short)c.Attribute("N")).SetFormula((string)c.Attribute("F"));
                }
            }
            foreach (var child in e.Elements("Shape"))
            {
                var shape = new Shape(Doc, Root, this);
                Shapes.List.Add(shape);
                shape.ReadXml(child);
            }
        }

        internal XElement WriteXml(string element)
        {
            var e = new XElement(element);
            if (Root != null) e.Add(new XAttribute("ID", ID), new XAttribute("Name", _name ?? ""), new XAttribute("OneD", OneD), new XAttribute("Text", _text));
            e.Add(_cells.Values.Select(c => new XElement("Cell", new XAttribute("N", c.Name), new XAttribute("F", c.FormulaU ?? ""))));
            e.Add(Sections.Select(s => new XElement("Section", new XAttribute("N", s.Key),
                s.Value.Select(r => new XElement("Row", r.Name == null ? null : new XAttribute("N", r.Name), new XAttribute("T", r.Tag),
                    r.Cells.Select(c => new XElement("Cell", new XAttribute("N", c.Key), new XAttribute("F", c.Value.FormulaU ?? ""))))))));
            e.Add(Shapes.List.Select(s => s.WriteXml("Shape")));
            return e;
        }
    }

    public class Shapes : IEnumerable
    {
        private readonly ShapeRoot _root;
        internal readonly List<Shape> List = new List<Shape>();

        internal Shapes(ShapeRoot root)
        {
            _root = root;
            ItemFromID = new Indexer<int, Shape>(get_ItemFromID);
        }

        public short Count => (short)List.Count;
        public Indexer<int, Shape> ItemFromID { get; }

        /// <summary>Index from 1, or the shape's name.</summary>
        public Shape this[object NameOrIndex] => get_ItemU(NameOrIndex);

        public Shape get_ItemU(object NameOrIndex) => NameOrIndex is string name
            ? List.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw new COMException("Object name not found: " + name)
            : List[Convert.ToInt32(NameOrIndex) - 1];

        /// <summary>Any shape of the page or master by its ID, sub-shapes included.</summary>
        public Shape get_ItemFromID(int nID)
        {
            var top = _root is Page page ? page.Shapes.List : ((Master)_root).Shapes.List;
            return top.SelectMany(s => s.Descendants()).FirstOrDefault(s => s.ID == nID) ?? throw new COMException("Invalid sheet identifier: " + nID);
        }

        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();
    }

    /// <summary>A row of a section: its name, tag and cells by column.</summary>
    internal class Row
    {
        private static readonly string[] UserColumns = { "Value", "Prompt" };
        private static readonly string[] PropColumns = { "Value", "Prompt", "Label", "Format", "SortKey", "Type", "Invisible" };
        private static readonly string[] ConnectionColumns = { "X", "Y", "DirX", "DirY", "Type" };
        private static readonly string[] ActionColumns = { "Menu", "Prompt", "Help", "Action", "Checked", "Disabled" };

        private readonly Shape _shape;
        internal readonly short Section;
        internal readonly string Name;
        internal readonly short Tag;
        internal readonly SortedDictionary<short, Cell> Cells = new SortedDictionary<short, Cell>();

        internal Row(Shape shape, short section, string name, short tag)
        {
            _shape = shape;
            Section = section;
            Name = name;
            Tag = tag;
        }

        internal short Index => (short)_shape.Sections[Section].IndexOf(this);
        internal string DisplayName => Name ?? "Row_" + (Index + 1);

        internal Cell Cell(short column)
        {
            if (!Cells.TryGetValue(column, out var cell))
            {
                cell = new Cell(_shape, this, column, null);
                Cells[column] = cell;
            }
            return cell;
        }

        internal string CellName(short column)
        {
            var columns = ColumnNames(Section);
            string prefix = Prefix(Section);
            if (prefix == null) return $"Section{Section}.{DisplayName}.{column}";
            bool valueColumn = column == 0 && (Section == (short)VisSectionIndices.visSectionUser || Section == (short)VisSectionIndices.visSectionProp);
            return prefix + "." + DisplayName + (valueColumn ? "" : "." + (column < columns.Length ? columns[column] : column.ToString()));
        }

        internal Row Copy(Shape shape)
        {
            var row = new Row(shape, Section, Name, Tag);
            foreach (var c in Cells) row.Cell(c.Key).SetFormula(c.Value.FormulaU);
            return row;
        }

        internal static string[] ColumnNames(short section)
        {
            switch ((VisSectionIndices)section)
            {
                case VisSectionIndices.visSectionUser: return UserColumns;
                case VisSectionIndices.visSectionProp: return PropColumns;
                case VisSectionIndices.visSectionConnectionPts: return ConnectionColumns;
                case VisSectionIndices.visSectionAction: return ActionColumns;
                default: return new string[0];
            }
        }

        internal static string Prefix(short section)
        {
            switch ((VisSectionIndices)section)
            {
                case VisSectionIndices.visSectionUser: return "User";
                case VisSectionIndices.visSectionProp: return "Prop";
                case VisSectionIndices.visSectionConnectionPts: return "Connections";
                case VisSectionIndices.visSectionAction: return "Actions";
                default: return null;
            }
        }

        internal static short SectionOfPrefix(string prefix)
        {
            foreach (VisSectionIndices s in new[] { VisSectionIndices.visSectionUser, VisSectionIndices.visSectionProp, VisSectionIndices.visSectionConnectionPts, VisSectionIndices.visSectionAction })
            {
                if (string.Equals(Prefix((short)s), prefix, StringComparison.OrdinalIgnoreCase)) return (short)s;
            }
            return 0;
        }
    }

    /// <summary>Text range of a shape; CharProps writes the range's cells of the Character section.</summary>
    public class Characters
    {
        private readonly Shape _shape;

        internal Characters(Shape shape)
        {
            _shape = shape;
            // The setter always writes row 0 of the Character section whatever Begin and End hold,
            // so it formats the whole text, while Visio formats only the range and splits rows as
            // needed.
            CharProps = new Indexer<short, short>(null, (cell, value) => _shape.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, 0, cell).ResultIU = value);
        }

        public int Begin { get; set; }
        public int End { get; set; }
        public Indexer<short, short> CharProps { get; }
    }

    /// <summary>What C# cannot declare: a COM property with arguments, read as X[a] (or get_X(a)).</summary>
    public sealed class Indexer<TKey, TValue>
    {
        private readonly Func<TKey, TValue> _get;
        private readonly Action<TKey, TValue> _set;

        internal Indexer(Func<TKey, TValue> get, Action<TKey, TValue> set = null)
        {
            _get = get;
            _set = set;
        }

        public TValue this[TKey key]
        {
            get => _get(key);
            set => _set(key, value);
        }
    }

    public sealed class Indexer<T1, T2, TValue>
    {
        private readonly Func<T1, T2, TValue> _get;

        internal Indexer(Func<T1, T2, TValue> get) { _get = get; }

        public TValue this[T1 a, T2 b] => _get(a, b);
    }

    public sealed class Indexer<T1, T2, T3, TValue>
    {
        private readonly Func<T1, T2, T3, TValue> _get;

        internal Indexer(Func<T1, T2, T3, TValue> get) { _get = get; }

        public TValue this[T1 a, T2 b, T3 c] => _get(a, b, c);
    }

    public sealed class Indexer<T1, T2, T3, T4, TValue>
    {
        private readonly Func<T1, T2, T3, T4, TValue> _get;

        internal Indexer(Func<T1, T2, T3, T4, TValue> get) { _get = get; }

        public TValue this[T1 a, T2 b, T3 c, T4 d] => _get(a, b, c, d);
    }
}
