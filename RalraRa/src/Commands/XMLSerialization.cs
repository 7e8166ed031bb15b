/*
 * Implements commands for a Visio add-in that act on the current Visio selection and on the active
 * page controller, both reached through shared Globals: saving and loading page models to a file,
 * joining two shapes with a flow shape, opening the property form, adding a shape next to a
 * selected one, and switching calculation mode. The shape-adding commands share one order of
 * steps. They create the shape through ShapeFactory, join the Visio shapes with
 * Utilities.ConnectVisioShapes, and register the shape with page.AddShape. They then record the
 * link with page.ConnectShapes and fire the added and select events.
 */
using System;
using System.Windows.Input;
using System.IO;
using JsonFx.Serialization;
using JsonFx.Json;
using JsonFx.Xml.Resolvers;
using System.Collections.Generic;
using Microsoft.Office.Interop.Visio;
using System.Windows.Forms;
using RalraRa.Models;
using WelnoVex.Models;
using System.Linq;
using WelviDor.ViewModels;
using WelviDor.Views;
using System.Windows;
using WelnoVex;
using WelnoVex.Graph;
using RalraRa.Shapes;
namespace RalraRa.Commands
{
    /// <summary>
    /// Import and Export as XML without been a WPF Application
    /// </summary>
    public class XMLSerialization : ICommand
    {
        /// <summary>
        /// Parameter object for XMLSerialization.Execute; its Direction picks between the save and
        /// load paths.
        /// </summary>
        public class XMLSerializationDirection
        {
            public enum DirectionType
            {
                Export,
                Import
            }

