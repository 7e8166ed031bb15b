/*
 * Wraps a Visio group and ties it to a ModelBase. The group holds a member named "Stencil", an
 * optional "Databox" group and, for one-D symbols, a hidden "DummyRect". Create builds everything:
 * it drops or adopts the stencil, makes the model and a first databox, constructs the wrapper
 * through its four-argument constructor, adds connection points or the one-D flow setup, then
 * serializes the model into the shape and raises OnZenmerexShapeCreated. Assigning Model calls
 * BindToModel, which subscribes to each property's ShowInDatabox change and rebuilds the box
 * through UpdateDatabox; that reads the group, so the Visio shape must exist before Model is set.
 * ExchangeStencil swaps the stencil in place, keeping its position, connections and box.
 */
using Microsoft.Office.Interop.Visio;
using RalraRa.Model.Serialization;
using RalraRa.ViewModels;
using WelnoVex.Models;
using System;
using System.Linq;
using WelnoVex;
using System.Collections.Generic;
using System.ComponentModel;
using RalraRa;
using RalraRa.Plugins;

namespace RalraRa.Shapes
{
    public class ZenmerexShape
    {
        
        /// <summary>
        /// Raised once per shape at the end of Create, after the model has been serialized and
        /// assigned.
        /// </summary>
        public static event OnZenmerexShapeCreated OnZenmerexShapeCreated;
        /// <summary>
        /// Packs model and shape into ShapeCreatedArgs and raises the event only when it has
        /// subscribers.
        /// </summary>
        protected static void plugin_TriggerOnZenmerexShapeCreated(ModelBase model, ZenmerexShape shape)
        {

            ShapeCreatedArgs args = new ShapeCreatedArgs() { model = model, shape = shape };
            if (OnZenmerexShapeCreated != null)
            {
                OnZenmerexShapeCreated(args);
            }

        }

      
        /// <summary>
        /// Handlers added by BindToModel, keyed by property, so the next BindToModel can
        /// unsubscribe them first.
        /// </summary>
        private Dictionary<PropertyModel, PropertyChangedEventHandler> registeredPropertyChangedEvents = new Dictionary<PropertyModel, PropertyChangedEventHandler>();
        /// <summary>
        /// The cached edges are valid only for the unit they were read in. OnZenmerexShapeMoved
        /// clears them.
        /// </summary>
        private double? _left = null;
        /// <summary>
        /// Unit the cached _left was read in; only the last unit is remembered.
        /// </summary>
        private string _leftLastUnit;
        private double? _right = null;
        private string _rightLastUnit;
        private ModelBase _model;
        /// <summary>
        /// The group holding the stencil and databox; Shape, Stencil and DataboxVisioShape all read
        /// through it.
        /// </summary>
        private Microsoft.Office.Interop.Visio.Shape _vsmShape;
        /// <summary>
        /// Reused across UpdateDatabox calls, so each rebuild unsubscribes the previous box's row
        /// handlers; null until the first rebuild.
        /// </summary>
        private DataboxShape _databoxShape = null;

        /// <summary>
        /// Subscribes so property bindings and the box are rebuilt when the active namespaces
        /// change. The four-argument constructor does not chain to this one and makes no such
        /// subscription.
        /// </summary>
        public ZenmerexShape()
        {
            Globals.ActiveNamespacesChanged += (object s, EventArgs e) =>
            {
                BindToModel();
            };    
        }

        /// <summary>
        /// Needs Model and the group to be set. Every property value must be a PropertyModel, since
        /// a null from the cast fails at the subscription, and a property object listed under two
        /// namespaces makes Add throw. Only a ShowInDatabox change triggers a rebuild, while the
        /// final call rebuilds the box once on every bind.
        /// </summary>
        protected virtual void BindToModel()
        {

            foreach (var registration in registeredPropertyChangedEvents)
            {     // de-register ...
                registration.Key.PropertyChanged -= registration.Value;
            }
            
            registeredPropertyChangedEvents.Clear();

            foreach (var nameSpace in Model.GetPropertiesNamespaces())
            {
                foreach (var property in Model.GetPropertiesByNamespace(nameSpace))
                {
                    PropertyModel propertyModel = property.Value as PropertyModel;
                    PropertyChangedEventHandler propChangedEvent = new PropertyChangedEventHandler((object o, PropertyChangedEventArgs e) =>
                    {

                        if (e.PropertyName == "ShowInDatabox")
                        {
                            this.UpdateDatabox();
                        }

                    });

                    propertyModel.PropertyChanged += propChangedEvent;
                    registeredPropertyChangedEvents.Add(propertyModel, propChangedEvent);
                }
            }



            this.UpdateDatabox();
        }

