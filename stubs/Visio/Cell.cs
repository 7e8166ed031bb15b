// Stand-in for Visio's Cell, Selection, Connects and Connect objects. A cell keeps its formula as
// text; its result is the string or number the formula holds (GUARD and a unit are allowed:
// "=GUARD(1MM)"), other formulas give their text. Glue is recorded as a Connect on the page.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Visio
{
    public class Cell
    {
        private static readonly (string Unit, double PerInch)[] Units =
            { ("MM", 25.4), ("CM", 2.54), ("IN", 1), ("PT", 72), ("DEG", 180 / Math.PI), ("%", 100) };

        private readonly Row _row;
        private readonly string _name;
        private string _formula = "";

        internal Cell(Shape shape, Row row, short column, string name)
        {
            Shape = shape;
            _row = row;
            Column = column;
            _name = name;
            ResultStr = new Indexer<object, string>(get_ResultStr);
            Result = new Indexer<object, double>(get_Result, set_Result);
        }

        public Shape Shape { get; }
        internal Application Application => Shape.Application;
        public string Name => _row == null ? _name : _row.CellName(Column);
        internal short Column { get; }

        public string Formula { get => _formula; set => Change(value); }
        public string FormulaU { get => _formula; set => Change(value); }
        public string FormulaForceU { get => _formula; set => Change(value); }

        public double ResultIU
        {
            // A formula that is not a plain number or unit value reads as 0 here, where Visio
            // would evaluate it.
            get => Value is double d ? d : 0;
            set => Change(value.ToString("R", CultureInfo.InvariantCulture));
        }

        public Indexer<object, string> ResultStr { get; }
        public Indexer<object, double> Result { get; }

        public string get_ResultStr(object UnitsNameOrCode) => Value is double d ? (d * PerInch(UnitsNameOrCode)).ToString(CultureInfo.InvariantCulture) : (string)Value;

        private double get_Result(object UnitsNameOrCode) => ResultIU * PerInch(UnitsNameOrCode);

        private void set_Result(object UnitsNameOrCode, double newValue) => ResultIU = newValue / PerInch(UnitsNameOrCode);

        /// <summary>Glues this cell's shape to the other cell; glue already on this cell is removed first.</summary>
        public void GlueTo(Cell CellObject)
        {
            // Only the Connect is recorded; unlike Visio, the glued cell is not moved onto the
            // point of the target cell.
            var connects = Shape.Root.ConnectList;
            var old = connects.Where(c => c.FromCell == this).ToList();
            old.ForEach(c => connects.Remove(c));
            if (old.Count > 0) Application.OnConnectionsDeleted(new Connects(old));
            var connect = new Connect(this, CellObject);
            connects.Add(connect);
            Application.OnConnectionsAdded(new Connects(new[] { connect }));
        }

        internal void SetFormula(string formula) => _formula = formula ?? "";

        private void Change(string formula)
        {
            SetFormula(formula);
            Application.OnCellChanged(this);
        }

        /// <summary>The formula's string or number, else its text.</summary>
        internal object Value
        {
            get
            {
                string t = _formula.Trim();
                if (t.StartsWith("=")) t = t.Substring(1).Trim();
                while (t.StartsWith("GUARD(", StringComparison.OrdinalIgnoreCase) && t.EndsWith(")")) t = t.Substring(6, t.Length - 7).Trim();
                if (t.Length >= 2 && t[0] == '"' && t[t.Length - 1] == '"') return t.Substring(1, t.Length - 2).Replace("\"\"", "\"");
                if (t == "" || t.Equals("FALSE", StringComparison.OrdinalIgnoreCase)) return 0.0;
                if (t.Equals("TRUE", StringComparison.OrdinalIgnoreCase)) return 1.0;
                foreach (var (unit, perInch) in Units)
                {
                    if (t.EndsWith(unit, StringComparison.OrdinalIgnoreCase) && double.TryParse(t.Substring(0, t.Length - unit.Length), NumberStyles.Float, CultureInfo.InvariantCulture, out double u)) return u / perInch;
                }
                return double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? (object)d : t;
            }
        }

        /// <summary>
        /// Only millimetres, centimetres, points and degrees are converted; any other unit name or
        /// code falls back to inches, unlike Visio, which converts every unit it knows.
        /// </summary>
        private static double PerInch(object units)
        {
            switch (units is string s ? s.ToLowerInvariant() : Convert.ToInt32(units).ToString())
            {
                case "mm": case "71": return 25.4;
                case "cm": case "69": return 2.54;
                case "pt": case "50": return 72;
                case "deg": case "81": return 180 / Math.PI;
                default: return 1;
            }
        }
    }

    public class Selection : IEnumerable
    {
        internal readonly List<Shape> List = new List<Shape>();

        internal Selection(Application app)
        {
            Application = app;
        }

        internal Application Application { get; }
        public int Count => List.Count;

        /// <summary>Index from 1.</summary>
        public Shape this[int Index] => List[Index - 1];

        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();

        public void Select(Shape SheetObject, short SelectAction)
        {
            // Every action other than visDeselect adds the shape, so visDeselectAll combined with
            // visSelect does not clear the selection first, as it does in Visio.
            if (SelectAction == (short)VisSelectArgs.visDeselect) List.Remove(SheetObject);
            else if (!List.Contains(SheetObject)) List.Add(SheetObject);
        }

        /// <summary>Puts the selected shapes into a new group spanning them; their pins become relative to it.</summary>
        public Shape Group()
        {
            if (List.Count == 0) throw new COMException("No shapes selected.");
            var first = List[0];
            var group = new Shape(first.Doc, first.Root, first.ParentObject);
            double left = List.Min(s => s.Left), bottom = List.Min(s => s.Bottom);
            group.SetBox(left, bottom, List.Max(s => s.Left + s.Number("Width")) - left, List.Max(s => s.Bottom + s.Number("Height")) - bottom);
            group.InitName("Sheet." + group.ID);
            first.ContainerList.Add(group);
            List.ForEach(s => s.MoveInto(group));
            List.Clear();
            List.Add(group);
            Application.OnShapeAdded(group);
            return group;
        }

        /// <summary>Moves the other selected shapes into the selected group.</summary>
        public void AddToGroup()
        {
            var group = List.FirstOrDefault(s => s.Shapes.List.Count > 0) ?? throw new COMException("No group selected.");
            List.Where(s => s != group).ToList().ForEach(s => s.MoveInto(group));
        }

        /// <summary>
        /// Empty in this stub; Visio recomputes the alignment box around the selection.
        /// </summary>
        public void UpdateAlignmentBox()
        {
        }
    }

    /// <summary>
    /// Only enumeration is offered here; Visio's Connects also has Count and Item.
    /// </summary>
    public class Connects : IEnumerable
    {
        private readonly List<Connect> _list;

        internal Connects(IEnumerable<Connect> connects) { _list = connects.ToList(); }

        public IEnumerator GetEnumerator() => _list.GetEnumerator();
    }

    public class Connect
    {
        internal Connect(Cell fromCell, Cell toCell)
        {
            FromCell = fromCell;
            ToCell = toCell;
        }

        public Cell FromCell { get; }
        public Cell ToCell { get; }
        internal Shape FromSheet => FromCell.Shape;
        internal Shape ToSheet => ToCell.Shape;
    }
}