            /// <summary>
            /// A parameter built without setting Direction takes the import path.
            /// </summary>
            public DirectionType Direction { get; set; } = DirectionType.Import;
        }
        /// <summary>
        /// Container written out by Export; globalproperties and version stay at their defaults
        /// there, since only pagemodel and models are filled.
        /// </summary>
        public class JsonDataModel
        {
            public List<ModelBase> models = new List<ModelBase>();
            public PageModel pagemodel = null;
            public GlobalProperties globalproperties = null;
            public string version;
        }
        public event EventHandler CanExecuteChanged;
        /// <summary>
        /// Reports the command as available whatever the parameter or the document state.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }
        /// <summary>
        /// Expects an XMLSerializationDirection as parameter; the cast with as gives null for any
        /// other type.
        /// </summary>
        public void Execute(object parameter)
        {
            var param = parameter as XMLSerializationDirection;

            // The way out
            if (param.Direction == XMLSerializationDirection.DirectionType.Export)
            {
                // Export runs its own save dialog; returning here keeps the import branch below
                // from running.
                Export();
                return;
            }

            if (param.Direction == XMLSerializationDirection.DirectionType.Import)
            {
                string Name = "";
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*";
                openFileDialog.FilterIndex = 1;
                openFileDialog.RestoreDirectory = true;
                // The dialog suggests the Visio document name cut at its first dot, e.g.
                // "Plant.v2.vsdx" becomes "Plant". A name with no dot, or one starting with a dot,
                // is used whole because index must be greater than 0.
                Name = Globals.Application.ActiveDocument.Name;
                int index = Name.IndexOf(".");
                if (index > 0)
                    Name = Name.Substring(0, index);
                openFileDialog.FileName = Name;
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        using (StreamReader textReader = new StreamReader(openFileDialog.FileName))
                        {
                            string Text = textReader.ReadToEnd();
                            // The whole file is parsed by JsonFx's JsonReader into a dynamic
                            // object, so members such as models, ID and Fields are bound only at
                            // run time.
                            dynamic obj = new JsonReader().Read(Text);
                            PageModel page = Globals.VascoAddIn.ActivePageController.Model;
                            ModelBase existingModel;
                            // Import only overwrites the Fields string of models already on the
                            // active page whose ID matches. Entries with no match are skipped, and
                            // no models are added or removed.
                            foreach (var model in obj.models)
                            {
                                if (page.GetModelById(model.ID, out existingModel))
                                    existingModel.Fields = (string)model.Fields;
                            }
                            textReader.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any read, parse or binding failure inside the try is shown to the user,
                        // and the page keeps whatever Fields were already applied before the
                        // error.
                        System.Windows.Forms.MessageBox.Show(ex.Message, "Error importing from XML");
                    }
                }
            }
        }
        /// <summary>
        /// Writes the active page model and a list of all its models through JsonFx's JsonWriter,
        /// using XmlResolverStrategy to resolve members. The output goes to the file chosen in a
        /// save dialog that uses the same name suggestion as import.
        /// </summary>
        static void Export()
        {
            string Name = "";
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*";
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.RestoreDirectory = true;
            Name = Globals.Application.ActiveDocument.Name;
            int index = Name.IndexOf(".");
            if (index > 0)
                Name = Name.Substring(0, index);
            saveFileDialog.FileName = Name;
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    JsonDataModel dataModel = new JsonDataModel();
                    dataModel.pagemodel = Globals.VascoAddIn.ActivePageController.Model;
                    // ToList takes a snapshot of AllModels at this moment, so the list written is
                    // the one that exists when the user confirms the dialog.
                    dataModel.models = Globals.VascoAddIn.ActivePageController.Model.AllModels.ToList();

                    // The whole text is built in memory before the file is opened, so a
                    // serialization error is caught before anything is written.
                    string text = new JsonWriter(new DataWriterSettings(new XmlResolverStrategy())).Write(dataModel);
                    // OpenFile gives the stream of the chosen file, and the using block disposes
                    // the writer, which flushes the text to disk.
                    using (TextWriter textWriter = new StreamWriter(saveFileDialog.OpenFile()))
                    {
                        textWriter.Write(text);
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message, "Error writing XML export");
                }
            }
        }
    }
    /// <summary>
    /// Creates and connects two VSM-shape objects
    /// </summary>
    public class AddConnection : BaseCommand
    {
        public class AddProcessCommandParameter
        {
            public enum PositionType
            {
                Serial,
                Parallel,
            }

            public PositionType Position { get; set; }
            public Type ModelType { get; set; }
            public Type ShapeType { get; set; }
            public string StencilName { get; set; }
        }

        public AddConnection() : base() { }

        /// <summary>
        /// Enabled only for exactly two selected shapes. Once they are ordered left to right by
        /// PinX, the left one must be a process, buffer or supplier and the right one a process,
        /// buffer or customer.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            if (!base.CanExecute(parameter))
                return false;
            // The null-conditional on ActiveWindow lets this return false when Visio has no active
            // window.
            Selection selection = Globals.Application.ActiveWindow?.Selection;
            if (selection != null && selection.Count == 2)
            {
                // Sort Shapes by PinX
                ZenmerexShape shape1 = Globals.VascoAddIn.ActivePageController.GetVascoShape(selection[1].Name);
                ZenmerexShape shape2 = Globals.VascoAddIn.ActivePageController.GetVascoShape(selection[2].Name);
                // PinX is null when a selected shape is not an Zenmerex shape. Comparing with a
                // null value is false, so no swap happens, and the type checks below then reject
                // the pair.
                double? pinX1 = shape1?.Shape.PinX("inch");
                double? pinX2 = shape2?.Shape.PinX("inch");
                if (pinX1 > pinX2)
                {
                    ZenmerexShape s = shape1;
                    shape1 = shape2;
                    shape2 = s;
                }
                if (shape1?.Model is ProcessModel || shape1?.Model is BufferModel || shape1?.Model is SupplierModel)
                {
                    if (shape2?.Model is ProcessModel || shape2?.Model is BufferModel || shape2?.Model is CustomerModel)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Rechecks CanExecute, then orders the two Visio shapes by PinX the same way CanExecute
        /// did. The flow shape is an ExternalFlowModel when the left shape's name starts with the
        /// supplier prefix or the right one's with the customer prefix, and an InternalFlowModel
        /// otherwise. It is created at the left shape's top right corner.
        /// </summary>
        public override void Execute(object parameter)
        {
            if (!CanExecute(parameter))
                return;
            // Get the active page's controller
            PageController page = Globals.VascoAddIn.ActivePageController;

            // Create a new ShapeModel-Shape
            ZenmerexShape shapemodel = null;

            // Get the parameters
            Microsoft.Office.Interop.Visio.Shape shape1 = Globals.Application.ActiveWindow.Selection[1];
            // Visio selection collections are indexed from 1, so items 1 and 2 are the two
            // selected shapes.
            Microsoft.Office.Interop.Visio.Shape shape2 = Globals.Application.ActiveWindow.Selection[2];
            // Sort Shapes by PinX
            if (shape1.PinX("inch") > shape2.PinX("inch"))
            {
                Microsoft.Office.Interop.Visio.Shape s = shape2;
                shape2 = shape1;
                shape1 = s;
            }
            // Create shape model
            if (shape1.Name.StartsWith("Vasco.SupplierModel.") || shape2.Name.StartsWith("Vasco.CustomerModel."))
            {
                // Create ExternalFlowModel
                shapemodel = Globals.ShapeFactory.Create(typeof(ExternalFlowModel), shape1.Right("inch"), shape1.Top("inch"));
            }
            else
            {
                // Create InternalFlowModel
                shapemodel = Globals.ShapeFactory.Create(typeof(InternalFlowModel), shape1.Right("inch"), shape1.Top("inch"));
            }

            // Connect the Shapes with a new ShapeModel-Shape
            Utilities.ConnectVisioShapes(shape1, shape2, shapemodel.Shape);

            // Update the model with new Shape
            page.AddShape(shapemodel);

            // Update the model structure
            page.ConnectShapes(shape1, shape2, shapemodel.Shape);

            // Add ZenmerexShape
            Events.FireShapeAddedEvent(shapemodel.Shape);

            // Select the new flow-Shape and finish
            Events.FireShapeSelectEvent(shapemodel.Shape);
        }
    }
    /// <summary>
    /// Opens the property form for the one selected shape that the active page controller knows as
    /// a Zenmerex shape.
    /// </summary>
    public class PropertiesEdit : BaseCommand
    {
        public PropertiesEdit() : base() { }

        public override bool CanExecute(object parameter)
        {
            if (!base.CanExecute(parameter))
                return false;
            Selection selection = Globals.Application.ActiveWindow?.Selection;
            if (selection != null && selection.Count == 1)
            {
                // A selected Visio shape the page controller cannot resolve returns null and
                // disables the command.
                var zenmerexShape = Globals.VascoAddIn?.ActivePageController?.GetVascoShape(selection[1].Name);
                return zenmerexShape != null;
            }
            return false;
        }
        public override void Execute(object parameter)
        {
            if (!CanExecute(parameter))
                return;
            // Get the active Modell
            Selection selection = Globals.Application.ActiveWindow.Selection;
            // Valid only after CanExecute passed, since GetVascoShape must return a shape for
            // .Model to be read.
            ModelBase model = Globals.VascoAddIn.ActivePageController.GetVascoShape(selection[1].Name).Model;
            // Some Setup
            Globals.VascoAddIn.plugin_TriggerOnViewModelCreatingEvent(model);
            // This view model, as the plugins left it, is the one the form gets on the next lines.
            ViewModelBase viewModelBase = new ViewModelBase(model);
            // Plugins see the model before the view model exists, then the new view model; the
            // form gets the view model after both events have run.
            Globals.VascoAddIn.plugin_TriggerOnViewModelCreatedEvent(viewModelBase);
            // Tabs are reset before the view model is set, so tabs left from the last opening do
            // not carry over to this model.
            PropertiesFormHelper.ResetTabs(Globals.ActivePropertyTabs);
            PropertiesFormHelper.ViewModel = viewModelBase;
            // Only customer models get the extra shift tab, and it is added before plugins get the
            // form-open event.
            if (model is CustomerModel)
            {
                PropertiesFormHelper.AddCustomerShiftModelTab(model as CustomerModel);
            }
            Globals.VascoAddIn.plugin_TriggerOnPropertiesFormOpenEvent(model);
            // Show the Form
            WelviDor.Views.PropertiesFormHelper.Show(Globals.Application.WindowHandle32);
        }
    }
    /// <summary>
    /// Shape-Factory: Creates and connects new VSM-shape objects
    /// </summary>
    public class AddVsmShape : BaseCommand
    {
        /// <summary>
        /// Parameter for AddVsmShape. ModelType is a type name resolved with Type.GetType, and
        /// LongFlowConnection chooses the wider horizontal gap in serial placement.
        /// </summary>
        public class AddVsmShapeCommandParameter
        {
            public enum PositionType
            {
                Serial,
                Parallel,
            }
            public bool LongFlowConnection { get; set; }
            public PositionType Position { get; set; }
            public string ModelType { get; set; }
            public string StencilName { get; set; }
        }

        public AddVsmShape() : base() { }

        /// <summary>
        /// Needs exactly one selected shape that is a process or buffer. A supplier is allowed only
        /// for Serial, so nothing is stacked above a supplier in Parallel mode.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            if (!base.CanExecute(parameter))
                return false;
            // The parameter is cast with as and dereferenced directly, so this method relies on an
            // AddVsmShapeCommandParameter being passed.
            var position = (parameter as AddVsmShapeCommandParameter).Position;
            Selection selection = Globals.Application.ActiveWindow?.Selection;
            if (selection != null && selection.Count == 1)
            {
                var zenmerexShape = Globals.VascoAddIn?.ActivePageController?.GetVascoShape(selection[1].Name);
                return zenmerexShape?.Model is ProcessModel || zenmerexShape?.Model is BufferModel || (zenmerexShape?.Model is SupplierModel && position == AddVsmShapeCommandParameter.PositionType.Serial);
            }
            return false;
        }

        /// <summary>
        /// Places a new shape relative to the selected one. In Serial mode it also adds a flow
        /// shape between them; in Parallel mode the new shape stands alone.
        /// </summary>
        public override void Execute(object parameter)
        {
            // Get the active page's controller
            PageController page = Globals.VascoAddIn.ActivePageController;
            var param = parameter as AddVsmShapeCommandParameter;
            if (!CanExecute(parameter))
                return;
            ZenmerexShape newShape = null;
            ZenmerexShape shapemodel = null;
            // Get the parameters
            Microsoft.Office.Interop.Visio.Shape selectedShape = Globals.Application.ActiveWindow.Selection[1];
            // The Zenmerex wrapper of the selection decides supplier placement and the flow type,
            // while the raw Visio shape supplies the coordinates.
            ZenmerexShape selectedZenmerexShape = Globals.VascoAddIn.ActivePageController.GetVascoShape(selectedShape.Name);
            // Constants, Position of the new Shape
            double x, y;
            if (param.Position == AddVsmShapeCommandParameter.PositionType.Serial)
            {
                string modelShapeType = "";
                Utilities.IsVascoShape(selectedShape, out modelShapeType);
                // The buffer gap applies when either the selected shape or the new type is a
                // buffer. IsVascoShape writes the selected shape's type name into modelShapeType.
                if (modelShapeType == "BufferModel" || (typeof(BufferModel) == Type.GetType(param.ModelType)))
                {
                    // Gaps are in inches from the selected shape's right edge. With a right edge
                    // of 3.0, a buffer pair gets x = 5.2 when long and 3.64 when short.
                    x = param.LongFlowConnection ? selectedShape.Right("inch") + 2.2 : selectedShape.Right("inch") + 0.64;
                }
                else
                {
                    // For other pairs, with a right edge of 3.0, x = 4.9 when long and 3.915 when
                    // short; y keeps the selected shape's vertical pin.
                    x = param.LongFlowConnection ? selectedShape.Right("inch") + 1.9 : selectedShape.Right("inch") + 0.915;
                }
                y = selectedShape.PinY("inch");
                // Special placement for SupplierModel
                if (selectedZenmerexShape.Model is SupplierModel)
                {
                    // A supplier replaces the computed values: the new shape goes 0.75 inch right
                    // of the supplier's pin and 3.5 inch lower, so the x gap from the right edge
                    // is not used.
                    x = selectedShape.PinX("inch") + 0.75;
                    y = selectedShape.PinY("inch") - 3.5;
                }
            }
            else
            {
                // Parallel keeps the same x and adds 2.0 inches to y; Visio's page y grows upward,
                // so the new shape sits above the selection.
                x = selectedShape.PinX("inch");
                y = selectedShape.PinY("inch") + 2.0;
            }
            // Create a new ZenmerexShape
            newShape = Globals.ShapeFactory.Create(Type.GetType(param.ModelType), x, y, null, param.StencilName);
            // Register the new ZenmerexShape at the DocumentState
            page.AddShape(newShape);
            // Connect the Shapes
            if (param.Position == AddVsmShapeCommandParameter.PositionType.Serial)
            {
                // Create a new ShapeModel-Shape
                if (selectedZenmerexShape.Model is SupplierModel)
                {
                    // Create ExternalFlowModel
                    shapemodel = Globals.ShapeFactory.Create(typeof(ExternalFlowModel), newShape.Shape.Right("inch"), newShape.Shape.Top("inch"));
                }
                else
                {
                    // Create InternalFlowModel
                    shapemodel = Globals.ShapeFactory.Create(typeof(InternalFlowModel), newShape.Shape.Right("inch"), newShape.Shape.Top("inch"));
                }
                // Connect the Shapes with a new ShapeModel-Shape
                Utilities.ConnectVisioShapes(selectedShape, newShape.Shape, shapemodel.Shape);
                // Update the model with new Shape
                page.AddShape(shapemodel);
                // Update the model structure
                page.ConnectShapes(selectedShape, newShape.Shape, shapemodel.Shape);
            }
            // Update AlighmentBox
            if (shapemodel != null)
            {
                // Only serial additions create a flow shape, so the alignment box event fires only
                // in that case.
                Events.FireUpdateAlignmentBoxEvent(shapemodel.Shape);
            }
            // Add ZenmerexShape
            Events.FireShapeAddedEvent(newShape.Shape);
            // Select the new Shape and finish
            Events.FireShapeSelectEvent(newShape.Shape);
        }
    }

    /// <summary>
    /// Toggles the active document between design and calculation mode; the bool parameter chooses
    /// the direction.
    /// </summary>
    public class ActivateCalculationMode : BaseCommand
    {
        public ActivateCalculationMode() : base()
        {
            // The command refreshes its enabled state on each mode change through this static
            // event handler.
            VascoDocument.VascoModeChanged += (os, oe) => FireCanExecuteChanged(this);
        }

        /// <summary>
        /// Reports availability only while the active document is already in calculation mode; a
        /// missing add-in or document makes the comparison false.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            return Globals.VascoAddIn?.ActiveZenmerexDocument?.Mode == VascoDocument.ModeType.CalculationMode;
        }

        public override void Execute(object parameter)
        {
            // This checks BaseCommand's rule only, not the calculation-mode test above.
            if (!base.CanExecute(parameter))
                return;
            // The unboxing cast needs a bool: true validates the graph and enables calculations,
            // false disables them.
            bool mode = (bool)parameter;
            PageController page = Globals.VascoAddIn?.ActivePageController;
            if (page == null)
                return;
            VsmCalculation vsm = page.VSM;
            if (mode)
            {
                int x, y, w, h;
                // Reads the Visio window rectangle so the progress form can be placed 20 units in
                // from its origin.
                Globals.Application.Window.GetWindowRect(out x, out y, out w, out h);
                ProgressForm progress = new ProgressForm(y + 20, x + 20, "Calculation Mode...");
                progress.SetWPFOwner();
                progress.Show();
                try
                {
                    // Calculations are set up only when the graph passes validation. Otherwise
                    // result.Node names the offending element.
                    VsmGraphCheckResult result = vsm.isValidVSMGraph();
                    if (result.isValid())
                    {
                        // For each node model, local calculations are disabled before being set up
                        // again; the progress steps count 0 to 4 of a total of 4.
                        foreach (ModelBase model in vsm.G.Nodes<ModelBase>())
                        {
                            progress.InvokeProgress(this, new ProgressEventArgs(4, 0, "Disable Shape Calculation...", ""));
                            model.DisableLocalCalculations();
                            progress.InvokeProgress(this, new ProgressEventArgs(4, 1, "Enable Shape Calculation...", ""));
                            model.SetupLocalCalculations();
                        }
                        progress.InvokeProgress(this, new ProgressEventArgs(4, 2, "Disable Graph Calculation...", ""));
                        vsm.DisableGraphCalculations();
                        progress.InvokeProgress(this, new ProgressEventArgs(4, 3, "Enable Graph Calculation...", ""));
                        vsm.EnableGraphCalculations();
                        progress.InvokeProgress(this, new ProgressEventArgs(4, 4, "Finish", ""));
                        // The mode changes to calculation only after graph calculations have been
                        // enabled again.
                        Globals.VascoAddIn.ActiveZenmerexDocument.Mode = VascoDocument.ModeType.CalculationMode;
                    }
                    else
                    {
                        // The offending shape is selected and named in the message when it can be
                        // found. Otherwise only the validation text is shown, with null replaced
                        // by an empty string.
                        Microsoft.Office.Interop.Visio.Shape shape = page.GetVascoShape(result.Node)?.Shape;
                        if (shape != null)
                        {
                            ModelBase model = page.GetVascoModel(result.Node);
                            shape.Select(true);
                            System.Windows.MessageBox.Show(result.Msg + " " + model.Print() + " \n(" + shape.Name + ")", "VSM Graph Validation Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(result.Msg ?? "", "VSM Graph Validation Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        // A failed check puts the document in design mode and raises
                        // CanExecuteChanged so bound controls update.
                        Globals.VascoAddIn.ActiveZenmerexDocument.Mode = VascoDocument.ModeType.DesignMode;
                        FireCanExecuteChanged(this, EventArgs.Empty);
                    }
                }
                catch (Exception e)
                {
                    // Exceptions from the calculation setup are shown and logged; the mode is left
                    // as it was at the point of failure.
                    System.Windows.MessageBox.Show(e.Message);
                    LOG.Info("CalculationMode failed!");
                }
                // Closing comes after the catch block, so the progress form closes in both the
                // success and the failure paths.
                progress.Close();
                progress = null;
            }
            else
            {
                // Leaving calculation mode disables only the graph calculations, then sets design
                // mode; the per-model local calculations are left unchanged.
                vsm.DisableGraphCalculations();
                Globals.VascoAddIn.ActiveZenmerexDocument.Mode = VascoDocument.ModeType.DesignMode;
            }
        }
    }
}