        /// <summary>
        /// Only replaces the group reference; cached edges, model and handlers stay as they are.
        /// </summary>
        public void BindToVisioShape(Microsoft.Office.Interop.Visio.Shape shape)
        {
            _vsmShape = shape;
        }

        /// <summary>
        /// Reads the group's left edge and caches it until OnZenmerexShapeMoved or a call with a
        /// different unit. Example: Left("inch"), then Left("mm"), then Left("inch") reads the
        /// shape three times, since each unit switch overwrites the single cache entry.
        /// </summary>
        public double Left(string units = "inch")
        {
            if (_left == null || _leftLastUnit != units)
            {
                _leftLastUnit = units;
                _left = Shape.Left(units);
            }

            return (double)_left;
        }

        public double Right(string units = "inch")
        {
            if (_right == null || _rightLastUnit != units)
            {
                _rightLastUnit = units;
                _right = Shape.Right(units);
            }

            return (double)_right;
        }

        /// <summary>
        /// Has to be called when the group moves; otherwise Left and Right keep returning the old
        /// edges.
        /// </summary>
        public void OnZenmerexShapeMoved()
        {
            _right = null;
            _left = null;
        }

        /// <summary>
        /// Replaces the stencil with the one named stencilName. The new stencil joins this group
        /// and takes the old one's pin formulas before the rename, so it sits where the old one sat
        /// relative to the group.
        /// </summary>
        public void ExchangeStencil(string stencilName)
        {
            // Create the new Stencil...
            var oldStencil = Stencil;
            // The group's pin serves only as the drop point; the copied formulas set the final
            // position.
            double oldPinX = Shape.PinX("inch");
            double oldPinY = Shape.PinY("inch");
            string pinXFormula = Stencil.CellsU["PinX"].FormulaU;
            string pinYFormula = Stencil.CellsU["PinY"].FormulaU;

            Microsoft.Office.Interop.Visio.Shape newStencil = null;

            using (OperationScope ops = new OperationScope(OperationScope.ScopeType.DisableEvents))
            {
                // Events are disabled only around the drop; the later steps run with events on.
                newStencil = RalraRa.Utilities.DropShapeToPage(stencilName, oldPinX, oldPinY, "ZENMEREX");
            }

            Microsoft.Office.Interop.Visio.Selection newSelection = Globals.Application.ActivePage.CreateSelection(VisSelectionTypes.visSelTypeEmpty, VisSelectMode.visSelModeSkipSuper);


            // First create a new group with the new stencil ...
            newSelection.Select(this.Shape, (short)VisSelectArgs.visSelect);
            newSelection.Select(newStencil, (short)VisSelectArgs.visSelect);
            // Adds the new stencil to the existing group instead of forming a new one.
            newSelection.AddToGroup();

            newStencil.CellsU["PinX"].FormulaU = pinXFormula;
            newStencil.CellsU["PinY"].FormulaU = pinYFormula;

            // Then remove everything that's connected with the other stencil ...
            oldStencil.Name = "OldStencil";
            newStencil.Name = "Stencil"; // I assume Visio doesn't allow two shapes with the exact same name...

            // Runs after the rename because it looks up the member named "Stencil", so the new
            // points land on the new stencil.
            AddFlowConnectionPoints(this.Shape, Model.GetType());
            // Finally move all connections to the new shape ...
            RalraRa.Utilities.MoveConnections(oldStencil, newStencil);
            // The box's pin formulas followed the rename to "OldStencil", so the box is rebuilt
            // on the new stencil before the old one is deleted.
            UpdateDatabox();

            if (oldStencil != null)
            {
                // shape exists, delete...
                oldStencil.DeleteEx((int)VisDeleteFlags.visDeleteNormal);
            }
        }

