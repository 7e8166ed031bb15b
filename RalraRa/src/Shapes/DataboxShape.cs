/*
 * Draws a model's databox in Visio as a stack of text rectangles, one per DataboxViewModel line,
 * and groups them into a single shape named "Databox". CreateShape builds the rectangles and
 * formats each one through SetDataboxEntryText. It also subscribes a PropertyChanged handler per
 * line, which reruns that formatting on the same rectangle when the property changes. The handlers
 * live in a dictionary keyed by property. Each CreateShape call empties it before subscribing
 * anew, and UpdateHighLighting walks it to refresh every row without a real change event.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Visio;
using RalraRa;
using RalraRa.ViewModels;
using WelnoVex.Models;
using WelnoVex.Data;
using System.ComponentModel;

namespace RalraRa.Shapes
{
    public class DataboxShape
    {
        /// <summary>
        /// Set by CreateShape to the view model it is drawing.
        /// </summary>
        private DataboxViewModel _viewModel = null;
        /// <summary>
        /// Handlers subscribed by the latest CreateShape call, keyed by the property they listen
        /// to; used to unsubscribe them later and by UpdateHighLighting.
        /// </summary>
        private Dictionary<PropertyModel, PropertyChangedEventHandler> _registeredHandlers = new Dictionary<PropertyModel, PropertyChangedEventHandler>();
        public DataboxShape()
        {
            this.FontSize = 6.0;
        }

        /// <summary>
        /// Returns the grouped databox, or null when there is no active page or the view model has
        /// no lines. pinX is the box's horizontal center and pinY its top edge, and rows are
        /// stacked downward. Example: pinX 2.0 and pinY 5.0 with two lines give rectangles spanning
        /// x 1.41 to 2.59, the first from y 5.0 to 4.84 and the second from 4.84 to 4.68.
        /// </summary>
        public Microsoft.Office.Interop.Visio.Shape CreateShape(double pinX, double pinY, DataboxViewModel viewModel)
        {
            _viewModel = viewModel;

            Microsoft.Office.Interop.Visio.Application app = Globals.Application;
            Microsoft.Office.Interop.Visio.Page currentPage = app.ActivePage;
            // Returning here happens before the unsubscribe loop, so the previous call's handlers
            // stay subscribed.
            if (currentPage == null) return null;

            double lineHeight = 0.16; // Height of each entry in inch
            pinX -= this.Width / 2;
            List<Microsoft.Office.Interop.Visio.Shape> tmpShapes = new List<Microsoft.Office.Interop.Visio.Shape>();
         
            // Unregsiter all existing handlers first...
            foreach (var handlerPair in _registeredHandlers)
            {
                handlerPair.Key.PropertyChanged -= handlerPair.Value;
            }
            _registeredHandlers.Clear();


            foreach (DataboxViewModel.DataboxLine line in _viewModel.DataboxLines)
            {

                Microsoft.Office.Interop.Visio.Shape rect = currentPage.DrawRectangle(pinX, pinY, pinX + this.Width, pinY - lineHeight);

                // Set initial text of entry
                SetDataboxEntryText(line, rect, line.Property);

                // Moving pinY down by one row height after each rectangle places the next one
                // directly below it.
                pinY -= lineHeight;

                Characters characters = rect.Characters;
                characters.Begin = 0;
                characters.End = rect.Text.Length;

                // SetDataboxEntryText lays a labelled row out as 8 + 1 + 8 + 1 + 3 = 21
                // characters, so text that fits those columns keeps FontSize and anything longer
                // drops to size 4. The size is chosen only here, not when a handler later rewrites
                // the text.
                if (rect.Text.Length <= 21)
                {
                    // The cast to short drops any fraction, so a FontSize of 6.5 is applied as 6.
                    characters.CharProps[(short)VisCellIndices.visCharacterSize] = (short)this.FontSize;
                }
                else
                {
                    characters.CharProps[(short)VisCellIndices.visCharacterSize] = 4;

                }

                short charactersFontIndex = Globals.Application.ActiveDocument.Fonts["Lucida Console"].Index;
                characters.CharProps[(short)VisCellIndices.visCharacterFont] = charactersFontIndex;

                // The lambda captures this line and this rect, so a change rewrites only its own
                // row; the sender is cast to PropertyModel.
                PropertyChangedEventHandler registeredHandler = new PropertyChangedEventHandler((object o, PropertyChangedEventArgs e) =>
                {
                    SetDataboxEntryText(line, rect, o as PropertyModel);
                });

                line.Property.PropertyChanged += registeredHandler;
                // Dictionary.Add throws on a duplicate key, so two lines bound to the same
                // property object make this call fail.
                _registeredHandlers.Add(line.Property, registeredHandler);
                tmpShapes.Add(rect);
            }

            Microsoft.Office.Interop.Visio.Shape databox = null;
            if (tmpShapes.Count > 0)
            {
                Microsoft.Office.Interop.Visio.Selection newSelection = currentPage.CreateSelection(VisSelectionTypes.visSelTypeEmpty, VisSelectMode.visSelModeSkipSuper);

                tmpShapes.ForEach((Microsoft.Office.Interop.Visio.Shape item) => {
                    newSelection.Select(item, (short)VisSelectArgs.visSelect);
                });

                // The name "Databox" is what ZenmerexShape looks up to find the box and replace
                // it.
                databox = newSelection.Group();
                databox.NameU = "Databox";

                // set Pins so that the Alignment/Movement depends on the parent shape!
                databox.Cells["Width"].FormulaU = "GUARD(" + databox.Cells["Width"].FormulaU + ")";
                // GUARD keeps Visio actions such as resizing from overwriting the width and height
                // formulas.
                databox.Cells["Height"].FormulaU = "GUARD(" + databox.Cells["Height"].FormulaU + ")";
                // A LocPinY equal to Height puts the local pin on the top edge, so the group's
                // PinY places its top, as pinY did for the first row.
                databox.Cells["LocPinY"].FormulaU = "=GUARD(Height*1)";
                databox.Cells["Angle"].Formula = "=GUARD(0DEG)";

                RalraRa.Utilities.Shadow(databox);
            }

            return databox;
        }

        /// <summary>
        /// Writes one row's text, alignment and fill from line and propertyModel. The value is
        /// SelectedItemDisplayName for a MySelectedList property; otherwise it is the public Value
        /// property, read by reflection. It is then passed through line.ValueFormat as a composite
        /// format string. A label of "" gives a centered value alone.
        /// </summary>
        private static void SetDataboxEntryText(DataboxViewModel.DataboxLine line, Microsoft.Office.Interop.Visio.Shape rect, PropertyModel propertyModel)
        {
            // If there is no label we only show the value... 
            if (line.Label != "")
            {
                object value = null;
                if (propertyModel is PropertyModel<MySelectedList>)
                {
                    value = (propertyModel as PropertyModel<MySelectedList>).Value.SelectedItemDisplayName;
                }
                else
                {
                    value = propertyModel.GetType().GetProperty("Value").GetValue(propertyModel);
                }

                string valStr = string.Format(line.ValueFormat, value);
                if (line.Unit == "%")
                {
                    // Removes every percent sign the format produced, so "25 %" becomes "25".
                    valStr = valStr.Replace("%", "").Trim();
                }
                else if (propertyModel.GetType() == typeof(PropertyModel<ZenmerexTimeSpan>))
                {
                    // For a time span property the formatted text is discarded and the value's own
                    // ToString with the unit and format is used instead.
                    valStr = (propertyModel as PropertyModel<ZenmerexTimeSpan>).Value.ToString(line.Unit, line.ValueFormat);
                }

                // Label left-aligned in 8 columns, value right-aligned in 8, and formatted unit
                // left-aligned in 3; a longer part widens its column. Example: label "Lead" and
                // value "12.5" give "Lead    " + " " + "    12.5" + " " + unit. TrimEnd drops
                // padding left over by a short or empty unit.
                rect.Text = string.Format("{0,-8} {1,8} {2,-3}", line.Label, valStr, WelnoVex.Data.BaseUnit.Format(line.Unit)).TrimEnd();
                // 0 left-aligns the row so the padded columns line up from the left edge.
                rect.CellsSRC[(short)VisSectionIndices.visSectionParagraph,
                    (short)VisRowIndices.visRowParagraph,
                    (short)VisCellIndices.visHorzAlign].FormulaU = "0";
            }
            else
            {
                object value = null;
                if (propertyModel is PropertyModel<MySelectedList>)
                {
                    value = (propertyModel as PropertyModel<MySelectedList>).Value.SelectedItemDisplayName;
                }
                else
                {
                    value = propertyModel.GetType().GetProperty("Value").GetValue(propertyModel);
                }
                string valStr = string.Format(line.ValueFormat, value);
                rect.Text = valStr;
                rect.CellsSRC[(short)VisSectionIndices.visSectionParagraph,
                    (short)VisRowIndices.visRowParagraph,
                    (short)VisCellIndices.visHorzAlign].FormulaU = "1"; // Centered
            }

            // Pattern "1" fills the row with line.BackgroundColor. Any other pattern is applied
            // over a white foreground and gray background.
            if (line.BackgroundPattern == "1")
            {

                rect.CellsSRC[(short)VisSectionIndices.visSectionObject,
                        (short)VisRowIndices.visRowFill,
                        (short)VisCellIndices.visFillForegnd].FormulaU = line.BackgroundColor;

                rect.CellsSRC[(short)VisSectionIndices.visSectionObject,
                    (short)VisRowIndices.visRowFill,
                    (short)VisCellIndices.visFillPattern].FormulaU = line.BackgroundPattern;
            }
            else
            {
                rect.CellsSRC[(short)VisSectionIndices.visSectionObject,
                    (short)VisRowIndices.visRowFill,
                    (short)VisCellIndices.visFillForegnd].FormulaU = "RGB(255,255,255)"; // White
                rect.CellsSRC[(short)VisSectionIndices.visSectionObject,
                        (short)VisRowIndices.visRowFill,
                        (short)VisCellIndices.visFillBkgnd].FormulaU = "RGB(128,128,128)";// Gray

                rect.CellsSRC[(short)VisSectionIndices.visSectionObject,
                    (short)VisRowIndices.visRowFill,
                    (short)VisCellIndices.visFillPattern].FormulaU = line.BackgroundPattern;
            }

        }

        /// <summary>
        /// Calls each stored handler with its property as sender and "Value" as the name, so every
        /// row is rewritten from its line's current settings without a property change. Only rows
        /// from the most recent CreateShape call are reached.
        /// </summary>
        public void UpdateHighLighting()
        {
            foreach (var handlerPair in _registeredHandlers)
            {
                handlerPair.Value(handlerPair.Key, new PropertyChangedEventArgs("Value"));
            }

        }

        /// <summary>
        /// Point size for rows whose text fits the 21-character layout; the constructor sets it to
        /// 6.0.
        /// </summary>
        public double FontSize { get; set; }


        /// <summary>
        /// Fixed box width in inches, used for every row and to center the box on pinX.
        /// </summary>
        public double Width
        {
            get
            {
                return 1.18;
            }
        }
    }



}
