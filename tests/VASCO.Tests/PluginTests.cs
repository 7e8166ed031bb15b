/*
 * Runs the plug-in cases in a second application domain. Each xUnit fact asks the Runner proxy
 * there to invoke one PluginCases method by name, and any failure text that comes back fails the
 * fact. The domain is made once, so the PluginCases static constructor also runs once for all
 * cases. It builds the add-in, registers field definitions, writes and loads a three-master
 * stencil and opens a drawing. Each case gets a new PluginCases, whose constructor installs a
 * fresh page controller and builds the shapes and graph nodes the cases check. Set writes field
 * values, converting ints and seconds as the fields need.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using AdvancedVascoPlugin.Model;
using AdvancedVascoPlugin.Visio;
using Microsoft.Office.Interop.Visio;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using OfficeOpenXml;
using RalraRa;
using RalraRa.Config;
using RalraRa.Plugins;
using RalraRa.Shapes;
using WelnoVex.Data;
using WelnoVex.Graph;
using WelnoVex.Models;
using WelnoVex.Plugin;
using Xunit;

namespace VASCO.Tests
{
    /// <summary>
    /// The plug-ins on an add-in of their own, in an application domain of its own (RalraRa's Globals
    /// take one add-in per domain), each case on a page of its own: supplier, process 10, buffer,
    /// process 20 and an end buffer in a row, with flows and a customer in the graph.
    /// </summary>
    public class PluginTests
    {
        /// <summary>
        /// Lives in the second domain; as a MarshalByRefObject the caller holds a proxy, so Run
        /// executes there and only its string result crosses back.
        /// </summary>
        public class Runner : MarshalByRefObject
        {
            /// <summary>Runs one case; gives its failure, or null.</summary>
            public string Run(string name)
            {
                try
                {
                    // A new PluginCases per case, so its constructor builds new shapes and a new
                    // page controller; an unknown name makes GetMethod return null, and the
                    // resulting NullReferenceException is caught and returned like any failure.
                    typeof(PluginCases).GetMethod(name).Invoke(new PluginCases(), null);
                    return null;
                }
                catch (Exception e)
                {
                    // Invoke wraps the case's exception in a TargetInvocationException, so the
                    // inner one is reported; text, not the exception object, goes back across the
                    // domain boundary.
                    return (e.InnerException ?? e).ToString();
                }
            }
        }

        /// <summary>
        /// Lazy, so the domain is created on the first fact and reused by all the others.
        /// </summary>
        private static readonly Lazy<Runner> Domain = new Lazy<Runner>(() =>
        {
            var setup = AppDomain.CurrentDomain.SetupInformation;
            // The new domain loads from the test assembly's folder, without shadow copies.
            setup.ApplicationBase = Path.GetDirectoryName(new Uri(typeof(Runner).Assembly.CodeBase).LocalPath);
            setup.ShadowCopyFiles = "false";
            // Returns a proxy to a Runner created inside the new domain.
            return (Runner)AppDomain.CreateDomain("VASCO plug-ins", null, setup).CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
        });

        private static void Run(string name)
        {
            string failure = Domain.Value.Run(name);
            // Failing with the text keeps the case's stack trace in the report.
            if (failure != null)
                throw new Xunit.Sdk.XunitException(failure);
        }

        [Fact] public void KpiBoxShowsThePageFiguresInCalculationMode() => Run(nameof(PluginCases.Kpi));
        [Fact] public void ObcChartHasABarPerProcessOfTheCriticalPathAndFollowsChanges() => Run(nameof(PluginCases.Obc));
        [Fact] public void LeadTimeLineIsLabelledFromTheCriticalPath() => Run(nameof(PluginCases.LeadTime));
        [Fact] public void DrawStencilOpensAndClosesItsStencil() => Run(nameof(PluginCases.DrawStencil));
        [Fact] public void AdvancedRefusesWithoutLicenceAndImportsTheMaterialListAndAddsItsLines() => Run(nameof(PluginCases.Advanced));
    }

    public class PluginCases
    {
        /// <summary>
        /// One add-in shared by all cases in this domain.
        /// </summary>
        private static readonly ZenmerexAddIn AddIn;
        /// <summary>
        /// Built by each constructor: supplier, process 10, buffer, process 20 and end buffer, left
        /// to right.
        /// </summary>
        private readonly ZenmerexShape s, p1, b1, p2, end;

        static PluginCases()
        {
            var app = new Application();
            AddIn = new ZenmerexAddIn(app, null, new ShapeFactory());
            // Registered globally, so code reaching the add-in through Globals finds this one.
            Globals.VascoAddIn = AddIn;
            TestConfig.Core();
            // Each entry is model, field and optional type: two words give a double, t gives a
            // ZenmerexTimeSpan, any other third word names the type.
            foreach (var f in new[] { "Process ProcessNumber string", "Process ProcessTime t", "Process ProcessTimeFD", "Process ProductionOperators", "Process LogisticsOperators",
                "Process UtilisationProcess", "Process ATT t", "Process CTT t", "Process CycleTime t", "Process ListShiftModel LIST_ShiftModel", "Buffer StorageNumber string",
                "Buffer ProductionOperators", "Buffer LogisticsOperators", "Buffer UtilisationBuffer", "Buffer RangeOfBuffer", "Buffer PartIdentifier string",
                "InternalFlow ProductionOperators", "InternalFlow LogisticsOperators", "InternalFlow UtilisationInternalFlow", "Customer NetDemandPerDay",
                "PageShift ShiftModelID string", "PageShift ShiftsPerDay", "GlobalProperties CriticalPath VSMPath" })
            {
                var w = f.Split(' ');
                // Process gives WelnoVex.Models.ProcessModel; GlobalProperties is used as it
                // stands.
                var config = ModelBase.GetConfig(typeof(ModelBase).Assembly.GetType("WelnoVex.Models." + w[0] + (w[0] == "GlobalProperties" ? "" : "Model")), "Vasco");
                string type = w.Length < 3 ? "double" : w[2] == "t" ? "ZenmerexTimeSpan" : w[2];
                // Every field has unit s; defaults are 2 for ShiftsPerDay, empty for strings and 0
                // otherwise, so Process ProcessTime t becomes a ZenmerexTimeSpan field defaulting
                // to 0 and PageShift ShiftsPerDay a double defaulting to 2.
                config.Fields[w[1]] = new WelviDor.Config.VsmFieldDefinition(config) { Id = w[1], Type = type, Unit = "s", Default = w[1] == "ShiftsPerDay" ? "2" : type == "string" ? "" : "0",
                    LocalC = "", GraphC = "", DefaultC = "", ValueRangeC = "", IsVisible = true, Databox = new WelviDor.Config.DataBoxFieldDefinition() };
            }

            string stencil = Path.Combine(Path.GetTempPath(), "PluginTests.vss");
            // Only Supplier, Process and Buffer masters, each 1 by 0.5 with its pin at the centre;
            // customers and flows are made below as graph nodes, never as shapes.
            File.WriteAllText(stencil, "<Document>" + string.Concat(new[] { "Supplier", "Process", "Buffer" }.Select(m =>
                $"<Master Name=\"{m}\" NameU=\"{m}\"><Shape ID=\"1\" Name=\"{m}\"><Cell N=\"Width\" F=\"1\"/><Cell N=\"Height\" F=\"0.5\"/>" +
                "<Cell N=\"LocPinX\" F=\"0.5\"/><Cell N=\"LocPinY\" F=\"0.25\"/></Shape></Master>")) + "</Document>");
            // Loaded under ZENMEREX, the same key ApiPluginTests swaps before creating shapes.
            Utilities.StencilDocuments.LoadStencil(stencil, "ZENMEREX", false);
            // A new drawing whose document sheet gets VASCO_VERSION 1.0, written as a quoted
            // formula string.
            Utilities.SetShapeData(app.Documents.Add("").DocumentSheet, "VASCO_VERSION", "\"1.0\"");
            app.ActiveWindow.Activate();
            // The add-in's ShapeAdded and selection handlers open WPF windows, which Mono lacks.
            foreach (var handler in new[] { "ShapeAdded:application_ShapeAdded", "WindowSelectionChanged:application_SelectionChanged" })
            {
                // Each entry splits into event name and add-in method; a delegate with the same
                // target and method matches the one the add-in attached, so RemoveEventHandler can
                // detach it.
                var e = typeof(Application).GetEvent(handler.Split(':')[0]);
                var method = typeof(ZenmerexAddIn).GetMethod(handler.Split(':')[1], BindingFlags.Instance | BindingFlags.NonPublic);
                e.RemoveEventHandler(app, Delegate.CreateDelegate(e.EventHandlerType, AddIn, method));
            }
        }

        public PluginCases()
        {
            // Created without running any PageController constructor; the loop gives each
            // non-public field whose type has a parameterless constructor a new instance, and the
            // other fields stay null or zero.
            var page = (PageController)FormatterServices.GetUninitializedObject(typeof(PageController));
            foreach (var field in typeof(PageController).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                if (field.FieldType.GetConstructor(Type.EmptyTypes) != null)
                    field.SetValue(page, Activator.CreateInstance(field.FieldType));
            typeof(PageController).GetProperty("Page").SetValue(page, Globals.Application.ActivePage);
            // VSM is built over page.Model, so it relies on the fields filled above.
            typeof(PageController).GetProperty("VSM").SetValue(page, new VsmCalculation(page.Model));
            // Attaches the new controller to the active document; WithoutPage clears this same
            // property.
            typeof(VascoDocument).GetProperty("PageController").SetValue(AddIn.ActiveZenmerexDocument, page);

            s = Add(typeof(SupplierModel), 1);
            // Name and value pairs; process 10 gets 60 s process time, 60 s ATT, 50 s CTT and 30 s
            // cycle time.
            p1 = Add(typeof(ProcessModel), 3, "ProcessNumber", "10", "ProcessTime", 60, "ProcessTimeFD", 1, "ProductionOperators", 2, "LogisticsOperators", 1,
                "UtilisationProcess", 0.5, "ATT", 60, "CTT", 50, "CycleTime", 30);
            // null selects ShiftModel_2 in p1's shift model list.
            Set(p1.Model, "ListShiftModel", null);
            b1 = Add(typeof(BufferModel), 5, "LogisticsOperators", 1, "UtilisationBuffer", 0.5, "RangeOfBuffer", 3, "PartIdentifier", "A");
            p2 = Add(typeof(ProcessModel), 7, "ProcessNumber", "20", "ProcessTime", 30, "ProcessTimeFD", 0.5, "ProductionOperators", 1,
                "UtilisationProcess", 1, "ATT", 60, "CTT", 50, "CycleTime", 60);
            end = Add(typeof(BufferModel), 9);
            // Four transports and one customer exist as graph nodes only, with no shape on the
            // page.
            var flows = Enumerable.Range(0, 4).Select(i => Node(new InternalFlowModel(page.Model))).ToList();
            Set(Node(new CustomerModel(page.Model)), "NetDemandPerDay", 90);
            // Critical path through every node in order: supplier, flow, process 10, flow, buffer,
            // flow, process 20, flow, end buffer.
            Set(page.Model.GlobalProperties, "CriticalPath", new VSMPath { s.Model, flows[0], p1.Model, flows[1], b1.Model, flows[2], p2.Model, flows[3], end.Model });
            page.VSM.isValidVSMGraph();
        }

        private static PageController Page => AddIn.ActivePageController;

        /// <summary>
        /// values holds name and value pairs passed to Set; an odd count throws when values[i + 1]
        /// is read. Every shape is placed at y = 4.
        /// </summary>
        private static ZenmerexShape Add(Type modelType, double x, params object[] values)
        {
            var shape = Globals.ShapeFactory.Create(modelType, x, 4);
            Page.AddShape(shape);
            for (int i = 0; i < values.Length; i += 2)
                Set(shape.Model, (string)values[i], values[i + 1]);
            return shape;
        }

        private static ModelBase Node(ModelBase model)
        {
            // A new GUID each time, so node ids never repeat across cases.
            model.ID = Guid.NewGuid().ToString();
            Page.Model.VSMGraph.CreateNode(model.ID, model);
            return model;
        }

        /// <summary>
        /// A "Vasco" field's value; a time in seconds; null selects the page's second shift model.
        /// </summary>
        private static void Set(ModelBase model, string field, object value)
        {
            dynamic property = ((IDictionary<string, object>)model.GetPropertiesByNamespace("Vasco"))[field];
            // null selects ShiftModel_2; a time field gets a ZenmerexTimeSpan of that many
            // seconds, so 30 becomes 30 s; an int becomes a double, so 90 is stored as 90.0;
            // strings and paths pass unchanged.
            if (value == null)
                property.Value.SelectedItem.Value = "ShiftModel_2";
            else if (property is PropertyModel<ZenmerexTimeSpan>)
                property.Value = new ZenmerexTimeSpan(Convert.ToDouble(value));
            else
                property.Value = value is int i ? (double)i : (dynamic)value;
        }

        /// <summary>
        /// A new factory and ribbon menu on each call, so no two initialisations share them.
        /// </summary>
        private static VascoPluginVisioParameters Parameters() =>
            new VascoPluginVisioParameters { vascoAddIn = AddIn, factory = new Factory(), pluginMenu = new RibbonMenu() };

        private static string Label(Shape box, string row) => box.CellsU["Prop." + row].ResultStr[""];

        private static VascoDocument Document => AddIn.ActiveZenmerexDocument;

        /// <summary>Runs the action while the document has no page controller, as before a page is processed.</summary>
        private static void WithoutPage(Action action)
        {
            // The controller is put back in the finally block, so a throwing action still leaves
            // it for later checks.
            var page = Page;
            typeof(VascoDocument).GetProperty("PageController").SetValue(Document, null);
            try { action(); }
            finally { typeof(VascoDocument).GetProperty("PageController").SetValue(Document, page); }
        }

        public void Kpi()
        {
            var kpi = new KPIPlugin.KPIPlugin();
            kpi.Initialize(Parameters());
            var box = Page.GetInfoBox("KPIPlugin_Info");
            Assert.Equal("VascoInfoBox.KPIPlugin_Info", box.Name);

            Document.Mode = VascoDocument.ModeType.CalculationMode;
            // Production 3 is the processes' operators, 2 + 1; total 4.5 adds the 1.5 logistics;
            // productivity 20 matches the demand 90 over those 4.5.
            Assert.Equal("4.5", Label(box, "totalEmployees"));
            Assert.Equal("3", Label(box, "productionEmployees"));
            Assert.Equal("1.5", Label(box, "logisticEmployees"));
            Assert.Equal("20", Label(box, "employeeProductivity"));
            Assert.Equal("50", Label(box, "flowRate"));
            // Lead time 3 is the buffer's range on the critical path; total production time 90 is
            // the process times 60 + 30 s.
            Assert.Equal("3", Label(box, "leadTime"));
            Assert.Equal("90", Label(box, "totalProductionTime"));
            Assert.Equal("[s]", Label(box, "totalProductionTimeUnit"));

            // A demand, a buffer range and a new critical path each recalculate their figures.
            Set(Page.VSM.Customers.First(), "NetDemandPerDay", 45);
            // Halving the demand to 45 halves the productivity: 45 / 4.5 = 10.
            Assert.Equal("10", Label(box, "employeeProductivity"));
            Set(b1.Model, "RangeOfBuffer", 5);
            Assert.Equal("5", Label(box, "leadTime"));
            Set(Page.Model.GlobalProperties, "CriticalPath", new VSMPath { p1.Model, p2.Model });
            // This path holds no buffer, so no range adds to the lead time.
            Assert.Equal("0", Label(box, "leadTime"));

            Document.Mode = VascoDocument.ModeType.DesignMode;
            kpi.Uninitialize();
            Assert.Null(Page.GetInfoBox("KPIPlugin_Info"));
            // Uninitialize also leaves the Plugin_KPI namespace with no properties.
            Assert.Empty((IDictionary<string, object>)Page.Model.GetPropertiesByNamespace("Plugin_KPI"));
            // Initialize and Uninitialize must also run without a page controller.
            WithoutPage(() => { kpi.Initialize(Parameters()); kpi.Uninitialize(); });
        }

        public void Obc()
        {
            var obc = new OBCPlugin.OBC();
            // Started before any page was processed, the plug-in has no chart for a mode change to rebuild.
            WithoutPage(() => obc.Initialize(Parameters()));
            // Switching mode both ways must not fail while there is no chart.
            Document.Mode = VascoDocument.ModeType.CalculationMode;
            Document.Mode = VascoDocument.ModeType.DesignMode;
            obc.Uninitialize();
            // Initialised again with a page, so the chart is built this time.
            obc.Initialize(Parameters());
            // One value per bar shape named OBC.Bar Chart…, read from its Prop.YamazumiBarChart_
            // cell for the row, in internal units.
            Func<string, double[]> bars = row => Page.GetInfoBox("OBCPlugin_Info").Shapes.Cast<Shape>()
                .Where(b => b.Name.StartsWith("OBC.Bar Chart")).Select(b => b.CellsU["Prop.YamazumiBarChart_" + row].ResultIU).ToArray();

            // VA matches cycle time over ATT in percent: 30 / 60 gives 50 for process 10, 60 / 60
            // gives 100 for process 20.
            Assert.Equal(new[] { 50.0, 100.0 }, bars("VA"));
            Assert.Equal(new[] { 50.0, 100.0 }, bars("APTT"));
            // ProcessID carries the process numbers 10 and 20.
            Assert.Equal(new[] { 10.0, 20.0 }, bars("ProcessID"));
            // A 30 s cycle for process 20 gives 30 / 60, so its bar falls to 50.
            Set(p2.Model, "CycleTime", 30);
            Assert.Equal(new[] { 50.0, 50.0 }, bars("VA"));
            // Freshly added processes have all times 0: their bars are 0.
            foreach (var field in new[] { "ATT", "CTT", "CycleTime" })
                foreach (var p in new[] { p1, p2 })
                    Set(p.Model, field, 0);
            Assert.Equal(new[] { 0.0, 0.0 }, bars("VA"));

            obc.Uninitialize();
            Assert.Null(Page.GetInfoBox("OBCPlugin_Info"));
        }

        public void LeadTime()
        {
            // A lead-time line drawn straight on the active page, without the plug-in.
            var line = new LeadTimeLine.LeadTimeLine(Globals.Application.ActivePage, "LeadTime_Plugin");
            line.Draw(2, 2.4);

            // Texts of the parts of the VASCO.LeadtimeLine group, in shape order.
            var texts = Globals.Application.ActivePage.Shapes["VASCO.LeadtimeLine"].Shapes.Cast<Shape>().Select(x => x.Text).ToList();
            // Along the critical path: 0 fd before process 10, its 60 s, the buffer's 3 fd,
            // process 20's 30 s, then the totals, with TPT 60 + 30 = 90 s; empty texts are
            // skipped.
            Assert.Equal(new[] { "0 fd", "60 s", "3 fd", "30 s", "LT: 3 fd\nTPT: 90 s" }, texts.Where(t => t != ""));
            dynamic summary = line.GetSummaryData();
            Assert.Equal(90.0, (double)summary.TotalProcessTime);
            line.Undraw();

            // Once the plug-in has removed its line, a new critical path does not draw it again.
            var plugin = new LeadTimeLine.LeadTimePlugin();
            plugin.Initialize(Parameters());
            // Registered and drawn again, so there is a live line when the plug-in is
            // uninitialised.
            RalraRa.Model.DataLines.DataLineManager.Instance.AddDataLineToManager(line);
            line.Draw(2, 2.4);
            plugin.Uninitialize();
            // The path change after Uninitialize is what the next check watches.
            Set(Page.Model.GlobalProperties, "CriticalPath", new VSMPath { p1.Model });
            Assert.DoesNotContain(Globals.Application.ActivePage.Shapes.Cast<Shape>(), x => x.Name == "VASCO.LeadtimeLine");
        }

        public void DrawStencil()
        {
            var plugin = new DrawStencilPlugin.DrawStencilPlugin();
            plugin.Initialize(Parameters());
            // Initialize registers the stencil under DrawStencil_Plugin with a Rectangle master.
            Assert.NotNull(Utilities.StencilDocuments["DrawStencil_Plugin"].Masters["Rectangle"]);
            plugin.Uninitialize();
            Assert.Null(Utilities.StencilDocuments["DrawStencil_Plugin"]);
            // Uninitialize drops the registration and closes VASCO-DrawStencil.vss.
            Assert.DoesNotContain(Globals.Application.Documents.Cast<Document>(), d => d.Name == "VASCO-DrawStencil.vss");
            // A document opened after that does not load the stencil again.
            AddIn.FirePluginOnDocumentOpened();
            Assert.Null(Utilities.StencilDocuments["DrawStencil_Plugin"]);
        }

        public void Advanced()
        {
            var plugin = new AdvancedPlugin();
            // With no licence entry, Initialize throws and leaves this message.
            Assert.Throws<PluginLicenseException>(() => plugin.Initialize(Parameters()));
            Assert.Equal("Plugin not included in current license.", plugin.StartupMessage);

            // Behind the licence check: the plug-in's workbook with its real hash, as the licence entry gives it.
            string config = Path.Combine(Configuration.PluginPath, "AdvancedVascoPlugin", "AdvancedConfig.xlsx");
            Assert.True(Configuration.Instance.Read(config, TestConfig.Hash(config), "Advanced_Plugin", true));
            // Recompiling the namespace builds the graph-calculation scripts the next two checks
            // expect.
            ModelBase.recompileNameSpace("Advanced_Plugin");
            Assert.NotNull(ModelBase.GetConfig(typeof(GlobalProperties), "Advanced_Plugin").Fields["LongestPath"].ScriptGraphCalculation);
            Assert.NotNull(ModelBase.GetConfig(typeof(ProcessModel), "Advanced_Plugin").Fields["CumulatedProductionProcessCosts"].ScriptGraphCalculation);

            // The licensed load is done, so Initialize goes on to the page and its data lines.
            typeof(AdvancedPlugin).GetField("configLoaded", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(plugin, true);
            // With configLoaded set, this call skips the licensed load and registers the data
            // lines, VASCO.EnergyLine among them.
            plugin.Initialize(Parameters());
            Assert.Contains("VASCO.EnergyLine", RalraRa.Model.DataLines.DataLineManager.Instance.getDataLines().Select(l => l.DataLineID));

            // The transport line's totals take the flows after the last process too: 5 m before process 10, 7 m after it.
            var lines = RalraRa.Model.DataLines.DataLineManager.Instance.getDataLines();
            // InitData is non-public, so it is called through reflection to build a line's data on
            // demand.
            var initData = typeof(RalraRa.Model.DataLines.DataLine).GetMethod("InitData", BindingFlags.Instance | BindingFlags.NonPublic);
            // The four transport nodes the constructor made, in the model's order.
            var flows = Page.Model.AllModels.OfType<InternalFlowModel>().ToList();
            ((dynamic)flows[0].GetPropertiesByNamespace("Advanced_Plugin")).EquipmentTransportDistance.Value = 5.0;
            ((dynamic)flows[1].GetPropertiesByNamespace("Advanced_Plugin")).EquipmentTransportDistance.Value = 7.0;
            dynamic global = Page.Model.GlobalProperties.GetPropertiesByNamespace("Advanced_Plugin");
            // The path passes flows[0] at 5 m and flows[1] at 7 m, the second after the last
            // process, so the total is 5 + 7 = 12.
            global.LongestPath.Value = new VSMPath { s.Model, flows[0], p1.Model, flows[1], end.Model };
            var transport = lines.OfType<AdvancedVascoPlugin.Visio.DataLines.TransportationLine>().Single();
            initData.Invoke(transport, null);
            Assert.Equal(12.0, (double)((dynamic)transport.GetSummaryData()).TotalDistance);

            // The cost line's handler on the page's CostLineChanged goes with its other observers.
            var cost = lines.OfType<AdvancedVascoPlugin.Visio.DataLines.CostLine>().Single();
            initData.Invoke(cost, null);
            cost.UnregisterObservers();
            // The event's backing field holds the handlers; null means none are left.
            var handlers = (Delegate)typeof(PropertyModel).GetField("PropertyChanged", BindingFlags.Instance | BindingFlags.NonPublic).GetValue((object)global.CostLineChanged);
            Assert.True(handlers == null || handlers.GetInvocationList().All(h => h.Target != cost));

            // The energy line built twice keeps its total: 2 kWh and 3 kWh make 5.
            foreach (var p in new[] { p1, p2 })
                p.Model.AddNewPropertyModelToModel("Vasco", new WelviDor.Config.VsmFieldDefinition(ModelBase.GetConfig(typeof(ProcessModel), "Vasco")) { Id = "ProcessName", Type = "string", Default = "" });
            ((dynamic)p1.Model.GetPropertiesByNamespace("Advanced_Plugin")).ElectricalIntensity.Value = 2.0;
            ((dynamic)p2.Model.GetPropertiesByNamespace("Advanced_Plugin")).ElectricalIntensity.Value = 3.0;
            var energy = lines.OfType<AdvancedVascoPlugin.Visio.DataLines.EnergyLine>().Single();
            initData.Invoke(energy, null);
            initData.Invoke(energy, null);
            Assert.Equal(5.0, (double)((dynamic)energy.GetSummaryData()).TotalEnergy);

            // Creates p1's material list, which the import then fills.
            typeof(AdvancedPlugin).GetMethod("InjectMaterialList", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, new object[] { p1.Model });
            var list = (List<MaterialListItem>)((dynamic)p1.Model.GetPropertiesByNamespace("Advanced_Plugin")).MaterialList.Value;
            // An item already holding M-1, so the import must update it rather than add a second.
            list.Add(new MaterialListItem());
            list[0].MaterialId.Value = "M-1";

            var book = new ExcelPackage();
            var sheet = book.Workbook.Worksheets.Add("List");
            // A header row, then two materials for process 10 and one for process 30, which no
            // shape has.
            var rows = new object[,] { { "Process", "Id", "Label", "Count", "Price", "Rate" }, { "10", "M-1", "Screw", 4, 0.25, 50 }, { "10", "M-2", "Nut", 2, 0.1, 100 }, { "30", "M-3", "Pin", 1, 1, 100 } };
            for (int r = 0; r < rows.GetLength(0); r++)
                for (int c = 0; c < rows.GetLength(1); c++)
                    sheet.Cells[r + 1, c + 1].Value = rows[r, c];
            // A new stream over the workbook's bytes on each call, so the importer can open it
            // more than once.
            Func<Stream> open = () => new MemoryStream(book.GetAsByteArray());
            typeof(AdvancedPlugin).GetMethod("ImportMaterialList", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(Func<Stream>) }, null).Invoke(plugin, new object[] { open });

            // M-1 is filled in and M-2 added; rates of 50 and 100 become 0.5 and 1; the process 30
            // row is left out.
            Assert.Equal(new[] { "M-1 Screw 4 0.25 0.5", "M-2 Nut 2 0.1 1" },
                list.Select(m => $"{m.MaterialId.Value} {m.MaterialLabel.Value} {m.Count.Value} {m.Prize.Value} {m.TakeRate.Value}"));
            plugin.Uninitialize();
            // Uninitialize removes the energy line from the manager.
            Assert.DoesNotContain("VASCO.EnergyLine", RalraRa.Model.DataLines.DataLineManager.Instance.getDataLines().Select(l => l.DataLineID));
        }
    }
}
