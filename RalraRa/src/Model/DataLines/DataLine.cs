/*
 * Draws one data line as a grouped set of Visio shapes along a horizontal level below the page's
 * process shapes. Draw calls the virtual InitData, then walks Path from its first entry's shape:
 * it draws a connection segment up to each process, then a sink under that process, and it ends
 * with a summary stretch. It groups everything under the name DataLineID so Undraw can find and
 * delete it. The drawn shapes are kept by process or connection index, so ReLabel and the property
 * handlers can rewrite labels without redrawing. Handlers recorded in _registeredHandlers are
 * detached at the start of every Draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Visio;
using WelnoVex.Models;

namespace RalraRa.Model.DataLines
{
    /// <summary>
    /// Describes the attributes of the line that is will be drawn next to the process
    /// </summary>
    public class DataLine
    {
        /// <summary>
        /// Each value is written as integer text into a shape's LinePattern cell, so the numbers
        /// must stay valid Visio line pattern values.
        /// </summary>
        public enum LineStyle
        {
            Dashed = 9,
            Solid = 1,
            NoLine = 0,
            /// <summary>
            /// An alias, not a separate pattern: it equals Dashed and so also writes 9.
            /// </summary>
            TransportLineStyle = Dashed
        }
        /// <summary>
        /// Chooses which label LabelProcessSink puts on a sink shape; ReLabel passes Normal, Stair,
        /// Cycle or InvisibleTop according to the dictionary a shape was stored in.
        /// </summary>
        public enum Sinktype
        {
            Normal = 0,
            Stair,
            Cycle,
            InvisibleTop,
            // The plain dip under a process, as the plug-ins' lines name it.
            Input = Normal,
            End = Normal,
            Outbound = Normal,
            Process = Normal,
            Carbon = Normal,
            Right = Normal,
            Normed = Normal,
            /// <summary>
            /// Equal to InvisibleTop, so a label handler cannot tell the two apart.
            /// </summary>
            InvisbleCycle = InvisibleTop
        }

        /// <summary>
        /// Labels of the plug-ins' lines: one per process, one per connection, and the namespace
        /// their fields are read from.
        /// </summary>
        protected Dictionary<ProcessModel, string> processData = new Dictionary<ProcessModel, string>();
        protected List<string> connectionData = new List<string>();
        protected string nameSpace = "";

        /// <summary>
        /// Extra vertical room below and above this line; DataLineManager adds them around the
        /// position where it stacks this line.
        /// </summary>
        public double yTopOffset = 0.0;
        public double yBottomOffset = 0.0;
        public LineStyle lineStyle = LineStyle.Solid;
        /// <summary>
        /// Depth of a sink below the line level, 0.2 in the inch units read through Left("inch");
        /// stair sinks go down twice this, and cycle top lines rise by it.
        /// </summary>
        protected double _yOffset = 200.0 / 1000.0;
        protected Microsoft.Office.Interop.Visio.Page _visioPage;

        /// <summary>
        /// Start position of the last Draw, kept so a connection property change can redraw at the
        /// same place.
        /// </summary>
        protected double _xPos, _yPos;
        /// <summary>
        /// One entry per property, so UnregisterObservers can detach what was recorded here.
        /// </summary>
        protected Dictionary<PropertyModel, System.ComponentModel.PropertyChangedEventHandler> _registeredHandlers = new Dictionary<PropertyModel, System.ComponentModel.PropertyChangedEventHandler>();
        /// <summary>
        /// Shapes of the last Draw by role: flat sink bottoms, lower stair steps, cycle arrows,
        /// invisible label lines and connection segments by drawing index. Draw replaces these
        /// dictionaries, so they describe only the current drawing.
        /// </summary>
        private Dictionary<ProcessModel, Shape> processShapes { get; set; } = new Dictionary<ProcessModel, Shape>();
        private Dictionary<ProcessModel, Shape> stairShapes { get; set; } = new Dictionary<ProcessModel, Shape>();
        private Dictionary<ProcessModel, Shape> cycleShapes { get; set; } = new Dictionary<ProcessModel, Shape>();
        private Dictionary<ProcessModel, Shape> invisibleStraightShape { get; set; } = new Dictionary<ProcessModel, Shape>();
        private Dictionary<int, Shape> connectionShapes { get; set; } = new Dictionary<int, Shape>();
        /// <summary>
        /// Final horizontal stretch carrying the summary label; null before the first Draw and
        /// after Undraw.
        /// </summary>
        private Shape summaryShape { get; set; }

        public DataLine(Microsoft.Office.Interop.Visio.Page visioPage, string dataLineID, string dataLineName)
        {
            _visioPage = visioPage;
            DataLineID = dataLineID;
            DataLineName = dataLineName;
        }

        public string DataLineID { get; private set; }

        public string DataLineName { get; private set; }

        public bool normedDataLine { get; set; }

        public bool stairDataLine { get; set; }

        public bool cycleDataLine { get; set; }

        public bool cycleTopLine { get; set; }

        public bool dashedConnection { get; set; }

        public bool hasInvisibleStraightShape { get; set; }

        public List<ModelBase> Path { get; set; }

        protected virtual void SetPath()
        {
        }


        public void SetPage(Microsoft.Office.Interop.Visio.Page visioPage)
        {
            _visioPage = visioPage;
        }

        protected virtual void InitData()
        {
        }

        public virtual object GetSummaryData()
        {
            return null;
        }

        /// <summary>
        /// Deletes the group named DataLineID on the current page. Any exception, for instance from
        /// a lookup when no shape has that name, is swallowed, so this may be called whether or not
        /// the line is drawn. Only summaryShape is cleared here, not the shape dictionaries.
        /// </summary>
        public virtual void Undraw()
        {
            try
            {
                Shape toDelete = null;
                summaryShape = null;
                toDelete = _visioPage.Shapes.get_ItemU(DataLineID);
                if (toDelete != null)
                {
                    toDelete.Delete();
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Handlers are detached before InitData, so only the ones registered again afterwards stay
        /// attached. With Path null the method returns before Undraw, and the previous drawing
        /// stays on the page.
        /// </summary>
        public void Draw(double startX, double startY)
        {
            UnregisterObservers();
            InitData();
            if (Path == null) return;
            Shape toGroup = null;
            // Fresh dictionaries are needed because the sink and connection drawers use Add, which
            // would throw on keys left from a previous drawing.
            processShapes = new Dictionary<ProcessModel, Shape>();
            cycleShapes = new Dictionary<ProcessModel, Shape>();
            stairShapes = new Dictionary<ProcessModel, Shape>();
            invisibleStraightShape = new Dictionary<ProcessModel, Shape>();
            connectionShapes = new Dictionary<int, Shape>();
            summaryShape = null;
            // The old group must go first because the new group takes the same name.
            this.Undraw();
            this._yPos = startY;
            this._xPos = startX;
            // We will group all drawings
             var _curSelection = _visioPage.CreateSelection(VisSelectionTypes.visSelTypeEmpty);

            // The first Path entry must be a SupplierModel; its left edge is where the first
            // connection starts.
            SupplierModel supplier = (Path.First() as SupplierModel);
            PageController pageController = Globals.VascoAddIn.ActivePageController;

            var lastEnd = pageController.GetVascoShape(supplier.ID).Left("inch");
            int counter = 0;
            Shape summaryLine = null;


            // Entries that are not processes are skipped. Example: supplier left edge 1 and
            // processes spanning 3–4 and 5–6 give connections 1→3 and 4→5 and sinks under 3–4 and
            // 5–6.
            foreach (var model in Path)
            {
                if (model is ProcessModel)
                {
                    var sinkShape = pageController.GetVascoShape((model as ProcessModel).ID);
                    var end = sinkShape.Left("inch");


                    if (dashedConnection)
                        DrawConnection(lastEnd, end, counter, _curSelection, LineStyle.Dashed);
                    else
                        DrawConnection(lastEnd, end, counter, _curSelection, LineStyle.Solid);
                    // Keys connectionShapes and is passed to LabelConnection, counting connections
                    // from 0 in Path order.
                    counter++;

                    var rightEnd = DrawProcessSink(model as ProcessModel, _curSelection, lineStyle);
                    lastEnd = rightEnd;

                }
            }
            // Compares the left edge of the last Path entry with the right edge of the entry third
            // from the end, so Path needs at least three entries. If the last entry lies further
            // right, the line is extended to it at the same level.
            var lastOne = pageController.GetVascoShape(Path.Last().ID).Left("inch");
            var lastProcess = pageController.GetVascoShape(Path[Path.Count - 3].ID).Right("inch");
            if (lastOne > lastProcess)
            {
                summaryLine = _visioPage.DrawLine(lastEnd, _yPos, lastOne, _yPos);
                _curSelection.Select(summaryLine, (short)VisSelectArgs.visSelect);
            }

            // Last Process
                var lastX = Math.Max(lastOne,lastProcess);
                // A bar 0.2 tall stands 0.1 to the right of lastX; a normed line gets a second bar
                // at 0.08, so the two read as a double mark.
                var summaryTopLine = _visioPage.DrawLine(lastX + 0.1, _yPos - 0.1, lastX + 0.1, _yPos + 0.1);
                _curSelection.Select(summaryTopLine, (short)VisSelectArgs.visSelect);
                if (normedDataLine)
                {
                    var drivingLine = _visioPage.DrawLine(lastX + 0.08, _yPos - 0.1, lastX + 0.08, _yPos + 0.1);
                    _curSelection.Select(drivingLine, (short)VisSelectArgs.visSelect);
                }

                // The summary stretch runs 2 to the right of lastX and overwrites summaryLine, so
                // only this stretch is labelled and stored as summaryShape.
                summaryLine = _visioPage.DrawLine(lastX, _yPos, lastX + 2, _yPos);
                _curSelection.Select(summaryLine, (short)VisSelectArgs.visSelect);

            LabelSummary(summaryLine);
            summaryShape = summaryLine;

            // Grouping under DataLineID lets Undraw delete the whole line in one step.
            toGroup = _curSelection.Group();
            toGroup.Name = DataLineID;
            
            // Clear selection so that moving around does not get triggered
            _curSelection = _visioPage.CreateSelection(VisSelectionTypes.visSelTypeEmpty);
            using (new OperationScope(OperationScope.ScopeType.None))
                Globals.Application.ActiveWindow.Select(toGroup, (short)VisSelectArgs.visDeselect);
        }

        /// <summary>
        /// Rewrites labels on the shapes kept from the last Draw without redrawing. Stair, cycle
        /// and invisible shapes are relabelled only while their flags are set, and LabelSummary
        /// receives null if nothing has been drawn.
        /// </summary>
        public void ReLabel()
        {
            foreach (int index in this.connectionShapes.Keys)
            {
                var shape = connectionShapes[index];
                LabelConnection(shape, index);
            }
            foreach (var process in processShapes.Keys)
            {
                var shape = processShapes[process];
                LabelProcessSink(shape, process, Sinktype.Normal);
            }

            if (stairDataLine)
            {
                foreach (var process in stairShapes.Keys)
                {
                    var shape = stairShapes[process];
                    LabelProcessSink(shape, process, Sinktype.Stair);
                }
            }
            if (cycleDataLine)
            {
                foreach (var process in cycleShapes.Keys)
                {
                    var shape = cycleShapes[process];
                    LabelProcessSink(shape, process, Sinktype.Cycle);
                }
            }
            if (hasInvisibleStraightShape)
            {
                foreach (var process in invisibleStraightShape.Keys)
                {
                    var shape = invisibleStraightShape[process];
                    LabelProcessSink(shape, process, Sinktype.InvisibleTop);
                }
            }


            LabelSummary(summaryShape);
        }

        protected virtual void LabelSummary(Shape shape)
        {
        }

        /// <summary>
        /// Draws the sink under one process at the current level and returns the process's right
        /// edge, which Draw uses as the next connection start. A process that occurs twice in Path
        /// within one Draw makes the dictionary Add throw.
        /// </summary>
        public virtual double DrawProcessSink(ProcessModel process, Selection _curSelection, LineStyle lineStyle = LineStyle.Solid)
        {
            double[] polylinePoints = new double[8];
            Shape toAdd = null;

            // Plain case: one four-point polyline going down at the left edge, across, and up at
            // the right edge. Example: left 3, right 4 and level 2.4 give (3,2.4), (3,2.2),
            // (4,2.2), (4,2.4).
            if (!stairDataLine && !cycleDataLine && !cycleTopLine)
            {
                polylinePoints = new double[8];
                toAdd = null;
                // Integer value of the enum as text, e.g. "1" for Solid.
                var pattern = ((int)lineStyle).ToString();
                var processShape = Globals.VascoAddIn.ActivePageController.GetVascoShape(process.ID);
                var shapeLeft = (processShape.Left("inch"));
                var shapeRight = (processShape.Right("inch"));

                polylinePoints[0] = shapeLeft;
                polylinePoints[1] = _yPos;
                polylinePoints[2] = shapeLeft;
                polylinePoints[3] = _yPos - _yOffset;
                polylinePoints[4] = shapeRight;
                polylinePoints[5] = _yPos - _yOffset;
                polylinePoints[6] = shapeRight;
                polylinePoints[7] = _yPos;
                Array array = polylinePoints;
                toAdd = _visioPage.DrawPolyline(ref array, 8);
                // Gives the text block of this labelled polyline a 20 pt top margin.
                toAdd.CellsU["TopMargin"].FormulaU = "20pt";
                toAdd.CellsU["LinePattern"].FormulaU = pattern;
                    LabelProcessSink(toAdd, process, Sinktype.Normal);
                processShapes.Add(process, toAdd);
                _curSelection.Select(toAdd, (short)VisSelectArgs.visSelect);
                return shapeRight;
            }
            else
            {
                // Other cases build the sink from separate lines, so different parts can be stored
                // and labelled apart. smallMarginShapeCenter is half the process width; subtracted
                // from the right edge, it gives the midpoint.
                Shape elem = null;
                var linePattern = ((int)lineStyle).ToString();
                var shapeLeft = (Globals.VascoAddIn.ActivePageController.GetVascoShape(process.ID).Shape.Left("inch"));
                var shapeRight = (Globals.VascoAddIn.ActivePageController.GetVascoShape(process.ID).Shape.Right("inch"));
                var smallMarginShapeCenter = (shapeRight - shapeLeft) / 2;
                elem = _visioPage.DrawLine(shapeLeft, _yPos, shapeLeft, _yPos - _yOffset);
                elem.CellsU["LinePattern"].FormulaU = linePattern;
                _curSelection.Select(elem, (short)VisSelectArgs.visSelect);
                if (stairDataLine)
                {
                    // Stair: across to the midpoint at one depth, down to twice the depth, across
                    // to the right edge, then back up. With left 3, right 4 and level 2.4, the
                    // steps lie at 2.2 (3–3.5) and 2.0 (3.5–4). The upper step is stored as the
                    // normal sink, and the lower step as the stair shape.
                    elem = _visioPage.DrawLine(shapeLeft, _yPos - _yOffset, shapeRight - smallMarginShapeCenter, _yPos - _yOffset);
                    elem.CellsU["LinePattern"].FormulaU = linePattern;
                    _curSelection.Select(elem, (short)VisSelectArgs.visSelect);
                    LabelProcessSink(elem, process, Sinktype.Normal);
                    processShapes.Add(process, elem);

                    elem = _visioPage.DrawLine(shapeRight - smallMarginShapeCenter, _yPos - _yOffset, shapeRight - smallMarginShapeCenter, _yPos - 2 * _yOffset);
                    elem.CellsU["LinePattern"].FormulaU = linePattern;
                    _curSelection.Select(elem, (short)VisSelectArgs.visSelect);
                    elem = _visioPage.DrawLine(shapeRight - smallMarginShapeCenter, _yPos - 2 * _yOffset, shapeRight, _yPos - 2 * _yOffset);
                    elem.CellsU["LinePattern"].FormulaU = linePattern;
                    _curSelection.Select(elem, (short)VisSelectArgs.visSelect);
                    LabelProcessSink(elem, process, Sinktype.Stair);
                    stairShapes.Add(process, elem);

                    elem = _visioPage.DrawLine(shapeRight, _yPos - 2 * _yOffset, shapeRight, _yPos);
                    elem.CellsU["LinePattern"].FormulaU = linePattern;
                    _curSelection.Select(elem, (short)VisSelectArgs.visSelect);
                }
                else
                {
                    // Without stairs: one flat bottom at a single depth and a rising right side,
                    // as in the plain case.
                    elem = _visioPage.DrawLine(shapeLeft, _yPos - _yOffset, shapeRight, _yPos - _yOffset);
                    elem.CellsU["LinePattern"].FormulaU = linePattern;
                    _curSelection.Select(elem, (short)VisSelectArgs.visSelect);
                    LabelProcessSink(elem, process, Sinktype.Normal);
                    processShapes.Add(process, elem);

                    elem = _visioPage.DrawLine(shapeRight, _yPos - _yOffset, shapeRight, _yPos);
                    elem.CellsU["LinePattern"].FormulaU = linePattern;
                    _curSelection.Select(elem, (short)VisSelectArgs.visSelect);
                }

                // cycleDataLine takes precedence over cycleTopLine when both are set. The arrow
                // runs from the midpoint to the right edge at the line level, with begin arrow
                // style 4 at the midpoint, and is always pattern 9 whatever lineStyle says.
                if (cycleDataLine)
                {
                    elem = _visioPage.DrawLine(shapeRight - smallMarginShapeCenter, _yPos, shapeRight, _yPos);
                    elem.CellsU["BeginArrow"].FormulaU = "4";
                    elem.CellsU["LinePattern"].FormulaU = "9";
                    _curSelection.Select(elem, (short)VisSelectArgs.visSelect);
                    cycleShapes.Add(process, elem);
                    LabelProcessSink(elem, process, Sinktype.Cycle);
                }
                else if (cycleTopLine)
                {
                    // Top variant: a riser with pattern 9 at the right edge up to one offset above
                    // the level, then the same half-width arrow at that height.
                    elem = _visioPage.DrawLine(shapeRight, _yPos, shapeRight, _yPos + _yOffset);
                    elem.CellsU["LinePattern"].FormulaU = "9";
                    _curSelection.Select(elem, (short)VisSelectArgs.visSelect);
                    
                    elem = _visioPage.DrawLine(shapeRight - smallMarginShapeCenter, _yPos + _yOffset, shapeRight, _yPos + _yOffset);
                    elem.CellsU["BeginArrow"].FormulaU = "4";
                    elem.CellsU["LinePattern"].FormulaU = "9";
                    _curSelection.Select(elem, (short)VisSelectArgs.visSelect);
                    cycleShapes.Add(process, elem);
                    LabelProcessSink(elem, process, Sinktype.Cycle);
                }

                if (hasInvisibleStraightShape)
                {
                    // Pattern 0 spans the process at the level itself; it draws no visible line
                    // but carries an InvisibleTop label.
                    elem = _visioPage.DrawLine(shapeLeft, _yPos, shapeRight, _yPos);
                    elem.CellsU["LinePattern"].FormulaU = "0";
                    _curSelection.Select(elem, (short)VisSelectArgs.visSelect);
                    invisibleStraightShape.Add(process, elem);
                    LabelProcessSink(elem, process, Sinktype.InvisibleTop);
                }
                return shapeRight;
            }
        }

        public virtual void LabelProcessSink(Shape line, ProcessModel process,
            Sinktype sinkType = Sinktype.Normal)
        {
        }

        /// <summary>
        /// Draws connection number index at the current level and stores it for ReLabel; a repeated
        /// index within one Draw makes Add throw.
        /// </summary>
        public virtual void DrawConnection(double x1, double x2, int index, Selection _curSelection, LineStyle lineStyle = LineStyle.Solid)
        {
            var pattern = ((int)lineStyle).ToString();
            var elem = _visioPage.DrawLine(x1, _yPos, x2, _yPos);
            elem.CellsU["LinePattern"].FormulaU = pattern;
            LabelConnection(elem, index);
            connectionShapes.Add(index, elem);
            _curSelection.Select(elem, (short)VisSelectArgs.visSelect);
        }

        /// <summary>
        /// Attaches a handler that relabels a process sink when the property's Value changes. It is
        /// recorded once per property so UnregisterObservers can detach it; a property already
        /// present keeps its first recorded handler.
        /// </summary>
        public void AddProcessChangedCallback(PropertyModel property, ModelBase model)
        {
            System.ComponentModel.PropertyChangedEventHandler eventHandler = (sender, e) => DataLine_ProcessPropertyChanged(sender, e, model);

            property.PropertyChanged -= eventHandler;
            property.PropertyChanged += eventHandler;

            if (!_registeredHandlers.ContainsKey(property))
                _registeredHandlers.Add(property, eventHandler);
        }

        /// <summary>
        /// Same scheme for connection properties, but any change to them redraws the whole line.
        /// </summary>
        public void AddConnectionChangedCallback(PropertyModel property, ModelBase model)
        {
            System.ComponentModel.PropertyChangedEventHandler eventHandler = (sender, e) => DataLine_ConnectionPropertyChanged(sender, e, model);

            property.PropertyChanged -= eventHandler;
            property.PropertyChanged += eventHandler;

            if (!_registeredHandlers.ContainsKey(property))
                _registeredHandlers.Add(property, eventHandler);
        }

        private void DataLine_ProcessPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e, ModelBase model)
        {
            // Only Value changes matter. The method reloads data through InitData and relabels
            // just the flat sink of this process and the summary. processShapes must hold the
            // process, or the indexer throws.
            if (e.PropertyName == "Value")
            {
                InitData();
                LabelProcessSink(processShapes[model as ProcessModel], model as ProcessModel);
                if (summaryShape != null)
                    LabelSummary(summaryShape);
            }
        }

        private void DataLine_ConnectionPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e, ModelBase model)
        {
            // Redraws at the stored start position; Draw detaches every recorded handler,
            // including the one now running.
            Undraw();
            Draw(_xPos, _yPos);
        }

        public void UnregisterObservers()
        {
            foreach (KeyValuePair<PropertyModel, System.ComponentModel.PropertyChangedEventHandler> entry in _registeredHandlers)
            {
                entry.Key.PropertyChanged -= entry.Value;
            }
            _registeredHandlers.Clear();
        }

        public virtual void LabelConnection(Shape line, int index)
        {
        }

        /// <summary>
        /// Puts text on a shape with background formula 0 and colours every character with
        /// colorIndex, 0 by default. It sizes the text block to the text width, but never below
        /// eight character sizes.
        /// </summary>
        public static void AddLineText(Shape shape, string text, short colorIndex = 0)
        {
            shape.get_CellsSRC((short)VisSectionIndices.visSectionObject, (short)VisRowIndices.visRowText, (short)VisCellIndices.visTxtBlkBkgnd).FormulaU = "0";
            shape.Text = text;
            var characters = shape.Characters;
            characters.Begin = 0;
            characters.End = text.Count();
            characters.CharProps[(short)VisCellIndices.visCharacterColor] = colorIndex;
            shape.get_Cells("TxtWidth").FormulaU = "MAX(TEXTWIDTH(TheText),8*Char.Size)";
        }

    }
}