        /// <summary>
        /// Deletes the current box and builds a new one from the current model, with events
        /// disabled and changes hidden for the whole rebuild.
        /// </summary>
        public void UpdateDatabox()
        {
            using (OperationScope ops = new OperationScope(OperationScope.ScopeType.DisableEvents | OperationScope.ScopeType.HideChanges))
            {
                DataboxViewModel databoxViewModel = new DataboxViewModel(Model);

                double x = 0;
                double y = 0;
                // x and y are passed to CreateShape, but the PinX and PinY formulas set below
                // decide where the box ends up.
                if (DataboxVisioShape != null)
                {
                    x = Shape.PinX("inch") + DataboxVisioShape.PinX("inch");
                    y = Shape.PinY("inch") + DataboxVisioShape.PinY("inch");
                    DataboxVisioShape.DeleteEx((int)VisDeleteFlags.visDeleteNormal);
                }

                if (_databoxShape == null)
                {
                    _databoxShape = new DataboxShape();
                }
                // Null when there is no active page or the view model has no lines; the group is
                // then left without a box.
                Microsoft.Office.Interop.Visio.Shape databox = _databoxShape.CreateShape(x, y, databoxViewModel);

                if (databox != null)
                {
                    Microsoft.Office.Interop.Visio.Selection newSelection = Globals.Application.ActivePage.CreateSelection(VisSelectionTypes.visSelTypeEmpty, VisSelectMode.visSelModeSkipSuper);
                    newSelection.Select(Shape, (short)VisSelectArgs.visSelect);
                    newSelection.Select(databox, (short)VisSelectArgs.visSelect);
                    newSelection.AddToGroup();

                    // Flow models put the box's top 2/10 below the stencil's pin. Other models put
                    // it 1/10 below the stencil's PinY minus its Height, which is the stencil's
                    // bottom edge when its LocPinY equals its Height, as Create sets it. Example:
                    // stencil PinY 3 and Height 0.5 give a box top at 2.4.
                    if (Model.GetType() == typeof(InternalFlowModel) || Model.GetType() == typeof(ExternalFlowModel))
                    {
                        databox.Cells["PinX"].FormulaU = $"=GUARD({Stencil.NameU}!PinX)";
                        databox.Cells["PinY"].FormulaU = $"=GUARD({Stencil.NameU}!PinY - 2/10)";

                    }
                    else
                    {
                        databox.Cells["PinX"].FormulaU = $"=GUARD({Stencil.NameU}!PinX)";
                        databox.Cells["PinY"].FormulaU = $"GUARD({Stencil.NameU}!PinY - {Stencil.NameU}!Height - 1/10)";
                    }

                    // A top-edge local pin makes the PinY formulas above position the box's top.
                    databox.Cells["LocPinY"].FormulaU = $"=GUARD(Height*1)";
                    // Reset alignment box
                    // The group's alignment box is recalculated after the box is added, so it
                    // encloses the new extent.
                    newSelection.UpdateAlignmentBox();
                }
            }
        }

