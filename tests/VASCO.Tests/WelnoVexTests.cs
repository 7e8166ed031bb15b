/*
 * Tests of the graph check, the downstream search, field formulas, JSON storage of fields,
 * time-span parsing and plug-in discovery. TestPlugin is exported to MEF as a VascoPlugin so
 * PluginManager can find it in a copy of this assembly. xUnit builds a new instance for each test,
 * so the constructor registers the core fields before every test; Line then builds a fresh
 * straight value stream from Node calls, and Get looks nodes up by name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using WelnoVex.Data;
using WelnoVex.Graph;
using WelnoVex.Models;
using WelnoVex.Plugin;
using WelnoVex.Plugins;
using Xunit;

namespace VASCO.Tests
{
    [Export(typeof(VascoPlugin))]
    public class TestPlugin : VascoPlugin
    {
        public override string Name => "Test Plugin";
        public override string Description => "";
        public override string Namespace => "Test_Plugin";
        public override System.Guid PluginGuid => System.Guid.Empty;
        public override void Initialize(object parameters) { }
        public override void Uninitialize() { }
    }

    public class WelnoVexTests
    {
        public WelnoVexTests()
        {
            TestConfig.Core();
        }

        private static T Node<T>(VascoModel vm, string name) where T : ModelBase
        {
            // The model type must have a constructor taking the page model; the name is used as
            // both ID and graph key, as Get relies on.
            var node = (T)System.Activator.CreateInstance(typeof(T), vm);
            node.ID = name;
            vm.VSMGraph.CreateNode(name, node);
            return node;
        }

        /// <summary>
        /// Supplier -> E1 -> P1 -> I1 -> B1 -> I2 -> P2 -> E2 -> Customer.
        /// </summary>
        private static VascoModel Line()
        {
            var vm = new VascoModel();
            Node<SupplierModel>(vm, "S"); Node<ExternalFlowModel>(vm, "E1"); Node<ProcessModel>(vm, "P1");
            Node<InternalFlowModel>(vm, "I1"); Node<BufferModel>(vm, "B1"); Node<InternalFlowModel>(vm, "I2");
            Node<ProcessModel>(vm, "P2"); Node<ExternalFlowModel>(vm, "E2"); Node<CustomerModel>(vm, "C");
            var names = new[] { "S", "E1", "P1", "I1", "B1", "I2", "P2", "E2", "C" };
            for (int i = 1; i < names.Length; i++)
                vm.VSMGraph.ConnectNodes(names[i - 1], names[i]);
            return vm;
        }

        private static ModelBase Get(VascoModel vm, string name)
        {
            ModelBase node;
            // Returns whatever tryGetNode leaves in node; the result is not checked.
            vm.VSMGraph.tryGetNode(name, out node);
            return node;
        }

        [Fact]
        public void GraphCheckRefusesEachFaultAndAcceptsSpreadingThatMakesAWhole()
        {
            var vm = Line();
            Func<VascoModel, VsmGraphCheckResult> Check = model => new VsmCalculation(model).isValidVSMGraph();
            // Each case starts from a fresh Line and changes one thing, so only one check message
            // is expected each time.
            vm.VSMGraph.DeleteNode("S");
            Assert.Equal("Must have exactly one Supplier.", Check(vm).Msg);

            vm = Line();
            // The connection into C is removed before C is deleted, so the graph loses its
            // customer with nothing else changed.
            vm.VSMGraph.RemoveConnection("E2", "C");
            vm.VSMGraph.DeleteNode("C");
            Assert.Equal("No Customer.", Check(vm).Msg);

            vm = Line();
            // P3 feeds I1 but nothing feeds P3, so the check names P3 as missing an input.
            Node<ProcessModel>(vm, "P3");
            vm.VSMGraph.ConnectNodes("P3", "I1");
            var result = Check(vm);
            Assert.Equal("Missing incoming connection at", result.Msg);
            Assert.Equal("P3", result.Node);

            vm = Line();
            Node<InternalFlowModel>(vm, "I3");
            // I3 leaves P2 but leads nowhere, so it has no target process or buffer.
            vm.VSMGraph.ConnectNodes("P2", "I3");
            result = Check(vm);
            Assert.Equal("Missing target process/buffer for", result.Msg);
            Assert.Equal("I3", result.Node);

            vm = Line();
            Node<InternalFlowModel>(vm, "I3");
            vm.VSMGraph.ConnectNodes("P1", "I3");
            vm.VSMGraph.ConnectNodes("I3", "B1");
            dynamic i1 = Get(vm, "I1").GetPropertiesByNamespace("Vasco");
            dynamic i3 = Get(vm, "I3").GetPropertiesByNamespace("Vasco");
            // P1 now sends material through I1 and I3; 0.3 + 0.6 reports 90 % at P1.
            i1.MaterialSpreading.Value = 0.3;
            i3.MaterialSpreading.Value = 0.6;
            var calculation = new VsmCalculation(vm);
            result = calculation.isValidVSMGraph();
            Assert.Equal("Outgoing Material spreading is not 100% (90 %) at ", result.Msg);
            Assert.Equal("P1", result.Node);

            i1.MaterialSpreading.Value = 0.1;
            // 0.2 + 0.7 is not exactly 0.9 in double arithmetic, so the total with 0.1 is only
            // close to 1, and the same calculation object must still accept it.
            i3.MaterialSpreading.Value = 0.2 + 0.7;
            result = calculation.isValidVSMGraph();
            Assert.True(result.isValid(), result.Msg);
        }

        [Fact]
        public void FirstOccuranceSearchEndsOnACycle()
        {
            var vm = Line();
            // P2 -> I1 closes a loop through I1, B1, I2 and P2; searching from E1 must still end,
            // never reach the upstream supplier, and list C exactly once.
            vm.VSMGraph.ConnectNodes("P2", "I1");
            Assert.Empty(vm.VSMGraph.FirstOccuranceDFS<SupplierModel>(Get(vm, "E1")));
            Assert.Equal(new[] { Get(vm, "C") }, vm.VSMGraph.FirstOccuranceDFS<CustomerModel>(Get(vm, "E1")));
        }

        [Fact]
        public void FormulasComputeLocallyAndOverTheGraph()
        {
            const string ns = "Formula_Test";
            // A defaults to 2; B's local formula sets it to A * 3 and lists A as the value it
            // depends on, so a change to A recalculates B.
            TestConfig.Field(typeof(ProcessModel), ns, "A", "double", "2");
            TestConfig.Field(typeof(ProcessModel), ns, "B", "double", "",
                "dynamic p = m.GetPropertiesByNamespace(nameSpace); p.B.SetLocalCalculation((System.Action)(() => p.B.CalcSetValue(p.A.Value * 3)), new PropertyModel[] { p.A });");
            // C's graph formula adds the number of processes in the graph; Line has two, so A = 5
            // gives 7 and A = 1 gives 3.
            TestConfig.Field(typeof(ProcessModel), ns, "C", "double", "", "",
                "dynamic p = m.GetPropertiesByNamespace(nameSpace); p.C.SetGraphCalculation((System.Action)(() => p.C.CalcSetValue(p.A.Value + System.Linq.Enumerable.Count(GC.Processes))), new PropertyModel[] { p.A });");
            TestConfig.Field(typeof(ProcessModel), ns, "N", "string");
            // DefaultC is set after Field, which leaves it empty, and the namespace is recompiled
            // only once every formula is in place.
            ModelBase.GetConfig(typeof(ProcessModel), ns).Fields["N"].DefaultC = "return nameSpace + \"-\" + 1;";
            ModelBase.recompileNameSpace(ns);

            var vm = Line();
            var process = (ProcessModel)Get(vm, "P1");
            dynamic p = process.GetPropertiesByNamespace(ns);
            // The default formula joins the namespace, "-" and 1 as text.
            Assert.Equal(ns + "-1", p.N.Value);
            process.SetupLocalCalculations();
            Assert.Equal(6.0, p.B.Value);
            p.A.Value = 5.0;
            Assert.Equal(15.0, p.B.Value);

            var calculation = new VsmCalculation(vm);
            Assert.True(calculation.isValidVSMGraph().isValid());
            calculation.EnableGraphCalculations();
            Assert.Equal(7.0, p.C.Value);
            p.A.Value = 1.0;
            Assert.Equal(3.0, p.C.Value);

            // With graph calculations off, changing A no longer updates C, which keeps 3.
            calculation.DisableGraphCalculations();
            p.A.Value = 10.0;
            Assert.Equal(3.0, p.C.Value);
        }

        [Fact]
        public void FieldsRoundTripThroughJson()
        {
            const string ns = "Json_Test";
            TestConfig.Field(typeof(BufferModel), ns, "D", "double");
            TestConfig.Field(typeof(BufferModel), ns, "I", "int", "0");
            TestConfig.Field(typeof(BufferModel), ns, "S", "string");
            TestConfig.Field(typeof(BufferModel), ns, "T", "ZenmerexTimeSpan");
            TestConfig.Field(typeof(BufferModel), ns, "U", "ZenmerexTimeSpan");
            var buffer = new BufferModel(new VascoModel());
            dynamic f = buffer.GetPropertiesByNamespace(ns);
            f.D.Value = 1.5;
            f.I.Value = 7;
            f.S.Value = "text";
            f.T.Value = new ZenmerexTimeSpan(90);

            var copy = new BufferModel(new VascoModel());
            // Fields carries all namespaces' values as JSON, so assigning it copies buffer's
            // values into copy.
            copy.Fields = buffer.Fields;
            dynamic c = copy.GetPropertiesByNamespace(ns);
            Assert.Equal(1.5, c.D.Value);
            Assert.Equal(7, c.I.Value);
            Assert.Equal("text", c.S.Value);
            // 90 s is read back as 1.5 minutes, and U, never set, has NaN seconds.
            Assert.Equal(1.5, c.T.Value.Minutes);
            Assert.True(double.IsNaN(c.U.Value.Seconds));

            // A null value in the JSON leaves S as it was.
            copy.Fields = "{\"" + ns + "\":{\"S\":{\"Value\":null}}}";
            Assert.Equal("text", c.S.Value);
        }

        [Fact]
        public void TimeSpanTextReadsBackUnderACommaCulture()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // German culture writes decimals with a comma; culture is thread state and is restored
            // in finally.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                ZenmerexTimeSpan time;
                Assert.True(ZenmerexTimeSpan.ParseFromString(new ZenmerexTimeSpan(1.5).ToString(), out time));
                Assert.Equal(1.5, time.Seconds);
                // A point is still read as the decimal mark under this culture, and a bare number
                // takes the unit passed in.
                Assert.True(ZenmerexTimeSpan.ParseFromString("1.5 min", out time));
                Assert.Equal(90, time.Seconds);
                Assert.True(ZenmerexTimeSpan.ParseFromString("1,5", out time, "min"));
                Assert.Equal(90, time.Seconds);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void PluginsAreFoundBesideABrokenFile()
        {
            // A new GUID-named folder per run; the test expects the plug-in to be found despite a
            // file named .dll that is not an assembly.
            var dir = Path.Combine(Path.GetTempPath(), "vasco-plugins-" + System.Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(dir, "Test"));
            File.Copy(typeof(TestPlugin).Assembly.Location, Path.Combine(dir, "Test", "VASCO.Tests.dll"));
            File.WriteAllText(Path.Combine(dir, "Broken.dll"), "not an assembly");

            PluginManager.Instance.PluginPath = dir;
            try
            {
                Assert.Contains(PluginManager.Instance.GetVascoPlugins(), p => p is TestPlugin);
                Assert.IsType<TestPlugin>(PluginManager.Instance.FindVascoPlugin("Test Plugin"));
            }
            finally
            {
                // PluginPath is reset even on failure, so later tests do not search this folder.
                PluginManager.Instance.PluginPath = null;
            }
        }
    }
}
