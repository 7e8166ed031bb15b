/*
 * These helpers mostly wrap a ShapeSheet cell by its universal name. Getters go through Get, and
 * the edge helpers are built from them: Left = PinX − LocPinX, Right = Left + Width, Bottom = PinY
 * − LocPinY, Top = Bottom + Height. Setters and the MarkActive/MarkInactive and Value/SetValue
 * pairs write results or formulas directly. The model helpers pass storage to
 * VisioShapeSerialization, and Print flattens a model's properties into text.
 */
using System.Linq;
using Microsoft.Office.Interop.Visio;
using RalraRa.Model.Serialization;
using RalraRa.Models;
using WelnoVex.Models;

namespace RalraRa
{
    /// <summary>
    /// Helpers on Visio shapes, cells and models. Positions are read and written in the unit
    /// given, e.g. "inch"; Left/Right/Top/Bottom are the edges of the unrotated shape.
    /// </summary>
    public static class Extensions
    {
        public static class MessageBoxHelper
        {
            /// <summary>
            /// When suppress is true nothing is shown at all.
            /// </summary>
            public static void Show(string text, bool suppress)
            {
                if (!suppress)
                {
                    ShowMessage(text);
                }
            }

            private static void ShowMessage(string text)
            {
                // WPF's MessageBox is modal, so this call returns only after the user closes the
                // box.
                System.Windows.MessageBox.Show(text);
            }
        }

        /// <summary>
        /// Adds (or rewrites) the connection point row "Connections.&lt;rowName&gt;".
        /// </summary>
        public static void AddNamedConnectionPoint(Shape stencil, string xFormula, string yFormula, string rowName)
        {
            // visExistsAnywhere also counts a cell inherited from a master, so a row is added only
            // when no X cell exists at all. An existing row is reused as it is.
            if (stencil.CellExistsU["Connections." + rowName + ".X", (short)VisExistsFlags.visExistsAnywhere] == 0)
            {
                // The connection points section has to exist before a named row can be added to
                // it.
                if (stencil.SectionExists[(short)VisSectionIndices.visSectionConnectionPts, (short)VisExistsFlags.visExistsAnywhere] == 0)
                {
                    stencil.AddSection((short)VisSectionIndices.visSectionConnectionPts);
                }
                // The row is named so that it can later be reached as Connections.<rowName>.X and
                // .Y.
                stencil.AddNamedRow((short)VisSectionIndices.visSectionConnectionPts, rowName, (short)VisRowTags.visTagCnnctNamed);
            }
            // Both formulas are written on every call, so calling again with new formulas moves an
            // existing point in place.
            stencil.CellsU["Connections." + rowName + ".X"].FormulaU = xFormula;
            stencil.CellsU["Connections." + rowName + ".Y"].FormulaU = yFormula;
        }

        /// <summary>
        /// Result[units] returns the cell's value converted to the unit given. Every helper here
        /// passes "inch" unless told otherwise.
        /// </summary>
        private static double Get(Shape shape, string cell, string units)
        {
            return shape.CellsU[cell].Result[units];
        }

        public static double PinX(this Shape shape, string units = "inch") => Get(shape, "PinX", units);
        public static double PinY(this Shape shape, string units = "inch") => Get(shape, "PinY", units);
        public static double LocPinX(this Shape shape, string units = "inch") => Get(shape, "LocPinX", units);
        public static double LocPinY(this Shape shape, string units = "inch") => Get(shape, "LocPinY", units);
        public static double Width(this Shape shape, string units = "inch") => Get(shape, "Width", units);
        public static double Height(this Shape shape, string units = "inch") => Get(shape, "Height", units);
        /// <summary>
        /// Example: PinX 3 and LocPinX 1 give Left 2. With Width 2, Right is 4.
        /// </summary>
        public static double Left(this Shape shape, string units = "inch") => shape.PinX(units) - shape.LocPinX(units);
        public static double Right(this Shape shape, string units = "inch") => shape.Left(units) + shape.Width(units);
        /// <summary>
        /// Example: PinY 5, LocPinY 0.5 and Height 1 give Bottom 4.5 and Top 5.5.
        /// </summary>
        public static double Bottom(this Shape shape, string units = "inch") => shape.PinY(units) - shape.LocPinY(units);
        public static double Top(this Shape shape, string units = "inch") => shape.Bottom(units) + shape.Height(units);

