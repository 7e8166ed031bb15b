using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;
using WelnoVex;
using WelnoVex.Models;
using RalraRa.Commands;
using RalraRa.Models;
using RalraRa.Shapes;
using WelviDor.ViewModels;
using WelviDor.Views;
using System.Windows.Input;
using System.Web;
using Microsoft.Win32;
using System.Windows;
using RalraRa.Model.Serialization;
using Microsoft.Office.Interop.Visio;
using System.Runtime.CompilerServices;
using System.Linq;
using RalraRa.Plugins;
using System.IO.Compression;
using System.Windows.Interop;
using System.Windows.Forms;
using static WelviDor.ViewModels.ViewModelBase;
using System.Windows.Controls;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using Application = Microsoft.Office.Interop.Visio.Application;
using Document = Microsoft.Office.Interop.Visio.Document;
using Shape = Microsoft.Office.Interop.Visio.Shape;

namespace RalraRa
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public partial class ZenmerexAddIn : StandardOleMarshalObject, ZenmerexTest
    {
        /// <summary>
        /// Directory of the running assembly, taken from its CodeBase URI as a local path and
        /// ending in a backslash, so relative file names such as the stencil path further down can
        /// be appended directly.
        /// </summary>
        private readonly string _assemblyPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath) + @"\";
        /// <summary>
        /// Set when a Zenmerex shape is added or deleted; application_VisioIsIdle then switches the
        /// document to design mode and clears the flag.
        /// </summary>
        private bool _PendingSwitchToDesignMode = false;
        /// <summary>
        /// Set when a tracked shape is moved; application_VisioIsIdle then refreshes the page
        /// controller cache and clears the flag.
        /// </summary>
        private bool _PendingUpdateCache = false;

        [ComVisible(true)]
        public void About()
        {
            System.Windows.MessageBox.Show("This is Zenmerex!!");
        }

        /// <summary>
        /// Reads Globals.Application, which the constructor sets.
        /// </summary>
        public Microsoft.Office.Interop.Visio.Application Application => Globals.Application;
        private Microsoft.Office.Tools.AddInBase _VisioAddin { get; set; }

        private XmlDocument _licence;
        private string _version;
        private VascoDocument _activeVascoDocument;

        public enum Mode
        {
            Design,
            Calculation
        }
        /// <summary>
        /// Write-once: the first non-null assignment is kept and later assignments are ignored.
        /// Assigning null while it is still empty leaves it open, so a later non-null value is
        /// still taken. FirePluginOnDocumentOpened passes it to plugins.
        /// </summary>
        public XmlDocument Licence
        {
            get { return _licence; }
            set
            {
                if (_licence == null)
                {
                    _licence = value;
                }
            }
        }

        /// <summary>
        /// Write-once in the same way as Licence: only the first non-null value is stored.
        /// </summary>
        public string Version
        {
            get { return _version; }
            set
            {
                if (_version == null)
                {
                    _version = value;
                }
            }
        }

        public string AssemblyPath
        {
            get { return _assemblyPath; }
        }

        /// <summary>
        /// Null when no Zenmerex document is active; the handlers below reach it only after
        /// checking ActiveZenmerexDocument.
        /// </summary>
        public PageController ActivePageController
        {
            get
            {
                return ActiveZenmerexDocument?.PageController;
            }
        }

        /// <summary>
        /// Setting this drives event subscription: going from null to a document subscribes before
        /// the field changes, and setting null unsubscribes after it changes. Replacing one
        /// document with another changes neither subscription, and each null assignment calls the
        /// unsubscribe method again.
        /// </summary>
        public VascoDocument ActiveZenmerexDocument
        {
            get => _activeVascoDocument;
            private set
            {
                if (_activeVascoDocument == null && value != null)
                {
                    SubscribeToVisioEvents();
                }
                _activeVascoDocument = value;
                if (_activeVascoDocument == null)
                {
                    UnsubscribeToVisioEvents();
                }
            }
        }

        #region Visio Events

        /// <summary>
        /// Writes the model into the page before Visio saves, so the saved file holds the current
        /// data; does nothing without an active Zenmerex document.
        /// </summary>
        private void Application_BeforeDocumentSave(Microsoft.Office.Interop.Visio.Document doc)
        {
            if(ActiveZenmerexDocument == null)
            {
                return;
            }
            serializeData();

        }

        private void Application_BeforeDocumentSaveAs(Microsoft.Office.Interop.Visio.Document doc)
        {
            if (ActiveZenmerexDocument == null)
            {
                return;
            }
            serializeData();
        }

        /// <summary>
        /// Writes the page model and then every model in AllModels into the active page, showing a
        /// progress window placed 20 pixels in from the Visio window's top-left corner. A failure
        /// in the page model or in one item is shown in a message box and the loop goes on with the
        /// next item, so one failing model does not stop the others from being written. It reads
        /// ActivePageController, so it is called only with an active Zenmerex document.
        /// </summary>
        private void serializeData()
        {
            PageModel pageModel = ActivePageController.Model;
            Microsoft.Office.Interop.Visio.Page page = ActivePageController.Page;
            int left, top, width, height;
            Globals.Application.Window.GetWindowRect(out left, out top, out width, out height);
            ProgressForm progressForm = new ProgressForm(top+20, left+20, "Saving...");
            progressForm.SetWPFOwner();
            progressForm.Show();
            // Total for the progress display; progress is advanced once per model in AllModels.
            int shapesCount = page.Shapes.Count;
            int progress = 0;
            try
            {
                var sw = new Stopwatch();
                // The whole serialization runs inside one OperationScope of type All, which is
                // disposed before the outer catch runs.
                using (new OperationScope(OperationScope.ScopeType.All))
                {
                    sw.Start("Serializing...", "serializeData");
                    try
                    {
                        pageModel.Serialize(page);
                    }
                    catch(Exception ex)
                    {
                        System.Windows.MessageBox.Show("WARNING. error in serializing visioPage!\n" + ex.ToString());
                    }
                    foreach (var m in pageModel.AllModels)
                    {
                        // progress++ passes the current count and then increments it, so the first
                        // model reports 0.
                        progressForm.InvokeProgress(this, new ProgressEventArgs(shapesCount, progress++, "Saving shape...", m.ID));
                        try
                        {
                            m.Serialize(page);
                        }
                        catch(Exception ex)
                        {
                            System.Windows.MessageBox.Show("WARNING. error in serializing item "+m?.ID+"!\n" + ex.ToString());
                        }
                    }
                    sw.Stop("...Serialized!", "serializeData");
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("WARNING. there was an error saving your data!\n" + ex.ToString());
            }
            // Both paths reach here because the outer catch does not rethrow, so the progress
            // window is closed after success or after a reported failure.
            progressForm.Close();
            progressForm = null;

        }

        /// <summary>
        /// For every removed connection whose connector is a Zenmerex shape and whose far end sits
        /// inside a Zenmerex group, the page controller drops the link between the two.
        /// </summary>
        private void Application_ConnectionsDeleted(Microsoft.Office.Interop.Visio.Connects Connects)
        {
            if (ActiveZenmerexDocument == null)
            {
                return;
            }
            foreach (Microsoft.Office.Interop.Visio.Connect Connect in Connects)
            {
                // A connector glued to a sub-shape reports the sub-shape, so its parent is checked
                // as the Zenmerex shape at the far end.
                if (Utilities.IsVascoShape(Connect.FromCell.Shape) && Connect.ToCell.Shape.Parent is Microsoft.Office.Interop.Visio.Shape && Utilities.IsVascoShape((Microsoft.Office.Interop.Visio.Shape)Connect.ToCell.Shape.Parent))
                {
                    LOG.Info("[ZENMEREX::ConnectionDeleted] " + Connect.FromCell.Shape.Name + " -> "+ ((Microsoft.Office.Interop.Visio.Shape)Connect.ToCell.Shape.Parent).Name);
                    // BeginX means the connector's start was glued, so the far shape is passed
                    // first and the connector second; any other cell passes the connector first.
                    // ConnectionsAdded uses the same order.
                    if (Connect.FromCell.Name == "BeginX")
                    {
                        ActivePageController.DisconnectShapes((Microsoft.Office.Interop.Visio.Shape)Connect.ToCell.Shape.Parent, Connect.FromCell.Shape);
                    }
                    else
                    {
                        ActivePageController.DisconnectShapes(Connect.FromCell.Shape, (Microsoft.Office.Interop.Visio.Shape)Connect.ToCell.Shape.Parent);
                    }
                }
            }
        }

        /// <summary>
        /// Handles each new connection in one of two ways: the connector is glued either directly
        /// to a Zenmerex shape or to a sub-shape whose parent group is one. In both cases
        /// FixVisioConnection is told whether the begin end was glued, and then the page controller
        /// records the link with the same direction rule as for deletions.
        /// </summary>
        private void Application_ConnectionsAdded(Microsoft.Office.Interop.Visio.Connects Connects)
        {
            if (ActiveZenmerexDocument == null)
            {
                return;
            }
            foreach (Microsoft.Office.Interop.Visio.Connect Connect in Connects)
            {
                if (Utilities.IsVascoShape(Connect.FromCell.Shape) && Utilities.IsVascoShape(Connect.ToCell.Shape))
                {
                    Utilities.FixVisioConnection(Connect.ToCell.Shape, Connect.FromCell.Shape, Connect.FromCell.Name == "BeginX");
                    LOG.Info("[ZENMEREX::ConnectionsAdded] " + Connect.FromCell.Shape.Name + " -> " + Connect.ToCell.Shape.Name);
                    if (Connect.FromCell.Name == "BeginX")
                    {
                        ActivePageController.ConnectShapes(Connect.ToCell.Shape, Connect.FromCell.Shape);
                    }
                    else
                    {
                        ActivePageController.ConnectShapes(Connect.FromCell.Shape, Connect.ToCell.Shape);
                    }
                } else if(Connect.ToCell.Shape.Parent is Microsoft.Office.Interop.Visio.Shape && Utilities.IsVascoShape(Connect.FromCell.Shape) && Utilities.IsVascoShape((Microsoft.Office.Interop.Visio.Shape)Connect.ToCell.Shape.Parent))
                {
                    Utilities.FixVisioConnection((Microsoft.Office.Interop.Visio.Shape)Connect.ToCell.Shape.Parent, Connect.FromCell.Shape, Connect.FromCell.Name=="BeginX");
                    LOG.Info("[ZENMEREX::ConnectionsAdded] "+ Connect.FromCell.Shape.Name + " -> " + ((Microsoft.Office.Interop.Visio.Shape)Connect.ToCell.Shape.Parent).Name);
                    if (Connect.FromCell.Name == "BeginX")
                    {
                        ActivePageController.ConnectShapes((Microsoft.Office.Interop.Visio.Shape)Connect.ToCell.Shape.Parent, Connect.FromCell.Shape);
                    }
                    else
                    {

                        ActivePageController.ConnectShapes(Connect.FromCell.Shape, (Microsoft.Office.Interop.Visio.Shape)Connect.ToCell.Shape.Parent);
                    }
                }
            }
        }

        
        /// <summary>
        /// Plugin hooks; each trigger method below builds its argument object and raises the event
        /// only when a handler is attached.
        /// </summary>
        public event OnPropertiesFormOpen OnPropertiesFormOpen;
        public event OnViewModelCreating OnViewModelCreating;
        public event OnViewModelCreated OnViewModelCreated;
        public event OnPluginMarkerOpen OnPluginMarkerOpen;
        public event OnDocumentOpened OnDocumentOpened;
        
        public virtual void plugin_TriggerOnViewModelCreatingEvent(ModelBase model)
        {

            ViewModelCreatingArgs pluginArgs = new ViewModelCreatingArgs();
            pluginArgs.model = model;

            if (OnViewModelCreating != null)
            {
                OnViewModelCreating(this, pluginArgs);
            }
        }

        public virtual void plugin_TriggerOnViewModelCreatedEvent(ViewModelBase viewmodel)
        {

            ViewModelCreatedArgs pluginArgs = new ViewModelCreatedArgs();
            pluginArgs.viewModel = viewmodel;

            if (OnViewModelCreated != null)
            {
                OnViewModelCreated(this, pluginArgs);
            }
        }

        public virtual void plugin_TriggerOnPropertiesFormOpenEvent(ModelBase model)
        {
            PropertiesFormOpenArgs pluginArgs = new PropertiesFormOpenArgs();
            pluginArgs.Model = model;

            if (OnPropertiesFormOpen != null)
            {
                OnPropertiesFormOpen(this, pluginArgs);
            }
        }

        /// <summary>
        /// Receives the marker events that application_MarkerEvent did not handle itself, with the
        /// raw context string and sequence number unchanged.
        /// </summary>
        protected virtual void plugin_OnPluginMarkerOpen(Microsoft.Office.Interop.Visio.Application app, int SequenceNum, string ContextString)
        {
            PluginMarkerArgs pluginMarkerArgs = new PluginMarkerArgs();
            pluginMarkerArgs.ContextString = ContextString;
            pluginMarkerArgs.SequenceNum = SequenceNum;
            pluginMarkerArgs.app = app;

            if (OnPluginMarkerOpen != null)
            {
                OnPluginMarkerOpen(this, pluginMarkerArgs);
            }
        }

        /// <summary>
        /// Gives plugins the current Licence, which is still null if it was never set.
        /// </summary>
        public void FirePluginOnDocumentOpened()
        {
            OnDocumentOpenedArgs pluginArgs = new OnDocumentOpenedArgs();
            pluginArgs.license = Licence;

            if (OnDocumentOpened != null)
            {
                OnDocumentOpened(this, pluginArgs);
            }
        }

        public event OnGlobalPropertiesFormOpen OnGlobalPropertiesFormOpen;
        public virtual void plugin_TriggerOnGlobalPropertiesFormOpen(GeneralPropertiesForm generalPropertiesForm)
        {
            OnGlobalPropertiesFormOpenArgs pluginArgs = new OnGlobalPropertiesFormOpenArgs();
            pluginArgs.generalPropertiesForm = generalPropertiesForm;

            if (OnGlobalPropertiesFormOpen != null)
            {
                OnGlobalPropertiesFormOpen(this, pluginArgs);
            }
        }

        /// <summary>
        /// Runs on every idle notification. Queued marker events are processed first, and then the
        /// pending design-mode switch and cache refresh are each applied once and their flags
        /// cleared, so several shape changes between idle calls cause only one switch and one
        /// refresh.
        /// </summary>
        private void application_VisioIsIdle(Microsoft.Office.Interop.Visio.Application app)
        {
            if (ActiveZenmerexDocument == null)
            {
                return;
            }
            ZenmerexMarkerEventQueue.Instance.ProcessQueue();
            if(_PendingSwitchToDesignMode)
            {
                ActiveZenmerexDocument.Mode = VascoDocument.ModeType.DesignMode;
                _PendingSwitchToDesignMode = false;
            }
            if (_PendingUpdateCache)
            {
                Globals.VascoAddIn.ActivePageController.UpdateCache();
                _PendingUpdateCache = false;
            }
        }

        /// <summary>
        /// Entry point for Visio marker events. The context string is parsed into named parameters;
        /// EVENT is split on dots and its second part picks the case, so "X.Command" runs the
        /// Command case. Handled cases return, and any other name falls through to the plugin hook
        /// with the original arguments.
        /// </summary>
        private void application_MarkerEvent(Microsoft.Office.Interop.Visio.Application app, int SequenceNum, string ContextString)
        {
            if (ActiveZenmerexDocument == null)
            {
                return;
            }
            LOG.Info(String.Format("[Application] Marker event {0}: {1}", SequenceNum, ContextString));

            var parameters = Utilities.ParseContextString(ContextString);

            string marker = parameters["EVENT"].Split('.')[0];
            string eventName = parameters["EVENT"].Split('.')[1];
            if (eventName != null)
            {
                switch (eventName)
                {
                    case "Properties":
                        new PropertiesEdit().Execute(null);
                        return;
                    case "Select":
                        using(new OperationScope(OperationScope.ScopeType.None))
                        {
                            // SHAPEID must be a numeric Visio shape ID, since int.Parse throws on
                            // anything else; ItemFromID looks it up on the active page.
                            int intID = int.Parse(parameters["SHAPEID"]);
                            Microsoft.Office.Interop.Visio.Shape shape = Globals.Application.ActivePage.Shapes.ItemFromID[intID];
                            // Deselecting everything first makes the given shape the only selected
                            // one.
                            Globals.Application.ActiveWindow.DeselectAll();
                            Globals.Application.ActiveWindow.Select(shape, (short)Microsoft.Office.Interop.Visio.VisSelectArgs.visSelect);

                        }
                        return;
                    case "UpdateAlighmentBox":
                        {
                            int intID = int.Parse(parameters["SHAPEID"]);
                            Microsoft.Office.Interop.Visio.Shape shape = Globals.Application.ActivePage.Shapes.ItemFromID[intID];
                        }
                        return;
                    case "ShapeAdded":
                        {
                            int intID = int.Parse(parameters["SHAPEID"]);
                            Microsoft.Office.Interop.Visio.Shape shape = Globals.Application.ActivePage.Shapes.ItemFromID[intID];
                            // A shape announced by marker refreshes the cache straight away rather
                            // than through the idle flag.
                            ActivePageController.UpdateCache();
                        }
                        return;
                    case "Command":
                        // An empty SELECTION keeps the current selection. Otherwise the first
                        // shape found replaces the selection and later ones are added, and IDs
                        // with no Zenmerex shape are skipped.
                        if (parameters["SELECTION"] != "")
                        {
                            bool clear = true;
                            foreach (string sID in parameters["SELECTION"].Split(';'))
                            {
                                RalraRa.Shapes.ZenmerexShape vShape = ActivePageController.GetVascoShape(sID);
                                if (vShape == null)
                                {
                                    continue;
                                }
                                vShape.Shape.Select(clear);
                                clear = false;
                            }
                        }

                        // The marker string names the command type, so only concrete ICommand
                        // classes are created; anything else ends the event here, reported as
                        // finished so that the queue waiting on it goes on.
                        Type commandType = Type.GetType(Utilities.DecodeFrom64(parameters["COMMAND"]), false);
                        if (commandType == null || !commandType.IsClass || commandType.IsAbstract || !typeof(ICommand).IsAssignableFrom(commandType))
                        {
                            LOG.Info("[Application] Marker event command type not accepted");
                            Events.FireMarkerEventFinished(SequenceNum);
                            return;
                        }

                        // Stays null when TYPE decodes to an empty string, so the command is
                        // checked and run with no parameter.
                        object command_parameter = null;
                        string typeString = Utilities.DecodeFrom64(parameters["TYPE"]);
                        if (typeString != "")
                        {
                            Type parameterType = Type.GetType(typeString, false);
                            if (!IsCommandParameterType(parameterType, commandType))
                            {
                                LOG.Info("[Application] Marker event parameter type not accepted");
                                Events.FireMarkerEventFinished(SequenceNum);
                                return;
                            }

                            // Only a type that passed IsCommandParameterType reaches the
                            // XmlSerializer, which reads the PARAM text decoded from base64.
                            XmlSerializer serializer = new XmlSerializer(parameterType);
                            using (StringReader reader = new StringReader(Utilities.DecodeFrom64(parameters["PARAM"])))
                            {
                                command_parameter = serializer.Deserialize(reader);
                            }
                        }
                        // Activator needs a public parameterless constructor. The cast cannot
                        // yield null, because the type was checked above as a concrete ICommand
                        // class.
                        ICommand command = Activator.CreateInstance(commandType) as ICommand;
                        // A command that refuses its parameter is skipped without notice, but it
                        // is still reported finished below.
                        if (command.CanExecute(command_parameter))
                        {
                            command.Execute(command_parameter);
                        }
                        Events.FireMarkerEventFinished(SequenceNum);
                        return;
                    // NUM carries the sequence number of an earlier marker event, and the queue
                    // marks that entry as processed.
                    case "MarkerEventFinished":
                        int finishedSequenceNum = int.Parse(parameters["NUM"]);
                        ZenmerexMarkerEventQueue.Instance.FireMarkerEventProcessed(finishedSequenceNum);
                        return;
                    default:
                        break;
                }
            }

            // Reached only for event names not handled above.
            plugin_OnPluginMarkerOpen(app, SequenceNum, ContextString);
        }

        /// <summary>
        /// Decides which types a marker command may deserialize its parameter into. Arrays are
        /// judged by their element type recursively, so int[][] reduces to int. Primitives, string,
        /// decimal, DateTime and core-library enums pass, and any other generic type fails. Every
        /// other type passes only if it is defined in this add-in's assembly, in ModelBase's
        /// assembly or in the command's own assembly, so an enum from this add-in fails the first
        /// test but passes the last.
        /// </summary>
        private static bool IsCommandParameterType(Type type, Type commandType)
        {
            if (type == null)
            {
                return false;
            }
            if (type.IsArray)
            {
                return IsCommandParameterType(type.GetElementType(), commandType);
            }
            // && binds tighter than ||, so the core-library assembly test applies only to the enum
            // case.
            if (type.IsPrimitive || type.IsEnum && type.Assembly == typeof(object).Assembly || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime))
            {
                return true;
            }
            if (type.IsGenericType)
            {
                return false;
            }
            Assembly assembly = type.Assembly;
            return assembly == typeof(ZenmerexAddIn).Assembly
                || assembly == typeof(ModelBase).Assembly
                || assembly == commandType.Assembly;
        }

        /// <summary>
        /// Acts only on shapes whose names start with one of the five listed Vasco prefixes, and
        /// only on changes to PinX or PinY, the cells that hold a shape's position.
        /// </summary>
        private void CheckForPendingMoves(Microsoft.Office.Interop.Visio.Cell cell, Microsoft.Office.Interop.Visio.Shape shape)
        {
            if (shape.Name.StartsWith("Vasco.Process") ||
                        shape.Name.StartsWith("Vasco.InternalFlow") ||
                        shape.Name.StartsWith("Vasco.Buffer") ||
                        shape.Name.StartsWith("Vasco.Inventory") ||
                        shape.Name.StartsWith("Vasco.Supermarket")
                        )
            {
                // become move pending
                if (cell.Name == "PinX" || cell.Name == "PinY")
                {
                    // The mode switch happens at once, while the cache refresh is left to the next
                    // idle call through the pending flag; the moved shape is then announced on the
                    // active document.
                    ActiveZenmerexDocument.Mode = VascoDocument.ModeType.DesignMode;
                    _PendingUpdateCache = true;
                    Globals.VascoAddIn.ActiveZenmerexDocument.FireVascoShapeMoved(shape.ZenmerexShape());
                }
            }
        }

        /// <summary>
        /// Both checks can fire for one cell: a Vasco shape nested in a Vasco group is checked on
        /// its own and as part of its group.
        /// </summary>
        private void application_CellChanged(Microsoft.Office.Interop.Visio.Cell Cell)
        {
            if (ActiveZenmerexDocument == null)
            {
                return;
            }
            if (Cell.Shape is Microsoft.Office.Interop.Visio.Shape)
            {
                if(Cell.Shape.Name.StartsWith("Vasco."))
                {
                    CheckForPendingMoves(Cell, Cell.Shape);
                }
                // Cells of sub-shapes inside a Vasco group count as moves of the group.
                if (Cell.Shape.Parent is Microsoft.Office.Interop.Visio.Shape && ((Microsoft.Office.Interop.Visio.Shape)Cell.Shape.Parent).Name.StartsWith("Vasco."))
                {
                    CheckForPendingMoves(Cell, (Microsoft.Office.Interop.Visio.Shape)Cell.Shape.Parent);
                }
            }
        }

        private void application_MasterAdded(Microsoft.Office.Interop.Visio.Master Master)
        {
            if (ActiveZenmerexDocument == null)
            {
                return;
            }
        }

        /// <summary>
        /// Every deleted shape is passed to the page controller, whether it is a Zenmerex shape or
        /// not; only names starting with Vasco. also request the design-mode switch at the next
        /// idle call.
        /// </summary>
        private void application_BeforeShapeDelete(Microsoft.Office.Interop.Visio.Shape shape)
        {
            if (ActiveZenmerexDocument == null)
            {
                return;
            }
            if (shape.Name.StartsWith("Vasco."))
            {
                _PendingSwitchToDesignMode = true;
            }
            LOG.Info("[ZENMEREX::Deleted] " + $"Id={shape.ID}, Name={shape.Name}");
            ActivePageController.DeleteShape(shape);
        }

        /// <summary>
        /// Any change to a Zenmerex shape refreshes the page controller cache immediately.
        /// </summary>
        private void application_ShapeChanged(Microsoft.Office.Interop.Visio.Shape shape)
        {
            if (ActiveZenmerexDocument == null)
            {
                return;
            }
            if (Utilities.IsVascoShape(shape))
            {
                ActivePageController.UpdateCache();
            }
        }

        /// <summary>
        /// Sorts new shapes into three paths. A copied Zenmerex shape gets a fresh ID and a model
        /// copied from the original. A second Supplier is removed. A shape dropped under one of the
        /// listed base names is wrapped by ShapeFactory and added to the page.
        /// </summary>
        private void application_ShapeAdded(Microsoft.Office.Interop.Visio.Shape shape)
        {
            if (ActiveZenmerexDocument == null)
            {
                return;
            }
            if (Utilities.IsVascoCopiedShape(shape))
            {
                // Keeps the first three dot-separated parts of the copy's name to find the
                // original's model; for a name "A.B.C.D" that is "A.B.C", and the new ID is then
                // generated from "B".
                string old_ID = shape.Name.Split('.')[0] + "." + shape.Name.Split('.')[1] + "." + shape.Name.Split('.')[2];
                ModelBase old_model = Globals.VascoAddIn.ActivePageController.GetVascoModel(old_ID);
                // The rename must come after old_ID is read, since old_ID is taken from the copy's
                // current name.
                shape.Name = Utilities.GenerateVascoId(shape.Name.Split('.')[1]);
                // The new model is built and its local calculations set up before CopyFrom fills
                // it from the original. It is then written into the shape, and the shape is added
                // to the page controller.
                ModelBase model = Utilities.createVSMDataModel(shape, Globals.VascoAddIn.ActivePageController.Model);
                model.SetupLocalCalculations();

                RalraRa.Shapes.ZenmerexShape zenmerexShape = Utilities.createVSMShape(shape);
                model.CopyFrom(old_model, true);
                zenmerexShape.Model = model;
                model.Serialize(zenmerexShape.Shape);
                ActivePageController.AddShape(zenmerexShape);
                return;
            } else if(shape.Name == "Supplier")
            {
                // Scans the active page for a shape already named with the SupplierModel prefix;
                // the new shape still has the plain name Supplier, so it does not match itself.
                // Finding one shows a message and deletes the new shape.
                foreach(object pageShape in Globals.Application.ActivePage.Shapes)
                {
                    if(((Microsoft.Office.Interop.Visio.Shape)pageShape).Name.StartsWith("Vasco.SupplierModel."))
                    {
                        System.Windows.MessageBox.Show("VSM diagram already contains a supplier!");
                        shape.DeleteEx((short) Microsoft.Office.Interop.Visio.VisDeleteFlags.visDeleteNormal);
                        return;
                    }
                }
            }
            // A Supplier that passed the check above also reaches here.
            if (shape.Name == "Process" ||
              shape.Name == "Buffer" ||
              shape.Name == "Inventory" ||
              shape.Name == "Customer" ||
              shape.Name == "InternalFlow" ||
              shape.Name == "Supermarket" ||
              shape.Name == "ExternalFlow" ||
              shape.Name == "Supplier")
            {
                _PendingSwitchToDesignMode = true;
                LOG.Info("[ZENMEREX::ShapeAdded] " + $"Id={shape.ID}, Name={shape.Name}");
                RalraRa.Shapes.ZenmerexShape zenmerexShape = null;
                using (new OperationScope(OperationScope.ScopeType.None))
                {
                    zenmerexShape = ShapeFactory.Create(shape);
                    if (zenmerexShape != null)
                    {

                       ActivePageController.AddShape(zenmerexShape);
                    }
                }
                // Raised after the OperationScope closes, with whatever ShapeFactory.Create
                // returned.
                Globals.VascoAddIn.ActiveZenmerexDocument.FireVascoModelCreated(zenmerexShape);
            }

        }

        private void application_PageChanged(Microsoft.Office.Interop.Visio.Page Page)
        {
            if (ActiveZenmerexDocument == null)
            {
                return;
            }
        }

        private void application_SelectionChanged(Microsoft.Office.Interop.Visio.Window Window)
        {
            if (ActiveZenmerexDocument == null)
            {
                return;
            }

            // The property pane shows only a single selected Zenmerex shape; any other count clears
            // it.
            if (Window.Selection.Count == 1)
            {
                // Visio selections are indexed from 1, so Selection[1] is the only selected shape.
                // A single shape that is not a Zenmerex shape leaves the pane unchanged.
                string modelName;
                Microsoft.Office.Interop.Visio.Shape shape = Window.Selection[1];
                if (Utilities.IsVascoShape(Window.Selection[1], out modelName))
                {
                    ModelBase model = ActivePageController.GetVascoModel(Window.Selection[1].Name);
                    PropertiesFormHelper.ResetTabs(Globals.ActivePropertyTabs);

                    // The tabs are reset before the new view model is set. The customer shift tab
                    // is then added for customer models, plugins are told the form opened, and the
                    // alignment box is updated for the shape.
                    PropertiesFormHelper.ViewModel = new ViewModelBase(model);

                    if(model is CustomerModel)
                        PropertiesFormHelper.AddCustomerShiftModelTab(model as CustomerModel);
                    plugin_TriggerOnPropertiesFormOpenEvent(model);

                    Events.FireUpdateAlignmentBoxEvent(shape);
                }
            }
            else
            {
                PropertiesFormHelper.ResetTabs(Globals.ActivePropertyTabs);
                PropertiesFormHelper.ViewModel = null;
            }
        }

        private void application_SelectionAdded(Microsoft.Office.Interop.Visio.Selection Selection)
        {
            if (ActiveZenmerexDocument == null)
            {
                return;
            }
        }

        private void application_WindowTurnedToPage(Microsoft.Office.Interop.Visio.Window Window)
        {
            LOG.Info("application_WindowTurnedToPage");
        }

        /// <summary>
        /// For a new Zenmerex document, loads the core stencil from the Template folder next to the
        /// assembly; the Replace removes any file:\ prefix still left in the path.
        /// </summary>
        private void application_DocumentCreated(Microsoft.Office.Interop.Visio.Document doc)
        {
            LOG.Info("application_DocumentCreated");
            if (Utilities.IsVascoDocument(doc))
            {
                string Path = Globals.VascoAddIn.AssemblyPath + @"Template\CoreStencil.vss";
                Path = Path.Replace(@"file:\", "");
                Utilities.StencilDocuments.LoadStencil(Path, "ZENMEREX", false);
            }

        }

        /// <summary>
        /// Loads the stencil in the same way as for a created document.
        /// </summary>
        private void Application_DocumentOpened(Microsoft.Office.Interop.Visio.Document doc)
        {
            if (Utilities.IsVascoDocument(doc))
            {
                string Path = Globals.VascoAddIn.AssemblyPath + @"Template\CoreStencil.vss";
                Path = Path.Replace(@"file:\", "");
                Utilities.StencilDocuments.LoadStencil(Path, "ZENMEREX", false);
            }
        }

        /// <summary>
        /// Closing a Zenmerex document closes the property form and all stencils, and clearing
        /// ActiveZenmerexDocument unsubscribes the Visio events.
        /// </summary>
        private void application_BeforeDocumentClose(Microsoft.Office.Interop.Visio.Document doc)
        {
            if (Utilities.IsVascoDocument(doc))
            {
                PropertiesFormHelper.Close();
                Utilities.StencilDocuments.CloseAll();
                ActiveZenmerexDocument = null;
            }
        }

        /// <summary>
        /// Before anything changes, the currently active Zenmerex document is serialized, so the
        /// data of the window being left is written to its page. A Zenmerex window then gets a
        /// VascoDocument, created if none exists, and is attached when its document differs from
        /// the one already attached. Any other window clears the active document and unsubscribes
        /// the events.
        /// </summary>
        private void Application_WindowActivated(Microsoft.Office.Interop.Visio.Window Window)
        {
            if(ActiveZenmerexDocument != null)
            {
                serializeData();
            }
            if (Utilities.IsVascoDocument(Window.Document))
            {
                if (ActiveZenmerexDocument == null)
                {
                    // Creating the document here goes through the setter, which subscribes the
                    // Visio events.
                    ActiveZenmerexDocument = new VascoDocument();
                }
                if (!Object.ReferenceEquals(ActiveZenmerexDocument.Document, Window.Document))
                {
                    // Attaching before initialization finishes is deferred;
                    // AttachZenmerexDocument() with no argument later uses the stored window.
                    if (!IsInitialized)
                    {
                        DelayedAttachZenmerexDocument = Window;
                    }
                    else
                    {
                        AttachZenmerexDocument(Window);
                    }
                }
            } else
            {
                ActiveZenmerexDocument = null;
            }
        }

        /// <summary>
        /// Window stored by Application_WindowActivated while IsInitialized is false;
        /// AttachZenmerexDocument with no argument reads it and leaves it set.
        /// </summary>
        private Microsoft.Office.Interop.Visio.Window DelayedAttachZenmerexDocument = null;

        /// <summary>
        /// Attaches the given window's document to the active VascoDocument, or the stored delayed
        /// window when none is given; with neither it returns at once. The progress window is
        /// closed in the finally block, so it goes away even if Attach throws, and the exception
        /// still reaches the caller. Needs ActiveZenmerexDocument to be non-null.
        /// </summary>
        public void AttachZenmerexDocument(Microsoft.Office.Interop.Visio.Window Window = null)
        {
            if (Window == null)
            {
                if (DelayedAttachZenmerexDocument == null)
                {
                    return;
                }
                Window = DelayedAttachZenmerexDocument;
            }
            int left, top, width, height;
            Globals.Application.Window.GetWindowRect(out left, out top, out width, out height);
            ProgressForm progressForm = new ProgressForm(top + 20, left + 20, "Loading VSM...");
            progressForm.SetWPFOwner();
            progressForm.Show();
            try
            {
                ActiveZenmerexDocument.Attach(Window.Document, progressForm);
            }
            finally
            {
                progressForm.Close();
            }
            progressForm = null;
        }




        /// <summary>
        /// While false, Application_WindowActivated stores the window in
        /// DelayedAttachZenmerexDocument instead of attaching it.
        /// </summary>
        public bool IsInitialized { get; set; }

        

        /// <summary>
        /// Used by application_ShapeAdded to wrap dropped shapes; set only by the constructor.
        /// </summary>
        public IShapeFactory ShapeFactory { get; private set; }

        /// <summary>
        /// Stores the Visio add-in and the shape factory, publishes the Visio application through
        /// Globals.Application, which the Application property reads, and subscribes the
        /// application-level events last.
        /// </summary>
        public ZenmerexAddIn(Microsoft.Office.Interop.Visio.Application application, Microsoft.Office.Tools.AddInBase visioAddIn, IShapeFactory shapeFactory)
        {
            

            _VisioAddin = visioAddIn;
            ShapeFactory = shapeFactory;
            Globals.Application = application;
            SubscribeToApplicationEvents();
        }


        private void Application_Quit(object sender, EventArgs e)
        {
            FirePluginOnDocumentOpened();
        }
    }

    #endregion

}
