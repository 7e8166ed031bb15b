/*
 * These tests run the Sustainability plug-in on the add-in and drawing that RalraRaTests' static
 * constructor sets up. The static constructor adds Advanced_Plugin energy fields, turns the
 * customer's fields into databox-capable definitions, reads the plug-in workbook with its hash,
 * and runs the plug-in's AddFurtherModels through reflection. For each test the instance
 * constructor installs a fresh page controller, builds a flow graph over six shapes and
 * initializes a plug-in marked as loaded. Dispose uninitializes it and puts back the earlier
 * controller. F, G, Kpi and Item give dynamic access to the plug-in's fields, list items and
 * global KPI groups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Microsoft.Office.Interop.Visio;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using RalraRa;
using RalraRa.Config;
using RalraRa.Model.DataLines;
using RalraRa.Plugins;
using RalraRa.Shapes;
using SustainabilityPlugin.Core.Models;
using WelnoVex.Graph;
using WelnoVex.Models;
using Xunit;
using Plugin = SustainabilityPlugin.Visio.SustainabilityPlugin;

namespace VASCO.Tests
{
    /// <summary>
    /// The Sustainability plug-in on the add-in that RalraRaTests sets up, behind its licence check: its
    /// workbook is read with its real hash. Each test has a page of its own: supplier, processes 1 and 1b
    /// in one column, a buffer, process 2 and a customer, joined by flows.
    /// </summary>
    public class SustainabilityPluginTests : IDisposable
    {
        /// <summary>
        /// Namespace for the workbook read and for every field lookup below.
        /// </summary>
        private const string Ns = "Sustainability_Plugin";
        private static readonly ZenmerexAddIn AddIn;
        /// <summary>
        /// Controller active before the test, put back in Dispose so the shared drawing keeps its
        /// own page.
        /// </summary>
        private readonly PageController saved;
        private readonly ZenmerexShape p1, p1b, b1, p2;
        /// <summary>
        /// xUnit creates a class instance per test, so each test gets its own plug-in.
        /// </summary>
        private readonly Plugin plugin = new Plugin();

        static SustainabilityPluginTests()
        {
            // Runs RalraRaTests' static constructor at most once, whichever class runs first, so
            // Globals.VascoAddIn is set before it is read.
            RuntimeHelpers.RunClassConstructor(typeof(RalraRaTests).TypeHandle);
            AddIn = Globals.VascoAddIn;
            // The direct energy the energy line reads from the Advanced plug-in's process fields.
            var advanced = ModelBase.GetConfig(typeof(ProcessModel), "Advanced_Plugin");
            // Three double fields with default 0, which the energy line reads.
            foreach (var id in new[] { "ElectricityDirect", "CompressedAirDirect", "GasDirect" })
                advanced.Fields[id] = new WelviDor.Config.VsmFieldDefinition(advanced) { Id = id, Type = "double", Default = "0", LocalC = "", GraphC = "",
                    DefaultC = "", ValueRangeC = "", Databox = new WelviDor.Config.DataBoxFieldDefinition() };

            // A customer shape's databox reads each field's databox column, which a workbook always has.
            var customer = ModelBase.GetConfig(typeof(CustomerModel), "Vasco");
            // The list is taken first so the loop does not enumerate Fields while writing to it.
            foreach (var f in customer.Fields.Values.Where(f => !(f is WelviDor.Config.VsmFieldDefinition)).ToList())
                customer.Fields[f.Id] = new WelviDor.Config.VsmFieldDefinition(customer) { Id = f.Id, Type = f.Type, Default = f.Default, LocalC = "", GraphC = "",
                    DefaultC = "", ValueRangeC = "", IsVisible = f.IsVisible, Databox = new WelviDor.Config.DataBoxFieldDefinition() };

            string file = Path.Combine(Configuration.PluginPath, "SustainabilityPlugin", "SustainConfig.xlsx");
            // A failed assertion here fails the type initializer, and with it every test in this
            // class.
            Assert.True(Configuration.Instance.Read(file, TestConfig.Hash(file), Ns, true));
            var loader = new Plugin();
            // This instance only serves to run AddFurtherModels with the workbook path set; the
            // tests use other instances.
            typeof(Plugin).GetField("sustainFile", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(loader, file);
            typeof(Plugin).GetMethod("AddFurtherModels", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(loader, null);
            // Recompiled after the fields above were added, so models see them.
            ModelBase.recompileNameSpace(Ns);
        }

        public SustainabilityPluginTests()
        {
            saved = AddIn.ActivePageController;
            var page = (PageController)FormatterServices.GetUninitializedObject(typeof(PageController));
            foreach (var field in typeof(PageController).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                if (field.FieldType.GetConstructor(Type.EmptyTypes) != null)
                    field.SetValue(page, Activator.CreateInstance(field.FieldType));
            typeof(PageController).GetProperty("Page").SetValue(page, Globals.Application.ActivePage);
            // Beyond the setup in RalraRaTests, this controller also gets a VsmCalculation, which
            // the validity check and the KPI setup use.
            typeof(PageController).GetProperty("VSM").SetValue(page, new VsmCalculation(page.Model));
            // Installed before the first Add, which registers shapes with the active controller.
            SetPage(page);

            var s = Add(typeof(SupplierModel), 1, 4);
            p1 = Add(typeof(ProcessModel), 3, 4);
            p1b = Add(typeof(ProcessModel), 3, 6);
            b1 = Add(typeof(BufferModel), 5, 4);
            p2 = Add(typeof(ProcessModel), 7, 4);
            // The customer model is built on a shape dropped from the Supplier master, one of the
            // four masters in the loaded stencil.
            var c = Globals.ShapeFactory.Create(typeof(CustomerModel), 9, 4, Utilities.DropShapeToPage("Supplier", 9, 4, "ZENMEREX"), null);
            page.AddShape(c);
            // Odd slots are filled with flow nodes, so the graph is s → f1 → p1 → f3 → b1 → f5 →
            // p2 → f7 → c.
            var route = new[] { s.Model, null, p1.Model, null, b1.Model, null, p2.Model, null, c.Model };
            for (int i = 1; i < route.Length; i += 2)
            {
                route[i] = new InternalFlowModel(page.Model) { ID = Guid.NewGuid().ToString() };
                page.Model.VSMGraph.CreateNode(route[i].ID, route[i]);
            }
            for (int i = 1; i < route.Length; i++)
                page.Model.VSMGraph.ConnectNodes(route[i - 1].ID, route[i].ID);
            // p1b is joined between f1 and f3, parallel to p1.
            page.Model.VSMGraph.ConnectNodes(route[1].ID, p1b.Model.ID);
            page.Model.VSMGraph.ConnectNodes(p1b.Model.ID, route[3].ID);
            Assert.True(page.VSM.isValidVSMGraph().isValid());

            // Behind the check: the licensed load is done, so Initialize goes on to the page.
            typeof(Plugin).GetField("ConfigLoaded", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(plugin, true);
            // Each call gets a new Factory and RibbonMenu.
            plugin.Initialize(new VascoPluginVisioParameters { vascoAddIn = AddIn, factory = new Factory(), pluginMenu = new RibbonMenu() });
        }

        public void Dispose()
        {
            // Only an enabled plug-in is uninitialized.
            if (plugin.IsEnabled)
                plugin.Uninitialize();
            SetPage(saved);
        }

        private static void SetPage(PageController page) =>
            typeof(VascoDocument).GetProperty("PageController").SetValue(AddIn.ActiveZenmerexDocument, page);

        private static PageController Page => AddIn.ActivePageController;

        private static ZenmerexShape Add(Type modelType, double x, double y)
        {
            var shape = Globals.ShapeFactory.Create(modelType, x, y);
            Page.AddShape(shape);
            return shape;
        }

        /// <summary>
        /// Dynamic view of a model's plug-in fields. G fetches one field by id, Kpi the fields of
        /// the model held by a global group, and Item the fields of one list element.
        /// </summary>
        private static dynamic F(ModelBase model) => model.GetPropertiesByNamespace(Ns);

        private static dynamic G(ModelBase model, string id) => ((IDictionary<string, object>)model.GetPropertiesByNamespace(Ns))[id];

        private static dynamic Kpi(string group) => F(G(Page.Model.GlobalProperties, group).Value);

        private static dynamic Item(ModelBase process, string list, int index) => F(G(process, list).Value[index]);

        [Fact]
        public void PutsItsFieldsOnThePageAndItsLinesOnTheManagerAndRefusesWithoutLicenceEntry()
        {
            Assert.True(plugin.IsEnabled);
            Assert.Equal(new[] { "1st Primary", "2nd Primary", "3rd Primary" }, ((List<ResourceManagement>)F(p2.Model).PrimaryResources.Value).Select(r => (string)F(r).Id.Value));
            Assert.IsType<SustainProcess>(F(p1b.Model).ReutilizationRecovery.Value[5]);
            Assert.Equal("9. Transport", Item(p1.Model, "ReutilizationDisposal", 8).Id.Value);
            Assert.Equal(0.4, Kpi("CDE").Electricity.Value);
            Assert.Equal(0.0, F(b1.Model).Gas.Value);
            // Assert.Subset takes the superset first: the three line ids must be among the
            // manager's lines.
            Assert.Subset(new HashSet<string>(DataLineManager.Instance.getDataLines().Select(l => l.DataLineID)),
                new HashSet<string> { "VASCO.DisposalLine", "VASCO.SustainEnergyLine", "VASCO.SustainCostLine" });

            // A process drawn after loading gets its lists too.
            Assert.Equal("Solvents", Item(Add(typeof(ProcessModel), 11, 4).Model, "SecondaryResourcesWaste", 0).Id.Value);

            // A fresh plug-in has no ConfigLoaded set, so Initialize refuses it with the licence
            // message and leaves it disabled.
            var refused = new Plugin();
            refused.Initialize(new VascoPluginVisioParameters { vascoAddIn = AddIn, factory = new Factory(), pluginMenu = new RibbonMenu() });
            Assert.Equal("Plugin not included in current license.", refused.StartupMessage);
            Assert.False(refused.IsEnabled);
        }

        [Fact]
        public void KpisFollowTheirInputsInCalculationMode()
        {
            F(b1.Model).Current.Value = 1.0;
            F(b1.Model).CompressedAir.Value = 0.5;
            F(b1.Model).Gas.Value = 2.0;
            F(p1.Model).ReuseCost.Value = 1.0;
            Item(p1.Model, "ReutilizationReuse", 0).Costs.Value = 2.0;
            F(F(p1.Model).ReutilizationCosts.Value).NetDemand.Value = 10.0;
            // Groups whose value is not a ModelBase are skipped; the rest get their graph
            // calculations bound to the page's VsmCalculation.
            foreach (PropertyModel group in ((IDictionary<string, object>)F(Page.Model.GlobalProperties)).Values)
                (group.ObjValue as ModelBase)?.SetupGraphCalculations(Page.VSM);

            // SumKWH adds the buffer's three energies: 1.0 + 0.5 + 2.0 = 3.5. Raising gas to 4.0
            // gives 5.5 with no new setup, so the KPI updates live.
            Assert.Equal(3.5, Kpi("KPIBuffer").SumKWH.Value, 6);
            Assert.Equal(1.0, Kpi("KPIBuffer").SumCDE.Value, 6);
            Assert.Equal(30.0, F(F(p1.Model).ReutilizationCosts.Value).SumEuro.Value, 6);
            Assert.Equal(3.0, Kpi("KPIReutilizationCosts").ReutilizationCostOk.Value, 6);
            F(b1.Model).Gas.Value = 4.0;
            Assert.Equal(5.5, Kpi("KPIBuffer").SumKWH.Value, 6);
        }

        [Fact]
        public void DataLinesAreLabelledInCalculationModeAndTakenOffAfter()
        {
            // p1 and p1b share a column, so its label sums their disposal: 1.5 + 2.0 = 3.5, and
            // after the edit below 1.5 + 3.0 = 4.5.
            Item(p1.Model, "PrimaryResources", 0).Disposal.Value = 1.5;
            Item(p1b.Model, "PrimaryResources", 2).Disposal.Value = 2.0;
            F(b1.Model).Current.Value = 1.0;
            // Makes the disposal line and the sustainability lines visible, so calculation mode
            // draws them.
            foreach (var line in Page.Model.DataLinesVisible.Value.Where(l => l.DataLineId.Value.StartsWith("VASCO.Sustain") || l.DataLineId.Value == "VASCO.DisposalLine"))
                line.Visible.Value = true;
            foreach (PropertyModel group in ((IDictionary<string, object>)F(Page.Model.GlobalProperties)).Values)
                (group.ObjValue as ModelBase)?.SetupGraphCalculations(Page.VSM);
            // Non-empty texts of the subshapes of the line group with the given name.
            Func<string, List<string>> texts = id => Globals.Application.ActivePage.Shapes[id].Shapes.Cast<Shape>().Select(x => x.Text).Where(t => t != "").ToList();

            AddIn.ActiveZenmerexDocument.Mode = VascoDocument.ModeType.CalculationMode;
            Assert.Equal(new[] { "3.5 kg/ok-p.\n", "0", "T-DISP: 3.50 kg/ok-p.\nDISP: 3.50 kg/ok-p." }, texts("VASCO.DisposalLine"));
            Assert.Contains("0.00 EUR/Dnet\n0.00 EUR/ok-p.\n\n", texts("VASCO.SustainCostLine"));
            Assert.Contains("0.00\n", texts("VASCO.SustainEnergyLine"));
            Assert.Contains("CDE 0.4000 kgCO2/ok-p.\nS-EI: 1.0000 kWh/ok-p.", texts("VASCO.SustainEnergyLine"));

            // An edit on the column's second process relabels the column.
            Item(p1b.Model, "PrimaryResources", 2).Disposal.Value = 3.0;
            Assert.Equal("4.5 kg/ok-p.\n", texts("VASCO.DisposalLine")[0]);

            // Returning to design mode removes the line group from the page.
            AddIn.ActiveZenmerexDocument.Mode = VascoDocument.ModeType.DesignMode;
            Assert.DoesNotContain(Globals.Application.ActivePage.Shapes.Cast<Shape>(), x => x.Name == "VASCO.DisposalLine");
            // Taken off, the energy line no longer listens to the page's global change field.
            var listeners = (Delegate)typeof(PropertyModel).GetField("PropertyChanged", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(G(Page.Model.GlobalProperties, "SustainEnergyLineChanged"));
            Assert.DoesNotContain(listeners?.GetInvocationList() ?? new Delegate[0], d => d.Target is SustainabilityPlugin.Visio.DataLines.SustainEnergyLine);
        }
    }
}