        /// <summary>
        /// Groups vsmSymbol, renamed "Stencil", with the databox when one is given, into a new
        /// group named id. Any non-null icon throws NotImplementedException. Model is not set here;
        /// Create assigns it afterwards.
        /// </summary>
        public ZenmerexShape(
            string id,
            Microsoft.Office.Interop.Visio.Shape vsmSymbol,
            Microsoft.Office.Interop.Visio.Shape databox,
            Microsoft.Office.Interop.Visio.Shape[] icon = null)
        {
            registeredPropertyChangedEvents = new Dictionary<PropertyModel, PropertyChangedEventHandler>();
            
            Microsoft.Office.Interop.Visio.Selection newSelection = Globals.Application.ActivePage.CreateSelection(VisSelectionTypes.visSelTypeEmpty, VisSelectMode.visSelModeSkipSuper);
            newSelection.Select(vsmSymbol, (short)VisSelectArgs.visSelect);
            // The Stencil property, the box pin formulas and the DummyRect formulas all look the
            // symbol up by this name.
            vsmSymbol.Name = "Stencil";
            if (databox != null)
            {
                newSelection.Select(databox, (short)VisSelectArgs.visSelect);
            }
            if (icon != null)
            {
                throw new NotImplementedException();
            }

            Microsoft.Office.Interop.Visio.Shape shapeGroup = null;

            /** If the Stencil is a OneD Shape (like the lines then the zenmerex shape will not accept any connections).
            * This is why we draw a dummy rectangle in such a case...
            */

            if (vsmSymbol.OneD != 0)
            {
                // We want a shape with the size of the Zero-shape...
                Microsoft.Office.Interop.Visio.Shape rect = Globals.Application.ActivePage.DrawRectangle(vsmSymbol.PinX("inch"), vsmSymbol.PinY("inch"),
                    vsmSymbol.PinX("inch"), vsmSymbol.PinY("inch"));
                // The rectangle is drawn with zero size at the symbol's pin and selected, so it
                // ends up in the group.
                newSelection.Select(rect, (short)VisSelectArgs.visSelect);

                rect.Name = "DummyRect";

                using (OperationScope scope = new OperationScope(OperationScope.ScopeType.None))
                {
                    // Guarded 1MM size and pin formulas tied to the stencil keep the rectangle on
                    // the stencil as it moves.
                    rect.Cells["Width"].FormulaU = "=GUARD(1MM)";
                    rect.Cells["Height"].FormulaU = "=GUARD(1MM)";
                    rect.Cells["PinX"].FormulaU = "=GUARD(Stencil!PinX)";
                    rect.Cells["PinY"].FormulaU = "=GUARD(Stencil!PinY)";
                }

                // Full transparency of line and fill hides the rectangle while it stays in the
                // group.
                rect.CellsSRC[(short)VisSectionIndices.visSectionObject, (short)VisRowIndices.visRowLine, (short)VisCellIndices.visLineColorTrans].FormulaU = "=100%";
                rect.CellsSRC[(short)VisSectionIndices.visSectionObject, (short)VisRowIndices.visRowFill, (short)VisCellIndices.visFillForegndTrans].FormulaU = "=100%";
            }

            shapeGroup = newSelection.Group();
            shapeGroup.NameU = id;

            // set Pins so that the Alignment/Movement depends on the parent shape!
            shapeGroup.Cells["LocPinY"].FormulaU = $"Height*1";
            // With UpdateAlignBox TRUE the group's alignment box follows its members when they
            // change.
            shapeGroup.Cells["UpdateAlignBox"].FormulaU = "=TRUE";

            _vsmShape = shapeGroup;
        }

        /// <summary>
        /// Typed form of the Type overload; it passes the types through unchanged.
        /// </summary>
        public static ZenmerexShape Create<TM, TS>(
            double pinX = 1.0,
            double pinY = 1,
            Microsoft.Office.Interop.Visio.Shape stencilShape = null,
            string shapeName = null)
            where TM : ModelBase where TS : ZenmerexShape, new()
        {

            return Create(typeof(TM), typeof(TS), pinX, pinY, stencilShape, shapeName);

        }