        /// <summary>
        /// Each setter writes the result in the unit given, like the getters, so a value read in
        /// one unit should be written back in the same unit.
        /// </summary>
        public static void SetPinX(this Shape shape, double value, string units = "inch")
        {
            shape.CellsU["PinX"].Result[units] = value;
        }

        public static void SetPinY(this Shape shape, double value, string units = "inch")
        {
            shape.CellsU["PinY"].Result[units] = value;
        }

        public static void SetLocPinX(this Shape shape, double value, string units = "inch")
        {
            shape.CellsU["LocPinX"].Result[units] = value;
        }

        public static void SetLocPinY(this Shape shape, double value, string units = "inch")
        {
            shape.CellsU["LocPinY"].Result[units] = value;
        }

        public static void SetWidth(this Shape shape, double value, string units = "inch")
        {
            shape.CellsU["Width"].Result[units] = value;
        }

        /// <summary>
        /// An inactive shape (e.g. an info box left from an earlier session) is shown faded until
        /// it is marked active again.
        /// </summary>
        public static void MarkInactive(this Shape shape)
        {
            // Only the foreground fill's transparency changes. MarkActive sets it to 0%, so any
            // transparency the shape had before MarkInactive is not restored.
            shape.CellsU["FillForegndTrans"].FormulaU = "50%";
        }

        public static void MarkActive(this Shape shape)
        {
            shape.CellsU["FillForegndTrans"].FormulaU = "0%";
        }

        public static void Select(this Shape shape, bool clearFirst)
        {
            // Without clearFirst, the shape is added to whatever is already selected in the active
            // window.
            if (clearFirst)
            {
                Globals.Application.ActiveWindow.DeselectAll();
            }
            Globals.Application.ActiveWindow.Select(shape, (short)VisSelectArgs.visSelect);
        }

        public static RalraRa.Shapes.ZenmerexShape ZenmerexShape(this Shape shape)
        {
            // The wrapper comes from the add-in's active page controller, not from the Visio shape
            // itself.
            return Globals.VascoAddIn.ActivePageController.GetVascoShape(shape);
        }

        /// <summary>
        /// The cell's formula as it was written, e.g. "\"text\"" for a string.
        /// </summary>
        public static string Value(this Cell cell)
        {
            return cell.FormulaU;
        }

        public static void SetValue(this Cell cell, string value)
        {
            // The string is written as a formula, so text must carry its own quotes, e.g.
            // "\"abc\"".
            cell.FormulaU = value;
        }

        /// <summary>
        /// The page model goes into the page sheet, every other model into its shape on the page.
        /// </summary>
        public static void Serialize(this ModelBase model, Page page)
        {
            if (model is PageModel)
            {
                VisioShapeSerialization.Serialize(model, page.PageSheet);
            }
            else
            {
                // model.ID is used as the index into the page's Shapes, so it must match a shape
                // on that page.
                VisioShapeSerialization.Serialize(model, page.Shapes[model.ID]);
            }
        }

        public static void Serialize(this ModelBase model, Shape shape)
        {
            VisioShapeSerialization.Serialize(model, shape);
        }

        /// <summary>
        /// The model's type, ID and the values of its fields, one "namespace.field=value" a line.
        /// </summary>
        public static string Print(this ModelBase model)
        {
            // Each namespace's properties are read as a dictionary. Entries that aren't
            // PropertyModel are skipped, and each remaining entry is printed with its property's
            // own string form, e.g. Vasco.Name=... for a field Name in namespace Vasco.
            var lines = model.GetPropertiesNamespaces().SelectMany(nameSpace =>
                ((System.Collections.Generic.IDictionary<string, object>)model.GetPropertiesByNamespace(nameSpace))
                .Where(p => p.Value is PropertyModel)
                .Select(p => nameSpace + "." + p.Key + "=" + ((PropertyModel)p.Value).SerializeValueToString()));
            // The first line holds the short description and the ID. With no fields, the text ends
            // with that line's newline.
            return model.ShortDescription + " " + model.ID + "\n" + string.Join("\n", lines);
        }
    }
}
