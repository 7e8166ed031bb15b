/*
 * These are xUnit tests that run the RalraRa add-in against a Visio Application object created in
 * the test process. The static constructor builds shared state once: it configures core fields and
 * writes and loads a stencil with four masters. It then opens a drawing marked with VASCO_VERSION,
 * installs a PageController built without its constructor, and detaches four add-in event
 * handlers. Each test then adds shapes through ShapeFactory and the page controller, and checks
 * models, glue, serialization, selection commands, data lines, workbook configuration,
 * marker-event commands or drawing. All tests share one page and the singletons Globals,
 * DataLineManager.Instance and Configuration.Instance, so they use their own data line ids and
 * config namespaces.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Input;
using Microsoft.Office.Interop.Visio;
using OfficeOpenXml;
using RalraRa;
using RalraRa.Config;
using RalraRa.Model.DataLines;
using RalraRa.Model.Serialization;
using RalraRa.Shapes;
using WelnoVex.Models;
using Xunit;

namespace VASCO.Tests
{
    /// <summary>
    /// Parameter object passed through Events.FireCommand; its Text is compared after the round
    /// trip.
    /// </summary>
    public class RecordedParameter
    {
        public string Text { get; set; }
    }

    /// <summary>
    /// Command whose Execute keeps the last parameter in a static field, so a test can inspect it
    /// after an asynchronous dispatch; CanExecute accepts anything.
    /// </summary>
    public class RecordCommand : ICommand
    {
        /// <summary>
        /// Static and overwritten on every Execute; the cast throws if the parameter is not a
        /// RecordedParameter.
        /// </summary>
        public static RecordedParameter Parameter;
        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => Parameter = (RecordedParameter)parameter;
    }

    /// <summary>
    /// RalraRa on the Visio stand-in: one add-in and one VASCO drawing for all tests, as Globals
    /// takes the add-in and the application once.
    /// </summary>
    public class RalraRaTests
    {
        /// <summary>
        /// Field initializers run before the static constructor body, so App and Dir exist when it
        /// starts.
        /// </summary>
        private static readonly Application App = new Application();
        private static readonly ZenmerexAddIn AddIn;
        /// <summary>
        /// Temporary folder for the stencil, the saved drawing and the workbooks; files from
        /// earlier runs are overwritten.
        /// </summary>
        private static readonly string Dir = Path.Combine(Path.GetTempPath(), "RalraRaTests");

        static RalraRaTests()
        {
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(Dir);
            TestConfig.Core();
            AddIn = new ZenmerexAddIn(App, null, new ShapeFactory());
            Globals.VascoAddIn = AddIn;
            // Lead is the only field put in the databox, with default 3, which the databox test
            // reads back as "3.0" through the "0.0" format.
            Field(typeof(SupplierModel), "Lead", "double", "3", true);
            Field(typeof(SupplierModel), "Name", "string", "", false);
            Field(typeof(ProcessModel), "ProcessName", "string", "", false);
            Field(typeof(ProcessModel), "ProcessNumber", "string", "", false);
            Field(typeof(BufferModel), "StorageNumber", "string", "", false);
            Field(typeof(ExternalFlowModel), "ExternalFlowNumber", "string", "", false);

            // Each master is a 1 × 0.5 shape pinned at its centre; OneD is -1 only for names
            // ending in "Flow", so ExternalFlow is a one-dimensional connector.
            string stencil = Path.Combine(Dir, "CoreStencil.vss");
            File.WriteAllText(stencil, "<Document>" + string.Concat(new[] { "Supplier", "Process", "Buffer", "ExternalFlow" }.Select(m =>
                $"<Master Name=\"{m}\" NameU=\"{m}\"><Shape ID=\"1\" Name=\"{m}\" OneD=\"{(m.EndsWith("Flow") ? -1 : 0)}\"><Cell N=\"Width\" F=\"1\"/><Cell N=\"Height\" F=\"0.5\"/>" +
                "<Cell N=\"LocPinX\" F=\"0.5\"/><Cell N=\"LocPinY\" F=\"0.25\"/></Shape></Master>")) + "</Document>");
            // The stencil is registered as "ZENMEREX", the name the other test class also passes
            // to DropShapeToPage.
            Utilities.StencilDocuments.LoadStencil(stencil, "ZENMEREX", false);

            var drawing = App.Documents.Add("");
            // The value is quoted because Visio cells take formulas, and a string literal needs
            // quotes.
            Utilities.SetShapeData(drawing.DocumentSheet, "VASCO_VERSION", "\"1.0\"");
            App.ActiveWindow.Activate();

            // PageController's constructor shows WPF message boxes, which Mono lacks, so the page
            // controller of the empty page is set up here as that constructor does.
            var pageController = (PageController)FormatterServices.GetUninitializedObject(typeof(PageController));
            foreach (var field in typeof(PageController).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                if (field.FieldType.GetConstructor(Type.EmptyTypes) != null)
                    field.SetValue(pageController, Activator.CreateInstance(field.FieldType));
            typeof(PageController).GetProperty("Page").SetValue(pageController, App.ActivePage);
            // The add-in's active document now holds this controller, which the Page property
            // below reads.
            typeof(VascoDocument).GetProperty("PageController").SetValue(AddIn.ActiveZenmerexDocument, pageController);
            // Mono's binder loads the members of the type a dynamic call is made in, once: for
            // PageController, whose members name WPF types, the first load fails.
            try { Microsoft.CSharp.RuntimeBinder.Binder.GetMember(0, "Model", typeof(PageController), null); }
            catch (FileNotFoundException) { }

            // Mono lacks WPF: the add-in's ShapeAdded, selection and save handlers open WPF
            // windows, and the cache update after a shape change makes dynamic calls in
            // PageController, whose constructor names a WPF window.
            foreach (var handler in new[] { "ShapeAdded:application_ShapeAdded", "WindowSelectionChanged:application_SelectionChanged", "ShapeChanged:application_ShapeChanged",
                "BeforeDocumentSaveAs:Application_BeforeDocumentSaveAs" })
            {
                // Each entry is "event:method". A delegate with the same target and method
                // compares equal to the subscribed one, so RemoveEventHandler detaches it.
                var e = typeof(Application).GetEvent(handler.Split(':')[0]);
                var method = typeof(ZenmerexAddIn).GetMethod(handler.Split(':')[1], BindingFlags.Instance | BindingFlags.NonPublic);
                e.RemoveEventHandler(App, Delegate.CreateDelegate(e.EventHandlerType, AddIn, method));
            }
        }

        /// <summary>
        /// A core field as the configuration workbook gives it.
        /// </summary>
        private static void Field(Type type, string id, string fieldType, string def, bool inDatabox)
        {
            var config = ModelBase.GetConfig(type, "Vasco");
            config.Fields[id] = new WelviDor.Config.VsmFieldDefinition(config)
            {
                Id = id, Type = fieldType, Unit = "d", Default = def, LocalC = "", GraphC = "", DefaultC = "", ValueRangeC = "", IsVisible = true,
                Databox = new WelviDor.Config.DataBoxFieldDefinition { AvailableInDatabox = inDatabox, Label = id, Format = "0.0" }
            };
        }

        /// <summary>
        /// Read on each use, so it follows whatever controller is installed on the active document.
        /// </summary>
        private static PageController Page => AddIn.ActivePageController;

        /// <summary>
        /// Creates the shape at (x, y) and registers it with the page controller, so the page model
        /// and graph know it.
        /// </summary>
        private static ZenmerexShape Add(Type modelType, double x, double y)
        {
            var shape = Globals.ShapeFactory.Create(modelType, x, y);
            Page.AddShape(shape);
            return shape;
        }

        [Fact]
        public void CreateDropsTheMasterAndBuildsModelDataboxAndGroup()
        {
            // Goes through ZenmerexShape.Create directly instead of Add, checking what creation
            // alone builds.
            var shape = ZenmerexShape.Create(typeof(SupplierModel), typeof(ZenmerexShape), 2, 6);

            Assert.StartsWith("Vasco.SupplierModel.", shape.Shape.Name);
            // The shape's name doubles as the model ID, which the serialization test relies on to
            // find the shape again.
            Assert.Equal(shape.Shape.Name, shape.Model.ID);
            Assert.IsType<SupplierModel>(shape.Model);
            Assert.Same(Page.Model, shape.Model.ZenmerexModel);
            Assert.Equal("Supplier", shape.Stencil.Master.NameU);
            Assert.Equal(2, shape.Shape.PinX(), 6);
            // CellExistsU returns -1, Visio's true, when the stencil shape has the connection
            // cell.
            Assert.Equal(-1, shape.Stencil.CellExistsU["Connections.ConnectionOut.X", 0]);
            Assert.StartsWith("Lead          3.0", shape.Shape.Shapes["Databox"].Shapes[1].Text);
        }

        [Fact]
        public void GluingAFlowToAStencilConnectsTheirNodes()
        {
            var process = Add(typeof(ProcessModel), 6, 6);
            var flow = Add(typeof(ExternalFlowModel), 5, 6);

            // Glues the flow's end to the process's in-connection; the page graph is then expected
            // to have an edge from flow to process.
            flow.Shape.CellsU["EndX"].GlueTo(process.Stencil.CellsU["Connections.ConnectionIn.X"]);

            Assert.Contains(process.Model, Page.Model.VSMGraph.getSuccessors<ModelBase>(flow.Model));
            Assert.False(Utilities.IsVascoDocument(null));
        }

        [Fact]
        public void ModelWrittenToShapeCellsReadsBackEqual()
        {
            var shape = Add(typeof(SupplierModel), 2, 8);
            // Dynamic view of the "Vasco" fields registered in the static constructor, so Lead and
            // Name exist here.
            dynamic fields = shape.Model.GetPropertiesByNamespace("Vasco");
            fields.Lead.Value = 7.25;
            // The embedded quotes check that the text survives being written into a cell formula
            // and read back.
            fields.Name.Value = "North \"A\"";
            fields.Name.IsVisible = false;

            // Writes the model to the shape's cells; createVSMDataModel then rebuilds a new model
            // from the shape found by its ID.
            shape.Model.Serialize(App.ActivePage);
            ModelBase read = Utilities.createVSMDataModel(App.ActivePage.Shapes[shape.Model.ID], Page.Model);

            dynamic readFields = read.GetPropertiesByNamespace("Vasco");
            Assert.IsType<SupplierModel>(read);
            Assert.Equal(shape.Model.ID, read.ID);
            Assert.Equal(7.25, (double)readFields.Lead.Value);
            Assert.Equal("North \"A\"", (string)readFields.Name.Value);
            Assert.True(readFields.Lead.IsVisible);
            // Lead keeps the configured visibility while Name's was set to false, so both
            // visibility states are shown to round-trip.
            Assert.False(readFields.Name.IsVisible);
        }

        [Fact]
        public void SelectingAShapeReEnablesTheSelectionCommands()
        {
            var command = new RalraRa.Commands.AddVsmShape();
            var serial = new RalraRa.Commands.AddVsmShape.AddVsmShapeCommandParameter { Position = RalraRa.Commands.AddVsmShape.AddVsmShapeCommandParameter.PositionType.Serial };
            var enabled = new List<bool>();
            // Records CanExecute for the Serial position each time the command raises
            // CanExecuteChanged.
            command.CanExecuteChanged += (sender, e) => enabled.Add(command.CanExecute(serial));
            var process = Add(typeof(ProcessModel), 4, 10);

            App.ActiveWindow.Select(process.Shape, (short)VisSelectArgs.visSelect);
            App.ActiveWindow.DeselectAll();

            // Exactly two notifications are expected: enabled after the selection, disabled after
            // DeselectAll.
            Assert.Equal(new[] { true, false }, enabled);
            Assert.False(new RalraRa.Commands.Test().CanExecute(null));
        }

        [Fact]
        public void StackedProcessesAreOrderedTopToBottomAndSupermarketsAreBuffers()
        {
            var lower = Add(typeof(ProcessModel), 12, 4);
            var upper = Add(typeof(ProcessModel), 12, 6);
            var supermarket = Globals.ShapeFactory.Create(typeof(BufferModel), 12, 8);
            // The buffer shape gets a SupermarketModel id before it is added, and must still be
            // listed among the BufferModel shapes.
            supermarket.Shape.Name = Utilities.GenerateVascoId("SupermarketModel");
            Page.AddShape(supermarket);

            // Both processes stand at x = 12; Visio's y grows upward, so upper (y = 6) is expected
            // before lower (y = 4) in their column.
            Assert.Equal(new[] { upper, lower }, Page.ProcessesEx.Single(c => c.Contains(lower)));
            Assert.Contains(supermarket, Page.GetShapes<BufferModel>());
        }

        [Fact]
        public void PageModelComesBackFromASavedDrawing()
        {
            // Order 7 and the names are the values compared after reopening.
            Page.Model.DataLinesVisible.Value.Add(new DataLineModel(Page.Model)
            {
                Visible = new PropertyModel<bool> { Name = "Visible", Value = true },
                DataLineId = new PropertyModel<string> { Name = "DataLineId", Value = "SavedLine" },
                Order = new PropertyModel<int> { Name = "Order", Value = 7 },
                Name = new PropertyModel<string> { Name = "Name", Value = "Saved line" }
            });

            // As the save handler writes the page before Visio saves the drawing.
            Page.Model.Serialize(App.ActivePage);
            string file = Path.Combine(Dir, "saved.vsdx");
            App.ActiveDocument.SaveAs(file);
            // A second Application opens the saved file, so the read goes through the file and not
            // the first document.
            var reopened = new Application();
            reopened.Documents.Open(file);
            var read = new RalraRa.Models.PageModel();
            VisioShapeSerialization.Deserialize(reopened.ActivePage.PageSheet, read);

            var line = read.DataLinesVisible.Value.Single(l => l.DataLineId.Value == "SavedLine");
            Assert.True(line.Visible.Value);
            Assert.Equal(7, line.Order.Value);
            Assert.Equal("Saved line", line.Name.Value);
        }

        [Fact]
        public void ALineAddedAgainReachesThePagesOfALaterDrawing()
        {
            // first is created before any add and second between two adds of the same id; both
            // pages and the manager must hold the line exactly once.
            var first = new RalraRa.Models.PageModel();
            DataLineManager.Instance.AddDataLineToManager(new DataLine(App.ActivePage, "AgainLine", "Again"));
            var second = new RalraRa.Models.PageModel();
            DataLineManager.Instance.AddDataLineToManager(new DataLine(App.ActivePage, "AgainLine", "Again"));

            Assert.Single(second.DataLinesVisible.Value, l => l.DataLineId.Value == "AgainLine");
            Assert.Single(first.DataLinesVisible.Value, l => l.DataLineId.Value == "AgainLine");
            Assert.Single(DataLineManager.Instance.getDataLines(), l => l.DataLineID == "AgainLine");
        }

        [Fact]
        public void RemovingALineKeepsAnEntryWithoutOrder()
        {
            var page = new RalraRa.Models.PageModel();
            // This entry has no Order set; removing an unrelated line must leave it as the page's
            // only entry.
            page.DataLinesVisible.Value.Add(new DataLineModel(page) { DataLineId = new PropertyModel<string> { Name = "DataLineId", Value = "Unordered" } });
            var line = new DataLine(App.ActivePage, "RemovedLine", "Removed");
            DataLineManager.Instance.AddDataLineToManager(line);

            DataLineManager.Instance.RemoveDataLineFromManager(line);

            Assert.Equal("Unordered", page.DataLinesVisible.Value.Single().DataLineId.Value);
        }

        /// <summary>
        /// Parallel to SheetTypes: sheet i configures model type i, 11 pairs in all.
        /// </summary>
        private static readonly string[] Sheets = { "Process", "Buffer", "InternalFlow", "ExternalFlow", "Customer", "ShiftModels",
            "CustomerShiftModels", "Costs", "Global_Properties", "TransportationSystem", "Supplier" };
        private static readonly Type[] SheetTypes = { typeof(ProcessModel), typeof(BufferModel), typeof(InternalFlowModel), typeof(ExternalFlowModel),
            typeof(CustomerModel), typeof(PageShiftModel), typeof(CustomerShiftModel), typeof(CostsModel), typeof(GlobalProperties),
            typeof(TransportationSystemModel), typeof(SupplierModel) };

        /// <summary>
        /// A workbook with one field per sheet, named after the sheet; returns its SHA-256.
        /// </summary>
        private static string Workbook(string file, IEnumerable<string> sheets)
        {
            using (var package = new ExcelPackage())
            {
                foreach (var name in sheets)
                {
                    var sheet = package.Workbook.Worksheets.Add(name);
                    sheet.Cells["A1"].Value = "Model";
                    sheet.Cells["A2"].Value = "Id";
                    // The assertions tie "h" to Unit, "2" to Default and "Times" to the property
                    // form category, read back numbered as "1. Times".
                    var row = new object[] { name + "Field", "double", "h", "2", "False", "", "", "", "", "", "True", "False", "True", "F", "0.0", "Times", "Field", "0.00" };
                    for (int c = 0; c < row.Length; c++)
                        sheet.Cells[3, c + 1].Value = row[c];
                }
                package.SaveAs(new FileInfo(file));
            }
            return TestConfig.Hash(file);
        }

        [Fact]
        public void ConfigurationReadsEverySheetOfAWorkbookWithItsHash()
        {
            string file = Path.Combine(Dir, "config.xlsx");
            string hash = Workbook(file, Sheets);

            // Dropping the first character and appending "0" keeps the length but changes the
            // hash; Read must refuse and leave the namespace without fields.
            Assert.False(Configuration.Instance.Read(file, hash.Substring(1) + "0", "Config_Test", true));
            Assert.Empty(ModelBase.GetConfig(typeof(ProcessModel), "Config_Test").Fields);

            // With the matching hash, every sheet's field lands in the config of its mapped type.
            Assert.True(Configuration.Instance.Read(file, hash, "Config_Test", true));
            for (int i = 0; i < Sheets.Length; i++)
            {
                var field = (WelviDor.Config.VsmFieldDefinition)ModelBase.GetConfig(SheetTypes[i], "Config_Test").Fields[Sheets[i] + "Field"];
                Assert.Equal("h", field.Unit);
                Assert.Equal("2", field.Default);
                Assert.True(field.Databox.AvailableInDatabox);
                Assert.Equal("1. Times", field.PropertyForm.Category);
            }

            string lacking = Path.Combine(Dir, "lacking.xlsx");
            // Only the first 10 sheets are written, so "Supplier" is missing and the read fails
            // even though the hash matches.
            Assert.False(Configuration.Instance.Read(lacking, Workbook(lacking, Sheets.Take(10)), "Config_Lacking", true));
        }

        [Fact]
        public void FireCommandIsParsedBackToCommandSelectionAndParameter()
        {
            var markers = new List<string>();
            EApplication_MarkerEventEventHandler record = (app, sequenceNum, context) => markers.Add(context);
            App.MarkerEvent += record;
            var done = new AutoResetEvent(false);

            // Dispatch is deferred: the wait handle stays unset until App.Idle runs.
            Events.FireCommand(new[] { "Vasco.ProcessModel.a", "Vasco.BufferModel.b" }, typeof(RecordCommand).AssemblyQualifiedName, new RecordedParameter { Text = "a /B=c" }, done);
            Assert.False(done.WaitOne(0));
            App.Idle();
            App.MarkerEvent -= record;

            Assert.True(done.WaitOne(0));
            // The marker context holds the selection joined by ';' and the command type name in
            // base64.
            var command = Utilities.ParseContextString(markers.Single(m => m.Contains("/EVENT=Vasco.Command")));
            Assert.Equal("Vasco.ProcessModel.a;Vasco.BufferModel.b", command["SELECTION"]);
            Assert.Equal(typeof(RecordCommand).AssemblyQualifiedName, Utilities.DecodeFrom64(command["COMMAND"]));
            // The parameter text contains " /B=c", which looks like context syntax, yet arrives
            // unchanged.
            Assert.Equal("a /B=c", RecordCommand.Parameter.Text);

            // A type that is no command is refused, and still reported finished.
            Events.FireCommand(null, typeof(RecordedParameter).AssemblyQualifiedName, null, done);
            // The deferred handling runs on this idle call, after which done is set.
            App.Idle();
            Assert.True(done.WaitOne(0));
        }

        [Fact]
        public void DataLineIsDrawnOverARowOfProcesses()
        {
            var supplier = Add(typeof(SupplierModel), 1, 4);
            var p1 = Add(typeof(ProcessModel), 3, 4);
            var p2 = Add(typeof(ProcessModel), 5, 4);
            var end = Add(typeof(BufferModel), 8, 4);
            var dataLine = new DataLine(App.ActivePage, "TestLine", "Test")
            {
                Path = new List<ModelBase> { supplier.Model, p1.Model, p2.Model, new InternalFlowModel(Page.Model), end.Model }
            };

            // The assertion below ties the first argument to how far the line runs past the last
            // shape's left edge: end.Left() + 2.
            dataLine.Draw(2, 2.4);

            // A line from the supplier to each process and a dip under it, a line on to the last
            // shape, the end tick and the summary line.
            var line = App.ActivePage.Shapes["TestLine"];
            // Two pieces for each of the two processes, plus the line to the end, the tick and the
            // summary: 2 + 2 + 1 + 1 + 1 = 7.
            Assert.Equal(7, line.Shapes.Count);
            Assert.Equal(supplier.Shape.Left(), line.Left(), 6);
            Assert.Equal(end.Shape.Left() + 2, line.Right(), 6);
        }
    }
}