        /// <summary>
        /// Builds a complete shape for model type TM wrapped in type TS, with events disabled
        /// throughout. TS needs a constructor taking an id, a stencil, a databox and an icon array;
        /// TM needs one taking the active page controller's model. Without stencilShape, the
        /// stencil named shapeName is dropped at pinX, pinY; by default that name is the model type
        /// name without "Model", so ProcessModel gives "Process". A given stencilShape is used as
        /// is and supplies the pin.
        /// </summary>
        public  static ZenmerexShape Create(Type TM, Type TS,
            double pinX = 1.0,
            double pinY = 1,
            Microsoft.Office.Interop.Visio.Shape stencilShape = null,
            string shapeName = null)
        {

            ZenmerexShape shape = null;
            using (OperationScope ops = new OperationScope(OperationScope.ScopeType.DisableEvents))
            {
                string modelName = TM.Name;

                // Create the stencil first so that getting the databox pin X/Y is easier...

                Microsoft.Office.Interop.Visio.Shape vsmStencil = null;
                if (stencilShape == null)
                {
                    if (shapeName == null)
                    {
                        shapeName = modelName.Replace("Model", "");
                    }
                    vsmStencil = Utilities.DropShapeToPage(shapeName, pinX, pinY, "ZENMEREX");
                }
                else
                {
                    vsmStencil = stencilShape;
                    pinX = stencilShape.PinX("inch");
                    pinY = stencilShape.PinY("inch");
                }




                DataboxShape databoxShape = null;

                // The model gets the active page's model as its only constructor argument and sets
                // up local calculations before the view model reads it.
                ModelBase model = Activator.CreateInstance(TM, new object[] { Globals.VascoAddIn.ActivePageController.Model }) as ModelBase;
                model.SetupLocalCalculations();

                DataboxViewModel databoxViewModel = new DataboxViewModel(model);

                databoxShape = new DataboxShape();

                // Centers the box horizontally on the stencil and puts its top 0.1 below the
                // stencil's bottom. Example: Left 1.0 and Width 0.8 give x 1.4, so rows span 0.81
                // to 1.99.
                double x = vsmStencil.Left("inch") + vsmStencil.Width("inch") / 2.0;
                double y = vsmStencil.Bottom("inch") - 0.1;

                Microsoft.Office.Interop.Visio.Shape databox = null;

                // Draw a Shape as a default databox ... we will remove it later...
                if (databoxShape != null)
                {
                    // This DataboxShape is not stored on the new shape; the box drawn here is
                    // replaced once Model is assigned.
                    databox = databoxShape.CreateShape(x, y, databoxViewModel);
                }


                string id = Utilities.GenerateVascoId(modelName);

                // The constructor renames vsmStencil to "Stencil" and groups it with the box under
                // id.
                shape = System.Activator.CreateInstance(TS, new object[] { id, vsmStencil, databox, null }) as ZenmerexShape;

               // Moves the stencil's local pin to its top edge, which the non-flow databox PinY
               // formula relies on.
               shape.Stencil.Cells["LocPinY"].FormulaU = $"=GUARD(Height*1)";


                shape.Shape.SetPinY(pinY);

                

                // Non-flow models get named in and out points on the stencil, and process models
                // also get three points on the group's top edge.
                if (TM != typeof(InternalFlowModel) && TM != typeof(ExternalFlowModel))
                {
                    AddFlowConnectionPoints(shape.Shape, TM);
                    if (TM == typeof(ProcessModel))
                    {
                        AddConnectionPoints(shape.Shape);
                    }
                }
                else
                {
                    /** This creates the easy visible Input/Output Flow. 
                    We need to create a shape that is 'OneD' means it can be resized with 2 "endpoints". These ends control how the visible line starts and ends.
                    All visible lines are dependant from this point.
                    */

                    shape.Shape.OneD = -1; // 0 = false, -1 = true

                    // The GlueType controls the blue rectangle and ugly ellipses that get drawn when a shape/line hovers over a different shape.
                    // If GlueType = 3, AutoGlueToShape - it will disable the ellipses that normally also get displayed at the bounding box of the shape.
                    shape.Shape.Cells["GlueType"].FormulaU = "3";

                    // The following sets the preferences on how connectors are routed, we either want to go straight (if possible), or choose the shortest path...
                    shape.Shape.Cells["WalkPreference"].FormulaU = $"2";

                    // The ends are what we actually see of the line (they describe the start- and endpoint of the line.
                    // The begin point is on the left...
                    shape.Stencil.Cells["BeginX"].FormulaU = $"=GUARD(0)";
                    // Begin and end span the group's full width at half its height, so the visible
                    // line follows the group's size.
                    shape.Stencil.Cells["BeginY"].FormulaU = $"=GUARD(" + shape.Shape.NameID + $"!Height/2.0)";
                    shape.Stencil.Cells["EndX"].FormulaU = $"=GUARD(" + shape.Shape.NameID + $"!Width)";
                    shape.Stencil.Cells["EndY"].FormulaU = $"=GUARD(" + shape.Shape.NameID + $"!Height/2.0)";
                }


                // Adds a context menu entry whose action name is "{modelName}.Properties".
                RalraRa.Utilities.AddContextMenuEntry(shape.Shape, $"{modelName} Properties ...", $"{modelName}.Properties");
                // GroupSelectMode 0 makes a click select the group as a whole rather than its
                // members.
                shape.Shape.CellsSRC[
                    (short)VisSectionIndices.visSectionObject,
                    (short)VisRowIndices.visRowGroup,
                    (short)VisCellIndices.visGroupSelectMode].FormulaU = "0";

                if (databox != null)
                {

                    if (TM == typeof(InternalFlowModel) || TM == typeof(ExternalFlowModel))
                    {
                        // By now vsmStencil is named "Stencil", so these formulas match those
                        // UpdateDatabox writes.
                        databox.Cells["PinX"].FormulaU = $"=GUARD({vsmStencil.Name}!PinX)";
                        databox.Cells["PinY"].FormulaU = $"=GUARD({vsmStencil.Name}!PinY - 2/10)";
                    }
                    else
                    {
                        databox.Cells["PinX"].FormulaU = $"=GUARD({vsmStencil.Name}!PinX)";
                        databox.Cells["PinY"].FormulaU = $"GUARD({vsmStencil.Name}!PinY - {vsmStencil.Name}!Height - 1/10)";
                    }

                    databox.Cells["LocPinY"].FormulaU = $"=GUARD(Height*1)";
                }

                // The model ID is set to the group's name, so the model and the shape can be
                // matched by ID; serializing names the shape after it.
                model.ID = id;

                RalraRa.Model.Serialization.VisioShapeSerialization.Serialize(model, shape.Shape);
                // Setting Model runs BindToModel, which replaces the box drawn above through
                // UpdateDatabox; the event is raised only after that.
                shape.Model = model;
                plugin_TriggerOnZenmerexShapeCreated(model, shape);
            }

            return shape;
        }

        /// <summary>
        /// Adds ConnectionIn and ConnectionOut to the group's "Stencil" member. Supplier and
        /// customer models get both points at the stencil's horizontal middle, at the stencil's
        /// Height minus the group's Height. Other models get In on the left edge and Out on the
        /// right, 4MM below the top. Any failure, including a missing "Stencil" member, is logged
        /// and not rethrown.
        /// </summary>
        private static void AddFlowConnectionPoints(Microsoft.Office.Interop.Visio.Shape shape, Type modelType)
        {
            try
            {
                if (modelType == typeof(SupplierModel) || modelType == typeof(CustomerModel))
                {
                    RalraRa.Extensions.AddNamedConnectionPoint(shape.Shapes["Stencil"], $"=Width*0.5", "=GUARD(Height-" + shape.NameID + $"!Height)", $"ConnectionIn");
                    RalraRa.Extensions.AddNamedConnectionPoint(shape.Shapes["Stencil"], $"=Width*0.5", "=GUARD(Height-" + shape.NameID + $"!Height)", $"ConnectionOut");
                }
                else
                {
                    RalraRa.Extensions.AddNamedConnectionPoint(shape.Shapes["Stencil"], "=Width*0", "=GUARD(Height-4MM)", $"ConnectionIn");
                    RalraRa.Extensions.AddNamedConnectionPoint(shape.Shapes["Stencil"], "=Width*1", "=GUARD(Height-4MM)", $"ConnectionOut");
                }

            }
            catch (Exception ex)
            {
                LOG.Error("Could not create connection points for shape " + shape.Name + "!");
            }
        }

        /// <summary>
        /// Adds three points on the group's own top edge at half, a quarter and three quarters of
        /// its width, in that order, each with direction (-1, 0). The first row is tagged ABCD when
        /// the section has to be created, and named otherwise; later rows are always ABCD. Failures
        /// while setting cells are logged, but AddSection and AddRow run outside the try.
        /// </summary>
        private static void AddConnectionPoints(Microsoft.Office.Interop.Visio.Shape shape)
        {
            short currentRow = -1;

            if (shape.SectionExists[(short)VisSectionIndices.visSectionConnectionPts, (short)VisExistsFlags.visExistsLocally] == 0)
            {
                // Create the section
                shape.AddSection((short)VisSectionIndices.visSectionConnectionPts);
                currentRow = shape.AddRow((short)VisSectionIndices.visSectionConnectionPts, (short)VisRowIndices.visRowLast, (short)VisRowTags.visTagCnnctNamedABCD);
            }
            else
            {
                currentRow = shape.AddRow((short)VisSectionIndices.visSectionConnectionPts, (short)VisRowIndices.visRowLast, (short)VisRowTags.visTagCnnctNamed);
            }

            try
            {
                shape.CellsSRC[(short)VisSectionIndices.visSectionConnectionPts, currentRow, (short)VisCellIndices.visCnnctX].FormulaU = $"=Width*0.5";
                shape.CellsSRC[(short)VisSectionIndices.visSectionConnectionPts, currentRow, (short)VisCellIndices.visCnnctY].FormulaU = $"=Height";
                shape.CellsSRC[(short)VisSectionIndices.visSectionConnectionPts, currentRow, (short)VisCellIndices.visCnnctDirX].FormulaU = $"=-1";
                shape.CellsSRC[(short)VisSectionIndices.visSectionConnectionPts, currentRow, (short)VisCellIndices.visCnnctDirY].FormulaU = $"=0";
                shape.CellsSRC[(short)VisSectionIndices.visSectionConnectionPts, currentRow, (short)VisCellIndices.visCnnctType].FormulaU = $"=0";

                currentRow = shape.AddRow((short)VisSectionIndices.visSectionConnectionPts, (short)VisRowIndices.visRowLast, (short)VisRowTags.visTagCnnctNamedABCD);
                shape.CellsSRC[(short)VisSectionIndices.visSectionConnectionPts, currentRow, (short)VisCellIndices.visCnnctX].FormulaU = $"=Width*0.25";
                shape.CellsSRC[(short)VisSectionIndices.visSectionConnectionPts, currentRow, (short)VisCellIndices.visCnnctY].FormulaU = $"=Height";
                shape.CellsSRC[(short)VisSectionIndices.visSectionConnectionPts, currentRow, (short)VisCellIndices.visCnnctDirX].FormulaU = $"=-1";
                shape.CellsSRC[(short)VisSectionIndices.visSectionConnectionPts, currentRow, (short)VisCellIndices.visCnnctDirY].FormulaU = $"=0";
                shape.CellsSRC[(short)VisSectionIndices.visSectionConnectionPts, currentRow, (short)VisCellIndices.visCnnctType].FormulaU = $"=0";

                currentRow = shape.AddRow((short)VisSectionIndices.visSectionConnectionPts, (short)VisRowIndices.visRowLast, (short)VisRowTags.visTagCnnctNamedABCD);
                shape.CellsSRC[(short)VisSectionIndices.visSectionConnectionPts, currentRow, (short)VisCellIndices.visCnnctX].FormulaU = $"=Width*0.75";
                shape.CellsSRC[(short)VisSectionIndices.visSectionConnectionPts, currentRow, (short)VisCellIndices.visCnnctY].FormulaU = $"=Height";
                shape.CellsSRC[(short)VisSectionIndices.visSectionConnectionPts, currentRow, (short)VisCellIndices.visCnnctDirX].FormulaU = $"=-1";
                shape.CellsSRC[(short)VisSectionIndices.visSectionConnectionPts, currentRow, (short)VisCellIndices.visCnnctDirY].FormulaU = $"=0";
                shape.CellsSRC[(short)VisSectionIndices.visSectionConnectionPts, currentRow, (short)VisCellIndices.visCnnctType].FormulaU = $"=0";
            }
            catch (Exception ex)
            {
                LOG.Error($"Could not create connection points for shape {shape.Name}!");
            }
        }

        /// <summary>
        /// The member named "Databox", or null when the lookup throws, as when no box exists yet.
        /// </summary>
        private Microsoft.Office.Interop.Visio.Shape DataboxVisioShape
        {
            get
            {
                try
                {
                    return _vsmShape.Shapes["Databox"];
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The member named "Stencil"; unlike DataboxVisioShape, a failed lookup is not caught.
        /// </summary>
        public Microsoft.Office.Interop.Visio.Shape Stencil
        {
            get
            {
                return _vsmShape.Shapes["Stencil"];
            }
        }

        public Microsoft.Office.Interop.Visio.Shape Shape
        {
            get
            {
                return _vsmShape;
            }
        }

        /// <summary>
        /// Every assignment, even of the same model, rebinds the handlers and rebuilds the box.
        /// </summary>
        public ModelBase Model
        {
            get { return _model; }
            set
            {
                _model = value;
                this.BindToModel();
            }
        }

        /// <summary>
        /// Null until UpdateDatabox has run on this instance.
        /// </summary>
        public DataboxShape Databox
        {
            get { return _databoxShape; }
        }
    }

}
